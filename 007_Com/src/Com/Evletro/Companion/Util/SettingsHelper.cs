/*
 * Builds the settings definitions used by the settings pages. Fixed option tables map a display
 * key to the value that gets stored: route types, walk speeds, cycle types, length units, walk and
 * bike times, vehicle changes, opening pages, languages and navigation severities. Factory methods
 * turn MOT codes into "exclMOT_" switch keys. GetSettings and GetNavigationSettings read the
 * shared AppConfig.Instance lists and hand back new groups filled with Copy() results, not the
 * configured objects. TranslateSeverityToEnum maps a stored severity string back to
 * NavigationEventSeverity.
 */
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Navigation.Policies;


namespace Com.Evletro.Companion.Util
{
    public class SettingsHelper
    {
        /// <summary>
        /// Stored values for the navigation severity picker; GetNavigationInfoLevels offers them
        /// and TranslateSeverityToEnum maps them back.
        /// </summary>
        public readonly static string Navigation_Severity_Information = "severity_information";
        public readonly static string Navigation_Severity_Change = "severity_change";
        public readonly static string Navigation_Severity_CriticalChange = "severity_critical_change";

        public enum SettingsViewMode
        {
            LIST,
            HIERARCHICAL
        }

        /// <summary>
        /// A null or empty AppConfig.Instance.Settings gives an empty list rather than null, so
        /// callers can iterate without checks.
        /// </summary>
        public static List<ISettingsGroup> GetSettings()
        {
            List<ISettingsGroup> settings = AppConfig.Instance.Settings;
            List<ISettingsGroup> ret = new List<ISettingsGroup>();

            if (settings == null || settings.Count == 0)
            {
                return ret;
            }

            foreach (ISettingsGroup group in settings)
            {
                // The cast assumes every configured group is a SettingsGroup; any other
                // ISettingsGroup implementation throws InvalidCastException here.
                SettingsGroup newGroup = new SettingsGroup((SettingsGroup)group);

                List<ISettingsType> subsettings = group.GetSubsettings();

                if (subsettings != null && subsettings.Count > 0)
                {
                    List<ISettingsType> newSubsettings = new List<ISettingsType>();

                    foreach (ISettingsType subsetting in subsettings)
                    {
                        // Each entry comes from Copy(), so a page can change the values it shows
                        // without touching AppConfig.Instance.Settings.
                        newSubsettings.Add(subsetting.Copy());
                    }

                    newGroup.SetSubsettings(newSubsettings);

                    // Only groups with at least one subsetting are returned; a group with null or
                    // no subsettings is dropped entirely, not added empty.
                    ret.Add(newGroup);
                }
            }

            return ret;
        }

        /// <summary>
        /// Walks Navigation_Settings with the same copy-and-drop-empty rules as GetSettings. It
        /// rebuilds each group from Title and Mode, so showResetButtons and showHeader can be set
        /// per call.
        /// </summary>
        public static List<ISettingsGroup> GetNavigationSettings(bool showResetButtons = true, bool showHeader = true)
        {
            List<ISettingsGroup> navSettings = AppConfig.Instance.Navigation_Settings;
            List<ISettingsGroup> ret = new List<ISettingsGroup>();

            if (navSettings == null || navSettings.Count == 0)
            {
                return ret;
            }

            foreach (ISettingsGroup group in navSettings)
            {
                // The constructor first receives the original subsettings; SetSubsettings below
                // replaces them with copies before the group is returned.
                SettingsGroup newGroup = new SettingsGroup(((SettingsGroup)group).Title, group.Mode, group.GetSubsettings(), showResetButtons, showHeader);

                List<ISettingsType> subsettings = group.GetSubsettings();

                if (subsettings != null && subsettings.Count > 0)
                {
                    List<ISettingsType> newSubsettings = new List<ISettingsType>();

                    foreach (ISettingsType subsetting in subsettings)
                    {
                        newSubsettings.Add(subsetting.Copy());
                    }

                    newGroup.SetSubsettings(newSubsettings);

                    ret.Add(newGroup);
                }
            }

            return ret;
        }


        private static ISettingsType CreateMotSetting(string motType, bool defaultValue = true)
        {
            // The key is "exclMOT_" plus the type, so "5" becomes "exclMOT_5", in the "efa" key
            // group.
            return new SettingsSwitch("exclMOT_" + motType, "efa", defaultValue, null, "1");
        }

