using System.Collections.Generic;
using Com.Evletro.Common.Efa.Http.Trip;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views.Settings;
using Tests.Servers;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Settings on the started app: a language chosen in the settings is the one the info page
    /// takes the remote config's imprint in; a means of transport switched off is left out.
    /// </summary>
    [Collection("Planner server")]
    public class SettingsTests : IClassFixture<PlannerServer>
    {
        [Fact]
        public void ChosenLanguageGivesTheInfoPageItsImprint()
        {
            string screen = RunHost("menu", "tap Sidebar_Settings", "", "tap SettingsGroup_LanguageSYS", "tap SettingsGroup_LanguageDE", "", "",
                "menu", "tap Sidebar_Infos", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("SettingsGroup_LanguageDE\n", screen.Substring(screen.LastIndexOf("[SettingsPage]")));
            Assert.Matches(@"\[web page: \S+/imprint/de/imprint.html\] Impressum", screen.Substring(screen.LastIndexOf("[InfoPage]")));
        }

        /// <summary>
        /// A means of transport switched off in the settings (tram) is left out of trips and
        /// departures until it is switched on again.
        /// </summary>
        [Fact]
        public void SwitchedOffMeansOfTransportIsLeftOut()
        {
            string screen = RunHost("menu", "tap Sidebar_Settings", "tap 7", "menu", "tap Sidebar_Trips", "tap 3", "type 1 Südpark", "", "tap 4",
                "tap 6", "type 1 Albertplatz", "", "tap 4", "", "menu", "tap Sidebar_Departures", "tap 2", "type 1 Altmarkt", "", "tap 4", "",
                "menu", "tap Sidebar_Settings", "tap 7", "menu", "tap Sidebar_Departures", "", "menu", "tap Sidebar_Trips", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string settings = screen.Substring(screen.IndexOf("[SettingsPage]"));
            Assert.Contains("  4  Settings_exclMOT_0\n  5  [switch: on]\n  6  Settings_exclMOT_4\n  7  [switch: on]\n  8  Settings_exclMOT_5\n  9  [switch: on]\n"
                + " 10  Settings_exclMOT_10\n 11  [switch: on]", settings);
            string tripsWithoutTram = Between(screen, "[TripResultPage]", "> menu");
            Assert.Contains("Without_LowerCase Settings_exclMOT_4", tripsWithoutTram);
            Assert.DoesNotContain("| 1 |", tripsWithoutTram);
            string departuresWithoutTram = Between(screen, "[DepartureResultPage]", "> menu");
            Assert.Contains("| 62 |", departuresWithoutTram);
            Assert.DoesNotContain("| 1 |", departuresWithoutTram);
            // The departures opened right after the settings refresh with them; the trips check for changed settings.
            Assert.Contains("| 1 |", Between(screen.Substring(screen.LastIndexOf("tap Sidebar_Departures")), "[DepartureResultPage]", "> menu"));
            Assert.Contains("| 1 |", Between(screen.Substring(screen.LastIndexOf("tap Sidebar_Trips")), "[TripResultPage]", "> quit"));
        }

        /// <summary>
        /// With every means of transport switched off, the retry with all of them finds trips; a
        /// new search of that connection (its time set to now) leaves them out again.
        /// </summary>
        [Fact]
        public void NewSearchAfterTheRetryWithAllMeansOfTransportLeavesThemOutAgain()
        {
            string screen = RunHostAt("12:00:00", "menu", "tap Sidebar_Settings", "tap 5", "tap 7", "tap 9", "tap 11", "menu", "tap Sidebar_Trips",
                "tap 3", "type 1 Südpark", "", "tap 4", "tap 6", "type 1 Albertplatz", "", "tap 4", "", "tap RETRYWITHALLMOTS", "",
                "tap 7", "tap DATETIME_NOW", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("| 1 |", Between(screen, "> tap RETRYWITHALLMOTS", "> tap 7"));
            Assert.Contains("Error_NoTrips_MOTsRestrictedDescription", screen.Substring(screen.LastIndexOf("[TripResultPage]")));
        }

        class NamingCustomizer : RequestCustomizer
        {
            public override string GetChangedSettingAsString(string key, string value) => key + " = " + value;
        }

        /// <summary>
        /// A listed app setting's picker counts as changed only away from its default, and is
        /// then named in the brand's customizer's words.
        /// </summary>
        [Fact]
        public void ChangedAppPickerIsNamedByTheCustomizer()
        {
            var picker = new SettingsPicker("testPicker", Keys.App, new Dictionary<string, string> { ["A"] = "a", ["B"] = "b" }, "a");
            var listed = new List<string> { "testPicker" };
            RequestCustomizer customizer = AppConfig.Instance.Request_Customizer;
            AppConfig.Instance.Request_Customizer = new NamingCustomizer();
            try
            {
                ProfileManager.Instance.AddAppSetting("testPicker", "a");
                Assert.Null(picker.GetChangedSettingAsString(false, listed));
                ProfileManager.Instance.AddAppSetting("testPicker", "b");
                Assert.Equal("testPicker = b", picker.GetChangedSettingAsString(false, listed));
            }
            finally
            {
                AppConfig.Instance.Request_Customizer = customizer;
                ProfileManager.Instance.RemoveAppSetting("testPicker");
            }
        }

        static string Between(string screen, string from, string to)
        {
            int start = screen.IndexOf(from);
            return screen.Substring(start, screen.IndexOf(to, start) - start);
        }
    }
}
