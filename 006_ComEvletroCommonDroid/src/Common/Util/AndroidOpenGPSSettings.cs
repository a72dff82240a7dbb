/*
 * Opens the system location-source settings screen from the application context, which needs the
 * NewTask flag because it is not an activity.
 */
using Android.App;
using Android.Content;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Droid.Common.Util
{
    public class AndroidOpenGPSSettings : IOpenGPSSettings
    {
        public void OpenGPSSettings()
        {
            Intent intent = new Intent(Android.Provider.Settings.ActionLocationSourceSettings);
            intent.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(intent);
        }
    }
}