        private static ISettingsType CreateMotSetting(List<string> motTypes, bool showMotIcon, bool defaultValue = true, bool showDefaultValueInfo = false)
        {
            // One switch drives several keys together: CombinedMots ["1","2"] gives "exclMOT_1"
            // and "exclMOT_2", and the switch is tagged SettingsType.Mot.
            List<string> motKeys = new List<string>();

            foreach (string motType in motTypes)
            {
                motKeys.Add("exclMOT_" + motType);
            }

            return new SettingsSwitch(motKeys, Keys.Efa, defaultValue, "0", "1", showMotIcon, "", showDefaultValueInfo) { SpecificType = SettingsType.Mot };
        }

        /// <summary>
        /// Yields one switch per MotSetting, in input order. InitSettings in CompanionAppConfig
        /// feeds it MotSettings, and a null list throws NullReferenceException in the foreach.
        /// </summary>
        public static List<ISettingsType> GetMotSettingSwitches(List<MotSetting> motSettings)
        {
            List<ISettingsType> switches = new List<ISettingsType>();
            foreach (MotSetting motSetting in motSettings)
            {
                // A MotSetting with SubSettings becomes a SettingsSwitchPlus that carries the
                // nested settings; otherwise it becomes a plain multi-key switch.
                if (motSetting.SubSettings == null)
                    switches.Add(CreateMotSetting(motSetting.CombinedMots, motSetting.ShowMotIcon, motSetting.DefaultValue,
                        motSetting.ShowDefaultValueInfo));
                else
                    switches.Add(GetMotSettingsSwitchPlus(motSetting, motSetting.SubSettings));

            }
            return switches;
        }

        /// <summary>
        /// Builds the same "exclMOT_" keys as the multi-key CreateMotSetting and passes list
        /// through as the nested settings.
        /// </summary>
        private static ISettingsType GetMotSettingsSwitchPlus(MotSetting motSetting, List<ISettingsType> list)
        {
            List<string> motKeys = new List<string>();
            foreach (string motType in motSetting.CombinedMots)
            {
                motKeys.Add("exclMOT_" + motType);
            }

            return new SettingsSwitchPlus(motKeys, Keys.Efa, list, motSetting.DefaultValue, null, "1", motSetting.ShowMotIcon) { SpecificType = (SettingsType.Mot) };
        }

        public static ISettingsType CreateMobilitySetting(string key, bool defaultValue = false)
        {
            // The string arguments are "1" then null, the reverse order of the MOT switches, which
            // pass null then "1".
            return new SettingsSwitch(key, "efa", defaultValue, "1", null)
            {
            };
        }

        public static ISettingsType CreateDefaultGpsSetting()
        {
            // The "locationConsent" switch lives in the "app" key group and defaults to on.
            return new SettingsSwitch("locationConsent", "app", true, "1", "0");
        }

        public static Dictionary<string, string> GetDefaultRouteTypes()
        {
            // InitSettings passes this table to the "routeType" picker together with
            // Settings_DefaultRouteType.
            return new Dictionary<string, string>
            {
                { "Settings_routeType_LEASTTIME", "LEASTTIME" },
                { "Settings_routeType_LEASTINTERCHANGE", "LEASTINTERCHANGE" },
                { "Settings_routeType_LEASTWALKING", "LEASTWALKING" }
            };
        }

        public static Dictionary<string, string> GetDefaultWalkSpeeds()
        {
            return new Dictionary<string, string>
            {
                { "Settings_changeSpeed_slow", "slow" },
                { "Settings_changeSpeed_normal", "normal" },
                { "Settings_changeSpeed_fast", "fast" }
            };
        }

        public static Dictionary<string, string> GetCycleTypes()
        {
            // The stored values are the numeric strings "100" to "102", not names.
            return new Dictionary<string, string>
            {
                { "Settings_cycleType_none", "100" },
                { "Settings_cycleType_bikeAndRide", "101" },
                { "Settings_cycleType_bikeTakeAlong", "102" }
            };
        }

        public static Dictionary<string, string> GetUnitsOfLenghts()
        {
            return new Dictionary<string, string>
            {
                { "Settings_UnitOfLength_Meters", "METERS" },
                { "Settings_UnitOfLength_Miles", "MILES" }
            };
        }

        // incoming times must be mins
        public static Dictionary<string, string> GetWalkTimes(int[] walktimes = null)
        {
            // Values are minutes. Without an array, the seven defaults from 5 to 60 use display
            // keys. With an array, key and value are both the number as text: {5, 25} gives
            // "5"→"5" and "25"→"25". A repeated number makes Add throw ArgumentException.
            Dictionary<string, string> ret;
            if (walktimes == null)
            {
                ret = new Dictionary<string, string>
                {
                    { "Settings_BikeWalkTime_5", "5" },
                    { "Settings_BikeWalkTime_10", "10" },
                    { "Settings_BikeWalkTime_15", "15" },
                    { "Settings_BikeWalkTime_20", "20" },
                    { "Settings_BikeWalkTime_30", "30" },
                    { "Settings_BikeWalkTime_45", "45" },
                    { "Settings_BikeWalkTime_60", "60" }
                };
            }
            else
            {
                ret = new Dictionary<string, string>();
                foreach (int time in walktimes)
                {
                    ret.Add(time.ToString(), time.ToString());
                }

            }
            return ret;
        }

