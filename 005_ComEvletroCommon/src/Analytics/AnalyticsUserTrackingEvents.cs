/*
 * Holds the event names for the user-tracking analytics mode as static read-only strings. Each
 * value is a complete lowercase snake_case literal with no shared prefix field, so renaming one
 * never shifts another. Names sent through AnalyticsManager.TrackUserTrackingEvent are only passed
 * on while AppConfig.Instance.UseUserTrackingAnalyticsEvents is on.
 */
namespace Com.Evletro.Common.Analytics
{
    public class AnalyticsUserTrackingEvents
    {
        #region Onboarding
        /// <summary>
        /// Each onboarding permission has an accepted name and a declined name.
        /// </summary>
        public static readonly string LOCATION_ACCEPTED = "location_accepted";
        public static readonly string LOCATION_DECLINED = "location_declined";
        public static readonly string TRACKING_ACCEPTED = "tracking_accepted";
        public static readonly string TRACKING_DECLINED = "tracking_declined";
        #endregion

        public static readonly string HOME_SCREEN_SELECTED = "home_screen_selected";

        #region Login Signup
        public static readonly string LOGIN = "login";
        #endregion

        #region Push Service  
        /// <summary>
        /// Several sections pair a base name with an _added or _updated variant, for example
        /// push_service and push_service_added.
        /// </summary>
        public static readonly string PUSH_SERVICE = "push_service";
        public static readonly string PUSH_SERVICE_ADDED = "push_service_added";
        #endregion

        #region Personal Area
        public static readonly string PERSONAL_AREA = "personal_area";
        public static readonly string PERSONAL_AREA_ADDED = "personal_area_added";
        #endregion

        #region Settings
        public static readonly string SETTINGS = "settings";
        public static readonly string SETTINGS_UPDATED = "settings_updated";
        #endregion

        #region Contact
        /// <summary>
        /// The contact section has one name for itself and one for each contact target.
        /// </summary>
        public static readonly string CONTACT_SECTION = "contact_section";
        public static readonly string CONTACT_APP = "contact_app";
        public static readonly string CONTACT_TICKETSHOP = "contact_ticketshop";
        #endregion

        #region Trip
        public static readonly string TRIP_SEARCH = "trip_search";
        public static readonly string TRIP_OVERVIEW = "trip_overview";
        public static readonly string TRIP_PARAMETERS_CHANGED = "trip_parameters_changed";
        public static readonly string TRIP_DETAILS = "trip_details";
        /// <summary>
        /// These names use the spelling "favourite", while AnalyticsEvents uses "Favorite".
        /// </summary>
        public static readonly string DESTINATION_FAVOURITE = "destination_favourite";
        public static readonly string JOURNEY_FAVOURITE = "journey_favourite";
        #endregion

        #region Departure
        public static readonly string DEPARTURE_DETAILS = "departure_details";
        public static readonly string DEPARTURE_RESULTS = "departure_results";
        #endregion

        #region Recent History
        public static readonly string RECENT_JOURNEY = "recent_journey";
        public static readonly string RECENT_DESTINATION = "recent_destination";
        #endregion

        #region Disruptions
        public static readonly string DISRUPTION_SCREEN = "disruption_screen";
        #endregion

        #region Map
        public static readonly string MAP_SCREEN = "map_screen";
        #endregion

        #region Network Plans
        public static readonly string NETWORK_PLAN = "network_plan";
        public static readonly string NETWORK_PLAN_DOWNLOADED = "network_plan_downloaded";
        #endregion
    }
}
