/*
 * Adapts the generic ticketing behaviour: it builds the detail text for a ticket and picks which
 * ticket of a trip counts as most important. It also builds the small ticket summary grid shown in
 * a trip overview. That grid picks one ticket, either by a configured name or through the
 * most-important rule. It fills a label from that ticket, guided by several configuration flags,
 * and may add a shopping cart icon and a tap command. It then writes combined accessibility text
 * and adds an occupancy icon row when occupancy data exists.
 */
using System.Linq;
 using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
 using ContentView = Xamarin.Forms.ContentView;
 using Grid = Xamarin.Forms.Grid;
 using StackLayout = Xamarin.Forms.StackLayout;
 using View = Xamarin.Forms.View;
 
namespace ElbeZa.Views
{
    public class TELVILIATicketingCustomizer : TicketingCustomizer
    {
        public TELVILIATicketingCustomizer() : base()
        {
        }

        /// <summary>
        /// Returns an empty string for a null ticket. The units template is only checked for
        /// presence: if the key has no translation, which is detected by the lookup returning the
        /// key itself, or if Units is null, the result is just name and fare. Otherwise the text
        /// becomes "UnitName Units, Name Fare" followed by the localized "or" and
        /// "USE_MULTIPLE_TICKET" texts.
        /// </summary>
        protected override string GetTicketToDisplayTextForDetails(Ticket ticketToDisplay)
        {
            if (ticketToDisplay == null)
            {
                return "";
            }

            var unitsTemplateText = I18n.Get("Ticket_UnitsTemplate");
            if (unitsTemplateText.Equals("Ticket_UnitsTemplate") || ticketToDisplay.Units == null)
            {
                unitsTemplateText = "";
            }
            else
            {
                unitsTemplateText = ticketToDisplay.UnitName + " " + ticketToDisplay.Units;
            }

            var fareText = ticketToDisplay.Name + " " + ticketToDisplay.FormattedFare;
            if (!"".Equals(unitsTemplateText))
            {
                fareText = unitsTemplateText + ", " + fareText + " " + I18n.Get("or") + " " +
                            I18n.Get("USE_MULTIPLE_TICKET");
            }

            return fareText;
        }

        /// <summary>
        /// Prefers the first ticket whose Key equals that exact string, and otherwise falls back to
        /// the first ticket. The overview method below calls this only when the trip has at least
        /// one ticket.
        /// </summary>
        public override Ticket GetMostImportantTicket(Trip trip)
        {
            var ticket = trip.Tickets.FirstOrDefault(t => "SchöneFahrtTicket NRW".Equals(t.Key));

            if (ticket == null)
            {
                ticket = trip.Tickets[0];
            }

            return ticket;
        }

        public override Layout<View> GetTicketInfoForTripOverview(Trip trip,
            System.Windows.Input.ICommand ticketButtonClickedCommand)
        {
            Grid grid = new Grid();
            grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star});
            grid.ColumnDefinitions.Add(new ColumnDefinition {Width = GridLength.Star});

            // When the ticket view is switched off, the method returns null and the grid built
            // above is discarded, so callers must handle a null layout.
            if (!AppConfig.Instance.TripView_ShowTicketView)
            {
                return null;
            }

            // Stays empty unless a ticket with a non-negative fare is found, and is appended to
            // the accessibility text at the end.
            string semanticChildrenHint = "";
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center
            };
            var label = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            label.SetAutomationProperties("TicketInfo.Label.TicketInfo");
            layout.Children.Add(label);

            if (trip.Tickets.Count > 0)
            {
                // if a single ticket identifier is configured, look for the ticket with that name,
                // otherwise pick the most important ticket of the current trip
                Ticket ticket = null;
                // Matching is on Name, not Key, with an exact case-sensitive comparison, and the
                // first match wins. If no ticket matches, ticket stays null and the label later
                // shows "Ticket_NotAvailable".
                if (AppConfig.Instance.Ticket_SingleTicketIdentifier != null)
                {
                    foreach (Ticket freeTicket in trip.Tickets)
                    {
                        if (freeTicket.Name.Equals(AppConfig.Instance.Ticket_SingleTicketIdentifier))
                        {
                            ticket = freeTicket;
                            break;
                        }
                    }
                }
                else
                {
                    ticket = GetMostImportantTicket(trip);
                }

                // A negative fare takes the final else branch and leaves the label empty.
                if (ticket != null && ticket.Fare >= 0)
                {
                    // The flags are checked in order, unit-name text first and then the ticket
                    // button. When neither flag is set, the fare gets two trailing spaces.
                    if (AppConfig.Instance.TripView_ShowTicketsUnitName)
                    {
                        label.Text = GetTicketToDisplayTextForOverview(ticket);
                    }
                    else if (AppConfig.Instance.TripView_ShowTicketButton)
                    {
                        label.Text = ticket.FormattedFare;
                    }
                    else
                    {
                        label.Text = ticket.FormattedFare + "  ";
                    }

                    if (AppConfig.Instance.TripView_ShowShoppingCartIcon)
                    {
                        var shoppingcart = new Xamarin.Forms.Image
                        {
                            Source = ImageHelper.GetImageSource("shopping_cart", true),
                            VerticalOptions = LayoutOptions.Center,
                            HeightRequest = 20,
                            WidthRequest = 20,
                            Margin = EvletroThickness.Thickness(6, 0, 0, 0)
                        };
                        shoppingcart.SetAutomationProperties("TicketInfo.Image.ShoppingCart");
                        layout.Children.Add(shoppingcart);
                    }

                    semanticChildrenHint = I18n.Get("ClickForMoreTicketInfo");
                }
                else if (ticket == null && trip.Tickets.Count > 0)
                {
                    label.Text = I18n.Get("Ticket_NotAvailable");
                }
                else
                {
                    label.Text = "";
                }
                
                // The tap command is attached only when the trip has tickets, including when the
                // label says no ticket is available.
                var tapGesture = new TapGestureRecognizer();
                tapGesture.Command = ticketButtonClickedCommand;
                layout.GestureRecognizers.Add(tapGesture);
            }
            else if (!trip.IsIndividualTransportTrip() && trip.Tickets.Count == 0)
            {
                label.Text = I18n.Get("Ticketing_NoPurchasableTicketForTrip");
            }
            else
            {
                label.Text = I18n.Get("Ticket_NotAvailable");
            }

            // With an empty hint the accessibility text ends in ". ", for example
            // "Ticket_NotAvailable text. ".
            layout.SetAutomationProperties("TicketInfo.View", label.Text + ". " + semanticChildrenHint);
            grid.Children.Add(layout);

            // A value of -1 means no occupancy data. Otherwise a second star row is added and the
            // icon is placed in column 0, row 1, below the ticket info.
            if (trip.GetHighestEFAOccupancy() != -1)
            {
                grid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Star});
                var img = new Xamarin.Forms.Image
                {
                    Source = OccupancyHelper.Instance.GetEFAOccupancyIconName(trip.GetHighestEFAOccupancy()),
                    HorizontalOptions = LayoutOptions.Center
                };
                grid.Children.Add(img, 0, 1);
            }
            return grid;
        }
    }
}
