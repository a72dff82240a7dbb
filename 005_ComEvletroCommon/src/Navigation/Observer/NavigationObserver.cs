using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;

namespace Com.Evletro.Common.Navigation.Observer
{
    /// <summary>
    /// Base of the observers that watch one source (time, location, realtime, user input) during
    /// a navigation and report what they see through OnNavigationEvent. The controller keeps the
    /// current trip event indexes in step through SetCurrentTripEventIndex.
    /// </summary>
    public abstract class NavigationObserver
    {
        public delegate void OnNavigationEventDelegate(NavigationEventArgs args);

        protected Odv _destination;
        protected Trip _trip;
        protected List<TripEvent> _tripEvents;
        protected int _currentTripEventIndex = -1;
        protected int _currentTripEventChildIndex = -1;
        protected bool _isLocationAvailable;

        public OnNavigationEventDelegate OnNavigationEvent { get; set; }

        protected NavigationObserver(Odv destination, Trip trip, List<TripEvent> tripEvents)
        {
            _destination = destination;
            _trip = trip;
            _tripEvents = tripEvents;
        }

        public virtual void Start(bool isNewNavigation = true)
        {
        }

        public virtual void Stop(bool navigationEnded, bool resetTracking)
        {
        }

        /// <summary>
        /// Reports only changes of the status.
        /// </summary>
        protected void SetLocationAvailable(bool available)
        {
            if (_isLocationAvailable == available)
            {
                return;
            }
            _isLocationAvailable = available;
            LocationStatusEventArgs eventArgs = new LocationStatusEventArgs(this);
            eventArgs.LocationAvailable = available;
            OnNavigationEvent?.Invoke(eventArgs);
        }

        public virtual void SetCurrentTripEventIndex(int index, int childIndex)
        {
            _currentTripEventIndex = index;
            _currentTripEventChildIndex = childIndex;
        }

        /// <summary>
        /// Hands over a new trip, e.g. after a replan or when a recording is played back.
        /// </summary>
        public virtual void Update(Odv destination, Trip trip, List<TripEvent> tripEvents, int index, int childIndex)
        {
            _destination = destination;
            _trip = trip;
            _tripEvents = tripEvents;
            SetCurrentTripEventIndex(index, childIndex);
        }

        /// <summary>
        /// Reports that the given event is done and suggests the one after it: the next child of
        /// the current event, or else the next trip event (starting at its first child). Returns
        /// false when there is nothing after it.
        /// </summary>
        protected bool SuggestTripEventDone(TripEvent tripEvent, UpdateOnCurrentTripEventArgs.TripEventSuggestionType suggestionType)
        {
            if (_tripEvents == null || tripEvent == null)
            {
                return false;
            }

            int nextIndex = -1;
            int nextChildIndex = -1;
            int index = _tripEvents.IndexOf(tripEvent);
            if (index >= 0)
            {
                nextIndex = index + 1;
            }
            else if (_currentTripEventIndex >= 0 && _currentTripEventIndex < _tripEvents.Count)
            {
                TripEvent parent = _tripEvents[_currentTripEventIndex];
                int childIndex = parent.ChildEvents != null ? parent.ChildEvents.IndexOf(tripEvent) : -1;
                if (childIndex < 0)
                {
                    return false;
                }
                if (childIndex + 1 < parent.ChildEvents.Count)
                {
                    nextIndex = _currentTripEventIndex;
                    nextChildIndex = childIndex + 1;
                }
                else
                {
                    nextIndex = _currentTripEventIndex + 1;
                }
            }

            if (nextIndex < 0 || nextIndex >= _tripEvents.Count || OnNavigationEvent == null)
            {
                return false;
            }

            TripEvent next = _tripEvents[nextIndex];
            UpdateOnCurrentTripEventArgs eventArgs = new UpdateOnCurrentTripEventArgs(this, next);
            eventArgs.Type = suggestionType;
            if (nextChildIndex >= 0)
            {
                eventArgs.ChildEventIndex = nextChildIndex;
            }
            else if (next.HasChildEvents())
            {
                eventArgs.ChildEventIndex = 0;
            }
            OnNavigationEvent(eventArgs);
            return true;
        }
    }
}
