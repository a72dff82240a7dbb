/*
 * Drives an Android home-screen widget that lists departures either for one configured stop or for
 * stops near the device. Each update reads per-widget app settings and process-wide global values,
 * then renders one of three states: a one-shot message, a waiting or no-departures text, or the
 * departure list. When nothing is cached yet, the update starts a departure request or a location
 * lookup. Results come back through the DepartureHelper listener callbacks and the location
 * events, which store departures, nearby stops or an error text in global values and broadcast an
 * update intent, so a later UpdateAppWidget call renders them. OnReceive clears cached values for
 * refresh and configuration intents before the base dispatch, and it handles arrow taps by moving
 * a stored stop index.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Net;
using Android.Widget;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Companion.Droid.Widget
{
    /// <summary>
    /// Abstract widget provider that also acts as the departure listener for its own
    /// DepartureHelper. Subclasses supply InitAppConfigIfNecessary, and the three Type fields give
    /// the receiver and activity targets that UpdateAppWidget and SendUpdateIntent put into
    /// intents.
    /// </summary>
    public abstract class CompanionDepartureWidget : AppWidgetProvider, DepartureHelper.DepartureListener
    {
        /// <summary>
        /// Global-data key for a one-shot message. SendUpdateIntent writes it, and the next
        /// UpdateAppWidget reads it and removes it, so each message is shown once.
        /// </summary>
        public const string AdditionalMessageIntentKey = "AdditionalMessageIntentKey";
        /// <summary>
        /// Global-data key for the nearby-stops list. It carries no widget id, so every widget of
        /// the process reads and clears the same list.
        /// </summary>
        public const string KeyForStops = "DepartureWidgetOdvListKey";
        /// <summary>
        /// Receiver type for the update, refresh and arrow broadcasts, so those intents come back
        /// to OnReceive of the concrete provider.
        /// </summary>
        protected Type _widgetProviderType;
        protected Type _configureActivity;
        protected Type _mainAppActivity;

        protected DepartureHelper _departureHelper;
        /// <summary>
        /// Widget id this instance answers for. RequestDepartures sets it, and it is also set
        /// before a location lookup, because the asynchronous callbacks and SendUpdateIntent only
        /// have this field to know which widget they update.
        /// </summary>
        private int _appWidgetId;
        protected bool _isOdvSelected;
        protected Context _context;
        /// <summary>
        /// Filled one departure at a time by OnNewDeparture, sorted and published by
        /// OnDepartureRequestFinished, and emptied by RequestDepartures.
        /// </summary>
        protected List<Departure> _departures = new List<Departure>();

        private List<Odv> _stops = new List<Odv>();
        /// <summary>
        /// Parallel to _stopsString: entry i of each list belongs to nearby stop i, and both are
        /// joined into per-widget settings.
        /// </summary>
        private List<string> _distanceString = new List<string>();
        private List<String> _stopsString = new List<string>();

        private Com.Evletro.Common.Profile.ProfileManager _profileManagerInstance;

        private EvletroLocationManager _locationManager;

        protected abstract void InitAppConfigIfNecessary(Context context);

        public CompanionDepartureWidget()
        {
            // The helper gets this instance as its listener, so departure and nearby-stop results
            // arrive on the same object that started the request.
            _departureHelper = new DepartureHelper(this);
        }

        protected void RequestDepartures(Odv odv, int appWidgetId)
        {
            // Stored before the request so that OnDepartureRequestFinished and SendUpdateIntent
            // target this widget when the answer arrives.
            _appWidgetId = appWidgetId;
            //we always clear the departures first, and only set the new list
            //afterwards - so that we do not miss out new departures that might
            //come in before the initial request has finished
            _departures.Clear();
            // With the cached list gone, any UpdateAppWidget that runs before the answer arrives
            // finds null departures and shows the waiting text instead of an old list.
            GlobalDataManager.Instance.RemoveGlobalValue(KeyForDepartures(appWidgetId));
            _departureHelper.RequestDeparturesWithoutAssignedStops(odv, -1, false, 30);
        }

        /// <summary>
        /// Starts the asynchronous lookup that ends in OnNearbyStopsDetermined, or in an error
        /// message sent through SendUpdateIntent. A fresh position is resolved to an address right
        /// away; otherwise a one-shot position fetch is started and its result comes back into this
        /// method.
        /// </summary>
        private void ResolveCurrentEvletroPosition()
        {
            //before we do anything else, let's check internet access:
            //in case we do not have any internet access, show an error message
            INetworkInformation networkInformation = DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance);
            // Without internet access no location lookup is started; the widget only gets the
            // connection error text.
            if (!networkInformation.HasInternetAccess())
            {
                SendUpdateIntent(I18n.Get("Error_NoConnectionToServer_Header"));
                return;
            }

            // The manager is created lazily and kept on the instance, so repeated calls reuse it
            // together with its IsRunning state.
            if (_locationManager == null)
            {
                _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
            }

            // A position reported as no older than 5 seconds is turned into an address directly,
            // and the answer arrives in ResolveCurrentPostion_OnPositionResolved.
            if (EvletroLocationManager.HasPositionNotOlderThanSeconds(5))
            {
                _locationManager.OnPositionResolved += ResolveCurrentPostion_OnPositionResolved;
                _locationManager.OnPositionError += LocationManager_OnPositionError;
                _locationManager.ResolvePositionToAddress(EvletroLocationManager.LastDeterminedPosition);
            }
            else
            {
                //start location listering...
                _locationManager.OnPositionAquired += ResolveCurrentPostion_OnPositionAquired;
                // Here the acquired position arrives in ResolveCurrentPostion_OnPositionAquired.
                // The fetch is only started when the manager is idle, so a lookup already in
                // progress delivers its result to these handlers.
                _locationManager.OnPositionError += LocationManager_OnPositionError;
                //check if manager is already running
                if (!_locationManager.IsRunning)
                {
                    //start getting location once
                    _locationManager.GetLocationOnce(default(EvletroDesiredAccuracy), TimeSpan.FromSeconds(30));
                }
            }
        }

        /// <summary>
        /// Each of the three location handlers detaches all three events first, so a later lookup
        /// on the same manager does not fire handlers from this one and subscriptions do not pile
        /// up.
        /// </summary>
        private void ResolveCurrentPostion_OnPositionAquired(object sender, EvletroPosition e)
        {
            _locationManager.OnPositionAquired -= ResolveCurrentPostion_OnPositionAquired;
            _locationManager.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
            _locationManager.OnPositionError -= LocationManager_OnPositionError;

            // Runs the position check again with the newly acquired position. If it counts as
            // recent, the address-resolving branch is taken this time.
            ResolveCurrentEvletroPosition();
        }

        private void LocationManager_OnPositionError(object sender, LocationManagerArgs args)
        {
            _locationManager.OnPositionError -= LocationManager_OnPositionError;
            _locationManager.OnPositionAquired -= ResolveCurrentPostion_OnPositionAquired;
            _locationManager.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;

            // For an OdvResolvingError with a status other than NotDefined, the message stays
            // empty. Being non-null, it still replaces the departure list in UpdateAppWidget.
            string additionalMessage = string.Empty;
                
            if (args.LocationErrorType == LocationErrorType.OdvResolvingError)
            {
                if (args.EvletroHttpStatus == EvletroHttpStatus.NotDefined)
                {
                    additionalMessage = I18n.Get("Error_CurrentPosition_NoOdvsFound");
                }
            }

            else if (args.LocationErrorType == LocationErrorType.ProviderError)
            {
                additionalMessage = I18n.Get("Error_CurrentPosition");
            }
            else if (args.LocationErrorType == LocationErrorType.LocationDisabledInApp ||
                     args.LocationErrorType == LocationErrorType.LocationDisabledInSystem)
            {
                // Picks the app-permission text when location is turned off in the app, and the
                // disabled text when it is turned off in the system.
                additionalMessage = I18n.Get(args.LocationErrorType == 
                                             LocationErrorType.LocationDisabledInApp ? 
                                                 "Error_CurrentPosition_AppPermission" : 
                                                 "Error_CurrentPosition_Disabled");
            }
            else
            {
                additionalMessage = I18n.Get("Error_CurrentPosition");
            }
            
            SendUpdateIntent(additionalMessage);
        }

        void ResolveCurrentPostion_OnPositionResolved(object sender, Odv e)
        {
            _locationManager.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
            _locationManager.OnPositionAquired -= ResolveCurrentPostion_OnPositionAquired;
            _locationManager.OnPositionError -= LocationManager_OnPositionError;

            // The resolved address becomes the origin for the nearby-stop search.
            Currentposition(e);
        }

        public void Currentposition(Odv odv)
        {
            // Passes 1000 and 5 to the helper unchanged. The stops come back through
            // OnNearbyStopsDetermined.
            _departureHelper.DetermineNearbyStops(odv, 1000, 5);
        }

        /// <summary>
        /// Builds and pushes the whole RemoteViews for one widget. The content comes from three
        /// sources, checked in this order: a pending one-shot message, a cached departure list, and
        /// otherwise a new request for nearby stops or departures. Buttons are wired on every pass,
        /// but the arrows only when nearby stops are known. It also sets _context, which
        /// SendUpdateIntent relies on later.
        /// </summary>
        public void UpdateAppWidget(Context context, AppWidgetManager appWidgetManager, int appWidgetId)
        {
            InitAppConfigIfNecessary(context);
            _context = context;
            List<Odv> stops = new List<Odv>();

            // The configured stop is parsed from the per-widget setting and is null when no stop
            // has been saved yet.
            Odv odv = GetStopOdv(appWidgetId);
            // The current-position flag is written only once per widget. Later, it is what starts
            // a location lookup when no nearby stops are cached.
            if (odv != null && odv.Type == "current_position" && (!Common.Profile.ProfileManager.Instance.HasAppSetting("ProfileManagerWidgetStopIsCurrentPosition" + appWidgetId)))
            {
                Common.Profile.ProfileManager.Instance.AddAppSetting("ProfileManagerWidgetStopIsCurrentPosition" + appWidgetId, "true");
            }


            RemoteViews views = new RemoteViews(context.PackageName, Resource.Layout.widget_departure);
            // Null means departures are neither cached nor requested yet. An empty list means a
            // request finished but found nothing.
            List<Departure> departures = (List<Departure>)GlobalDataManager.Instance.GetGlobalValue(KeyForDepartures(appWidgetId));

            string stopName = "";

            if (odv != null)
            {
                stopName = odv.FullName;
            }


            // Header colours are taken from the shared app resources and converted to Android
            // colour ints.
            Color color = (Color)Xamarin.Forms.Application.Current.Resources["PrimaryColor"];
            views.SetInt(Resource.Id.header_layout, "setBackgroundColor", color.ToAndroid());

            Color textColor = (Color)Xamarin.Forms.Application.Current.Resources["ToolbarElementColor"];
            views.SetTextColor(Resource.Id.header_stop_name, textColor.ToAndroid());

            // check if there is any extra info available that should be shown with the widget.
            // If so, clear the stored extra info and show it to the user.
            object additionalMessage = GlobalDataManager.Instance.GetGlobalValue(AdditionalMessageIntentKey);
            // Removed right after reading, so the message appears on this update only and later
            // updates go back to the departure states.
            GlobalDataManager.Instance.RemoveGlobalValue(AdditionalMessageIntentKey);

            // A pending message wins over any departure list and also hides the stop navigation
            // row.
            if (additionalMessage != null)
            {
                views.SetViewVisibility(Resource.Id.info_text_view, Android.Views.ViewStates.Visible);
                views.SetViewVisibility(Resource.Id.departures_list_view, Android.Views.ViewStates.Gone);
                views.SetTextViewText(Resource.Id.info_text_view, (string)additionalMessage);
                views.SetViewVisibility(Resource.Id.navigation_layout, Android.Views.ViewStates.Gone);
            }

            else if (departures == null || departures.Count == 0)
            {
                //no departures to list yet, so we display the info text instead
                views.SetViewVisibility(Resource.Id.info_text_view, Android.Views.ViewStates.Visible);
                views.SetViewVisibility(Resource.Id.departures_list_view, Android.Views.ViewStates.Gone);

                // An empty list means a request finished without results, so no new request is
                // started.
                if (departures != null && departures.Count == 0)
                {
                    views.SetTextViewText(Resource.Id.info_text_view, I18n.Get("Error_NoDepartures_Header"));
                }
                else
                {
                    // Only a configured stop with no departures requested yet leads to a new
                    // request. Without a stop, the widget just shows the waiting text.
                    if (odv != null && departures == null)
                    {
                        //Request all stops
                        if (appWidgetId > 0)
                        {
                            // Cached nearby stops mean a location lookup already finished. Their
                            // names and distances are written into per-widget settings, so arrow
                            // taps and later updates can use them.
                            if (GlobalDataManager.Instance.HasGlobalValue(KeyForStops))
                            {
                                stops = (List<Odv>) GlobalDataManager.Instance.GetGlobalValue(KeyForStops);
                                // An empty cached list skips this block and, further down, falls
                                // back to the configured stop.
                                if (stops.Count >= 1)
                                {
                                    _stopsString.Clear();
                                    _distanceString.Clear();
                                    foreach (var stop in stops)
                                    {
                                        _stopsString.Add(CompanionDepartureWidgetConfigureActivity.OdvString(stop));
                                        _distanceString.Add(stop.RoutedDistanceToOrigin);
                                    }
                                    // A stored index is kept only while it is inside the new list.
                                    // Example: index 2 with 5 stops selects stops[2] as the
                                    // widget's stop, while index 5 with 5 stops falls to the else
                                    // branch and resets to 0.
                                    if (Common.Profile.ProfileManager.Instance.HasAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId)
                                        && Convert.ToInt16(Common.Profile.ProfileManager.Instance.GetAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId)) < stops.Count)
                                    {
                                        int index = Convert.ToInt16(Common.Profile.ProfileManager.Instance.GetAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId));

                                        Common.Profile.ProfileManager.Instance.AddAppSetting("ProfileManagerWidgetStopString_" + appWidgetId, CompanionDepartureWidgetConfigureActivity.OdvString(stops[index]));
                                    }
                                    else
                                    {
                                        //Wenn hier erst keine gespeicherten Positionen angezeigt werden pass ich meine ProfileManager an und speichere den ersten Stop.
                                        Common.Profile.ProfileManager.Instance.AddAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId, "0");
                                        Common.Profile.ProfileManager.Instance.AddAppSetting("ProfileManagerWidgetStopString_" + appWidgetId, CompanionDepartureWidgetConfigureActivity.OdvString(stops[0]));
                                    }

                                    // Names are joined with '$' and distances with '#'. The
                                    // distances use '#' as their separator because they are split
                                    // on that character below.
                                    Common.Profile.ProfileManager.Instance.AddAppSetting("ProfileManageWidgetStopsCurrentPositionString_" + appWidgetId, String.Join("$", _stopsString));
                                    Common.Profile.ProfileManager.Instance.AddAppSetting("ProfileManageWidgetDistanceCurrentPositionString_" + appWidgetId, String.Join("#", _distanceString));
                                }
                            }
                            else
                            {
                                // With no cached stops, only widgets flagged as current-position
                                // widgets start a location lookup. Other widgets keep the empty
                                // list and go on to request departures for their stop.
                                if (Common.Profile.ProfileManager.Instance.HasAppSetting("ProfileManagerWidgetStopIsCurrentPosition" + appWidgetId))
                                {
                                    //This is just triggered when widget is created the first time
                                    _appWidgetId = appWidgetId;
                                    ResolveCurrentEvletroPosition();
                                    // Null keeps both the departure request below and the arrow
                                    // wiring from running; the lookup's callbacks trigger the next
                                    // update instead.
                                    stops = null;
                                }
                            }
                        }

                        //Wenn alle Haltestellen geladen sind, werden Abfahrten angezeigt und die Pfeile angepasst
                        if (stops?.Count > 0)
                        {
                            // The index and the distances are read back from the settings written
                            // above, so stops[index] and distanceForStops[index] refer to the same
                            // stop.
                            int index = Convert.ToInt16(Common.Profile.ProfileManager.Instance.GetAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId));
                            string[] distanceForStops = ((string)Common.Profile.ProfileManager.Instance.GetAppSetting("ProfileManageWidgetDistanceCurrentPositionString_" + appWidgetId)).Split("#");

                            // The arrows are hidden at the ends of the list. Example: with 4
                            // stops, index 0 hides the left arrow, index 3 hides the right one,
                            // and indexes 1 and 2 show both.
                            if (index == 0)
                            {
                                views.SetViewVisibility(Resource.Id.arrow_left, Android.Views.ViewStates.Invisible);
                                views.SetViewVisibility(Resource.Id.arrow_right, Android.Views.ViewStates.Visible);
                            }
                            else if ((stops.Count - 1) == index)
                            {
                                views.SetViewVisibility(Resource.Id.arrow_left, Android.Views.ViewStates.Visible);
                                views.SetViewVisibility(Resource.Id.arrow_right, Android.Views.ViewStates.Invisible);
                            }
                            else
                            {
                                views.SetViewVisibility(Resource.Id.arrow_left, Android.Views.ViewStates.Visible);
                                views.SetViewVisibility(Resource.Id.arrow_right, Android.Views.ViewStates.Visible);
                            }

                            views.SetTextViewText(Resource.Id.header_stop_name, I18n.Get("Widget_Currentposition"));
                            views.SetTextViewText(Resource.Id.navigation_stop_name, stops[index].FullName);
                            views.SetTextViewText(Resource.Id.navigation_distance, distanceForStops[index] + Common.I18n.I18n.Get("Meters"));
                            views.SetViewVisibility(Resource.Id.navigation_layout, Android.Views.ViewStates.Visible);
                            // Departures are requested for the selected nearby stop. This stop
                            // matches the stop string saved above, which
                            // OnDepartureRequestFinished compares against.
                            RequestDepartures(stops[index], appWidgetId);
                        }
                        //Falls es keine Haltestellen in der unmittelbaren Nähe gibt, dann wird wieder der Text angezeigt, aber die Pfeile sind nicht sichtbar.
                        else if (stops != null)
                        {
                            views.SetTextViewText(Resource.Id.header_stop_name, "");
                            views.SetTextViewText(Resource.Id.navigation_stop_name, "");
                            views.SetViewVisibility(Resource.Id.navigation_layout, Android.Views.ViewStates.Gone);
                            views.SetTextViewText(Resource.Id.header_stop_name, stopName);
                            // This is also the path for fixed-stop widgets, because stops starts
                            // as an empty list and stays empty when no lookup is needed.
                            RequestDepartures(odv, appWidgetId);
                        }
                     }

                    //increase size of the infotext view, which displays the message "Please wait..." in this case
                    views.SetViewPadding(Resource.Id.info_text_view, 30, 2, 70, 2);
                    views.SetTextViewText(Resource.Id.info_text_view, I18n.Get("PleaseWait"));
                }
            }
            else
            {
                // The list is handed to WidgetDepartureListProvider under a per-widget key, so the
                // collection service renders this widget's departures.
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(WidgetDepartureListProvider.DepartureWidgetDeparturesListKey + appWidgetId, departures);

                // Set up the intent that starts the StackViewService, which will
                // provide the views for this collection.
                Intent intent = new Intent(context, typeof(WidgetDepartureListService));
                // Add the widget ID to the intent extras.
                intent.PutExtra("appWidgetId", appWidgetId);
                // The extras are copied into the data URI. Android compares intents without their
                // extras, so without this, adapters of different widgets would count as the same
                // intent.
                Android.Net.Uri data = Android.Net.Uri.Parse(intent.ToUri(IntentUriType.Scheme));
                intent.SetData(data);
                views.SetRemoteAdapter(Resource.Id.departures_list_view, intent);
                // Makes the launcher reload the list items, even when the adapter intent has not
                // changed.
                appWidgetManager.NotifyAppWidgetViewDataChanged(appWidgetId, Resource.Id.departures_list_view);

                views.SetViewVisibility(Resource.Id.info_text_view, Android.Views.ViewStates.Gone);
                views.SetViewVisibility(Resource.Id.departures_list_view, Android.Views.ViewStates.Visible);
                // Every new list starts scrolled to its first departure.
                views.SetScrollPosition(Resource.Id.departures_list_view, 0);
            }

            //set the refresh button
            Intent refreshWidgetIntent = new Intent(context, _widgetProviderType);
            refreshWidgetIntent.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            int[] ids = { appWidgetId };
            refreshWidgetIntent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, ids);
            refreshWidgetIntent.PutExtra("ResetRequest", "");
            // The widget id is the request code, and UpdateCurrent replaces the extras, so each
            // widget keeps its own refresh intent. The refresh, left and right broadcasts share
            // that code but differ in action, so they stay separate pending intents.
            PendingIntent refreshWidgetPendingIntent = PendingIntent.GetBroadcast(context, appWidgetId, refreshWidgetIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            views.SetOnClickPendingIntent(Resource.Id.header_refresh_button, refreshWidgetPendingIntent);

            if (stops?.Count > 0)
            {
                //Add arrow Left
                Intent goLeftIntent = new Intent(context, _widgetProviderType);
                goLeftIntent.SetAction("ArrowLeftRequest");
                goLeftIntent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, ids);

                // These custom actions are not handled by the base provider; OnReceive handles
                // them and moves the stored stop index.
                PendingIntent goLeftPendingIntent = PendingIntent.GetBroadcast(context, appWidgetId, goLeftIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                views.SetOnClickPendingIntent(Resource.Id.arrow_left, goLeftPendingIntent);

                //Add arrow right
                Intent goRightIntent = new Intent(context, _widgetProviderType);
                goRightIntent.SetAction("ArrowRightRequest");
                goRightIntent.PutExtra(AppWidgetManager.ExtraAppwidgetIds, ids);

                PendingIntent goRightPendingIntent = PendingIntent.GetBroadcast(context, appWidgetId, goRightIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                views.SetOnClickPendingIntent(Resource.Id.arrow_right, goRightPendingIntent);
            }

            //set the settings button
            Intent settingsIntent = new Intent(context, _configureActivity);
            // Opens the configure activity for this widget id; that activity's intent is what
            // brings OnReceive the ComingFromConfigureActivity extra.
            settingsIntent.PutExtra(AppWidgetManager.ExtraAppwidgetId, appWidgetId);
            PendingIntent settingsPendingIntent = PendingIntent.GetActivity(context, appWidgetId, settingsIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            views.SetOnClickPendingIntent(Resource.Id.header_settings_button, settingsPendingIntent);

            //let app launch when clicking on the header
            Intent appIntent = new Intent(context, _mainAppActivity);
            appIntent.PutExtra(AppWidgetManager.ExtraAppwidgetId, appWidgetId);
            PendingIntent appPendingIntent = PendingIntent.GetActivity(context, appWidgetId, appIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            views.SetOnClickPendingIntent(Resource.Id.header_layout, appPendingIntent);

            // Nothing appears on screen until this call; every view change above only edits the
            // local RemoteViews.
            appWidgetManager.UpdateAppWidget(appWidgetId, views);
        }

        /// <summary>
        /// Cached values are cleared before base.OnReceive, because for an update action the base
        /// dispatches to OnUpdate, and that update must find nothing cached so it starts fresh
        /// requests.
        /// </summary>
        public override void OnReceive(Context context, Intent intent)
        {
            //received by on UpdateAppWidget when refreshing the widget
            if (intent.HasExtra("ResetRequest"))
            {
                // "appWidgetIds" is the value of AppWidgetManager.ExtraAppwidgetIds, which the
                // refresh intent fills with exactly one id.
                int[] appWidgetIds = intent.GetIntArrayExtra("appWidgetIds");
                GlobalDataManager.Instance.RemoveGlobalValue(KeyForDepartures(appWidgetIds[0]));
                // Dropping the shared stop list makes current-position widgets run a new location
                // lookup on the next update.
                GlobalDataManager.Instance.RemoveGlobalValue(KeyForStops);
            }

            //received by the ConfigureActivity after the odv has been selected
            if (intent.HasExtra("ComingFromConfigureActivity"))
            {
                GlobalDataManager.Instance.RemoveGlobalValue(KeyForStops);
                int appWidgetId = intent.GetIntExtra("appWidgetId", -1);
                GlobalDataManager.Instance.RemoveGlobalValue(KeyForDepartures(appWidgetId));
            }
            
            // Dispatches the standard widget actions, including the update broadcasts from
            // SendUpdateIntent and the refresh button, to OnUpdate.
            base.OnReceive(context, intent);

            //received by the ConfigureActivity after the odv has been selected
            if (intent.HasExtra("ComingFromConfigureActivity"))
            {
                // get more data about current appwidget - neccessary to update corresponding widget itself
                int appWidgetId = intent.GetIntExtra("appWidgetId", -1);

                // get the appwidgetmanager object - neccessary to update corresponding widget itself
                AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
                // Configuration intents are followed by an explicit update of the one widget they
                // name.
                UpdateAppWidget(context, appWidgetManager, appWidgetId);
            }

            // Moves one stop to the left. The departure cache is cleared only when the index
            // actually changes, so at index 0 the update just redraws the cached list.
            if ("ArrowLeftRequest".Equals(intent.Action))
            {
                int appWidgetId = intent.GetIntArrayExtra("appWidgetIds")[0];
                int currentIndex = Convert.ToInt16(Common.Profile.ProfileManager.Instance.GetAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId));
                if (currentIndex > 0)
                {
                    GlobalDataManager.Instance.RemoveGlobalValue(KeyForDepartures(appWidgetId));
                    Common.Profile.ProfileManager.Instance.AddAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId, (currentIndex - 1).ToString());
                }

                // get the appwidgetmanager object - neccessary to update corresponding widget itself
                AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
                UpdateAppWidget(context, appWidgetManager, appWidgetId);
            }

            if ("ArrowRightRequest".Equals(intent.Action))
            {
                int appWidgetId = intent.GetIntArrayExtra("appWidgetIds")[0];
                int currentIndex = Convert.ToInt16(Common.Profile.ProfileManager.Instance.GetAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId));

                // The upper bound comes from the '$'-joined stop setting, parsed back into Odv
                // entries.
                int stopLenght = GetStopsForCurrentPosition(appWidgetId).Count;

                // Example: with 3 stops and index 1, the index becomes 2; at index 2 it stays, and
                // the widget redraws without a new request.
                if (currentIndex < (stopLenght - 1))
                {
                    GlobalDataManager.Instance.RemoveGlobalValue(KeyForDepartures(appWidgetId));
                    Common.Profile.ProfileManager.Instance.AddAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId, (currentIndex + 1).ToString());
                }

                AppWidgetManager appWidgetManager = AppWidgetManager.GetInstance(context);
                UpdateAppWidget(context, appWidgetManager, appWidgetId);
            }
        }

        /// <summary>
        /// Asks the system to update this instance's widget by broadcasting to the provider type,
        /// which then creates a fresh provider through OnUpdate. It needs _context and
        /// _appWidgetId, set by an earlier UpdateAppWidget and RequestDepartures.
        /// </summary>
        protected void SendUpdateIntent(string additionalMessage)
        {
            Intent updateWidget = new Intent(_context, _widgetProviderType);
            updateWidget.SetAction(AppWidgetManager.ActionAppwidgetUpdate);
            int[] ids = { _appWidgetId };
            updateWidget.PutExtra(AppWidgetManager.ExtraAppwidgetIds, ids);

            // A null message leaves any stored message as it is, so the update falls through to
            // the departure states.
            if (additionalMessage != null)
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(AdditionalMessageIntentKey, additionalMessage);
            }

            PendingIntent.GetBroadcast(_context, _appWidgetId, updateWidget, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            // The broadcast reaches OnReceive, whose base dispatch calls OnUpdate for the single
            // id in the extras.
            _context.SendBroadcast(updateWidget);
        }
        
        /// <summary>
        /// Returns the stop stored for the widget, or null when none is saved or the saved string
        /// does not parse.
        /// </summary>
        public Odv GetStopOdv(int appWidgetId)
        {
            Odv odv = null;

            if (Common.Profile.ProfileManager.Instance.HasAppSetting("ProfileManagerWidgetStopString_" + appWidgetId))
            {
                string odvString = (string)Common.Profile.ProfileManager.Instance.GetAppSetting("ProfileManagerWidgetStopString_" + appWidgetId);

                odv = GetOdv(odvString);

            }

            return odv;
        }

        /// <summary>
        /// Parses a '#'-separated stop: name, place, global id, id and an optional type. Example:
        /// "Main#Town##42" has four parts, so it yields Id "42", no global id and Type "stop".
        /// Strings with fewer than four parts give null.
        /// </summary>
        private Odv GetOdv(string odvString)
        {
            string[] odvParts = odvString.Split('#');
            Odv odv = null;

            if (odvParts.Length > 3)
            {
                odv = new Odv();
                odv.Name = odvParts[0];
                odv.PlaceName = odvParts[1];

                string globalId = odvParts[2];
                // An empty or blank global-id field leaves AdditionalStopInfo.GlobalId untouched.
                if (!string.IsNullOrWhiteSpace(globalId))
                {
                    odv.AdditionalStopInfo.GlobalId = globalId;
                }
                odv.Id = odvParts[3];
                // Stop strings without a fifth field default to the type "stop", so only strings
                // that carry the type can mark a current-position stop.
                if (odvParts.Length > 4)
                {
                    odv.Type = odvParts[4];
                }
                else
                {
                    odv.Type = "stop";
                }
            }

            return odv;
        }

        /// <summary>
        /// Activator.CreateInstance needs the concrete subclass to have a public parameterless
        /// constructor.
        /// </summary>
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            foreach (int appWidgetId in appWidgetIds)
            {
                // Each widget gets a provider of its own, as the departure request, its list and the
                // widget id it answers for are kept per provider.
                ((CompanionDepartureWidget)Activator.CreateInstance(GetType())).UpdateAppWidget(context, appWidgetManager, appWidgetId);
            }
        }

        /// <summary>
        /// Removes the five per-widget settings keyed by the deleted widget's id.
        /// </summary>
        public override void OnDeleted(Context context, int[] appWidgetIds)
        {
            foreach (int appWidgetId in appWidgetIds)
            {
                Common.Profile.ProfileManager.Instance.RemoveAppSetting("ProfileManageWidgetStopIndexString_" + appWidgetId);
                Common.Profile.ProfileManager.Instance.RemoveAppSetting("ProfileManageWidgetStopsCurrentPositionString_" + appWidgetId);
                Common.Profile.ProfileManager.Instance.RemoveAppSetting("ProfileManagerWidgetStopIsCurrentPosition" + appWidgetId);
                Common.Profile.ProfileManager.Instance.RemoveAppSetting("ProfileManageWidgetDistanceCurrentPositionString_" + appWidgetId);
                Common.Profile.ProfileManager.Instance.RemoveAppSetting("ProfileManagerWidgetStopString_" + appWidgetId);
            }
        }

        public override void OnEnabled(Context context)
        {
        }

        public override void OnDisabled(Context context)
        {
        }

        /// <summary>
        /// The HTTP status code and the error-assistant parameters are not used; only the app-level
        /// status chooses the message.
        /// </summary>
        public void OnDepartureError(EvletroHttpStatus evletroHttpStatusCode, int httpStatusCode, ErrorAssistantParameters parameters = default)
        {
            HandleError(evletroHttpStatusCode);
        }

        protected void HandleError(EvletroHttpStatus evletroHttpStatusCode)
        {
            // These are the status codes this widget tells apart. Any other code is
            // shown as "no departures".
            var errorMessage = (evletroHttpStatusCode == EvletroHttpStatus.NoNetworkAvailable) ? I18n.Get("Error_NoConnectionToServer_Header") :
                (evletroHttpStatusCode == EvletroHttpStatus.Timeout
                    || evletroHttpStatusCode == EvletroHttpStatus.Http4xx) ?
                    I18n.Get("Error_Http4xx_Header") :
                (evletroHttpStatusCode == EvletroHttpStatus.Http5xx) ?
                        I18n.Get("Error_Http5xx_Header") :
                        I18n.Get("Error_NoDepartures_Header");

            // The error text goes out as a one-shot message, so the next update shows it in place
            // of the list.
            SendUpdateIntent(errorMessage);
        }

        /// <summary>
        /// Publishes the collected departures only when the answer belongs to the stop currently
        /// stored for the widget. Either way, it sends an update: with the list cached, the update
        /// shows it; without it, the update requests departures again.
        /// </summary>
        public void OnDepartureRequestFinished(Odv departurePoint, List<Departure> departures)
        {
            Odv odv = GetStopOdv(_appWidgetId);
            // A widget with no stored stop gives a null odv, and Equals(null) is false, so nothing
            // is cached.
            if (departurePoint.FullName.Equals(odv?.FullName))
            {
                // The departures arrive one at a time through OnNewDeparture and are put in order
                // by real-time departure time before they are stored.
                _departures.Sort((x, y) => x.RealtimeDepartureTime.CompareTo(y.RealtimeDepartureTime));
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(KeyForDepartures(_appWidgetId), _departures);
            }

            SendUpdateIntent(null);
        }

        /// <summary>
        /// Departures are collected only here; they become visible after OnDepartureRequestFinished
        /// caches them.
        /// </summary>
        public void OnNewDeparture(Departure dep, Odv departurePoint)
        {
            this._departures.Add(dep);
        }

        /// <summary>
        /// Caches the stops under the shared key. The update sent here then fills the per-widget
        /// stop settings and requests departures for the selected stop.
        /// </summary>
        public void OnNearbyStopsDetermined(List<Odv> stops)
        {
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(KeyForStops, stops);
            SendUpdateIntent(null);
        }

        /// <summary>
        /// Per-widget global key, for example "Widget_Departures_7" for widget id 7.
        /// </summary>
        public string KeyForDepartures(int appWidgetId)
        {
            return "Widget_Departures_" + appWidgetId;
        }

        /// <summary>
        /// Rebuilds the nearby stops from the '$'-joined setting, parsing each entry with GetOdv,
        /// so an entry that does not parse adds a null element.
        /// </summary>
        public List<Odv> GetStopsForCurrentPosition(int appWidgetId)
        {
            string stopString = (string)Common.Profile.ProfileManager.Instance.GetAppSetting("ProfileManageWidgetStopsCurrentPositionString_" + appWidgetId);
            // The returned list is the _stops field, which is cleared on every call, so a caller's
            // earlier result changes with the next call.
            _stops.Clear();
            string[] stopParts = stopString.Split("$");
            foreach (var stop in stopParts)
            {
                _stops.Add(GetOdv(stop));
            }
            return _stops;
        }

    }
}
