/*
 * Lets the user set up a trip widget. It reads the widget id from the launching intent, then waits
 * for a page to post "OdvComboSelected". When that arrives, it stores the chosen origin,
 * destination and settings string in ProfileManager under keys that end in the widget id. The
 * selection is read from GlobalDataManager and then removed there. The activity result starts as
 * Canceled and becomes Ok only after that message is handled, and both OnStop and OnDestroy
 * broadcast an update to the widget provider. A full-screen ProgressView overlay is shown, hidden
 * or given a cancel button through MessagingCenter messages.
 */
using System;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.Evletro.Common.Droid;
using Com.Evletro.Common.Droid.Views;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Settings;
using Com.Evletro.Companion.Controller.Page;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AlertDialog = Android.App.AlertDialog;
using ApplicationInfo = Android.Content.PM.ApplicationInfo;

namespace Com.Evletro.Companion.Droid.Widget.TripWidget
{
    public class CompanionTripWidgetConfigureActivity : EvletroActivity
    {
 
        /// <summary>
        /// Key prefixes for ProfileManager app settings, each followed by the widget id; for
        /// example, widget 42's origin is stored under ProfileManagerTripWidgetOriginString_42.
        /// </summary>
        public const string ProfileManagerTripWidgetOriginString = "ProfileManagerTripWidgetOriginString_";
        public const string ProfileManagerTripWidgetDestinationString = "ProfileManagerTripWidgetDestinationString_";
        public const string ProfileManagerTripWidgetStopIndexString = "ProfileManagerTripWidgetStopIndexString_";
        public const string ProfileManagerTripWidgetSettingsString = "ProfileManagerTripWidgetSettingsString_";

        /// <summary>
        /// Id of the widget being configured, read in OnCreate and used for every settings key and
        /// update intent.
        /// </summary>
        protected int _appWidgetId;
        /// <summary>
        /// Component class that every update intent built here is addressed to.
        /// </summary>
        protected Type _widgetProviderType;
     
        protected Com.Evletro.Common.Views.ProgressView _progressView;

        public CompanionTripWidgetConfigureActivity ()
        {
        }

