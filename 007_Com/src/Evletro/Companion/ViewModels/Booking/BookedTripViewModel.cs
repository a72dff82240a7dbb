/*
 * Wraps a BookedTrip for the booking list and derives its display strings from the partial trips
 * of the original trip and from the booking user info. The listener receives ITEM_SELECTED and
 * CANCEL_RECURRING_BOOKING_BUTTON_CLICKED commands, and each carries the booked trip and its
 * original trip. UpdateBookedTrip swaps in a new trip and signals that every property changed, so
 * bindings read each derived string again.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Evletro.Companion.ViewModels.Booking
{
    /// <summary>
    /// One booked on-demand ride in the booking list: line, date, times, passengers and its
    /// state. Taps and the cancellation of a recurring booking are reported to the listener.
    /// </summary>
    public class BookedTripViewModel : ViewModel
    {
        /// <summary>
        /// A subclass type can be assigned here. CreateInstance then builds that type by
        /// reflection, so the type needs a constructor taking a BookedTrip and a ViewModelListener.
        /// </summary>
        public static new Type TEMPLATE_TYPE = typeof(BookedTripViewModel);

        public static BookedTripViewModel CreateInstance(BookedTrip bookedTrip, ViewModelListener listener)
        {
            return (BookedTripViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { bookedTrip, listener });
        }

        public BookedTripViewModel(BookedTrip bookedTrip, ViewModelListener listener)
        {
            BookedTrip = bookedTrip;
            ViewModelListener = listener;
            // The command reads BookedTrip only when it runs, so after UpdateBookedTrip it sends
            // the new trip.
            CancelRecurringBookingButtonClickCommand = new Command(() => SendCommand(new EvletroCommand(EvletroCommandAction.CANCEL_RECURRING_BOOKING_BUTTON_CLICKED)));
        }

        public BookedTrip BookedTrip { get; private set; }

        public string RecurringBookingId
        {
            get { return BookedTrip.RecurringBookingId; }
        }

        public bool IsRecurringBooking
        {
            // A null or empty id marks a single, non-recurring booking.
            get { return !string.IsNullOrEmpty(RecurringBookingId); }
        }

        /// <summary>
        /// The line of the booked leg, or of the first public transport leg when the booking
        /// names none.
        /// </summary>
        public Line FirstPTLine
        {
            get
            {
                // Legs without a line are dropped first, so both lookups below can read pt.Line.
                // If no leg matches the booked line id, the first public transport leg is used; if
                // there is none, the result is null.
                var legs = BookedTrip.OriginalTrip.PartialTrips.Where(pt => pt.Line != null).ToList();
                return legs.FirstOrDefault(pt => pt.Line.EfaLineID == BookedTrip.BookedPartialTripLineId)?.Line
                    ?? legs.FirstOrDefault(pt => pt.IsPublicTransport)?.Line;
            }
        }

        public string OriginName
        {
            // OriginName and DestinationName need at least one partial trip, because First and
            // Last throw on an empty sequence.
            get { return BookedTrip.OriginalTrip.PartialTrips.First().Origin.Name; }
        }

        public string DestinationName
        {
            get { return BookedTrip.OriginalTrip.PartialTrips.Last().Destination.Name; }
        }

        public FormattedString BookingTitle
        {
            // The string converts implicitly to a FormattedString, and a null title shows as
            // empty.
            get { return BookedTrip.BookingTitle ?? ""; }
        }

        public FormattedString Line
        {
            get
            {
                Line line = FirstPTLine;
                // Example: number "12" and destination "Hbf" give "12 Hbf"; with no line the text
                // is empty.
                return line == null ? "" : line.Number + " " + line.DestinationText;
            }
        }

        public FormattedString Date
        {
            get { return DateTimeHelper.GetDateString(BookedTrip.OriginalTrip.PlannedDepartureStamp); }
        }

        public FormattedString Departure
        {
            get { return DateTimeHelper.GetTimeString(BookedTrip.OriginalTrip.PlannedDepartureStamp) + " " + OriginName; }
        }

        public FormattedString Arrival
        {
            get { return DateTimeHelper.GetTimeString(BookedTrip.OriginalTrip.PlannedArrivalStamp) + " " + DestinationName; }
        }

        public FormattedString Passengers
        {
            get { return BookedTrip.BookingUserInfo.PassengerCount.ToString(); }
        }

        public bool AdditionalSpaceAvailable
        {
            // True as soon as at least one wheelchair place is booked.
            get { return BookedTrip.BookingUserInfo.WheelchairCount > 0; }
        }

        public FormattedString Wheelchair
        {
            get { return BookedTrip.BookingUserInfo.WheelchairCount.ToString(); }
        }

        public string Status
        {
            get { return I18n.Get(BookedTrip.IsCanceled ? "BookingOnDemand_Status_Canceled" : "BookingOnDemand_Status_Booked"); }
        }

        /// <summary>
        /// From the frozen time on, the times of the ride do not change any more.
        /// </summary>
        public string TimeChangeStatus
        {
            get
            {
                // A timestamp left at the DateTime default means no freeze time is set, so nothing
                // is shown.
                if (BookedTrip.ReservationFrozenOnTimeStamp == default(DateTime))
                {
                    return "";
                }
                // The "g" format gives short date and short time in the app's culture.
                return I18n.Get("BookingOnDemand_TimesFixedFrom") + " " + BookedTrip.ReservationFrozenOnTimeStamp.ToString("g", I18n.CULTURE);
            }
        }

        public ICommand CancelRecurringBookingButtonClickCommand { get; private set; }

        public void HandleViewClick()
        {
            SendCommand(new EvletroCommand(EvletroCommandAction.ITEM_SELECTED));
        }

        public void UpdateBookedTrip(BookedTrip bookedTrip)
        {
            BookedTrip = bookedTrip;
            // An empty property name tells bindings that all properties changed, so every derived
            // text is refreshed.
            OnPropertyChanged(string.Empty);
        }

        private void SendCommand(EvletroCommand command)
        {
            // Without a listener the command is dropped, and its parameters are never set.
            if (ViewModelListener != null)
            {
                command.SetParameter(EvletroCommandParameter.BOOKED_TRIP, BookedTrip);
                command.SetParameter(EvletroCommandParameter.TRIP, BookedTrip.OriginalTrip);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }
    }
}
