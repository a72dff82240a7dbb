/*
 * Drives a home-screen widget that shows trips between a stored origin and destination. Broadcasts
 * reach OnReceive, which clears the per-widget trip cache on reset, configure and swap events and
 * lets the base class route update broadcasts to OnUpdate. UpdateAppWidget then renders from
 * cached state: a one-shot message, the trip list, a no-trips text, or a waiting text that starts
 * a TripRequest. The request answers through the IHttpListener methods, which write trips or a
 * message into GlobalDataManager and broadcast another update, so each fetch ends in a second
 * render. Origin, destination and extra settings come from per-widget ProfileManager settings.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Views;
using Android.Widget;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Trip;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Droid.Widget.TripWidget;
using System;
using System.Collections.Generic;
using AndroidColor = Android.Graphics.Color;
using Object = Java.Lang.Object;
using Uri = Android.Net.Uri;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Companion.Droid.Widget
{
    /// <summary>
    /// Base provider for the journey widget. Subclasses set _widgetProviderType, _configureActivity and
    /// _mainAppActivity and implement InitAppConfigIfNecessary. Fetched trips are cached in
    /// GlobalDataManager under KeyForTrips(id). A null cache entry means "fetch", and an empty list
    /// means "nothing found".
    /// </summary>
    public abstract class CompanionTripWidget : AppWidgetProvider, IHttpListener
    {
        /// <summary>
        /// Global keys shared by all widgets: a one-shot message consumed by the next render, and
        /// the tick count of the last finished request.
        /// </summary>
        public const string AdditionalMessageIntentKey = "AdditionalMessageIntentKey";
        public const string LastUpdateKey = "LastUpdateKey";

        protected Type _widgetProviderType;
        protected Type _configureActivity;
        protected Type _mainAppActivity;

        /// <summary>
        /// Latest request per widget id; used to abort an older request and to ignore responses
        /// from superseded ones.
        /// </summary>
        protected readonly Dictionary<int, TripRequest> _tripRequests = new Dictionary<int, TripRequest>();
        /// <summary>
        /// Parameter keys that RequestTrips strips from the profile's trip parameters.
        /// </summary>
        protected List<String> _additionalEfaSettingsToRemove = new List<String>();

        /// <summary>
        /// Context of the latest UpdateAppWidget call; SendUpdateIntent relies on it being set.
        /// </summary>
        protected Context _context;

        /// <summary>
        /// Called first in UpdateAppWidget, before any I18n text or application resource is read.
        /// </summary>
        protected abstract void InitAppConfigIfNecessary(Context context);

        /// <summary>
        /// Builds and starts one trip request for a widget and tags it with the widget id, so the
        /// listener callbacks know which widget to update. The cache entry is removed before the
        /// start, so any render in the meantime shows the waiting text. Any exception is logged and
        /// swallowed, which leaves the cache entry missing.
        /// </summary>
        protected void RequestTrips(Odv origin, Odv destination, string settings, int appWidgetId)
        {
            try
            {
                // Only one request per widget stays live; an active earlier one is aborted.
                if (_tripRequests.ContainsKey(appWidgetId) && _tripRequests[appWidgetId].IsActive)
                {
                    _tripRequests[appWidgetId].Abort();
                }
                GlobalDataManager.Instance.RemoveGlobalValue(KeyForTrips(appWidgetId));
                EfaConfig activeEfa = ProfileManager.Instance.GetActiveEfa();
                TripRequest tripRequest = new TripRequest(origin, destination, this);
                tripRequest.Tag = appWidgetId;
                tripRequest.EfaConfig = activeEfa;
                tripRequest.RequiresEFASession = activeEfa.RequiresSession;
                tripRequest.UseRealtime = true;
                tripRequest.SetCalcTime(-1, false);
                tripRequest.AddAdditionalParamenter("itOptionsActive", "1");
                tripRequest.AddAdditionalParamenter("ptOptionsActive", "1");
                tripRequest.AddAdditionalParamenter("imparedOptionsActive", "1");
                tripRequest.AddAdditionalParamenter("excludedMeans", "checkbox");
                ProfileManager.Instance.AddTripParameter(tripRequest.AdditionalParameters, null);
                // The filter covers every parameter present so far, including the four added
                // above. It drops keys listed in _additionalEfaSettingsToRemove and any key
                // starting with exclMOT_.
                Dictionary<string, List<string>> validParameters = new Dictionary<string, List<string>>();
                foreach (string key in tripRequest.AdditionalParameters.Keys)
                {
                    if (!_additionalEfaSettingsToRemove.Contains(key) && !key.StartsWith("exclMOT_"))
                    {
                        validParameters.AddOrReplace(key, tripRequest.AdditionalParameters[key]);
                    }
                }
                tripRequest.AdditionalParameters = validParameters;
                // Widget settings are added after filtering, so they are never stripped. Example:
                // 'a=1&b&c=2=3' adds a=1 and c=2; 'b' has no '=' and is skipped, and anything
                // after a second '=' is dropped. The empty string from GetSettings splits into one
                // empty pair and adds nothing.
                if (settings != null)
                {
                    string[] parameterPairs = settings.Split('&');
                    foreach (string parameterPair in parameterPairs)
                    {
                        string[] parameterExtract = parameterPair.Split('=');
                        if (parameterExtract.Length > 1)
                        {
                            tripRequest.AddAdditionalParamenter(parameterExtract[0], parameterExtract[1]);
                        }
                    }
                }
                _tripRequests.AddOrReplace(appWidgetId, tripRequest);
                tripRequest.Start();
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error in Request Trip Task in CompanionTripWidget: " + e.ToString());
            }
        }

        /// <summary>
        /// Renders one widget from cached state and wires its click targets. The branch is chosen
        /// in this order: a pending one-shot message, then a non-empty trip list, then an empty
        /// list (no trips found). A missing entry comes last and shows the waiting text.
        /// </summary>
        public void UpdateAppWidget(Context context, AppWidgetManager appWidgetManager, int appWidgetId)
        {
            InitAppConfigIfNecessary(context);
            _context = context;
            var origin = GetOrigin(appWidgetId);
            var destination = GetDestination(appWidgetId);
            var settings = GetSettings(appWidgetId);
            RemoteViews views = new RemoteViews(context.PackageName, Resource.Layout.widget_trip);
            List<Com.Evletro.Common.Efa.Basic.Trip> trips = (List<Com.Evletro.Common.Efa.Basic.Trip>)GlobalDataManager.Instance.GetGlobalValue(KeyForTrips(appWidgetId));
            // Stored as DateTime ticks. Dividing by TicksPerMillisecond (10,000) gives
            // milliseconds, so 50,000,000 ticks become 5,000 ms before formatting.
            var lastUpdate = GlobalDataManager.Instance.HasGlobalValue(LastUpdateKey) ? (long)GlobalDataManager.Instance.GetGlobalValue(LastUpdateKey) : 0;
            String originName = string.Empty;
            if (origin != null)
            {
                originName = origin.FullName;
            }
            String destinationName = string.Empty;
            if (destination != null)
            {
                destinationName = destination.FullName;
            }
            views.SetTextViewText(Resource.Id.header_origin_label, I18n.Get("OriginLabel"));
            views.SetTextViewText(Resource.Id.header_destination_label, I18n.Get("DestinationLabel"));
            views.SetTextViewText(Resource.Id.header_origin_name, originName);
            views.SetTextViewText(Resource.Id.header_destination_name, destinationName);
            String timeTemplate = I18n.Get("Time_Template");
            views.SetTextViewText(Resource.Id.footer_lastupdate, timeTemplate.Replace("-time-", DateTimeHelper.GetTimeString(lastUpdate / TimeSpan.TicksPerMillisecond)));
            AndroidColor primaryColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"]).ToAndroid();
            views.SetInt(Resource.Id.header_layout, "setBackgroundColor", (int)primaryColor);
            AndroidColor toolbarTextColor = ((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["ToolbarElementColor"]).ToAndroid();
            views.SetTextColor(Resource.Id.header_origin_label, toolbarTextColor);
            views.SetTextColor(Resource.Id.header_destination_label, toolbarTextColor);
            views.SetTextColor(Resource.Id.header_origin_name, toolbarTextColor);
            views.SetTextColor(Resource.Id.header_destination_name, toolbarTextColor);
            views.SetTextColor(Resource.Id.footer_lastupdate_label, toolbarTextColor);
            views.SetTextColor(Resource.Id.footer_lastupdate, toolbarTextColor);
            // Read and removed together, so a message is shown for exactly one render. The next
            // update falls back to the trip cache.
            object additionalMessage = GlobalDataManager.Instance.GetGlobalValue(AdditionalMessageIntentKey);
            GlobalDataManager.Instance.RemoveGlobalValue(AdditionalMessageIntentKey);
            if (additionalMessage != null)
            {
                EvletroLogger.d("WIdget - Show errormessage");
                views.SetViewVisibility(Resource.Id.info_text_view, ViewStates.Visible);
                views.SetTextViewText(Resource.Id.info_text_view, (string)additionalMessage);
                views.SetViewVisibility(Resource.Id.navigation_layout, ViewStates.Gone);
                views.SetViewVisibility(Resource.Id.footer_lastupdate_label, ViewStates.Gone);
                views.SetViewVisibility(Resource.Id.footer_lastupdate, ViewStates.Gone);
                views.SetViewVisibility(Resource.Id.footer_layout, ViewStates.Visible);
            }
            else if (trips != null && trips.Count != 0)
            {
                EvletroLogger.d("WIdget - Show trips");
                views.SetTextViewText(Resource.Id.footer_lastupdate_label, I18n.Get("TripWidget_LastUpdate"));
                views.SetViewVisibility(Resource.Id.footer_lastupdate_label, ViewStates.Visible);
                views.SetViewVisibility(Resource.Id.footer_lastupdate, ViewStates.Visible);
                views.SetViewVisibility(Resource.Id.footer_layout, ViewStates.Visible);
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(KeyForTrips(appWidgetId), trips);
                Intent intent = new Intent(context, typeof(WidgetTripListService));
                intent.PutExtra("appWidgetId", appWidgetId);
                // Passed as a type name followed by its assembly name, the assembly-qualified form
                // that Type.GetType can resolve.
                intent.PutExtra("MainActivityType", _mainAppActivity.FullName + ", " + _mainAppActivity.Assembly.FullName);
                // Using the intent's own URI form as its data makes intents for different widget
                // ids compare as different. The host therefore does not reuse one list adapter for
                // several widgets.
                Uri data = Uri.Parse(intent.ToUri(IntentUriType.Scheme));
                intent.SetData(data);

                views.SetRemoteAdapter(Resource.Id.trips_list_view, intent);
                appWidgetManager.NotifyAppWidgetViewDataChanged(appWidgetId, Resource.Id.trips_list_view);
                views.SetViewVisibility(Resource.Id.info_text_view, ViewStates.Gone);
                views.SetViewVisibility(Resource.Id.trips_list_view, ViewStates.Visible);
                views.SetScrollPosition(Resource.Id.trips_list_view, 0);

                Intent widgetListTemplateIntent = new Intent(_context, _mainAppActivity);
                widgetListTemplateIntent.SetAction("TripWidgetDetails");
                widgetListTemplateIntent.PutExtra("appWidgetId", appWidgetId);
                // Mutable because the template is merged with fill-in intents from the individual
                // list rows. The request code appWidgetId keeps one PendingIntent per widget.
                PendingIntent widgetListTemplatePendingIntent = PendingIntent.GetActivity(context, appWidgetId, widgetListTemplateIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Mutable);
                views.SetPendingIntentTemplate(Resource.Id.trips_list_view, widgetListTemplatePendingIntent);

            }
            else
            {
                views.SetViewVisibility(Resource.Id.info_text_view, ViewStates.Visible);
                if (trips != null && trips.Count == 0)
                {
                    views.SetTextViewText(Resource.Id.info_text_view, I18n.Get("Error_NoTrips_Header"));
                    views.SetViewVisibility(Resource.Id.footer_lastupdate_label, ViewStates.Gone);
                    views.SetViewVisibility(Resource.Id.footer_lastupdate, ViewStates.Gone);
                    views.SetViewVisibility(Resource.Id.footer_layout, ViewStates.Visible);
                    EvletroLogger.d("WIdget - Show no trips found"); 
                }
                else
                {
                    EvletroLogger.d("WIdget - Show please wait");
                    views.SetViewPadding(Resource.Id.info_text_view, 30, 2, 70, 2);
                    views.SetTextViewText(Resource.Id.info_text_view, I18n.Get("PleaseWait"));
                    views.SetViewVisibility(Resource.Id.footer_layout, ViewStates.Gone);
                    views.SetViewVisibility(Resource.Id.trips_list_view, ViewStates.Gone);
                    // trips is always null in this branch. Origin or destination is null when its
                    // setting is missing, and then no request is started.
                    if (origin != null && destination != null && trips == null)
                    {
                        RequestTrips(origin, destination, settings, appWidgetId);
                    }
                }
            }

            int[] appWidgetIds = new int[1]
            {
            appWidgetId
            };

            // Footer tap sends an update broadcast carrying ResetRequest, which OnReceive turns
            // into a cache clear so the widget fetches again.
            Intent updateIntent = new Intent(context, _widgetProviderType);
            updateIntent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
            updateIntent.PutExtra("appWidgetIds", appWidgetIds);
            updateIntent.PutExtra("ResetRequest", string.Empty);

            PendingIntent updatePendingIntent = PendingIntent.GetBroadcast(context, appWidgetId, updateIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            views.SetOnClickPendingIntent(Resource.Id.footer_layout, updatePendingIntent);

            // Same component and request code as the footer intent, but the different action keeps
            // the two PendingIntents apart.
            Intent swapOriginDestinationIntent = new Intent(context, _widgetProviderType);
            swapOriginDestinationIntent.SetAction("SwapOriginDestination");
            swapOriginDestinationIntent.PutExtra("appWidgetIds", appWidgetIds);
            PendingIntent swapOriginDestinationPendigIntent = PendingIntent.GetBroadcast(context, appWidgetId, swapOriginDestinationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            views.SetOnClickPendingIntent(Resource.Id.header_swap_button, swapOriginDestinationPendigIntent);

            Intent goToConfigurationIntent = new Intent(_context, _mainAppActivity);
            goToConfigurationIntent.SetAction("TripWidgetOpenTrips");
            goToConfigurationIntent.PutExtra("appWidgetId", appWidgetId);
            PendingIntent goToConfigurationPendingIntent = PendingIntent.GetActivity(_context, appWidgetId, goToConfigurationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            views.SetOnClickPendingIntent(Resource.Id.header_layout, goToConfigurationPendingIntent);

            appWidgetManager.UpdateAppWidget(appWidgetId, views);
        }

        /// <summary>
        /// Cache clears happen before base.OnReceive, which hands APPWIDGET_UPDATE broadcasts that
        /// carry an appWidgetIds extra to OnUpdate, so that render finds no entry and fetches
        /// again. Reset and swap intents carry appWidgetIds, and only element 0 is used.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            int appWidgetId = intent.GetIntExtra("appWidgetId", -1);
            AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
            if (intent.HasExtra("ResetRequest"))
            {
                int[] resetWidgetIds = intent.GetIntArrayExtra("appWidgetIds");
                GlobalDataManager.Instance.RemoveGlobalValue(KeyForTrips(resetWidgetIds[0]));
            }
            if (intent.HasExtra("ComingFromConfigureActivity"))
            {
                GlobalDataManager.Instance.RemoveGlobalValue(KeyForTrips(appWidgetId));

            }
            if ("SwapOriginDestination".Equals(intent.Action))
            {
                int[] swapWidgetIds = intent.GetIntArrayExtra("appWidgetIds");
                GlobalDataManager.Instance.RemoveGlobalValue(KeyForTrips(swapWidgetIds[0]));
                Odv origin = GetOrigin(swapWidgetIds[0]);
                Odv destination = GetDestination(swapWidgetIds[0]);
                var settings = GetSettings(swapWidgetIds[0]);
                // Writes the destination as the new origin and the origin as the new destination.
                // The intent is then relabelled as an update so the base class renders the swapped
                // widget.
                SaveOdvString(destination, origin, settings, swapWidgetIds[0]);
                intent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
            }
            base.OnReceive(context, intent);
            // The configure activity sends a single appWidgetId, not the appWidgetIds array the
            // base class dispatches on, so the widget is rendered here directly.
            if (intent.HasExtra("ComingFromConfigureActivity"))
            {
                UpdateAppWidget(context, appWidgetManager, appWidgetId);

            }
        }

        /// <summary>
        /// Triggers a render of one widget by broadcasting an update to the provider class. A
        /// non-null message is stored first, so that render shows it instead of the trip list.
        /// </summary>
        protected void SendUpdateIntent(string additionalMessage, int appWidgetId)
        {
            Intent updateIntent = new Intent(_context, _widgetProviderType);
            updateIntent.SetAction("android.appwidget.action.APPWIDGET_UPDATE");
            int[] appWidgetIds = new int[1]
            {
            appWidgetId
            };
            updateIntent.PutExtra("appWidgetIds", appWidgetIds);
            if (additionalMessage != null)
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(AdditionalMessageIntentKey, additionalMessage);
            }
            PendingIntent.GetBroadcast(_context, appWidgetId, updateIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            _context.SendBroadcast(updateIntent);
        }

        protected Odv GetOrigin(int appWidgetId)
        {
            Odv origin = null;
            if (ProfileManager.Instance.HasAppSetting("ProfileManagerTripWidgetOriginString_" + appWidgetId.ToString()))
            {
                origin = GetOdv((string)ProfileManager.Instance.GetAppSetting("ProfileManagerTripWidgetOriginString_" + appWidgetId.ToString()));
            }
            return origin;
        }

        protected Odv GetDestination(int appWidgetId)
        {
            Odv destination = null;
            if (ProfileManager.Instance.HasAppSetting("ProfileManagerTripWidgetDestinationString_" + appWidgetId.ToString()))
            {
                destination = GetOdv((string)ProfileManager.Instance.GetAppSetting("ProfileManagerTripWidgetDestinationString_" + appWidgetId.ToString()));
            }
            return destination;
        }

        protected string GetSettings(int appWidgetId)
        {
            string settingsString = string.Empty;
            if (ProfileManager.Instance.HasAppSetting("ProfileManagerTripWidgetSettingsString_" + appWidgetId.ToString()))
            {
                settingsString = (string)ProfileManager.Instance.GetAppSetting("ProfileManagerTripWidgetSettingsString_" + appWidgetId.ToString());
            }
            return settingsString;
        }

        /// <summary>
        /// Parses the '#'-separated form written by OdvString and returns null unless there are at
        /// least four fields. Type defaults to stop when absent. The sixth to eighth fields, when
        /// present, are read as X, Y and Omc. Example: 'A#B# #42' gives Name A, PlaceName B, no
        /// global id, Id 42, Type stop.
        /// </summary>
        public static Odv GetOdv(string odvString)
        {
            string[] parts = odvString.Split('#');
            Odv odv = null;
            if (parts.Length > 3)
            {
                odv = new Odv();
                odv.Name = parts[0];
                odv.PlaceName = parts[1];
                var globalId = parts[2];
                if (!string.IsNullOrWhiteSpace(globalId))
                    odv.AdditionalStopInfo.GlobalId = globalId;
                odv.Id = parts[3];
                if (parts.Length > 4)
                {
                    odv.Type = parts[4];
                }
                else
                {
                    odv.Type = "stop";
                }
                if (parts.Length > 5)
                {
                    odv.CoordX = double.Parse(parts[5]);
                }
                if (parts.Length > 6)
                {
                    odv.CoordY = double.Parse(parts[6]);
                }
                if (parts.Length > 7)
                {
                    odv.Omc = int.Parse(parts[7]);
                }
            }
            return odv;
        }

        /// <summary>
        /// Stores origin, destination and settings for a widget under the same keys that GetOrigin,
        /// GetDestination and GetSettings read.
        /// </summary>
        private void SaveOdvString(Odv origin, Odv destination, string settingsString, int appWidgetId)
        {
            ProfileManager.Instance.AddAppSetting("ProfileManagerTripWidgetOriginString_" + appWidgetId.ToString(), CompanionTripWidgetConfigureActivity.OdvString(origin));
            ProfileManager.Instance.AddAppSetting("ProfileManagerTripWidgetDestinationString_" + appWidgetId.ToString(), CompanionTripWidgetConfigureActivity.OdvString(destination));
            ProfileManager.Instance.AddAppSetting("ProfileManagerTripWidgetSettingsString_" + appWidgetId.ToString(), settingsString);
        }

        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            foreach (int appWidgetId in appWidgetIds)
            {
                UpdateAppWidget(context, appWidgetManager, appWidgetId);
            }
        }

        /// <summary>
        /// Removes each deleted widget's stored origin, destination, settings and stop index.
        /// </summary>
        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            foreach (int appWidgetId in appWidgetIds)
            {
                ProfileManager.Instance.RemoveAppSetting("ProfileManagerTripWidgetOriginString_" + appWidgetId.ToString());
                ProfileManager.Instance.RemoveAppSetting("ProfileManagerTripWidgetDestinationString_" + appWidgetId.ToString());
                ProfileManager.Instance.RemoveAppSetting("ProfileManagerTripWidgetSettingsString_" + appWidgetId.ToString());
                ProfileManager.Instance.RemoveAppSetting("ProfileManagerTripWidgetStopIndexString_" + appWidgetId.ToString());
            }
        }

        public override void OnEnabled(Context context)
        {
        }

        public override void OnDisabled(Context context)
        {
        }

        /// <summary>
        /// Maps the request status to a message: no network; 4xx or timeout; 5xx. Any other status
        /// falls back to the no-trips text. The message reaches the widget through
        /// SendUpdateIntent.
        /// </summary>
        protected void HandleError(EvletroHttpStatus evletroHttpStatusCode, int appWidgetId)
        {
            string text;
            if (evletroHttpStatusCode == EvletroHttpStatus.NoNetworkAvailable)
            {
                text = I18n.Get("Error_NoConnectionToServer_Header");
            }
            else if (EvletroHttpStatus.Http4xx == evletroHttpStatusCode || evletroHttpStatusCode == EvletroHttpStatus.Timeout)
            {
                text = I18n.Get("Error_Http4xx_Header");
            }
            else if (evletroHttpStatusCode == EvletroHttpStatus.Http5xx)
            {
                text = I18n.Get("Error_Http5xx_Header");
            }
            else
            {
                text = I18n.Get("Error_NoTrips_Header");
            }
            SendUpdateIntent(text, appWidgetId);
        }

        public string KeyForTrips(int appWidgetId) { return "Widget_trips_" + appWidgetId.ToString(); }

        /// <summary>
        /// Records the finish time, then shows an error for the widget named in the request's Tag.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(LastUpdateKey, DateTime.Now.Ticks);
            HandleError(request.EvletroHttpStatusCode, (int)request.Tag);
        }

        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
        }

        public void OnResponseReceived(HttpRequest req)
        {
            // A response from a request that a newer request for the same widget replaced is
            // ignored, so it cannot overwrite fresher results.
            TripRequest tripRequest = (TripRequest)req;
            if (_tripRequests.ContainsKey((int)tripRequest.Tag) && _tripRequests[(int)tripRequest.Tag] != tripRequest)
            {
                return;
            }
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(LastUpdateKey, DateTime.Now.Ticks);
            // Zero trips are reported as an error message. Only a non-empty list is cached, and
            // the update broadcast that follows renders it.
            if (tripRequest.Trips.Count == 0)
            {
                HandleError(tripRequest.EvletroHttpStatusCode, (int)tripRequest.Tag);
            }
            else
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(KeyForTrips((int)tripRequest.Tag), tripRequest.Trips);
                SendUpdateIntent(null, (int)tripRequest.Tag);
            }
        }
    }
}
