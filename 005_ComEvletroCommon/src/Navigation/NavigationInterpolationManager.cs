/*
 * Estimates a position along a route from event times alone. For an exit event, it takes the last
 * passed and next upcoming timed event and measures how much of the time between them has passed.
 * It then places a point that fraction of the way between the route points closest to the two
 * events. Only exit-vehicle and exit-driving events are handled; every other input returns false.
 */
namespace Com.Evletro.Common.Navigation
{
    using Com.Evletro.Common.Efa.Basic;
    using static Com.Evletro.Common.Util.Keys;
    using Com.Evletro.Common.Util;
    using Com.Evletro.Common.Util.Helpers;
    using System;

    public class NavigationInterpolationManager
    {

        /// <summary>
        /// Returns true with odv set to the estimated point; on false, odv is a new empty Odv,
        /// including for null input.
        /// </summary>
        public static bool InterpolateTripEvent(TripEvent tripEvent, Route route, out Odv odv)
        {
            odv = new Odv();
            if (tripEvent == null || route == null) return false;

            if (tripEvent.CurrentAction.Equals(TripEvent.Action.EXIT_VEHICLE) ||
                tripEvent.CurrentAction.Equals(TripEvent.Action.EXIT_DRIVING))
            {
                if(InterpolateExitVehicleTripEvent(tripEvent, route, out odv))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool InterpolateExitVehicleTripEvent(TripEvent tripEvent, Route route, out Odv odv) 
        {
            odv = new Odv();
            long now = DateTimeHelper.Now();

            if (tripEvent == null || tripEvent.Predecessor == null || route == null) return false;
            // muss mindestens von innerhalb des Fahrzeugs entkommen sein
            TripEvent lastTripEvent = tripEvent.Predecessor;
            TripEvent nextTripEvent = tripEvent;

            // Wenn das TripEvent ein Kind hat, sollten das "letzte" Kind und "nächste" Kind gesucht werden
            if (nextTripEvent.HasChildEvents())
            {
                // Only child events with a positive time are used: a time after now makes the
                // child the next event, a time before now the last. Both flags must be set before
                // the loop stops, so the last event keeps moving forward. For example, children in
                // time order at 10:00, 10:05 and 10:10 with now at 10:07 give last 10:05 and next
                // 10:10. If every child is past, the exit event itself stays the next event.
                bool setNextTripEvent = false;
                bool setLastTripEvent = false;
                foreach(TripEvent te in nextTripEvent.ChildEvents)
                {
                    if (setNextTripEvent && setLastTripEvent) break;

                    if(te.Time >  0 && te.Time > now)
                    {
                        nextTripEvent = te;
                        setNextTripEvent = true;
                    }
                    else if (te.Time > 0 && te.Time < now)
                    {
                        lastTripEvent = te;
                        setLastTripEvent = true;
                    }
                }
            }

            // Fraction of the time from the last to the next event that has passed, limited to
            // 0..1.
            double percentage = GetPercentageBetweenTwoTripEvents(lastTripEvent, nextTripEvent);

            RoutePoint lastRoutePoint = route.GetClosestPointTo(lastTripEvent.Location.CoordX, lastTripEvent.Location.CoordY);
            RoutePoint nextRoutePoint = route.GetClosestPointTo(nextTripEvent.Location.CoordX, nextTripEvent.Location.CoordY);
            // The estimate lies on the route between the points closest to the two events'
            // locations.
            odv = route.GetRoutePointBetween(lastRoutePoint, nextRoutePoint, percentage);

            return true;
        }

        /// <summary>
        /// Example: start 10:00, end 10:10 and now 10:04 give 4/10 = 0.4; before the start the
        /// result is 0 and after the end it is 1.
        /// </summary>
        private static double GetPercentageBetweenTwoTripEvents(TripEvent startEvent, TripEvent endEvent)
        {
            long eventDuration = endEvent.Time - startEvent.Time;
            long timePassed = DateTimeHelper.Now() - startEvent.Time;

            double percentage = 1f * timePassed / eventDuration;

            if (percentage < 0) percentage = 0;
            else if (percentage > 1) percentage = 1;

            return percentage;
        }

    }
}
