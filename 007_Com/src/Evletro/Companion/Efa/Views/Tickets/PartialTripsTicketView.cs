/*
 * Builds a vertical list of ticket cards for a trip split into legs. Multi-leg ticket groups come
 * first, then single-leg groups, and each group becomes a gray StackLayout holding a header frame,
 * a route frame and, when tickets exist, a price frame. The constructor stores the grouping and
 * the ordered leg list, then runs InitLayout before InitContent, because content is added into the
 * root layout that InitLayout creates. A group's FromLeg and ToLeg are zero-based indices into
 * that leg list and are shown to users one-based. Each frame also gets a spoken description
 * assembled from localized strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Tickets
{
    public class PartialTripsTicketView : StackLayout
    {
        /// <summary>
        /// CreateInstance instantiates whatever type is stored here, so a type assigned to this
        /// field must derive from this class and have a public constructor taking
        /// (PartialTripTickets, List&lt;PartialTrip&gt;), or the Activator call or the cast throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(PartialTripsTicketView);
        private readonly PartialTripTickets _partialTripTickets;
        private readonly List<PartialTrip> _partialTrips;
        private StackLayout _rootLayout;

        public static PartialTripsTicketView CreateInstance(PartialTripTickets partialTripTickets, List<PartialTrip> partialTrips)
        {
            return (PartialTripsTicketView)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { partialTripTickets, partialTrips });
        }

        /// <summary>
        /// This field initializer runs before any constructor body, so the 10-unit margin is
        /// already set when the virtual Init chain uses it for the root layout, the header label,
        /// the walk label and the route grid.
        /// </summary>
        protected Thickness ContentMargin = new Thickness(10);

        public PartialTripsTicketView(PartialTripTickets partialTripTickets, List<PartialTrip> partialTrips)
        {
            _partialTripTickets = partialTripTickets;
            _partialTrips = partialTrips;
            // Init is virtual and called from this constructor, so an override runs before a
            // derived class's own constructor body has assigned that class's fields.
            Init();
        }

        protected virtual void Init()
        {
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
            _rootLayout = new StackLayout() { Margin = ContentMargin };
            // The root layout is this view's only child; every group card is added to it rather
            // than to this view, so all cards share ContentMargin.
            Children.Add(_rootLayout);
        }

        protected virtual void InitContent()
        {
            // First the multi-leg tickets
            foreach (var group in _partialTripTickets.MultiLegGroups()) {
                _rootLayout.Children.Add(GetLegView(group));
            }

            // Then the single-leg tickets, but only up to the "max-index" as specified in "SingleLegGroupsUpToIndex".
            foreach (var group in _partialTripTickets.SingleLegGroupsUpToIndex(_partialTrips.Count, true)) {
                _rootLayout.Children.Add(GetLegView(group));
            }
        }

        /// <returns>  A StackLayout which wraps all other elements </returns>
        protected View GetLegView(PartialTripTickets.Group group)
        {
            // Each card has a 15-unit top gap; the group whose ToLeg is the final leg index (for
            // example ToLeg 2 with 3 legs) also gets a 20-unit bottom gap.
            var stackLayout = new StackLayout() { Margin = EvletroThickness.Thickness(0, 15, 0, 0), BackgroundColor = Color.LightGray };

            if (group.ToLeg == _partialTrips.Count - 1) {
                stackLayout.Margin = EvletroThickness.Thickness(0, 15, 0, 20);
            }

            // Header, From-To & tickets:
            foreach (var v in GetLegViewContents(group)) {
                // GetLegViewContents is virtual, so an override may yield null entries, which are
                // skipped here instead of being added.
                if (v != null) {
                    stackLayout.Children.Add(v);
                }
            }

            return stackLayout;
        }

        protected string GetLegHeaderViewAccessibiltyString(PartialTripTickets.Group group)
        {

            // Example: a single-leg group with FromLeg 0 gives the Leg text, then "1, "; FromLeg 1
            // and ToLeg 3 give the Leg text, then "2", the To text, then "4, ". The trailing comma
            // separates this from the next spoken item.
            string accessibiltyString = "";

            if (group.IsSingleLeg) {
                accessibiltyString += I18n.Get("TicketList_Leg") + " " + (group.FromLeg + 1).ToString() + ", ";
            } else {
                accessibiltyString += I18n.Get("TicketList_Leg") + " " + (group.FromLeg + 1).ToString() + " " + I18n.Get("Accessibility_To") + " " + (group.ToLeg + 1).ToString() + ", ";
            }

            return accessibiltyString;
        }

        protected string GetLegFromToViewAccessibiltyString(PartialTripTickets.Group group)
        {
            string accessibiltyString = "";

            // Combines the line names across the whole group with the origin of its first leg and
            // the destination of its last leg, matching the three visible rows built by
            // GetPTLegInformations.
            accessibiltyString += I18n.Get("TicketList_ServiceLabel") + " " + GetLineNames(_partialTrips, group);
            accessibiltyString += I18n.Get("OriginLabel") + " " + _partialTrips[group.FromLeg].Origin.FullName + ", ";
            accessibiltyString += I18n.Get("DestinationLabel") + " " + _partialTrips[group.ToLeg].Destination.FullName + ", ";

            return accessibiltyString;
        }

        protected virtual IEnumerable<View> GetLegViewContents(PartialTripTickets.Group group)
        {
            yield return GetLegHeaderView(group);

            yield return GetLegFromToView(group);

            // A group with a null or empty ticket list gets only the header and route frames from
            // this method.
            if (group.Tickets != null && group.Tickets.Count > 0) {
                yield return GetLegTicketView(group.Tickets);
            }
        }

        protected View GetLegTicketView(IEnumerable<Ticket> ticketList)
        {

            var frame = GetBoxFrame();

            // Clipping plus a 0.5 padding keeps the row backgrounds inside the frame's edge.
            frame.IsClippedToBounds = true;
            frame.Padding = new Thickness(0.5);

            var grid = new Grid();

            // if there are no prices, show only a message
            if (ticketList == null || !ticketList.Any()) {

                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                var backgroundBox = new BoxView()
                {
                    BackgroundColor = Color.LightGray,
                };

                var fareNotAvailable = new Label
                {
                    Margin = EvletroThickness.Thickness(10, 2),
                    FontAttributes = FontAttributes.Italic,
                    VerticalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    Text = I18n.Get("Ticket_PartialTripTicketNotAvailable")
                };

                grid.Children.Add(backgroundBox);
                grid.Children.Add(fareNotAvailable);

                grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                // The message grid is read as one accessible element.
                grid.SetAutomationProperties("PartialTripTicketView.SingleTicket", I18n.Get("Ticket_PartialTripTicketNotAvailable") + ", ", null);

            } else {
                // Ticket names fill the remaining width, and prices take only the width they need.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });


                int row = 0;
                var backgroundColor = Color.White;
                // Each ticket gets its own auto-height row; the sequence is enumerated a second
                // time here after the Any() check above.
                foreach (var ticket in ticketList) {
                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    var backgroundBox = new BoxView()
                    {
                        BackgroundColor = backgroundColor,
                    };

                    var ticketName = new Label
                    {
                        Margin = EvletroThickness.Thickness(10, 1, 10, 1),
                        FontAttributes = FontAttributes.Bold,
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.Center,
                        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                        Text = ticket.Name
                    };

                    var ticketPrice = new Label
                    {
                        Margin = EvletroThickness.Thickness(10, 1, 10, 1),
                        FontAttributes = FontAttributes.Bold,
                        BackgroundColor = Color.Transparent,
                        VerticalOptions = LayoutOptions.Center,
                        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                        Text = ticket.FormattedFare
                    };

                    backgroundBox.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    // Only the background box is marked accessible, so each row is read once as
                    // "name, fare, " instead of as two separate labels.
                    backgroundBox.SetAutomationProperties("PartialTripTicketView.SingleTicket", ticket.Name + ", " + ticket.FormattedFare + ", ", null);

                    // The box spans columns 0 to 2 and rows row to row + 1 (end indices
                    // exclusive), covering the whole row; it is added before the labels so they
                    // draw over it.
                    grid.Children.Add(backgroundBox, 0, 2, row, row + 1);
                    grid.Children.Add(ticketName, 0, row);
                    grid.Children.Add(ticketPrice, 1, row);

                    row = row + 1;
                    // Row colors alternate starting with white: rows 0, 1, 2 come out white, light
                    // gray, white.
                    if (backgroundColor == Color.LightGray) {
                        backgroundColor = Color.White;
                    } else {
                        backgroundColor = Color.LightGray;
                    }
                }

            }

            frame.Content = grid;

            return frame;
        }

        protected View GetLegHeaderView(PartialTripTickets.Group ticketGroup)
        {
            var frame = GetBoxFrame();

            var legHeader = new Label
            {
                Margin = ContentMargin,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };

            if (ticketGroup.IsSingleLeg) {
                // Example: a single-leg group with FromLeg 0 shows the Leg text, then "1:";
                // FromLeg 1 and ToLeg 2 show the Leg text, then "2-3:".
                legHeader.Text = I18n.Get("TicketList_Leg") + " " + (ticketGroup.FromLeg + 1).ToString() + ":";
            } else {
                legHeader.Text = I18n.Get("TicketList_Leg") + " " + (ticketGroup.FromLeg + 1).ToString() + "-" + (ticketGroup.ToLeg + 1).ToString() + ":";
            }

            frame.Content = legHeader;
            frame.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            frame.SetAutomationProperties("PartialTripTicketView.SingleLeg", GetLegHeaderViewAccessibiltyString(ticketGroup), null);
            return frame;
        }

        protected View GetLegFromToView(PartialTripTickets.Group ticketGroup)
        {
            var frame = GetBoxFrame();

            // Only the group's first leg is checked; when it is not public transport, the walk
            // message replaces the service, origin and destination rows, and the method returns
            // early.
            if (!_partialTrips[ticketGroup.FromLeg].IsPublicTransport) {

                frame.Content = GetWalkNoFareView();
                frame.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                frame.SetAutomationProperties("PartialTripTicketView.WalkNoFare", I18n.Get("TicketList_walkNoFare") + ", ", null);
                return frame;
            }

            frame.Content = GetLegInfoView(GetPTLegInformations(ticketGroup));
            frame.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            frame.SetAutomationProperties("PartialTripTicketView.SingleLeg", GetLegFromToViewAccessibiltyString(ticketGroup), null);
            return frame;
        }

        /// <returns>  List of Tuple of 2 Views (left/right); usually left is the text-name and right is the text-value </returns>
        protected virtual IEnumerable<(View, View)> GetPTLegInformations(PartialTripTickets.Group ticketGroup)
        {
            yield return GetServiceViews(ticketGroup);

            yield return GetFromViews(ticketGroup);

            yield return GetToViews(ticketGroup);
        }

        protected (View, View) GetLabelPair(string textLeft, string textRight, bool addColon = true)
        {
            var labelLeft = new Label
            {
                Margin = EvletroThickness.Thickness(0, 0, 3, 0),
                VerticalOptions = LayoutOptions.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = textLeft + (addColon ? ":" : "")
            };

            var labelRight = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                FontAttributes = FontAttributes.Bold,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = textRight
            };

            return (labelLeft, labelRight);
        }

        private (View, View) GetServiceViews(PartialTripTickets.Group ticketGroup)
        {
            string labelText = I18n.Get("TicketList_ServiceLabel");
            string labelValue = GetLineNames(_partialTrips, ticketGroup);

            return GetLabelPair(labelText, labelValue);
        }

        private (View, View) GetFromViews(PartialTripTickets.Group ticketGroup)
        {
            string labelText = I18n.Get("OriginLabel");

            return GetLabelPair(labelText, _partialTrips[ticketGroup.FromLeg].Origin.FullName);
        }

        private (View, View) GetToViews(PartialTripTickets.Group ticketGroup)
        {
            string labelText = I18n.Get("DestinationLabel");

            return GetLabelPair(labelText, _partialTrips[ticketGroup.ToLeg].Destination.FullName);
        }

        private View GetWalkNoFareView()
        {
            return new Label
            {
                Margin = ContentMargin,
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Italic,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Text = I18n.Get("TicketList_walkNoFare")
            };
        }

        protected Frame GetBoxFrame()
        {
            return new Frame()
            {
                Padding = new Thickness(0),
                BackgroundColor = Color.LightGray,
                BorderColor = Color.Gray,
                HasShadow = false
            };
        }

        /// <summary>
        /// The left column sizes to the widest label, and the right column takes the remaining
        /// width so long values wrap there.
        /// </summary>
        protected View GetLegInfoView(IEnumerable<(View, View)> views)
        {
            Grid grid = new Grid() { Margin = ContentMargin, RowSpacing = 3, ColumnSpacing = 5 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var row = 0;
            // Views from lazy iterators such as GetPTLegInformations are created only at this
            // point, as the sequence is enumerated.
            foreach (var (firstView, secondView) in views) {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                grid.Children.Add(firstView, 0, row);
                grid.Children.Add(secondView, 1, row);

                row++;
            }

            return grid;
        }

        private static string GetLineNames(List<PartialTrip> partialTrips, PartialTripTickets.Group ticketGroup)
        {
            var fromIndex = ticketGroup.FromLeg;
            // Example: FromLeg 1 and ToLeg 3 give legsCount 3, so GetRange(1, 3) covers legs 1, 2
            // and 3 inclusive.
            var legsCount = (ticketGroup.ToLeg - fromIndex) + 1;

            if (ticketGroup.IsSingleLeg) {
                // A single-leg group returns its leg's line name directly, with no
                // public-transport filter.
                return partialTrips[fromIndex].Line.Name;
            } else {
                // Non-public-transport legs are dropped and repeated line names appear once; if no
                // leg in the range is public transport, the joined result is an empty string.
                var names = partialTrips.GetRange(fromIndex, legsCount)
                                        .Where(p => p.IsPublicTransport)
                                        .Select(p => p.Line.Name)
                                        .Distinct();
                return string.Join(", ", names);
            }
        }
    }
}
