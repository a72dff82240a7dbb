/*
 * Builds a vertical trip detail view from a Trip: an optional ticket info block at the top, then
 * one visualizer-drawn view per trip event, then a bottom spacer. While building, each event gets
 * vehicle and parking data from two lookup dictionaries. Every drawn view is recorded with the
 * events it represents so later calls can find it again. Highlighting redraws the recorded view
 * for a chosen event or one of its child events with a fresh visualizer, expands a collapsed
 * parent group and asks listeners to scroll to it. Unhighlighting redraws the stored event
 * plainly, and visualizer clicks are re-raised through this view's own events.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.EvletroEventArgs;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    /// <summary>
    /// Acts as the ITripEventListener passed to every visualizer it creates, so context menu and
    /// booking clicks come back here and are re-raised with this view as sender.
    /// </summary>
    public class TripDetailContentView : ContentView, ITripEventListener
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here, so a subclass assigned to this field
        /// must have a public constructor taking (Trip, TripEventVisualizerParameters).
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripDetailContentView);

        protected Trip _trip;
        /// <summary>
        /// Outer layout, set as Content. The ticket view sits at index 0 when one exists, then the
        /// events layout, then the spacer.
        /// </summary>
        protected StackLayout _contentLayout;
        /// <summary>
        /// Holds the event views and their child views as siblings, in trip order.
        /// </summary>
        StackLayout _eventsLayout;
        /// <summary>
        /// Serializes highlight and unhighlight redraws in UpdateTripEventDrawing.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Links a group of trip events to the ContentView that hosts their drawing and the
        /// visualizer that drew it. The ContentView stays in the layout and only its Content and
        /// visualizer are swapped on redraw.
        /// </summary>
        public class TripEventToViewAssignment
        {
            public List<TripEvent> TripEvents { get; set; }
            public ContentView ContentView { get; set; }
            public TripEventVisualizer TripEventVisualizer { get; set; }
        }

        private TripEventVisualizer.TripEventVisualizerParameters _visualizerParameters;

        /// <summary>
        /// A struct field, so UpdateTripEventDrawing and ClearHighlightedTripEventProperties change
        /// it in place. A null TripEvent means nothing is highlighted.
        /// </summary>
        private HighlightedTripEventProperties _currentHighlightedTripEventProperties;

        public struct HighlightedTripEventProperties
        {
            public TripEvent TripEvent { get; set; }
            public int ChildEventIndex { get; set; }
        }

        public Trip Trip { get { return _trip; } }

        public event EventHandler<EvletroEventArgs> ContextMenuEventTriggered;
        public event EventHandler OnOnlineBookingButtonClicked;
        public event EventHandler OnOnlineBookingCancelButtonClicked;
        public event EventHandler<EvletroEventArgs> OnScrollToElementTriggered;

        /// <summary>
        /// Searched in insertion order by GetAssignment, so an assignment added earlier wins over a
        /// later one that lists the same event.
        /// </summary>
        private List<TripEventToViewAssignment> _tripEventToViewList = new List<TripEventToViewAssignment>();

        
        /// <summary>
        /// Events that produced a visible view, in the order they were added to the layout.
        /// </summary>
        private List<TripEvent> _displayedTripEvents = new List<TripEvent>();
        /// <summary>
        /// Events whose visualizer returned no view and which have a non-empty location foreign
        /// key.
        /// </summary>
        private List<TripEvent> _notDisplayedTripEvents = new List<TripEvent>();
        public List<TripEvent> NotDisplayedTripEventsForModeSharers
        {
            get
            {
                return _notDisplayedTripEvents;
            }
        }

        public List<TripEvent> DisplayedTripEvents
        {
            get
            {
                return _displayedTripEvents;
            }
        }

        /// <summary>
        /// Keyed by location foreign key. Field initializers run before the constructor, and the
        /// constructor builds the content right away, so entries only affect a build started by
        /// RefreshView.
        /// </summary>
        public Dictionary<string, Odv> VehicleInfo = new Dictionary<string, Odv>();
        /// <summary>
        /// Keyed by either a location foreign key or a stop global id, depending on the event's
        /// MotTypeOrCode in AddTripEvents.
        /// </summary>
        public Dictionary<string, Odv> ParkingInfo = new Dictionary<string, Odv>();

        public TripDetailContentView(Trip trip, TripEventVisualizer.TripEventVisualizerParameters visualizerParameters)
        {
            // With a null trip nothing is stored or built, and the view stays without content.
            if (trip == null)
            {
                return;
            }

            _trip = trip;
            _visualizerParameters = visualizerParameters;
            // InitLayout must run first because InitContent adds children to the layouts it
            // creates.
            InitLayout();
            InitContent();
        }

        public static TripDetailContentView CreateInstance(
            Trip trip,
            TripEventVisualizer.TripEventVisualizerParameters visualizerParameters)
        {
            // Goes through Activator with TEMPLATE_TYPE so the concrete subclass can be changed
            // without changing callers.
            return (TripDetailContentView)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { trip, visualizerParameters });
        }

        public void RefreshView(Trip trip)
        {
            if (trip == null)
            {
                return;
            }

            // Keeps the visualizer parameters from construction. New layouts are built and replace
            // Content, which picks up the current VehicleInfo and ParkingInfo.
            _trip = trip;
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
            // The negative spacing makes neighbouring children overlap by one unit instead of
            // leaving a gap.
            _contentLayout = new StackLayout
            {
                Spacing = -1,
            };
            _contentLayout.SetAutomationProperties("TripDetailContentView");

            _eventsLayout = new StackLayout { Spacing = -1, Padding = new Thickness(10, 10, 10, 10) };
            _contentLayout.Children.Add(_eventsLayout);
        }

        private void InitContent()
        {
            // Ticket info is inserted at index 0, so it ends up above the events layout even
            // though that layout was added first.
            AddTicketInfo();

            AddTripEvents();

            // Fixed-height spacer after the events.
            _contentLayout.Children.Add(new BoxView { HeightRequest = 50 });

            Content = _contentLayout;
        }

        private void AddTripEvents() 
        {
            List<TripEvent> tripEvents = TripEvent.GenerateFromTrip(_trip, true);
            if (tripEvents == null)
            {
                return;
            }

            foreach (TripEvent tripEvent in tripEvents)
            {
                // Vehicle info is attached only when the line name is non-null and is not
                // "Fahrrad", or is "Fahrrad" with a non-empty line number. For example, Name
                // "Fahrrad" with Number "" is skipped even if the key matches.
                if (!string.IsNullOrEmpty(tripEvent.Location.ForeignKey) && VehicleInfo.ContainsKey(tripEvent.Location.ForeignKey))
                {
                    if(tripEvent.Line.Name != null)
                    {
                        if (!tripEvent.Line.Name.Equals("Fahrrad") || (tripEvent.Line.Name.Equals("Fahrrad") && (!string.IsNullOrEmpty(tripEvent.Line.Number))))
                        {
                            tripEvent.VehicleInfo = VehicleInfo[tripEvent.Location.ForeignKey];
                        }
                    }               
                }

                // Same rule as above, but keyed by the successor's location, and the result is
                // stored separately as SuccessorVehicleInfo.
                if (tripEvent.Successor != null && !string.IsNullOrEmpty(tripEvent.Successor.Location.ForeignKey) && VehicleInfo.ContainsKey(tripEvent.Successor.Location.ForeignKey))
                {
                    if (tripEvent.Line.Name != null)
                    {
                        if (!tripEvent.Line.Name.Equals("Fahrrad") || (tripEvent.Line.Name.Equals("Fahrrad") && (!string.IsNullOrEmpty(tripEvent.Line.Number))))
                        {
                            tripEvent.SuccessorVehicleInfo = VehicleInfo[tripEvent.Successor.Location.ForeignKey];
                        }
                    }
                }

                // For codes 106 and 102 the predecessor's location key is tried first, and the
                // successor's only if that finds nothing.
                if ((tripEvent.Line.MotTypeOrCode == 106 || tripEvent.Line.MotTypeOrCode == 102) && ParkingInfo.Count > 0)
                {
                    if (tripEvent.Predecessor != null && !string.IsNullOrEmpty(tripEvent.Predecessor.Location.ForeignKey) && ParkingInfo.ContainsKey(tripEvent.Predecessor.Location.ForeignKey))
                    {
                        tripEvent.ParkingInfo = ParkingInfo[tripEvent.Predecessor.Location.ForeignKey];
                    }
                    else if (tripEvent.Successor != null && !string.IsNullOrEmpty(tripEvent.Successor.Location.ForeignKey) && ParkingInfo.ContainsKey(tripEvent.Successor.Location.ForeignKey))
                    {
                        tripEvent.ParkingInfo = ParkingInfo[tripEvent.Successor.Location.ForeignKey];
                    }
                }

                if (tripEvent.Line.MotTypeOrCode == 101 && ParkingInfo.Count > 0)
                {
                    // For code 101 the lookup uses stop global ids: the event's own stop first,
                    // then its successor's. A match also sets the icon name on the parking info
                    // that was assigned.
                    if (tripEvent.Location.AdditionalStopInfo.GlobalId != null &&  ParkingInfo.ContainsKey(tripEvent.Location.AdditionalStopInfo.GlobalId))
                    {
                        tripEvent.ParkingInfo = ParkingInfo[tripEvent.Location.AdditionalStopInfo.GlobalId];
                        tripEvent.ParkingInfo.IconName = "parking_bike_and_ride";
                    }
                    else if (tripEvent.Successor != null && tripEvent.Successor.Location.AdditionalStopInfo.GlobalId != null && ParkingInfo.ContainsKey(tripEvent.Successor.Location.AdditionalStopInfo.GlobalId))
                    {
                        tripEvent.ParkingInfo = ParkingInfo[tripEvent.Successor.Location.AdditionalStopInfo.GlobalId];
                        tripEvent.ParkingInfo.IconName = "parking_bike_and_ride";
                    }
                }

                // Each event gets its own visualizer with the shared construction parameters and
                // this view as listener.
                TripEventVisualizer visualizer = TripEventVisualizer.CreateInstance(tripEvent, this, _visualizerParameters);
                ContentView contentView = new ContentView();
                contentView.Content = visualizer.GetTripEventView();

                // A null view means the visualizer draws nothing for this event. Nothing is added
                // to the layout or the assignment list then.
                if (contentView.Content != null)
                {
                    _eventsLayout.Children.Add(contentView);
                    _displayedTripEvents.Add(tripEvent);
                    // AccordingTripEvents lets one assignment cover several events, so
                    // highlighting any of them finds this ContentView.
                    _tripEventToViewList.Add(new TripEventToViewAssignment { TripEvents = visualizer.AccordingTripEvents, ContentView = contentView, TripEventVisualizer = visualizer });
                    if (visualizer.ChildViews?.Count > 0)
                    {
                        foreach (Xamarin.Forms.View childView in visualizer.ChildViews)
                        {
                            // Child views go right after their parent view in the events layout,
                            // not inside it, so ExtendExtenderView can show them by toggling their
                            // visibility.
                            _eventsLayout.Children.Add(childView);
                        }
                    }
                    if (visualizer.TripEventToViewAssignmentsForChilds != null)
                    {
                        // Child assignments come after the parent's, so GetAssignment returns the
                        // parent assignment for any event that both list.
                        _tripEventToViewList.AddRange(visualizer.TripEventToViewAssignmentsForChilds);
                    }
                }

                if (contentView.Content == null)
                {
                    if (!string.IsNullOrEmpty(tripEvent.Location?.ForeignKey))
                    {
                        _notDisplayedTripEvents.Add(tripEvent);
                    }
                }
            }
        }

        protected void AddTicketInfo()
        {
            // Only the TOP location is handled here. With any other setting no ticket view is
            // added.
            if (AppConfig.Instance.TripDetails_TicketInfoLocation == AppConfig.TicketInfoLocation.TOP)
            {
                Command handleTicketButtonClickedCommand = new Command(() => OnHandleTicketButtonClicked());
                Xamarin.Forms.Layout<Xamarin.Forms.View> ticketInfoView = AppConfig.Instance.Ticketing_Customizer.GetTicketInfoForTripDetailOverview(_trip, handleTicketButtonClickedCommand);
                if (ticketInfoView != null)
                {
                    // Index 0 places the ticket view above everything else in the outer layout.
                    _contentLayout.Children.Insert(0, ticketInfoView);
                }
                     
            }
        }

        /// <summary>
        /// Expects the ticket view added by AddTicketInfo to be at index 0 and replaces it with one
        /// built for the given trip. The stored trip is left unchanged.
        /// </summary>
        public void UpdateTicketInfoWithTrip(Trip trip)
        {
            if (AppConfig.Instance.TripDetails_TicketInfoLocation == AppConfig.TicketInfoLocation.TOP)
            {
                Command handleTicketButtonClickedCommand = new Command(() => OnHandleTicketButtonClicked());
                Xamarin.Forms.Layout<Xamarin.Forms.View> ticketInfoView = AppConfig.Instance.Ticketing_Customizer.GetTicketInfoForTripDetailOverview(trip, handleTicketButtonClickedCommand);
                if (ticketInfoView != null)
                {
                    _contentLayout.Children[0] = ticketInfoView;
                }
            }
        }

        void OnHandleTicketButtonClicked()
        {
            // Tickets[0] is shown directly only when direct purchase is configured and a ticketing
            // manager exists. Otherwise the full ticket list page is pushed.
            if (Trip.Tickets.Count > 0 || TripTicketListPage.SUPPORTS_EMPTY_TICKETS)
            {
                if (AppConfig.Instance.Ticket_DirectlyPurchaseTicket && AppConfig.Instance.TicketingManager != null)
                {
                    // The please-wait indicator is shown before the ticketing manager takes over.
                    new DefaultPageController().ShowPleaseWait();
                    AppConfig.Instance.TicketingManager.ShowProduct(Trip.Tickets[0], Trip);
                }
                else
                {
                    NavigationManager.Instance.PushAsync(TripTicketListPage.CreateInstance(Trip));
                }
               
            }
            else
            {
                // Shown when the trip has no tickets and the ticket list page does not support
                // empty lists.
                NavigationManager.Instance.CurrentPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Ticket_NotAvailable_Information"), I18n.Get("Ok"));
            }
        }

        /// <summary>
        /// A non-negative childEventIndex picks a child of the LEAVE event's preceding ENTER event,
        /// or of a PARK event itself. A negative index highlights the event as given.
        /// </summary>
        public void HiglightTripEvent(TripEvent tripEvent, int childEventIndex)
        {
            UpdateTripEventDrawing(tripEvent, childEventIndex, true);
        }        

        public void UnHiglightTripEvent()
        {
            // Redraws the last highlighted event without highlight, then resets the stored state
            // so a second call does nothing.
            if (_currentHighlightedTripEventProperties.TripEvent != null)
            {
                UpdateTripEventDrawing(_currentHighlightedTripEventProperties.TripEvent, _currentHighlightedTripEventProperties.ChildEventIndex, false);
            }
            ClearHighlightedTripEventProperties();
        }

        private void UpdateTripEventDrawing(TripEvent tripEvent, int childEventIndex, bool highlight)
        {
            lock (_lockObject)
            {
                // Stores the caller's event and index, not the resolved target, so
                // UnHiglightTripEvent can resolve the same target again.
                if (highlight)
                {
                    _currentHighlightedTripEventProperties.TripEvent = tripEvent;
                    _currentHighlightedTripEventProperties.ChildEventIndex = childEventIndex;
                }

                TripEvent tripEventToUpdate = GetTripEventToUpdate(tripEvent, childEventIndex);
                TripEventToViewAssignment assignment = GetAssignment(tripEventToUpdate);
                if (assignment == null)
                {
                    return;
                }

                // Each event in the assignment is tried in turn. The first one whose visualizer
                // returns a view replaces the drawing, and the method returns there.
                foreach (TripEvent currTripEvent in assignment.TripEvents)
                {
                    TripEventVisualizer visualizer;
                    if (highlight)
                    {
                        // Redrawn views use fresh parameters, not the construction ones.
                        // HighlightedTripEvent is the caller's event, and the booking button and
                        // context menu are turned off.
                        TripEventVisualizer.TripEventVisualizerParameters parameters = new TripEventVisualizer.TripEventVisualizerParameters();
                        parameters.HighlightParameters = new TripEventVisualizer.HighlightParameters();
                        parameters.HighlightParameters.HighlightedTripEvent = tripEvent;
                        parameters.ShowBookingOnDemandButton = false;
                        parameters.EnableContextMenu = false;
                        visualizer = TripEventVisualizer.CreateInstance(currTripEvent, this, parameters);
                    }
                    else
                    {
                        TripEventVisualizer.TripEventVisualizerParameters parameters = new TripEventVisualizer.TripEventVisualizerParameters();
                        parameters.ShowBookingOnDemandButton = false;
                        parameters.EnableContextMenu = false;
                        visualizer = TripEventVisualizer.CreateInstance(currTripEvent, this, parameters);
                    }
                    Xamarin.Forms.View eventView = visualizer.GetTripEventView();
                    if (eventView != null)
                    {
                        // Child views are taken over from the previous visualizer, so the sibling
                        // views already in the events layout stay linked to the new drawing.
                        visualizer.ChildViews = assignment.TripEventVisualizer.ChildViews;
                        if (highlight)
                        {
                            // Expanding the parent group before swapping the view keeps a
                            // highlighted child from staying hidden inside a collapsed group.
                            ExtendExtenderView(tripEventToUpdate);
                        }
                        AddViewWithWorkaround(assignment, eventView);
                        assignment.TripEventVisualizer = visualizer;

                        if (highlight)
                        {
                            // The scroll target is the ContentView that stays in the layout, not
                            // the new inner view.
                            EvletroEventArgs scrollToEventEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SCROLLTO);
                            scrollToEventEventArgs.SetParameter(EvletroEventArgsAction.SCROLLTO, assignment.ContentView);
                            OnScrollToElementTriggered?.Invoke(this, scrollToEventEventArgs);
                        }

                        return;
                    }
                }
            }
        }

        private void AddViewWithWorkaround(TripEventToViewAssignment assignment, Xamarin.Forms.View view)
        {
            // The ContentView is made visible while its Content is replaced, then set back to its
            // previous visibility, so a hidden view stays hidden.
            bool previousIsVisible = assignment.ContentView.IsVisible;
            assignment.ContentView.IsVisible = true;
            assignment.ContentView.Content = view;
            assignment.ContentView.IsVisible = previousIsVisible;
        }

        private void ExtendExtenderView(TripEvent tripEventToUpdate)
        {
            if (tripEventToUpdate.ParentEvent != null)
            {
                // Only parents whose action is ENTER or PARK have an extender to open.
                if (tripEventToUpdate.ParentEvent.CurrentAction.Equals(TripEvent.Action.ENTER) 
                    || tripEventToUpdate.ParentEvent.CurrentAction.Equals(TripEvent.Action.ENTER)
                    || tripEventToUpdate.ParentEvent.CurrentAction.Equals(TripEvent.Action.PARK))
                {
                    TripEvent parentEvent = tripEventToUpdate.ParentEvent;
                    TripEventToViewAssignment assignment = GetAssignment(parentEvent);
                    if (assignment != null)
                    {
                        // Sets the extender to its expanded state and makes every child view
                        // visible. Parents without child views are left alone.
                        if (assignment.TripEventVisualizer.ChildViews?.Count > 0)
                        {
                            assignment.TripEventVisualizer.SetExtenderViewState(true);
                            foreach (Xamarin.Forms.View elem in assignment.TripEventVisualizer.ChildViews)
                            {
                                elem.IsVisible = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Compares with Equals and returns the first assignment in list order whose event list
        /// contains the event, or null when none does.
        /// </summary>
        private TripEventToViewAssignment GetAssignment(TripEvent tripEvent)
        {
            foreach (TripEventToViewAssignment assignment in _tripEventToViewList)
            {
                foreach (TripEvent currTripEvent in assignment.TripEvents)
                {
                    if (currTripEvent.Equals(tripEvent))
                    {
                        return assignment;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Example: a LEAVE event with index 2 whose preceding ENTER event has three children
        /// resolves to ChildEvents[2]. With only two children it logs and returns the ENTER event
        /// itself.
        /// </summary>
        private TripEvent GetTripEventToUpdate(TripEvent tripEvent, int childEventIndex)
        {
            TripEvent tripEventToUpdate = tripEvent;
            if (tripEvent.CurrentAction.Equals(TripEvent.Action.LEAVE) || tripEvent.CurrentAction.Equals(TripEvent.Action.LEAVE)) {
                // A negative index leaves the event unchanged even for LEAVE.
                if (childEventIndex >= 0)
                {
                    tripEventToUpdate = GetCorrespondingEnterTripEvent(tripEvent);
                    if (tripEventToUpdate.ChildEvents.Count > childEventIndex)
                    {
                        tripEventToUpdate = tripEventToUpdate.ChildEvents[childEventIndex];
                    }
                    else
                    {
                        EvletroLogger.i("Missmatching child event index in HighlightTripEvent method");
                    }
                }
            }
            else if (tripEvent.CurrentAction.Equals(TripEvent.Action.PARK))
            {
                if (childEventIndex >= 0)
                {
                    if (tripEventToUpdate.ChildEvents.Count > childEventIndex)
                    {
                        tripEventToUpdate = tripEventToUpdate.ChildEvents[childEventIndex];
                    }
                    else
                    {
                        EvletroLogger.i("Missmatching child event index in HighlightTripEvent method");
                    }
                }
            }            
            return tripEventToUpdate;
        }

        /// <summary>
        /// Callbacks from visualizers are re-raised with this view as sender. The original source
        /// is dropped.
        /// </summary>
        public void OnContextMenuEventTriggered(object source, EvletroEventArgs args)
        {
            ContextMenuEventTriggered?.Invoke(this, args);
        }

        public void OnBookingOnDemandButtonClicked(object source, EvletroEventArgs args)
        {
            OnOnlineBookingButtonClicked?.Invoke(this, args);
        }

        public void OnBookingOnDemandCancelButtonClicked(object source, EvletroEventArgs args)
        {
            OnOnlineBookingCancelButtonClicked?.Invoke(this, args);
        }

        /// <summary>
        /// Walks back along the Predecessor chain and returns the nearest earlier event with the
        /// given action. The starting event is never returned, and null is returned when the chain
        /// ends without a match.
        /// </summary>
        private TripEvent GetPreviousTripEventWithAction(TripEvent currentTripEvent, TripEvent.Action action)
        {
            TripEvent currEvent = currentTripEvent;
            while (currEvent.Predecessor != null)
            {
                if (currEvent.Predecessor.CurrentAction.Equals(action))
                {
                    return currEvent.Predecessor;
                }
                currEvent = currEvent.Predecessor;
            }
            return null;
        }

        /// <summary>
        /// Only a LEAVE event gets a result, namely the nearest preceding ENTER event. Any other
        /// action returns null.
        /// </summary>
        private TripEvent GetCorrespondingEnterTripEvent(TripEvent tripEvent)
        {
            TripEvent correspondingEvent = null;
            if (tripEvent.CurrentAction.Equals(TripEvent.Action.LEAVE)) {
                correspondingEvent = GetPreviousTripEventWithAction(tripEvent, TripEvent.Action.ENTER);
            }
            else if (tripEvent.CurrentAction.Equals(TripEvent.Action.LEAVE))
            {
                correspondingEvent = GetPreviousTripEventWithAction(tripEvent, TripEvent.Action.ENTER);
            }
            return correspondingEvent;
        }

        private void ClearHighlightedTripEventProperties()
        {
            _currentHighlightedTripEventProperties.TripEvent = null;
            // Resetting the index to 0 matches the struct's default state.
            _currentHighlightedTripEventProperties.ChildEventIndex = 0;
        }
    }
}
