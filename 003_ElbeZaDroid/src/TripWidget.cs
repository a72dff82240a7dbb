/*
 * Trip widget provider: the constructor names the provider, its configure activity and the main
 * activity for the base, and InitAppConfigIfNecessary starts the app through the shared InitApp.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Com.Evletro.Companion.Droid.Widget;

namespace ElbeZa.Droid
{
    /// <summary>
    /// The brand's trip widget: the next connections between a chosen origin and destination.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate })]
    [MetaData("android.appwidget.provider", Resource = "@xml/widget_trip_info")]
    public class TripWidget : CompanionTripWidget
    {
        public TripWidget()
        {
            _widgetProviderType = typeof(TripWidget);
            _configureActivity = typeof(TripWidgetConfigureActivity);
            _mainAppActivity = typeof(MainActivity);
        }

        // Reuses a running App and Forms setup, creating them only when they are missing.
        protected override void InitAppConfigIfNecessary(Context context)
        {
            WidgetConfigureActivity.InitApp(context);
        }
    }
}
