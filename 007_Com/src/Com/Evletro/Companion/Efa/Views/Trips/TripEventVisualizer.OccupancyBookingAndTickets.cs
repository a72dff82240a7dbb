/*
 * Builds the Xamarin.Forms pieces of a trip event's detail card: a crowd-reported occupancy row,
 * booking hints with phone and web buttons, an on-demand book-or-cancel block and a ticket fare
 * line. Every builder reads the shared _tripEvent field, along with singletons such as AppConfig,
 * AddInfoManager and BookingManager. ShouldMCOccupancyViewBeShown is the time and config check
 * that pairs with GetMCOccupancyView. GetBookingOnDemandView asks CheckIfPartialTripBooked which
 * of its two buttons to add. Taps either push a page, hand a tel: or web URI to Device.OpenUri, or
 * raise a callback on the optional _tripEventListener.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.EvletroEventArgs;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Views;
using Evletro.Companion.Booking;
using Evletro.Companion.Template.Page;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public partial class TripEventVisualizer 
    {
        /// <summary>
        /// Returns true only when the config flag is on, the event's planned time is at most 30
        /// minutes ahead, and any successor's planned time has not yet passed. For example, an
        /// event planned 40 minutes ahead fails the second check. An event planned 10 minutes ago
        /// whose successor is 5 minutes ahead passes.
        /// </summary>
        protected bool ShouldMCOccupancyViewBeShown()
        {
            if (!AppConfig.Instance.MobileCommunity_ShowOccupancyInTripDetails)
            {
                return false;
            }

            // The difference is negative once the planned time is past, so past events pass this
            // check. Only events more than 30 minutes in the future are cut.
            if ((DateTimeHelper.GetDateTime(_tripEvent.PlannedTime) - DateTime.Now).TotalMinutes > 30)
            {
                return false;
            }

            // Without a successor there is no upper limit, so the occupancy row stays visible
            // however long ago the event was planned.
            if (_tripEvent.Successor != null)
            {
                // A successor planned time already behind DateTime.Now means the leg is over, so
                // the row is hidden.
                if ((DateTimeHelper.GetDateTime(_tripEvent.Successor.PlannedTime) - DateTime.Now).TotalMinutes < 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Lays out a three-column row with an icon, a text that takes the spare width and a
        /// right-hand link label. The latest occupancy report decides the text and icon. Tapping
        /// anywhere on the row opens the report page.
        /// </summary>
        protected virtual View GetMCOccupancyView()
        {
            // A null result selects the "no report yet" branch below.
            Report report = AddInfoManager.Instance.GetLatestOccupancyReport(_tripEvent);

            Grid layout = new Grid()
            {
                Margin = new Thickness(0, 5, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Auto, Star, Auto keeps the icon and link label at their natural widths, and the
            // middle label absorbs the rest.
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Starts with the no-report icon, which is replaced only when the report content
            // matches one of the three known levels.
            Image image = new Image
            {
                Margin = new Thickness(0, 2, 2, 2),
                Source = ImageHelper.GetImageSource("mc_occupancy_no_report"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 20,
            };

            Label label = new Label
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = _labelSmallStyleForTripDetails,
                Text = I18n.Get("MobileCommunity_Occupancy")
            };

            // Its text is left empty here and set below, to either the update prompt or a ">"
            // chevron.
            Label linkLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = _labelSmallStyleForTripDetails,
                TextColor = (Color)Application.Current.Resources["MCOccupancyLinkColor"]
            };

            layout.Children.Add(image, 0, 0);
            layout.Children.Add(label, 1, 0);
            layout.Children.Add(linkLabel, 2, 0);

            // The same tap goes to the report page whether a report exists or not, so reading and
            // updating occupancy share one entry point.
            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => OpenMCReportOccupancyPage();
            layout.GestureRecognizers.Add(tap);

            if (report != null)
            {
                // Detail view. A valid Occupancy has been reported
                linkLabel.Text = I18n.Get("MobileCommunity_Occupancy_Update");
                // Content is compared as the strings "0", "50" and "100", mapping to low, medium
                // and high. Any other value keeps the generic occupancy text and the no-report
                // icon, while the link still reads as the update prompt.
                if (report.Content.Equals("0"))
                {
                    label.Text = I18n.Get("MobileCommunity_Occupancy_Low");
                    image.Source = ImageHelper.GetImageSource("mc_occupancy_low");
                }
                else if (report.Content.Equals("50"))
                {
                    label.Text = I18n.Get("MobileCommunity_Occupancy_Medium");
                    image.Source = ImageHelper.GetImageSource("mc_occupancy_medium");
                }
                else if (report.Content.Equals("100"))
                {
                    label.Text = I18n.Get("MobileCommunity_Occupancy_High");
                    image.Source = ImageHelper.GetImageSource("mc_occupancy_high");
                }
            }
            else
            {
                // Overview. No Occupancy has been reported yet.
                label.TextColor = (Color)Application.Current.Resources["MCOccupancyLinkColor"];
                // With no report, the main label takes the link color and the chevron sits at the
                // right, so the whole row reads as a link.
                linkLabel.Text = ">";
            }

            // Takes the whole grid out of the accessibility tree, so screen readers do not
            // announce the occupancy row.
            layout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            return layout;
        }

        private void OpenMCReportOccupancyPage()
        {
            // The returned task is not awaited; the tap handler continues without waiting for
            // navigation to finish.
            NavigationManager.Instance.PushAsync(MCReportOccupancyPage.CreateInstance(_tripEvent), false);
        }

        /// <summary>
        /// Stacks up to three parts in a fixed order: an info row, a phone button and a web booking
        /// button. Each part is added only when its field on bookingInfo is non-empty. A null
        /// bookingInfo yields the empty padded layout rather than null, so callers can always add
        /// the result.
        /// </summary>
        protected virtual View GetBookingView(BookingInfo bookingInfo)
        {
            StackLayout bookingLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 0),
                Margin = EvletroThickness.Thickness(0, 5, 0, 10),
                Spacing = 6
            };
            bookingLayout.SetAutomationProperties("ContentView.View.Booking");

            // The empty layout still carries its padding and margin, so it takes a little vertical
            // space.
            if (bookingInfo == null)
            {
                return bookingLayout;
            }

            if (!string.IsNullOrEmpty(bookingInfo.Label))
            {
                Grid layout = new Grid();
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                var imgNotify = new Image
                {
                    WidthRequest = 20,
                    Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                    VerticalOptions = LayoutOptions.Start
                };
                imgNotify.SetAutomationProperties("BookingView.Image.Notify");


                // Prefers the notify_verylow icon when it exists and falls back to the generic
                // notify icon.
                if (ImageHelper.IconExists("notify_verylow"))
                {
                    imgNotify.Source = ImageHelper.GetImageSource("notify_verylow");
                }
                else
                {
                    imgNotify.Source = ImageHelper.GetImageSource("notify");
                }

                Label lblInfo = new Label
                {
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                    Text = Html.FromHTML(bookingInfo.Label).Trim()
                };
                lblInfo.SetAutomationProperties("ContentView.View.Booking.Label.BookingInfo");

                layout.Children.Add(imgNotify, 0, 0);
                layout.Children.Add(lblInfo, 1, 0);

                bookingLayout.Children.Add(layout);
            }

            if (!string.IsNullOrEmpty(bookingInfo.PhoneNumber))
            {
                var layout = new Grid();
                layout.SetAutomationProperties("ContentView.View.BookingPhone");
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var imgPhone = new Image
                {
                    WidthRequest = 20,
                    Source = ImageHelper.GetImageSource("phone", false)
                };
                imgPhone.SetAutomationProperties("ContentView.View.BookingPhone.Image.Phone");

                var tblAction = new Label
                {
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text = I18n.Get("TripDetail_PhoneBookingRequired"),
                    Margin = _labelImageMargin
                };
                tblAction.SetAutomationProperties("ContentView.View.BookingPhone.Label.Phone");

                layout.Children.Add(imgPhone, 0, 0);
                layout.Children.Add(tblAction, 1, 0);

                // The grid becomes the button's content, so icon and text together form the tap
                // target.
                var button = new EvletroButton(layout)
                {
                    HorizontalOptions = LayoutOptions.Start,
                    Margin = EvletroThickness.Thickness(0, 0, 10, 0)
                };
                button.Clicked += (s, e) =>
                {
                    // The number is read from _tripEvent.BookingInfo at tap time, not from the
                    // bookingInfo parameter.
                    Device.OpenUri(new Uri("tel:" + _tripEvent.BookingInfo.PhoneNumber));
                };

                bookingLayout.Children.Add(button);
            }

            if (!string.IsNullOrEmpty(bookingInfo.BookingLink))
            {
                var layout = new Grid();
                layout.SetAutomationProperties("ContentView.View.BookingInfo");
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

                var imgGlobe = new Image
                {
                    WidthRequest = 20,
                    Source = ImageHelper.GetImageSource("globe", false)
                };
                imgGlobe.SetAutomationProperties("ContentView.View.BookingPhone.Image.Globe");

                var tblAction = new Label
                {
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    Text = I18n.Get("TripDetail_BookingRequired"),
                    Margin = _labelImageMargin
                };
                // Unlike the phone row, this label is placed in the accessibility tree and given
                // an accessible name from the Accessibility_CallTaxiButton text.
                tblAction.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                tblAction.SetAutomationProperties("ContentView.View.BookingPhone.Label.Globe", I18n.Get("Accessibility_CallTaxiButton"));

                layout.Children.Add(imgGlobe, 0, 0);
                layout.Children.Add(tblAction, 1, 0);

                EvletroButton button = new EvletroButton(layout)
                {
                    Margin = EvletroThickness.Thickness(0, 0, 0, 0)
                };
                button.Clicked += (s, e) =>
                {
                    // The link is read from _tripEvent.BookingInfo when tapped. A value that is
                    // not an absolute URI makes the Uri constructor throw at that point.
                    Device.OpenUri(new Uri(_tripEvent.BookingInfo.BookingLink));
                };

                bookingLayout.Children.Add(button);
            }

            return bookingLayout;

        }

        /// <summary>
        /// Reads the leg's reservation code from the KEY_RESERVATION_CODE attribute and reports
        /// whether any booked trip carries the same non-empty code. When Attributes is null or
        /// lacks the key, the code stays empty. Because empty and null codes on booked trips are
        /// skipped, the result is then false.
        /// </summary>
        protected bool CheckIfPartialTripBooked(TripEvent tripEvent)
        {
            bool booked = false;
            string reservationCode = "";
            if (tripEvent.Attributes != null)
            {
                if (tripEvent.Attributes.ContainsKey("KEY_RESERVATION_CODE"))
                {
                    reservationCode = tripEvent.Attributes["KEY_RESERVATION_CODE"];
                }
            }

            List<BookedTrip> bookings = BookingManager.Instance.GetBookedTrips();
            // The loop does not stop at the first match; it scans every booked trip, though the
            // result is the same.
            foreach (BookedTrip trip in bookings)
            {
                // The non-empty check keeps a booked trip without a code from matching a leg that
                // has no reservation attribute.
                if (trip.ReservationCode != null && !trip.ReservationCode.Equals("") && trip.ReservationCode.Equals(reservationCode))
                {
                    booked = true;
                }
            }
            return booked;
        }

        /// <summary>
        /// Always shows the on-demand info text followed by exactly one button. The button cancels
        /// when CheckIfPartialTripBooked finds a matching booking and books otherwise. Both buttons
        /// only raise a callback on _tripEventListener; when that field is null, tapping does
        /// nothing.
        /// </summary>
        protected virtual View GetBookingOnDemandView(TripEvent tripEvent)
        {
            StackLayout bookingLayout = new StackLayout
                {
                    Padding = new Thickness(10, 10, 10, 0),
                    Margin = EvletroThickness.Thickness(0, 10, 0, 10),
                    Spacing = 6
                };
            bookingLayout.SetAutomationProperties("ContentView.View.BookingOnDemand");

            // When the leg is already booked, the cancel button is shown below, otherwise the
            // book button.
            bool isPartialTripBooked = CheckIfPartialTripBooked(tripEvent);

            Label lblInfo = new Label
                {
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                    Text = I18n.Get("TripDetail_BookingOnDemand_Info")
                };
            lblInfo.SetAutomationProperties("ContentView.View.Booking.Label.BookingInfo");

            bookingLayout.Children.Add(lblInfo);

            // The grid and globe image are shared by both branches, and exactly one branch fills
            // them with its label and wraps them in a button.
            Grid layout = new Grid();
            layout.SetAutomationProperties("ContentView.View.BookingInfo");
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            var imgGlobe = new Image
                {
                    WidthRequest = 20,
                    Source = ImageHelper.GetImageSource("globe", false)
                };
            imgGlobe.SetAutomationProperties("ContentView.View.BookingPhone.Image.Globe");

            if (isPartialTripBooked)
            {

                var tblCancel = new Label
                    {
                        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Text = I18n.Get("TripDetail_Booking_CancelOnline"),
                        Margin = _labelImageMargin
                    };
                tblCancel.SetAutomationProperties("ContentView.View.BookingPhone.Label.Globe");

                layout.Children.Add(imgGlobe, 0, 0);
                layout.Children.Add(tblCancel, 1, 0);

                var button = new EvletroButton(layout)
                    {
                        Margin = EvletroThickness.Thickness(0, 0, 0, 0)
                    };
                button.Clicked += (s, e) =>
                    {
                        // The cancel event carries the partial trip index of _tripEvent, under the
                        // same key as its name, so the listener knows which leg to cancel.
                        EvletroEventArgs args = new EvletroEventArgs("PartialTripIndex");
                        args.SetParameter("PartialTripIndex", _tripEvent.PartialTripIndex);
                        // The null-conditional call turns the tap into a no-op when no listener is
                        // set.
                        _tripEventListener?.OnBookingOnDemandCancelButtonClicked(this, args);
                    };

                bookingLayout.Children.Add(button);

            }
            else
            {

                var tblAction = new Label
                    {
                        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Text = I18n.Get("TripDetail_Booking_BookOnline"),
                        Margin = _labelImageMargin
                    };
                tblAction.SetAutomationProperties("ContentView.View.BookingPhone.Label.Globe");

                layout.Children.Add(imgGlobe, 0, 0);
                layout.Children.Add(tblAction, 1, 0);

                EvletroButton button = new EvletroButton(layout)
                    {
                        Margin = EvletroThickness.Thickness(0, 0, 0, 0)
                    };
                button.Clicked += (s, e) =>
                    {
                        // The booking event has an empty name and passes the event's line under
                        // the LINE key.
                        EvletroEventArgs args = new EvletroEventArgs("");
                        args.SetParameter(EvletroEventArgsAction.LINE, _tripEvent.Line);
                        _tripEventListener?.OnBookingOnDemandButtonClicked(this, args);
                    };

                bookingLayout.Children.Add(button);

            }

            return bookingLayout;
        }

        /// <summary>
        /// Returns null when the event has no ticket list at all. Otherwise it shows a label with
        /// the default "more tickets" text. That text is replaced by the name and fare of the first
        /// ticket whose Key contains the configured single-ticket identifier. An empty ticket list
        /// or an unset identifier leaves the default text.
        /// </summary>
        protected virtual View GetPartialTripTicketView()
        {
            if (_tripEvent.Tickets == null) return null;

            Label label = new Label { Margin = EvletroThickness.Thickness(0, 10, 0, 0) };
            label.SetAutomationProperties("ContentView.View.PartialTripTicket.Label.PartialTripTicket");
            label.FormattedText = GetFormattedDefaultString();

            if (AppConfig.Instance.Ticket_SingleTicketIdentifier != null)
            {
                foreach (Ticket ticket in _tripEvent.Tickets)
                {
                    // Matching is by substring, and the break keeps the first matching ticket even
                    // if later ones also match.
                    if (ticket.Key.Contains(AppConfig.Instance.Ticket_SingleTicketIdentifier))
                    {
                        label.FormattedText = GetFormattedPartialTripTicket(ticket.Name, ticket.FormattedFare);
                        break;
                    }
                }
            }

            return label;
        }

        /// <summary>
        /// Builds a single small span in the secondary text color, using the localized "more
        /// tickets" text.
        /// </summary>
        private FormattedString GetFormattedDefaultString()
        {
            FormattedString str = new FormattedString()
            {
                Spans = { new Span()
                        {
                            Text = I18n.Get("TripDetail_PartialTrip_More_Tickets"),
                            ForegroundColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                            FontSize = (double)Application.Current.Resources["FontSizeSmall"]
                        }
                    }
            };
            return str;
        }

        /// <summary>
        /// Builds two small spans in the secondary color, the name and then the fare in bold. For
        /// example, name "Single" and fare "2.90" render as "Single 2.90" with only "2.90" bold.
        /// </summary>
        protected FormattedString GetFormattedPartialTripTicket(string name, string fare)
        {
            FormattedString str = new FormattedString()
            {
                Spans = { new Span()
                            {
                                // The trailing space separates the name from the fare span that
                                // follows.
                                Text = name + " ",
                                ForegroundColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                                FontSize = (double)Application.Current.Resources["FontSizeSmall"]
                            },
                            new Span()
                            {
                                Text = fare,
                                ForegroundColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                                FontAttributes = FontAttributes.Bold,
                                FontSize = (double)Application.Current.Resources["FontSizeSmall"]
                            }
                    }
            };
            return str;
        }
    }    
}
