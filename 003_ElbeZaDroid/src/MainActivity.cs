using Android.App;
using Android.Content.PM;
using Android.OS;
using Com.Evletro.Common.Droid;
using Com.Evletro.Common.Droid.Util;
using Com.Evletro.Common.Droid.Views.Effects;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Droid;
using Com.Evletro.Companion.Droid.Navigation;
using Com.Evletro.Companion.Template;
using Xamarin.Forms;

[assembly: ResolutionGroupName("Evletro")]
[assembly: ExportEffect(typeof(AndroidEntryEffect), "EntryEffect")]

namespace ElbeZa.Droid
{
    /// <summary>
    /// The launcher activity of the ElbeZa app: starts Xamarin.Forms on this activity, registers
    /// the Android services of the shared code and loads the app.
    /// </summary>
    [Activity(Label = "ElbeZa", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : CompanionActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            RegisterPlatformServices();

            AndroidNavigationService.MAIN_ACTIVITY_TYPE = typeof(MainActivity);

            LoadApplication(new App());
            InitActivity();
        }

        /// <summary>
        /// The Android implementations of the services the shared code fetches from the
        /// DependencyService.
        /// </summary>
        private static void RegisterPlatformServices()
        {
        }
    }
}
