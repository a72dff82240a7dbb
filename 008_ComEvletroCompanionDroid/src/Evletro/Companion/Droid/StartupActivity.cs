/*
 * Startup screen that hides its title, then forwards to the activity type in _startupActivityType,
 * passing on the incoming intent's data and optional reference, and closes itself.
 */
using Android.App;
using Android.Content;
using Android.Views;
using System;

namespace Evletro.Companion.Droid
{
    public class StartupActivity : Activity
    {
        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            // Window features must be requested before any content is added.
            RequestWindowFeature(WindowFeatures.NoTitle);
            base.OnCreate(bundle);

            // switch to main screen
            SwitchToMainScreen();
        }

        protected void SwitchToMainScreen()
        {
            var mainScreen = new Intent(this.ApplicationContext, _startupActivityType);
            mainScreen.PutExtra("data", Intent.Data);
            if (Intent.GetStringExtra("reference") != null)
            {
                // Copied under a different key, and only when present.
                mainScreen.PutExtra("INFO_ID", Intent.GetStringExtra("reference")); 
            }
            StartActivity(mainScreen);
            // Closing this activity means Back does not return to it.
            Finish();
        }

        protected Type _startupActivityType;
    }
}
