/*
 * Holds the event names for page and control analytics as static read-only strings, grouped by
 * screen or feature. Each group starts with a base name, and every other field in the group is
 * built from that base plus an underscore-separated suffix. Because the fields are static readonly
 * rather than const, the type initializer sets them in the order they are written. A field that
 * concatenates another field must therefore stay below it; otherwise it would read null and keep
 * only its suffix.
 */
namespace Com.Evletro.Common.Analytics
{
    /// <summary>
    /// Only the static fields carry data, so an instance of this class holds nothing.
    /// </summary>
    public class AnalyticsEvents
    {
        public AnalyticsEvents()
        {
        }

        #region Analytics Activation

        /// <summary>
        /// The two derived names record whether the consent dialog was confirmed, giving for
        /// example Analytics_Dialog_Confirmed.
        /// </summary>
        public static readonly string ANALYTICS = "Analytics";
        public static readonly string ANALYTICS_DIALOG_CONFIRMED = ANALYTICS + "_Dialog_Confirmed";
        public static readonly string ANALYTICS_DIALOG_NOTCONFIRMED = ANALYTICS + "_Dialog_NotConfirmed";

        #endregion

        #region App Rating

        /// <summary>
        /// One name marks that the dialog was shown, and three names mark the chosen answer, for
        /// example AppRating_UserSelection_Later.
        /// </summary>
        public static readonly string APPRATING = "AppRating";
        public static readonly string APPRATING_DIALOG_PRESENTED = APPRATING + "_DialogPresented";
        public static readonly string APPRATING_USER_SELECTION_NOW = APPRATING + "_UserSelection_Now";
        public static readonly string APPRATING_USER_SELECTION_LATER = APPRATING + "_UserSelection_Later";
        public static readonly string APPRATING_USER_SELECTION_NEVER = APPRATING + "_UserSelection_Never";

        #endregion

        #region DateTimePicker

        /// <summary>
        /// Arrival and departure each have a now name and a custom name, for example
        /// DateTimePicker_Departure_Custom.
        /// </summary>
        public static readonly string DATETIMEPICKER = "DateTimePicker";
        public static readonly string DATETIMEPICKER_ARRIVAL_NOW = DATETIMEPICKER + "_Arrival_Now";
        public static readonly string DATETIMEPICKER_ARRIVAL_CUSTOM = DATETIMEPICKER + "_Arrival_Custom";
        public static readonly string DATETIMEPICKER_DEPARTURE_NOW = DATETIMEPICKER + "_Departure_Now";
        public static readonly string DATETIMEPICKER_DEPARTURE_CUSTOM = DATETIMEPICKER + "_Departure_Custom";


        #endregion
        
        #region Map

        /// <summary>
        /// Point selection has one name per role, for example Map_SelectPoint_Origin.
        /// </summary>
        public static readonly string MAP = "Map";
        public static readonly string MAP_SELECTPOINT_ORIGIN = MAP + "_SelectPoint_Origin";
        public static readonly string MAP_SELECTPOINT_DESTINATION = MAP + "_SelectPoint_Destination";
        public static readonly string MAP_SELECTPOINT_DEPARTURE = MAP + "_SelectPoint_Departure";
        #endregion


        #region StopFinderPage
        
