using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// A trip found on the started app opens its details with the map; going back shows the
    /// same trips again.
    /// </summary>
    public class TripDetailsTests
    {
        [Fact]
        public void TripOpensItsDetailsAndBackKeepsTheResults()
        {
            string screen = RunHost("menu", "tap Sidebar_Trips", "tap 3", "type 1 Südpark", "", "", "tap 4",
                "tap 6", "type 1 Flughafen", "", "", "tap 4", "", "", "tap 10", "", "", "back", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string details = screen.Substring(screen.LastIndexOf("[MapDetailPage]"));
            Assert.Contains("[map: Südpark (stop)]", details);
            Assert.Contains("Straßenbahn 1", details);
            Assert.Contains("Regionalbahn RB 30", details);
            Assert.Contains("| RB 30 |", screen.Substring(screen.LastIndexOf("[TripResultPage]")));
        }
    }
}