        public static Dictionary<string, string> GetBikeTimes(int[] biketimes = null)
        {
            // Same rules as GetWalkTimes, and the default table reuses the same
            // "Settings_BikeWalkTime_" display keys.
            Dictionary<string, string> ret;
            if (biketimes == null)
            {
                ret = new Dictionary<string, string>
                {
                    { "Settings_BikeWalkTime_5", "5" },
                    { "Settings_BikeWalkTime_10", "10" },
                    { "Settings_BikeWalkTime_15", "15" },
                    { "Settings_BikeWalkTime_20", "20" },
                    { "Settings_BikeWalkTime_30", "30" },
                    { "Settings_BikeWalkTime_45", "45" },
                    { "Settings_BikeWalkTime_60", "60" }
                };
            }
            else
            {
                ret = new Dictionary<string, string>();
                foreach (int time in biketimes)
                {
                    ret.Add(time.ToString(), time.ToString());
                }

            }
            return ret;
        }

        public static Dictionary<string, string> GetDefaultMaxVehicleChanges()
        {
            // The "Any" option stores 5, not an unlimited marker.
            return new Dictionary<string, string>
            {
                { "0", "0" },
                { "1", "1" },
                { "2", "2" },
                { "Settings_maxChanges_Any", "5" }
            };
        }

        public static List<string> GetOpeningPages(IEnumerable<string> pages = null)
        {

            if (pages == null)
            {
                // By default these four entries are offered; InitSettings stores the result in
                // OpeningPageList.
                return new List<string>()
                {
                    AppConfig.SidebarMenuEntry.DEPARTURES,
                    AppConfig.SidebarMenuEntry.TRIPS,
                    AppConfig.SidebarMenuEntry.LASTUSED,
                    AppConfig.SidebarMenuEntry.SIDEBAR
                };
            }
            // A given sequence is copied into a new list, so later changes to the caller's
            // collection do not show up here.
            return pages.ToList();
        }

        public static Dictionary<string, string> GetLanguages(string[] languages = null)
        {
            // The key is the prefix plus the upper-cased code: "de" gives
            // "SettingsGroup_LanguageDE", so codes that differ only in case produce the same key.
            String keyPrefix = "SettingsGroup_Language";
            Dictionary<string, string> ret = new Dictionary<string, string>();
            List<String> languageKeys;
            if (languages == null)
            {
                languageKeys = new List<String>
                {
                    "en",
                    "de"
                };

                // "ar" is offered only when Layout_Allow_RTL is set, and it is inserted before
                // "sys", which stays last.
                if (AppConfig.Instance.Layout_Allow_RTL)
                {
                    languageKeys.Add("ar");
                }

                languageKeys.Add("sys");
            }
            else
            {
                // An explicit array replaces the whole default list, "sys" included; a null entry
                // in it throws at ToUpper.
                languageKeys = new List<String>(languages);
            }
            foreach (string key in languageKeys)
            {
                ret.AddOrReplace(keyPrefix + key.ToUpper(), key);
            }

            return ret;
        }

        public static Dictionary<string, string> GetNavigationInfoLevels()
        {
            return new Dictionary<string, string>
            {
                { "NavigationSetting_Severity_CriticalChange", Navigation_Severity_CriticalChange },
                { "NavigationSetting_Severity_Change", Navigation_Severity_Change },
                { "NavigationSetting_Severity_Information", Navigation_Severity_Information }
            };
        }

        public static NavigationEventSeverity TranslateSeverityToEnum(string severity)
        {
            // Equals is called on the constant, so a null severity does not throw and falls
            // through to the final branch.
            if (Navigation_Severity_CriticalChange.Equals(severity))
            {
                return NavigationEventSeverity.CriticalChange;
            }
            else if (Navigation_Severity_Change.Equals(severity))
            {
                return NavigationEventSeverity.Change;
            }
            else if (Navigation_Severity_Information.Equals(severity))
            {
                // Redundant but good to know
                return NavigationEventSeverity.Information;
            }
            else
            {
                // Any unknown string, as well as null or empty, maps to Information.
                return NavigationEventSeverity.Information;
            }
        }
    }
}
