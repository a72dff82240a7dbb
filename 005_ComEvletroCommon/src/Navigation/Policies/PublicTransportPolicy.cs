/*
 * Turns raw navigation events from the location, time, user-input and real-time observers into
 * policy actions for public-transport trips, and keeps the trip's current event, child index and
 * status flags in step. HandleNavigationEvent is the single entry point: under a lock it logs each
 * event, sends it to the handler for its type, and then always runs
 * CheckGenericNavigationProgress. That check looks for off-route walking, late walking and missed
 * boarding or alighting. Boarding and alighting reported as happening now are parked in
 * _delayedTripUpdateEvent and checked again later against the position. SetNewTripEvent moves the
 * current event forward and clears that parked event, and by default also clears the status flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.Navigation.Policies
{
    /// <summary>
    /// Shares state with the base NavigationPolicy: CurrentTrip, CurrentTripEvents,
    /// CurrentTripEventIndex, CurrentTripEventChildIndex, Status and the OnPolicyActionTriggered
    /// callback. Every outgoing action is raised through that callback.
    /// </summary>
    public class PublicTransportPolicy : NavigationPolicy
    {
        public static String LOG_TAG = "Navigation: PublicTransportPolicy: ";

        public static long MISSED_TRIPEVENT_TIMEOUT = 60000;
        /// <summary>
        /// Holds a boarding or alighting update of type Now that has been accepted but not yet
        /// checked against the position. It stays null when nothing is pending. While it is set,
        /// trip replacements and changes are held back. It is set, read and cleared under
        /// _delayedEventLock in ProgressToNextTripEvent, CheckMissedPublicTransportEvent and
        /// SetNewTripEvent.
        /// </summary>
        private UpdateOnCurrentTripEventArgs _delayedTripUpdateEvent = null;

        /// <summary>
        /// Records every handled event, so HandleUpdateOnCurrentTrip can ask how long ago the
        /// tracking observer last reported.
        /// </summary>
        private EventLibrary _eventLib = new EventLibrary();
        private Object _delayedEventLock = new Object();
        private Object _handleEventLock = new Object();
        /// <summary>
        /// Timestamp of the last accepted walk update. It starts at -1, so the first 30-second
        /// back-step guard always passes.
        /// </summary>
        private long _lastTimeWalkChildIndexChanged = -1;
        /// <summary>
        /// Deadline of a user override. long.MaxValue means no override is running, so the expiry
        /// test in CheckGenericNavigationProgress can never fire.
        /// </summary>
        private long _userKnowsBetterUntil = long.MaxValue;

        public PublicTransportPolicy() : base()
        {
        }

        /// <summary>
        /// Runs after every event. It does nothing until a current trip event exists.
        /// </summary>
        private void CheckGenericNavigationProgress(NavigationEventArgs args)
        {
            if (CurrentTripEventIndex == -1) return;

            TripEvent currentEvent = CurrentTripEvents[CurrentTripEventIndex];

            long now = DateTimeHelper.Now();
            EvletroPosition currentPosition = EvletroLocationManager.LastDeterminedPosition;

            // The override lifts on the first call after its deadline. That call only clears the
            // flag; the checks run again from the next event.
            if (Status.UserKnowsBetter && now > _userKnowsBetterUntil)
            {
                Status.UserKnowsBetter = false;
                _userKnowsBetterUntil = long.MaxValue;
            }
            else if (!Status.UserKnowsBetter)
            {
                // Position checks run only for tracking or unknown sources, and only while
                // walking. If the user is off-route, the delayed-walk test is skipped for this
                // call.
                if (args.SourceType == NavigationEventSource.Unknown || args.SourceType == NavigationEventSource.TrackingObserver)
                {
                    if (Status.IsLocationAvailable)
                    {
                        if (currentEvent.CurrentAction == TripEvent.Action.WALK_ARRIVE && CheckOffRoute()) return;
                        else if (currentEvent.CurrentAction == TripEvent.Action.WALK_ARRIVE && CheckDelayedWalk()) return;
                    }
                }
                // The check for a missed boarding or alighting runs on every event while the
                // override is off, whatever the source.
                if (_delayedTripUpdateEvent != null) CheckMissedPublicTransportEvent();
            }
        }

        /// <summary>
        /// Checks a parked boarding or alighting once PUBLIC_TRANSPORT_CHECK_DELAY has passed since
        /// its time. Returns true when a manual confirmation was raised. In that case the parked
        /// event stays set, and any later call will test it again.
        /// </summary>
        private bool CheckMissedPublicTransportEvent()
        {
            lock (_delayedEventLock)
            {
                if (_delayedTripUpdateEvent != null && (_delayedTripUpdateEvent.Time + DynamicRealtimeObserver.PUBLIC_TRANSPORT_CHECK_DELAY) < DateTimeHelper.Now())
                {
                    TripEvent tripEvent = _delayedTripUpdateEvent.TripEvent;

                    // An event with no partial trip cannot be judged. It stays parked and returns
                    // false each time.
                    if (tripEvent.PartialTripIndex < 0) return false;

                    Odv loc = EvletroLocationManager.LastDeterminedPosition.GetAsCoordinateType(tripEvent.Location.MapName);
                    PartialTrip pt = CurrentTrip.PartialTrips[tripEvent.PartialTripIndex];

                    if (tripEvent.CurrentAction == TripEvent.Action.ENTER_VEHICLE)
                    {

                        // After a boarding, the user should have left the stop. Still being within
                        // the trip-event snapping radius of it suggests the vehicle was missed. If
                        // the situation is already unknown, the event is treated as a success
                        // instead.
                        if (!Status.SituationUnknown && loc.DistanceTo(tripEvent.Location.CoordX, tripEvent.Location.CoordY) < LocationObserver.SNAPPING_RADIUS_OF_TRIP_EVENT)
                        {
                            EvletroLogger.d("Navigation: Delayed check of enter event suspects missed vehicle!");
                            TriggerManualConfirmation(_delayedTripUpdateEvent, ManualConfirmationReason.PT_MISSED_ENTER);
                            return true;
                        }
                        else
                        {
                            // Clearing the parked event here ends its verification. Held-back trip
                            // replacements and changes are then allowed through again.
                            _delayedTripUpdateEvent = null;
                            EvletroLogger.d("Navigation: Delayed check of enter event: SUCCESS");
                        }
                    }
                    else if (_delayedTripUpdateEvent.TripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
                    {
                        // This is the reverse of the boarding test. After alighting, the user
                        // should be within the radius of the exit stop, and being farther away
                        // suggests a missed exit.
                        if (!Status.SituationUnknown && loc.DistanceTo(tripEvent.Location.CoordX, tripEvent.Location.CoordY) > LocationObserver.SNAPPING_RADIUS_OF_TRIP_EVENT)
                        {
                            EvletroLogger.d("Navigation: Delayed check of exit event suspects missed exit!");
                            TriggerManualConfirmation(_delayedTripUpdateEvent, ManualConfirmationReason.PT_MISSED_EXIT);
                            return true;
                        }
                        else
                        {
                            _delayedTripUpdateEvent = null;
                            EvletroLogger.d("Navigation: Delayed check of exit event: SUCCESS");
                        }
                    }
                }                    
            }
            return false;
        }

        /// <summary>
        /// Returns true only while the user is suspected off-route, or has just become off-route.
        /// Once IsOffRoute is already true, further off-route calls return false, so
        /// CheckGenericNavigationProgress goes on to the delayed-walk check. Without a position, or
        /// when the situation is unknown, it returns false and changes nothing.
        /// </summary>
        private bool CheckOffRoute()
        {
            if (!Status.IsLocationAvailable || Status.SituationUnknown) return false;

            TripEvent currentEvent = CurrentTripEvents[CurrentTripEventIndex];

            if (currentEvent.PartialTripIndex == -1) return false;

            PartialTrip pt = CurrentTrip.PartialTrips[currentEvent.PartialTripIndex];

            if (!IsUserCloseToTripEventRoute(CurrentTripEvents[CurrentTripEventIndex]))
            {
                // The off-route state needs 10 seconds of continued suspicion. Take a first miss
                // at t=0: AssumeOffRouteSince is long.MaxValue, so now minus it is negative and
                // the suspicion starts at t=0. A miss at t=11000 then sets IsOffRoute.
                if (!Status.IsOffRoute)
                {
                    long now = DateTimeHelper.Now();
                    if (now - Status.AssumeOffRouteSince > 10000)
                    {
                        Status.IsOffRoute = true;

                        // A distance of -1 is logged when the partial trip has no route points to
                        // measure against.
                        double d = -1.0;

                        Odv lastPosition = EvletroLocationManager.LastDeterminedPosition.GetAsCoordinateType(currentEvent.Location.MapName);

                        if (pt.Route != null && pt.Route.NumRoutePoints > 0)
                            d = pt.Route.DistanceTo(lastPosition.CoordX, lastPosition.CoordY);

                        EvletroLogger.d("Navigation: Off-route by " + d + "m: " + currentEvent.CurrentAction + " (ptIx=" + currentEvent.PartialTripIndex + ", time=" + DateTimeHelper.GetTimeString(currentEvent.Time) + ") Loc=" + EvletroLocationManager.LastDeterminedPosition.Longitude + "," + EvletroLocationManager.LastDeterminedPosition.Latitude + "  LocAcc=" + EvletroLocationManager.LastDeterminedPosition.AccuracyInMeters + "m");                        

                        // Only walking legs raise an off-route action. For other legs the flag is
                        // set silently.
                        if (currentEvent.CurrentAction == TripEvent.Action.WALK_ARRIVE)
                        {
                            OffRouteActionArgs args = new OffRouteActionArgs(true);
                            args.AffectedPartialTrip = pt;
                            OnPolicyActionTriggered.Invoke(args);
                        }
                    }
                    else if (Status.AssumeOffRouteSince == long.MaxValue)
                    {
                        Status.AssumeOffRouteSince = now;
                        EvletroLogger.d("Navigation: Suspecting to be off-route");
                    }
                    return true;
                }
            }
            else
            {
                // Coming back near the route clears both the pending suspicion and the confirmed
                // state. A walking leg also raises an off-route action with false.
                if (Status.AssumeOffRouteSince != long.MaxValue)
                {
                    Status.AssumeOffRouteSince = long.MaxValue;
                    EvletroLogger.d("Navigation: No longer suspecting to be off-route");
                }

                if (Status.IsOffRoute)
                {
                    Status.IsOffRoute = false;

                    EvletroLogger.d("Navigation: No longer off-route");

                    if (currentEvent.CurrentAction == TripEvent.Action.WALK_ARRIVE)
                    {
                        OffRouteActionArgs args = new OffRouteActionArgs(false);
                        args.AffectedPartialTrip = pt;
                        OnPolicyActionTriggered.Invoke(args);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Detects a walk that is too slow to reach the next boarding or alighting in time. It
        /// raises a walk-delay action once, when the state first flips to delayed, and returns true
        /// only then.
        /// </summary>
        private bool CheckDelayedWalk()
        {
            TripEvent currentEvent = CurrentTripEvents[CurrentTripEventIndex];
            if (currentEvent.PartialTripIndex < 0) return false;

            long now = DateTimeHelper.Now();

            //find next event in the trip that is not a walk event
            PartialTrip pt = CurrentTrip.PartialTrips[currentEvent.PartialTripIndex];
            // Starts at the leg's arrival, but only an ENTER_VEHICLE or EXIT_VEHICLE event later
            // in the list is used. With none, the method returns false.
            long requiredArrivalTimeAtNextEvent = pt.ArrivalStamp;
            bool found = false;
            for (int i = CurrentTripEventIndex + 1; i < CurrentTripEvents.Count; i++)
            {
                if (CurrentTripEvents[i].CurrentAction == TripEvent.Action.ENTER_VEHICLE ||
                    CurrentTripEvents[i].CurrentAction == TripEvent.Action.EXIT_VEHICLE)
                {
                    found = true;
                    requiredArrivalTimeAtNextEvent = CurrentTripEvents[i].Time;
                    break;
                }
            }
            if (!found) return false;

            Odv loc = EvletroLocationManager.LastDeterminedPosition.GetAsCoordinateType(currentEvent.Location.MapName);

            //
            // DETERMINE closest route point on THE current walk
            //
            RoutePoint closestRoutePoint = pt.Route.GetClosestPointTo(loc.CoordX, loc.CoordY);

            // Without a closest point on the route, or when that point lies beyond the walk-event
            // snapping radius, no delay is judged.
            if (closestRoutePoint == null) return false;

            //
            // OFF route: user is not on the current walk (he is of-route)
            //
            if (closestRoutePoint.DistanceTo(loc.CoordX, loc.CoordY) > LocationObserver.SNAPPING_RADIUS_OF_WALK_EVENT) return false;

            // determine length of all segments
            // determine 2 sums of segment lengths: total and segments between closest route point and destination
            double walk_len = 0.0;
            // walk_len adds up the segments before the closest point. walk_len_to_destination adds
            // up the segments from the closest point to the end of the route. Their sum is the
            // whole walk length.
            double walk_len_to_destination = 0.0;
            bool counting_to_destination = true;
            for (int i = 0; i < pt.Route.NumRoutePoints - 1; i++)
            {
                RoutePoint rp1 = pt.Route.GetPointAt(i);
                RoutePoint rp2 = pt.Route.GetPointAt(i + 1);

                // The closest point is matched by reference. It must be the same object that
                // GetPointAt returns, or every segment counts toward walk_len.
                if (rp1 == closestRoutePoint) counting_to_destination = false;

                if (counting_to_destination) walk_len += rp1.DistanceTo(rp2.X, rp2.Y);
                else walk_len_to_destination += rp1.DistanceTo(rp2.X, rp2.Y);                
            }

            // calculate the required time at the current location to still arrive in time at the next transit event
            long current_required_arrival_time = (long)((pt.ArrivalStamp - pt.DepartureStamp) * (walk_len_to_destination / (walk_len_to_destination + walk_len)));

            //
            // Is user delayed?
            //
            if ((requiredArrivalTimeAtNextEvent - now) + DateTimeHelper.MS_PER_MIN < current_required_arrival_time)
            {
                if (!Status.IsWalkDelayed) {
                    Status.IsWalkDelayed = true;

                    WalkDelayActionArgs args = new WalkDelayActionArgs();
                    args.IndexOfFirstPartialTripDelayed = currentEvent.PartialTripIndex;
                    OnPolicyActionTriggered.Invoke(args);
                    
                    return true;
                }
            }
            else if (Status.IsWalkDelayed) { Status.IsWalkDelayed = false; }

            return false;
        }

        /// <summary>
        /// Linear search using Equals. It returns the first match, or -1 when the event is not in
        /// the list.
        /// </summary>
        protected int FindIndexOfTripEvent(List<TripEvent> events, TripEvent tripEvent)
        {
            int i = 0;
            for (; i < events.Count; i++)
            {
                if (events[i].Equals(tripEvent))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Serialises all event handling on _handleEventLock. The type checks use "as" and are
        /// tested one after another in a fixed order. The generic progress check always runs last,
        /// so it sees any status the handlers just changed.
        /// </summary>
        public override void HandleNavigationEvent(NavigationEventArgs args)
        {
            lock (_handleEventLock)
            {
                _eventLib.Add(args);

                LocationStatusEventArgs ls = args as LocationStatusEventArgs;
                if (ls != null)
                {
                    Status.IsLocationAvailable = ls.LocationAvailable;
                    // Losing the location also drops the off-route state, since it can no longer
                    // be judged.
                    if (!Status.IsLocationAvailable) Status.IsOffRoute = false;
                    LocationStatusActionArgs actionArgs = new LocationStatusActionArgs();
                    actionArgs.LocationAvailable = Status.IsLocationAvailable;
                    OnPolicyActionTriggered.Invoke(actionArgs);
                }

                RealtimeStatusEventArgs rs = args as RealtimeStatusEventArgs;
                if (rs != null)
                {
                    Status.isRealtimeAvailable = rs.RealtimeAvailable;
                    RealtimeStatusActionArgs actionArgs = new RealtimeStatusActionArgs();
                    actionArgs.RealtimeAvailable = Status.isRealtimeAvailable;
                    OnPolicyActionTriggered.Invoke(actionArgs);
                }

                UserKnowsBetterEventArgs kb = args as UserKnowsBetterEventArgs;
                if (kb != null)
                {                    
                    // Starts a user override lasting kb.Delay from now. It also clears
                    // SituationUnknown, so an open manual confirmation counts as answered.
                    _userKnowsBetterUntil = DateTimeHelper.Now() + kb.Delay;
                    Status.UserKnowsBetter = true;
                    Status.UserKnowsBetterReason = kb.Reason;
                    Status.SituationUnknown = false;
                }

                TripNotFeasibleAnymoreEventArgs tna = args as TripNotFeasibleAnymoreEventArgs;
                if (tna != null)
                {
                    HandleTripNotFeasibleAnymore(tna);
                }

                TripReplacedByBetterTripEventArgs bt = args as TripReplacedByBetterTripEventArgs;
                if (bt != null)
                {
                    HandleBetterTripFound(bt);
                }

                TripNeedsChangesEventArgs tc = args as TripNeedsChangesEventArgs;
                if (tc != null)
                {
                    HandleTripNeedsChanges(tc);
                }

                UpdateOnCurrentTripEventArgs ut = args as UpdateOnCurrentTripEventArgs;
                if (ut != null)
                {
                    HandleUpdateOnCurrentTrip(ut);
                }

                StopFoundEventArgs sf = args as StopFoundEventArgs;
                if (sf != null)
                {
                    HandleStopFound(sf);
                }

                VehiclesUpdatedEventArgs vf = args as VehiclesUpdatedEventArgs;
                if (vf != null)
                {
                    HandleVehicleFound(vf);
                }

                CheckGenericNavigationProgress(args);
            }
        }

        /// <summary>
        /// Trip changes are held back while a boarding or alighting still awaits verification,
        /// while the situation is unknown or off-route, and during a user override. Held-back
        /// events are dropped, not queued.
        /// </summary>
        private void HandleTripNeedsChanges(TripNeedsChangesEventArgs args)
        {
            if (_delayedTripUpdateEvent != null ||
                Status.SituationUnknown ||
                Status.IsOffRoute ||
                Status.UserKnowsBetter) return;

            EvletroLogger.d(LOG_TAG + "Trip updated, replacing current trip: \n" + args.CurrentTrip.ToDetailedString() + "\n with this trip: \n" + args.NewTrip.ToDetailedString());

            TripNeedsChangesActionArgs actionArgs = new TripNeedsChangesActionArgs();
            actionArgs.CurrentTrip = args.CurrentTrip;
            actionArgs.NewTrip = args.NewTrip;
            actionArgs.IndexOfFirstPartialTripThatChanged = args.IndexOfFirstPartialTripThatChanged;
            actionArgs.TripAlternativeCalculationMode = args.TripAlternativeCalculationMode;
            OnPolicyActionTriggered.Invoke(actionArgs);
        }

        /// <summary>
        /// Uses the same guard as HandleTripNeedsChanges, so a better trip is only offered in a
        /// settled, verified state.
        /// </summary>
        private void HandleBetterTripFound(TripReplacedByBetterTripEventArgs args)
        {
            if (_delayedTripUpdateEvent != null ||
                Status.SituationUnknown ||
                Status.IsOffRoute ||
                Status.UserKnowsBetter) return;

            BetterTripFoundActionArgs actionArgs = new BetterTripFoundActionArgs();
            actionArgs.CurrentTrip = args.CurrentTrip;
            actionArgs.NewTrip = args.NewTrip;
            actionArgs.TripAlternativeCalculationMode = args.TripAlternativeCalculationMode;
            OnPolicyActionTriggered.Invoke(actionArgs);
        }

        private void HandleTripNotFeasibleAnymore(TripNotFeasibleAnymoreEventArgs args)
        {
            // An infeasible trip is reported even when off-route or unknown. Only a user override
            // suppresses it.
            if (Status.UserKnowsBetter) return;

            TripNotFeasibleAnymoreActionArgs actionArgs = new TripNotFeasibleAnymoreActionArgs();
            actionArgs.CurrentTrip = args.CurrentTrip;
            actionArgs.CurrentStatePartialTrip = args.CurrentStatePartialTrip;
            actionArgs.PartialTripToBlame = args.PartialTripToBlame;
            actionArgs.ImpossiblePartialTrip = args.ImpossiblePartialTrip;
            OnPolicyActionTriggered.Invoke(actionArgs);
        }

        private void HandleUpdateOnCurrentTrip(UpdateOnCurrentTripEventArgs args)
        {
            // Position-driven updates come from the tracking observer. Updates of unknown source
            // are also taken this way, but only when tracking data is older than LOCATION_TIMEOUT.
            if (args.SourceType == NavigationEventSource.TrackingObserver || (args.SourceType == NavigationEventSource.Unknown && _eventLib.GetAge(NavigationEventSource.TrackingObserver) > LocationObserver.LOCATION_TIMEOUT))
            {
                // Progress to new event
                if (args.TripEvent.CurrentAction == TripEvent.Action.ENTER_VEHICLE)
                {
                    // A boarding is progressed only while its scheduled time is still ahead. A
                    // late boarding report is dropped.
                    if (args.TripEvent.Time > DateTimeHelper.Now()) ProgressToNextTripEvent(args);
                    return;
                }
                else if (args.TripEvent.CurrentAction == TripEvent.Action.WALK_ARRIVE)
                {
                    // Stops the walk guidance from jumping back. An update to an earlier child
                    // step is ignored if the last accepted walk update was less than 30 s ago.
                    if (args.ChildEventIndex != -1 && args.ChildEventIndex < CurrentTripEventChildIndex && DateTimeHelper.Now() - _lastTimeWalkChildIndexChanged < 30000)
                    {
                        return;
                    }

                    _lastTimeWalkChildIndexChanged = DateTimeHelper.Now();
                }


                ProgressToNextTripEvent(args);
            }
            else if (args.SourceType == NavigationEventSource.UserInputObserver)
            {
                TriggerSpecificTripEvent(args);
            }
            else if (args.SourceType == NavigationEventSource.TimeObserver)
            {
                UpdateOnCurrentTripEventArgs e = args;

                // Timer events never move the trip by position. The starting event simply
                // advances, and Soon updates only announce what is coming.
                if (e.TripEvent.CurrentAction == TripEvent.Action.STARTING_AT)
                {
                    TriggerSuggestNextTripEvent(args);
                }
                else if (args.Type == UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Soon)
                {
                    if (e.TripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
                    {
                        // While riding, only the timer update for the second-to-last child step
                        // leads on. Every other step is ignored, including the parent event
                        // itself.
                        if (e.ChildEventIndex == -1) // We don unexpectedly exit within this transit (child event). Ignore by now!
                        {
                            return;
                        }
                        // Only the last but one child event leads on to the next event
                        if (e.ChildEventIndex != e.TripEvent.ChildEvents.Count - 2)
                        {
                            return;
                        }
                    }

                    TriggerSuggestNextTripEvent(args);
                }
                else
                {
                    // A timer update that is neither Soon nor for the start asks for manual
                    // confirmation. This happens only when no position is available, the update is
                    // of type Now for a parent event, and no confirmation or override is already
                    // running.
                    if (!Status.IsLocationAvailable)
                    {
                        if (e.ChildEventIndex == -1 && !Status.SituationUnknown && !Status.UserKnowsBetter && args.Type == UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Now)
                        {
                            TriggerManualConfirmation(args, ManualConfirmationReason.LOCATION_UNAVAILABLE_AT_EVENT_TIME);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only applies while alighting is the current event. A detected stop that is far from the
        /// current leg's route marks the user off-route.
        /// </summary>
        private void HandleStopFound(StopFoundEventArgs stopFound)
        {
            if (CurrentTripEventIndex == -1) return;

            TripEvent currentEvent = CurrentTripEvents[CurrentTripEventIndex];

            if (currentEvent.PartialTripIndex < 0) return;

            if (currentEvent.CurrentAction != TripEvent.Action.EXIT_VEHICLE) return;

            PartialTrip pt = CurrentTrip.PartialTrips[currentEvent.PartialTripIndex];

            // Stops the vehicle has already passed are ignored. They match on either the stop's
            // global id or its point global id.
            if (pt.PassedStops.Any(odv =>
            {
                string id1 = odv.AdditionalStopInfo.GlobalId;
                string id2 = odv.AdditionalStopInfo.PointGlobalId;
                return stopFound.StopGlobalId.Equals(id1) || stopFound.StopGlobalId.Equals(id2);
            })) return;

            double d = pt.Route.DistanceTo(stopFound.LocationMap.Longitude, stopFound.LocationMap.Latitude);

            // First subtract the accuracy from the distance, so we have the maximum distance at least.
            // Then test if this maximum distance is beyond the threshold.
            d -= stopFound.LocationMap.AccuracyInMeters;

            // Example: the stop is 300 m from the route with 50 m accuracy, so 250 m is compared
            // with the train snapping radius.
            if (d > LocationObserver.SNAPPING_RADIUS_OF_TRAIN_TRIP_EVENT)
            {
                EvletroLogger.d("Navigation: Off-route by " + d + "m: " + currentEvent.CurrentAction + " (ptIx=" + currentEvent.PartialTripIndex + ", time=" + DateTimeHelper.GetTimeString(currentEvent.Time) + ") Loc=" + EvletroLocationManager.LastDeterminedPosition.Longitude + "," + EvletroLocationManager.LastDeterminedPosition.Latitude + "  LocAcc=" + EvletroLocationManager.LastDeterminedPosition.AccuracyInMeters + "m");

                OffRouteActionArgs args = new OffRouteActionArgs(true);
                args.AffectedPartialTrip = pt;
                OnPolicyActionTriggered.Invoke(args);
            }
        }

        private void HandleVehicleFound(VehiclesUpdatedEventArgs vehicleFound)
        {
            VehiclesUpdatedActionArgs e = new VehiclesUpdatedActionArgs(vehicleFound.Vehicles);
            OnPolicyActionTriggered.Invoke(e);
        }

        /// <summary>
        /// An event without a partial trip always counts as close. With no position at all, the
        /// user is never close.
        /// </summary>
        private bool IsUserCloseToTripEventRoute(TripEvent tripEvent)
        {
            if (tripEvent.PartialTripIndex < 0) return true;
            if (EvletroLocationManager.LastDeterminedPosition == null) return false;

            // The position is transformed into the event's map, so it can be compared with the
            // route's coordinates.
            EvletroPosition p = EvletroLocationManager.LastDeterminedPosition.TransformCopy(tripEvent.Location.MapName);
            Point location = new Point(p.Longitude, p.Latitude);
            PartialTrip pt = CurrentTrip.PartialTrips[tripEvent.PartialTripIndex];

            double locationAccuracy = p.AccuracyInMeters;
            // Line codes 0 to 2 and 12 upward use the train snapping radius, and all others use
            // the trip-event radius. The chosen radius is added to the position's accuracy to give
            // the snapping tolerance.
            if ((pt.Line.MotTypeOrCode >= 0 && pt.Line.MotTypeOrCode <= 2) || pt.Line.MotTypeOrCode >= 12)
                locationAccuracy += LocationObserver.SNAPPING_RADIUS_OF_TRAIN_TRIP_EVENT;
            else
                locationAccuracy += LocationObserver.SNAPPING_RADIUS_OF_TRIP_EVENT;

            Point? d;
            Point? d2;

            // Only the success flag of SnapPointToRoute is used; the snapped points are discarded.
            // The last known position's level is passed along.
            return pt.Route.SnapPointToRoute(location, locationAccuracy, EvletroLocationManager.LastDeterminedPosition.Level, out d, out d2);
        }

        private void ProgressToNextTripEvent(UpdateOnCurrentTripEventArgs args)
        {
            // A boarding or alighting reported as happening now is parked for a later position
            // check. A newer one replaces any event already parked.
            if (args.Type == UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Now)
            {
                // some events must be checked after the general action. Add to backlog (delay processing repeatively)
                if (args.TripEvent.CurrentAction == TripEvent.Action.ENTER_VEHICLE ||
                    args.TripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
                {
                    lock (_delayedEventLock)
                    {
                        _delayedTripUpdateEvent = args;
                    }
                }
            }

            // An alighting, or an update for the last child step, is also announced as approaching
            // with child index -1, before the move forward.
            if (args.TripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE || args.ChildEventIndex == args.TripEvent.ChildEvents.Count - 1)
            {
                ApproachingTripEventActionArgs approachingActionArgs = new ApproachingTripEventActionArgs(NavigationEventSeverity.Change);
                approachingActionArgs.NewTripEvent = args.TripEvent;
                approachingActionArgs.ChildEventIndex = -1; // -1: No last (transit) child event
                OnPolicyActionTriggered.Invoke(approachingActionArgs);
            }

            TriggerSuggestNextTripEvent(args);
        }

        /// <summary>
        /// Looks up the event's index by Equals and sets it as current, so an event not in
        /// CurrentTripEvents leaves the index at -1. The parked event is cleared in every case.
        /// With resetFlags, all status flags are also cleared and the off-route suspicion restarts.
        /// </summary>
        protected override void SetNewTripEvent(int childIx, TripEvent next, NavigationEventSeverity severity, bool resetFlags = true)
        {
            CurrentTripEventIndex = FindIndexOfTripEvent(CurrentTripEvents, next);
            CurrentTripEventChildIndex = childIx;

            lock (_delayedEventLock)
            {
                _delayedTripUpdateEvent = null;
            }

            NewTripEventActionArgs args = new NewTripEventActionArgs(severity);
            args.NewTripEvent = next;
            args.ChildEventIndex = childIx;

            if (resetFlags)
            {
                Status.IsOffRoute = false;
                Status.SituationUnknown = false;
                Status.IsWalkDelayed = false;
                Status.UserKnowsBetter = false;
                Status.AssumeOffRouteSince = long.MaxValue;
            }

            OnPolicyActionTriggered.Invoke(args);
        }

        /// <summary>
        /// Does nothing when no one listens for actions. For Soon updates it only announces the
        /// event. Otherwise it moves either to the next child step of the same event or to the next
        /// event.
        /// </summary>
        private void TriggerSuggestNextTripEvent(NavigationEventArgs args)
        {
            if (OnPolicyActionTriggered != null)
            {
                UpdateOnCurrentTripEventArgs e = (UpdateOnCurrentTripEventArgs)args;

                if (e.Type == UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Soon)
                {
                    ApproachingTripEventActionArgs newArgs = new ApproachingTripEventActionArgs(NavigationEventSeverity.Change);
                    newArgs.NewTripEvent = e.TripEvent;
                    newArgs.ChildEventIndex = e.ChildEventIndex;
                    OnPolicyActionTriggered.Invoke(newArgs);
                    return;
                }

                // We do not delay the next event ('now' events must be verified before)
                int idx = FindIndexOfTripEvent(CurrentTripEvents, e.TripEvent);
                // For the final, arriving event the index is stepped back one, so the arriving
                // event itself becomes next. An event not found, or an empty list, stops here.
                if (idx == CurrentTripEvents.Count - 1) idx--; // Ignore ArriveEvent
                if (idx < 0 || idx >= CurrentTripEvents.Count - 1) return;

                int childIx = e.ChildEventIndex;
                bool resetFlags = true;

                TripEvent next = CurrentTripEvents[idx + 1];
                // Inside an event with child steps, the next step comes before the next event.
                // Example: child 1 of 3 becomes child 2. Child 2 of 3 returns to the parent with
                // index -1 and leaves the flags untouched.
                if (childIx > -1)
                {
                    next = CurrentTripEvents[idx];

                    if (childIx < next.ChildEvents.Count - 1)
                    {
                        childIx = childIx + 1;
                    }
                    else
                    {
                        childIx = -1;
                        resetFlags = false; // Don't forget off route state or a bad location signal inbefore trip again!
                    }
                }

                // A new walk-type event with child steps starts at child 0 instead of at the
                // parent. Boarding events are left at their parent.
                if (next.CurrentAction != TripEvent.Action.ENTER_VEHICLE && next.HasChildEvents() && childIx == -1 && resetFlags)
                {
                    childIx = 0; // This event means: walk to the next go-event (go, turn, take the bus)
                }


                SetNewTripEvent(childIx, next, NavigationEventSeverity.Change, resetFlags);
            }
        }

        /// <summary>
        /// Applies a user's chosen event directly, without stepping from the current one. Soon
        /// updates are still only announced.
        /// </summary>
        private void TriggerSpecificTripEvent(NavigationEventArgs args)
        {
            if (OnPolicyActionTriggered != null)
            {
                UpdateOnCurrentTripEventArgs e = (UpdateOnCurrentTripEventArgs)args;

                if (e.Type == UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Soon)
                {
                    ApproachingTripEventActionArgs newArgs = new ApproachingTripEventActionArgs(NavigationEventSeverity.Change);
                    newArgs.NewTripEvent = e.TripEvent;
                    newArgs.ChildEventIndex = e.ChildEventIndex;
                    OnPolicyActionTriggered.Invoke(newArgs);
                    return;
                }

                bool resetFlags = true;

                // Flags are kept when a timer update points at a child step. For any other source
                // they are reset.
                if(args.SourceType == NavigationEventSource.TimeObserver && e.ChildEventIndex != -1)
                {
                    resetFlags = false;
                }

                // We do not delay the next event ('now' events must be verified before)
                SetNewTripEvent(e.ChildEventIndex, e.TripEvent, NavigationEventSeverity.Change, resetFlags);
            }
        }

        /// <summary>
        /// Asks the user to confirm the current situation, for example after a suspected missed
        /// vehicle. Soon updates and the start and destination events never trigger it.
        /// </summary>
        private void TriggerManualConfirmation(UpdateOnCurrentTripEventArgs args, ManualConfirmationReason reason = ManualConfirmationReason.UNKNOWN)
        {
            if (OnPolicyActionTriggered != null)
            {
                if (args.Type == UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Soon) return;

                if (args.TripEvent.CurrentAction == TripEvent.Action.REACHED_DESTINATION || args.TripEvent.CurrentAction == TripEvent.Action.STARTING_AT) return;

                // Setting SituationUnknown holds back off-route checks, trip changes and
                // missed-event verdicts. It stays set until a reset in SetNewTripEvent or a user
                // override clears it.
                Status.SituationUnknown = true;

                ManualConfirmationRequiredActionArgs newArgs = new ManualConfirmationRequiredActionArgs(NavigationEventSeverity.CriticalChange);
                newArgs.CurrentTripEvent = args.TripEvent;
                newArgs.Reason = reason;
                EvletroLogger.d("Navigation: Triggering manual confirmation because: " + reason);
                OnPolicyActionTriggered.Invoke(newArgs);
            }
        }
    }
}
