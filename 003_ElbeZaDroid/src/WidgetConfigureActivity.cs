using Android.App;
using Android.Content;
using Android.OS;
using Com.Evletro.Common.Page;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Droid.Widget;
using Com.Evletro.Companion.Droid.Widget.TripWidget;
using Com.Evletro.Companion.Template;
using Com.Evletro.Companion.Template.Page;
using Evletro.Companion.Template.Page;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace ElbeZa.Droid
{
    /// <summary>
    /// What the widgets' configure activities and providers share: the app, started on the given
    /// context when it isn't running.
    /// </summary>
    internal static class WidgetConfigureActivity
    {
        internal const string ActionAppwidgetConfigure = "android.appwidget.action.APPWIDGET_CONFIGURE";

        internal static App InitApp(Context context)
        {
            if (!Forms.IsInitialized)
            {
                global::Xamarin.Forms.Forms.Init(context, null);
                MainActivity.RegisterPlatformServices();
            }
            if (!(Application.Current is App app))
            {
                Application.Current = app = new App();
            }
            return app;
        }

        /// <summary>
        /// Shows the configuration page as the app's page in this activity.
        /// </summary>
        internal static App Show(Activity activity, EvletroContentPage page)
        {
            App app = InitApp(activity);
            app.MainPage = new EvletroNavigationPage(page);
            return app;
        }
    }

    /// <summary>
    /// Picks the stop of a departure widget when the launcher places one.
    /// </summary>
    [Activity(Name = "elbeza.droid.DepartureWidgetConfigureActivity", Label = "ElbeZa")]
    [IntentFilter(new[] { WidgetConfigureActivity.ActionAppwidgetConfigure })]
    public class DepartureWidgetConfigureActivity : CompanionDepartureWidgetConfigureActivity
    {
        public DepartureWidgetConfigureActivity()
        {
            _widgetProviderType = typeof(DepartureWidget);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!IsFinishing)
            {
                LoadApplication(WidgetConfigureActivity.Show(this, new StopFinderPage(StopFinderPageController.USAGETYPE_POINT_WIDGET)));
            }
        }

        protected override void OnResume()
        {
            // The base finishes the app's activity that still holds Forms; this one takes its place.
            base.OnResume();
            global::Xamarin.Forms.Forms.Init(this, null);
        }
    }

    /// <summary>
    /// Picks the origin and destination of a trip widget when the launcher places one.
    /// </summary>
    [Activity(Name = "elbeza.droid.TripWidgetConfigureActivity", Label = "ElbeZa")]
    [IntentFilter(new[] { WidgetConfigureActivity.ActionAppwidgetConfigure })]
    public class TripWidgetConfigureActivity : CompanionTripWidgetConfigureActivity
    {
        public TripWidgetConfigureActivity()
        {
            _widgetProviderType = typeof(TripWidget);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            if (!IsFinishing)
            {
                LoadApplication(WidgetConfigureActivity.Show(this, new TripWidgetConfigurationPage()));
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            global::Xamarin.Forms.Forms.Init(this, null);
        }
    }
}
