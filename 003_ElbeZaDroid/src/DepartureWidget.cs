using Android.App;
using Android.Appwidget;
using Android.Content;
using Com.Evletro.Companion.Droid.Widget;

namespace ElbeZa.Droid
{
    /// <summary>
    /// The brand's departure widget: the home screen's departures of a chosen stop.
    /// </summary>
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate })]
    [MetaData("android.appwidget.provider", Resource = "@xml/widget_departure_info")]
    public class DepartureWidget : CompanionDepartureWidget
    {
        public DepartureWidget()
        {
            _widgetProviderType = typeof(DepartureWidget);
            _configureActivity = typeof(DepartureWidgetConfigureActivity);
            _mainAppActivity = typeof(MainActivity);
        }

        protected override void InitAppConfigIfNecessary(Context context)
        {
            WidgetConfigureActivity.InitApp(context);
        }
    }

    /// <summary>
    /// The nearby stops of the position picked in a departure widget's configuration, handed on to
    /// the brand's departure widgets.
    /// </summary>
    public class DepartureWidgetCurrentPosition : WidgetCurrentPosition
    {
        public DepartureWidgetCurrentPosition()
        {
            _widgetProviderType = typeof(DepartureWidget);
            _context = Application.Context;
        }
    }
}