        public static readonly string STOPFINDERPAGE = "StopFinderPage";
        /// <summary>
        /// Unlike its neighbours, this value ends with an underscore. "StopFinderPage_Type_" has 20
        /// characters, so it is a prefix for a value joined at call time rather than a complete
        /// name. If the result goes through AnalyticsManager.TrackEvent, that method keeps only the
        /// last 40 characters. An appended value longer than 20 characters would therefore cut off
        /// the start of this prefix.
        /// </summary>
        public static readonly string STOPFINDERPAGE_TYPE = STOPFINDERPAGE + "_Type_";
        /// <summary>
        /// The current-location and favorite pair repeats for origin, destination and departure.
        /// The longest name, StopFinderPage_Destination_Favorite, has 35 characters.
        /// </summary>
        public static readonly string STOPFINDERPAGE_ORIGIN_CURRENTLOCATION = STOPFINDERPAGE + "_Origin_Current";
        public static readonly string STOPFINDERPAGE_ORIGIN_FAVORITE = STOPFINDERPAGE + "_Origin_Favorite";
        public static readonly string STOPFINDERPAGE_DESTINATION_CURRENTLOCATION = STOPFINDERPAGE + "_Destination_Current";
        public static readonly string STOPFINDERPAGE_DESTINATION_FAVORITE = STOPFINDERPAGE + "_Destination_Favorite";
        public static readonly string STOPFINDERPAGE_DEPARTURE_CURRENTLOCATION = STOPFINDERPAGE + "_Departure_Current";
        public static readonly string STOPFINDERPAGE_DEPARTURE_FAVORITE = STOPFINDERPAGE + "_Departure_Favorite";

        #endregion

        #region DeparturePage

        public static readonly string DEPARTUREPAGE = "DeparturePage";
        /// <summary>
        /// The suffix here is "_Current", while the trip page uses "_Current_Location", so the two
        /// pages' names differ beyond their prefix.
        /// </summary>
        public static readonly string DEPARTUREPAGE_CURRENT_LOCATION = DEPARTUREPAGE + "_Current";

        /// <summary>
        /// The history and favorite tab names are built from DEPARTUREPAGE directly, not from
        /// DEPARTUREPAGE_TAB_POINT, so editing one value leaves the others unchanged.
        /// </summary>
        public static readonly string DEPARTUREPAGE_TAB_MAP = DEPARTUREPAGE + "_Tab_Map";
        public static readonly string DEPARTUREPAGE_TAB_POINT = DEPARTUREPAGE + "_Tab_Point";
        public static readonly string DEPARTUREPAGE_TAB_POINT_HISTORY = DEPARTUREPAGE + "_Tab_Point_History";
        public static readonly string DEPARTUREPAGE_TAB_POINT_FAVORITE = DEPARTUREPAGE + "_Tab_Point_Favorite";

        public static readonly string DEPARTUREPAGE_SHOW_MAP = DEPARTUREPAGE + "_Show_Map";
        public static readonly string DEPARTUREPAGE_SHOW_LIST = DEPARTUREPAGE + "_Show_List";

        #endregion

        #region DepartureResultPage

        public static readonly string DEPARTURERESULTPAGE = "DepartureResultPage";
        public static readonly string DEPARTURERESULTPAGE_CURRENT_LOCATION = DEPARTURERESULTPAGE + "_Current";
        /// <summary>
        /// The field name says CLICKED, but the value is just DepartureResultPage_Refresh.
        /// </summary>
        public static readonly string DEPARTURERESULTPAGE_REFRESH_CLICKED = DEPARTURERESULTPAGE + "_Refresh";

        #endregion

        #region TripPage

