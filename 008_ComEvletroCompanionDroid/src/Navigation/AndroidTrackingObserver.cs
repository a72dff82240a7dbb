using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Companion.Droid.Navigation
{
    /// <summary>
    /// The Android TrackingObserver: compares each new position of the device with the current
    /// trip event and reports the event, or the step of it, that the position has reached, so the
    /// policy moves the guidance on to the one after it. It stands in for the LocationObserver, so
    /// it also reports whether the location is available.
    /// </summary>
    public class AndroidTrackingObserver : TrackingObserver
    {
        private readonly EvletroLocationManager _locationManager;

        public AndroidTrackingObserver(Odv destination, Trip trip, List<TripEvent> tripEvents, EvletroLocationManager locMgr)
            : base(destination, trip, tripEvents, locMgr)
        {
            _locationManager = locMgr;
        }

        public override void Start(bool isNewNavigation = true)
        {
            if (_locationManager != null)
            {
                _locationManager.OnPositionAquired += LocationManager_OnPositionAquired;
                _locationManager.OnPositionError += LocationManager_OnPositionError;
            }
        }

        public override void Stop(bool navigationEnded, bool resetTracking)
        {
            if (_locationManager != null)
            {
                _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;
                _locationManager.OnPositionError -= LocationManager_OnPositionError;
            }
        }

        private void LocationManager_OnPositionError(object sender, LocationManagerArgs e)
        {
            SetLocationAvailable(false);
        }

        private void LocationManager_OnPositionAquired(object sender, EvletroPosition position)
        {
            if (position == null)
            {
                return;
            }
            SetLocationAvailable(true);
            if (_tripEvents == null || _currentTripEventIndex < 0 || _currentTripEventIndex >= _tripEvents.Count)
            {
                return;
            }

            // The first event from the current one on whose place the position is at counts
            // before the steps of the current event, so a position beyond them moves on at once.
            for (int i = _currentTripEventIndex; i < _tripEvents.Count; i++)
            {
                if (IsReached(position, _tripEvents[i], LocationObserver.SNAPPING_RADIUS_OF_TRIP_EVENT))
                {
                    ReportReached(_tripEvents[i], -1);
                    return;
                }
            }

            TripEvent tripEvent = _tripEvents[_currentTripEventIndex];
            if (_currentTripEventChildIndex >= 0 && _currentTripEventChildIndex < tripEvent.ChildEvents.Count
                && IsReached(position, tripEvent.ChildEvents[_currentTripEventChildIndex], tripEvent.CurrentAction == TripEvent.Action.WALK_ARRIVE ? LocationObserver.SNAPPING_RADIUS_OF_WALK_EVENT : LocationObserver.SNAPPING_RADIUS_OF_TRIP_EVENT))
            {
                ReportReached(tripEvent, _currentTripEventChildIndex);
            }
        }

        private static bool IsReached(EvletroPosition position, TripEvent tripEvent, double radius)
        {
            if (!tripEvent.HasLocationInformation())
            {
                return false;
            }
            Odv location = position.GetAsCoordinateType(tripEvent.Location.MapName);
            return location.DistanceTo(tripEvent.Location.CoordX, tripEvent.Location.CoordY) < radius;
        }

        private void ReportReached(TripEvent tripEvent, int childIndex)
        {
            UpdateOnCurrentTripEventArgs eventArgs = new UpdateOnCurrentTripEventArgs(this, tripEvent);
            eventArgs.ChildEventIndex = childIndex;
            OnNavigationEvent?.Invoke(eventArgs);
        }
    }
}