        /// <summary>
        /// Builds the overlay once; the null check turns repeat calls into no-ops until
        /// InitNewProgressView clears the field.
        /// </summary>
        protected void InitProgressView ()
        {
            if (_progressView != null) {
                return;
            }
            IDeviceAndAppInfo deviceAndAppInfo = DependencyService.Get<IDeviceAndAppInfo> (DependencyFetchTarget.NewInstance);
            // The Forms view is laid out at the full screen size reported by IDeviceAndAppInfo
            // before it is rendered natively.
            Rectangle screenSize = new Rectangle (0, 0, (int)deviceAndAppInfo.ScreenWidth_XF, (int)deviceAndAppInfo.ScreenHeight_XF);
            _progressView = new Com.Evletro.Common.Views.ProgressView ();
            _progressView.Layout (screenSize);
            // Creates the native Android view for the Forms element and adds it over the existing
            // content, stretched to match the parent in both directions.
            IVisualElementRenderer renderer = Xamarin.Forms.Platform.Android.Platform.CreateRendererWithContext (_progressView, this);
            Android.Views.View nativeElement = renderer.View;
            nativeElement.LayoutParameters = new FrameLayout.LayoutParams (ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            AddContentView (nativeElement, renderer.View.LayoutParameters);
            _progressView.ForceLayout ();
            nativeElement.RequestLayout ();
            // Without an argument the localized "PleaseWait" text is shown; the string overload
            // below shows the supplied text instead; each show/hide handler marshals its UI
            // changes onto the main thread.
            MessagingCenter.Subscribe<object> (this, "ShowProgressView", (sender) => {
                MainThreadHelper.InvokeOnMainThread (() => {
                    _progressView.UpdateText (I18n.Get ("PleaseWait", null));
                    _progressView.IsVisible = true;
                    _progressView.ForceLayout ();
                    nativeElement.RequestLayout ();
                 
                });
            });
            MessagingCenter.Subscribe<object, string> (this, "ShowProgressView", (sender, arg) => {
                MainThreadHelper.InvokeOnMainThread (() => {
                    _progressView.UpdateText (arg);
                    _progressView.IsVisible = true;
                    _progressView.ForceLayout ();
                    nativeElement.RequestLayout ();
                  
                });
            });
            // A null handler hides the cancel button; a non-null one shows it and wires it to that
            // handler.
            MessagingCenter.Subscribe<object, ProgressViewCancelledHandler> (this, "SetProgressViewOnCancel", (sender, arg) => {
                if (arg != null) {
                    _progressView.ShowCancelButton (arg);
                } else {
                    _progressView.HideCancelButton ();
                }
            });
            MessagingCenter.Subscribe<object> (this, "HideProgressView", (sender) => {
                MainThreadHelper.InvokeOnMainThread (() => {
                    _progressView.IsVisible = false;
                    _progressView.ForceLayout ();
                    nativeElement.RequestLayout ();
                    
                });
            });
            // Drops the current overlay reference and calls InitProgressView again, which then
            // passes the null check and builds a new overlay.
            MessagingCenter.Subscribe<SettingsPickerLanguage> (this, "InitNewProgressView", (sender) => {
                MainThreadHelper.InvokeOnMainThread (() => {
                    _progressView = null;
                    InitProgressView ();
                });
            });
        }

        protected override void OnCreate(Bundle savedInstanceState) 
        {
            // Toolbar resource and device language are set up before base.OnCreate runs.
            FormsAppCompatActivity.ToolbarResource = Resource.Layout.toolbar;
            Com.Evletro.Common.Droid.I18n.AndroidLocale.ResetDeviceLanguage ();
            base.OnCreate(savedInstanceState);

            // Starting with Canceled means that leaving before a selection is made reports the
            // configuration as cancelled to the widget host.
            SetResult (Android.App.Result.Canceled);

            Bundle extras = Intent.Extras;
            // A missing extra yields InvalidAppwidgetId, and the activity then finishes at once;
            // ImageHelper.ANDROID_PACKAGE is still set before that check.
            _appWidgetId = Intent.GetIntExtra(AppWidgetManager.ExtraAppwidgetId, AppWidgetManager.InvalidAppwidgetId);
            ImageHelper.ANDROID_PACKAGE = Application.PackageName;
            if (_appWidgetId == AppWidgetManager.InvalidAppwidgetId) {
              
                Finish();
            }
        }



        protected override void OnResume ()
        {
            base.OnResume ();
            // If Forms.Context points at a different activity, that activity is finished so that
            // only this one stays open.
            if (Xamarin.Forms.Forms.Context is Android.App.Activity) {
                Android.App.Activity activity = (Android.App.Activity)Xamarin.Forms.Forms.Context;
                if (activity != this) {
                    activity.Finish ();
                }
            }
           
                     
            // Active only while resumed, since OnPause unsubscribes; the three global values are
            // removed right after reading so a later configuration does not pick them up.
            MessagingCenter.Subscribe<Page>(this, "OdvComboSelected", (sender) =>
            {
                Odv origin = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN);
                Odv destination = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION);
                string settingsString = (string)GlobalDataManager.Instance.GetGlobalValue("TripWidgetSettings");
                GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN);
                GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION);
                GlobalDataManager.Instance.RemoveGlobalValue("TripWidgetSettings");
                
                // Clears the stored stop index for this widget before the new origin and
                // destination are saved.
                ProfileManagerRemoveAppSettingWidgetId (_appWidgetId); 
                
                SaveOdvString(origin, destination, settingsString, _appWidgetId);

                // The result intent carries the update action and widget id; Ok tells the host the
                // widget is configured.
                Intent updateIntent = new Intent( this, _widgetProviderType);
                updateIntent.SetAction( AppWidgetManager.ActionAppwidgetUpdate );
                updateIntent.PutExtra( AppWidgetManager.ExtraAppwidgetId, _appWidgetId ); 
                SetResult (Android.App.Result.Ok, updateIntent);             
                      
