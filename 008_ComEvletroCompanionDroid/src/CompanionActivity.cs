/*
 * Hosts the companion app's Xamarin.Forms UI in an Android activity and connects it to platform
 * features: runtime permissions, app shortcuts, widget and push-notification intents, location
 * provider changes, and two native overlays. OnCreate prepares Forms, Essentials, test mode and
 * the location receiver. InitActivity needs a running Forms application. It subscribes to
 * messages, attaches the message-of-the-day banner and the progress overlay, requests permissions
 * and reads the launch intent. OnResume and OnNewIntent route intents that arrive later. Most
 * parts talk to each other through MessagingCenter string keys and GlobalDataManager flags rather
 * than direct calls, and the banner and progress fields are shared between the subscription
 * lambdas and the lifecycle methods.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Gms.Security;
using Android.Gms.Common;
using Android.Locations;
using Android.Views;
using Com.Evletro.Common.Droid;
using Com.Evletro.Common.Droid.I18n;
using Com.Evletro.Common.Droid.Util;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Essentials;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using System.Collections.Generic;
using Android;
using Android.Widget;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Profile;
using Android.Content.Res;
using Com.Evletro.Common.I18n;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Settings;
using Android.Gms.Location;
using Android.Runtime;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Companion.Droid.Navigation;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.ViewModels.Trips;
using Java.Interop;
using Com.Evletro.Companion.Views;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Linq;
using AndroidX.Core.Content;
using Com.Evletro.Common.Util.Basic;
using Rectangle = Xamarin.Forms.Rectangle;

namespace Com.Evletro.Companion.Droid
{
    /// <summary>
    /// Base activity whose virtual hooks (shortcut detection and handling, UpdateShortcuts,
    /// InitAdditionalPermissions) derived activities can override, while the overlays, the
    /// permission flow and the intent routing stay here.
    /// </summary>
    public class CompanionActivity : EvletroActivity
    {
        /// <summary>
        /// Forms banner for the message of the day. It is null when no banner has been built or
        /// after the banner was closed, and that null is what lets InitMessageOfTheDay build a new
        /// one.
        /// </summary>
        protected MessageOfTheDayView _motdFormsView;
        /// <summary>
        /// Kept apart from the view itself so that a banner created after a HideMotD message still
        /// starts hidden.
        /// </summary>
        protected bool _isMotDHidden;
        /// <summary>
        /// Full-screen progress overlay, built once by InitProgressView and then shown or hidden
        /// only through MessagingCenter messages.
        /// </summary>
        protected ProgressView _progressView;
        /// <summary>
        /// Registered in OnCreate and unregistered in OnDestroy; the two calls must stay paired.
        /// </summary>
        private LocationModeChangeReceiver _receiver;
        public EventHandler OnLocationModeChanged;
        /// <summary>
        /// Native Android view rendered from _motdFormsView; this, not the Forms view, is what gets
        /// added to and removed from the activity content.
        /// </summary>
        private Android.Views.View _nativeView;
        /// <summary>
        /// True while the progress overlay is visible; OnBackPressed drops the back key while it is
        /// set.
        /// </summary>
        protected bool _isShowingProgress;

        /// <summary>
        /// The Forms flags are set before base.OnCreate so they are already active when the base
        /// setup runs.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            //Activate Custom RadioButton rendering...
            global::Xamarin.Forms.Forms.SetFlags(new[] {"RadioButton_Experimental", "IndicatorView_Experimental" });

            AndroidLocale.ResetDeviceLanguage();

            // The shortcut check below reads the activity Intent. Only departures and
            // personal-area shortcuts mark the startup page mechanism as ignored.
            base.OnCreate(savedInstanceState);

            // mark initial startup as done, so that the startup page mechanism
            // is not enabled on next (new) startup...
            // Note: that is, if the app was opened from a shortcut...
            if (HasEvletroFeatureShortcutAction(Intent))
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.IgnoreStartupPageMechanism, true);

            // Essentials needs this activity and the saved state before any of its APIs are used.
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);

            // Capabilities
            SetTestMode(this.IsEmulator());

            // Stored in a static field so ImageHelper works with the package name of the running
            // app.
            ImageHelper.ANDROID_PACKAGE = Application.PackageName;

            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                // If Android 4.x, then install an additional security provider to support TLS 1.2.
                // This is necessary for Android (before SDK level 20) to connect to some trusted TLS servers
                // which do not support TLS 1.1 and below.
                try
                {
                    // Both Play Services failures are only logged as warnings, and startup
                    // continues without the updated provider.
                    ProviderInstaller.InstallIfNeeded(this);
                }
                catch (GooglePlayServicesRepairableException e)
                {
                    // Thrown when Google Play Services is not installed, up to date or enabled
                    EvletroLogger.w(e);
                }
                catch (GooglePlayServicesNotAvailableException e)
                {
                    // Thrown when Google Play Services not available on user's device (e.g. no Play Store installed on Chinese devices)
                    EvletroLogger.w(e);
                }
            }

            // register listener for "switch motd on/off"
            MessagingCenter.Subscribe<object>(this, Keys.Messaging.HideMotD, (obj) =>
            {
                // The flag is set even when no banner exists yet, so a banner built later by
                // InitMessageOfTheDay starts hidden.
                this._isMotDHidden = true;
                if (_motdFormsView != null)
                    _motdFormsView.IsVisible = false;
            });
            MessagingCenter.Subscribe<object>(this, Keys.Messaging.UnhideMotD, (obj) =>
            {
                // Mirror of the hide message. It clears the flag and shows an existing banner
                // again.
                this._isMotDHidden = false;
                if (_motdFormsView != null)
                    _motdFormsView.IsVisible = true;
            });
            // The receiver is given this activity before registration. The filter makes it fire
            // when location providers are switched on or off.
            _receiver = new LocationModeChangeReceiver();
            _receiver.Activity = this;
            this.RegisterReceiver(_receiver, new IntentFilter(LocationManager.ProvidersChangedAction));
        }

        protected override void OnResume()
        {
            base.OnResume();

            // Called without an argument, InitMessageOfTheDay returns at once when a banner
            // already exists, so repeated resumes never stack banners.
            InitMessageOfTheDay();

            // Trips widget: Check to which start-up page the user should be redirected
            if(Intent != null && Intent.Action != null && "TripWidgetOpenTrips".Equals(Intent.Action)){
                // The action is cleared once handled, so a later resume keeps the page the user left
                Intent.SetAction(null);
                // Navigate to trips page
                NavigationManager.Instance.ClearNavigationStack();
                // The stack is cleared first, so the trips section opens at its root rather than
                // on top of pages left from earlier.
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
                // Closes the side menu of the master-detail page so that the selected section is
                // visible.
                NavigationManager.Instance.MasterDetailPage.IsPresented = false;
            }
            else if(Intent != null && Intent.Action != null && "TripWidgetDetails".Equals(Intent.Action))
            {
                // Cleared here as well, so returning to the app later does not reopen the trip
                // details.
                Intent.SetAction(null);
                // Navigate to trip details page showing the selected trip
                string tripJson = Intent.HasExtra("trip") ? Intent.GetStringExtra("trip") : null;
                if (tripJson != null)
                {
                    // The "trip" extra holds a JSON object. Malformed text makes JObject.Parse
                    // throw, and a null result from Trip.FromJSON skips all navigation.
                    Trip trip = Trip.FromJSON(JObject.Parse(tripJson));
                    if (trip != null)
                    {
                        NavigationManager.Instance.ClearNavigationStack();
                        NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
                        NavigationManager.Instance.MasterDetailPage.IsPresented = false;

                        // The details page goes on top of the freshly selected trips section, so
                        // going back from it leads to that section.
                        NavigationManager.Instance.PushAsync(
                            MapDetailPage.CreateInstance(trip, null), false, false
                        );
                    }
                }
            }
        }

        protected override void OnDestroy(){
            base.OnDestroy();

            UnregisterReceiver(_receiver);

            if (AppConfig.Instance.TripDetails_ShowNavigationButton)
            {
                // Only unsubscribed when the navigation button is enabled, which is part of the
                // condition under which SubscribeForNavigationMessages subscribes.
                MessagingCenter.Unsubscribe<AndroidNavigationService, Trip>(this, Keys.NavigationKeys.NavigationSendCurrentTripParameters);
            }
        }

        // disable back button

        public override void OnBackPressed()
        {
            // While the progress overlay shows, the key press is dropped entirely; the base
            // handling resumes once HideProgressView has cleared the flag.
            if(_isShowingProgress){
                // do nothing
                return;
            }
            base.OnBackPressed();
        }

        // handle activity results

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // InvokeOnActivityResult gets the first chance. The ticketing check and the base
            // handler run only when it reports that no action took the result.
            if(!InvokeOnActivityResult(requestCode, resultCode, data)){ // if no action was chosen
                // web auth callback
                if(requestCode == REQUESTCODE_TICKETINGFINISHED){
                    // The result of the ticketing web flow only closes the modal page and is not
                    // handed to the base handler.
                    NavigationManager.Instance.PopModalAsync();
                    return;
                }

                base.OnActivityResult(requestCode, resultCode, data);
            }
        }

        // handling of app shortcuts (static shortcuts for Android 7.1)

        protected virtual bool HasEvletroFeatureShortcutAction(Intent intent)
        {
            // This reads the extras of the activity's current Intent. It returns true for the
            // departures shortcut, and for the personal-area shortcut only when it carries a
            // non-empty shortcut_id. The buy-ticket and any other name give false.
            if (!string.IsNullOrEmpty(Intent?.Extras?.GetString("shortcut_name")))
            {
                string shortcutName = Intent.Extras.GetString("shortcut_name");
                if (shortcutName.Equals("Shortcut_Departures"))
                {
                    return true;
                }
                if (shortcutName.Equals("Shortcut_PersonalArea"))
                {
                    if (!string.IsNullOrEmpty(Intent?.Extras?.GetString("shortcut_id")))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        protected virtual void HandleShortcut(Intent intent)
        {
            // Each known shortcut name maps to one action, and unknown names do nothing. Like the
            // check above, it reads the activity's current Intent.
            if (!string.IsNullOrEmpty(Intent?.Extras?.GetString("shortcut_name")))
            {
                string shortcutName = Intent.Extras.GetString("shortcut_name");
                if (shortcutName.Equals("Shortcut_Departures"))
                {
                    // The flag is written before switching, so it is already stored when the
                    // departures section is shown.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DeparturePage_ResolveCurrentPosition", true);
                    NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.DEPARTURES);
                    NavigationManager.Instance.MasterDetailPage.IsPresented = false;
                }
                else if (shortcutName.Equals("Shortcut_BuyTicket"))
                {
                    // The buy-ticket shortcut needs no stored flag or navigation stack change and
                    // only opens the ticketing product list.
                    AppConfig.Instance.TicketingManager.ShowProductList();
                }
                else if (shortcutName.Equals("Shortcut_PersonalArea"))
                {
                    if(!string.IsNullOrEmpty(Intent?.Extras?.GetString("shortcut_id")))
                    {
                        string orderId = Intent.Extras.GetString("shortcut_id");
                        FavouriteOdv target = null;
                        // Linear search comparing shortcut_id with each favourite's Label, where
                        // the first match wins. If nothing matches, target stays null and the trip
                        // section still opens with a null Destination.
                        foreach (FavouriteOdv fav in ProfileManager.Instance.GetFavouriteOdvsPersonalArea())
                        {
                            if (orderId.Equals(fav.Label))
                            {
                                target = fav;
                                break;
                            }
                        }
                        // set the position to current position
                        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TripPage_ResolveCurrentPosition", true);
                        //create a EvletroBundle with the destination
                        EvletroBundle evletroBundle = new EvletroBundle(null);
                        // Origin stays null, together with the TripPage_ResolveCurrentPosition
                        // flag stored above. The bundle keys Origin and Destination are what the
                        // trip section receives.
                        evletroBundle.PutValue("Origin", null);
                        evletroBundle.PutValue("Destination", target);
                        // switch to the trip section
                        NavigationManager.Instance.ClearNavigationStack();
                        // The stack is cleared before the switch, so the bundle reaches a fresh
                        // trips root.
                        NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS, evletroBundle);
                        NavigationManager.Instance.MasterDetailPage.IsPresented = false;
                    }
                }
            }
        }

        /// <summary>
        /// DUMMY to avoid crash when using the MessagingCenter
        /// </summary>
        protected virtual void UpdateShortcuts()
        { }

        // emulator test

        private bool IsEmulator()
        {
            // Heuristic checks on the fingerprint, model, manufacturer, brand, device and product
            // strings of the build, where any single match counts as an emulator. OnCreate passes
            // the result to SetTestMode, so TestMode is rewritten on every start.
            return Build.Fingerprint.StartsWith("generic")
                    || Build.Fingerprint.StartsWith("unknown")
                    || Build.Model.Contains("google_sdk")
                    || Build.Model.Contains("Emulator")
                    || Build.Model.Contains("Android SDK built for x86")
                    || Build.Manufacturer.Contains("Genymotion")
                    || (Build.Brand.StartsWith("generic") && Build.Device.StartsWith("generic"))
                    || "google_sdk".Equals(Build.Product);
        }

        // Activity extentions

        protected void InitActivity()
        {
            // Configure SoftInput adjust behavior
            Xamarin.Forms.Application.Current.On<Xamarin.Forms.PlatformConfiguration.Android>().UseWindowSoftInputModeAdjust(WindowSoftInputModeAdjust.Resize);

            // The subscription comes before the direct call, so later "UpdateShortcuts" messages
            // also reach the overridable method.
            MessagingCenter.Subscribe<object>(this, "UpdateShortcuts", (obj) =>
            {
                UpdateShortcuts();
            });
            UpdateShortcuts();



            InitMessageOfTheDay();
            // The progress overlay is added to the content after the banner, so a visible overlay
            // sits above it in the frame.
            InitProgressView();
            // Runtime permission requests exist only from Marshmallow on. Older versions grant
            // permissions at install, so both calls are skipped there.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)   // Only required for over marshmallow
            {
                InitAdditionalPermissions();
                GetPermissions();
            }

            // This must precede CheckIntentForNavigationContent, because the reply to its request
            // for the current trip arrives as NavigationSendCurrentTripParameters.
            SubscribeForNavigationMessages();

            // Order of the three checks: a push reference first, then the navigation request, then
            // a "data" link.
            CheckIntentForPushNotification(Intent);
            CheckIntentForNavigationContent(Intent);
            CheckIntentForLink(Intent);
        }

        // A link the startup activity hands on ("data") opens its page.
        private void CheckIntentForLink(Intent intent)
        {
            // Only an Android.Net.Uri under "data" is used, and any other type or missing extras
            // are ignored. The Uri is rebuilt through its string, so a string that System.Uri
            // rejects throws here.
            if (intent.Extras?.Get("data") is Android.Net.Uri link)
                AppConfig.Instance.OpenUriHelper.OpenUri(new System.Uri(link.ToString()));
        }

        /// <summary>
        /// Runs right before GetPermissions, so an override's work is done before permissions are
        /// checked.
        /// </summary>
        protected virtual void InitAdditionalPermissions()
        {
            //Inherited classes may overwrite this Method.
        }

        /// <summary>
        /// Gathers every missing permission into a single request. REQUEST_ID_MULTIPLE_PERMISSIONS
        /// routes the answer to the multi branch of OnRequestPermissionsResult. The rationale
        /// dialog's confirm button calls this again.
        /// </summary>
        protected void GetPermissions()
        {
            Permission WritePermission = ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage);
            Permission LocationPermission = ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessFineLocation);
            Permission CoarseLocationPermission = ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessCoarseLocation);

            List<string> PermissionsToRequest = new List<string>();

            // Location is requested only when both fine and coarse are denied, and then both
            // together. When coarse alone is granted, no location permission is requested.
            if (LocationPermission.Equals(Permission.Denied) && CoarseLocationPermission.Equals(Permission.Denied))
            {
                PermissionsToRequest.Add(Manifest.Permission.AccessFineLocation);
                PermissionsToRequest.Add(Manifest.Permission.AccessCoarseLocation);
            }

            if (WritePermission.Equals(Permission.Denied))
            {
                PermissionsToRequest.Add(Manifest.Permission.WriteExternalStorage);
            }

            // Each configured extra permission is checked on its own, and only the missing ones
            // are added. A null list adds nothing.
            if (CompanionAppConfig.Instance.Additional_Permissions != null)
            {
                for (int i = 0; i < CompanionAppConfig.Instance.Additional_Permissions.Count; i++)
                {
                    Permission additionalPermission = ContextCompat.CheckSelfPermission(this, CompanionAppConfig.Instance.Additional_Permissions[i].AndroidPermission);
                    if (additionalPermission.Equals(Permission.Denied))
                        PermissionsToRequest.Add(CompanionAppConfig.Instance.Additional_Permissions[i].AndroidPermission);
                }
            }

            // With nothing missing, no request is made and OnRequestPermissionsResult is not
            // called.
            if (PermissionsToRequest.Any())
            {
                RequestPermissions(PermissionsToRequest.ToArray(), AndroidPermissionManager.REQUEST_ID_MULTIPLE_PERMISSIONS);
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {

            // Request code 5 is the single-permission path, so only the first entry of each array
            // is passed on. An interrupted request gives empty arrays and counts as refused.
            if(requestCode == AndroidPermissionManager.REQUEST_ID_SINGLE_PERMISSION)
            {
                InvokeOnPermissionResult(permissions.FirstOrDefault(), grantResults.Length > 0 ? grantResults[0] : Permission.Denied);
            }

            else if (requestCode == AndroidPermissionManager.REQUEST_ID_MULTIPLE_PERMISSIONS)
            {
                // Seeded with Granted for every configured extra permission. Those already granted
                // were never requested and are absent from the arrays, so the seed gives the later
                // lookup a key and counts them as granted.
                Dictionary<string, Permission> permissionResults = new Dictionary<string, Permission>();

                for (int i = 0; CompanionAppConfig.Instance.Additional_Permissions != null && i < CompanionAppConfig.Instance.Additional_Permissions.Count(); i++)
                {
                    permissionResults[CompanionAppConfig.Instance.Additional_Permissions[i].AndroidPermission] = Permission.Granted;
                }

                // An interrupted multi request delivers empty arrays. In that case nothing is
                // evaluated and no dialog appears.
                if (grantResults.Count() > 0)
                {
                    for (int i = 0; i < permissions.Count(); i++)
                    {
                        // Actual results overwrite the seeds by name, with permissions and
                        // grantResults treated as parallel arrays.
                        permissionResults[permissions[i]] = grantResults[i];
                    }

                    List<EvletroPermission> affectedPermissions = new List<EvletroPermission>();
                    StringBuilder sb = null;

                    // Extra permissions that are not granted add their localized rationale. Those
                    // without RationaleTextId are left out of both the message and the affected
                    // list.
                    for (int i = 0; CompanionAppConfig.Instance.Additional_Permissions != null && i < CompanionAppConfig.Instance.Additional_Permissions.Count(); i++)
                    {
                        if (!permissionResults[CompanionAppConfig.Instance.Additional_Permissions[i].AndroidPermission].Equals(Permission.Granted) 
                            && CompanionAppConfig.Instance.Additional_Permissions[i].RationaleTextId != null)
                        {
                            if (sb == null)
                            {
                                sb = new StringBuilder();
                            }
                            sb.Append(I18n.Get(CompanionAppConfig.Instance.Additional_Permissions[i].RationaleTextId));
                            // A blank line separates the rationale paragraphs, and Trim removes
                            // the last trailing one when the dialog is built.
                            sb.Append("\n\n");
                            affectedPermissions.Add(CompanionAppConfig.Instance.Additional_Permissions[i]);
                        }
                    }

                    // Built-in rationales exist only for denied fine location, storage and camera,
                    // so coarse location alone adds no text. Example: with fine location and
                    // storage denied, the message is the location text, a blank line, then the
                    // storage text, and two entries are affected.
                    for (int i = 0; i < permissions.Count(); i++)
                    {
                        if (Manifest.Permission.AccessFineLocation == permissions[i] && grantResults[i] == Permission.Denied)
                        {
                            if (sb == null)
                            {
                                sb = new StringBuilder();
                            }
                            sb.Append(I18n.Get("Permissions_Rationale_Location"));
                            sb.Append("\n\n");
                            affectedPermissions.Add(new EvletroPermission(Manifest.Permission.AccessFineLocation, null, null, "Permissions_Rationale_Location"));
                            // Analytics is tracked only for fine location, for both the declined
                            // and the accepted outcome.
                            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.LOCATION_DECLINED);
                        }
                        else if(Manifest.Permission.AccessFineLocation == permissions[i] && grantResults[i] == Permission.Granted)
                        {
                            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.LOCATION_ACCEPTED);
                        }

                        else if (Manifest.Permission.WriteExternalStorage == permissions[i] && grantResults[i] == Permission.Denied)
                        {
                            if (sb == null)
                            {
                                sb = new StringBuilder();
                            }
                            sb.Append(I18n.Get("Permissions_Rationale_Storage"));
                            sb.Append("\n\n");
                            affectedPermissions.Add(new EvletroPermission(Manifest.Permission.WriteExternalStorage, null, null, "Permissions_Rationale_Storage"));
                        }
                        else if (Manifest.Permission.Camera == permissions[i] && grantResults[i] == Permission.Denied)
                        {
                            if (sb == null)
                            {
                                sb = new StringBuilder();
                            }
                            sb.Append(I18n.Get("Permissions_Rationale_Camera"));
                            sb.Append("\n\n");
                            affectedPermissions.Add(new EvletroPermission(Manifest.Permission.Camera, null, null, "Permissions_Rationale_Camera"));
                        }
                    }

                    if (sb != null)
                    {
                        for (int i = 0; i < affectedPermissions.Count; i++)
                        {
                            // ShouldShowRequestPermissionRationale is false once the user has
                            // chosen not to be asked again. The single combined dialog appears if
                            // at least one affected permission may still be asked, and the return
                            // keeps it from being shown more than once.
                            if (ShouldShowRequestPermissionRationale(affectedPermissions[i].AndroidPermission))
                            {
                                ShowPermissionRationaleDialog(
                                    sb.ToString().Trim(),
                                    (o, positiveEvent) => {
                                        // Confirming starts a fresh GetPermissions pass, which
                                        // again requests only what is still missing; cancelling
                                        // does nothing.
                                        GetPermissions();
                                    },
                                    (o, negativeEvent) => { }
                                    );
                                return;
                            }
                        }
                    }
                }
            }
        }

        private void ShowPermissionRationaleDialog(string message, EventHandler<DialogClickEventArgs> positiveClick, EventHandler<DialogClickEventArgs> negativeClick)
        {
            // Plain platform dialog with localized Confirm and Cancel labels, with the given
            // handlers attached directly to the buttons.
            Android.App.AlertDialog dialog = new Android.App.AlertDialog.Builder(this)
                .SetMessage(message)
                .SetPositiveButton(I18n.Get("Confirm"), positiveClick)
                .SetNegativeButton(I18n.Get("Cancel"), negativeClick)
                .Create();
            dialog.Show();
        }

        public void InitMessageOfTheDay(string sidebarMenuEntry = null)
        {
            // Without an argument, only the general banner is built and only if none exists. A
            // section entry always rebuilds the banner for that section.
            if (_motdFormsView != null && sidebarMenuEntry == null){
                return;
            }
            // The banner is rendered and attached through the activity that Forms holds as its
            // context.
            Activity activity = Xamarin.Forms.Forms.Context as Activity;

            // The old native view is detached before the field is cleared, so it does not stay on
            // screen under a new banner.
            if (_nativeView != null && sidebarMenuEntry != null && _motdFormsView != null){
                if (_nativeView.Parent == null){
                    ((ViewGroup)_nativeView).RemoveView(_nativeView);
                }
                else{
                    ((ViewGroup)_nativeView.Parent).RemoveView(_nativeView);
                }
                
                _motdFormsView = null;
            }
            
            // The general banner needs a URL keyed by the language code alone. A section banner
            // may also use the entry directly followed by the language code, for example entry "X"
            // with language "en" gives "Xen". If neither key exists, nothing is built, and a
            // previous banner has already been removed for a section call.
            if (AppConfig.Instance.MessageOfTheDayUrl != null){
                // if we have Urls add the MessageOfTheDayView
                if (AppConfig.Instance.MessageOfTheDayUrl.ContainsKey(I18n.LANGUAGE) || (sidebarMenuEntry != null && AppConfig.Instance.MessageOfTheDayUrl.ContainsKey(sidebarMenuEntry + I18n.LANGUAGE)))
                {
                    IDeviceAndAppInfo info = DependencyService.Get<IDeviceAndAppInfo>();
                    _motdFormsView = MessageOfTheDayView.CreateInstance(sidebarMenuEntry);
                    _motdFormsView.WidthRequest = info.ScreenWidth_XF;
                    // The first layout is full screen width and 1 unit tall. The native view
                    // starts 0 pixels high until the size event reports the real height.
                    _motdFormsView.Layout(new Rectangle(0, 0, info.ScreenWidth_XF, 1));
                    IVisualElementRenderer renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(_motdFormsView, activity);
                    _nativeView = renderer.View;

                    // register handlers for size changes and closing of the MessageOfTheDay view
                    // in order to resize or remove the MessageOfTheDay stuff...
                    EventHandler<double> messageOfTheDayViewSizeChangedHandler = null;
                    // Both handler variables are declared before they are assigned, so the closed
                    // handler can remove itself and its partner.
                    messageOfTheDayViewSizeChangedHandler = (object sender, double height) =>
                    {
                        _motdFormsView.Layout(new Rectangle(0, 0, info.ScreenWidth_XF, height));
                        // The Forms height is in device-independent units and is converted to
                        // pixels. Fractions are cut off first, so 48.9 becomes 48, and at a
                        // density of 2.0 this gives 96 pixels.
                        _nativeView.LayoutParameters.Height = (int)Android.Util.TypedValue.ApplyDimension(Android.Util.ComplexUnitType.Dip, (int)height, activity.Resources.DisplayMetrics);
                        _nativeView.RequestLayout();
                    };
                    _motdFormsView.MessageOfTheDayViewSizeChanged += messageOfTheDayViewSizeChangedHandler;

                    EventHandler messageOfTheDayViewClosedHandler = null;
                    messageOfTheDayViewClosedHandler = (object sender, EventArgs e) =>
                    {
                        // Does nothing when the banner was already closed or replaced, so a late
                        // event cannot act on a banner that is gone.
                        if (_motdFormsView == null)
                        {
                            return;
                        }
                        _motdFormsView.MessageOfTheDayViewClosed -= messageOfTheDayViewClosedHandler;
                        _motdFormsView.MessageOfTheDayViewSizeChanged -= messageOfTheDayViewSizeChangedHandler;
                        // Removal and clearing run through RunOnUiThread. Clearing _motdFormsView
                        // lets the next InitMessageOfTheDay call build a new banner.
                        activity.RunOnUiThread(() =>
                        {
                            if (_nativeView.Parent != null)
                            {
                                ((ViewGroup)_nativeView.Parent).RemoveView(_nativeView);
                            }
                            _motdFormsView = null;
                        });
                    };
                    _motdFormsView.MessageOfTheDayViewClosed += messageOfTheDayViewClosedHandler;

                    // Full width, zero height and bottom gravity, so the banner grows upward from
                    // the bottom edge as size events arrive.
                    FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 0);
                    layoutParams.Gravity = GravityFlags.Bottom;
                    _nativeView.LayoutParameters = layoutParams;
                    // Honours a HideMotD message received before the banner existed.
                    if(_isMotDHidden)
                        _motdFormsView.IsVisible = false;
                    activity.AddContentView(_nativeView, renderer.View.LayoutParameters);
                }
            }
        }
        private void InitProgressView()
        {
            // Only one overlay is built unless the InitNewProgressView message clears the field
            // first.
            if (_progressView != null)
            {
                return;
            }
            IDeviceAndAppInfo info = DependencyService.Get<IDeviceAndAppInfo>();
            _progressView = new ProgressView();
            // Sized in Forms units to the full screen, while the native view below fills its
            // parent.
            _progressView.Layout(new Rectangle(0, 0, (int)info.ScreenWidth_XF, (int)info.ScreenHeight_XF));

            IVisualElementRenderer renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext(_progressView, this);
            Android.Views.View nativeView = renderer.View;
            nativeView.LayoutParameters = new global::Android.Widget.FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            this.AddContentView(nativeView, renderer.View.LayoutParameters);

            // Layout is forced after attaching, so the Forms content is measured against the
            // attached native view.
            _progressView.ForceLayout();
            nativeView.RequestLayout();


            // handle progress view "show"-event
            MessagingCenter.Subscribe<object>(this, "ShowProgressView", (sender) =>
            {
                // Each show, show-with-text and hide message is applied on the main thread, and
                // the flag is set before the overlay becomes visible. This form shows the
                // localized "PleaseWait" text.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _isShowingProgress = true;
                    _progressView.UpdateText(I18n.Get("PleaseWait"));
                    _progressView.IsVisible = true;
                    _progressView.ForceLayout();
                    nativeView.RequestLayout();
                });
            });

            // handle progress view "show"-event with text
            MessagingCenter.Subscribe<object, string>(this, "ShowProgressView", (sender, arg) =>
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _isShowingProgress = true;
                    // Same as the plain show message, but with the caller's text in place of
                    // "PleaseWait".
                    _progressView.UpdateText(arg);
                    _progressView.IsVisible = true;
                    _progressView.ForceLayout();
                    nativeView.RequestLayout();
                });
            });

            // handle progress view "set on cancelled" event
            MessagingCenter.Subscribe(this, "SetProgressViewOnCancel", (object sender, ProgressViewCancelledHandler arg) =>
            {
                // A handler shows the cancel button bound to it, and null hides the button. Unlike
                // the show and hide messages, this runs on the sender's thread.
                if(arg != null)
                {
                    _progressView.ShowCancelButton(arg);
                }
                else
                {
                    _progressView.HideCancelButton();
                }
            });

            // handle progress view "hide"-event
            MessagingCenter.Subscribe<object>(this, "HideProgressView", (sender) =>
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // Clearing the flag lets OnBackPressed reach the base handling again.
                    _isShowingProgress = false;
                    _progressView.IsVisible = false;
                    _progressView.ForceLayout();
                    nativeView.RequestLayout();
                });
            });

            //Handle progress view "initialize" event
            MessagingCenter.Subscribe<SettingsPickerLanguage>(this, "InitNewProgressView", (sender) =>
            {
                // Only messages sent by SettingsPickerLanguage trigger this. Nulling the field
                // bypasses the early return, so a new overlay and native view are built and added.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    //Reset _progressView in order to call InitProgressView()
                    _progressView = null;
                    InitProgressView();
                });
            });

        }

        protected override void OnNewIntent(Intent intent)
        {
            // Used when the running activity gets a new intent. Only push references and links are
            // checked here, not navigation requests.
            base.OnNewIntent(intent);
            CheckIntentForPushNotification(intent); // Called when the app receives a new push notification and the app is in foreground or background 
            CheckIntentForLink(intent);
        }

        private void CheckIntentForPushNotification(Intent intent)
        {
            // Keys are tried in order: "reference", "Reference", then "INFO_ID", and the first
            // non-empty value wins. The first two are cut at the first colon, so "abc:12" becomes
            // "abc", while INFO_ID is used whole.
            string reference = string.Empty;
            if(intent.GetStringExtra("reference") != null)
            {
                reference = intent.GetStringExtra("reference").Split(':')[0];
            }

            if (string.IsNullOrEmpty(reference) && intent.GetStringExtra("Reference") != null)
            {
                reference = intent.GetStringExtra("Reference").Split(':')[0];
            }

            if (string.IsNullOrEmpty(reference) && intent.GetStringExtra("INFO_ID") != null)
            {
                reference = intent.GetStringExtra("INFO_ID");
            }

            if (!string.IsNullOrEmpty(reference))
            {
                global::Evletro.Companion.Efa.Views.Notification.NotificationHandler handler = new global::Evletro.Companion.Efa.Views.Notification.NotificationHandler();
                // A notification handler is created for each call and gets only the extracted
                // reference.
                handler.HandleNewNotificationFromBackground(reference); 
            }
            // Stores the intent as the activity's Intent, so the widget checks in OnResume and the
            // shortcut readers see the newest one.
            Intent = intent;
    }
        #region Location Navigation

        // Check for navigation keys in intent

        private void CheckIntentForNavigationContent(Intent intent)
        {
            // Both configuration switches must be on, the same condition under which
            // SubscribeForNavigationMessages subscribes.
            if (!AppConfig.Instance.EnableNavigationAsAService)
                return;

            if (!AppConfig.Instance.TripDetails_ShowNavigationButton)
                return;

            // This method is invoked by the Android OS, when the user taps an widget notification.
            // If the user taps a trip widget, there are two extra keys:
            // 1. NavigationKeys.NavigationStartingIntent: Distinguishes between taps on trip widgets 
            //     and taps on navigation notifications from other widget extensions
            // 2. NavigationKeys.NavigationTripParameters: Contains the finished location information of the trip
            // Here, the dependency service is enabled for the current page
            if (intent != null && intent.HasExtra(Keys.NavigationKeys.NavigationStartingIntent))
                MessagingCenter.Send(this, Keys.NavigationKeys.NavigationGetCurrentTripParameters);
        }

        private void SubscribeForNavigationMessages()
        {
            if (!AppConfig.Instance.EnableNavigationAsAService)
                return;

            if (!AppConfig.Instance.TripDetails_ShowNavigationButton)
                return;

            // If the system receives this message, it should route to the current trip
            MessagingCenter.Unsubscribe<AndroidNavigationService, Trip>(this, Keys.NavigationKeys.NavigationSendCurrentTripParameters);
            // The earlier Unsubscribe lets repeated InitActivity calls leave exactly one handler.
            // That handler switches to the navigation section and pushes a details page for the
            // trip and its destination.
            MessagingCenter.Subscribe<AndroidNavigationService, Trip>(this, Keys.NavigationKeys.NavigationSendCurrentTripParameters, (sender, trip) =>
            {
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.NAVIGATION);
                NavigationManager.Instance.PushAsync(
                    new NavigationDetailPage(trip, trip.Destination),
                    false, false
                );
            });
        }
        #endregion

        /// <summary>
        /// Simulates flight mode activation/deactivation for testing the navigation.
        /// The flag will be saved in the global data manager.
        /// </summary>
        /// <param name="enabled">true, if flight mode should be activated.</param>
        [Export("SetFakeFlightMode")]
        public void SetFakeFlightMode(bool enabled)
        {
            // Export exposes the method to Java under the given name, so external test tooling can
            // call it. The value is stored as a bool under "FakeFlightModeEnabled".
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("FakeFlightModeEnabled", enabled);
        }

        /// <summary>
        /// Gets the flight mode activated state for testing the navigation.
        /// </summary>
        /// <returns>true, if flight mode is activated.</returns>
        [Export("GetFakeFlightMode")]
        public bool GetFakeFlightMode()
        {
            // A missing key reads as false. The stored value is cast to bool, so a non-bool stored
            // under this key makes the cast throw.
            if (!GlobalDataManager.Instance.HasGlobalValue("FakeFlightModeEnabled")) {
                return false;
            }
            return (bool)GlobalDataManager.Instance.GetGlobalValue("FakeFlightModeEnabled");
        }

        /// <summary>
        /// Overwrites the efa config key.
        /// </summary>
        /// <param name="efaConfigKey">Efa config key.</param>
        [Export("SetEfaConfigKey")]
        public void SetEfaConfigKey(string efaConfigKey)
        {
            // The key is handed to ProfileManager unchanged; GetEfaConfigKey reads it back from
            // there.
            ProfileManager.Instance.SetActiveEfaKey(efaConfigKey);
        }

        /// <summary>
        /// Gets the efa config key.
        /// </summary>
        /// <returns>The efa config key.</returns>
        [Export("GetEfaConfigKey")]
        public string GetEfaConfigKey()
        {
            return ProfileManager.Instance.GetActiveEfaKey();
        }


        /// <summary>
        /// Overwrites the TestMode value. This value is used for automated tests.
        /// </summary>
        /// <param name="enabled">true, if test mode should be activated.</param>
        [Export("SetTestMode")]
        public void SetTestMode(bool enabled)
        {
            // OnCreate also calls this with the emulator check result, so a value set from outside
            // holds only until the next OnCreate.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("TestMode", enabled);
        }
    }
}