        /// <summary>
        /// This is the largest group. Every name is built from TRIPPAGE alone, even where the text
        /// nests, such as _Tab_Connection and _Tab_Connection_History.
        /// </summary>
        public static readonly string TRIPPAGE = "TripPage";
        public static readonly string TRIPPAGE_SWAP_ORIGIN_DESTINATION = TRIPPAGE + "_Swap_OriginDestination";
        public static readonly string TRIPPAGE_CURRENT_LOCATION = TRIPPAGE + "_Current_Location";
        public static readonly string TRIPPAGE_TAB_MAP = TRIPPAGE + "_Tab_Map";
        public static readonly string TRIPPAGE_TAB_POINT = TRIPPAGE + "_Tab_Point";
        public static readonly string TRIPPAGE_TAB_POINT_HISTORY = TRIPPAGE + "_Tab_Point_History";
        public static readonly string TRIPPAGE_TAB_POINT_FAVORITE = TRIPPAGE + "_Tab_Point_Favorite";
        public static readonly string TRIPPAGE_TAB_CONNECTION = TRIPPAGE + "_Tab_Connection";
        public static readonly string TRIPPAGE_SETTINGS = TRIPPAGE + "_Settings";
        public static readonly string TRIPPAGE_TAB_CONNECTION_HISTORY = TRIPPAGE + "_Tab_Connection_History";
        public static readonly string TRIPPAGE_TAB_CONNECTION_FAVORITE = TRIPPAGE + "_Tab_Connection_Favorite";
        public static readonly string TRIPPAGE_DELETE_CONNECTION = TRIPPAGE + "_Delete_Connection";
        public static readonly string TRIPPAGE_RENAME_CONNECTION = TRIPPAGE + "_Rename_Connection";
        public static readonly string TRIPPAGE_DELETE_POINT = TRIPPAGE + "_Delete_Point";
        public static readonly string TRIPPAGE_RENAME_POINT = TRIPPAGE + "_Rename_Point";
        public static readonly string TRIPPAGE_SHOW_MAP = TRIPPAGE + "_Show_Map";
        public static readonly string TRIPPAGE_SHOW_LIST = TRIPPAGE + "_Show_List";
        #endregion

        #region TripResultPage
        /// <summary>
        /// There is one name each for the graphic and list result views. The refresh value is
        /// TripResultPage_Refresh, matching the departure result page's pattern.
        /// </summary>
        public static readonly string TRIPRESULTPAGE = "TripResultPage";
        public static readonly string TRIPRESULTPAGE_VIEW_GRAPHIC = TRIPRESULTPAGE + "_View_Graphic";
        public static readonly string TRIPRESULTPAGE_VIEW_LIST = TRIPRESULTPAGE + "_View_List";
        public static readonly string TRIPRESULTPAGE_REFRESH_CLICKED = TRIPRESULTPAGE + "_Refresh";

        #endregion

        #region SidebarMenu

        /// <summary>
        /// Opening the menu has its own name, plus four personal-area actions; the longest,
        /// SidebarMenu_PersonalArea_Refresh, has 32 characters.
        /// </summary>
        public static readonly string SIDEBARMENU = "SidebarMenu";
        public static readonly string SIDEBARMENU_OPENED = SIDEBARMENU + "_Opened";
        public static readonly string SIDEBARMENU_PERSONAL_AREA_EDIT = SIDEBARMENU + "_PersonalArea_Edit";
        public static readonly string SIDEBARMENU_PERSONAL_AREA_REFRESH = SIDEBARMENU + "_PersonalArea_Refresh";
        public static readonly string SIDEBARMENU_PERSONAL_AREA_SHOW = SIDEBARMENU + "_PersonalArea_Show";
        public static readonly string SIDEBARMENU_PERSONAL_AREA_HIDE = SIDEBARMENU + "_PersonalArea_Hide";
        #endregion

        #region PersonalArea

        public static readonly string PERSONALAREA = "PersonalArea";
        /// <summary>
        /// Adding a point has two separate names, one ending in _Clicked and one in _Confirmed, so
        /// the two steps can be told apart.
        /// </summary>
        public static readonly string PERSONALAREA_ADD_POINT_CLICKED = PERSONALAREA + "_Add_Point_Clicked";
        public static readonly string PERSONALAREA_ADD_POINT_CONFIRMED = PERSONALAREA + "_Add_Point_Confirmed";
        public static readonly string PERSONALAREA_REMOVE_POINT = PERSONALAREA + "_Remove_Point";
        #endregion

        #region Reports

