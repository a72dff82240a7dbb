using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Trips found on the started app: the results page adds earlier and later trips; a trip opens
    /// its details with the map, its tickets (fare and the shop's product) and a stop's panel with
    /// departures; going back shows the same trips again, and a personal-area stop tapped over the
    /// results shows trips from the device's position there.
    /// </summary>
    public class TripDetailsTests
    {
        /// <summary>The screen as it stood before the first given command at or after from.</summary>
        static string ScreenBefore(string screen, string command, int from = 0)
        {
            string before = screen.Substring(0, screen.IndexOf("\n> " + command + "\n", from));
            return before.Substring(before.LastIndexOf("\n== "));
        }

        static string[] Rows(string screen) => Regex.Matches(screen, "row: (.*)").Select(m => m.Groups[1].Value).ToArray();

        [Fact]
        public void TripResultsAndDetails()
        {
            string screen = RunHost("location 51.05 13.738", "menu", "tap PersonalArea_OdvDummy1", "tap row: PersonalArea_OdvDummy1",
                "type 2 Sport", "type 4 Nordbad", "", "tap row: Nordbad", "tap Done", "back",
                "menu", "tap Sidebar_Trips", "tap 3", "type 1 Südpark", "", "", "tap 4",
                "tap 6", "type 1 Flughafen", "", "", "tap 4", "", "", "tap Earlier", "", "", "tap Later", "", "",
                "tap RB 30", "", "tap ClickForMoreTicketInfo", "", "", "tap button", "", "back", "back", "",
                "tap Südpark, Elbstadt", "tap TripDetail_ActionSheetEntry_ShowOnMap", "", "", "back", "", "menu", "tap Sport", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string[] first = Rows(ScreenBefore(screen, "tap Earlier")), earlier = Rows(ScreenBefore(screen, "tap Later")),
                later = Rows(ScreenBefore(screen, "tap RB 30"));
            Assert.True(earlier.Length > first.Length && later.Length > earlier.Length, string.Join("\n", later));
            Assert.Equal(first, earlier.Skip(earlier.Length - first.Length));
            Assert.Equal(earlier, later.Take(earlier.Length));

            string details = ScreenBefore(screen, "tap ClickForMoreTicketInfo");
            Assert.Contains("[map: Südpark (stop)]", details);
            Assert.Contains("Straßenbahn 1", details);
            Assert.Contains("Regionalbahn RB 30", details);
            string price = Regex.Match(ScreenBefore(screen, "tap button"), "Einzelfahrt\\s+\\d+\\s+(\\d+,\\d\\d €)").Groups[1].Value;
            Assert.NotEmpty(price);
            string product = ScreenBefore(screen, "back", screen.IndexOf("> tap button"));
            Assert.Contains("[EvletroTicketingProductPage]", product);
            Assert.Contains(price, product);

            string departures = ScreenBefore(screen, "back", screen.IndexOf("> tap TripDetail_ActionSheetEntry_ShowOnMap"));
            Assert.DoesNotContain("Error_NoDepartures_Header", departures);
            Assert.Contains("Departure_DirectionLabel_Departure", departures);
            Assert.Contains("| RB 30 |", ScreenBefore(screen, "menu", screen.IndexOf("> tap TripDetail_ActionSheetEntry_ShowOnMap")));

            string personal = screen.Substring(screen.LastIndexOf("[TripResultPage]"));
            Assert.Matches("^\\[TripResultPage\\]\\s+1  (?!Südpark)[^\\n]+\\n\\s+2  \\[Accessibility_CurrentPosition\\]\\s+3  Nordbad, Elbstadt\\n", personal);
            Assert.Contains("row: ", personal);
        }

        /// <summary>
        /// A trip from the device's position to the Theater at midday walks to Altmarkt, rides to
        /// Postplatz and walks on: its details show the start walk, at the time it begins, and the
        /// destination after the walk.
        /// </summary>
        [Fact]
        public void ATripFromThePositionShowsItsWalks()
        {
            string screen = RunHostAt("12:00:00", "location 51.0497 13.7385", "menu", "tap Sidebar_Trips", "tap 3", "tap 2",
                "tap 6", "type 1 Theater", "", "", "tap 4", "", "tap row: 12:06", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string details = ScreenBefore(screen, "quit");
            string[] places = Regex.Matches(details, "\\d+  ([^\\n,]+), Elbstadt\\n").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(new[] { "Nähe Altmarkt", "Altmarkt", "Postplatz", "Theater" }, places);
            Assert.Matches("12:06\\n\\s+\\d+  Nähe Altmarkt, Elbstadt\\n", details);
        }

        /// <summary>
        /// Südpark to the device's position at midday: the walk from Altmarkt starts when the tram
        /// really gets there, so each trip arrives after it (of two trams in a row, one is late).
        /// </summary>
        [Fact]
        public void AWalkAfterADelayedTramStartsWhenItArrives()
        {
            string screen = RunHostAt("12:00:00", "location 51.0497 13.7385", "menu", "tap Sidebar_Trips", "tap 3", "type 1 Südpark", "", "",
                "tap 4", "tap 6", "tap 2", "", "", "tap 16", "", "back", "tap 18", "", "back", "quit");

            Assert.DoesNotContain("[crash]", screen);
            foreach (string trip in new[] { "tap 16", "tap 18" })
            {
                string details = ScreenBefore(screen, "back", screen.IndexOf("> " + trip));
                string arrival = Regex.Match(details, "\\d\\d:\\d\\d - (\\d\\d:\\d\\d) \\(disabled\\)").Groups[1].Value;
                string tram = Regex.Match(details, "(\\d\\d:\\d\\d)\\n\\s+\\d+  Altmarkt, Elbstadt").Groups[1].Value;
                Assert.True(tram.Length > 0 && string.CompareOrdinal(arrival, tram) > 0, details);
            }
        }
    }
}
