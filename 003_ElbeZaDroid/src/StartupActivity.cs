using Android.App;
using Android.Content;

namespace ElbeZa.Droid
{
    /// <summary>
    /// Takes the app's links (elbeza://lines, elbeza://departures?origin=…) and hands them to the
    /// main activity, whose link handler opens their page.
    /// </summary>
    [Activity(Label = "ElbeZa")]
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "elbeza")]
    public class StartupActivity : Evletro.Companion.Droid.StartupActivity
    {
        public StartupActivity()
        {
            _startupActivityType = typeof(MainActivity);
        }
    }
}
