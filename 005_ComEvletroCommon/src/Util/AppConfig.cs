/*
 * Keeps the brand-specific configuration as one abstract class of public fields, grouped by
 * region, each starting at the default a brand gets unless it changes that field. The static
 * Instance is set by Init, which then calls the virtual InitSettings, so the subclass builds its
 * settings groups while Instance already points at it. Apart from plain fields, the class has a
 * few helpers. Two MOT lookups walk MotSettings to map a type to the setting that combines it, or
 * a setting to the types it combines. There is also a null-safe disruption line comparison, a
 * lazily created AppRatingHelper, and LoadRemoteConfig, which hands a URL and httpListener to a
 * new RemoteConfigRequest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Booking;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Ticketing;
using Com.Evletro.Common.Efa.Http.Trip;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Feedback;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Location.Beacon;
using Com.Evletro.Common.Util.Rating;
using Com.Evletro.Common.Util.Settings;
using Com.Evletro.Common.Views;

namespace Com.Evletro.Common.Util
{
    /// <summary>
    /// App-wide configuration. The brand subclasses it, sets its values in its constructor and
    /// registers the instance through Init; everything reads it back through Instance.
    /// </summary>
    public abstract partial class AppConfig
    {
        #region Instance
        /// <summary>
        /// Null until Init runs. Calling Init again with another config replaces it and runs that
        /// config's InitSettings too.
        /// </summary>
        public static AppConfig Instance { get; private set; }

        /// <summary>
        /// Registers the config first, so that the settings built in InitSettings can read it.
        /// </summary>
        public static void Init(AppConfig config)
        {
            Instance = config;
            // InitSettings is virtual, so the subclass override runs here, after the subclass
            // constructor has already set its fields and after Instance points at this config.
            config.InitSettings();
        }

        /// <summary>
        /// Builds the settings groups shown on the settings page; brands fill Settings here.
        /// </summary>
        protected virtual void InitSettings()
        {
        }
        #endregion

        #region Enums
        /// <summary>
        /// Roles a pin can take on the map. Map_PinUsages starts with all three.
        /// </summary>
        public enum MapPinUsages
        {
            Origin,
            Destination,
            Via
        }

        /// <summary>
        /// Layout of multimodal trip alternatives. Trips_MultimodalViewMode starts at SEPERATED.
        /// </summary>
        public enum MultimodalViewMode
        {
            SEPERATED,
            AlternativesInList,
            AlternativesAsTabs,
            enabled
        }

        /// <summary>
        /// Where ticket info sits in trip details. TripDetails_TicketInfoLocation starts at TOP.
        /// </summary>
        public enum TicketInfoLocation
        {
            TOP,
            TICKET_INFO_LOCATION_BELOW
        }

        /// <summary>
        /// Which line field the disruption detail page uses.
        /// DisruptionDetailPage_LineDescriptionField starts at Name.
        /// </summary>
        public enum DisruptionDetailLineDescription
        {
            Name,
            Number
        }
        #endregion

        #region Servers
        /// <summary>
        /// Journey planner profiles by key; "Efa1" is the default profile.
        /// </summary>
        public Dictionary<string, EfaConfig> EfaConfigs = new Dictionary<string, EfaConfig>();
        public string RemoteConfig;
        /// <summary>
        /// LoadRemoteConfig passes the value this field holds at call time into each request it
        /// creates.
        /// </summary>
        public IHttpListener httpListener;
        public Dictionary<string, string> CustomRemoteParameters = new Dictionary<string, string>();
        public string MobileCommunity_BaseUrl;
        public string ModeSharingRequest_BaseUrl;
        /// <summary>
        /// Maps the MOT numbers of an older line data set (stored favourites and history) to the
        /// current ones; null when no translation is needed.
        /// </summary>
        public Dictionary<int, int> MotTranslationTable;
        public string ModeSharingRequest_AdditionalParameters;
        public string NetOperator_LineUrl;
        public string NetOperator_TariffUrl;
        public string Map_Evletro_Networkplan_Points_ConfigFile;
        public Dictionary<string, string> MessageOfTheDayUrl = new Dictionary<string, string>();
        public string TimetableOverrideUrl;
        public string ModeSharing_InfoURL;
        public string InfoCenterPushId;
        public BookingOnDemandConfig BookingOnDemandConfig = new BookingOnDemandConfig();
        public ModeSharingBookingConfig ModeSharingBookingConfig;
        /// <summary>
        /// No initializer, so it is null until a brand assigns a ticket shop configuration; code
        /// reading it must allow for that.
        /// </summary>
        public EvletroTicketingConfiguration EvletroTicketingConfig;
        /// <summary>
        /// Null by default, unlike Ticket_List and Ticket_List_For_Via, which start as empty
        /// arrays.
        /// </summary>
        public string[] Ticketing_Backends;
        public FeedbackConfig FeedbackConfig;
        public OpenUriHelper OpenUriHelper = new OpenUriHelper();
        public Dictionary<FooterLocation, Footer> Footers = new Dictionary<FooterLocation, Footer>();
        public List<Imprint> Imprints;
        public List<NetworkPlan> NetworkPlans;
        public List<EvletroGisObjectManagerConfiguration> Map_Remote_GISConfigurations;

        /// <summary>
        /// Starts the download of the remote config; httpListener gets the result.
        /// </summary>
        public void LoadRemoteConfig(string url)
        {
            // The request object is not kept here, so its result can only come back through
            // httpListener.
            new RemoteConfigRequest(url, httpListener).Start();
        }
        #endregion

        #region Customizers
        public RequestCustomizer Request_Customizer = new RequestCustomizer();
        public OdvNamingCustomizer OdvNamingCustomizer = new OdvNamingCustomizer();
        public TicketingCustomizer Ticketing_Customizer = new TicketingCustomizer();
        public SettingsPageCustomizer SettingsPageCustomizer = new SettingsPageCustomizer();
        public ITicketingManager TicketingManager;
        /// <summary>
        /// Backing field of AppRatingHelper; null until the first read or an explicit assignment.
        /// </summary>
        private AppRatingHelper _appRatingHelper;

        /// <summary>
        /// Made on first use: the helper reads its saved state from the ProfileManager, which
        /// may be set up after the config.
        /// </summary>
        public AppRatingHelper AppRatingHelper
        {
            // The ?? with assignment makes the first read create and store a helper, and later
            // reads return that same helper. Assigning null through the setter makes the next read
            // create a fresh one.
            get { return _appRatingHelper ?? (_appRatingHelper = new AppRatingHelper()); }
            set { _appRatingHelper = value; }
        }
        public BeaconResolver LEBeacon_BeaconResolver;
        /// <summary>
        /// Starts at twice the scan timeout below.
        /// </summary>
        public long LEBeacon_VisibilityTimeout = 10000;
        /// <summary>
        /// How long one beacon scan runs, in milliseconds.
        /// </summary>
        public long LEBeacon_ScanTimeout = 5000;
        #endregion

        #region Analytics and user engagement
        public string AnalyticsTool;
        public bool UseUserTrackingAnalyticsEvents;
        public string UserEngagementTool;
        public List<string> UserEngagementTool_TagWhitelist;
        #endregion

        #region Layout and pages
        public bool Layout_RTL;
        public bool Layout_Allow_RTL;
        /// <summary>
        /// An empty array rather than null, so a brand that sets no entries gets an empty sidebar
        /// instead of a null array.
        /// </summary>
        public SidebarMenuEntry[] SidebarMenu_Entries = new SidebarMenuEntry[0];
        public bool SidebarMenu_AddPersonalAreaToScrollView;
        public List<string> OpeningPageValidLastUsedTags = new List<string>();
        public List<string> OpeningPageList = new List<string>();
        public long SplashScreenMinShowTime;
        public bool ShowCloseAppDialog;
        public bool InfoPage_ShowLicenceButton;
        public bool MessageOfTheDay_Sidebar;
        public bool MessageOfTheDay_EnableCloseButton;
        public List<string> DragAndDropIconList = new List<string>();
        public bool DragAndDrop_AddAndAddPage_UseIconsAsDescription;
        public bool DateTimePicker_ShowSearchLabel;
        public bool DateTimePicker_EnableArrival = true;
        public bool DateTimePicker_EnableDepart = true;
        public bool BottomView_ShowDistanceToTarget;
        public List<string> BottomView_PoiDetails = new List<string>();
        public bool Drawing_CustomizeColors;
        public CustomSwipeGrid.AnchorPointPosition DeparturesAndTrips_MapPositionDefault = CustomSwipeGrid.AnchorPointPosition.Bottom;
        public bool DeparturesAndTrips_ShowRefreshInToolbar;
        public bool DeparturesAndTrips_ShowToolbarMapIcon;
        public bool DeparturesAndTrips_ShowPullHandlerVisbilityIndicator;
        /// <summary>
        /// These three panel flags are strings starting at "1", while IsPersonalAreaExpanded below
        /// is a bool.
        /// </summary>
        public string IsDeparturePanelExpanded = "1";
        public string IsTripPanelExpanded = "1";
        public string IsTripResultPanelExpanded = "1";
        public bool IsPersonalAreaExpanded = true;
        #endregion

        #region Settings
        /// <summary>
        /// Empty until an InitSettings override adds groups to it.
        /// </summary>
        public List<ISettingsGroup> Settings = new List<ISettingsGroup>();
        public List<ISettingsGroup> Navigation_Settings = new List<ISettingsGroup>();
        public string SettingsLanguageKey = "language";
        public List<string> AppSettingsWhiteList = new List<string>();
        public List<string> Settings_DefaultValues_Blacklist = new List<string>();
        public bool Settings_UseExcludedMeans = true;
        /// <summary>
        /// Null by default, unlike the other MOT lists in this region.
        /// </summary>
        public List<int> Settings_HandledMotTypes;
        /// <summary>
        /// Means of transport that start out excluded in the settings.
        /// </summary>
        public List<int> Settings_DefaultExcludedMots = new List<int>();
        public List<MotSetting> MotSettings = new List<MotSetting>();
        public int Settings_DefaultLineRestriction = -1;
        public int Settings_DefaultMaxModeSharerTime = 15;
        public int Settings_DefaultMaxWalkTime = 15;
        public string Settings_DefaultRouteType = "LEASTTIME";
        public string Settings_DefaultWalkingSpeed = "normal";
        public bool Settings_DefaultUseProxFootSearch;
        public bool Settings_DefaultUseRealDesc;
        public bool Settings_DefaultUseRealtime = true;
        public bool Settings_ShowConfirmationDialoagAfterLanguageChange;
        public bool Settings_ShowSettingsInfoOnPages;
        public bool Settings_ShowResetAllButton;
        public bool ClearHistoryOnLanguageChange;
        public bool ForceUsingTypeAsMOT;
        public Dictionary<int, EvletroColor> MotColors = new Dictionary<int, EvletroColor>();
        public Dictionary<int, int> MotMerge_General = new Dictionary<int, int>();
        public Dictionary<string, List<string>> ModeSharer_DefaultSelected = new Dictionary<string, List<string>>();
        public List<string> ModeSharerWhiteList = new List<string>();
        public List<string> ModeSharing_VehicleType_BookingWhiteList = new List<string>();

        /// <summary>
        /// A plain membership test on Settings_DefaultExcludedMots. MotSettings is not consulted,
        /// so a type folded into a combined setting counts as excluded only if it is listed itself.
        /// </summary>
        public bool IsMOTExcludedByDefault(int mot)
        {
            return Settings_DefaultExcludedMots.Contains(mot);
        }

        /// <summary>
        /// The MOT setting that holds the given type among its combined types; the type itself
        /// when no setting combines it.
        /// </summary>
        public int GetCombinedMot(int mot)
        {
            // Settings are checked in list order and the first match wins, so a type listed under
            // two settings maps to the earlier one.
            foreach (MotSetting setting in MotSettings)
            {
                // CombinedMots holds strings, so the int is compared through ToString. A setting
                // whose MotType does not parse as an int is skipped, and the search goes on.
                // Example: with one setting of MotType "5" and CombinedMots {"6", "7"},
                // GetCombinedMot(7) gives 5, GetCombinedMot(8) gives 8, and GetCombinedMot(5)
                // gives 5 because "5" is not among its own combined types.
                if (setting.CombinedMots != null && setting.CombinedMots.Contains(mot.ToString()) && int.TryParse(setting.MotType, out int combined))
                {
                    return combined;
                }
            }
            return mot;
        }

        /// <summary>
        /// All types combined under the given MOT setting; the type itself when no setting
        /// combines others.
        /// </summary>
        public IEnumerable<int> GetCombinedMotValues(int mot)
        {
            foreach (MotSetting setting in MotSettings)
            {
                // MotType is matched as a string against mot.ToString(), so only an exact decimal
                // spelling matches. A setting whose combined list is null or empty falls through
                // to later settings.
                if (setting.MotType == mot.ToString() && setting.CombinedMots != null && setting.CombinedMots.Count > 0)
                {
                    // Each entry goes through int.Parse, so a non-numeric entry throws a
                    // FormatException here, where GetCombinedMot only fails to match it. With
                    // MotType "5" and CombinedMots {"6", "7"}, GetCombinedMotValues(5) gives [6,
                    // 7]; the setting's own type 5 is included only if it is listed.
                    return setting.CombinedMots.Select(m => int.Parse(m)).ToList();
                }
            }
            // An unmatched type comes back as a one-element list, so callers always get at least
            // one value to iterate.
            return new List<int> { mot };
        }
        #endregion

        #region Map
        public string Map_Name = "WGS84[DD.ddddd]";
        public long Map_ClearCacheDate;
        public int ClusteringMinZoomLevel = 14;
        public int Map_AutoRefreshTimerInSeconds = 30;
        public bool Map_DrawSurroundingPointsOnTop;
        public List<MapFilterGroup> Map_FilterList = new List<MapFilterGroup>();
        /// <summary>
        /// Starts with every MapPinUsages value, so a brand restricts pin roles by removing them.
        /// </summary>
        public List<MapPinUsages> Map_PinUsages = new List<MapPinUsages> { MapPinUsages.Origin, MapPinUsages.Destination, MapPinUsages.Via };
        public bool Map_Send_CoordRequest_Automatically = true;
        public bool Map_ShowAdditionalParking;
        public bool Map_ShowBikeAndRide;
        public bool Map_ShowParkAndRide;
        public bool Map_LoadAdditionalParkingInfo;
        public bool Map_ShowDebugInformation;
        public bool Map_ShowFreeVehiclesOnModeSharer;
        public bool Map_ShowLineNameOnLineRoute;
        public bool Map_UseSettingsForModesharerMapFilter;
        public bool Map_AlwaysShowVeloc;
        public bool Map_Interactiv_Searchable;
        public float Map_ShowVeloc_MinZoomlevel = 14;
        public float Map_Surroundings_POI_MinZoomlevel = 16;
        public string Map_Surroundings_GisPointDrawClasses;
        public bool CoordInfo_UsePoiHierarchyAsIconname;
        public Dictionary<int, int> Coord_Info_StopMeans_Conversion = new Dictionary<int, int>();
        public bool UseSeperateParkingMacrosForParkObjectAndCoordRequest;
        public bool InteractiveMap_ShowQRScanButton;
        public bool Veloc_ShowLastUpdate;
        #endregion

        #region Departures
        /// <summary>
        /// Only ShowCancellationHint is set here; the other display options keep the defaults of
        /// DeparturesRealtimeDisplayConfig.
        /// </summary>
        public DeparturesRealtimeDisplayConfig Departures_RealtimeDisplayConfig = new DeparturesRealtimeDisplayConfig { ShowCancellationHint = true };
        public bool Departures_EnablePlatformFilter;
        public bool Departures_EnableLineFilter;
        public bool Departures_LineFilter_UseServingLinesRequest;
        public bool Departures_SuppressDepArrChoice;
        public bool Departures_ShowRealtimeForPast;
        public bool Departures_HideRelativeTimes;
        public bool Departures_RemoveDeparturesWithNegativeTimes;
        public bool Departures_DisableMoreDepartures;
        public bool Departures_ShowEfaOccuopancyView;
        public bool Departures_ShowFavouriteButtonInToolbar;
        public bool DepartureCalculation_StartAutomatically = true;
        public bool DepartureCalculation_TryToUseHistoryAsDefault;
        public bool DepartureRequest_StartWithCoordRequest;
        public bool DepartureRequest_WithAssignedStops;
        public List<string> DepartureRequest_IgnoreTwoStepDeparturesForTypes = new List<string>();
        public bool DepartureDetailVisualization_IsFadingModeEnabled;
        public bool DepartureDetails_EnableShowLineStopSequence = true;
        public bool TimetableRequest_EnableDownload;
        public List<int> TimetableRequest_SuppressDownloadForMots;
        #endregion

        #region Trips
        /// <summary>
        /// No initializer, so it stays null unless a brand assigns it, unlike
        /// Departures_RealtimeDisplayConfig, which is created above.
        /// </summary>
        public TripDetailsRealtimeDisplayConfig Trips_RealtimeDisplayConfig;
        public int TripCalculation_NumberOfTrips = -1;
        public int TripCalculation_NumberOfAllowedViaPoints = 1;
        /// <summary>
        /// One dwell time, 0, is present by default alongside a limit of one via point.
        /// </summary>
        public int[] TripCalculation_ViaDwellTimes = new int[] { 0 };
        public bool TripCalculation_StartAutomatically = true;
        public bool TripCalculation_TryToUseHistoryAsDefault;
        public bool TripCalculation_DoNotShowTripsBeforeCalcTimeForFutureTrips;
        public bool TripCalculation_DoNotShowTripsBeforeCalcTimeForPastTrips;
        public string TripCalculation_PartialTripTripTicketKey;
        public bool TripRequest_StoreLastAndFirstTrips;
        public MultimodalViewMode Trips_MultimodalViewMode = MultimodalViewMode.SEPERATED;
        public Efa.Content.TripCategoryControllerFactory TripCategoryControllerFactory = new Efa.Content.TripCategoryControllerFactory();
        /// <summary>
        /// Starts with the single mode "LIST".
        /// </summary>
        public string[] TripOverview_ViewModes = new string[] { "LIST" };
        public bool TripOverview_HideNotifications;
        public bool Trips_ShowHistoryPullHandlerView;
        public bool Trips_ShowSettingsInToolbar;
        public bool Trips_EnableJourneyContinuation;
        public bool Trips_AutoScrollToMultimodal;
        public bool Trips_EnableFirstLastTripInToolbar;
        public bool Trips_ShowFavouriteButtonInToolbar;
        public bool Connections_ShowQRScanButton;
        public bool TripEvents_AlwaysShowInnerwalkBetweenStops;
        public bool TripEvents_AddTurnInstructionsDebugInfo;
        public bool TripEvents_ShiftTripEnabled;
        public List<int> TripEvents_ForceShortLineNameForMOTs = new List<int>();
        public bool TripView_ShowShoppingCartIcon;
        public bool TripView_ShowTicketButton;
        public bool TripView_ShowTicketsUnitName;
        public bool TripView_ShowTicketView;
        public bool TripView_ShowConnectionInfo97Icon;
        public bool TripView_ShowMotSeperator;
        public int TripView_MaxMotDescriptionLength = 20;
        public bool TripDetails_ShowEfaOccuopancyView;
        public bool TripDetails_ShowPartialTripFareInformation;
        public bool TripDetails_ShowConnectionInfo97Icon;
        public bool TripDetails_ShowWaitingTimeOnInterchanges;
        public bool TripDetails_ShowBookingButton;
        public bool TripDetails_ShowModeSharerInfoButton;
        public bool TripDetails_ShowParkAndRideInfo;
        public bool TripDetails_ShowTicketInfo;
        public bool TripDetails_ShowRefreshButton;
        public bool TripDetails_ShowNavigationButton;
        public TicketInfoLocation TripDetails_TicketInfoLocation = TicketInfoLocation.TOP;
        public string TripDetailView_PriorityThreshold = "high";
        public bool Workaround_EqualsForEfa_CompareBusPointAndStop;
        #endregion

        #region Tickets
        public string Ticket_SingleTicketIdentifier;
        /// <summary>
        /// A .NET culture name; the default formats currency as for German in Germany.
        /// </summary>
        public string Ticket_CurrencyCulture = "de-DE";
        public string Ticket_TouchedZonesName;
        public Dictionary<string, string> Ticket_IdToName_MatchingList = new Dictionary<string, string>();
        public List<string> TicketList_DontShowCurrenyForTicketIds = new List<string>();
        public bool TicketListView_ShowNonPurchasableTickets;
        public bool TicketListView_ShowHeader;
        public bool TicketListView_ShowSeperator;
        public bool TicketListView_UsePartialTrips;
        public bool Ticket_DirectlyPurchaseTicket;
        public bool Ticket_ShowGenericPurchaseButton;
        public bool Ticket_List_ShowZones;
        /// <summary>
        /// Both ticket lists start as empty arrays rather than null.
        /// </summary>
        public string[] Ticket_List = new string[0];
        public string[] Ticket_List_For_Via = new string[0];
        public bool ShowAdditionalText_InTicketView;
        #endregion

        #region Stop search
        public bool OdvView_UseMajorMOTForIcon;
        public bool OdvSuggest_UseContacts;
        public bool OdvSuggest_RequestOnlyStops;
        public string OdvSuggest_SortedBy = "SERVER_ORDER";
        /// <summary>
        /// Null by default, so custom sort weights exist only when a brand sets them.
        /// </summary>
        public Dictionary<string, int> OdvSuggest_CustomSortWeights;
        #endregion

        #region Lines and disruptions
        public List<string> Disruption_Subnetworks;
        public List<string> AreaInfoNets = new List<string>();
        public List<int> DisruptionMotBlackList = new List<int>();
        public int[] DisruptionDateTimeFilterMin = new int[] { 0 };
        public int[] DisruptionDateTimeFilterMax = new int[] { 7 };
        public DisruptionDetailLineDescription DisruptionDetailPage_LineDescriptionField = DisruptionDetailLineDescription.Name;
        public bool Disruptions_Enabled = true;
        public bool Disruptions_Fragment_ShowProviderChoice;
        public bool Disruptions_HideNotifyIcon;
        public bool Disruptions_ShowLongLineName;
        public bool Disruptions_SortGeneralNotesForPriority;
        public bool Disruptions_AlwaysShowGenernalNotes;
        public bool AddInfoRequest_UseSeparateValidIntervalFilter;
        public bool Lines_Section_Enabled;
        public bool Lines_ShowValidityText;
        public string Lines_GeoObject_LineReqTypeFromEfa;
        public string Lines_GeoObject_LineReqTypeFromSearch;
        public bool LinesStopSequencePage_VelocSupport;
        public bool LinesStopSequencePage_ShowReverseButton;
        public List<string> LineStopSequence_Transitions_Mots = new List<string>();
        public List<int> LineStopSequence_AlternativeMOT_Filter = new List<int>();
        public bool InfoCenter_ShowLineDescriptionInSearch;

        /// <summary>
        /// Disruption lines match on net, branch and id; direction, extension and project are
        /// ignored.
        /// </summary>
        public virtual bool AreDisrutpionLinesEqual(Line a, Line b)
        {
            // Nulls are handled first: two nulls are equal, a null and a line are not, and no
            // member of a null line is read.
            if (a == null || b == null)
            {
                return a == b;
            }
            // The static string.Equals treats two null values as equal, so lines with a null Net,
            // Branch or Id still compare without throwing. The method is virtual, so a brand can
            // change which fields count.
            return string.Equals(a.Net, b.Net) && string.Equals(a.Branch, b.Branch) && string.Equals(a.Id, b.Id);
        }
        #endregion

        #region Personal area
        /// <summary>
        /// Limits for the personal area overview; all four are plain counts with no check that they
        /// are positive.
        /// </summary>
        public int PersonalArea_MaxNumberOfOdvs = 5;
        public int PersonalArea_MaxNumberOfDeparturesPerOdv = 3;
        public int PersonalArea_MaxNumberOfOdvsPerLine = 3;
        public int PersonalArea_MaxNumberOfLinesWithDisruptions = 3;
        public bool PersonalArea_ShowDisruption;
        public bool PersonalArea_ShowBookingOnDemand;
        #endregion

        #region Booking, sharing and community
        public bool Enable_RecurringBooking;
        public bool EnableNavigationAsAService;
        public bool Navigation_EnableAutoRecording;
        public bool MobileCommunity_ShowOccupancyInDepartures;
        public bool MobileCommunity_ShowOccupancyInTripDetails;
        public bool MobileCommunity_HideEditButtonInDisruptions;
        public bool MobileCommunity_HideEditButtonInDepartures;
        public bool MobileCommunity_ShowLiabilityInDetails;
        /// <summary>
        /// Starts empty, so no report type has allowed content values until a brand adds them.
        /// </summary>
        public Dictionary<ReportType, string[]> MobileCommunity_AllowedContentValues = new Dictionary<ReportType, string[]>();
        #endregion
    }
}
