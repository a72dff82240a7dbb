/*
 * Connects the shared Xamarin.Forms app to Android. The assembly attributes map shared pages and
 * views, and also the stock Switch and ActivityIndicator, to Android renderers, so every Forms
 * instance of those types draws through them. They also export four effects under the resolution
 * group name, which shared code joins to the effect name with a dot. At launch, OnCreate starts
 * Forms on the activity, registers the platform services, sets static hooks and loads a new App.
 * RegisterPlatformServices is internal and static so that widget code can reuse it when it starts
 * the app without this activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Contact;
using Com.Evletro.Common.Droid.Accessibility;
using Com.Evletro.Common.Droid.Common.Util;
using Com.Evletro.Common.Droid.Common.Util.Rating;
using Com.Evletro.Common.Droid.Common.Util.Web;
using Com.Evletro.Common.Droid.Common.Views;
using Com.Evletro.Common.Droid.Common.Views.Effects;
using Com.Evletro.Common.Droid.Contact;
using Com.Evletro.Common.Droid.Http;
using Com.Evletro.Common.Droid.I18n;
using Com.Evletro.Common.Droid.Profile;
using Com.Evletro.Common.Droid.Sharing;
using Com.Evletro.Common.Droid.Util;
using Com.Evletro.Common.Droid.Util.Location;
using Com.Evletro.Common.Droid.Util.Storage;
using Com.Evletro.Common.Droid.Util.Web;
using Com.Evletro.Common.Droid.ViewRenderer;
using Com.Evletro.Common.Droid.ViewRenderers;
using Com.Evletro.Common.Droid.Views;
using Com.Evletro.Common.Droid.Views.Effects;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Sharing;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.Util.Rating;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.Util.Web;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Droid;
using Com.Evletro.Companion.Droid.CustomPageRenderer;
using Com.Evletro.Companion.Droid.CustomViewRenderer;
using Com.Evletro.Companion.Droid.Navigation;
using Com.Evletro.Companion.Droid.Widget;
using Com.Evletro.Companion.Template;
using Com.Evletro.Companion.Template.Page;
using Evletro.Companion.Template.Page;
using Evletro.Companion.Views;
using Evletro.Companion.Widget;
using Xamarin.Forms;

[assembly: ExportRenderer(typeof(MainPage), typeof(AndroidMainPageRenderer))]
[assembly: ExportRenderer(typeof(PdfPage), typeof(AndroidPdfPageRenderer))]
[assembly: ExportRenderer(typeof(DragAndDropPage), typeof(AndroidDragAndDropPageRenderer))]
[assembly: ExportRenderer(typeof(CameraView), typeof(AndroidCameraViewRenderer))]
[assembly: ExportRenderer(typeof(CustomSwipeGrid), typeof(AndroidSwipeGridRenderer))]
[assembly: ExportRenderer(typeof(EvletroEntry), typeof(AndroidEvletroEntryRenderer))]
[assembly: ExportRenderer(typeof(EvletroListView), typeof(AndroidEvletroListViewRenderer))]
[assembly: ExportRenderer(typeof(EvletroWebView), typeof(AndroidEvletroWebViewRenderer))]
[assembly: ExportRenderer(typeof(EvletroTicketingWebView), typeof(AndroidEvletroTicketingWebViewRenderer))]
[assembly: ExportRenderer(typeof(EvletroUnscaleableLabel), typeof(AndroidEvletroUnscaleableLabelRenderer))]
[assembly: ExportRenderer(typeof(ScaledImage), typeof(AndroidScaledImageRenderer))]
[assembly: ExportRenderer(typeof(Switch), typeof(AndroidSwitchRenderer))]
[assembly: ExportRenderer(typeof(ActivityIndicator), typeof(CustomActivityIndicatorRenderer))]
[assembly: ResolutionGroupName("Evletro")]
[assembly: ExportEffect(typeof(AndroidEntryEffect), "EntryEffect")]
[assembly: ExportEffect(typeof(AndroidLabelEffect), "LabelEffect")]
[assembly: ExportEffect(typeof(AndroidSwitchEffect), "SwitchEffect")]
[assembly: ExportEffect(typeof(AndroidDatePickerEffect), "DatePickerEffect")]

namespace ElbeZa.Droid
{
    /// <summary>
    /// The launcher activity of the ElbeZa app: starts Xamarin.Forms on this activity, registers
    /// the Android services of the shared code and loads the app. The renderers and effects of the
    /// Android parts that no file exports are exported above.
    /// </summary>
    [Activity(Label = "ElbeZa", MainLauncher = true, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : CompanionActivity
    {
        /// <summary>
        /// With LaunchMode SingleTop, an intent aimed at this activity while it is on top reaches
        /// the existing instance instead of creating a new one, so this setup runs once per
        /// instance.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Base setup runs first, as Android requires; Forms is bound to the activity only
            // after it.
            base.OnCreate(savedInstanceState);

            // Must come before the registrations and LoadApplication; it also sets
            // Forms.IsInitialized, which lets the widgets' InitApp skip its own Init and
            // registration when this activity has already run.
            global::Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Services are registered before new App() is built, so anything the App sets up can
            // already resolve them through DependencyService.
            RegisterPlatformServices();

            // These static hooks are set before LoadApplication so they are in place when the app
            // starts; the navigation service gets the activity type rather than an instance.
            AndroidNavigationService.MAIN_ACTIVITY_TYPE = typeof(MainActivity);
            // Carries the same scheme that StartupActivity's intent filter accepts.
            AndroidDeviceAndAppInfo.AppUriScheme = "elbeza://";
            // Stored as a type, not an instance.
            TrackingObserver.InstanceType = typeof(AndroidTrackingObserver);

            // A fresh App is built each time this activity is created; widget code instead reuses
            // Application.Current when it is already an App.
            LoadApplication(new App());
            // Runs only after the app is loaded.
            InitActivity();
        }

        /// <summary>
        /// The Android implementations of the services the shared code fetches from the
        /// DependencyService.
        /// </summary>
        internal static void RegisterPlatformServices()
        {
            // Each line maps a shared interface to its Android class; DependencyService.Get of the
            // interface then returns that class, by default as one shared instance. Called from
            // OnCreate and, when Forms is not yet initialized, from the widgets' InitApp, so
            // widget providers and configure activities get the same services.
            DependencyService.Register<IAccessibilityUtils, AndroidAccessibilityUtils>();
            DependencyService.Register<IAlertDialogImpl, AlertDialogImpl>();
            DependencyService.Register<ICalendarService, AndroidCalendarService>();
            DependencyService.Register<IClearCookies, AndroidClearCookies>();
            DependencyService.Register<ICloseApplication, AndroidCloseApplication>();
            DependencyService.Register<IContactManager, AndroidContactManager>();
            DependencyService.Register<IDeviceAndAppInfo, AndroidDeviceAndAppInfo>();
            DependencyService.Register<IDeviceUtil, AndroidDeviceUtil>();
            DependencyService.Register<IEvletroCompass, AndroidEvletroCompass>();
            DependencyService.Register<IEvletroLocalWebViewSource, AndroidEvletroLocalWebViewSource>();
            DependencyService.Register<IFile, AndroidFile>();
            DependencyService.Register<IGalleryHelper, AndroidGalleryHelper>();
            DependencyService.Register<IHttpMessageHandler, AndroidHttpMessageHandler>();
            DependencyService.Register<IImageHelperUtils, AndroidImageHelperUtils>();
            DependencyService.Register<IIntentUtil, AndroidIntentUtil>();
            DependencyService.Register<IKeyboardHelper, DroidKeyboardHelper>();
            DependencyService.Register<ILEBeaconLocationProvider, AndroidLEBeaconLocationProvider>();
            DependencyService.Register<ILegacyHistory, AndroidLegacyHistoryHelper>();
            DependencyService.Register<ILegacySettings, AndroidLegacySettings>();
            DependencyService.Register<ILocale, AndroidLocale>();
            DependencyService.Register<INavigationController, AndroidNavigationController>();
            DependencyService.Register<INetworkInformation, AndroidNetworkInformation>();
            DependencyService.Register<IOfficialLocationProvider, AndroidOfficialLocationProvider>();
            DependencyService.Register<IOpenExternalApp, AndroidOpenExternalApp>();
            DependencyService.Register<IOpenGPSSettings, AndroidOpenGPSSettings>();
            DependencyService.Register<IPermissionManager, AndroidPermissionManager>();
            DependencyService.Register<IRequestRating, RequestRatingImpl>();
            DependencyService.Register<ISettingsContainer, AndroidSettingsContainer>();
            DependencyService.Register<ISharingService, AndroidSharingService>();
            DependencyService.Register<ITextUtil, AndroidTextUtil>();
            // The one registration that names this app's own type: position requests from shared
            // code are tied to the departure widget provider.
            DependencyService.Register<IWidgetCurrentPosition, DepartureWidgetCurrentPosition>();
        }
    }
}
