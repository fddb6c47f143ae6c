namespace BraneTec.Common.core.config
{
    /// <summary>
    /// The device facts sent with the user context
    /// </summary>
    public class DeviceInformation
    {
        public string Model { get; set; }

        public string Manufacturer { get; set; }

        public string DeviceName { get; set; }

        public string OsVersion { get; set; }

        public string Platform { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double ScreenDensity { get; set; }
    }
}
