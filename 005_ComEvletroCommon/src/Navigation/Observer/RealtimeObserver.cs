/*
 * Rechecks a trip's remaining legs one public-transport leg at a time against fresh trip requests,
 * to detect delays and changed connections. StartCheck copies the travelled legs into
 * _concatenatedTrip, may simulate a delay from the last GPS fix, and requests the current leg;
 * OnTripRequestFinished hands the reply to EvaluatePartialTrip, which appends it, judges whether
 * it changed and whether the next connection is reachable, then calls CheckNextPartialTrip to
 * request the next leg. At the end, changes are reported with TripNeedsChangesEventArgs and _trip
 * is replaced; a missed connection ends the pass with TripNotFeasibleAnymoreEventArgs. The
 * Obsolete attribute with error set makes any use a compile error.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Http;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.Navigation.Observer
{
    [Obsolete("RealtimeObserver is deprecated, please use DynamicRealtimeObserver instead.", true)]
    public class RealtimeObserver : NavigationObserver, TripHelper.TripHelperListener
    {
        public static String LOG_TAG = "RealtimeObserver: ";

        public int UpdateInterval
        {
            get { return _updateInterval;  }
            set { _updateInterval = value; }
        }
        private int _updateInterval = 1000 * 60; // one minute
        /// <summary>
        /// Index in _trip.PartialTrips of the leg whose request is outstanding; -1 means none, and
        /// OnTripRequestFinished ignores replies while it is negative.
        /// </summary>
        private int _currentlyBeingCheckedPartialTripIndex = -1;
        /// <summary>
        /// Leg the user is on; legs before it are copied unchanged into each rebuilt trip, and
        /// checking starts here.
        /// </summary>
        private int _indexOfCurrentPartialTrip = -1;
        /// <summary>
        /// First leg index at which a change was found in the current pass; -1 until one is found,
        /// and reset by StartCheck.
        /// </summary>
        private int _indexOfFirstPTWithChanges = -1;

        /// <summary>
        /// Trip rebuilt during a pass from the unchanged earlier legs, the individual-transport
        /// legs and the returned replacement legs; it becomes _trip when a pass finishes with
        /// changes.
        /// </summary>
        private Trip      _concatenatedTrip;
        private TripHelper   _tripHelper;
        /// <summary>
        /// True when the user is judged to be aboard the leg being checked; cleared by
        /// CheckNextPartialTrip before each later request.
        /// </summary>
        private bool _isInVehicle;
        private bool _isRunning;

        /// <summary>
        /// Result of GetDelayBasedOnCurrentPosition: the next stop ahead on the leg and the
        /// estimated delay, positive when late.
        /// </summary>
        protected class OdvWithDelay
        {
            public Odv odv;
            public long delay;
        }

        public RealtimeObserver(Odv destination, Trip trip, List<TripEvent> tripEvents)
            : base(destination, trip, tripEvents)
        {
            _tripHelper  = new TripHelper(this);
        }

        /// <summary>
        /// Receives the legs returned for the leg being checked (pts) and the planned leg
        /// (officialPT). It tests, in order: a different number of legs, a later arrival while
        /// aboard, a changed timetable, a realtime change, and an individual-transport result. The
        /// first test that matches marks a change; some branches also record the index as the first
        /// changed leg.
        /// </summary>
        protected void EvaluatePartialTrip(List<PartialTrip> pts, PartialTrip officialPT)
        {
            bool pointsOfChangeDetected = false;

            // Appended before any decision, so the rebuilt trip stays complete even when the
            // change turns out to be harmless.
            _concatenatedTrip.PartialTrips.AddRange(pts);

            // A split or merged leg means the route itself changed, so its index is recorded at
            // once.
            if ( pts.Count != 1)
            {
                _indexOfFirstPTWithChanges = _currentlyBeingCheckedPartialTripIndex;
                pointsOfChangeDetected     = true;
            }
            else if (_isInVehicle && pts[0].ArrivalStamp > officialPT.ArrivalStamp)
            {
                // Only while aboard: a later arrival counts as a change, but the index is left for
                // the viability branch below to fill in if it is still unset.
                pointsOfChangeDetected = true; // enough evidence
            }
            else if (!officialPT.IsTimeInvariant(pts[0]))
            {
                _indexOfFirstPTWithChanges = _currentlyBeingCheckedPartialTripIndex;
                pointsOfChangeDetected = true;
            }
            else if (officialPT.HasRealtimeChanged(pts[0]))
            {
                // A realtime change with the same timetable; as with the in-vehicle case, the
                // index is set below only if it is still -1.
                pointsOfChangeDetected = true;
            }
            else if (pts[0].IsIndividualTransport)
            {
                _indexOfFirstPTWithChanges = _currentlyBeingCheckedPartialTripIndex;
                pointsOfChangeDetected = true; // enough evidence
            }

            if (pointsOfChangeDetected)
            {
                EvletroLogger.i(LOG_TAG + "The partial trip has changed. Checking if still viable:");

                int     nextIndex         = _currentlyBeingCheckedPartialTripIndex + 1;
                PartialTrip followingPT   = null;
                long    timeToPenaltyFree = 0;

                // Walks forward over individual-transport legs, summing their planned durations,
                // and stops at the first public leg or the end of the trip; e.g. a walk from 100
                // to 280 followed by a bus gives timeToPenaltyFree 180 with followingPT set to the
                // bus.
                do
                {
                    followingPT = _trip.PartialTripCount <= nextIndex ? null : _trip.PartialTrips[nextIndex];
                    if (followingPT != null)
                    {
                        if (followingPT.IsIndividualTransport)
                        {
                            timeToPenaltyFree += followingPT.ArrivalStamp - followingPT.DepartureStamp;
                        }
                    }
                    else
                    {
                        // Reaching the end of the trip discards the summed walking time, because
                        // no connection remains to be caught.
                        timeToPenaltyFree = 0;
                    }

                    nextIndex++;
                }
                while (followingPT != null && followingPT.IsIndividualTransport);

                // Not viable when the last returned leg's arrival plus the walking time is later
                // than the next public leg's departure; e.g. arrival 1000 plus walk 180 gives 1180
                // against a departure of 1150. If only walking legs follow, followingPT is null
                // and the trip counts as viable.
                if (followingPT != null && pts[pts.Count - 1].ArrivalStamp + timeToPenaltyFree > followingPT.DepartureStamp)
                {
                    // trip will likely not be feasible without additional penalty
                    EvletroLogger.i(LOG_TAG + "Not viable anymore, informing listener.");

                    if (OnNavigationEvent != null)
                    {
                        // The planned leg is passed as the one to blame, the first returned leg as
                        // the current state, the missed connection as the impossible leg, and the
                        // walking time as the interchange duration.
                        TripNotFeasibleAnymoreEventArgs eventArgs = new TripNotFeasibleAnymoreEventArgs(this, _trip, officialPT, pts[0], followingPT, timeToPenaltyFree);
                        OnNavigationEvent(eventArgs);
                    }

                    // Returning here requests no further legs, so the pass ends and _trip is not
                    // replaced.
                    return;
                }
                else
                {
                    EvletroLogger.i(LOG_TAG + "Still viable.");

                    if (_indexOfFirstPTWithChanges == -1)
                    {
                        // first partial trip didn't change, but a following one
                        _indexOfFirstPTWithChanges = _currentlyBeingCheckedPartialTripIndex;
                    }
                }
            }

            // A true result means a request for the next leg is pending and this method runs again
            // from OnTripRequestFinished; false means no public leg remains and the pass is
            // complete.
            if (!CheckNextPartialTrip())
            {
                // at least one PT has changed
                if (_indexOfFirstPTWithChanges != -1)
                {
                    if (OnNavigationEvent != null)
                    {
                        TripNeedsChangesEventArgs eventArgs = new TripNeedsChangesEventArgs(this, _concatenatedTrip, _trip, _indexOfFirstPTWithChanges);
                        OnNavigationEvent(eventArgs);
                    }

                    // Replaced only after listeners have received both the old and the new trip.
                    _trip = _concatenatedTrip;
                }
            }
        }

        /// <summary>
        /// Advances the check index past individual-transport legs, adding each to
        /// _concatenatedTrip shifted to start at the previous leg's arrival, then requests a trip
        /// for the next public leg. Returns true when a request was sent, and false when the index
        /// was already at the last leg or only individual-transport legs remained.
        /// </summary>
        private bool CheckNextPartialTrip()
        {
            PartialTrip pt = null;

            if (_currentlyBeingCheckedPartialTripIndex < _trip.PartialTripCount - 1) // If _currentlyBeingCheckedPartialTripIndex is already _trip.PartialTripCount - 1), pt is still null which is reacted on in the next step
            {
                do
                {
                    _currentlyBeingCheckedPartialTripIndex++;

                    pt = _trip.PartialTrips[_currentlyBeingCheckedPartialTripIndex];

                    if (pt.IsIndividualTransport)
                    {
                        if (_concatenatedTrip.PartialTripCount > 0)
                        {
                            // Individual transport PTs are not checked, so we add them as they are and shift them if needed
                            long shift = _concatenatedTrip.PartialTrips[_concatenatedTrip.PartialTripCount - 1].ArrivalStamp - pt.DepartureStamp;
                            pt.Origin.RealTime = pt.DepartureStamp + shift;
                            pt.Destination.RealTime = pt.ArrivalStamp + shift;
                        }

                        _concatenatedTrip.AddPartialTrip(pt);
                    }
                }
                while (pt.IsIndividualTransport && _currentlyBeingCheckedPartialTripIndex < _trip.PartialTripCount - 1);
            }

            // Only the first leg checked in a pass can be the one the user is aboard, so later
            // requests never use the in-vehicle origin.
            _isInVehicle   = false;

            if (pt != null && !pt.IsIndividualTransport)
            {
                // Assuming a regular effa public tranport PT has been found
                _tripHelper.RequestTrips(pt.Origin.Copy(), pt.Destination.Copy(), pt.Origin.RealTime, false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Estimates the delay on a leg from the last GPS fix. It finds the route point closest to
        /// the fix, the nearest passed stop behind it and the next stop ahead (falling back to
        /// origin and destination), interpolates the planned time by the share of route distance
        /// covered, and returns now minus that time. Returns null when there is no fix or the fix
        /// is more than 30000 older than now.
        /// </summary>
        protected OdvWithDelay GetDelayBasedOnCurrentPosition(PartialTrip pt)
        {
            EvletroPosition evletroPosition = EvletroLocationManager.LastDeterminedPosition;

            // If no position known or too old.
            if (evletroPosition == null || DateTimeHelper.Now() - evletroPosition.TimeStamp > 30000)
            {
                return null;
            }

            OdvWithDelay result = new OdvWithDelay();

            long now = DateTimeHelper.Now();

            RoutePoint pointOfInterest = pt.Route.GetClosestPointTo(evletroPosition.Longitude, evletroPosition.Latitude);
            int indexOfPoi = pt.Route.Points.IndexOf(pointOfInterest);

            // Search for a station where we have passed (lookin' back)
            RoutePoint passedRoutePoint = null;
            int passedRoutePointIndex   = -1;
            long passedTime             = 0;
            Odv passedOdv               = null;
            // Scans backwards from the closest point, so the stop found is the last one at or
            // behind the user.
            for (int i = indexOfPoi; i >= 0; i--)
            {
                RoutePoint rp = pt.Route.Points[i];
                Odv o = GetPassedStopCloseTo(pt, rp);

                if (o != null)
                {
                    passedRoutePoint = rp;
                    passedRoutePointIndex = i;
                    passedTime = o.PlannedTime;
                    passedOdv = o;
                    break;
                }
            }


            // No stop lies near any earlier point, so the leg's origin is taken as the last passed
            // stop.
            if (passedRoutePoint == null)
            {
                passedRoutePoint      = pt.Route.FirstRoutePoint;
                passedRoutePointIndex = pt.Route.Points.IndexOf(passedRoutePoint);
                passedTime            = pt.Origin.PlannedTime;
                passedOdv             = pt.Origin;
            }


            // Search for the next station (facing in the new PT's direction we are supposed to get in)
            RoutePoint nextRoutePoint = null;
            int nextRoutePointIndex = -1;
            long nextTime = 0;
            Odv nextOdv = null;
            for (int i = indexOfPoi; i < pt.Route.NumRoutePoints; i++)
            {
                RoutePoint rp = pt.Route.Points[i];
                Odv o = GetPassedStopCloseTo(pt, rp);

                // Skips the stop already chosen as passed, because the forward scan starts at the
                // same point and could find it again.
                if (o != null && o != passedOdv)
                {
                    nextRoutePoint = rp;
                    nextRoutePointIndex = i;
                    nextTime = o.PlannedTime;
                    nextOdv = o;
                    break;
                }
            }

            if (nextRoutePoint == null)
            {
                nextRoutePoint      = pt.Route.LastRoutePoint;
                nextRoutePointIndex = pt.Route.Points.IndexOf(nextRoutePoint);
                nextTime            = pt.Destination.PlannedTime;
                nextOdv             = pt.Destination;
            }

            double totalDistance = 0;
            double remainingDistance = 0;
            // Sums segment lengths between the two stops; remainingDistance restarts at the
            // closest point, leaving the distance still ahead. E.g. segments of 100, 200 and 300
            // with the user at the start of the second give a total of 600 and a remainder of 500.
            for (int i = passedRoutePointIndex; i < nextRoutePointIndex - 1; i++)
            {
                RoutePoint rp1 = pt.Route.Points[i];
                RoutePoint rp2 = pt.Route.Points[i + 1];

                if (rp1 == pointOfInterest)
                {
                    remainingDistance = 0;
                }

                double d = rp1.DistanceTo(rp2.X, rp2.Y);

                totalDistance     += d;
                remainingDistance += d;
            }


            // Share covered: with a total of 600 and 500 remaining it is about 0.17, so passed
            // time 1000 and next time 1600 give a planned time of about 1100; a total of 0 yields
            // no number here, which the next line avoids by using passedTime.
            double percent = 1 - 1.0 * remainingDistance / totalDistance;

            long plannedTime    = (long)(totalDistance > 0 ? passedTime + percent * (nextTime - passedTime) : passedTime);
            // Positive when now is later than the interpolated planned time, i.e. the vehicle is
            // behind schedule.
            long calcDelay      = now - plannedTime;

            EvletroLogger.v(LOG_TAG + "Pseudo real-time: " + (percent * 100) + "% between " + passedOdv.Name + " and " + nextOdv.Name + ": " + (calcDelay / 1000) + "s delay");

            result.odv = nextOdv;
            result.delay = calcDelay;
            return result;
        }

        /// <summary>
        /// Returns the first passed stop, in list order, within
        /// LocationObserver.SNAPPING_RADIUS_OF_TRIP_EVENT of the route point, or null.
        /// </summary>
        private Odv GetPassedStopCloseTo(PartialTrip pt, RoutePoint rp)
        {
            foreach (Odv o in pt.PassedStops)
            {
                if (o.DistanceTo((float)rp.X, (float)rp.Y) < LocationObserver.SNAPPING_RADIUS_OF_TRIP_EVENT) 
                {
                    return o;
                }
            }

            return null;
        }

        override public async void Start(bool isNewNavigation = true)
        {
        }




        /// <summary>
        /// Starts a check pass and does nothing unless _isRunning is set. It resets the change
        /// index, builds a fresh _concatenatedTrip carrying the trip's generic attributes and all
        /// legs before the current one, then moves past individual-transport legs to the first
        /// public one.
        /// </summary>
        protected void StartCheck()
        {
            if ( !_isRunning )
            {
                return;
            }

            EvletroLogger.d(LOG_TAG+"Starting check...");

            _indexOfFirstPTWithChanges      = -1;
            _concatenatedTrip               = new Trip();
            foreach ( string key in _trip.GenericAttributes.Keys)
            {
                _concatenatedTrip.GenericAttributes[key] = _trip.GenericAttributes[key];
            }

            for (int i=0; i<_indexOfCurrentPartialTrip; i++)
            {
                _concatenatedTrip.PartialTrips.Add(_trip.PartialTrips[i]);
            }

            PartialTrip pt                  = null;

            _currentlyBeingCheckedPartialTripIndex = _indexOfCurrentPartialTrip - 1;
            do
            {
                _currentlyBeingCheckedPartialTripIndex++;

                pt = _trip.PartialTrips[_currentlyBeingCheckedPartialTripIndex];

                if (pt.IsIndividualTransport)
                {
                    _concatenatedTrip.PartialTrips.Add(pt);
                }
            }
            while (pt.IsIndividualTransport && _currentlyBeingCheckedPartialTripIndex < _trip.PartialTripCount - 1);

            if (pt != null)
            {
                long now   = DateTimeHelper.Now();

                // Aboard means the planned departure has passed and the leg found is the current
                // one, not one reached after skipping a walk.
                _isInVehicle   = now > pt.DepartureStamp && _indexOfCurrentPartialTrip == _currentlyBeingCheckedPartialTripIndex;

                OdvWithDelay odvDelay = GetDelayBasedOnCurrentPosition(pt);

                // A GPS-based delay above 60 * 1000 on a public leg replaces the trip request: a
                // copy of the leg gets the delay added to its arrival and to each passed stop from
                // the one matching odvDelay.odv onward, and that copy is evaluated as both result
                // and plan.
                if (odvDelay != null && odvDelay.delay > 60 * 1000 && !pt.IsIndividualTransport)
                {
                    // use pseudo real-time info: simulate delay based on GPS tracking
                    EvletroLogger.d(LOG_TAG+"Pseudo real-time: triggered delay");

                    PartialTrip ptCopy = pt.Copy();

                    ptCopy.Destination.RealTime = ptCopy.PlannedArrivalStamp + odvDelay.delay;

                    bool odvFound = false;
                    for (int i = 0; i < ptCopy.PassedStops.Count; i++)
                    {
                        Odv odv = ptCopy.PassedStops[i];

                        if (odv == odvDelay.odv)
                        {
                            odvFound = true;
                        }
                        if (odvFound)
                        {
                            odv.RealTime = odv.PlannedTime + odvDelay.delay;
                        }
                    }

                    EvaluatePartialTrip(new List<PartialTrip> { ptCopy }, ptCopy);
                    return;
                }


                _tripHelper.DoNotShowTripsBeforeCalcTime = true;
                Odv org = pt.Origin.Copy();
                long calcTime = pt.Origin.RealTime;

                if (_isInVehicle)
                {
                    // Maybe an error message beamed from a satellite affected the GPS position, so the delay was determined to be big enough for switching to the next PT.
                    // But in the meantime, the user has already entered our PT. So we need the trip from their current position.
                    org = new Odv();
                    org.SetAsTrip(pt.Line.EfaLineID, pt.TripCode);
                    calcTime = DateTimeHelper.Now();
                }

                // The reply arrives through OnTripRequestFinished or OnTripError.
                _tripHelper.RequestTrips(org, pt.Destination.Copy(), calcTime, false);
            }
        }

        /// <summary>
        /// Only clears _isRunning; OnTripRequestFinished does not check it, so a reply to a pending
        /// request is still evaluated.
        /// </summary>
        override public void Stop(bool navigationEnded, bool resetTracking)
        {
            _isRunning = false;
        }

        public void OnNewTrip(Trip trip)
        {
        }

        /// <summary>
        /// Only the first returned trip is evaluated, against a copy of the planned leg; replies
        /// are ignored after OnTripError has reset the index to -1.
        /// </summary>
        public void OnTripRequestFinished(MessageContainer efaMessages)
        {
            if (_tripHelper.Trips.Count > 0 && _currentlyBeingCheckedPartialTripIndex >= 0)
            {
                Trip t = _tripHelper.Trips[0];

                PartialTrip pt = _trip.PartialTrips[_currentlyBeingCheckedPartialTripIndex].Copy();
                EvaluatePartialTrip(t.PartialTrips, pt);
            }
        }

        public void OnTripError(TripHelper.TripError tripError)
        {
            // With -1, OnTripRequestFinished ignores replies until StartCheck sets the index
            // again, and the pass ends without raising any event.
            _currentlyBeingCheckedPartialTripIndex = -1;
        }
    }
}
