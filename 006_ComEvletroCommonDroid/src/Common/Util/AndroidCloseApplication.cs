/*
 * Closes the app by casting the Forms context to an Activity and calling FinishAffinity on it.
 */
using Android.App;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Common.Util
{
    public class AndroidCloseApplication :ICloseApplication
    {
        public void CloseApplication()
        {
            ((Activity)Xamarin.Forms.Forms
                .Context)
                .FinishAffinity();
        }
    }
}
