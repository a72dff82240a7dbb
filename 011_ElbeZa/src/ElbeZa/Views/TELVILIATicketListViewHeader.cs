/*
 * Builds a ticket list header that shows a bold tariff line above a scrollable stack that holds
 * the tickets. The tariff line comes from the traffic network of the first ticket in the list.
 * Known network ids map to fixed tariff names, and any other id is shown as it stands.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Tickets;
using Xamarin.Forms;
using View = Xamarin.Forms.View;

namespace ElbeZa.Views
{
    public class TELVILIATicketListViewHeader : TicketListView
    {
        public TELVILIATicketListViewHeader(List<Ticket> ticketList, List<string> tariffZones) : base(ticketList,
            tariffZones)
        {
        }

        /// <summary>
        /// Builds two children in order: a fixed-height header stack holding the tariff label, then
        /// a scroll view that wraps the inherited ticket list stack. The view's own margin is set
        /// to zero at the end.
        /// </summary>
        protected override void InitLayout()
        {
            StackLayout stackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = EvletroThickness.Thickness(16, 8, 8, 8),
                HeightRequest = 30,
                BackgroundColor = Color.Transparent
            };
            stackLayout.SetAutomationProperties("TicketListViewHeader.StackLayout.TicketViewHeaderLayout");
            
            var ticketLabel = new Label
            {
                Text = GetTariffNetworkText(),
                Margin = EvletroThickness.Thickness(0, 0, 0, 15),
                VerticalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            
            stackLayout.Children.Add(ticketLabel);
            // The header is added before the scroll view, so it comes first in this view's
            // children.
            Children.Add(stackLayout);

            var scrollView = new ScrollView();
            
            // Only the ticket list stack sits inside the scroll view; the header label is outside
            // it. The 4-unit spacing separates the ticket entries later added to this stack.
            _ticketListLayout = new StackLayout
            {
                Spacing = 4
            };
            scrollView.Content = _ticketListLayout;
            
            Children.Add(scrollView);

            Margin = EvletroThickness.Thickness(0, 0, 0, 0);
        }

        /// <summary>
        /// Returns null when the ticket list is null or empty. Otherwise it returns the localized
        /// "Ticket_Header_Tariff" text, then ": ", then a network name taken from the first ticket
        /// only. For example, a first ticket with network id "wtb" gives "&lt;header&gt;:
        /// WestfalenTarif".
        /// </summary>
        private string GetTariffNetworkText()
        {
            // C# string concatenation treats null as empty, so the first append yields just the
            // header text. The variable stays null only when the guard below fails.
            string networkText = null;
            
            if (_ticketList != null && _ticketList.Count > 0)
            {
                networkText = networkText + I18n.Get("Ticket_Header_Tariff") + ": ";

                // The id is upper-cased so the cases match case-insensitively. The default branch
                // still appends the id in its original casing.
                var networkId = _ticketList[0].TrafficNetworkId.ToUpper();
                switch (networkId)
                {
                    case "VGM":
                    case "WTB":
                    case "MVG":
                        networkText += "WestfalenTarif";
                        break;
                    case "NRW":
                        networkText += "NRW-Tarif";
                        break;
                    case "TELVILIA":
                        // Within this network, a first ticket with units "S-5" is labelled VRS
                        // instead of TELVILIA.
                        networkText += "S-5".Equals(_ticketList[0].Units) ? "VRS" : "TELVILIA";
                        break;
                    default:
                        networkText += _ticketList[0].TrafficNetworkId;
                        break;
                }
            }

            return networkText;
        }
    }
}
