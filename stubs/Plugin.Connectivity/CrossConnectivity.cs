// Stand-in for Xam.Plugin.Connectivity (not served by the NuGet mirror): follows the network of the Xamarin.Essentials stand-in.
using System;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    /// <summary>
    /// Lacks the plugin's connection types, bandwidths, reachability checks and
    /// ConnectivityTypeChanged event.
    /// </summary>
    public sealed class ConnectivityImplementation
    {
        internal ConnectivityImplementation() =>
            Xamarin.Essentials.Connectivity.ConnectivityChanged += (sender, e) =>
                ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs { IsConnected = IsConnected });

        public bool IsConnected => Xamarin.Essentials.Connectivity.NetworkAccess == Xamarin.Essentials.NetworkAccess.Internet;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static ConnectivityImplementation Current { get; } = new ConnectivityImplementation();
    }
}