                Finish();
                // Below Android 10 (API 29) the home screen is also started after finishing.
                if ((int)Android.OS.Build.VERSION.SdkInt < (int)Android.OS.BuildVersionCodes.Q) { // effective < 10  
                    Intent startMain = new Intent(Intent.ActionMain);
                    startMain.AddCategory(Intent.CategoryHome);
                    this.StartActivity (startMain);    
                }
            });          
        }

        private void ProfileManagerRemoveAppSettingWidgetId (int appWidgetId)
        {       
            ProfileManager.Instance.RemoveAppSetting (ProfileManagerTripWidgetStopIndexString + appWidgetId.ToString ());
        }

        protected override void OnStop ()
        {            
            base.OnStop ();
            // Asks the provider to redraw this widget whenever the activity stops; the
            // ComingFromConfigureActivity extra marks the request's source.
            Intent updateIntent = new Intent( this, _widgetProviderType);
            updateIntent.SetAction( AppWidgetManager.ActionAppwidgetUpdate );
            updateIntent.PutExtra( AppWidgetManager.ExtraAppwidgetId, _appWidgetId ); 
            updateIntent.PutExtra("ComingFromConfigureActivity", true);
            SendBroadcast(updateIntent);
           
        }

        protected override void OnDestroy ()
        {
            base.OnDestroy ();
            // Sends the same update broadcast again, then removes all five overlay subscriptions
            // made in InitProgressView.
            Intent updateIntent = new Intent( this, _widgetProviderType);
            updateIntent.SetAction (AppWidgetManager.ActionAppwidgetUpdate);
            updateIntent.PutExtra(AppWidgetManager.ExtraAppwidgetId, _appWidgetId);
            updateIntent.PutExtra("ComingFromConfigureActivity", true);
            SendBroadcast(updateIntent);
            MessagingCenter.Unsubscribe<object> (this, "ShowProgressView");
            MessagingCenter.Unsubscribe<object, string> (this, "ShowProgressView");
            MessagingCenter.Unsubscribe<object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel");
            MessagingCenter.Unsubscribe<object> (this, "HideProgressView");
            MessagingCenter.Unsubscribe<SettingsPickerLanguage> (this, "InitNewProgressView");
        }

        protected override void OnPause ()
        {
            base.OnPause ();
            // Pairs with the subscription made in OnResume.
            MessagingCenter.Unsubscribe<Page>(this, "OdvComboSelected");
        }

        /// <summary>
        /// Writes the three values under their prefixes plus _appWidgetId; for example, widget 42's
        /// destination goes to ProfileManagerTripWidgetDestinationString_42.
        /// </summary>
        protected void SaveOdvString (Odv origin, Odv destination, string settingsString, int appWidgetId)
        {       
            ProfileManager.Instance.AddAppSetting (ProfileManagerTripWidgetOriginString + _appWidgetId.ToString (), OdvString (origin));
            ProfileManager.Instance.AddAppSetting (ProfileManagerTripWidgetDestinationString + _appWidgetId.ToString (), OdvString (destination));
            ProfileManager.Instance.AddAppSetting (ProfileManagerTripWidgetSettingsString + _appWidgetId.ToString (), settingsString);
        }

        /// <summary>
        /// Serializes an Odv as eight '#'-separated fields: name, place name, global id, id, type,
        /// x, y and omc. The global id is used only when the active Efa has UseGlobalId set and the
        /// stop has a non-empty one. Otherwise that slot holds a single space, so the field count
        /// stays the same. For example, a stop without a global id gives "Name#Place#
        /// #Id#Type#X#Y#Omc" with the values filled in.
        /// </summary>
        public static string OdvString (Odv odv)
        {
            string odvString = odv.Name + "#" + odv.PlaceName;
            if (ProfileManager.Instance.GetActiveEfa ().UseGlobalId && odv.AdditionalStopInfo != null && odv.AdditionalStopInfo.GlobalId != null && odv.AdditionalStopInfo.GlobalId.Length > 0) {
                odvString += "#" + odv.AdditionalStopInfo.GlobalId;
            } else {
                odvString += "# ";
            }
            odvString += "#" + odv.Id;
            odvString += "#" + odv.Type;
            odvString += "#" + odv.CoordX.ToString ();
            odvString += "#" + odv.CoordY.ToString ();
            odvString += "#" + odv.Omc.ToString ();
            return odvString;
        }
    }
    
}
