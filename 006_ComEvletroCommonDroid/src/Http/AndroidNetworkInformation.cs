/*
 * Reports whether the device can reach a network: it returns false while the global
 * "FakeFlightModeEnabled" flag is set, and otherwise asks Android's connectivity service about the
 * active network.
 */
using Android.App;
using Android.Content;
using Android.Net;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Droid.Http
{
    public class AndroidNetworkInformation : INetworkInformation
    {
        public bool HasInternetAccess()
        {
            if (GlobalDataManager.Instance.HasGlobalValue("FakeFlightModeEnabled") && (bool)GlobalDataManager.Instance.GetGlobalValue("FakeFlightModeEnabled"))
            {
                return false;
            }
            NetworkInfo networkConnection = ((ConnectivityManager)Application.Context.ApplicationContext.GetSystemService(Context.ConnectivityService)).ActiveNetworkInfo;
            // A connection that is still being set up counts as access. When there is no active
            // network, the result is null and the method returns false.
            return networkConnection != null && networkConnection.IsConnectedOrConnecting;
        }
    }
}
