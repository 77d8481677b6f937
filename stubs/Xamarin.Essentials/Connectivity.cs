// Stands in for Xamarin.Essentials.Connectivity (whose netstandard build throws): NetworkAccess is read
// from this machine's network interfaces; the setting NODEV2_OFFLINE=1 makes it report no network.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        None,
        Local,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Internet when an interface that is up has a gateway, Local when one is up without a gateway.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                if (Environment.GetEnvironmentVariable("NODEV2_OFFLINE") == "1")
                    return NetworkAccess.None;

                var up = NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .ToArray();

                if (up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0))
                    return NetworkAccess.Internet;

                return up.Length > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }
    }
}
