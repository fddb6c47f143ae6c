// Stand-in for Xamarin.Essentials (the served package's netstandard assembly throws for these): the phone's device facts, display, network and preferences.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name) => _name = name;

        /// <summary>
        /// Only Android is defined here, while Xamarin.Essentials also defines iOS, UWP and other
        /// platforms.
        /// </summary>
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;

        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// These are fixed strings here, while Xamarin.Essentials reads them from the device.
        /// </summary>
        public static string Model => "Pixel 5";
        public static string Manufacturer => "Google";
        public static string Name => "Phone";
        public static string VersionString => "11";
        public static DevicePlatform Platform => DevicePlatform.Android;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>Pixels.</summary>
        public double Width { get; }
        /// <summary>Pixels.</summary>
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// This display is fixed here, while Xamarin.Essentials reports the actual screen.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; } = new DisplayInfo(1080, 1920, 2.75);
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        /// <summary>
        /// This changes only through SetNetworkAccess here, while Xamarin.Essentials follows the
        /// platform's network state.
        /// </summary>
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        /// <summary>
        /// Stand-in only: the phone switches its network here; a change is announced on the caller's thread.
        /// </summary>
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (access == NetworkAccess) return;
            NetworkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }

    /// <summary>
    /// Kept across runs in a JSON file under LocalApplicationData.
    /// </summary>
    public static class Preferences
    {
        private static readonly object Gate = new object();

        private static string FilePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
            "xamarin.essentials.preferences.json");

        /// <summary>
        /// Only string values are kept here, in one JSON file, while Xamarin.Essentials has typed
        /// overloads and platform storage.
        /// </summary>
        public static void Set(string key, string value)
        {
            lock (Gate)
            {
                var values = Load();
                values[key] = value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }

        public static string Get(string key, string defaultValue)
        {
            lock (Gate)
            {
                return Load().TryGetValue(key, out var value) ? value : defaultValue;
            }
        }

        private static Dictionary<string, string> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();
    }
}
