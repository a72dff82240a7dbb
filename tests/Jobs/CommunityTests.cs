using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Community reports on the started app at midday (reports and occupancy are offered only
    /// around a departure): at Altmarkt the disruption page sends a report on the 62; at
    /// Postplatz departures from the device's position list the nearby stops, and a departure's
    /// details send a disruption report and a "high" occupancy, which a trip on that departure
    /// shows and a "low" sent from the trip updates. Both reports show on their line's notices.
    /// </summary>
    public class CommunityTests
    {
        [Fact]
        public void ReportsAndOccupancyReachTheCommunityServerAndShow()
        {
            string screen = RunHostAt("12:00:00", "location 51.05 13.7378", "menu", "tap Sidebar_Disruption", "", "tap toolbar: Create", "",
                "tap 4", "tap 3", "tap CONFIRM", "", "tap 1", "", "tap MobileCommunity_Reports | 62", "", "back",
                "location 51.0508 13.7335", "menu", "tap Sidebar_Departures", "tap DeparturePoint_Input_Hint", "tap CurrentPosition", "", "",
                "tap Departure_DirectionLabel_Departure Südpark", "", "tap toolbar: Create", "", "tap 6", "tap MobileCommunity_Failure",
                "tap CONFIRM", "", "tap 1", "tap MobileCommunity_Occupancy", "tap 6", "tap MOBILECOMMUNITY_OCCUPANCY_SEND_REPORT", "",
                "menu", "tap Sidebar_Trips", "tap Origin_Input_Hint", "type 1 Postplatz", "", "tap row: Postplatz", "tap Destination_Input_Hint",
                "type 1 Südpark", "", "tap row: Südpark", "", "", "tap | 1 |", "", "tap MobileCommunity_Occupancy_Update", "tap 2",
                "tap MOBILECOMMUNITY_OCCUPANCY_SEND_REPORT", "", "menu", "tap Sidebar_Disruption", "", "tap MobileCommunity_Reports | 1", "",
                "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Matches("Nähe Postplatz[^=]+-- Postplatz, Elbstadt --[^=]+-- Altmarkt, Elbstadt \\| \\d+ m --", screen);
            Assert.Matches("MCCreateReportPage\\][^=]+Location: Postplatz\\][^=]+AffectedLine: 1 Südpark\\][^=]+ReportType: MobileCommunity_Failure\\]", screen);
            string trip = screen.Substring(screen.IndexOf("[TripResultPage]"));
            Assert.Matches("MapDetailPage\\][^=]+MobileCommunity_Occupancy_High", trip);
            Assert.Matches("MapDetailPage\\][^=]+MobileCommunity_Occupancy_Low", trip.Substring(trip.IndexOf("[MCReportOccupancyPage]")));
            Assert.Matches("Bus 62\\s+2  \\[web page[^\\n]+ShortDescription_Delay MobileCommunity_ShortDescription_XYReported MobileCommunity_NextTo : Altmarkt", screen);
            Assert.Matches("Straßenbahn 1\\s+2  \\[web page[^\\n]+ShortDescription_Failure MobileCommunity_ShortDescription_XYReported MobileCommunity_NextTo : Postplatz", screen);
        }
    }
}
