/*
 * Defines the payloads a navigation policy sends through its action delegate, each deriving from a
 * base that carries only a severity. Most subclasses fix the severity in their constructor:
 * Information for location, realtime, vehicle and walk-delay updates, Change for off-route and
 * trip changes, and CriticalChange for infeasible or better trips. The approaching, new-event and
 * manual-confirmation payloads take the severity from the caller. The ToString overrides build log
 * text from the class name plus the payload. Several call ToString directly on their properties,
 * so those properties must be set before logging.
 */
using System;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Navigation.Policies {
    /// <summary>
    /// Base payload whose Severity is the only shared field; its public setter lets it change after
    /// construction.
    /// </summary>
    public class NavigationPolicyActionArgs : EventArgs {
        public NavigationEventSeverity Severity { get; set; }

        public NavigationPolicyActionArgs(NavigationEventSeverity severity) {
            Severity = severity;
        }
    }

    public class ApproachingTripEventActionArgs : NavigationPolicyActionArgs {
        public  TripEvent NewTripEvent { get; set; }
        /// <summary>
        /// Defaults to 0 like any int, so it points at the first child unless it is set to -1.
        /// </summary>
        public  int ChildEventIndex { get; set; }

        public ApproachingTripEventActionArgs(NavigationEventSeverity severity) : base(severity) { }
    }

    public class NewTripEventActionArgs : NavigationPolicyActionArgs {
        public  TripEvent NewTripEvent { get; set; }
        public  int ChildEventIndex { get; set; }

        public NewTripEventActionArgs(NavigationEventSeverity severity) : base(severity) { }

        /// <summary>
        /// Describes the child at ChildEventIndex, or the parent itself when the index is -1.
        /// Because the index defaults to 0, a sender that means the parent must set -1 explicitly.
        /// Example: index 2 prints the time and text of ChildEvents[2], and an index outside
        /// ChildEvents throws.
        /// </summary>
        public override string ToString() {
            TripEvent te = NewTripEvent;
            if( ChildEventIndex != -1 ) {
                te = NewTripEvent.ChildEvents[ChildEventIndex];
            }
            return this.GetType().Name + ": " 
                + $"{DateTimeHelper.GetTimeString(te.Time)}: {te.ToString()}";
        }
    }
    public class ManualConfirmationRequiredActionArgs : NavigationPolicyActionArgs {
        public ManualConfirmationReason Reason { get; set; } 
        public  TripEvent CurrentTripEvent { get; set; }

        public ManualConfirmationRequiredActionArgs(NavigationEventSeverity severity) : base(severity) {
            // Reason stays UNKNOWN unless the sender assigns another one.
            Reason = ManualConfirmationReason.UNKNOWN;
        }

        /// <summary>
        /// CurrentTripEvent must be non-null here, since ToString is called on it directly.
        /// </summary>
        public override string ToString() {
            return this.GetType().Name + ": reason: " + Reason.ToString() 
                + " tripEvent: " + CurrentTripEvent.ToString();
        }
    }

    public class LocationStatusActionArgs : NavigationPolicyActionArgs {
        public bool LocationAvailable { get; set; }

        /// <summary>
        /// Severity is fixed at Information; LocationAvailable stays false until assigned.
        /// </summary>
        public LocationStatusActionArgs() : base(NavigationEventSeverity.Information) {
        }
        public override string ToString() {
            return this.GetType().Name + ": " + LocationAvailable.ToString();
        }

    }

    public class RealtimeStatusActionArgs : NavigationPolicyActionArgs {
        public bool RealtimeAvailable { get; set; }

        /// <summary>
        /// Severity is fixed at Information; RealtimeAvailable stays false until assigned.
        /// </summary>
        public RealtimeStatusActionArgs() : base(NavigationEventSeverity.Information) {

        }

        public override string ToString() {
            return this.GetType().Name + ": " + RealtimeAvailable.ToString();
        }
    }

    public class OffRouteActionArgs : NavigationPolicyActionArgs {
        public PartialTrip AffectedPartialTrip { get; set; }
        public bool IsOffRoute { get; set; }
        
        /// <summary>
        /// Severity is Change both when entering and when leaving the off-route state, so only
        /// IsOffRoute tells the two apart.
        /// </summary>
        public OffRouteActionArgs(bool isOffRoute) : base(NavigationEventSeverity.Change) {
            IsOffRoute = isOffRoute;
        }

        /// <summary>
        /// AffectedPartialTrip must be non-null here, because its ToString is called directly.
        /// </summary>
        public override string ToString() {
            return this.GetType().Name + ": " + ( IsOffRoute ?  "off-route" : " not-off-route") 
                + " partialTrip: " + AffectedPartialTrip.ToString();
        }
    }


    /// <summary>
    /// Signalling that the current trip can no longer be made.
    /// Done like this
    /// so the listener need not to iterate through a multitude of partialtrips.
    /// Includes CurrentStatePartialTrip, the partialTrip that
    /// corresponds to the state where self-placement no longer appears possible.
    /// </summary>
    public class TripNotFeasibleAnymoreActionArgs : NavigationPolicyActionArgs {
        public  Trip CurrentTrip { get; set; }
        public  PartialTrip PartialTripToBlame { get; set; }
        public  PartialTrip CurrentStatePartialTrip { get; set; }
        public  PartialTrip ImpossiblePartialTrip { get; set; }
        public long InterchangeDuration { get; set; }

        /// <summary>
        /// Built with CriticalChange severity; the sender must fill in the trip, the three partial
        /// trips and InterchangeDuration.
        /// </summary>
        public TripNotFeasibleAnymoreActionArgs() : base(NavigationEventSeverity.CriticalChange) { }

        public override string ToString() {
            return this.GetType().Name + ": "
                + "\nTRIP:\n"  + CurrentTrip.ToDetailedString();
        }
    }

    public class BetterTripFoundActionArgs : NavigationPolicyActionArgs {
        public  Trip CurrentTrip { get; set; }
        public  Trip NewTrip { get; set; }
        public string TripAlternativeCalculationMode { get; set; }

        /// <summary>
        /// Built with CriticalChange severity, one step above the Change severity used for
        /// TripNeedsChanges.
        /// </summary>
        public BetterTripFoundActionArgs() : base(NavigationEventSeverity.CriticalChange) { }

        public override string ToString() {
            return this.GetType().Name + ": "
                + "\nOLD:\n" + CurrentTrip.ToDetailedString()
                + "\nNEW:\n" + NewTrip.ToDetailedString();
        }
    }

    public class TripNeedsChangesActionArgs : NavigationPolicyActionArgs {
        public  Trip NewTrip { get; set; }
        public  Trip CurrentTrip { get; set; }
        /// <summary>
        /// Index of the first changed partialTrip of the new trip into
        /// the current partialtrip list. If only parts at the tail
        /// were changed, simply replace the partialtrip from the index
        /// onwards. Else, replace the entire currentPartialTrips with
        /// the newPartialTrips.
        /// </summary>
        public  int IndexOfFirstPartialTripThatChanged { get; set; }
        public string TripAlternativeCalculationMode { get; set; }

        public TripNeedsChangesActionArgs() : base(NavigationEventSeverity.Change) { }

        /// <summary>
        /// Logs the old trip, the new trip and the changed index, so a reader can see where the
        /// replacement starts.
        /// </summary>
        public override string ToString() {
            return this.GetType().Name + ": "
                + "\nOLD:\n" + CurrentTrip.ToDetailedString()
                + "\nNEW:\n" + NewTrip.ToDetailedString()
                + "\nPTINDEX: " + IndexOfFirstPartialTripThatChanged.ToString();
        }
    }

    public class VehiclesUpdatedActionArgs : NavigationPolicyActionArgs {
        /// <summary>
        /// Readonly keeps the list reference fixed after construction. Only the reference is
        /// stored, so changes the sender makes to the list later show through.
        /// </summary>
        public readonly System.Collections.Generic.IReadOnlyList<NavigationVehicle> Vehicles;

        public VehiclesUpdatedActionArgs(System.Collections.Generic.IReadOnlyList<NavigationVehicle> vehicles) : base(NavigationEventSeverity.Information) {
			Vehicles = vehicles;
		}

        
        /// <summary>
        /// A null or empty list prints "vehicles=[]" because concatenating null adds nothing.
        /// Otherwise the vehicles' ToString results are joined with ", "; for example, two vehicles
        /// A and B give "vehicles=[A, B]".
        /// </summary>
        public override string ToString() {
            return this.GetType().Name + ":  vehicles=[" 
                    + ( ( Vehicles != null && Vehicles.Count > 0) ? (string.Join(", ", Vehicles?.Select<NavigationVehicle, string>((NavigationVehicle i) => i.ToString()))) : null )
                    + "]";
        }
	}

	/// <summary>
	/// Let's the state know that the user is now navigating a delay
	/// originating from a walking trip part - this is not such a big change,
	/// but e.g. for passive pedestrian apps pretty important.
	/// </summary>
	public class WalkDelayActionArgs : NavigationPolicyActionArgs {
		/// <summary>
		/// Severity is Information, lower than the Change severity that TripNeedsChanges carries
		/// for a replanned trip.
		/// </summary>
		public int IndexOfFirstPartialTripDelayed { get; set; }
        public WalkDelayActionArgs() : base(NavigationEventSeverity.Information) { }

        public override string ToString() {
            return this.GetType().Name + ": indexOfPartialTripDelayed=" + IndexOfFirstPartialTripDelayed.ToString();
        }
    }


}
