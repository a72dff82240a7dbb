using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Policies;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Navigation.Util
{
	/// <summary>
	/// Builds the texts the navigation shows and speaks. Every text is an I18n template whose
	/// placeholders (-line-, -towards-, -stop-, -distance-, -time-, -destination-) are filled from
	/// the trip event or trip; a placeholder without a value is replaced by an empty string.
	/// </summary>
	public static class NavigationUITextHelper
	{
		/// <summary>
		/// Child index that asks for the announcement spoken before the first step inside a vehicle.
		/// </summary>
		public const int ANNOUNCEMENT_INDEX = -99;

		#region instruction lines

		/// <summary>
		/// The one-line instruction for the event, or for its child event at childIndex when the
		/// event has one there. ANNOUNCEMENT_INDEX and other negative indexes describe the event
		/// itself. With includeTime the planned time of a vehicle change is put in front.
		/// </summary>
		public static string GetVisualInfoLine(TripEvent tripEvent, int childIndex, bool includeTime)
		{
			if (tripEvent == null)
			{
				return string.Empty;
			}

			TripEvent shownEvent = tripEvent;
			if (childIndex >= 0 && tripEvent.ChildEvents != null && childIndex < tripEvent.ChildEvents.Count)
			{
				shownEvent = tripEvent.ChildEvents[childIndex];
			}

			string text;
			if (TripEvent.IsEnterEvent(shownEvent))
			{
				text = Fill(Template("Navigation_EnterVehicle"), shownEvent);
			}
			else if (TripEvent.IsExitEvent(shownEvent))
			{
				text = Fill(Template("Navigation_ExitVehicle"), shownEvent);
			}
			else if (TripEvent.IsReachedDestination(shownEvent))
			{
				text = Fill(Template("Navigation_ReachedDestination"), shownEvent);
			}
			else if (TripEvent.IsPassedStop(shownEvent))
			{
				text = Fill(Template("Navigation_PassStop"), shownEvent);
			}
			else if (shownEvent.CurrentAction == TripEvent.Action.WALK || shownEvent.CurrentAction == TripEvent.Action.WALK_PT)
			{
				text = Fill(Template("Navigation_Walk"), shownEvent);
			}
			else
			{
				// Turn instructions and all other actions: the action text, followed by the place.
				text = shownEvent.ActionText;
				if (!string.IsNullOrEmpty(shownEvent.LocationText))
				{
					text += " " + shownEvent.LocationText;
				}
			}

			if (includeTime && (TripEvent.IsEnterEvent(shownEvent) || TripEvent.IsExitEvent(shownEvent)) && shownEvent.Time > 0)
			{
				text = DateTimeHelper.GetTimeString(shownEvent.Time) + " " + text;
			}
			return text.Trim();
		}

		/// <summary>
		/// The turn instruction of a walk. A known distance in metres is put in front
		/// ("In 50 m: turn left"); without one only the instruction is given.
		/// </summary>
		public static string GetWalkInstructionString(TripEvent tripEvent, string distance)
		{
			if (tripEvent == null)
			{
				return string.Empty;
			}

			string instruction = tripEvent.ActionText;
			if (!string.IsNullOrEmpty(tripEvent.LocationText))
			{
				instruction += " " + tripEvent.LocationText;
			}

			if (string.IsNullOrEmpty(distance))
			{
				return instruction.Trim();
			}
			return Template("Navigation_WalkInstructionWithDistance")
				.Replace("-distance-", I18n.I18n.TranslateNumbers(distance))
				.Replace("-instruction-", instruction.Trim());
		}

		#endregion

		#region dialog texts

		/// <summary>
		/// The text for the event coming up next. ANNOUNCEMENT_INDEX gives the announcement before
		/// the first step inside a vehicle (line and where to get off); other indexes give the
		/// instruction line of the event or its child.
		/// </summary>
		public static string GetApproachingTripEventText(TripEvent tripEvent, int childIndex = -1)
		{
			if (tripEvent == null)
			{
				return string.Empty;
			}
			if (childIndex == ANNOUNCEMENT_INDEX)
			{
				return Fill(Template("Navigation_RideAnnouncement"), tripEvent);
			}
			return Fill(Template("Navigation_Approaching"), tripEvent)
				.Replace("-instruction-", GetVisualInfoLine(tripEvent, childIndex, false));
		}

		public static string GetAskForDidYouEnterVehicleText(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_AskDidYouEnterVehicle"), tripEvent);
		}

		/// <summary>
		/// Asks whether the event was done: entering or leaving the vehicle, or reaching the place
		/// of any other event.
		/// </summary>
		public static string GetAskForTripEventCompletionText(TripEvent tripEvent)
		{
			if (TripEvent.IsEnterEvent(tripEvent))
			{
				return GetAskForDidYouEnterVehicleText(tripEvent);
			}
			if (TripEvent.IsExitEvent(tripEvent))
			{
				return Fill(Template("Navigation_AskDidYouExitVehicle"), tripEvent);
			}
			return Fill(Template("Navigation_AskDidYouReach"), tripEvent);
		}

		/// <summary>
		/// Tells that the trip changed; names the first changed part's line when there is one.
		/// </summary>
		public static string GetTripNeedsChangedText(TripNeedsChangesActionArgs args)
		{
			PartialTrip changed = null;
			if (args?.NewTrip != null && args.IndexOfFirstPartialTripThatChanged >= 0 && args.IndexOfFirstPartialTripThatChanged < args.NewTrip.PartialTripCount)
			{
				changed = args.NewTrip.GetPartialTripAt(args.IndexOfFirstPartialTripThatChanged);
			}
			if (changed == null)
			{
				return Template("Navigation_TripChanged");
			}
			return FillPartialTrip(Template("Navigation_TripChangedAt"), changed);
		}

		public static string GetOffRouteText(OffRouteActionArgs args)
		{
			if (args != null && !args.IsOffRoute)
			{
				return Template("Navigation_BackOnRoute");
			}
			return Template("Navigation_OffRoute");
		}

		/// <summary>
		/// Tells that the trip cannot be done any more, naming the part to blame when it is known.
		/// </summary>
		public static string GetTripNotFeasibleText(TripNotFeasibleAnymoreActionArgs args)
		{
			PartialTrip blamed = args?.PartialTripToBlame ?? args?.ImpossiblePartialTrip;
			if (blamed == null)
			{
				return Template("Navigation_TripNotFeasible");
			}
			return FillPartialTrip(Template("Navigation_TripNotFeasibleAt"), blamed);
		}

		public static string GetWalkDelayedText()
		{
			return Template("Navigation_WalkDelayed");
		}

		/// <summary>
		/// Tells that a better trip was found, with the minutes it arrives earlier when the new
		/// trip arrives before the current one.
		/// </summary>
		public static string GetBetterTripFoundText(Trip currentTrip, Trip newTrip)
		{
			long currentArrival = ArrivalTime(currentTrip);
			long newArrival = ArrivalTime(newTrip);
			if (currentArrival > 0 && newArrival > 0 && newArrival < currentArrival)
			{
				long minutes = (currentArrival - newArrival) / DateTimeHelper.MS_PER_MIN;
				return Template("Navigation_BetterTripFoundEarlier")
					.Replace("-minutes-", I18n.I18n.TranslateNumbers(minutes.ToString()))
					.Replace("-time-", DateTimeHelper.GetTimeString(newArrival));
			}
			return Template("Navigation_BetterTripFound");
		}

		public static string GetHowCanIHelpYouText()
		{
			return Template("Navigation_HowCanIHelpYou");
		}

		public static string GetReachedIntermediateDestinationText(Trip trip)
		{
			return Template("Navigation_ReachedIntermediateDestination")
				.Replace("-destination-", trip?.Destination?.Name ?? string.Empty);
		}

		public static string GetReachedDestinationText(Trip trip)
		{
			return Template("Navigation_ReachedDestinationText")
				.Replace("-destination-", trip?.Destination?.Name ?? string.Empty);
		}

		public static string GetNavigationStartDialog()
		{
			return Template("Navigation_StartDialog");
		}

		#endregion

		#region answer labels

		public static string GetUserEnteredAnotherVehicle(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_EnteredAnotherVehicle"), tripEvent);
		}

		public static string GetUserSamePlaceText(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_SamePlace"), tripEvent);
		}

		public static string GetUserFinishedFootwalkText(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_FinishedFootwalk"), tripEvent);
		}

		public static string GetUserStayedInVehicleText(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_StayedInVehicle"), tripEvent);
		}

		public static string GetUserEnteredVehicleText(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_EnteredVehicle"), tripEvent);
		}

		public static string GetUserEnteredAnotherVehicleText(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_EnteredAnotherVehicleText"), tripEvent);
		}

		public static string GetUserExitVehicleText(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_ExitVehicle"), tripEvent);
		}

		public static string GetUserAnotherPlaceText(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_AnotherPlace"), tripEvent);
		}

		public static string GetUserDidNotEnterVehicle(TripEvent tripEvent)
		{
			return Fill(Template("Navigation_Answer_DidNotEnterVehicle"), tripEvent);
		}

		#endregion

		#region filling

		/// <summary>
		/// Realtime arrival at the trip's destination when known, else the planned one; 0 without
		/// a trip.
		/// </summary>
		private static long ArrivalTime(Trip trip)
		{
			Odv destination = trip?.Destination;
			if (destination == null)
			{
				return 0;
			}
			return destination.RealTime > 0 ? destination.RealTime : destination.PlannedTime;
		}

		private static string Template(string key)
		{
			return I18n.I18n.Get(key) ?? string.Empty;
		}

		/// <summary>
		/// Fills the event's placeholders: its line, the direction, its place, the distance and the
		/// time.
		/// </summary>
		private static string Fill(string template, TripEvent tripEvent)
		{
			if (tripEvent == null)
			{
				return template;
			}
			string towards = tripEvent.TowardsText;
			if (string.IsNullOrEmpty(towards))
			{
				towards = tripEvent.Line?.Direction;
			}
			return template
				.Replace("-line-", tripEvent.GetDisplayLineName() ?? string.Empty)
				.Replace("-towards-", towards ?? string.Empty)
				.Replace("-stop-", tripEvent.LocationText)
				.Replace("-distance-", tripEvent.Distance > 0 ? tripEvent.GetFormattedDistance() : string.Empty)
				.Replace("-time-", tripEvent.Time > 0 ? DateTimeHelper.GetTimeString(tripEvent.Time) : string.Empty);
		}

		private static string FillPartialTrip(string template, PartialTrip partialTrip)
		{
			return template
				.Replace("-line-", partialTrip.Line?.Name ?? string.Empty)
				.Replace("-stop-", partialTrip.Origin?.Name ?? string.Empty)
				.Replace("-destination-", partialTrip.Destination?.Name ?? string.Empty);
		}

		#endregion
	}
}
