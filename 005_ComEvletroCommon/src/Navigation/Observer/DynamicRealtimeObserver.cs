/*
 * Keeps a running navigation checked against fresh realtime trip requests. A self-rescheduling
 * wait loop picks a check based on the current trip event (boarding, riding, or walking toward a
 * stop). The check sends a trip request through a TripHelper, which calls this object back with
 * the result. On the main thread, the earliest-arriving returned trip is compared with the planned
 * one and raises a replacement event, a needs-changes event, or, once progressively relaxed
 * requests have all come back empty, a not-feasible event. Start and Stop toggle _isRunning, which
 * both ScheduleCheck and StartCheck consult. SetCurrentTripEventIndex restarts the check
 * immediately.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Http;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Evletro.Common.Navigation.Observer
{
    /// <summary>
    /// Implements TripHelper.TripHelperListener, so the helper created in the constructor reports
    /// trip results and errors back to this observer.
    /// </summary>
    public class DynamicRealtimeObserver : NavigationObserver, TripHelper.TripHelperListener
    {

        /// <summary>
        /// Prefixed to every debug log line written by the check loop.
        /// </summary>
        public static string LOG_TAG = " Navigation: RealtimeObserver: ";
        public static long PUBLIC_TRANSPORT_CHECK_DELAY = 3 * 60 * 1000;

        public Guid TrackingBundleID = Guid.Empty;

        /// <summary>
        /// Set by the EXIT_VEHICLE and WALK_ARRIVE checks. It decides whether returned trips are
        /// aligned with the planned trip by leg destination or by origin, and whether the first
        /// leg's departure stamp is compared.
        /// </summary>
        private bool _isInVehicle = false;
        /// <summary>
        /// Starts true, so no status event is raised on the first success. An event is raised on
        /// every error, and again only when a request succeeds after realtime was unavailable.
        /// </summary>
        private bool _isRealtimeAvailable = true;
        /// <summary>
        /// Gate read by StartCheck and ScheduleCheck. After Stop clears it, a wait that is still
        /// pending may fire, but the loop ends there.
        /// </summary>
        private bool _isRunning = false;
        private long _lastTimeTripEventUpdated = 0;
        /// <summary>
        /// Token of the single pending wait. ScheduleCheck cancels it before creating the next one,
        /// so only the newest wait reaches StartCheck.
        /// </summary>
        private CancellationTokenSource _waitCancellation = new CancellationTokenSource();

        private int _updateInterval = 1 * 60 * 1000; //default: one minute
        public int UpdateInterval
        {
            get
            {
                return _updateInterval;
            }
            set
            {
                _updateInterval = value;
            }
        }

        /// <summary>
        /// Null for a normal request. Otherwise it holds the relaxation step (WalkDuration, MOTs,
        /// MobilityRestrictions) behind the pending request. It is reset to null at each new check
        /// and copied onto replacement and needs-changes events.
        /// </summary>
        private string _settingsAlternativesMode = null;
        private TripHelper _tripHelper = null;

        public DynamicRealtimeObserver(Odv destination, Trip trip, List<TripEvent> tripEvents) : base(destination, trip, tripEvents)
        {
            // Passing this as the listener routes OnTripRequestFinished and OnTripError calls back
            // to this observer.
            _tripHelper = new TripHelper(this, null);
        }

        public void OnNewTrip(Trip trip)
        {
        }

        public void OnTripError(TripHelper.TripError tripError)
        {
            // Marshals to the main thread before raising the event and changing the flag, the same
            // way OnTripRequestFinished handles results.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                RealtimeStatusEventArgs args = new RealtimeStatusEventArgs(this);
                args.RealtimeAvailable = false;
                OnNavigationEvent.Invoke(args);
                _isRealtimeAvailable = false;
            });
        }

        public void OnTripRequestFinished(MessageContainer efaMessages)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                EvletroLogger.d("Found " + _tripHelper.Trips.Count + " trips.");
                for (int i = 0; i < _tripHelper.Trips.Count; i++)
                {
                    Trip t = _tripHelper.Trips[i];
                    EvletroLogger.d((i + 1) + ". trip:\n" + t.ToDetailedString());
                }
                // Reports recovery only on the transition from unavailable to available, so
                // repeated successes raise no event.
                if (!_isRealtimeAvailable)
                {
                    RealtimeStatusEventArgs args = new RealtimeStatusEventArgs(this);
                    args.RealtimeAvailable = true;
                    OnNavigationEvent.Invoke(args);
                    _isRealtimeAvailable = true;
                }

                if (_tripHelper.Trips.Count > 0)
                {
                    //find earliest trip (for I changes and delays associated with the current trip plan)
                    Trip earliestTrip = _tripHelper.Trips[0];
                    // Keeps the trip with the smallest realtime arrival stamp. Because the test is
                    // strict less-than, a tie keeps the earlier index; for example, stamps 900,
                    // 850, 850 select index 1.
                    for (int i = 1; i < _tripHelper.Trips.Count; i++)
                    {
                        if (_tripHelper.Trips[i].RealtimeArrivalStamp < earliestTrip.RealtimeArrivalStamp)
                        {
                            earliestTrip = _tripHelper.Trips[i];
                        }
                    }

                    Trip current = _trip;

                    //if there was a bigger change in the trip, this returns the index of that change
                    int changedIndex = FindIndexOfChangedPartialTrip(earliestTrip, current);

                    // A line change outranks a time change: the time comparison only runs when
                    // every aligned leg keeps its line.
                    if (changedIndex >= 0)
                    {
                        // There has been a change in the public transport portion of the rest of the trip.
                        TripReplacedByBetterTripEventArgs args = new TripReplacedByBetterTripEventArgs(this, earliestTrip, current);
                        args.TripAlternativeCalculationMode = _settingsAlternativesMode;
                        OnNavigationEvent.Invoke(args);
                    }
                    else
                    {
                        //if there was a smaller change in the trip (i.e. no change in OD of a PartialTrip but can't be prevented by changing the walk speed,  the index of the changed PartialTrip gets transmitted from FindIndexOfPartialTripWithChangedTime.
                        int partialTripIndexWithTimeChange = FindIndexOfPartialTripWithChangedTime(earliestTrip, current);
                        // Any index from 0 on raises an event; -1 means nothing changed.
                        if (partialTripIndexWithTimeChange >= 0)
                        {
                            TripNeedsChangesEventArgs args = new TripNeedsChangesEventArgs(this, earliestTrip, current, partialTripIndexWithTimeChange);
                            args.TripAlternativeCalculationMode = _settingsAlternativesMode;
                            OnNavigationEvent.Invoke(args);
                        }
                    }
                }
                else
                {
                    // _tripHelper.Trips.Count is 0

                    TripEvent currentTripEvent = _tripEvents[_currentTripEventIndex];

                    // try out some alternative settings, but only in some specific cases
                    if (TryAlternativeTripCalculations())
                    {
                        // if we have some new alternative calculations, we do not want to send the error
                        return;
                    }

                    // there was no result even with the search modifications
                    TripNotFeasibleAnymoreEventArgs args = new TripNotFeasibleAnymoreEventArgs(this, _trip, null, null, null, -1);
                    // Reached only when the list was empty and TryAlternativeTripCalculations had
                    // no further step to try.
                    OnNavigationEvent.Invoke(args);
                }
            });
        }

        /// <summary>
        /// Steps through relaxed requests, one per empty result: first longer walks, then all means
        /// of transport if some are excluded, then no mobility options if they are enabled. Each
        /// step stores its mode and sends a new request, whose result re-enters
        /// OnTripRequestFinished. Returns false when no step applies, for example mode MOTs with
        /// mobility options off.
        /// </summary>
        private bool TryAlternativeTripCalculations()
        {
            if (_settingsAlternativesMode == null)
            {
                _settingsAlternativesMode = "WalkDuration";
                _tripHelper.RequestTripWithLongerWalks();
                return true;
            }
            else if (_settingsAlternativesMode.Equals("WalkDuration"))
            {
                if (_tripHelper.AreMOTsExcluded())
                {
                    _settingsAlternativesMode = "MOTs";
                    _tripHelper.RequestTripWithAllMOTs();
                    return true;
                }
                else if (_tripHelper.AreMobilityOptionsEnabled())
                {
                    _settingsAlternativesMode = "MobilityRestrictions";
                    _tripHelper.RequestTripWithoutMobilityOptions();
                    return true;
                }
            }
            else if (_settingsAlternativesMode.Equals("MOTs"))
            {
                if (_tripHelper.AreMobilityOptionsEnabled())
                {
                    _settingsAlternativesMode = "MobilityRestrictions";
                    _tripHelper.RequestTripWithoutMobilityOptions();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the index in tripToCompareTo where newTrip starts, or -1 if none matches. In a
        /// vehicle, the destination of the first new leg is matched against leg destinations;
        /// otherwise newTrip's origin is matched against leg origins. Example: planned legs A-B,
        /// B-C, C-D and a new trip from B give offset 1.
        /// </summary>
        private int GetPartialTripOffset(Trip newTrip, Trip tripToCompareTo)
        {
            int offset = -1;
            if (_isInVehicle)
            {
                Odv toFind = newTrip.PartialTrips[0].Destination;
                for (int i = 0; i < tripToCompareTo.PartialTripCount; i++)
                {
                    if (tripToCompareTo.PartialTrips[i].Destination.Equals(toFind))
                    {
                        offset = i;
                        break;
                    }
                }
            }
            else
            {
                Odv toFind = newTrip.Origin;
                for (int i = 0; i < tripToCompareTo.PartialTripCount; i++)
                {
                    if (tripToCompareTo.PartialTrips[i].Origin.Equals(toFind))
                    {
                        offset = i;
                        break;
                    }
                }
            }
            return offset;
        }

        /// <summary>
        /// Returns the index, in tripToCompareTo, of the first aligned leg whose line differs, or
        /// -1. Without an alignment, a trip equal apart from its origin counts as unchanged, and
        /// anything else reports index 0. Example: offset 1, new lines L2, L5 against planned L1,
        /// L2, L3 compares L2 with L2, then L5 with L3, and returns 2.
        /// </summary>
        private int FindIndexOfChangedPartialTrip(Trip newTrip, Trip tripToCompareTo)
        {
            int offset = GetPartialTripOffset(newTrip, tripToCompareTo);
            if (offset == -1)
            {
                if (AreEqualsIgnoringOrigin(newTrip, tripToCompareTo))
                {
                    // the trip is still the same as before despite the different start
                    return -1;
                }
                else
                {
                    // should not happen
                    return 0;
                }
            }
            else
            {
                // Walks both trips together and stops at whichever runs out first, so extra legs
                // on either side are never compared.
                for (int i = 0; (i + offset) < tripToCompareTo.PartialTripCount && i < newTrip.PartialTripCount; i++)
                {
                    PartialTrip newPartialTrip = newTrip.PartialTrips[i];
                    PartialTrip curPartialTrip = tripToCompareTo.PartialTrips[offset + i];

                    if (!newPartialTrip.Line.Equals(curPartialTrip.Line))
                    {
                        return offset + i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Uses the same alignment as FindIndexOfChangedPartialTrip, but a leg also counts as
        /// changed when its realtime origin or destination stamp differs.
        /// </summary>
        private int FindIndexOfPartialTripWithChangedTime(Trip newTrip, Trip tripToCompareTo)
        {
            int offset = GetPartialTripOffset(newTrip, tripToCompareTo);
            if (offset == -1)
            {
                if (AreEqualsIgnoringOrigin(newTrip, tripToCompareTo))
                {
                    // the trip is still the same as before despite the different start
                    return -1;
                }
                else
                {
                    // should not happen
                    return 0;
                }
            }
            else
            {
                for (int i = 0; (i + offset) < tripToCompareTo.PartialTripCount && i < newTrip.PartialTripCount; i++)
                {
                    PartialTrip newPartialTrip = newTrip.PartialTrips[i];
                    PartialTrip curPartialTrip = tripToCompareTo.PartialTrips[offset + i];

                    bool isSameOriginStamp = newPartialTrip.Origin.RealTime == curPartialTrip.Origin.RealTime;
                    bool isSameDestinationStamp = newPartialTrip.Destination.RealTime == curPartialTrip.Destination.RealTime;

                    // In a vehicle, the departure stamp of the first aligned leg is not compared,
                    // so only its line and arrival stamp decide.
                    if (i == 0 && _isInVehicle)
                    {
                        isSameOriginStamp = true;
                    }

                    if (!newPartialTrip.Line.Equals(curPartialTrip.Line) || !isSameOriginStamp || !isSameDestinationStamp)
                    {
                        return offset + i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Picks a backup trip and a guidance trip that match referenceTrip, returning both in that
        /// order or an empty list. For an alternative reference, the reference is the backup and
        /// the first matching trip is the guidance. Otherwise the backup is the first matching trip
        /// with a RealTimeExplanation of 0 or more, and the guidance is another trip whose
        /// AdditionalTripCalculationIndex equals that explanation.
        /// </summary>
        private List<Trip> FindAlternativeTripPair(List<Trip> allTrips, Trip referenceTrip)
        {
            List<Trip> result = new List<Trip>();

            Trip tripBackup = null;
            Trip tripGuidance = null;

            // if we have multiple trips then we look for a backup trip and a guidance trip
            if (referenceTrip.IsAlternativeTrip)
            {
                // the trip will be the backup trip, since it does not have explanations for intermodal changes
                tripBackup = referenceTrip;

                // we will try to find the responding guidance trip
                foreach (Trip t in allTrips)
                {
                    if (AreEqualsIgnoringOrigin(t, referenceTrip))
                    {
                        tripGuidance = t;
                        break;
                    }
                }
            }
            else
            {
                // we will try to find the responding I change and its explanation
                foreach (Trip t in allTrips)
                {
                    // do not overwrite variable if this searching loop was already entered
                    if (t.RealTimeExplanation >= 0 && tripBackup == null && AreEqualsIgnoringOrigin(t, referenceTrip))
                    {
                        tripBackup = t;
                        break;
                    }
                }
                if (tripBackup != null)
                {
                    // we will try to find the responding guidance trip
                    foreach (Trip t in allTrips)
                    {
                        if (t != tripBackup && t.AdditionalTripCalculationIndex == tripBackup.RealTimeExplanation)
                        {
                            tripGuidance = t;
                            break;
                        }
                    }
                }
            }


            // Reached only when there is no backup at all; then one matching trip fills both
            // slots. If a backup exists but no guidance, the list stays empty.
            if (tripBackup == null)
            {
                // if we still found no trip with explanation, we just take the first
                foreach (Trip t in allTrips)
                {
                    if (AreEqualsIgnoringOrigin(t, referenceTrip))
                    {
                        tripBackup = t;
                        tripGuidance = t;
                        break;
                    }
                }
            }

            if (tripBackup != null && tripGuidance != null)
            {
                result.Add(tripBackup);
                result.Add(tripGuidance);
            }

            return result;
        }

        /// <summary>
        /// Records when the event index changed, then schedules with no delay, which also cancels
        /// any pending wait.
        /// </summary>
        public override void SetCurrentTripEventIndex(int newIndex, int newChildIndex)
        {
            base.SetCurrentTripEventIndex(newIndex, newChildIndex);
            _lastTimeTripEventUpdated = DateTimeHelper.Now();

            // Start new check ASAP
            ScheduleCheck(0);
        }

        /// <summary>
        /// Drives the check loop: each running StartCheck ends by calling back here, so every check
        /// schedules the next. Cancelling the old token makes the earlier await throw
        /// TaskCanceledException, which ends that call quietly. The delay is in milliseconds, and
        /// the log shows whole seconds; for example, 30000 prints 30s.
        /// </summary>
        private async void ScheduleCheck(int delay)
        {
            // Wait for previously scheduled check to end
            if (_waitCancellation != null) _waitCancellation.Cancel();

            // if navigation has been stopped, don't schedule new checks
            if (!_isRunning) return;

            // Schedule next check
            _waitCancellation = new CancellationTokenSource();
            try
            {
                EvletroLogger.d(LOG_TAG + "Scheduling check in " + (delay / 1000) + "s...");
                await Task.Delay(delay, _waitCancellation.Token);
                StartCheck();
            }
            catch (TaskCanceledException)
            {
                EvletroLogger.d(LOG_TAG + "Realtime check wait cancelled.");
                return;
            }
        }

        /// <summary>
        /// Keeps the existing tracking ID when resuming, so all requests of one navigation share
        /// the guid parameter. Then it checks at once.
        /// </summary>
        public override async void Start(bool isNewNavigation = true)
        {
            _isRunning = true;
            if (isNewNavigation || TrackingBundleID == Guid.Empty)
            {
                TrackingBundleID = Guid.NewGuid();
            }

            StartCheck();
        }

        /// <summary>
        /// Builds a fixed set of request parameters and adds the tracking ID as guid only when one
        /// is set. The result arrives later through the listener callbacks.
        /// </summary>
        protected void StartTripRequest(Odv origin, long time)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.AddOrReplace("noAlt", "1");
            parameters.AddOrReplace("calcOneDirection", "1");

            parameters.AddOrReplace("trITArrMOTvalue101", "0");
            parameters.AddOrReplace("trITDepMOTvalue101", "0");

            parameters.AddOrReplace("bikeTakeAlong", "0");

            if (TrackingBundleID != Guid.Empty)
            {
                parameters.AddOrReplace("guid", TrackingBundleID.ToString());
            }

            List<string> requiredAttributes = new List<string>();
            requiredAttributes.Add("realDesc");

            _tripHelper.RequestTrips(origin, _destination, time, false, null, 1, null, null, parameters, requiredAttributes, false);
        }

        /// <summary>
        /// Chooses a check for the current trip event. Nothing is requested, only a 60 s recheck,
        /// when the event has no partial trip (negative index) or when no ENTER_VEHICLE or
        /// EXIT_VEHICLE event remains from here to the end. Boarding checks repeat every 30 s and
        /// all others every 60 s; actions other than the three handled here only reschedule.
        /// </summary>
        private void StartCheck()
        {
            if (!_isRunning) return;

            TripEvent current = _tripEvents[_currentTripEventIndex];
            int ptIndex = current.PartialTripIndex;
            bool containsVehicleTripEvent = false;
            for (int j = _currentTripEventIndex; j < _tripEvents.Count; j++)
            {
                if (_tripEvents[j].CurrentAction == TripEvent.Action.ENTER_VEHICLE
                    || _tripEvents[j].CurrentAction == TripEvent.Action.EXIT_VEHICLE)
                {
                    containsVehicleTripEvent = true;
                    break;
                }
            }

            EvletroLogger.d(LOG_TAG + "Starting realtime check");

            // Don't check if current PT is starting or arrived
            // Don't check if it is an morning walk arrive event
            if (ptIndex < 0 || !containsVehicleTripEvent)
            {
                // Regular check in 60s
                ScheduleCheck(60 * 1000);
                return;
            }

            // Each new check restarts the relaxation sequence from its first step.
            _settingsAlternativesMode = null;

            if (current.CurrentAction == TripEvent.Action.ENTER_VEHICLE)
            {
                StartEnterVehicleCheck(current, ptIndex);
                ScheduleCheck(30 * 1000);
                return;
            }
            else if (current.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
            {
                StartExitVehicleCheck(current, ptIndex);
            }
            else if (current.CurrentAction == TripEvent.Action.WALK_ARRIVE)
            {
                StartWalkArriveCheck(current, ptIndex);
            }
            ScheduleCheck(60 * 1000);
        }

        /// <summary>
        /// Skips while the planned boarding time lies less than two minutes in the past. With the
        /// event at T, now T+60 s gives timeDiff -60000 and no request, while now T+180 s gives
        /// -180000 and a request; a future time also requests. The request starts at the leg's
        /// origin, rebuilt as a stop by global ID with the original level when that ID is known.
        /// </summary>
        protected void StartEnterVehicleCheck(TripEvent current, int ptIndex)
        {
            long timeDiff = current.Time - DateTimeHelper.Now();
            if (timeDiff < 0 && timeDiff > -2 * 60 * 1000)
            {
                EvletroLogger.d(LOG_TAG + "Skipping realtime check, in order to allow for enter vehicle tolerance.");
                return;
            }

            EvletroLogger.d(LOG_TAG + "Starting realtime check for ENTER_VEHICLE...");

            long currentTime = DateTimeHelper.Now();

            PartialTrip pt = _trip.PartialTrips[ptIndex];
            Odv origin;
            if (pt.Origin.AdditionalStopInfo != null && pt.Origin.AdditionalStopInfo.PointGlobalId != null)
            {
                origin = new Odv();
                origin.Type = "stop";
                origin.Id = pt.Origin.AdditionalStopInfo.PointGlobalId;
                origin.Level = pt.Origin.Level;
            }
            else
            {
                origin = pt.Origin;
            }

            StartTripRequest(origin, currentTime);

        }

        /// <summary>
        /// Applies the same two-minute tolerance. _isInVehicle is set even when no request follows.
        /// A request from the trip itself (line ID and trip code) is sent only when a last
        /// unsnapped position exists and is more than five minutes old; with no position, nothing
        /// is sent.
        /// </summary>
        protected void StartExitVehicleCheck(TripEvent current, int ptIndex)
        {
            long timeDiff = current.Time - DateTimeHelper.Now();
            if (timeDiff < 0 && timeDiff > -2 * 60 * 1000)
            {
                EvletroLogger.d(LOG_TAG + "Skipping realtime check, in order to allow for exit vehicle tolerance.");
                return;
            }

            EvletroLogger.d(LOG_TAG + "Starting realtime check for EXIT_VEHICLE...");

            long currentTime = DateTimeHelper.Now();

            PartialTrip pt = _trip.PartialTrips[ptIndex];

            _isInVehicle = true;

            //Check last gps-position: get real origin or trip code
            if (NavigationLocationManager.LastUnsnappedDeterminedPosition != null
                && (DateTimeHelper.Now() - NavigationLocationManager.LastUnsnappedDeterminedPosition.TimeStamp) > 5 * 60 * 1000)
            {
                //do new trip calculation with trip code
                Odv origin = new Odv();
                origin.SetAsTrip(current.Line.EfaLineID, pt.TripCode);
                StartTripRequest(origin, currentTime);
            }
        }

        /// <summary>
        /// Acts only when the planned arrival is more than 60 s past and a position less than 60 s
        /// old exists. The request then starts at that position, converted for the event's map, at
        /// the position's own timestamp rather than now.
        /// </summary>
        protected void StartWalkArriveCheck(TripEvent current, int ptIndex)
        {
            Odv curLoc = null;
            long locationUpdateTime = DateTimeHelper.Now();

            PartialTrip pt = _trip.PartialTrips[ptIndex];

            _isInVehicle = false;
            bool isPossiblyLate = current.Time + 60 * 1000 < locationUpdateTime;

            if (isPossiblyLate)
            {
                EvletroLogger.d(LOG_TAG + "Starting realtime check for WALK_ARRIVE...");

                //do new trip calculation with coordinate
                if (NavigationLocationManager.LastUnsnappedDeterminedPosition != null
                    && (DateTimeHelper.Now() - NavigationLocationManager.LastUnsnappedDeterminedPosition.TimeStamp) < 60 * 1000)
                {
                    curLoc = NavigationLocationManager.LastUnsnappedDeterminedPosition.GetAsCoordinateType(current.Location.MapName);
                    locationUpdateTime = NavigationLocationManager.LastUnsnappedDeterminedPosition.TimeStamp;

                    StartTripRequest(curLoc, locationUpdateTime);
                }
            }
        }

        /// <summary>
        /// The tracking ID is cleared only when navigation ended, so a later Start(false) keeps it.
        /// Clearing _isRunning stops the loop at its next ScheduleCheck or StartCheck.
        /// </summary>
        public override void Stop(bool navigationEnded, bool resetTracking)
        {
            base.Stop(navigationEnded, false);

            if (navigationEnded)
            {
                TrackingBundleID = Guid.Empty;
            }

            _isRunning = false;
        }

        /// <summary>
        /// Compares legs pairwise by destination, line and planned (not realtime) times, so delays
        /// alone leave two trips equal. The first leg's origin is skipped, so a trip requested from
        /// the current position can still match the planned one. Leg counts must agree.
        /// </summary>
        private bool AreEqualsIgnoringOrigin(Trip trip1, Trip trip2)
        {
            if (trip1.PartialTripCount != trip2.PartialTripCount) return false;

            for (int i = 0; i < trip1.PartialTripCount; i++)
            {
                PartialTrip pt1 = trip1.PartialTrips[i];
                PartialTrip pt2 = trip2.PartialTrips[i];

                if (i > 0 && !pt1.Origin.Equals(pt2.Origin)) return false;
                if (i > 0 && pt1.Origin.PlannedTime != pt2.Origin.PlannedTime) return false;

                if (!pt1.Destination.Equals(pt2.Destination)) return false;
                if (pt1.Destination.PlannedTime != pt2.Destination.PlannedTime) return false;

                if (!pt1.Line.Equals(pt2.Line)) return false;
            }
            return true;
        }

    }
}
