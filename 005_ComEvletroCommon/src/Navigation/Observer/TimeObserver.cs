using System;
using System.Collections.Generic;
using System.Timers;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Trip = Com.Evletro.Common.Efa.Basic.Trip;

namespace Com.Evletro.Common.Navigation.Observer
{
    /// <summary>
    /// Advances trip events by the clock: checks every second against the planned times and
    /// otherwise sends an empty update.
    /// </summary>
    public class TimeObserver : NavigationObserver
    {
        private System.Timers.Timer _timer;


        public TimeObserver(Odv destination, Trip trip, List<TripEvent> tripEvents)
            : base(destination, trip, tripEvents)
        {
        }


        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            long now = DateTimeHelper.Now();

            // Before a trip event has been chosen or after the last one there is nothing to time.
            if (_tripEvents == null || _currentTripEventIndex < 0 || _currentTripEventIndex >= _tripEvents.Count)
            {
                return;
            }

            TripEvent currentTripEvent = _tripEvents[_currentTripEventIndex];

            // First try with the one-minute lead, or none for boarding and leaving vehicles; on
            // failure these get a second try with the lead, flagged as Soon.
            if (CheckTripEvents(currentTripEvent)) // This is for all cases apart WALK_ARRIVE and BOARD/ALIGHT; low setting is meant for the latter
            {
                return;
            }

            if (currentTripEvent.CurrentAction == TripEvent.Action.ENTER_VEHICLE || currentTripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
            {
                if (CheckTripEvents(currentTripEvent, UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Soon))
                {
                    return;
                }
            }

            EmptyUpdateEventArgs eventArgs = new EmptyUpdateEventArgs(this);
            // Sent on every tick without a suggestion, so listeners get a regular update once per
            // second.
            OnNavigationEvent(eventArgs);

        }

        /// <summary>
        /// Returns true if a suggestion was made for the event or for one of its child events.
        /// </summary>
        private bool CheckTripEvents(TripEvent te, UpdateOnCurrentTripEventArgs.TripEventSuggestionType suggestionType = UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Now)
        {
            long now        = DateTimeHelper.Now(); 
            // Suggests an event up to 60 s before its time; Now for boarding and leaving waits
            // until the time has passed, as Soon covers the minute before it.
            long timeBuffer = (suggestionType == UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Soon || (te.CurrentAction != TripEvent.Action.ENTER_VEHICLE && te.CurrentAction != TripEvent.Action.EXIT_VEHICLE) ? 1000 * 60 : 0);

            if (te.Time < now + timeBuffer) // Main event of the segment is in the past or coming up, suggest update to next segment
            {
                return SuggestTripEventDone(te, suggestionType);
            }
            else if (_currentTripEventChildIndex >= 0 && te.CurrentAction != TripEvent.Action.WALK_ARRIVE && te.CurrentAction != TripEvent.Action.ENTER_VEHICLE)// Child events of the segment are in the past or coming up, suggest jumping to them
            {
                // Walks from the last child back, so the latest child already due is suggested and
                // earlier ones are skipped.
                for ( int i = te.ChildEvents.Count - 1; i >=  _currentTripEventChildIndex; i-- )
                {
                    if (te.ChildEvents[i].Time < now + timeBuffer)
                    {
                        return SuggestTripEventDone(te.ChildEvents[i], suggestionType);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Ticks go to the main thread so events reach listeners on the UI thread.
        /// </summary>
        override public void Start(bool isNewNavigation = true)
        {
            // Create a timer with a one second interval.
            _timer = new System.Timers.Timer(1000);
            // Hook up the Elapsed event for the timer.

                _timer.Elapsed += (sender, e) => Device.BeginInvokeOnMainThread(() => OnTimedEvent(sender, e));

            _timer.Start();
        }
        /// <summary>
        /// The timer is kept, so Start creates a new one and subscribes again.
        /// </summary>
        override public void Stop(bool navigationEnded, bool resetTracking)
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        }
    }
}
