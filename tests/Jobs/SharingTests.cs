using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Renting a shared bike on the started app: signed in to the sharing operator, a vehicle
    /// number typed at the map's QR scan is booked once the terms are accepted; the sharing
    /// overview lists the rental, which can be paused.
    /// </summary>
    public class SharingTests
    {
        [Fact]
        public void RentsAVehicleByItsNumberAndPausesTheRental()
        {
            string screen = RunHost("menu", "tap Sidebar_ModeSharingOverview", "", "tap MODESHARING_LOGIN", "", "", "tap link: Anmelden", "",
                "back", "menu", "tap Sidebar_InteractiveMap", "", "tap ModeSharing_ScanQRCode", "", "type 1 B-12", "tap 2", "", "",
                "tap switch", "tap MODESHARING_BOOK", "", "tap Confirm", "menu", "tap Sidebar_ModeSharingOverview", "", "",
                "tap MODESHARING_PAUSERENTAL", "", "tap Confirm", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("ModeSharing_StartRental_Succeeded", screen);
            string rentals = screen.Substring(screen.LastIndexOf("[ModeSharingOverviewPage]"));
            Assert.Contains("B-12", rentals);
            Assert.Contains("ElbRad Hauptbahnhof", rentals);
            Assert.Contains("MODESHARING_UNPAUSERENTAL", rentals);
        }
    }
}
