// Stand-in for Plugin.DeviceOrientation (not served by the NuGet mirror): keeps the screen's orientation lock for the phone to show.
using Plugin.DeviceOrientation.Abstractions;

namespace Plugin.DeviceOrientation.Abstractions
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait
    }

    public sealed class DeviceOrientationImplementation
    {
        internal DeviceOrientationImplementation()
        {
        }

        /// <summary>
        /// The orientation the screen is shown in: the locked one, else the phone's (held upright).
        /// </summary>
        public DeviceOrientations CurrentOrientation { get; private set; } = DeviceOrientations.Portrait;

        public bool IsLocked { get; private set; }

        public void LockOrientation(DeviceOrientations orientation)
        {
            CurrentOrientation = orientation;
            IsLocked = true;
        }

        public void UnlockOrientation()
        {
            CurrentOrientation = DeviceOrientations.Portrait;
            IsLocked = false;
        }
    }
}

namespace Plugin.DeviceOrientation
{
    public static class CrossDeviceOrientation
    {
        public static DeviceOrientationImplementation Current { get; } = new DeviceOrientationImplementation();
    }
}
