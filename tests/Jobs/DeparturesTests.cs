using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Departures on the started app: back from a stop's results shows the departures page, where
    /// another stop shows its own results; the line filter keeps only the chosen line and direction,
    /// also when reopened and confirmed unchanged, its reset lists all lines again; a saved stop's row
    /// has its star and, on a long press, its context actions; the stop finder's map shows the stops,
    /// and the app goes to the background and comes back after it.
    /// </summary>
    public class DeparturesTests
    {
        /// <summary>What the screen showed from the first command after the nth `from` up to `to`.</summary>
        static string Between(string screen, string from, string to, int nth = 1)
        {
            int start = -1;
            for (int i = 0; i < nth; i++)
                start = screen.IndexOf("> " + from + "\n", start + 1);
            int end = screen.IndexOf("> " + to + "\n", start + 1);
            return screen.Substring(start, (end < 0 ? screen.Length : end) - start);
        }

        [Fact]
        public void BackFilterSavedStopAndStopFinderMap()
        {
            string screen = RunHostAt("12:00:00", "tap 2", "", "type 1 Altmarkt", "", "tap 4", "", "",
                "tap 6", "", "tap row: 62 | Messe", "tap CONFIRM", "", "", "tap 8", "", "tap CONFIRM", "", "", "tap 8", "", "tap RESET", "", "tap CONFIRM", "", "",
                "back", "", "tap Accessibility_Favourite", "hold 8", "back",
                "tap 2", "", "type 1 Messe", "", "tap 4", "", "", "back", "",
                "tap 2", "", "tap Map", "", "", "back", "", "home", "", "app", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            // A departure of another day shows its date before the time.
            var filtered = Regex.Matches(Between(screen, "tap CONFIRM", "tap 8"), @"row: (\S+ \| )?\d\d:\d\d \| [^|]+ \|.*").Select(m => m.Value).ToList();
            Assert.NotEmpty(filtered);
            Assert.All(filtered, row => Assert.Matches(@"^row: (\S+ \| )?\d\d:\d\d \| 62 \|.*Departure Messe", row));
            Assert.Contains("Lines: 62", Between(screen, "tap CONFIRM", "tap 8"));
            Assert.Contains("[switch: off]", Between(screen, "tap 8", "tap CONFIRM"));
            Assert.Contains("Lines: 62", Between(screen, "tap CONFIRM", "tap 8", 2));
            Assert.Matches(@"row: (\S+ \| )?\d\d:\d\d \| 1 \|", Between(screen, "tap CONFIRM", "back", 3));
            string back = Between(screen, "back", "tap Accessibility_Favourite", 2);
            Assert.Contains("[DeparturePage]", back);
            Assert.DoesNotContain("[DepartureResultPage]", back);
            Assert.Contains("[Accessibility_Unfavourite]", screen);
            Assert.Matches(@"== Altmarkt \| Elbstadt ==  \[dialog over DeparturePage\]\n  1  \[Rename\]\n  2  \[Delete\]", screen);
            Assert.Contains("-- Messe, Elbstadt --", Between(screen, "type 1 Messe", "back"));
            Assert.Contains("[map: Altmarkt (stop)]", Between(screen, "tap Map", "back"));
            Assert.Contains("[DeparturePage]", Between(screen, "app", "quit"));
        }
    }
}
