using System;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// On-demand booking on the started app: signed in, a trip on the Rufbus 99 (Messe - Flughafen)
    /// is booked from its details; the booked trip is listed, opens its details there, and its
    /// booking is cancelled, which empties the list.
    /// </summary>
    public class BookingOnDemandTests
    {
        [Fact]
        public void BooksListsAndCancelsARide()
        {
            string screen = RunHost("menu", "tap Sidebar_BookingOnDemand", "", "tap BOOKINGONDEMAND_LOGIN", "", "tap link: Anmelden", "", "",
                "menu", "tap Sidebar_Trips", "", "tap Now", "type 3 " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), "type 4 10:00",
                "tap DONE", "tap Origin_Input_Hint", "type 1 Messe", "", "tap row: Messe", "", "tap Destination_Input_Hint",
                "type 1 Flughafen", "", "tap row: Flughafen", "", "", "tap | 99", "", "tap TripDetail_Booking_BookOnline", "",
                "tap BOOKINGONDEMAND_BOOKING_BUTTON", "", "tap CONFIRM", "", "tap BookingOnDemand_GotoBookedTrips", "", "",
                "tap row: BookingOnDemand_BookedTrip", "", "tap TripDetail_Booking_CancelOnline", "", "", "back", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Matches("BookingOnDemandBookingPage\\][^=]+Origin\\s+\\d+\\s+\\S+, 10:\\d\\d\\s+\\d+\\s+Messe, Elbstadt", screen);
            Assert.Matches("row: BookingOnDemand_BookedTrip \\| BookingOnDemand_Line \\| 99 .*Messe .*Flughafen", screen);
            Assert.Contains("BookingOnDemand_Booking_Canceled", screen);
            Assert.Contains("BookingOnDemand_EmptyBookingList", screen.Substring(screen.LastIndexOf("[BookingOnDemandPage]")));
        }
    }
}
