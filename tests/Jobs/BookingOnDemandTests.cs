using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// On-demand booking on the started app: signed in, a trip on the Rufbus 99 (Messe - Flughafen)
    /// is booked from its details and made recurring on Mondays and Sundays of the week after; the
    /// booked trips list the booking and its recurrences under their title; the booking opens its
    /// details there and is cancelled, which leaves only the recurrences; cancelling their series
    /// empties the list.
    /// </summary>
    public class BookingOnDemandTests
    {
        [Fact]
        public void BooksARecurringRideListsAndCancelsIt()
        {
            DateTime from = DateTime.Today.AddDays(2);
            string screen = RunHost("menu", "tap Sidebar_BookingOnDemand", "", "tap BOOKINGONDEMAND_LOGIN", "", "tap link: Anmelden", "", "",
                "menu", "tap Sidebar_Trips", "", "tap Now", "type 3 " + DateTime.Today.AddDays(1).ToString("yyyy-MM-dd"), "type 4 10:00",
                "tap DONE", "tap Origin_Input_Hint", "type 1 Messe", "", "tap row: Messe", "", "tap Destination_Input_Hint",
                "type 1 Flughafen", "", "tap row: Flughafen", "", "", "tap | 99", "", "tap TripDetail_Booking_BookOnline", "",
                "tap BOOKINGONDEMAND_BOOKING_BUTTON", "", "tap BookingOnDemand_RecurringBooking", "", "type 2 Pendeln",
                "type 8 " + from.ToString("yyyy-MM-dd"), "type 10 " + from.AddDays(7).ToString("yyyy-MM-dd"), "tap 12", "tap 24",
                "tap BOOKINGONDEMAND_BOOKING_BUTTON", "", "", "tap Ok", "", "tap BookingOnDemand_GotoBookedTrips", "", "",
                "tap row: BookingOnDemand_BookedTrip", "", "tap TripDetail_Booking_CancelOnline", "", "", "back", "",
                "tap [BookingOnDemand_CancelRecurringBooking]", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Matches("BookingOnDemandBookingPage\\][^=]+Origin\\s+\\d+\\s+\\S+, 10:\\d\\d\\s+\\d+\\s+Messe, Elbstadt", screen);
            Assert.Contains("BookingOnDemand_BookingFinished", screen);
            Assert.Matches("row: BookingOnDemand_BookedTrip \\| BookingOnDemand_BookingTitle \\| BookingOnDemand_Line \\| 99 .*Messe .*Flughafen", screen);
            Assert.Contains("BookingOnDemand_Booking_Canceled", screen);
            string bookedTrips = screen.Substring(screen.LastIndexOf("[BookingOnDemandPage]", screen.LastIndexOf("> tap [BookingOnDemand_CancelRecurringBooking]")));
            var recurrences = Enumerable.Range(0, 7).Select(day => from.AddDays(day))
                .Where(date => date.DayOfWeek == DayOfWeek.Monday || date.DayOfWeek == DayOfWeek.Sunday)
                .Select(date => "BookingOnDemand_BookingTitle | Pendeln | BookingOnDemand_Line | 99 | BookingOnDemand_Date | "
                    + date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + " | DateTime_IsDepart | 10:");
            Assert.All(recurrences, recurrence => Assert.Contains(recurrence, bookedTrips));
            Assert.Equal(2, Regex.Matches(bookedTrips.Substring(0, bookedTrips.IndexOf("\n>")), "row: BookingOnDemand_BookedTrip").Count);
            Assert.Contains("BookingOnDemand_EmptyBookingList", screen.Substring(screen.LastIndexOf("[BookingOnDemandPage]")));
        }
    }
}
