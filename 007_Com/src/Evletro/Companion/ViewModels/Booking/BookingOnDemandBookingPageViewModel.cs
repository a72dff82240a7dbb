using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Evletro.Companion.ViewModels.Booking
{
    /// <summary>
    /// What the booking page books: the trip and the on-demand line in it. The page shows where
    /// and when the ride on that line begins and ends (the whole trip when no line is given).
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

        private PartialTrip BookedLeg => Line == null ? null : Trip.PartialTrips.FirstOrDefault(pt => pt.Line == Line);

        private Odv Origin => BookedLeg?.Origin ?? Trip.Origin;

        private Odv Destination => BookedLeg?.Destination ?? Trip.Destination;

        public FormattedString OriginDateTimeText => DateTimeHelper.GetDateString(Origin.RealTime) + ", " + DateTimeHelper.GetTimeString(Origin.RealTime);

        public FormattedString OriginText => Origin.FullName;

        public FormattedString DestinationDateTimeText => DateTimeHelper.GetDateString(Destination.RealTime) + ", " + DateTimeHelper.GetTimeString(Destination.RealTime);

        public FormattedString DestinationText => Destination.FullName;
    }
}
