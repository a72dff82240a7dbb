using System.Collections.Generic;
using System.Text;
using Com.Evletro.Common.Comparers;
using Com.Evletro.Common.Efa.Realtime;
using Com.Evletro.Common.Efa.Views.Disruption;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views.Settings;
using Com.Evletro.Companion.Efa.Views;
using Com.Evletro.Companion.Efa.Views.Disruption;
using Com.Evletro.Companion.Efa.Views.PersonalArea;
using Com.Evletro.Companion.Efa.Views.Settings;
using Com.Evletro.Companion.Maps.Basic;
using Com.Evletro.Companion.Template.Sidebar;
using Com.Evletro.Companion.ViewModels.Disruption;
using Evletro.Companion.CloudMessaging;
using Evletro.Companion.Efa.Views.Lines;
using Evletro.Companion.Efa.Views.PersonalArea;
using Evletro.Companion.Efa.Views.Settings;
using Evletro.Companion.Tutorials;

namespace Com.Evletro.Companion.Util
{
    /// <summary>
    /// App-wide configuration; one instance is registered through Init and read back through
    /// Instance.
    /// </summary>
    public class CompanionAppConfig : AppConfig
    {
        public List<int> Departures_MotFilters;
        public string Companion_Notification_Profile_BaseUrl = null;
        public string Companion_Notification_Profile_Channel = null;
        public string Companion_Legacy_Notification_Profile_Channel = null;

        public bool Sidebar_ShowMenuTitle = true;

        // overwrite it with Encoding.GetEncoding("iso8859-1"); for using latin1 in trip search triggered by imprint
        public Encoding ImprintEncoding;

        // if true all offset departure will be show with there geoposition (lon,lat) same as the stop. means all lines of stop is at the same position. 
        // if false (default) each line will be display with there own line geoposition.
        public bool Departures_SpreadDeparturesOnStops = false;

        // if true the departure page always asks for the stops near the chosen point, even when the point is a stop itself
        public bool Departures_ForceNearbyStops = false;

        public CompanionNotificationServiceManager CompanionNotificationServiceManager = new CompanionNotificationServiceManager();

        //Companion_Notification_Profil_Internal_Version
        public int Companion_Notification_Profile_InternalVersion = 1; // Default is 1

        //NotifcationPage_ShowDisableButtonSubtitle
        public bool NotifcationPage_ShowDisableButtonSubtitle;

        // PersonalAreaPage_DiruptionMessage show or hide
        public bool PersonalArea_ShowDisruptionMessage;

        // shows the labels of the favourite points in the personal area in upper case
        public bool PersonalArea_IsFavoriteOdvUppercase = false;

        // should the triplist show location labels
        public bool LinesPage_Show_History_Label = true;

        //Lands if the LineStopSequencePage should display MOTs based of LineMots, Mot composition or Activated MOT. 
        public List<int> LineStopSequencePage_LineMots_To_Show_Available_Mots = new List<int>();

        public List<CustomLineIconInformation> CustomLineIcons = new List<CustomLineIconInformation>();

        public string OpeningScreenFirstAppStart = SidebarMenuEntry.DEPARTURES;

        public TripViewCustomiser TripViewCustomiser = new TripViewCustomiser();

        public RealtimeCustomizer RealtimeCustomizer = new RealtimeCustomizer();

        public List<IDisruptionFilter> DisruptionFilter = new List<IDisruptionFilter>();
        public DisruptionProviderFilter DisruptionProviderFilter = new DisruptionProviderFilter(new List<KeyValuePair<string, string>>());

        public IComparer<DisruptionLineViewModel> Custom_Disruption_Line_Comparer = new DisruptionLineViewModelComparer();

        public List<int> TripDetails_MotBlackList_CalculateWithoutLine; // insert line type numbers (Mot-Id) to this list. If leg doesn't belong to a mot, this leg will always show a transfer duration

        public List<Tutorial> Tutorials = null;

        // permissions the brand asks for at start beside location
        public List<EvletroPermission> Additional_Permissions = null;

