using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;

namespace Com.Evletro.Common.Navigation.Policies {

	/// <summary>
	/// Guidance for a trip by bike: there are no vehicles to board, so the steps follow the
	/// position (and the user's own choices) only. Trip changes are passed on unless the user is
	/// off the route.
	/// </summary>
	public partial class CyclePolicy {

		private readonly object _handleEventLock = new object();

		public override void HandleNavigationEvent(NavigationEventArgs args) {
			lock (_handleEventLock) {
				if (args is LocationStatusEventArgs ls) {
					Status.IsLocationAvailable = ls.LocationAvailable;
					// Without a location an off-route state cannot be kept up to date.
					if (!Status.IsLocationAvailable) Status.IsOffRoute = false;
					Invoke(new LocationStatusActionArgs { LocationAvailable = Status.IsLocationAvailable });
				}

				if (args is RealtimeStatusEventArgs rs) {
					Status.isRealtimeAvailable = rs.RealtimeAvailable;
					Invoke(new RealtimeStatusActionArgs { RealtimeAvailable = Status.isRealtimeAvailable });
				}

				if (args is TripNeedsChangesEventArgs tc && !Status.IsOffRoute) {
					Invoke(new TripNeedsChangesActionArgs {
						CurrentTrip = tc.CurrentTrip,
						NewTrip = tc.NewTrip,
						IndexOfFirstPartialTripThatChanged = tc.IndexOfFirstPartialTripThatChanged,
						TripAlternativeCalculationMode = tc.TripAlternativeCalculationMode
					});
				}

				if (args is TripNotFeasibleAnymoreEventArgs tna) {
					Invoke(new TripNotFeasibleAnymoreActionArgs {
						CurrentTrip = tna.CurrentTrip,
						CurrentStatePartialTrip = tna.CurrentStatePartialTrip,
						PartialTripToBlame = tna.PartialTripToBlame,
						ImpossiblePartialTrip = tna.ImpossiblePartialTrip
					});
				}

				if (args is UpdateOnCurrentTripEventArgs ut) {
					HandleUpdateOnCurrentTrip(ut);
				}
			}
		}

		/// <summary>
		/// An approaching step is announced; a reached step ("now") moves on to the next child
		/// step, or past the last child to the next event. The user's own choice is taken as it is.
		/// </summary>
		private void HandleUpdateOnCurrentTrip(UpdateOnCurrentTripEventArgs args) {
			if (args.TripEvent == null || CurrentTripEvents == null) return;

			if (args.Type == UpdateOnCurrentTripEventArgs.TripEventSuggestionType.Soon) {
				var approaching = new ApproachingTripEventActionArgs(NavigationEventSeverity.Change);
				approaching.NewTripEvent = args.TripEvent;
				approaching.ChildEventIndex = args.ChildEventIndex;
				Invoke(approaching);
				return;
			}

			if (args.SourceType == NavigationEventSource.UserInputObserver) {
				SetNewTripEvent(args.ChildEventIndex, args.TripEvent, NavigationEventSeverity.Change, true);
				return;
			}

			int idx = CurrentTripEvents.IndexOf(args.TripEvent);
			if (idx < 0) return;

			TripEvent current = CurrentTripEvents[idx];
			if (args.ChildEventIndex > -1 && current.ChildEvents != null && args.ChildEventIndex < current.ChildEvents.Count - 1) {
				// Next turn of the same stretch; off-route state is kept.
				SetNewTripEvent(args.ChildEventIndex + 1, current, NavigationEventSeverity.Change, false);
				return;
			}

			// The arrival is the last event and is never moved past.
			if (idx >= CurrentTripEvents.Count - 1) return;

			TripEvent next = CurrentTripEvents[idx + 1];
			int childIx = next.HasChildEvents() ? 0 : -1;
			SetNewTripEvent(childIx, next, NavigationEventSeverity.Change, true);
		}

		protected override void SetNewTripEvent(int childIx, TripEvent next, NavigationEventSeverity severity, bool resetFlags = true) {
			CurrentTripEventIndex = CurrentTripEvents?.IndexOf(next) ?? -1;
			CurrentTripEventChildIndex = childIx;

			if (resetFlags) {
				Status.IsOffRoute = false;
				Status.SituationUnknown = false;
				Status.IsWalkDelayed = false;
				Status.UserKnowsBetter = false;
				Status.AssumeOffRouteSince = long.MaxValue;
			}

			var args = new NewTripEventActionArgs(severity);
			args.NewTripEvent = next;
			args.ChildEventIndex = childIx;
			Invoke(args);
		}

		private void Invoke(NavigationPolicyActionArgs args) {
			OnPolicyActionTriggered?.Invoke(args);
		}
	}
}
