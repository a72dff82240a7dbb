/*
 * Removes every WebView cookie and all web storage data. ClearAsync does the same work
 * synchronously and returns an already completed task.
 */
using System.Threading.Tasks;
using Android.Content;
using Android.Webkit;
using Com.Evletro.Common.Util.Web;

namespace Com.Evletro.Common.Droid.Common.Util.Web
{
    public class AndroidClearCookies : IClearCookies
    {
        public void Clear()
        {
            CookieManager.Instance.RemoveAllCookie();
            WebStorage.Instance.DeleteAllData();
        }

        public Task ClearAsync()
        {
            Clear();
            return Task.CompletedTask;
        }
    }
}
