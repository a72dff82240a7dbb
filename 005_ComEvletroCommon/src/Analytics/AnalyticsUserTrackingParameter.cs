/*
 * Holds parameter keys for user-tracking events as static read-only snake_case strings.
 * AnalyticsManager.TrackUserTrackingEvent merges the caller's dictionary with
 * UserTrackingInfo.GetParameterDictionary using Dictionary.Add. That call throws if a
 * caller-supplied key is also returned by UserTrackingInfo.
 */
namespace Com.Evletro.Common.Analytics
{
    public class AnalyticsUserTrackingParameter
    {
        public static readonly string USER_ZIPCODE = "user_zipcode";
        public static readonly string USER_COUNTRY = "user_country";
        public static readonly string USER_CITY = "user_city";
        public static readonly string USER_LATITUDE = "user_latitude";
        public static readonly string USER_LONGITUDE = "user_longitude";
        public static readonly string USER_WALKING_SPEED = "user_walking_speed";
        #region Login Signup
        public static readonly string LOGIN_STATUS = "login_status";
        #endregion

        public static readonly string PREVIOUS_EVENT = "previous_event";

        #region Trip
        public static readonly string TIME_SELECTED = "time_selected";
        public static readonly string PARAMETER_CHANGED = "parameter_changed";
        public static readonly string TRANSPORT_TYPE = "transport_type";
        public static readonly string START_STATION = "start_station";
        public static readonly string END_STATION = "end_station";
        #endregion

        public static readonly string CONTACT_TYPE = "contact_type";
    }
}
