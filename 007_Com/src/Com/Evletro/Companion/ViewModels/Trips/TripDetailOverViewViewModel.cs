/*
 * Trip detail overview view model that builds Xamarin.Forms layouts on demand: a ticket info
 * layout from the configured ticketing customizer, and a booking-on-demand grid holding one
 * button. The grid chooses between a book button and a cancel button by matching the trip's
 * reservation code against the booking manager's booked trips. Button clicks are passed to the
 * listener as commands. Both layouts are built anew on every property read, and each can be turned
 * off through its Show flag, which yields an empty StackLayout.
 */
using System;
using Evletro.Companion.Booking;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;
using Color = System.Drawing.Color;
using Label = Xamarin.Forms.Label;
using View = Xamarin.Forms.View;

namespace Com.Evletro.Companion.ViewModels.Trips
{
    public class TripDetailOverViewViewModel : TripViewModel
    {
        /// <summary>
        /// Reassigning this static field changes what CreateInstance builds; the type needs a
        /// (Trip, ViewModelListener) constructor and must derive from TripViewModel, or the cast
        /// throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripDetailOverViewViewModel);

        public static TripViewModel CreateInstance(Trip trip, ViewModelListener listener)
        {
            return (TripViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { trip, listener });
        }
        
        /// <summary>
        /// Kept so the two click methods can raise commands; with a null listener those clicks do
        /// nothing.
        /// </summary>
        private ViewModelListener _listener;

        public TripDetailOverViewViewModel(Trip trip, ViewModelListener listener) : base(trip, listener)
        {
            _listener = listener;
        }

        public override bool IsHintLayoutVisible => false;

        public virtual bool ShowTicketInfoLayout { get; set; } = true;
        public override Layout<View> TicketInfoLayout
        {
            get
            {
                // When the flag is off, or when the customizer throws, the getter falls back to an
                // empty StackLayout, so the view still gets a layout.
                if (ShowTicketInfoLayout)
                {
                    try
                    {
                        return AppConfig.Instance.Ticketing_Customizer.GetTicketInfoForTripDetailOverview(Trip, TicketButtonClickedCommand);
                    }
                    catch { }
                }

                return new StackLayout();

            }
        }

        public bool BookingOnDemandIsVisible
        {
            get
            {
                /* Only show this if the trip contains a bookable partial trip */
                foreach (PartialTrip partialTrip in this.Trip.PartialTrips)
                {
                    // Stops at the first partial trip whose line the configured function accepts;
                    // a trip with no partial trips gives false.
                    if(AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function(partialTrip.Line))
                    {

                        return true;
                    }
                }
                return false;
            }
        }


        public virtual bool ShowBookingOnDemandLayout { get; set; } = true;
        public Layout<View> BookingOnDemandLayout
        {
            get
            {
                if (ShowBookingOnDemandLayout)
                {

                    bool isBooked = false;
                    // If several partial trips carry the reservation key, the last one in order
                    // wins; if none carry it, the code stays empty.
                    string reservationCode = "";
                    foreach (PartialTrip partialTrip in Trip.PartialTrips)
                    {
                        if (partialTrip.GenericAttributes.ContainsKey("KEY_RESERVATION_CODE"))
                        {
                            reservationCode = partialTrip.GenericAttributes["KEY_RESERVATION_CODE"];
                        }
                    }

                    foreach (BookedTrip bookedTrip in BookingManager.Instance.GetBookedTrips())
                    {
                        if(bookedTrip.ReservationCode != null)
                        {
                            // The empty check keeps an empty reservation code, as when no partial
                            // trip has the key, from matching a booked trip whose code is also
                            // empty; one matching booked trip is enough to set isBooked.
                            if (!bookedTrip.ReservationCode.Equals("") && bookedTrip.ReservationCode.Equals(reservationCode))
                            {
                                isBooked = true;
                            }
                        }
                    }

                    var grid = new Grid
                    {
                        Padding = new Thickness(10, 0, 0, 10)
                    };
                    grid.ColumnDefinitions.Add(new ColumnDefinition
                    {
                        Width = GridLength.Auto
                    });
                    // Only one button goes into the grid: book when no booked trip matched, cancel
                    // otherwise.
                    if (!isBooked)
                    {
                        var buttonLabel = new Label
                        {
                            Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                            Text = Com.Evletro.Common.I18n.I18n.Get("TripDetail_Booking_BookOnline")
                        };

                        var bookStartButton = new EvletroButton(buttonLabel, EvletroButton.ButtonShape.BubbleRectMiddle);
                        bookStartButton.Clicked += (s, e) =>
                        {
                            BookingOnDemandButtonClicked();
                        };
                        bookStartButton.Stroke = 0;
                        bookStartButton.Padding = new Thickness(0, 10, 0, 0);
                        grid.Children.Add(bookStartButton);
                    }
                    else {
                        var buttonLabel = new Label
                        {
                            Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                            Text = Com.Evletro.Common.I18n.I18n.Get("TripDetail_Booking_CancelOnline")
                        };

                        var bookStartButton = new EvletroButton(buttonLabel, EvletroButton.ButtonShape.BubbleRectMiddle);
                        bookStartButton.Clicked += (s, e) =>
                        {
                            BookingOnDemandCancelButtonClicked();
                        };
                        bookStartButton.Stroke = 0;
                        bookStartButton.Padding = new Thickness(0, 10, 0, 0);
                        grid.Children.Add(bookStartButton);
                    }
                    return grid;

                }

                return new StackLayout();
            }
        }

        /// <summary>
        /// Wired to the book button's Clicked handler built in BookingOnDemandLayout.
        /// </summary>
        public void BookingOnDemandButtonClicked()
        {
            EvletroCommand command = new EvletroCommand(EvletroCommandAction.BOOKING_BUTTON_CLICKED);
            _listener?.OnCommandTriggered(this, command);
        }

        /// <summary>
        /// Wired to the cancel button, which appears only when a booked trip matched the
        /// reservation code.
        /// </summary>
        public void BookingOnDemandCancelButtonClicked()
        {
            EvletroCommand command = new EvletroCommand(EvletroCommandAction.CANCEL_BOOKING_BUTTON_CLICKED);
            _listener?.OnCommandTriggered(this, command);
        }
    }
}
