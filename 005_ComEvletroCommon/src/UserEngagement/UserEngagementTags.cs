/*
 * Holds the string names of user-engagement events, grouped by the screen where each action
 * happens. Each value spells the location, the element and the action in mixed case, joined by
 * underscores.
 */
namespace Com.Evletro.Common.UserEngagement
{
    public class UserEngagementTags
    {
        //FOR USER ENGAGEMENT

        //location => cause of the action

        //MainPage
        public static readonly string MAINPAGE_APP_STARTED = "MainPage_App_Started";

        //DeparturePage
        public static readonly string DEPARTUREPAGE_HISTORY_NONFAVORITE_SELECTED = "DeparturePage_History_NonFavorite_Selected";
        /// <summary>
        /// These fields are static readonly rather than const, so they cannot be used as switch
        /// case labels or attribute arguments.
        /// </summary>
        public static readonly string DEPARTUREPAGE_HISTORY_FAVORITE_SELECTED = "DeparturePage_History_Favorite_Selected";
        public static readonly string DEPARTUREPAGE_ODVINPUT_FOCUSED = "DeparturePage_OdvInput_Focused";
        /// <summary>
        /// Delete and rename share the DeparturePage_History_ prefix with the two selection tags,
        /// so matching on that prefix alone covers all four.
        /// </summary>
        public static readonly string DEPARTUREPAGE_HISTORY_DELETE_SELECTED = "DeparturePage_History_Delete_Selected";
        public static readonly string DEPARTUREPAGE_HISTORY_RENAME_SELECTED = "DeparturePage_History_Rename_Selected";

        //DepartureResultPage
        public static readonly string DEPARTURERESULTPAGE_REFRESH_CLICKED = "DepartureResultPage_Refresh_Clicked";

        //InfoPage
        public static readonly string INFOPAGE_SEND_EMAIL_CLICKED = "InfoPage_SendEmail_Clicked";

        //LinesPage
        public static readonly string LINESPAGE_LINEINPUT_FOCUSED = "LinesPage_LineInput_Focused";

        //LinesStopSequencePage
        public static readonly string LINESSSTOPSEQUENCEPAGE_REVERSE_DIRECTION_CLICKED = "LinesStopSequencePage_Reverse_Direction_Clicked";
        /// <summary>
        /// These values start with LinesStopSequencePage, while the field names begin with
        /// LINESSSTOPSEQUENCEPAGE; the values, not the names, are the event strings.
        /// </summary>
        public static readonly string LINESSSTOPSEQUENCEPAGE_AS_DEPARTURE_SELECTED = "LinesStopSequencePage_As_Departure_Selected";
        public static readonly string LINESSSTOPSEQUENCEPAGE_SHOW_ON_MAP_SELECTED = "LinesStopSequencePage_Show_On_Map_Selected";

        //Map
        public static readonly string MAP_STOP_SELECTED = "Map_Stop_Selected";

        //Sidebar
        public static readonly string SIDEBAR_DEPARTUREPAGE_SELECTED = "Sidebar_DeparturePage_Selected";
        /// <summary>
        /// For sidebar tags the location is the sidebar, and the page named in the middle is the
        /// one chosen.
        /// </summary>
        public static readonly string SIDEBAR_LINESPAGE_SELECTED = "Sidebar_LinesPage_Selected";
        public static readonly string SIDEBAR_INFOPAGE_SELECTED = "Sidebar_InfoPage_Selected";
        public static readonly string SIDEBAR_INTERACTIVEMAP_SELECTED = "Sidebar_InteractiveMap_Selected";
    }
}