        public CompanionAppConfig()
        {
            // most configuration must be done here (in our in main constructor) that pages based onl predefined values. 
            SidebarMenu_Entries = new SidebarMenuEntry[]
            {
                    new DeparturesSidebarEntry(),
                    new TripsSidebarEntry(),
                    new DisruptionsSidebarEntry(),
                    new SidebarMenuEntry(SidebarMenuEntry.TICKETSHOP, typeof(TicketPage), () => Instance.Ticketing_Backends != null && Instance.Ticketing_Backends.Length > 0),
                    new NetworkplansSidebarEntry(),
                    new LinesSidebarEntry(),
                    new SettingsSidebarEntry(),
                    new InfoSidebarEntry()
            };
            
            // Last-used page tags that may be restored as the opening page; a tag missing here
            // cannot be reopened.
            OpeningPageValidLastUsedTags = new List<string>()
            {
                    SidebarMenuEntry.INFOCENTER,
                    SidebarMenuEntry.AUGMENTEDREALITY,
                    SidebarMenuEntry.DEPARTURES,
                    SidebarMenuEntry.DISRUPTIONS,
                    SidebarMenuEntry.DRAGANDDROP,
                    SidebarMenuEntry.SETTINGS,
                    SidebarMenuEntry.TRIPS,
                    SidebarMenuEntry.LINES,
                    SidebarMenuEntry.NETWORKPLANS,
            };

            // These assignments replace process-wide defaults, so constructing a second config
            // overrides them again.
            EvletroMapIconHelper.DefaultImpl = new CompanionMapIconHelper();

            OpenUriHelper.AddHandler(new UriPageMatcher());

            AbstractPersonalAreaTicketView.TEMPLATE_TYPE = typeof(PersonalAreaTicketView);
        }

        /// <summary>
        /// Throws InvalidCastException if the registered AppConfig is not a CompanionAppConfig.
        /// </summary>
        public static new CompanionAppConfig Instance => (CompanionAppConfig)AppConfig.Instance;

        public static void Init(CompanionAppConfig config)
        {
            // The cast picks the base Init overload; without it this method would call itself
            // forever.
            Init((AppConfig)config);
        }

        /// <summary>
        /// Builds the four settings groups; they are appended in the order mot, footpaths, misc,
        /// language, which is the order shown.
        /// </summary>
        protected override void InitSettings()
        {
            List<ISettingsType> subsettingsMobility = new List<ISettingsType>();

            subsettingsMobility.Add(new SettingsPicker("routeType", Keys.Efa, SettingsHelper.GetDefaultRouteTypes(), Settings_DefaultRouteType));

            // MOT settings
            foreach (ISettingsType motSetting in SettingsHelper.GetMotSettingSwitches(MotSettings))
            {
                subsettingsMobility.Add(motSetting);
            }

            ISettingsGroup settingsGroupMot = new SettingsGroup("SettingsGroup_AllowedMeansOfTransport", "listMode", subsettingsMobility);

            // Footpath and speed settings
            List<ISettingsType> subsettingsFootpaths = new List<ISettingsType>();

            subsettingsFootpaths.Add(new SettingsPicker("changeSpeed", Keys.Efa, SettingsHelper.GetDefaultWalkSpeeds(), Settings_DefaultWalkingSpeed));
            // The picker value is a string, so the default max walk time is converted to match the
            // picker's values such as "15".
            subsettingsFootpaths.Add(new SettingsPicker("trITMOTvalue100", Keys.Efa, SettingsHelper.GetWalkTimes(), Settings_DefaultMaxWalkTime.ToString()));
            subsettingsFootpaths.Add(new SettingsSwitch("useProxFootSearch", Keys.Efa, Settings_DefaultUseProxFootSearch, "1", "0"));

            ISettingsGroup settingsGroupFootpaths = new SettingsGroup("SettingsGroup_FootwalkOptions", "listMode", subsettingsFootpaths);

            // Miscellaneous settings
            OpeningPageList = SettingsHelper.GetOpeningPages();

            List<ISettingsType> subsettingsMisc = new List<ISettingsType>();

            subsettingsMisc.Add(new SettingsPickerOpeningPages(OpeningPageList, SidebarMenuEntry.DEPARTURES));

            subsettingsMisc.Add(new SettingsClickableLabelClearMapCache());

            subsettingsMisc.Add(new SettingsClickableLabelClearHistory());

            ISettingsGroup settingsGroupMisc = new SettingsGroup("SettingsGroup_Miscellaneous", "listMode", subsettingsMisc);

            // "sys" is the default language and must be one of the keys returned by GetLanguages.
            ISettingsType settingsLanguage = new SettingsPickerLanguage(SettingsLanguageKey, Keys.App, SettingsHelper.GetLanguages(), "sys");

            ISettingsGroup settingsGroupLanguage = new SettingsGroup("SettingsGroup_Language", "listMode", new List<ISettingsType> { settingsLanguage });

            Settings.Add(settingsGroupMot);
            Settings.Add(settingsGroupFootpaths);
            Settings.Add(settingsGroupMisc);
            Settings.Add(settingsGroupLanguage);
        }

        public virtual void OnFirebaseTokenRefresh(string token)
        {

        }
    }
}
