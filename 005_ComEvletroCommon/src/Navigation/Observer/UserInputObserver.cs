/*
 * Turns user commands into navigation events: a temporary manual override, or a step forward or
 * back through the trip events or through a trip event's child events. It only raises
 * UserKnowsBetterEventArgs or UpdateOnCurrentTripEventArgs, built from the inherited _tripEvents,
 * _currentTripEventIndex and _currentTripEventChildIndex, and never changes those indices itself.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Navigation.Policies;

namespace Com.Evletro.Common.Navigation.Observer
{
    public class UserInputObserver : NavigationObserver
    {
        public UserInputObserver(Odv destination, Trip trip, List<TripEvent> tripEvents)
            : base(destination, trip, tripEvents)
        {
        }

        /// <summary>
        /// forHowLong defaults to 60000 and becomes the event's Delay; with no subscriber, nothing
        /// is raised.
        /// </summary>
        public void SetUserKnowsBetterStatus(long forHowLong = 60000, ManualConfirmationReason reason=ManualConfirmationReason.UNKNOWN)
        {
            UserKnowsBetterEventArgs eventArgs = new UserKnowsBetterEventArgs(this);
            eventArgs.Delay = forHowLong;
            eventArgs.Reason = reason;

            OnNavigationEvent?.Invoke(eventArgs);
        }

        public void ForceNextTripEvent()
        {
            // At the last trip event nothing is raised; e.g. with 4 events and index 3, the test 3
            // < 3 fails.
            if (OnNavigationEvent != null && _currentTripEventIndex < _tripEvents.Count-1)
            {
                TripEvent newEvent = _tripEvents[_currentTripEventIndex + 1];

                UpdateOnCurrentTripEventArgs eventArgs = new UpdateOnCurrentTripEventArgs(this, newEvent);
                // A target event with children starts at its first child.
                if ( newEvent.HasChildEvents() )
                {
                    eventArgs.ChildEventIndex = 0;
                }
                OnNavigationEvent(eventArgs);
            }
        }

        public void ForceNextChildTripEvent()
        {
            TripEvent te = _tripEvents[_currentTripEventIndex];

            // Child stepping is refused while the current event is ENTER_VEHICLE.
            if (te.CurrentAction == TripEvent.Action.ENTER_VEHICLE)
            {
                return;
            }

            // Steps only while a later child exists; e.g. with 3 children, child index 1 may move
            // to 2, but index 2 may not.
            if (OnNavigationEvent != null && te.ChildEvents != null && te.ChildEvents.Count > _currentTripEventChildIndex + 1)
            {
                UpdateOnCurrentTripEventArgs eventArgs = new UpdateOnCurrentTripEventArgs(this, te);
                eventArgs.ChildEventIndex = _currentTripEventChildIndex + 1;
                OnNavigationEvent(eventArgs);
            }
        }

        public void ForcePreviousTripEvent()
        {
            if (OnNavigationEvent != null && _currentTripEventIndex > 0)
            {
                TripEvent newEvent = _tripEvents[_currentTripEventIndex - 1];

                UpdateOnCurrentTripEventArgs eventArgs = new UpdateOnCurrentTripEventArgs(this, newEvent);
                if (newEvent.HasChildEvents())
                {
                    eventArgs.ChildEventIndex = 0;
                }

                OnNavigationEvent(eventArgs);
            }
        }

        public void ForcePreviousChildTripEvent()
        {
            TripEvent te = _tripEvents[_currentTripEventIndex];

            if (te.CurrentAction == TripEvent.Action.ENTER_VEHICLE)
            {
                return;
            }

            // Stops at the first child: a child index of 0 or less raises nothing.
            if (OnNavigationEvent != null && te.ChildEvents != null && _currentTripEventChildIndex > 0)
            {
                UpdateOnCurrentTripEventArgs eventArgs = new UpdateOnCurrentTripEventArgs(this, te);
                eventArgs.ChildEventIndex = _currentTripEventChildIndex - 1;
                OnNavigationEvent(eventArgs);
            }
        }
    }
}
