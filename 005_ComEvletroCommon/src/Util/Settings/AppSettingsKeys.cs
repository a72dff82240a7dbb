/*
 * Holds string keys under which app settings are stored. The class is marked obsolete, so every
 * use is flagged with a pointer to Keys.AppSettingsKeys.
 */
using System;

namespace Com.Evletro.Common.Util.Settings
{
    /// <summary>
    /// Obsolete with only a message flags uses without failing the build, so existing references
    /// keep compiling.
    /// </summary>
    [Obsolete("Please use class Keys.AppSettingsKeys instead.")]
    public static class AppSettingsKeys
    {
        public const string AppCacheEnabled = "AppCacheEnabled";
        public const string DubaiEnableTaxiTrip = "DubaiEnableTaxiTrip";
        public const string LastUsedPage = "LastUsedPage";
        public const string OpeningPage = "OpeningPage";
        public const string EvletroTicketingCustomerId = "EvletroTicketingCustomerId";
        /// <summary>
        /// The value, not the constant's name, is the key, so its ID spelling differs from the name
        /// and must stay as written.
        /// </summary>
        public const string MobileCommunityUserId = "MobileCommunityUserID";
        public const string MapCache = "MapCache";
        public const string MapType = "MapType";
        public const string NavigationTextToSpeech = "NavigationTextToSpeech";
        public const string NavigationInformationSeverity = "NavigationInformationSeverity";
        public const string NavigationVibration = "NavigationVibration";
        public const string IsPersonalAreaPanelExpanded = "IsPersonalAreaPanelExpanded";
        public const string IsDeparturePanelExpanded = "IsDeparturePanelExpanded";
        public const string IsTripPanelExpanded = "IsTripPanelExpanded";
        public const string IrlandComputeMonomodalTripTaxi = "IrlandComputeMonomodalTripTaxi";
        public const string UseContacts = "UseContacts";
        public const string LocationConsent = "locationConsent";
        public const string UseRealtime = "UseRealtime";
        public const string UseAnalytics = "UseAnalytics";

        public const string TripOverViewMode = "TripOverViewMode";
        public const string TripPanelMode = "TripPanelMode";

    }
}
