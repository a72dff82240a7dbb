// Stand-in for Xamarin.Essentials.Connectivity and NetworkAccess: the stand-in device's network is
// this machine's. EVLETRO_NETWORK_ACCESS (a NetworkAccess name) sets it; otherwise it is Internet
// while any network interface is up (the app's servers run on loopback here) and None when none is.
using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess
        {
            get
            {
                string setting = StandInDevice.Setting("EVLETRO_NETWORK_ACCESS", null);
                if (setting != null)
                {
                    return Enum.TryParse(setting, true, out NetworkAccess access) ? access : NetworkAccess.Unknown;
                }
                try
                {
                    return NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                                                                           || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                        ? NetworkAccess.Internet
                        : NetworkAccess.None;
                }
                catch (NetworkInformationException)
                {
                    return NetworkAccess.Unknown;
                }
            }
        }
    }
}
