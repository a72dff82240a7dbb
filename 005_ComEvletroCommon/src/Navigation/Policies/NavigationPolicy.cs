/*
 * Holds the shared state of a navigation policy: the current trip, its event list, the active
 * event and child indexes, a status record and the delegate through which actions are reported.
 * Subclasses supply event handling and the step that makes an event current. The base class adds
 * two jump helpers. Each first scans CurrentTripEvents for a target index, then passes the result
 * to SetNewTripEvent with Information severity and flags reset. CurrentTripEvents must be assigned
 * before either helper runs, because both read its Count.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Navigation.Policies {

    /// <summary>
    /// Describes the live navigation situation; every bool flag starts false except
    /// isRealtimeAvailable, which starts true.
    /// </summary>
    public class NavigationStatus {
        public bool IsLocationAvailable = false;
        public bool IsOffRoute = false;
        public bool IsWalkDelayed = false;
        public bool SituationUnknown = false;
        public bool UserKnowsBetter = false;
        public ManualConfirmationReason UserKnowsBetterReason;

        public long AssumeOffRouteSince = Int64.MaxValue;

        public bool isRealtimeAvailable = true;
    }

	public abstract class NavigationPolicy {

		public delegate void OnPolicyActionTriggeredDelegate(NavigationPolicyActionArgs action);

        public abstract void HandleNavigationEvent(NavigationEventArgs args);

		///<summary>
		/// Exists only for few (and static!) use-cases, where it is sensible
		/// both the MotionStatePolicy sensorMin-checkup as well as external usage.
		///</summary>
		protected abstract void SetNewTripEvent(int childIx, TripEvent next, NavigationEventSeverity severity, bool resetFlags = true);

        public Trip CurrentTrip { get; set; }

        public int CurrentTripEventIndex { get; set; }

        public int CurrentTripEventChildIndex { get; set; }

        public List<TripEvent> CurrentTripEvents { get; set; }

        public NavigationStatus Status { get; set; }

        public OnPolicyActionTriggeredDelegate OnPolicyActionTriggered { get; set; }

        /// <summary>
        /// Creates a fresh status record so Status can be read right after construction.
        /// </summary>
        public NavigationPolicy() {
            Status = new NavigationStatus();
        }

        /// <summary>
        /// Skips leading STARTING_AT events; when no event qualifies it logs an error and leaves
        /// the current event unchanged.
        /// </summary>
        public void ForceFirstRealTripEvent() {
            (int tripEventIx, int tripEventChildIx) = FirstRealTripEventIndex();
            if(tripEventIx == -1) {
                EvletroLogger.e("Navigation: Could not determine first real tripevent");
                return;
            }
            TripEvent te = CurrentTripEvents[tripEventIx];
            SetNewTripEvent(tripEventChildIx, te, NavigationEventSeverity.Information, true);
        }

        /// <summary>
        /// Returns the first event whose action is not STARTING_AT. The child index is 0 when that
        /// event has children and is not ENTER_VEHICLE, otherwise -1. Example: actions
        /// [STARTING_AT, STARTING_AT, X with three children] give (2, 0), and give (2, -1) if X is
        /// ENTER_VEHICLE. An empty list, or one holding only STARTING_AT events, gives (-1, -1).
        /// </summary>
        public (int tripEventIx, int tripEventChildIx) FirstRealTripEventIndex() {
            for ( int i=0; i < CurrentTripEvents.Count; i++) {
                if( CurrentTripEvents[i].CurrentAction != TripEvent.Action.STARTING_AT) {
                    TripEvent te = CurrentTripEvents[i];
                    int childIx = -1;
                    if( te.CurrentAction != TripEvent.Action.ENTER_VEHICLE &&
                        te.HasChildEvents() && childIx == -1) {
                        childIx = 0;
                    }
                    return (tripEventIx: i, tripEventChildIx: childIx);
                }
            }
            return (-1,-1);
        }

        /// <summary>
        /// Makes the first EXIT_VEHICLE event current, so navigation begins as if already aboard;
        /// logs and does nothing when the trip has none.
        /// </summary>
        public void ForceStartInsideVehicle() {
            (int vehicleIndex, int childVehicleIndex) = StartInsideVehicleIndex();
            if(vehicleIndex == -1) {
                EvletroLogger.e("Navigation: Could not determine start inside vehicle tripevent");
                return;
            }
            TripEvent te = CurrentTripEvents[vehicleIndex];
            SetNewTripEvent(childVehicleIndex, te, NavigationEventSeverity.Information, true);
        }

        /// <summary>
        /// Finds the first EXIT_VEHICLE event, with child index 0 if it has children and -1
        /// otherwise; gives (-1, -1) when there is none.
        /// </summary>
        public (int tripEventIx, int tripEventChildIx) StartInsideVehicleIndex() {
            for ( int i=0; i < CurrentTripEvents.Count; i++) {
                if( CurrentTripEvents[i].CurrentAction == TripEvent.Action.EXIT_VEHICLE) {
                    TripEvent te = CurrentTripEvents[i];
                    int childIx = -1;
                    if( te.CurrentAction != TripEvent.Action.ENTER_VEHICLE &&
                        te.HasChildEvents() && childIx == -1) {
                        childIx = 0;
                    }
                    return (tripEventIx: i, tripEventChildIx: childIx);
                }
            }
            return (-1,-1);
        }

    }
}
