using Com.Evletro.Common.Efa.Basic;

namespace Evletro.Companion.ViewModels.Booking
{
    /// <summary>
    /// What the booking page books: the trip and the on-demand line in it.
    /// </summary>
    public class BookingOnDemandBookingPageViewModel
    {
        public BookingOnDemandBookingPageViewModel(Trip trip, Line line)
        {
            Trip = trip;
            Line = line;
        }

        public Trip Trip { get; private set; }

        public Line Line { get; private set; }
    }
}
