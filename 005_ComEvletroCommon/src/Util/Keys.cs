/*
 * Central table of string constants, sorted into nested static classes by area, that other code
 * uses as storage keys, setting names, message names and group titles. Nothing here stores values;
 * callers read the strings directly. Several nested classes offer getAllKeys, which walks their
 * own public fields by reflection and returns the current values as a new list. Members declared
 * const are copied into calling code when it compiles, so changing one needs the callers rebuilt;
 * members declared as static strings are read at run time and can be reassigned by any code.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util
{
	/// <summary>
	/// The top-level fields mix const and mutable static members; the nested classes group the rest
	/// by feature.
	/// </summary>
	public class Keys
	{
		/// <summary>
		/// Compile-time constants, unlike most top-level fields below, which are plain static
		/// fields.
		/// </summary>
		public const string MainSeasonTicket = "MainSeasonTicket";

		public const string StopRadarMarkedDeparture = "StopRadar_MarkedDeparture";

		/// <summary>
		/// Every field and nested class is static, so an instance holds no state.
		/// </summary>
		public Keys() { }

		/// <summary>
		/// The stored text spells out 'Additional' where the field name abbreviates it, so text
		/// searches for other uses must use the value.
		/// </summary>
		public static string CacheAddPageUrlForOfflineUse = "CacheAdditionalPageUrlForOfflineUse";
		public static string KEY = "KEY";
		/// <summary>
		/// A base value and two platform variants that append a suffix to it; each is a separate
		/// string.
		/// </summary>
		public static string URL_KEY = "URLS";
		public static string URL_KEY_ANDROID = "URLS_ANDROID";
		public static string URL_KEY_IOS = "URLS_IOS";
		/// <summary>
		/// An encoding name rather than a key name, in the form Encoding.GetEncoding accepts.
		/// </summary>
		public static string UTF8 = "UTF-8";
		public static string DepartureFilterWhiteListLines = "DepartureFilterWhiteListLines";
		public static string DepartureFilterWhiteListPlatforms = "DepartureFilterWhiteListPlatforms";
		public static string Departures_LineFilterSelectAll = "Departures_LineFilterSelectAll";
		public static string Departures_PlatformFilterSelectAll = "Departures_PlatformFilterSelectAll";
		public static string DepartureView_IsOnMap = "DepartureView_IsOnMap";
		public static string Disruption_DateTimeFilter1 = "Disruption_DateTimeFilter1";
		public static string Disruption_DateTimeFilter2 = "Disruption_DateTimeFilter2";
		public static string Disruption_MotFilterType = "Disruption_MotFilterType";
		public static string DisruptionOMCFilter_Title = "DisruptionOMCFilter_Title";
		public static string ImageAdministrationFile = "ImageAdministrationFile";
		/// <summary>
		/// Lower-case platform identifiers, kept apart from the language codes that follow.
		/// </summary>
		public static string Ios = "ios";
		public static string Android = "android";
		/// <summary>
		/// Two-letter ISO 639-1 language codes: Arabic, German, English, Danish, Swedish, Polish
		/// and Turkish.
		/// </summary>
		public static string Ar = "ar";
		public static string De = "de";
		public static string En = "en";
		public static string Da = "da";
		public static string Sv = "sv";
		public static string Pl = "pl";
		public static string Tr = "tr";
		public static string App = "app";
		public static string Efa = "efa";
		/// <summary>
		/// Upper case, unlike the mixed-case keys around it.
		/// </summary>
		public static string Picker_key_all = "ALL";
		public static string LocationManager_DisabledError_Shown = "LocationManager_DisabledError_Shown";
		/// <summary>
		/// These two are values, not key names: '1' stands for checked and '0' for unchecked, so
		/// code comparing them works with strings rather than booleans.
		/// </summary>
		public static string MapFilter_CheckedValue = "1";
		public static string MapFilter_UnCheckedValue = "0";
		public static string MapBottomViewIsOpen = "MapBottomViewIsOpen";
		public static string MatchedDisruptionLines = "MatchedDisruptionLines";
		public static string DisplayMapOptionsView = "DisplayMapOptionsView";
		/// <summary>
		/// Declared with System.String, which is the same type as the string keyword, so these
		/// behave like the fields above.
		/// </summary>
		public static String Debug_BookingOnDemandUseRemoteTestUrls = "BookingOnDemandUseRemoteTestUrls";
		public static String WebPage_ShowNavigation = "WebPage_ShowNavigation";
		public static String IgnoreStartupPageMechanism = "IgnoreStartupPageMechanism";

		public static String SupressOnBackPressed = "SupressOnBackPressed";

		/// <summary>
		/// App-wide setting names, all const, so getAllKeys can list them and they can also serve
		/// as switch case labels.
		/// </summary>
		public static  class AppSettingsKeys
		{
			public const string AccessibilityEnabled = "AccessibilityEnabled";

			public const string  AppCacheEnabled = "AppCacheEnabled";

			public const string DubaiEnableTaxiTrip = "DubaiEnableTaxiTrip";

			public const string LastUsedPage = "LastUsedPage";

			public const string OpeningPage = "OpeningPage";

			public const string EvletroTicketingCustomerId = "EvletroTicketingCustomerId";

			/// <summary>
			/// The value ends in 'ID' while the field name ends in 'Id'; text searches must use the
			/// value.
			/// </summary>
			public const string MobileCommunityUserId = "MobileCommunityUserID";

			public const string MapCache = "MapCache";

			public const string MapType = "MapType";

			public const string IsPersonalAreaPanelExpanded = "IsPersonalAreaPanelExpanded";

			public const string IsDeparturePanelExpanded = "IsDeparturePanelExpanded";

			public const string IsTripPanelExpanded = "IsTripPanelExpanded";

			public const string IrlandComputeMonomodalTripTaxi = "IrlandComputeMonomodalTripTaxi";

			public const string UseContacts = "UseContacts";

			/// <summary>
			/// The value starts with a lower-case letter, unlike its neighbours.
			/// </summary>
			public const string LocationConsent = "locationConsent";

			public const string UseRealtime = "UseRealtime";

			public const string UseAnalytics = "UseAnalytics";

			public const string TripOverViewMode = "TripOverViewMode";

			public const string TripPanelMode = "TripPanelMode";

			/// <summary>
			/// The value drops the 'Filter' ending of the field name.
			/// </summary>
			public const string SelectedProviderFilter = "SelectedProvider";

			/// <summary>
			/// Holds different text from MapOptions_ShowParkAndRide further down, so the two are
			/// separate entries.
			/// </summary>
			public const string ShowParkAndRideInMap = "ShowParkAndRideInMap";

			public const string SkipOpeningPageDialog = "SkipOpeningPageDialog";

			public const string NavigationTextToSpeech = "NavigationTextToSpeech";

			public const string NavigationVibration = "NavigationVibration";

			public const string NavigationInformationSeverity = "NavigationInformationSeverity";

			public const string Notifications_Enabled = "NotificationsEnabled";

			/// <summary>
			/// Upper-case field names do not change the stored text, which is the mixed-case value.
			/// </summary>
			public const string NOTIFICATION_PROFILE_CONVERTED_4X_TO_5X = "Notification_profile_converted_4x_to_5x";

			public const string LEGACY_NOTIFICATION_PROFILE_TO_DELETE = "Legacy_Notification_profile_to_delete";

			public const string LEGACY_PREF_KEY_NOTIFICATION_PROFILE = "PREF_KEY_NOTIFICATION_PROFILE";

			public const string MapOptions_ShowStops = "ShowStops";

			public const string MapOptions_ShowParkAndRide = "ShowParkAndRide";

			public const string MapOptions_ShowAddParking = "ShowAddParking";

			public const string MapOptions_ShowOnlyFreeParkAndRide = "ShowOnlyFreeParkAndRide";

			public const string MapOptions_ShowBikeAndRide = "ShowBikeAndRide";

			/// <summary>
			/// The value is 'ShowParking', without 'All', and differs from
			/// MapOptions_ShowAllCarParking below.
			/// </summary>
			public const string MapOptions_ShowAllParking = "ShowParking";

			public const string MapOptions_ShowAllCarParking = "ShowAllCarParking";

			public const string MapOptions_ShowChargingStations = "ShowChargingStations";

			public const string MapOptions_ShowCarSharing = "ShowCarSharing";

			public const string MapOptions_ShowBikeSharing = "ShowBikeSharing";

			public const string MapOptions_ShowMotorcycle = "ShowMotorcycleSharing";

			/// <summary>
			/// The field name says MiniVeh but the stored text is 'ShowEScooter'.
			/// </summary>
			public const string MapOptions_ShowMiniVeh = "ShowEScooter";

			public const string MapOptions_CarSharingProvider = "CarSharingProvider";

			public const string MapOptions_MotorcycleSharingProvider = "MotorcycleSharingProvider";

			public const string MapOptions_BikeSharingProvider = "BikeSharingProvider";

			public const string MapOptions_MiniVehSharingProvider = "MiniVehSharingProvider";

			/// <summary>
			/// Same text as Settings_DefaultFilter below and ModeSharing.Settings_DefaultFilter, so
			/// anything keyed by these strings cannot tell them apart, and getAllKeys here returns
			/// '_DefaultFilter' twice.
			/// </summary>
			public const string MapOptions_DefaultFilter = "_DefaultFilter";

			public const string MapOptions_ShowPois = "ShowPois";

			public const string UnitOfLength = "UnitOfLength";

			public const string Settings_DefaultFilter = "_DefaultFilter";

			public const string TariffZones = "TariffZones";

			public const string TariffZonesValidity = "TariffZonesValidity";

			/// <summary>
			/// Reflects over the class's public fields, so any const added to this class joins the
			/// list without a hand-kept list to update. Duplicate values are kept, and the order is
			/// whatever reflection returns, which is not guaranteed to be declaration order.
			/// </summary>
			public static List<string> getAllKeys(){
				var fieldInfos = typeof(AppSettingsKeys).GetFields();
				var values = new List<string>();
				foreach (var item in fieldInfos)
				{
					// GetValue ignores its object argument for static and const fields, so passing
					// the FieldInfo itself reads the field's value. Each field must hold a
					// non-null value, or ToString throws.
					values.Add(item.GetValue(item).ToString());
				}
				return values;
			}
		}

		/// <summary>
		/// No getAllKeys here; all four are mutable static fields.
		/// </summary>
		public static class VersionRequirements
		{
			public static string RemindToUpdateVersion = "RemindToUpdateVersion";

			public static string HintToUpdateVersion = "HintToUpdateVersion";

			public static string MinAllowedVersion = "MinAllowedVersion";

			public static string LastShownHintToUpdateVersion = "LastShownHintToUpdateVersion";
		}

		/// <summary>
		/// Parameter names whose values are mostly lower camel case, unlike the app settings, and
		/// several stored strings differ from their field names.
		/// </summary>
		public static class EfaSettingsKeys
		{
			public const string AvoidClimbing = "avoidClimbing";

			public const string AvoidClimbingInitialized = "avoidClimbingInitialized";

			public const string BikeTakeAlong = "bikeTakeAlong";

			public const string BikeRideOptions = "bikeRideOptions";

			public const string BikeRideSelection = "bikeRideSelection";

			public const string BikeRideDistance = "bikeRideDistance";

			/// <summary>
			/// The field name says Bike, but the value says 'cycleSpeed'.
			/// </summary>
			public const string BikeSpeed = "cycleSpeed";

			public const string ChangeSpeed = "changeSpeed";

			public const string CycleType = "cycleType";

			public const string ComputeMonomodalTripTaxi = "computeMonomodalTripTaxi";

			/// <summary>
			/// Prefixes ending in an underscore rather than complete names; a full entry needs a
			/// suffix joined on.
			/// </summary>
			public const string ExcludeMotPrefix = "exclMOT_";

			public const string IncludeMotPrefix = "inclMOT_";

			public const string LineRestriction = "lineRestriction";

			/// <summary>
			/// The value 'maxChanges' is shorter than the field name.
			/// </summary>
			public const string MaxVehicleChanges = "maxChanges";

			public const string MaxBikeTime = "maxTimeBicycle";

			public const string MaxCarTime = "maxCarTime";

			public const string MaxCarDistanceToPR = "maxCarDistanceToPR";

			/// <summary>
			/// These three give readable names to coded strings that share a pattern with
			/// TrITMOTvalue101 and TrITMOTvalue102 below; search by value, since the field names do
			/// not contain it.
			/// </summary>
			public const string MaxBikeTimeFromEnd = "trITArrMOTvalue101";

			public const string MaxWalkTime = "trITMOTvalue100";

			public const string MaxBikeTimeToStart = "trITDepMOTvalue101";

			public const string MaxModeSharerCarTime = "maxTimeCarSharing";

			public const string MaxModeSharerBikeTime = "maxTimeBikeSharing";

			public const string MaxModeSharerMotorCycleTime = "maxTimeMotorcycleSharing";

			public const string NoSolidStairs = "noSolidStairs";

			public const string NoEscalators = "noEscalators";

			public const string NoElevators = "noElevators";

			public const string ParkRideSelection = "parkRideSelection";

			/// <summary>
			/// These three values start with an upper-case letter, unlike the rest of this class.
			/// </summary>
			public const string ParkRideNearStartFromDest = "ParkRideNearStartFromDest";

			public const string ParkRideUseOnlyFree = "ParkRideUseOnlyFree";

			public const string ParkRideUseLowOccupied = "ParkRideUseLowOccupied";

			public const string RouteType = "routeType";

			public const string RealDesc = "realDesc";

			public const string SurfaceMacro = "surfaceMacro";

			public const string TrITMOTvalue101 = "trITMOTvalue101";

			public const string TrITMOTvalue102 = "trITMOTvalue102";

			public const string UseParkRide = "useParkRide";

			public const string UseBikeRide = "useBikeRide";

			public const string UseProxFootSearch = "useProxFootSearch";

			public const string Wheelchair = "wheelchair";

			/// <summary>
			/// The group name; the three ITOptions_ values below share its text as their prefix.
			/// </summary>
			public const string ITOptions = "itOptions";

			public const string ITOptions_None = "itOptions_None";

      public const string ITOptions_UseCar= "itOptions_UseCar";

			public const string ITOptions_UseBike = "itOptions_UseBike";

			/// <summary>
			/// The same reflection walk as AppSettingsKeys.getAllKeys, here over this class's
			/// fields.
			/// </summary>
			public static List<string> getAllKeys(){
				var fieldInfos = typeof(EfaSettingsKeys).GetFields();
				var values = new List<string>();
				foreach (var item in fieldInfos)
				{
					values.Add(item.GetValue(item).ToString());
				}
				return values;
			}
    }

		/// <summary>
		/// Mutable static strings, so getAllKeys reads whatever each field holds at the time of the
		/// call.
		/// </summary>
		public static class NavigationKeys
		{
			/// <summary>
			/// Placed before the fields it lists; reflection does not depend on where they are
			/// declared, and the method itself is not a field, so it never appears in the result.
			/// </summary>
			public static List<string> getAllKeys()
			{
				var fieldInfos = typeof(NavigationKeys).GetFields();
				var values = new List<string>();
				foreach (var item in fieldInfos)
				{
					values.Add(item.GetValue(item).ToString());
				}
				return values;
			}

			public static string NavigationDestination = "NavigationDestination";

			public static string NavigationOrigin = "NavigationOrigin";

			public static string NavigationVias = "NavigationVias";

			public static string NavigationCurrentParameters = "NavigationCurrentParameters";

			public static string SaveNavigationCurrentNavigationControllerState = "SaveNavigationCurrentNavigationControllerState";

			public static string SetNavigationCurrentNavigationControllerState = "SetNavigationCurrentNavigationControllerState";

			public static string NavigationStartingIntent = "NavigationStartingIntent";

			public static string NavigationSeviceStarted = "NavigationSeviceStarted";

			public static string NavigationStop = "NavigationStop";

			public static string NavigationStartDefault = "NavigationStartDefault";

			public static string NavigationStartWithState = "NavigationStartWithState";

			public static string NavigationStartPlayback = "NavigationStartPlayback";

			public static string NavigationSetActionDelegate = "NavigationSetActionDelegate";

			public static string NavigationUpdateTrip = "NavigationUpdateTrip";

			public static string NavigationUserKnowsBetter = "NavigationUserKnowsBetter";

			public static string NavigationForceNextChildTripEvent = "NavigationForceNextChildTripEvent";

			public static string NavigationForceNextTripEvent = "NavigationForceNextTripEvent";

			public static string NavigationForcePreviousChildTripEvent = "NavigationForcePreviousChildTripEvent";

			public static string NavigationForcePreviousTripEvent = "NavigationForcePreviousTripEvent";

			public static string NavigationGetCurrentTripParameters = "NavigationGetCurrentTripParameters";

			public static string NavigationSendCurrentTripParameters = "NavigationSendCurrentTripParameters";

			public static string NavigationTrip = "NavigationTrip";
		}

		public static class Messaging
		{
			public static string HideMotD = "HideMotD";

			public static string UnhideMotD = "UnhideMotD";

			public static string TicketingShoppingCartCount = "TicketingShoppingCartCount";

			public static string ShowProgressView = "ShowProgressView";

			public static string HideProgressView = "HideProgressView";

			public static string SetProgressViewOnCancel = "SetProgressViewOnCancel";
		}

		/// <summary>
		/// Values equal the field names, except BookingProfileBaseUrl, whose value is
		/// 'Booking_Profile_BaseUrl' with underscores.
		/// </summary>
		public static class RemoteConfig
		{
			public static String BookingBaseUrl = "BookingBaseUrl";

			public static String BookingAccountAdministrationUrl = "BookingAccountAdministrationUrl";

			public static String BookingProfileBaseUrl = "Booking_Profile_BaseUrl";

			public static String LoginBaseUrl = "LoginBaseUrl";

			public static String LoginRequestTokenBaseUrl = "LoginRequestTokenBaseUrl";

			public static String LoginUserInfoBaseUrl = "LoginUserInfoBaseUrl";

			public static String LoginSuccessfullBaseUrl = "LoginSuccessfullBaseUrl";

			public static String LoginRegisterUrl = "LoginRegisterUrl";
		}

		public static class InfoCenter
		{
			public static string TempFireBaseToken = "TempFireBaseToken";

			public static string FirebaseToken = "FirebaseToken";

			public static string FirebaseErrorToken = "FirebaseErrorToken";

			public static string PushMessageTitle = "PushMessageTitle";

			public static string PushMessageBody = "PushMessageBody";
		}

		/// <summary>
		/// Token keys, provider setting keys, map filter keys and filter option names, all const;
		/// getAllKeys returns every one of them in a single list.
		/// </summary>
		public static class ModeSharing
		{
			/// <summary>
			/// Each of the six token entries carries the 'ModeSharingToken_' prefix in its value.
			/// </summary>
			public const string Token = "ModeSharingToken_Token";

			public const string TokenType = "ModeSharingToken_Type";

			public const string ExpiresTimestamp = "ModeSharingToken_ExpiresTimestamp";

			public const string TimestampToken = "ModeSharingToken_TimestampToken";

			public const string TimestampUserName = "ModeSharingToken_TimestampUserName";

			public const string UserName = "ModeSharingToken_UserName";

			/// <summary>
			/// These values differ from AppSettingsKeys.MapOptions_*SharingProvider, so the two
			/// groups are separate entries.
			/// </summary>
			public const string Settings_MiniVehicleSharingProvider = "ModeSharer_Provider_MiniVehicleSharing";

			public const string Settings_BikeSharingProvider = "ModeSharer_Provider_BikeSharing";

			public const string Settings_CarSharingProvider = "ModeSharer_Provider_CarSharing";

			public const string Settings_MotorcycleSharingProvider = "ModeSharer_Provider_MotorcycleSharing";

			/// <summary>
			/// Equal in value to AppSettingsKeys.Settings_DefaultFilter and
			/// MapOptions_DefaultFilter; the enclosing class name is not part of the string.
			/// </summary>
			public const string Settings_DefaultFilter = "_DefaultFilter";

			public const string MapFilter_CarEngine = "MapFilter_ModeSharer_CarEngine";

			public const string MapFilter_CarLocationType = "MapFilter_ModeSharer_CarLocationType";

			public const string MapFilter_BikeLocationType = "MapFilter_ModeSharer_BikeLocationType";

			/// <summary>
			/// The nine ModeSharingFilter_ names form three sets of three, each set starting with
			/// an All entry.
			/// </summary>
			public const string ModeSharingFilter_Car_All_Engines = "ModeSharingFilter_Car_All_Engines";

			public const string ModeSharingFilter_Car_Combustion = "ModeSharingFilter_Car_Combustion";

			public const string ModeSharingFilter_Car_Not_Combustion = "ModeSharingFilter_Car_Not_Combustion";

			public const string ModeSharingFilter_Car_All_LocationTypes = "ModeSharingFilter_Car_All_LocationTypes";

			public const string ModeSharingFilter_Car_Freefloater = "ModeSharingFilter_Car_Freefloater";

			public const string ModeSharingFilter_Car_Stations = "ModeSharingFilter_Car_Stations";

			public const string ModeSharingFilter_Bike_All_LocationTypes = "ModeSharingFilter_Bike_All_LocationTypes";

			public const string ModeSharingFilter_Bike_Freefloater = "ModeSharingFilter_Bike_Freefloater";

			public const string ModeSharingFilter_Bike_Stations = "ModeSharingFilter_Bike_Stations";

			public const string ModesharerSettingsChanged = "ModesharerSettingsChanged";

			/// <summary>
			/// The result also includes ModesharerSettingsChanged and the filter option names
			/// alongside the token and provider keys, because every public field is read.
			/// </summary>
			public static List<string> getAllKeys()
			{
				var fieldInfos = typeof(ModeSharing).GetFields();
				var values = new List<string>();
				foreach (var item in fieldInfos)
				{
					values.Add(item.GetValue(item).ToString());
				}
				return values;
			}
		}

		/// <summary>
		/// Mutable static strings, read by getAllKeys at the time of the call.
		/// </summary>
		public static class PullHandler
		{
			public static List<string> getAllKeys()
			{
				var fieldInfos = typeof(PullHandler).GetFields();
				var values = new List<string>();
				foreach (var item in fieldInfos)
				{
					values.Add(item.GetValue(item).ToString());
				}
				return values;
			}

			public static string DeparturePagePullHandlerIndex = "DeparturePagePullHandlerIndex";

			public static string TripPagePullHandlerIndex = "TripPagePullHandlerIndex";
			/// <summary>
			/// A separate value from TripPagePullHandlerIndex, so the two are stored apart.
			/// </summary>
			public static string TripPagePullHandlerIndexWithoutMap = "TripPagePullHandlerIndexWithoutMap";
		}

		/// <summary>
		/// All values start with 'MapOptions_', and all but VehiclePosition end in 'GroupTitle'.
		/// </summary>
		public static class MapOptionsGroups
		{
			public const string BikeAndRide = "MapOptions_BikeAndRideFilterGroupTitle";

			public const string BikeSharing = "MapOptions_BikeSharingFilterGroupTitle";

			public const string MotorcycleSharing = "MapOptions_MotorcycleSharingFilterGroupTitle";

			public const string CarSharing = "MapOptions_CarSharingFilterGroupTitle";

			public const string ChargingStations = "MapOptions_ChargingStationsGroupTitle";

			public const string MapFilter = "MapOptions_MapFilterGroupTitle";

			public const string Misc = "MapOptions_MiscFilterGroupTitle";

			public const string MobilityStations = "MapOptions_MobilityStationsGroupTitle";

			public const string ParkAndRide = "MapOptions_ParkAndRideFilterGroupTitle";

			public const string VehiclePosition = "MapOptions_VehiclePosition";
		}

		/// <summary>
		/// Most values start with 'SettingsGroup_'; HierarchicalMode and ListMode are lower camel
		/// case, and NavigationInformationSeverity starts with 'Settings_'.
		/// </summary>
		public static class SettingsGroups
		{
			public const string AppSettings = "SettingsGroup_AppSettings";

			public const string AllowedMeansOfTransport = "SettingsGroup_AllowedMeansOfTransport";

			public const string Sharing = "SettingsGroup_Sharing";

			public const string BikeSharing = "SettingsGroup_Bike_Sharing";

			public const string MotorcycleSharing = "SettingsGroup_MotorcycleSharing";

			public const string MiniVehicleSharing = "SettingsGroup_MiniVehicleSharing";

			public const string BikeRideOptions = "SettingsGroup_BikeRideOptions";

			public const string BikeOptions = "SettingsGroup_BikeOptions";

			public const string CarSharing = "SettingsGroup_Car_Sharing";

			public const string FootwalkOptions = "SettingsGroup_FootwalkOptions";

			public const string HierarchicalMode = "hierarchicalMode";

			public const string ITOptions = "SettingsGroup_ITOptions";

			public const string CarOptions = "SettingsGroup_CarOptions";

			public const string Language = "SettingsGroup_Language";

			public const string ListMode = "listMode";

			public const string Miscellaneous = "SettingsGroup_Miscellaneous";

			public const string Mobility = "SettingsGroup_Mobility";

			public const string NavigationAudioAndVibration = "SettingsGroup_Navigation_AudioAndVibration";

			/// <summary>
			/// Not the same string as AppSettingsKeys.NavigationInformationSeverity, which lacks
			/// the prefix.
			/// </summary>
			public const string NavigationInformationSeverity = "Settings_NavigationInformationSeverity";

			public const string Privacy = "SettingsGroup_Privacy";

			public const string ParkRideOptions = "SettingsGroup_ParkRideOptions";

			public const string Realtime = "SettingsGroup_Realtime";

			public const string SearchOptions = "SettingsGroup_SearchOptions";

			public const string TariffSettings = "SettingsGroup_TariffSettings";

			public const string TripPreferences = "SettingsGroup_TripPreferences";

			public const string Ticketing = "SettingsGroup_Ticketing";

			public const string VehicleChange = "SettingsGroup_VehicleChange";
		}

		/// <summary>
		/// Upper-case field names over mixed-case values, several of which differ from the names:
		/// DISRUPTIONS is 'Disruption', INFO is 'Infos', NETWORKPLANS is 'NetPlans' and AST_BOOKING
		/// is 'BookingOnDemand'.
		/// </summary>
		public static class SidebarMenuEntry
		{
			public const string AST_BOOKING = "BookingOnDemand";

			public const string AUGMENTEDREALITY = "AugmentedReality";

			public const string DEPARTURES = "Departures";

			public const string DISRUPTIONS = "Disruption";

			public const string INFO = "Infos";

			public const string SETTINGS = "Settings";

			public const string TRIPS = "Trips";

			public const string TICKETSHOP = "TicketShop";

			public const string EXTERNALTICKETSHOP = "ExternalTicketShop";

			public const string LASTUSED = "LastUsed";

			public const string LINES = "Lines";

			public const string PERSONAL_AREA_MANAGEMENT = "PersonalAreaManagement";

			public const string NETWORKPLANS = "NetPlans";

			public const string SIDEBAR = "Sidebar";

			public const string NAVIGATION = "Navigation";
		}
	}
}
