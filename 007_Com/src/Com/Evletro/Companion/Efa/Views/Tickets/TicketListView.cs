/*
 * Builds a scrollable vertical list of ticket rows from one of three inputs: a flat ticket list,
 * tickets grouped under section keys, or tickets for the parts of a trip. The static
 * CreateInstance methods pass their arguments to Activator for whatever type TEMPLATE_TYPE holds,
 * so a subclass can take over construction as long as it has matching constructors. Each data
 * constructor stores its input and then calls Init, which must build the scroll container before
 * InitContent adds rows into _ticketListLayout. InitContent picks the first input present in that
 * order, and tariff zones add one extra zone row.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.ViewModels.Ticketing;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Extensions;
using Evletro.Companion.Efa.Views.Tickets;

namespace Com.Evletro.Companion.Efa.Views.Tickets 
{
    public class TicketListView : StackLayout
    {
        /// <summary>
        /// Replacing this with a subclass type makes every CreateInstance build that subclass; the
        /// type needs a public constructor matching the argument array or Activator throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TicketListView);

        protected List<String> _tarifZones { get; set; }
        protected List<Ticket> _ticketList;
        protected StackLayout _ticketListLayout;
        protected PartialTripTickets _partialTripTickets;
        protected Dictionary<String, List<Ticket>> _sectionizedTickets;
        protected Dictionary<String, Dictionary<string, string>> _units { get; set; }

        protected Trip _trip;

        public static TicketListView CreateInstance(List<Ticket> ticketList)
        {
            object[] ctrArgs = { ticketList };
            return (TicketListView) Activator.CreateInstance(TEMPLATE_TYPE, ctrArgs);
        }

        public static TicketListView CreateInstance(List<Ticket> ticketList, List<String> tariffZones)
        {
            object[] ctrArgs = { ticketList, tariffZones };
            return (TicketListView) Activator.CreateInstance(TEMPLATE_TYPE, ctrArgs);
        }

        public static TicketListView CreateInstance(Dictionary<String, List<Ticket>> sectionizedTickets, List<String> tariffZones = null)
        {
            object[] ctrArgs = { sectionizedTickets, tariffZones };
            return (TicketListView) Activator.CreateInstance(TEMPLATE_TYPE, ctrArgs);
        }

        public static TicketListView CreateInstance(PartialTripTickets partialTripTickets, List<String> tariffZones = null)
        {
            object[] ctrArgs = { partialTripTickets, tariffZones };
            return (TicketListView)Activator.CreateInstance(TEMPLATE_TYPE, ctrArgs);
        }
        /// <summary>
        /// Calls no Init, so the view stays empty with no scroll container.
        /// </summary>
        public TicketListView()
        {

        }

        public TicketListView(List<Ticket> ticketList)
        {
            _ticketList = ticketList;
            Init();
        }

        public TicketListView(List<Ticket> ticketList, List<String> tariffZones)
        {
            _ticketList = ticketList;
            _tarifZones = tariffZones;
            Init();
        }

        public TicketListView(Dictionary<String, List<Ticket>> sectionizedTickets, List<String> tariffZones = null)
        {
            _tarifZones = tariffZones;
            _sectionizedTickets = sectionizedTickets;
            // Runs before Init so _units is filled from the sections before any row is built.
            CalculateUnits();
            Init();
        }

        public TicketListView(PartialTripTickets partialTripTickets, List<String> tariffZones = null)
        {
            // The trip is read from the global store under "current_trip"; InitContent later hands
            // its PartialTrips to PartialTripsTicketView.
            _trip = (Trip)GlobalDataManager.Instance.GetGlobalValue("current_trip");
            _tarifZones = tariffZones;
            _partialTripTickets = partialTripTickets;
            Init();
        }

        protected virtual void Init()
        {
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
            ScrollView scrollContainer = new ScrollView();
            // All rows, headers and separators go into this inner layout, with 4 units between
            // them.
            _ticketListLayout = new StackLayout() { Spacing = 4 };
            scrollContainer.Content = _ticketListLayout;

            Children.Add(scrollContainer);

            Margin = EvletroThickness.Thickness(0, 0, 0, 0);
        }

        protected virtual void InitContent()
        {
            // Sectioned tickets win over the other inputs; the return keeps the flat-list and
            // partial-trip branches from also running.
            if (_sectionizedTickets != null)
            {
                InitSectionizeTicketList(_sectionizedTickets);

                return;
            }

            if (_ticketList != null)
            {
                foreach (var ticket in _ticketList)
                {
                    var ticketView = TicketView.CreateInstance();
                    ticketView.BindingContext = TicketViewModel.CreateInstance(ticket);
                    _ticketListLayout.Children.Add(ticketView);

                    if (AppConfig.Instance.TicketListView_ShowSeperator)
                    {
                        // Separators go only between rows, so three tickets give ticket, line,
                        // ticket, line, ticket.
                        if (ticket != _ticketList.Last())
                        {
                            _ticketListLayout.Children.Add(GenerateSeparator(Color.LightGray));
                        }
                    }
                }

                // In the flat-list path the zone block is appended after all tickets: an
                // upper-cased header, a primary-colored line, then one row bound to a
                // ZoneTicketViewModel built from an empty Ticket and the zone list.
                if (_tarifZones != null)
                {
                    Color primaryColor = (Color)Application.Current.Resources["PrimaryColor"];
                    String title = I18n.Get("Ticket_Zones").ToUpper();

                    _ticketListLayout.Children.Add(new Label { Text = title, FontAttributes = FontAttributes.Bold, Margin = EvletroThickness.Thickness(8, 4, 8, 4), TextColor = primaryColor, Style = (Style)Application.Current.Resources["LabelMediumStyle"] });
                    _ticketListLayout.Children.Add(GenerateSeparator(primaryColor));

                    Ticket ticket = new Ticket();

                    var ticketView = TicketView.CreateInstance();
                    ticketView.BindingContext = new ZoneTicketViewModel(ticket, _tarifZones);
                    _ticketListLayout.Children.Add(ticketView);
                }
            }

            else
            {
                // Reached only when neither sectioned nor flat tickets were given; an empty or
                // absent set just logs an error and leaves the list blank.
                if (_partialTripTickets != null && !_partialTripTickets.IsEmpty)
                {
                    var partialTripsTicketView = PartialTripsTicketView.CreateInstance(_partialTripTickets, _trip.PartialTrips);
                    _ticketListLayout.Children.Add(partialTripsTicketView);
                }

                else
                {
                    EvletroLogger.e("No Tickets to show...");
                }
            }
        }

        protected virtual void InitSectionizeTicketList(Dictionary<String, List<Ticket>> sectionizedTickets)
        { 
            foreach (var curSection in sectionizedTickets)
            {
                // With zones supplied, the "Ticket_Zones" section gets its header and a single
                // zone row instead of its own tickets, even when that section's list is empty;
                // without zones it is handled like any other section.
                if (curSection.Key.Equals("Ticket_Zones") && _tarifZones != null)
                {
                    AddSectionHeader(curSection);

                    Ticket ticket = new Ticket();

                    var ticketView = TicketView.CreateInstance();
                    ticketView.BindingContext = new ZoneTicketViewModel(ticket, _tarifZones);
                    _ticketListLayout.Children.Add(ticketView);
                    continue;
                }

                // Empty sections get no header and, with no tickets to loop over, add nothing at
                // all.
                if (curSection.Value.Count > 0)
                {
                    AddSectionHeader(curSection);
                }

                foreach (var ticket in curSection.Value)
                {
                    var ticketView = TicketView.CreateInstance();
                    ticketView.BindingContext = TicketViewModel.CreateInstance(ticket);
                    _ticketListLayout.Children.Add(ticketView);
                }
            }
        } 
        
        protected virtual void AddSectionHeader(KeyValuePair<String, List<Ticket>> curSection) 
        { 
            Color primaryColor = (Color)Application.Current.Resources["PrimaryColor"];
            // The section key doubles as the I18n key for the header text, which is then
            // upper-cased.
            string title = curSection.Key;

            _ticketListLayout.Children.Add(new Label { Text = I18n.Get(title).ToUpper(), FontAttributes = FontAttributes.Bold, Margin = EvletroThickness.Thickness(8, 4, 8, 4), TextColor = primaryColor, LineBreakMode = LineBreakMode.TailTruncation, Style = (Style)Application.Current.Resources["LabelMediumStyle"] });
            _ticketListLayout.Children.Add(GenerateSeparator(primaryColor));
        }

        protected View GenerateSeparator(Color color)
        {
            // A 1-unit-high line inset 8 units from each side.
            return new BoxView { Color = color, HorizontalOptions = LayoutOptions.FillAndExpand, HeightRequest = 1, Margin = EvletroThickness.Thickness(8, 0, 8, 0) };
        }

        protected void CalculateUnits()
        {
            // One dictionary is shared by every section: for tickets with key "k1" in section A
            // (units "2") and section B (units "3"), it holds only "k1" to "2", and both
            // _units["A"] and _units["B"] refer to that same dictionary.
            Dictionary<string, string> units = new Dictionary<string, string>();

            _units = new Dictionary<String, Dictionary<string, string>>();

            if (_sectionizedTickets != null)
            {
                foreach (var curSection in _sectionizedTickets)
                {
                    foreach (Ticket ticket in curSection.Value)
                    {
                        if (!units.ContainsKey(ticket.Key))
                        {
                            units.Add(ticket.Key, ticket.Units);
                        }
                    }

                    // Records the shared, still-growing dictionary under this section's key.
                    _units.AddOrReplace(curSection.Key, units);
                }
            }
        }
    }
}