        public static readonly string REPORTS = "Reports";
        public static readonly string REPORTS_FILTERDIALOG = REPORTS + "_FilterDialog";
        public static readonly string REPORTS_LINE_FAVORITE = REPORTS + "_Line_Favorite";
        public static readonly string REPORTS_LINE_UNFAVORITE = REPORTS + "_Line_Unfavorite";
        /// <summary>
        /// The field names contain FILTER, but the values are Reports_Mot_Enabled and
        /// Reports_Mot_Disabled, without that word.
        /// </summary>
        public static readonly string REPORTS_MOT_FILTER_ENABLED = REPORTS + "_Mot_Enabled";
        public static readonly string REPORTS_MOT_FILTER_DISABLED = REPORTS + "_Mot_Disabled";

        #endregion

        #region PushNotification

        public static readonly string PUSHNOTIFICATION = "PushNotification";
        /// <summary>
        /// The field names differ in word order, but both values share the _Rule_ form:
        /// PushNotification_Rule_Created and PushNotification_Rule_Removed.
        /// </summary>
        public static readonly string PUSHNOTIFICATION_NEW_RULE_CREATED = PUSHNOTIFICATION + "_Rule_Created";
        public static readonly string PUSHNOTIFICATION_REMOVED_RULE = PUSHNOTIFICATION + "_Rule_Removed";

        #endregion
        
        #region NetworkPlans

        public static readonly string NETWORKPLANS = "NetworkPlans";
        public static readonly string NETWORKPLANS_DOWNLOAD = NETWORKPLANS + "_Download";
        public static readonly string NETWORKPLANS_REMOVE = NETWORKPLANS + "_Remove";

        #endregion

        #region Settings

        public static readonly string SETTINGS = "Settings";
        /// <summary>
        /// This one is a complete name. The six fields below end with an underscore and, like
        /// STOPFINDERPAGE_TYPE, act as prefixes for a value joined at call time.
        /// </summary>
        public static readonly string SETTINGS_RESET_ALL = SETTINGS + "_Reset_All";

        /// <summary>
        /// Efa and App each get three prefixes ending in _E_, _D_ and _S_. "Settings_Efa_E_" has 15
        /// characters, which leaves 25 for an appended value before a 40-character cut reaches the
        /// prefix.
        /// </summary>
        public static readonly string SETTINGS_EFA_ENABLED = SETTINGS + "_Efa_E_";
        public static readonly string SETTINGS_EFA_DISABLED = SETTINGS + "_Efa_D_";
        public static readonly string SETTINGS_EFA_SELECTED = SETTINGS + "_Efa_S_";

        public static readonly string SETTINGS_APP_ENABLED = SETTINGS + "_App_E_";
        public static readonly string SETTINGS_APP_DISABLED = SETTINGS + "_App_D_";
        public static readonly string SETTINGS_APP_SELECTED = SETTINGS + "_App_S_";

        #endregion

        #region MapDetail

        /// <summary>
        /// This page has the same map and list switch names as the departure and trip pages, under
        /// its own prefix.
        /// </summary>
        public static readonly string MAPDETAILPAGE = "MapDetailPage";
        public static readonly string MAPDETAILPAGE_SHOW_MAP = MAPDETAILPAGE + "_Show_Map";
        public static readonly string MAPDETAILPAGE_SHOW_LIST = MAPDETAILPAGE + "_Show_List";

        #endregion

        #region Parking

        public static readonly string PARKINGPAGE = "ParkingPage";
        public static readonly string PARKINGPAGE_SHOW_BR = PARKINGPAGE + "_Show_BR";
        public static readonly string PARKINGPAGE_SHOW_PR = PARKINGPAGE + "_Show_PR";
        /// <summary>
        /// These two build on PARKINGPAGE_SHOW_BR and PARKINGPAGE_SHOW_PR, giving
        /// ParkingPage_Show_BR_on_map. They must stay below those fields for their values to be
        /// complete.
        /// </summary>
        public static readonly string PARKINGPAGE_SHOW_BR_on_map = PARKINGPAGE_SHOW_BR + "_on_map";
        public static readonly string PARKINGPAGE_SHOW_PR_on_map = PARKINGPAGE_SHOW_PR + "_on_map";


        #endregion

    }
}
