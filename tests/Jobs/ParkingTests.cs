using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// The parking list on the started app: the park-and-ride places the servers hold, nearest
    /// first with their distance; a tapped place shows its details on the map.
    /// </summary>
    public class ParkingTests
    {
        [Fact]
        public void ListsParkAndRideAndShowsAPlacesDetails()
        {
            string screen = RunHost("location 51.0497 13.7385", "menu", "tap Sidebar_Parking", "", "tap ParkingPage_ParkAndRide", "", "",
                "tap row: P+R", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Matches("row: P\\+R Südpark \\| Elbstadt \\| 2\\.\\d+ km", screen);
            string details = screen.Substring(screen.LastIndexOf("[MapDetailPage]"));
            Assert.Contains("[map: P+R Südpark (park_and_ride)]", details);
            Assert.Matches("ParkObjDescLabel_TagesPreis:\\s+\\d+\\s+3,00", details);
        }
    }
}
