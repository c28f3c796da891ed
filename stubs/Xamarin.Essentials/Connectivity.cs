// Stand-in for Xamarin.Essentials.Connectivity: the device's network access is the SELVEDEX_NETWORK
// environment variable (a NetworkAccess name, read on each call; default Internet, since the server
// runs on this machine). ConnectivityChanged is raised when this machine's network addresses change.
using System;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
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
        static EventHandler<ConnectivityChangedEventArgs> _changed;

        public static NetworkAccess NetworkAccess =>
            Enum.TryParse(Environment.GetEnvironmentVariable("SELVEDEX_NETWORK"), true, out NetworkAccess access)
                ? access
                : NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                if (_changed == null) NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
                _changed += value;
            }
            remove
            {
                _changed -= value;
                if (_changed == null) NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
            }
        }

        static void OnNetworkAddressChanged(object sender, EventArgs e) =>
            _changed?.Invoke(null, new ConnectivityChangedEventArgs(NetworkAccess));
    }
}
