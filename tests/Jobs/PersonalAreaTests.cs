using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// The personal area on the started app: an entry saved with a name and a stop is renamed
    /// without picking its stop again, and the side menu shows the new name; the back key with
    /// the side menu open only closes the menu.
    /// </summary>
    public class PersonalAreaTests
    {
        [Fact]
        public void RenamedEntryKeepsItsStop()
        {
            string screen = RunHost("menu", "back", "", "menu", "tap PersonalArea_OdvDummy1", "", "tap 2", "",
                "type 2 Arbeit", "type 4 Messe", "", "tap row: Messe", "tap Done", "",
                "tap row: Arbeit", "", "type 2 Büro", "tap Done", "", "menu", "back", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.StartsWith("> back\n\n== Title_DeparturePage ==  [DeparturePage]", screen.Substring(screen.IndexOf("> back")));
            Assert.Contains("row: Büro | Messe | Elbstadt", screen.Substring(screen.LastIndexOf("> tap Done")));
            string menu = screen.Substring(screen.LastIndexOf("[MasterPage]"));
            Assert.Contains("  Büro\n", menu);
            Assert.StartsWith("> back\n\n== Title_PersonalAreaManagementPage ==", screen.Substring(screen.LastIndexOf("> back")));
        }
    }
}
