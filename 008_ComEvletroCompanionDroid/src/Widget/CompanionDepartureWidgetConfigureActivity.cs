/*
 * Serves as the configuration screen for a departure widget. It reports Canceled until the stop
 * finder page publishes a chosen stop through MessagingCenter. It then stores that stop under
 * per-widget setting keys and finishes with an OK result that carries an update intent. The widget
 * id comes from the launching intent in OnCreate, and the subscription is live only between
 * OnResume and OnPause.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Com.Evletro.Common.Droid;
using Com.Evletro.Common.Droid.I18n;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Droid.Widget.TripWidget;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Application = Xamarin.Forms.Application;
using Exception = System.Exception;

namespace Com.Evletro.Companion.Droid.Widget
{
    public class CompanionDepartureWidgetConfigureActivity : EvletroActivity
    {
        /// <summary>
        /// Setting-key prefixes with the widget id appended, so the stop of widget 7 is stored
        /// under ProfileManagerWidgetStopString_7.
        /// </summary>
        public const string ProfileManagerWidgetStopString = "ProfileManagerWidgetStopString_";
        public const string ProfileManageWidgetStopsCurrentPositionString = "ProfileManageWidgetStopsCurrentPositionString_";
        public const string ProfileManagerWidgetStopIsCurrentPosition = "ProfileManagerWidgetStopIsCurrentPosition";
        public const string ProfileManageWidgetDistanceCurrentPositionString = "ProfileManageWidgetDistanceCurrentPositionString_";
        public const string ProfileManageWidgetStopIndexString = "ProfileManageWidgetStopIndexString_";

        /// <summary>
        /// Id of the widget being configured; 0 means the launching intent carried none.
        /// </summary>
        protected int _appWidgetId;
        protected Type _widgetProviderType;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            ToolbarResource = Resource.Layout.toolbar;
            AndroidLocale.ResetDeviceLanguage();
            base.OnCreate(savedInstanceState);
            // Canceled is the default so that leaving the screen any way other than by picking a
            // stop reports the configuration as cancelled to the widget host.
            SetResult(Result.Canceled);
            var extras = Intent.Extras;
            _appWidgetId = Intent.GetIntExtra("appWidgetId", 0);
            ImageHelper.ANDROID_PACKAGE = base.Application.PackageName;
            // 0 is the fallback for a missing id, so the activity closes without configuring
            // anything.
            if (_appWidgetId == 0)
            {
                Finish();
                return;
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            if (Forms.Context is Activity activity && activity != this)
            {
                activity.Finish();
            }
            // Subscribing here and unsubscribing in OnPause keeps a single handler, active only
            // while the screen is in front. The handler removes the stop from GlobalDataManager as
            // it reads it, so the stop is consumed once, then clears this widget's
            // current-position settings and saves the stop.
            MessagingCenter.Subscribe<Page>(this, "OdvSelected", sender =>
            {
                Odv odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_POINT_WIDGET);
                GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_POINT_WIDGET);
                ProfileManagerRemoveAppSettingWidgetId(_appWidgetId); 
                SaveOdvString(odv, _appWidgetId);
                var resultValue = new Intent(this, _widgetProviderType);
                resultValue.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
                resultValue.PutExtra("appWidgetId", _appWidgetId);
                SetResult(Result.Ok, resultValue);
                Finish();
                // On SDK 28 and below the home screen is also brought to the front after
                // finishing.
                if ((int)Build.VERSION.SdkInt <= 28)
                {
                    Intent intent = new Intent(Intent.ActionMain);
                    intent.AddCategory(Intent.CategoryHome);
                    StartActivity(intent);
                }
            }, null);
        }

        private void ProfileManagerRemoveAppSettingWidgetId(int appWidgetId) 
        {
            ProfileManager.Instance.RemoveAppSetting(ProfileManageWidgetStopIndexString + appWidgetId.ToString());
            ProfileManager.Instance.RemoveAppSetting(ProfileManageWidgetStopsCurrentPositionString + appWidgetId.ToString());
            ProfileManager.Instance.RemoveAppSetting(ProfileManagerWidgetStopIsCurrentPosition + appWidgetId.ToString());
            ProfileManager.Instance.RemoveAppSetting(ProfileManageWidgetDistanceCurrentPositionString + appWidgetId.ToString());
        }

        protected override void OnStop()
        {
            base.OnStop();
            // ComingFromConfigureActivity makes a provider such as CompanionTripWidget drop its
            // cached data for this widget and redraw it. OnDestroy sends the same broadcast again.
            Intent intent = new Intent(this, _widgetProviderType);
            intent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
            intent.PutExtra("appWidgetId", _appWidgetId);
            intent.PutExtra("ComingFromConfigureActivity", true);
            SendBroadcast(intent);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Intent intent = new Intent(this, _widgetProviderType);
            intent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
            intent.PutExtra("appWidgetId", _appWidgetId);
            intent.PutExtra("ComingFromConfigureActivity", true);
            SendBroadcast(intent);
        }

        protected override void OnPause()
        {
            base.OnPause();
            MessagingCenter.Unsubscribe<Page>(this, "OdvSelected");
        }

        protected void SaveOdvString(Odv odv, int appWidgetId)
        {
            ProfileManager.Instance.AddAppSetting(ProfileManagerWidgetStopString + _appWidgetId.ToString(), OdvString(odv));
        }

        /// <summary>
        /// Joins Name, PlaceName, GlobalId, Id and Type with '#'. When no global id is used, a
        /// single space fills the GlobalId field so the positions stay fixed. Example: Name A,
        /// PlaceName B, Id 42, Type stop gives 'A#B# #42#stop', and CompanionTripWidget.GetOdv
        /// reads the ' ' back as no global id.
        /// </summary>
        public static string OdvString(Odv odv)
        {
            string returnString = odv.Name + "#" + odv.PlaceName;
            if (ProfileManager.Instance.GetActiveEfa().UseGlobalId&& odv.AdditionalStopInfo?.GlobalId != null && odv.AdditionalStopInfo.GlobalId.Length > 0)
                returnString = returnString + "#" + odv.AdditionalStopInfo.GlobalId;
            else
                returnString += "# ";
            returnString = returnString + "#" + odv.Id;
            returnString = returnString + "#" + odv.Type;

            return returnString;
        }

    }
}
