using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Settings on the started app: a language chosen in the settings is the one the info page
    /// takes the remote config's imprint in.
    /// </summary>
    public class SettingsTests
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
    }
}
