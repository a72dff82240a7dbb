/*
 * Turns a Trip's partial trips into a flat, doubly linked list of TripEvent steps: start, enter
 * and exit vehicle, drive, walk, connection notes and destination. It also holds the helpers that
 * describe each step for display and navigation. GenerateFromTrip walks the partial trips in
 * order, picks a builder from each one's means-of-transport code, and appends the results through
 * AddEvent, which sets Predecessor and Successor. Walk, drive and ride steps get nested
 * ChildEvents for turn instructions, passed stops or indoor instructions, linked among themselves
 * but not to the top-level list. A running routePointIndex, advanced by each partial trip's route
 * point count, ties events to route positions, and SetElevationFromPartialTrip takes elevation
 * from the route.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;

using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Efa.Content;

namespace Com.Evletro.Common.Efa.Basic
{
	/// <summary>
	/// Each instance is one step of an itinerary; top-level steps link through Predecessor and
	/// Successor, and a step may own ChildEvents whose ParentEvent points back to it.
	/// </summary>
	[SuppressMessage("ReSharper", "EqualExpressionComparison")]
	public class TripEvent
	{
		/// <summary>
		/// Raw towards text; the TowardsText getter returns it passed through
		/// I18n.I18n.TranslateNumbers.
		/// </summary>
		private string _towardsText;
		/// <summary>
		/// Raw time in the same milliseconds as the stamps; -1 means unset, and the Time getter
		/// then falls back to PlannedTime unless the event is realtime-monitored or PlannedTime is
		/// negative.
		/// </summary>
		private long _time = -1L;
		/// <summary>
		/// Shared by all instances and read by GetDisplayLineName: MOT codes listed here show the
		/// line number instead of the line name.
		/// </summary>
		private static List<int> ForceShortLineNameForMOTs;

		/// <summary>
		/// Reloads the shared list from AppConfig; every constructor call runs this, so the list
		/// follows the current config.
		/// </summary>
		void FillForceShortLineNameFortMOTs()
		{
            ForceShortLineNameForMOTs = AppConfig.Instance.TripEvents_ForceShortLineNameForMOTs;
		}

		/// <summary>
		/// Sets the defaults every other constructor relies on: indexes of -1 mean not yet
		/// assigned, collections start empty rather than null, and IsHermesEvent starts true, so
		/// builders that want a non-HERMES event must clear it. Reports and NextRealtimeDepartures
		/// stay null here.
		/// </summary>
		public TripEvent(Trip trip = null)
		{
			PartialTripIndex = -1;
			CurrentAction = Action.NO_ACTION;
			ActionDescription = null;
			Attributes = new Dictionary<string, string>();
			ChildEvents = new List<TripEvent>();
			Entrances = new HashSet<Odv>();
			IsHermesEvent = true;
			Line = new Line();
			Location = new Odv();
			NextRealtimeDeparturesRequestStamp = -1L;
			Notes = new List<Note>();
			RoutePointIndex = -1;
			TowardsText = "";
			Trip = trip;
            Tickets = new List<Ticket>();
            FillForceShortLineNameFortMOTs();
		}

		public TripEvent(Action action, Trip trip)
			: this(trip)
		{
			CurrentAction = action;
		}

		public TripEvent(Odv location, Action action, Trip trip)
			: this(action, trip)
		{
			Location = location;
		}

		/// <summary>
		/// Appends e and links it both ways to the current last element, so list order and the
		/// Predecessor/Successor chain stay in step; events added with a plain List.Add skip this
		/// linking.
		/// </summary>
		protected static void AddEvent(List<TripEvent> events, TripEvent e)
		{
			if (events.Count > 0)
			{
				var last = events[events.Count - 1];
				e.Predecessor = last;
				last.Successor = e;
			}
			events.Add(e);
		}

        /// <summary>
        /// Builds one child event per turn instruction under parentEvent, linked to each other but
        /// not to the top-level list, and then appends an ARRIVE child at the destination. Each
        /// child's time is the departure plus the summed distance of the instructions so far
        /// divided by walkingSpeed, in metres per millisecond. The return value is the summed
        /// distance of all instructions.
        /// </summary>
        protected static float AddTurnInstructions(Trip trip, TripEvent parentEvent, PartialTrip pt,
							   int partialTripIndex, float walkingSpeed, int routePointIndex)
		{
			float distance = 0.0f;
			TripEvent eventBefore = null;
			// Distance is added before the time is computed, so each child is timed at the end of
			// its own instruction. Example: departure 1,000,000, distances 50 and 30, speed 0.001
			// m/ms give child times 1,050,000 and 1,080,000.
			for (int i = 0; i < pt.TurnInstructions.Count; i++)
			{
				TurnInstruction before = null;
				if (i > 0)
				{
					before = pt.TurnInstructions[i - 1];
				}

				TurnInstruction ti = pt.TurnInstructions[i];
				distance += ti.Distance;

				// An unrecognised action word makes DirectionString2Action throw, which aborts the
				// whole event generation.
				TripEvent te = new TripEvent(DirectionString2Action(ti.Action), trip);
				te.ParentEvent = parentEvent;

				if (eventBefore != null)
				{
					te.Predecessor = eventBefore;
					eventBefore.Successor = te;
				}

				// The sign shown for a step comes from the previous instruction's signs; only the
				// first DIRECTION sign is used, and its text replaces -Sign- in the localized
				// template.
				if (before != null && before.Signs.Count > 0)
				{
					foreach (var newTripEventSign in before.Signs)
					{
						if (newTripEventSign.Type == Sign.SignType.DIRECTION)
						{
							te.ActionPreText = I18n.I18n.Get("TripDetail_FOLLOW_SIGN").Replace("-Sign-", newTripEventSign.Text);
							break;
						}
					}
				}
				else if (i == 0 && pt.TurnInstructions.Count > 1)
				{
					// in the first event, provide the current heading (direction)
					var ti2 = pt.TurnInstructions[1];

					// Heading in degrees from the first to the second instruction point, measured
					// from the X axis toward the Y axis: dx 10 and dy 10 give 45.
					double angle = Math.Atan2(ti2.Y - ti.Y, ti2.X - ti.X) * 180 / Math.PI;

					var direction = Util.Location.EvletroCompass.GetHeadingString(angle);

					te.ActionDescription = I18n.I18n.Get("TripDetail_Direction") + " " + direction;
				}

				// walkingSpeed is in metres per millisecond, so this gives milliseconds; 0 metres
				// at speed 0 gives NaN, and the child then keeps the bare departure stamp.
				var walkTime = distance / walkingSpeed;

				long tsValue;
				if (!float.IsNaN(walkTime))
					tsValue = pt.DepartureStamp + Convert.ToInt64(walkTime);
				else
					tsValue = pt.DepartureStamp;

				te.Time = tsValue;
				te.Line.MotCode = pt.Line.MotCode;
				te.Line.MotType = pt.Line.MotType;
				// Only this instruction's own length, truncated to whole metres, not the running
				// total used for the time.
				te.Distance = (int) ti.Distance;

				if (ti.Attributes != null)
				{
					foreach (var key in ti.Attributes.Keys)
					{
						te.Attributes.AddOrReplace(key, ti.Attributes[key]);
					}
				}

				// float.MaxValue in X marks an instruction without coordinates; such a child keeps
				// the empty Odv from the constructor, and no elevation is set for it.
				if (ti.X != float.MaxValue)
				{
					Odv odv = new Odv();
					odv.CoordX = ti.X;
					odv.CoordY = ti.Y;
					odv.Level = ti.Level;
					if (ti.LocationName != null)
					{
						odv.Name = ti.LocationName;
					}
					// The tag marks this Odv as built from a turn instruction rather than taken
					// from a stop.
					odv.Tags.Add("TAG_ODV_OF_TURNINSTRUCTION");

					te.Location = odv;
					// RoutePointIndex is still -1 here, so SetElevationFromPartialTrip first
					// searches the route for a point at this level and position.
					te.SetElevationFromPartialTrip(pt);
				}

				parentEvent.ChildEvents.Add(te);

				eventBefore = te;
				te.PartialTripIndex = partialTripIndex;
			}

			// add an arrive event behind the turninstructions
			var arriveEvent = new TripEvent(Action.ARRIVE, trip);
			// Both callers only come here with at least one instruction, so eventBefore is set;
			// the ARRIVE child links back to it and takes its floor level.
			arriveEvent.Predecessor = eventBefore;
			arriveEvent.Location = pt.Destination;
			arriveEvent.Location.Level = eventBefore.Location.Level;
			arriveEvent.SetElevationFromPartialTrip(pt);
			parentEvent.ChildEvents.Add(arriveEvent);

			return distance;
		}

		/// <summary>
		/// Case-insensitive mapping of an instruction's action word to an Action; null, empty and
		/// both unknown spellings give UNKNOWN_TURN_DIRECTION, and U_TURN maps to WALK_U_TURN.
		/// </summary>
		private static Action DirectionString2Action(string direction)
		{
			if (direction == null || direction.Length == 0)
			{
				return Action.UNKNOWN_TURN_DIRECTION;
			}
			if (direction.ToUpper().Equals("UNKNOWN_TURN_DIRECTION") || direction.ToUpper().Equals("UNKNOWN"))
			{
				return Action.UNKNOWN_TURN_DIRECTION;
			}
			if (direction.ToUpper().Equals("STRAIGHT"))
			{
				return Action.STRAIGHT;
			}
			if (direction.ToUpper().Equals("LEFT"))
			{
				return Action.LEFT;
			}
			if (direction.ToUpper().Equals("SLIGHT_LEFT"))
			{
				return Action.SLIGHT_LEFT;
			}
			if (direction.ToUpper().Equals("SHARP_LEFT"))
			{
				return Action.SHARP_LEFT;
			}
			if (direction.ToUpper().Equals("RIGHT"))
			{
				return Action.RIGHT;
			}
			if (direction.ToUpper().Equals("SLIGHT_RIGHT"))
			{
				return Action.SLIGHT_RIGHT;
			}
			if (direction.ToUpper().Equals("SHARP_RIGHT"))
			{
				return Action.SHARP_RIGHT;
			}
			if (direction.ToUpper().Equals("U_TURN"))
			{
				return Action.WALK_U_TURN;
			}
			if (direction.ToUpper().Equals("CYCLING"))
			{
				return Action.CYCLING;
			}
			if (direction.ToUpper().Equals("CYCLING_ARRIVE"))
			{
				return Action.CYCLING_ARRIVE;
			}
			if (direction.ToUpper().Equals("PASS_THROUGH_STOP"))
			{
				return Action.PASS_THROUGH_STOP;
			}
			if (direction.ToUpper().Equals("PLAIN_TEXT"))
			{
				return Action.PLAIN_TEXT;
			}
			if (direction.ToUpper().Equals("TRAVERSE_CROSSING"))
			{
				return Action.TRAVERSE_CROSSING;
			}
            if (direction.ToUpper().Equals("FOLLOW"))
            {
                return Action.FOLLOW;
            }
            if (direction.ToUpper().Equals("LEAVE"))
            {
                return Action.LEAVE;
            }
            if (direction.ToUpper().Equals("ENTER"))
            {
                return Action.ENTER;
            }
            if (direction.ToUpper().Equals("CONTINUE"))
            {
                return Action.CONTINUE;
            }
            if (direction.ToUpper().Equals("CUSTOM"))
            {
                return Action.CUSTOM;
            }

            // Any other word throws ArgumentException, so a new action word needs its own branch
            // above.
            throw new ArgumentException("What shall I do with that weird direction: " + direction + "?");
		}

		/// <summary>
		/// The returned list starts with STARTING_AT and ends with REACHED_DESTINATION in every
		/// case, even for a trip with no partial trips.
		/// </summary>
		public static List<TripEvent> GenerateFromTrip(Trip trip, bool generateHermesStuff)
		{
			var tripEvents = new List<TripEvent>();
			// Index of the current leg's first route point: the sum of NumRoutePoints over earlier
			// legs that have a route.
			var routePointIndex = 0;

			var originEvent = new TripEvent(trip.Origin, Action.STARTING_AT, trip);

			// The start event takes its times, realtime flag and MOT from the first leg; without
			// legs it keeps its defaults.
			if (trip.PartialTripCount > 0)
			{
				PartialTrip firstPartOfTrip = trip.PartialTrips[0];
		  
				originEvent.Time = firstPartOfTrip.DepartureStamp;
				originEvent.PlannedTime = firstPartOfTrip.PlannedDepartureStamp;
				originEvent.IsRealtimeMonitored = firstPartOfTrip.IsRealtimeMonitored;
				originEvent.Line.MotCode = firstPartOfTrip.Line.MotCode;
				originEvent.Line.MotType = firstPartOfTrip.Line.MotType;
			}
			originEvent.RoutePointIndex = routePointIndex;
			AddEvent(tripEvents, originEvent);
			// te holds the most recently built event across iterations; branches below reassign
			// it, and the generic-attribute step writes into whichever event it holds.
			TripEvent te = originEvent;

			for (int i = 0; i < trip.PartialTripCount; i++)
			{
				// The neighbouring legs decide whether enter and exit events are suppressed around
				// STAY_IN_VEHICLE legs and whether extra walk events are built.
				PartialTrip previousPt = null;
				if (i > 0)
				{
					previousPt = trip.GetPartialTripAt(i - 1);
				}

				var pt = trip.GetPartialTripAt(i);

				PartialTrip nextPt = null;
				if (i < trip.PartialTripCount - 1)
				{
					nextPt = trip.GetPartialTripAt(i + 1);
				}

				// The order of these tests matters: a walk leg with platform names at both ends
				// goes to GenerateWalk99TripEvent, any other walk leg goes to the artificial
				// builder, and PARK_BIKE is caught by the drive branch before the IT branch is
				// tested.
				if (pt.Line.MotTypeOrCode == MeansOfTransport.WALK_PT && pt.Origin.NameWithPlatform != null && pt.Destination.NameWithPlatform != null)
				{
					TripEvent walk99 = GenerateWalk99TripEvent(trip, pt, i, nextPt, previousPt, routePointIndex, generateHermesStuff);
					if (walk99 != null)
						AddEvent(tripEvents, walk99);
				}
				else if (pt.Line.MotTypeOrCode == MeansOfTransport.WALK_PT)
				{
					TripEvent artificialWalk99 = GenerateArtificialWalk99TripEvent(trip, pt, i, nextPt, previousPt, routePointIndex, generateHermesStuff);
					if (artificialWalk99 != null)
						AddEvent(tripEvents, artificialWalk99);
				}
				else if (pt.Line.MotTypeOrCode == MeansOfTransport.CAR || pt.Line.MotTypeOrCode == MeansOfTransport.BIKE || pt.Line.MotTypeOrCode == MeansOfTransport.KISS_RIDE || pt.Line.MotTypeOrCode == MeansOfTransport.PARK_BIKE)
				{
					// Drive legs add up to three events: enter, exit and a possible walk to the
					// next origin, each linked here by AddEvent.
					var driveEvents = GenerateDriveTripEvent(trip, pt, i, nextPt, previousPt, routePointIndex, generateHermesStuff);
					foreach (var tripEvent in driveEvents)
						AddEvent(tripEvents, tripEvent);
				}
				else if (pt.Line.MotTypeOrCode == MeansOfTransport.WALK_IT || pt.Line.MotTypeOrCode == MeansOfTransport.PARK_BIKE || pt.Line.MotTypeOrCode == MeansOfTransport.CARRY_BIKE || pt.Line.MotTypeOrCode == MeansOfTransport.PARK_RIDE)
				{
					TripEvent itEvent = GenerateITTripEvent(trip, pt, i, nextPt, previousPt, routePointIndex, generateHermesStuff);
					if (itEvent != null)
					{
						AddEvent(tripEvents, itEvent);
					}
				}
				else if (pt.Line.MotTypeOrCode == MeansOfTransport.STAY_IN_VEHICLE)
				{
					// A stay-in-vehicle leg becomes one connection note at its origin that
					// announces the next leg's line, towards text, notes and reports, while
					// keeping this leg's destination text and operator.
					te = new TripEvent(Action.CONNECTION_INFO_97, trip);
					te.Time = pt.ArrivalStamp;
					te.PlannedTime = pt.Origin.PlannedTime;
					te.Location = pt.Origin;
					te.Line.Number = nextPt.Line.Number;
					te.Line.DestinationText = pt.Line.DestinationText;
					te.Line.NetOperatorName = pt.Line.NetOperatorName;
					te.Line.NetOperatorCode = pt.Line.NetOperatorCode;
					te.Line.Name = nextPt.Line.Name;
					te.TowardsText = nextPt.TowardsText;
					te.Line.MotCode = nextPt.Line.MotCode;
					te.Line.MotType = nextPt.Line.MotType;
					te.Notes = nextPt.Notes;
					te.Reports = nextPt.Reports;
					AddEvent(tripEvents, te);
					te.PartialTripIndex = i;
					te.SetElevationFromPartialTrip(pt);
				}
				else if (pt.Line.MotTypeOrCode == MeansOfTransport.ASSURED_CONNECTION)
				{
					// An assured-connection leg becomes a note that carries only the destination
					// platform; it gets no time and no line.
					te = new TripEvent(Action.CONNECTION_INFO_98, trip);
					te.Location.PlatformString = pt.Destination.PlatformString;

					AddEvent(tripEvents, te);
					te.PartialTripIndex = i;
					te.SetElevationFromPartialTrip(pt);
				}
				else
				{
					// ADD INDOOR INSTRUCTIONS
					if (pt.Origin.IndoorInstruction.Count > 0)
					{
						// Indoor departure instructions become children of one grouping event with
						// WALK_IT MOT and NO_ACTION; the children link to each other by position
						// and show the instruction text as AdditionalText.
						var indoorEvent = new TripEvent(trip);
						indoorEvent.Line.MotCode = MeansOfTransport.WALK_IT;
						indoorEvent.Line.MotType = MeansOfTransport.WALK_IT;

						for (int j = 0; j < pt.Origin.IndoorInstruction.Count; j++)
						{
							TurnInstruction instruction = pt.Origin.IndoorInstruction[j];

							var indoorTE = new TripEvent(trip);
							indoorTE.ParentEvent = indoorEvent;
							indoorTE.Line.MotCode = MeansOfTransport.WALK_IT;
							indoorTE.Line.MotType = MeansOfTransport.WALK_IT;
							indoorTE.CurrentAction = Action.INDOOR_NAVIGATION_DEPARTURE;
							indoorTE.AdditionalText = instruction.Action;
							indoorTE.Distance = (int)instruction.Distance;
							indoorTE.ImageURL = instruction.ImageURL;

							if (j > 0)
							{
								var before = indoorEvent.ChildEvents[j - 1];
								indoorTE.Predecessor = before;
								before.Successor = indoorTE;
							}

							indoorEvent.ChildEvents.Add(indoorTE);
							indoorTE.PartialTripIndex = i;
							indoorTE.SetElevationFromPartialTrip(pt);
						}
						AddEvent(tripEvents, indoorEvent);
					}

					// Entering is skipped after a STAY_IN_VEHICLE leg, because the
					// CONNECTION_INFO_97 event built for that leg already carries this leg's line.
					bool doNotGenerateEnterVehicleEvent = false;
					if (previousPt != null)
					{
						if (previousPt.Line.MotTypeOrCode == MeansOfTransport.STAY_IN_VEHICLE)
						{
							doNotGenerateEnterVehicleEvent = true;
						}
					}

					if (!doNotGenerateEnterVehicleEvent)
					{
						te = new TripEvent(pt.Origin, Action.ENTER_VEHICLE, trip);
						te.Time = pt.DepartureStamp;
						te.PlannedTime = pt.PlannedDepartureStamp;
						te.IsRealtimeMonitored = pt.IsRealtimeMonitored;
						// Explicit tickets take priority; IsCoveredByTicket is copied only when
						// the leg has no tickets.
						if (pt.Tickets.Count > 0)
						{
							foreach (var pair in pt.Tickets)
							{
								te.Tickets.Add(pair);
							}
						}
						else if (pt.IsCoveredByTicket)
						{
							te.IsCoveredByTicket = pt.IsCoveredByTicket;
						}

						if (pt.BookingInfo != null)
						{
							te.BookingInfo = pt.BookingInfo;
						}
						te.Line.Number = pt.Line.Number;
						te.Line.DestinationText = pt.Line.DestinationText;
						te.Line.Name = pt.Line.Name;
						te.Line.NetOperatorName = pt.Line.NetOperatorName;
						te.Line.NetOperatorCode = pt.Line.NetOperatorCode;
						te.Line.DestinationText = pt.Line.DestinationText; // If In Future des being changed, then erase this line
						te.Line.EfaLineID = pt.Line.EfaLineID;
						te.Line.MotCode = pt.Line.MotCode;
						te.Line.MotType = pt.Line.MotType;

						// For MOT codes of 96 and above, the line number and name are replaced by
						// the localized text under the key Mot_ plus the code.
						if (te.Line.MotTypeOrCode >= 96)
						{
							te.Line.Number = I18n.I18n.Get("Mot_" + te.Line.MotTypeOrCode.ToString());
							te.Line.Name = I18n.I18n.Get("Mot_" + te.Line.MotTypeOrCode.ToString());
						}
						te.TowardsText = pt.TowardsText;
						te.Notes = pt.Notes;
						te.Reports = pt.Reports;
						te.BookingInfo = pt.BookingInfo;
						// Attributes start from the origin stop's attributes; the leg's generic
						// attributes are then added, replacing values under the same key.
						te.Attributes = pt.Origin.Attributes;
						te.RoutePointIndex = routePointIndex;

						if (pt.PassedStops.Count > 0)
						{
							TripEvent parentEvent = te;

							// This delay shifts the planned times of passed stops that lack
							// realtime data: a departure planned at 600,000 with realtime 780,000
							// gives 180,000.
							long parentDelay = 0L;
							if (parentEvent.IsRealtimeMonitored)
							{
								parentDelay = parentEvent.Time - parentEvent.PlannedTime;
							}

							// Here the passed stops become children of the enter event.
							AddPassedThroughStops(trip, parentEvent, parentDelay, pt, i, generateHermesStuff);
						}

						if (pt.GenericAttributes != null && pt.GenericAttributes.Count != 0)
						{
							if (te.Attributes == null)
								te.Attributes = new Dictionary<string, string>();

							foreach (KeyValuePair<string, string> next in pt.GenericAttributes)
							{
								te.Attributes.AddOrReplace(next.Key, next.Value);
							}
						}

						AddEvent(tripEvents, te);
						te.PartialTripIndex = i;
						te.SetElevationFromPartialTrip(pt);
					}

					// Exit is skipped when the next leg is STAY_IN_VEHICLE; the ride carries on
					// into that leg's connection note.
					bool doNogenerateExitevent = false;

					if (nextPt != null)
					{
						if (nextPt.Line.MotTypeOrCode == MeansOfTransport.STAY_IN_VEHICLE)
						{
							doNogenerateExitevent = true;
						}
					}
					if (!doNogenerateExitevent)
					{
						te = new TripEvent(pt.Destination, Action.EXIT_VEHICLE, trip);
						te.Time = pt.ArrivalStamp;
						te.PlannedTime = pt.PlannedArrivalStamp;
						te.IsRealtimeMonitored = pt.IsRealtimeMonitored;
						te.Location = pt.Destination;
						te.PartialTripIndex = i;
						te.SetElevationFromPartialTrip(pt);
						te.Line.MotCode = pt.Line.MotCode;
						te.Line.MotType = pt.Line.MotType;
						te.Line.Number = pt.Line.Number;
						te.Line.NetOperatorName = pt.Line.NetOperatorName;
						te.Line.NetOperatorCode = pt.Line.NetOperatorCode;
						te.Line.DestinationText = pt.Line.DestinationText;
						te.Line.Name = pt.Line.Name;
						te.Line.EfaLineID = pt.Line.EfaLineID;

						// Unlike the enter event, the localized fallback name is used here
						// whenever the line name is empty, whatever the MOT.
						if (te.Line.Name == null || te.Line.Name.Length == 0)
						{
							te.Line.Number = I18n.I18n.Get("Mot_" + te.Line.MotTypeOrCode.ToString());
							te.Line.Name = I18n.I18n.Get("Mot_" + te.Line.MotTypeOrCode.ToString());
						}
						te.TowardsText = pt.TowardsText;

						// With no towards text, the destination's name with platform is used
						// instead.
						if (te.TowardsText == null || te.TowardsText.Length == 0)
						{
							te.TowardsText = pt.Destination.NameWithPlatform;
						}

						// The passed stops are added again, now as children of the exit event, so
						// enter and exit both carry the same intermediate stops.
						if (pt.PassedStops.Count > 0)
						{
							TripEvent parentEvent = te;

							long parentDelay = 0L;
							// The delay is taken from the last event already in the list, which is
							// the enter event when one was added, or otherwise whatever came
							// before this leg.
							TripEvent eventBefore = tripEvents[tripEvents.Count - 1];
							if (eventBefore.IsRealtimeMonitored)
							{
								parentDelay = eventBefore.Time - eventBefore.PlannedTime;
							}

							AddPassedThroughStops(trip, parentEvent, parentDelay, pt, i, generateHermesStuff);
						}

						te.Attributes = pt.Destination.Attributes;

						if (pt.Route != null)
						{
							// The exit points at the first route point after this leg: the start
							// index plus this leg's route point count.
							te.RoutePointIndex = routePointIndex + pt.Route.NumRoutePoints;
						}

						AddEvent(tripEvents, te);

						// A walk to the next leg's origin is added when the next leg's MOT code is
						// below 96 and its origin has a different FullName; its route index stays
						// at this leg's start.
						if (nextPt != null && nextPt.Line.MotTypeOrCode < 96 && !pt.Destination.FullName.Equals(nextPt.Origin.FullName))
						{
							te = new TripEvent(nextPt.Origin, Action.WALK_ARRIVE, trip);
							te.Time = nextPt.DepartureStamp;
							te.RoutePointIndex = routePointIndex;
							AddEvent(tripEvents, te);
							te.PartialTripIndex = i;
							te.SetElevationFromPartialTrip(pt);
						}
					}

					// Indoor arrival instructions form a group like the departure ones, but the
					// children use PLAIN_TEXT.
					if (pt.Destination.IndoorInstruction.Count > 0)
					{
						var indoorEvent = new TripEvent(Action.INDOOR_NAVIGATION_ARRIVAL, trip);
						indoorEvent.Line.MotType = MeansOfTransport.WALK_IT;
						indoorEvent.Line.MotCode = MeansOfTransport.WALK_IT;

						for (int j = 0; j < pt.Destination.IndoorInstruction.Count; j++)
						{
							TurnInstruction instruction = pt.Destination.IndoorInstruction[j];

							var indoorTE = new TripEvent(trip);
							indoorTE.ParentEvent = indoorEvent;
							indoorTE.Line.MotCode = MeansOfTransport.WALK_IT;
							indoorTE.Line.MotType = MeansOfTransport.WALK_IT;
							indoorTE.CurrentAction = Action.PLAIN_TEXT;
							indoorTE.AdditionalText = instruction.Action;
							indoorTE.Distance = (int)instruction.Distance;
							indoorTE.ImageURL = instruction.ImageURL;

							if (j > 0)
							{
								var before = indoorEvent.ChildEvents[j - 1];
								indoorTE.Predecessor = before;
								before.Successor = indoorTE;
							}
							indoorTE.PartialTripIndex = i;
							indoorTE.SetElevationFromPartialTrip(pt);
							indoorEvent.ChildEvents.Add(indoorTE);
						}

						indoorEvent.PartialTripIndex = i;
						indoorEvent.SetElevationFromPartialTrip(pt);

						// Added with List.Add, so this group gets no Predecessor, but the next
						// AddEvent treats it as the last element and links it as the following
						// event's Predecessor.
						tripEvents.Add(indoorEvent);
					}

					// te is the last event this branch built (walk, exit or enter), or an older
					// one if all were skipped, so the leg's generic attributes land on that event.
					if (pt.GenericAttributes != null && pt.GenericAttributes.Count != 0)
					{
						if (te.Attributes == null)
							te.Attributes = new Dictionary<string, string>();

						foreach (KeyValuePair<string, string> next in pt.GenericAttributes)
						{
							te.Attributes.AddOrReplace(next.Key, next.Value);
						}
					}
				}

				// Advanced for every leg type, including legs whose builder returned null.
				if (pt.Route != null)
				{
					routePointIndex += pt.Route.NumRoutePoints;
				}
			}

			// The final event uses the trip-level planned and realtime arrival stamps and the trip
			// destination.
			var te2 = new TripEvent(Action.REACHED_DESTINATION, trip);

			te2.RoutePointIndex = routePointIndex;
			te2.PlannedTime = trip.PlannedArrivalStamp;
			te2.Time = trip.RealtimeArrivalStamp;
			te2.Location = trip.Destination;
			te2.IsRealtimeMonitored = trip.IsAnyRealtimeAvailable;

			// Only indexes from 1 upward write the MOT, so the last leg's MOT wins when there are
			// two or more legs, and a one-leg trip keeps the default line.
			for (int partialTripIndex = 0; partialTripIndex < trip.PartialTripCount; partialTripIndex++)
			{
				PartialTrip currentPt = null;
				if (partialTripIndex > 0)
				{
					currentPt = trip.GetPartialTripAt(partialTripIndex);
					te2.Line.MotCode = currentPt.Line.MotCode;
					te2.Line.MotType = currentPt.Line.MotType;
				}
			}

			AddEvent(tripEvents, te2);

			// Copies floor levels across the boundary between a ride and an adjacent walk, using
			// the AddEvent links. An ENTER_VEHICLE right after a walk takes the level of that
			// walk's last child. An EXIT_VEHICLE right before a walk takes the level of its first
			// child.
			if (generateHermesStuff)
			{
				foreach (var tripEvent in tripEvents)
				{
					EvletroLogger.v("generatedTripEvent: " + tripEvent.ToString());

					TripEvent before = tripEvent.Predecessor;
					TripEvent after = tripEvent.Successor;

					if (tripEvent.CurrentAction == Action.ENTER_VEHICLE && before != null && before.CurrentAction == Action.WALK_ARRIVE)
					{
						if (before.ChildEvents.Count > 0)
						{
							TripEvent child = before.ChildEvents[before.ChildEvents.Count - 1];
							tripEvent.Location.Level = child.Location.Level;
						}
					}
					else if (tripEvent.CurrentAction == Action.EXIT_VEHICLE && after != null && after.CurrentAction == Action.WALK_ARRIVE)
					{
						if (after.ChildEvents.Count > 0)
						{
							TripEvent child = after.ChildEvents[0];
							tripEvent.Location.Level = child.Location.Level;
						}
					}
				}
				EvletroLogger.d("#of TripEvents " + tripEvents.Count);
			}

			return tripEvents;
		}

		/// <summary>
		/// Adds a ride's intermediate stops as PASS_THROUGH_STOP children of parent, linked among
		/// themselves; a first stop equal to the origin and a last stop equal to the destination
		/// under EqualsForEFA are skipped.
		/// </summary>
		private static void AddPassedThroughStops(Trip trip, TripEvent parent, long parentDelay, PartialTrip pt, int partialTripIndex, bool generateHermesStuff)
		{
			TripEvent eventBefore = null;

			for (int i = 0; i < pt.PassedStops.Count; i++)
			{
				Odv passedStop = pt.PassedStops[i];

				if (i == 0 && passedStop.EqualsForEFA(pt.Origin))
				{
					continue;
				}

				if (i == pt.PassedStops.Count - 1 && passedStop.EqualsForEFA(pt.Destination))
				{
					continue;
				}

				TripEvent te = new TripEvent(Action.PASS_THROUGH_STOP, trip);
				te.ParentEvent = parent;
				te.Location = passedStop;
				te.PlannedTime = passedStop.PlannedTime;
				te.IsRealtimeMonitored = passedStop.IsRealtimeMonitored;
				// Realtime stops use their own RealTime. Otherwise, unless the config shows delays
				// below the time, the time is planned time plus parentDelay (planned 1,200,000
				// with delay 180,000 gives 1,380,000). Failing both, Time stays unset and the
				// getter returns PlannedTime.
				if (passedStop.IsRealtimeMonitored)
				{
					te.Time = passedStop.RealTime;
				}
				else if (!AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowDelayBelowTime)
				{
					te.Time = passedStop.PlannedTime + parentDelay;
				}

				te.PartialTripIndex = partialTripIndex;
				te.SetElevationFromPartialTrip(pt);

				// Line details on passed stops are copied only for HERMES output.
				if (generateHermesStuff)
				{
					te.Line.MotCode = pt.Line.MotCode;
					te.Line.MotType = pt.Line.MotType;
					te.Line.EfaLineID = pt.Line.EfaLineID;
					te.Line.Number = pt.Line.Number;
					te.Line.DestinationText = pt.Line.DestinationText;
					te.Line.Name = pt.Line.Name;
				}

				if (eventBefore != null)
				{
					te.Predecessor = eventBefore;
					eventBefore.Successor = te;
				}

				parent.ChildEvents.Add(te);
				eventBefore = te;
			}
		}

		/// <summary>
		/// Same list as the two-argument overload, optionally without the events whose
		/// IsHermesEvent is false.
		/// </summary>
		public static List<TripEvent> GenerateFromTrip(Trip trip, bool generateHermesStuff, bool removeNonHermesEvents)
		{
			List<TripEvent> tripEvents = GenerateFromTrip(trip, generateHermesStuff);

			if (removeNonHermesEvents)
			{
				// Every event is examined, and events not marked as HERMES events are removed.
				for (int k = tripEvents.Count - 1; k >= 0; k--)
				{
					// Iterating backwards keeps the indexes of unvisited items valid while
					// RemoveAt shifts the tail; removed events stay referenced by their
					// neighbours' Predecessor and Successor.
					TripEvent el = tripEvents[k];
					if (!el.IsHermesEvent)
					{
						EvletroLogger.d("No HERMES event. Removing it.");
						tripEvents.RemoveAt(k);
					}
				}
			}

			return tripEvents;
		}

		/// <summary>
		/// Builds ENTER_DRIVING and EXIT_DRIVING, plus a WALK_ARRIVE to the next leg's origin under
		/// the same rule as public transport; they come back unlinked and GenerateFromTrip links
		/// them.
		/// </summary>
		private static List<TripEvent> GenerateDriveTripEvent(Trip trip, PartialTrip pt, int i, PartialTrip nextPt, PartialTrip prevPt, int routePointIndex, bool generateHermesStuff)
		{
			var tripEvents = new List<TripEvent>();
			TripEvent tripEvent = new TripEvent(pt.Origin, Action.ENTER_DRIVING, trip);
			tripEvent.Time = pt.DepartureStamp;
			tripEvent.PlannedTime = pt.PlannedDepartureStamp;
			tripEvent.IsRealtimeMonitored = pt.IsRealtimeMonitored;
			tripEvent.Line.Number = pt.Line.Number;
			tripEvent.Line.DestinationText = pt.Line.DestinationText;
			tripEvent.Line.Name = pt.Line.Name;
			tripEvent.Line.EfaLineID = pt.Line.EfaLineID;
			tripEvent.Line.MotCode = pt.Line.MotCode;
			tripEvent.Line.MotType = pt.Line.MotType;
			tripEvent.TowardsText = pt.TowardsText;
			tripEvent.Notes = pt.Notes;
			tripEvent.Reports = pt.Reports;
			tripEvent.BookingInfo = pt.BookingInfo;
			tripEvent.RoutePointIndex = routePointIndex;
			tripEvent.PartialTripIndex = i;
			tripEvent.SetElevationFromPartialTrip(pt);
			// Duration and the summed instruction length give the average speed used to time the
			// turn children: 3000 m over 300,000 ms is 0.01 m/ms.
			tripEvent.Duration = pt.ArrivalStamp - pt.DepartureStamp;
			float distance = 0;
			foreach (var turnInstruction in pt.TurnInstructions)
				distance += turnInstruction.Distance;
			tripEvent.Distance = (int)distance;

			if (pt.BookingInfo != null)
			{
				tripEvent.BookingInfo = pt.BookingInfo;
			}

			if (pt.TurnInstructions.Count > 0)
			{
				float speed = distance / tripEvent.Duration;
				AddTurnInstructions(trip, tripEvent, pt, i, speed, routePointIndex);
			}

			tripEvents.Add(tripEvent);

			// The exit mirrors the public-transport exit: localized fallback name, destination as
			// towards text, destination attributes and the route point after this leg.
			tripEvent = new TripEvent(pt.Destination, Action.EXIT_DRIVING, trip);
			tripEvent.Time = pt.ArrivalStamp;
			tripEvent.PlannedTime = pt.PlannedArrivalStamp;
			tripEvent.IsRealtimeMonitored = pt.IsRealtimeMonitored;
			tripEvent.Location = pt.Destination;
			tripEvent.PartialTripIndex = i;
			tripEvent.SetElevationFromPartialTrip(pt);
			tripEvent.Line.MotCode = pt.Line.MotCode;
			tripEvent.Line.MotType = pt.Line.MotType;
			tripEvent.Line.Number = pt.Line.Number;
			tripEvent.Line.DestinationText = pt.Line.DestinationText;
			tripEvent.Line.Name = pt.Line.Name;
			tripEvent.Line.EfaLineID = pt.Line.EfaLineID;

			if (tripEvent.Line.Name == null || tripEvent.Line.Name.Length == 0)
			{
				tripEvent.Line.Number = I18n.I18n.Get("Mot_" + tripEvent.Line.MotTypeOrCode.ToString());
				tripEvent.Line.Name = I18n.I18n.Get("Mot_" + tripEvent.Line.MotTypeOrCode.ToString());
			}
			tripEvent.TowardsText = pt.TowardsText;


			if (tripEvent.TowardsText == null || tripEvent.TowardsText.Length == 0)
			{
				tripEvent.TowardsText = pt.Destination.NameWithPlatform;
			}

			tripEvent.Attributes = pt.Destination.Attributes;

			if (pt.Route != null)
			{
				tripEvent.RoutePointIndex = routePointIndex + pt.Route.NumRoutePoints;
			}
			tripEvents.Add(tripEvent);

			if (nextPt != null && nextPt.Line.MotTypeOrCode < 96 && !pt.Destination.FullName.Equals(nextPt.Origin.FullName))
			{
				tripEvent = new TripEvent(nextPt.Origin, Action.WALK_ARRIVE, trip);
				tripEvent.Time = nextPt.DepartureStamp;
				tripEvent.RoutePointIndex = routePointIndex;
				tripEvent.PartialTripIndex = i;
				tripEvent.SetElevationFromPartialTrip(pt);
				tripEvents.Add(tripEvent);
			}

			return tripEvents;
		}

		/// <summary>
		/// Builds one event for an individual-transport leg, placed at a copy of the destination,
		/// with its turn instructions as children.
		/// </summary>
		private static TripEvent GenerateITTripEvent(Trip trip, PartialTrip pt, int i, PartialTrip nextPt, PartialTrip prevPt, int routePointIndex, bool generateHermesStuff)
		{
			long timeMS = pt.ArrivalStamp - pt.DepartureStamp;
			float distanceM = 0.0f;
			foreach (TurnInstruction instruction in pt.TurnInstructions)
			{
				distanceM += instruction.Distance;
			}
			// Average speed in metres per millisecond, and times 3600 gives km/h: 1200 m over
			// 900,000 ms is about 0.00133 m/ms, or 4.8 km/h.
			float mpms = distanceM / timeMS;
			EvletroLogger.d("Calculated speed: " + mpms.ToString() + " [m/ms] " + (mpms * 3600).ToString() + " [km/h]");

			TripEvent itEvent = null;
			if (pt.Line.MotTypeOrCode == MeansOfTransport.WALK_IT)
			{
				itEvent = new TripEvent(pt.Destination.Copy(), Action.WALK, trip);
			}
			else if (pt.Line.MotTypeOrCode == MeansOfTransport.PARK_RIDE)
			{
				itEvent = new TripEvent(pt.Destination.Copy(), Action.PARK, trip);
			}
			else
			{
				itEvent = new TripEvent(pt.Destination.Copy(), Action.CYCLING, trip);
			}
      
			itEvent.Line.MotCode = pt.Line.MotCode;
			itEvent.Line.MotType = pt.Line.MotType;
			// Without HERMES output Time stays unset, so the getter returns this origin planned
			// time.
			itEvent.PlannedTime = pt.Origin.PlannedTime;
			itEvent.Distance = (int)distanceM;
			// Duration is set only when both stamps are positive; otherwise it stays 0.
			if (pt.ArrivalStamp > 0 && pt.DepartureStamp > 0)
			{
				itEvent.Duration = pt.ArrivalStamp - pt.DepartureStamp;
			}
			itEvent.Notes = pt.Notes;
			itEvent.Reports = pt.Reports;
			itEvent.PartialTripIndex = i;

			if (generateHermesStuff)
			{
				// HERMES output switches the step to its arrive form and puts it at the leg's real
				// destination with the arrival time.
				if (itEvent.CurrentAction == Action.WALK)
				{
					itEvent.CurrentAction = Action.WALK_ARRIVE;
				}
				else if (itEvent.CurrentAction == Action.CYCLING)
				{
					itEvent.CurrentAction = Action.CYCLING_ARRIVE;
				}
				itEvent.Time = pt.ArrivalStamp;
				itEvent.Location = pt.Destination;
			}

			// Called while RoutePointIndex is still -1, so the location search in
			// SetElevationFromPartialTrip may set it; the assignment below then overwrites it.
			itEvent.SetElevationFromPartialTrip(pt);

			if (pt.TurnInstructions.Count > 0)
			{
				AddTurnInstructions(trip, itEvent, pt, i, mpms, routePointIndex);
			}

			// Without a route, the index stays at the route point index of this partial trip.
			itEvent.RoutePointIndex = routePointIndex + (pt.Route != null ? pt.Route.NumRoutePoints : 0);

			if (pt.Route != null)
			{
				// The second route point becomes NextRoutePoint, which OnThisRoadSide needs; it is
				// set only for routes of more than two points.
				if (pt.Route.NumRoutePoints > 2)
				{
					itEvent.NextRoutePoint = pt.Route.GetPointAt(1);
				}
			}

			return itEvent;
		}

		/// <summary>
		/// Adds a walk only between two legs whose facing stop names differ; for the first or last
		/// leg, or for equal names, it returns null. The event it returns is never a HERMES event.
		/// </summary>
		private static TripEvent GenerateArtificialWalk99TripEvent(Trip trip, PartialTrip pt, int i, PartialTrip nextPt, PartialTrip prevPt, int routePointIndex, bool generateHermesStuff)
		{
			TripEvent event99;
			if (nextPt != null && prevPt != null && !nextPt.Origin.NameWithPlatform.Equals(prevPt.Destination.NameWithPlatform))
			{
				event99 = new TripEvent(nextPt.Origin, Action.WALK_ARRIVE, trip);
				event99.Time = nextPt.DepartureStamp;
				event99.Line.MotCode = pt.Line.MotCode;
				event99.Line.MotType = pt.Line.MotType;
				event99.IsHermesEvent = false;
				event99.PartialTripIndex = i;
				event99.SetElevationFromPartialTrip(pt);
			}
			else
			{
				return null;
			}
			if (pt.ArrivalStamp > 0 && pt.DepartureStamp > 0)
			{
				event99.Duration = pt.ArrivalStamp - pt.DepartureStamp;
			}
			event99.RoutePointIndex = routePointIndex;
			event99.PartialTripIndex = i;
			event99.SetElevationFromPartialTrip(pt);

			// With HERMES output the time moves from the next departure to this leg's arrival.
			if (generateHermesStuff)
			{
				event99.CurrentAction = Action.WALK_ARRIVE;
				event99.Time = pt.ArrivalStamp;
				event99.Line.MotCode = pt.Line.MotCode;
				event99.Line.MotType = pt.Line.MotType;
			}
			return event99;
		}

		/// <summary>
		/// Builds the walk event for a walk leg with platform names at both ends; returns null when
		/// the walk joins two legs at the same stop and the config does not force inner walks.
		/// </summary>
		private static TripEvent GenerateWalk99TripEvent(Trip trip, PartialTrip pt, int i, PartialTrip nextPt, PartialTrip prevPt, int routePointIndex, bool generateHermesStuff)
		{
			var event99 = default(TripEvent);
			if (nextPt != null)
			{
				// With a next leg, the walk is shown with WALK_IT when the config forces it, the
				// walk changes stops, or this is the first leg. Otherwise it is shown with the
				// leg's own MOT only when this leg's destination differs from the next origin.
				if (AppConfig.Instance.TripEvents_AlwaysShowInnerwalkBetweenStops || !pt.Origin.NameWithPlatform.Equals(pt.Destination.NameWithPlatform)
					|| prevPt == null)
				{
					event99 = new TripEvent(pt.Destination, Action.WALK_ARRIVE, trip);
					event99.Time = pt.ArrivalStamp;
					event99.Line.MotCode = MeansOfTransport.WALK_IT;
					event99.Line.MotType = MeansOfTransport.WALK_IT;
					event99.PartialTripIndex = i;
					event99.SetElevationFromPartialTrip(pt);
				}
				else if (!pt.Destination.NameWithPlatform.Equals(nextPt.Origin.NameWithPlatform))
				{
					event99 = new TripEvent(pt.Destination, Action.WALK_ARRIVE, trip);
					event99.Time = pt.ArrivalStamp;
					event99.Line.MotCode = pt.Line.MotCode;
					event99.Line.MotType = pt.Line.MotType;
					event99.PartialTripIndex = i;
					event99.SetElevationFromPartialTrip(pt);
				}
				else
				{
					return null;
				}

				if (generateHermesStuff)
				{
					event99.CurrentAction = Action.WALK_ARRIVE;
					// The HERMES time here is the next leg's departure, but the final block below
					// replaces it when Location is set.
					event99.Time = nextPt.DepartureStamp;
				}
			}
			else
			{
				// For the last leg, the walk to the trip destination is timed at this leg's
				// departure.
				event99 = new TripEvent(pt.Destination, Action.WALK_ARRIVE, trip);
				event99.Location = pt.Destination;
				event99.Line.MotCode = pt.Line.MotCode;
				event99.Line.MotType = pt.Line.MotType;
				event99.PartialTripIndex = i;
				event99.SetElevationFromPartialTrip(pt);

				event99.Time = pt.DepartureStamp;
			}

			long timeMS = pt.ArrivalStamp - pt.DepartureStamp;
			float distanceM = 0.0f;
			foreach (TurnInstruction instruction in pt.TurnInstructions)
			{
				distanceM += instruction.Distance;
			}
			event99.Distance = (int)distanceM;
			// Average walking speed in m/ms; zero, negative or NaN (from 0/0) values skip the turn
			// instructions, because the comparison below then fails.
			float mpms = distanceM / timeMS;
			EvletroLogger.d("TripEvent - Calculated walking speed: " + mpms.ToString() + " [m/ms] " + (mpms * 3600).ToString() + " [km/h]");
			if (pt.ArrivalStamp > 0 && pt.DepartureStamp > 0)
			{
				event99.Duration = pt.ArrivalStamp - pt.DepartureStamp;
			}

			if (pt.TurnInstructions.Count > 0 && mpms > 0)
			{
				AddTurnInstructions(trip, event99, pt, i, mpms, routePointIndex);

			}
			event99.Notes = pt.Notes;
			event99.Reports = pt.Reports;
			event99.RoutePointIndex = routePointIndex;
			event99.PartialTripIndex = i;
			event99.SetElevationFromPartialTrip(pt);

			// This runs last: with HERMES output and a location it replaces the time with this
			// leg's departure. The event ends up non-HERMES unless HERMES output is on and
			// Location is null.
			if (generateHermesStuff)
			{
				if (event99.Location != null)
				{
					event99.Time = pt.DepartureStamp;
					event99.Line.MotCode = pt.Line.MotCode;
					event99.Line.MotType = pt.Line.MotType;
					event99.IsHermesEvent = false;
				}
			}
			else
			{
				event99.IsHermesEvent = false;
			}

			return event99;
		}

		public Line Line { get; set; }

		public Action CurrentAction { get; set; }

		public string ActionDescription { get; set; }

		/// <summary>
		/// The enum name is the suffix of the localization keys used by ActionText, GetActionText
		/// and InfoLine.
		/// </summary>
		public string ActionName
		{
			get
			{
				return CurrentAction.ToString();
			}
		}

		public string ActionPreText { get; set; }

		public string ActionText
		{
			get
			{
				return I18n.I18n.Get("TripAction_" + ActionName);
			}
		}

		public string AdditionalText { get; set; }
    
		public Dictionary<string, string> Attributes { get; set; }

    
		public BookingInfo BookingInfo { get; set; }

		public List<TripEvent> ChildEvents { get; set; }

		public int Distance { get; set; }

		public long Duration { get; set; }

		public HashSet<Odv> Entrances { get; set; }

		public string ImageURL { get; set; }
    
		public bool IsCoveredByTicket { get; set; }

		/// <summary>
		/// event created by HERMES, so providing a route point index we can navigate with
		/// </summary>
		public bool IsHermesEvent { get; set; }

		/// <summary>
		/// True for MOT codes of 99 and above.
		/// </summary>
		public bool IsITEvent
		{
			get
			{
				if (this.Line.MotTypeOrCode >= 99)
					return true;
				return false;
			}
		}

		/// <summary>
		/// True if this event or any earlier one in the Predecessor chain has a MOT below 99. A
		/// walk after a bus gives true; a chain made only of walks gives false.
		/// </summary>
		public bool HasPTEventBefore { get
			{
				return DetermineIfHasPTEventBefore(this);
			}
		}

		/// <summary>
		/// EfaLineID split on colons; a null ID or the all-separator value gives an empty array.
		/// </summary>
		public string[] LineIDFields
		{
			get
			{
				if (this.Line.EfaLineID == null || "::::".Equals(this.Line.EfaLineID))
				{
					return new string[0];
				}

				return this.Line.EfaLineID.Split(':');
			}
		}

		public Odv Location { get; set; }

		/// <summary>
		/// Never null: empty when there is no location or no name.
		/// </summary>
		public string LocationText
		{
			get
			{
				string result = "";
				if (Location != null && Location.Name != null)
				{
					result = Location.Name;
				}

				return result;
			}
		}

		public List<long> NextRealtimeDepartures { get; private set; }

		/// <returns> the timestamp of last request </returns>
		public long NextRealtimeDeparturesRequestStamp { get; private set; }

		public RoutePoint NextRoutePoint { get; private set; }

		public List<Note> Notes { get; private set; }

		public TripEvent ParentEvent { get; set; }

		public int PartialTripIndex { get; set; }

		public long PlannedTime { get; set; }

		public TripEvent Predecessor { get; set; }

		public List<Report> Reports { get; private set; }

		/// <summary>
		/// Set only inside this class, either by the builders or by the route search in
		/// SetElevationFromPartialTrip; -1 means unknown.
		/// </summary>
		public int RoutePointIndex { get; private set; }

		public TripEvent Successor { get; set; }

		public List<Ticket> Tickets { get; private set; }

		/// <summary>
		/// Returns the raw time when the event is realtime-monitored, when PlannedTime is negative,
		/// or when a positive raw time differs from PlannedTime; otherwise PlannedTime. Planned
		/// 5000 with raw -1 gives 5000; planned 5000 with raw 5600, not monitored, gives 5600.
		/// </summary>
		public long Time { get
			{
				if (IsRealtimeMonitored || PlannedTime < 0L || (_time > 0L && _time != PlannedTime))
				{
					return _time;
				}
				return PlannedTime;
			}
			set
			{
				_time = value;
			}
		}

		/// <summary>
		/// Equals and GetHashCode compare this translated value, not the raw text.
		/// </summary>
		public string TowardsText
		{
			get
			{
				return I18n.I18n.TranslateNumbers(_towardsText);
			}
			set
			{
				_towardsText = value;
			}
		}

		public Trip Trip { get; private set; }

	    public bool IsRealtimeMonitored { get; set; }

        //Extensions
	    public Odv VehicleInfo { get; set; }
	    public Odv ParkingInfo { get; set; }

	    public Odv SuccessorVehicleInfo { get; set; }


		/// <summary>
		/// Entrances is a HashSet, so an Odv equal to one already held is not added again.
		/// </summary>
		public void AddEntrance(Odv odv)
		{
			Entrances.Add(odv);
		}

		/// <summary>
		/// Value equality over action, line name, location, MOT, planned time, raw time and towards
		/// text; links, children and attributes are not compared.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
			{
				return true;
			}
			if (obj == null)
			{
				return false;
			}
			if (!(obj is TripEvent))
			{
				return false;
			}
			var other = (TripEvent) obj;
			if (CurrentAction != other.CurrentAction)
			{
				return false;
			}
			if (Line.Name == null)
			{
				if (other.Line.Name != null)
				{
					return false;
				}
			}
			else if (!Line.Name.Equals(other.Line.Name))
			{
				return false;
			}
			if (Location == null)
			{
				if (other.Location != null)
				{
					return false;
				}
			}
			else if (!Location.Equals(other.Location))
			{
				return false;
			}
			if (Line.MotTypeOrCode != other.Line.MotTypeOrCode)
			{
				return false;
			}
			if (PlannedTime != other.PlannedTime)
			{
				return false;
			}
			if (_time != other._time)
			{
				return false;
			}
			if (TowardsText == null)
			{
				if (other.TowardsText != null)
				{
					return false;
				}
			}
			else if (!TowardsText.Equals(other.TowardsText))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Fills the localized DistanceTemplate's -value- and -unit- placeholders. In metric, 0
		/// shows 0, below 1000 whole metres, below 10000 kilometres with one decimal (2345 gives
		/// 2.3 in the chosen culture), and from 10000 whole kilometres by integer division (12345
		/// gives 12). A negative Distance gives an empty string.
		/// </summary>
		public string GetFormattedDistance()
		{
			CultureInfo culture;
			if (I18n.I18n.CULTURE == null)
			{
				culture = CultureInfo.CurrentCulture;
			}
			else
			{
				culture = I18n.I18n.CULTURE;
			}

			// Labels are in meter.
			string result = I18n.I18n.Get("DistanceTemplate");
			string val = string.Empty;            
            string unitOfLength = string.Empty;
            // A UnitOfLength setting of MILES switches every non-zero bucket to miles.
            if (Evletro.Common.Profile.ProfileManager.Instance.HasAppSetting("UnitOfLength"))
            {
                unitOfLength = (string)Evletro.Common.Profile.ProfileManager.Instance.GetAppSetting("UnitOfLength");
            }
            if (!string.IsNullOrEmpty(unitOfLength) && unitOfLength.Equals("MILES"))
            {

                // Metres to feet to miles, rounded to two places with a floor of 0.01: 500 m gives
                // 0.31.
                double miles = Math.Round((double)(Distance * 3.2808399) / 5280, 2);
                if (miles < 0.01) miles = 0.01;
                val = miles.ToString();
            }

			// For zero, the configured unit setting itself is used as the unit key, not the Meters
			// or Miles key.
			if (Distance == 0) 
			{
                result = result.Replace("-value-", I18n.I18n.TranslateNumbers("0")).Replace("-unit-", I18n.I18n.Get(unitOfLength));
			}
			else if (Distance > 0 && Distance < 1000)
			{
                if (!string.IsNullOrEmpty(unitOfLength) && unitOfLength.Equals("MILES"))
                {
                    result = result.Replace("-value-", val).Replace("-unit-", I18n.I18n.Get("Miles"));
                }
                else { 
                    result = result.Replace("-value-", I18n.I18n.TranslateNumbers(Convert.ToString(Distance))).Replace("-unit-", I18n.I18n.Get("Meters"));
                }
			}
			else if (Distance >= 1000 && Distance < 10000)
			{
                if (!string.IsNullOrEmpty(unitOfLength) && unitOfLength.Equals("MILES"))
                {
                    result = result.Replace("-value-", val).Replace("-unit-", I18n.I18n.Get("Miles"));
                }
                else { 
                    double distanceInKM = Distance / 1000.0;

				    result = result.Replace("-value-", I18n.I18n.TranslateNumbers(distanceInKM.ToString("0.0", culture))).Replace("-unit-", I18n.I18n.Get("Kilometers"));
                }
            }
			else if (Distance >= 10000)
			{
				int distanceInKM = Distance / 1000;
                if (!string.IsNullOrEmpty(unitOfLength) && unitOfLength.Equals("MILES"))
                {
                    result = result.Replace("-value-", val).Replace("-unit-", I18n.I18n.Get("Miles"));
                }
                else
                {
                    result = result.Replace("-value-", I18n.I18n.TranslateNumbers(Convert.ToString(distanceInKM))).Replace("-unit-", I18n.I18n.Get("Kilometers"));
                }
                
              
			}
			else
			{
				result = string.Empty;
			}

			return result;
		}

		/// <summary>
		/// The key combines the MOT and the action, e.g. TripAction_5_ENTER_VEHICLE for code 5.
		/// </summary>
		public string GetActionText(int mot)
		{
			return I18n.I18n.Get("TripAction_" + mot + "_" + ActionName);
		}

		/// <summary>
		/// Returns the line number instead of the name for MOTs in the configured list, and null
		/// when Line is null.
		/// </summary>
		public string GetDisplayLineName()
		{
			if (this.Line == null)
				return null;
			
			string result = this.Line.Name;
			if (ForceShortLineNameForMOTs != null && ForceShortLineNameForMOTs.Contains(this.Line.MotTypeOrCode))
			{
				result = this.Line.Number;
			}
			return result;
		}

		/// <summary>
		/// Returns an empty string for indexes outside the split fields, including every index when
		/// EfaLineID is null.
		/// </summary>
		public string GetLineIDFields(int index)
		{
			string[] fields = LineIDFields;
			if (index >= fields.Length || index < 0)
			{
				return "";
			}
			return fields[index];
		}

		/// <summary>
		/// CANCELED beats everything, HEAVILY_DELAYED beats all but CANCELED, and otherwise the
		/// first report wins: [A, HEAVILY_DELAYED, CANCELED] gives CANCELED, and [A, B] gives A.
		/// </summary>
		public Report GetMostImportantReport()
		{
			Report result = null;
			if (Reports == null)
			{
				return null;
			}
			foreach (Report report in Reports)
			{
				if (result == null)
				{
					result = report;
				}
				else if (report.Content.Equals("CANCELED"))
				{
					result = report;
				}
				else if (report.Content.Equals("HEAVILY_DELAYED") && !result.Content.Equals("CANCELED"))
				{
					result = report;
				}
			}
			return result;
		}

		public bool HasChildEvents()
		{
			return (ChildEvents.Count > 0);
		}

		public bool HasLineInformation()
		{
			return (this.Line.Name != null && this.Line.Name.Length > 0);
		}

		public bool HasLocationInformation()
		{
			return (Location != null && Location.HasValidCoordinates());
		}

		public string InfoLine()
		{
			// PlannedTime is multiplied by 10,000, the number of DateTime ticks per millisecond.
			var dt = new DateTime(PlannedTime*10000);
			var sum = dt.Hour + dt.Minute;
			return sum + " " + I18n.I18n.Get("TripAction_" + ActionName);
		}

		/// <summary>
		/// Indoor means the attributes hold the INDOOR_TYPE key; Attributes must not be null here.
		/// </summary>
		public bool IsIndoor()
		{
			return Attributes.ContainsKey("INDOOR_TYPE");
		}

		/// <summary>
		/// Besides the six turns, STRAIGHT, WALK_U_TURN, WALK_ARRIVE, ENTER, LEAVE and CUSTOM count
		/// as turn instructions; FOLLOW, CONTINUE and TRAVERSE_CROSSING do not.
		/// </summary>
		public bool IsTurnInstruction()
		{
			bool isLeft = (CurrentAction == Action.SLIGHT_LEFT || CurrentAction == Action.LEFT || CurrentAction == Action.SHARP_LEFT);
			bool isRight = (CurrentAction == Action.SLIGHT_RIGHT || CurrentAction == Action.RIGHT || CurrentAction == Action.SHARP_RIGHT);
			bool isStraight = (CurrentAction == Action.STRAIGHT || CurrentAction == Action.WALK_U_TURN || CurrentAction == Action.WALK_ARRIVE || CurrentAction == Action.ENTER || CurrentAction == Action.LEAVE || CurrentAction == Action.CUSTOM);
			return isLeft || isRight || isStraight;
		}

		/// <summary>
		/// A null event gives false; true for a WALK_ARRIVE with at least one child event.
		/// </summary>
		public static bool IsWalkWithTurnInstructions(TripEvent tripEvent)
		{
			if (Action.WALK_ARRIVE.Equals(tripEvent?.CurrentAction))
			{
                if (tripEvent.ChildEvents?.Count > 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// A null event gives false; true only for a WALK_ARRIVE whose ChildEvents is non-null and
		/// empty.
		/// </summary>
		public static bool IsWalkWIthoutTurninstruction(TripEvent tripEvent)
		{
			if (Action.WALK_ARRIVE.Equals(tripEvent?.CurrentAction))
			{
                if (tripEvent.ChildEvents?.Count == 0)
					return true;
			}
			return false;
		}

		/// <summary>
		/// A null event gives false; covers both the vehicle and the driving enter.
		/// </summary>
		public static bool IsEnterEvent(TripEvent tripEvent)
		{
			if (Action.ENTER_VEHICLE.Equals(tripEvent?.CurrentAction) || Action.ENTER_DRIVING.Equals(tripEvent?.CurrentAction))
			{
				return true;
			}
			return false;
		}

		public static bool IsExitEvent(TripEvent tripEvent)
		{
			if (Action.EXIT_VEHICLE.Equals(tripEvent?.CurrentAction) || Action.EXIT_DRIVING.Equals(tripEvent?.CurrentAction))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// tripEvent must not be null here, unlike the checks above.
		/// </summary>
		public static bool IsReachedDestination(TripEvent tripEvent)
		{
			return tripEvent.CurrentAction == Action.REACHED_DESTINATION;
		}

		public static bool IsPassedStop(TripEvent tripEvent)
		{
			return tripEvent.CurrentAction == Action.PASS_THROUGH_STOP;
		}

		public bool IsWalk()
		{
			return Line.MotTypeOrCode == MeansOfTransport.WALK_PT || Line.MotTypeOrCode == MeansOfTransport.WALK_IT;
		}

		/// <summary>
		/// True only for BIKE.
		/// </summary>
		public bool IsBikeOrCar()
		{
			return Line.MotTypeOrCode == MeansOfTransport.BIKE;
		}

		/// <summary>
		/// Compares absolute angles from currentPos to this event's location and to NextRoutePoint,
		/// using Atan2(x, y) and so measured from the Y axis; true when the location's angle is
		/// larger. False without a next route point or a location.
		/// </summary>
		public bool OnThisRoadSide(Odv currentPos)
		{
			if (NextRoutePoint == null)
			{
				return false;
			}
			if (Location == null)
			{
				return false;
			}
			var distX1 = Location.CoordX - currentPos.CoordX;
			var distY1 = Location.CoordY - currentPos.CoordY;
			var distX2 = NextRoutePoint.X - currentPos.CoordX;
			var distY2 = NextRoutePoint.Y - currentPos.CoordY;

			var absA1 = Math.Abs(Math.Atan2(distX1, distY1));
			var absA2 = Math.Abs(Math.Atan2(distX2, distY2));

			return absA1 - absA2 > 0;
		}

		/// <summary>
		/// Fills Location.Elevation from the leg's route. An event still at RoutePointIndex -1
		/// first looks for a route point at the same level within 0.1 of its location, in
		/// RoutePoint.DistanceTo units. Location must be non-null whenever the route has points.
		/// </summary>
		protected void SetElevationFromPartialTrip(PartialTrip pt)
		{
			// Without a route or route points there is no elevation to take.
			if (pt.Route == null || pt.Route.NumRoutePoints == 0)
			{
				return;
			}

			// set routePointIndex if RouteEvent
			if (RoutePointIndex < 0 && pt.Route != null)
			{
				for (int i = 0; i < pt.Route.NumRoutePoints; i++)
				{
					RoutePoint rp = pt.Route.GetPointAt(i);
					if (rp.Level == Location.Level && rp.DistanceTo(Location.CoordX, Location.CoordY) < 0.1d)
					{
						RoutePointIndex = i;
						break;
					}
				}
			}

			// set elevation
			if (ParentEvent != null && RoutePointIndex >= 0)
			{
				Location.Elevation = pt.Route.GetPointAt(RoutePointIndex).Elevation;
				return;
			}

			if (CurrentAction == Action.EXIT_VEHICLE || CurrentAction == Action.WALK_ARRIVE || CurrentAction == Action.CYCLING_ARRIVE || CurrentAction == Action.ARRIVE)
			{
				Location.Elevation = pt.Route.LastRoutePoint.Elevation;
				return;
			}
			Location.Elevation = pt.Route.FirstRoutePoint.Elevation;
		}

		/// <summary>
		/// Debug text; it prints the raw time, not the value of the Time getter.
		/// </summary>
		public override string ToString()
		{
			var result = new StringBuilder();
			result.Append("TripEvent [routePointIndex=");
			result.Append(RoutePointIndex);
			result.Append(", nextRoutePoint=");
			result.Append(NextRoutePoint);
			result.Append(", action=");
			result.Append(CurrentAction);
			result.Append(", distance=");
			result.Append(Distance);
			result.Append(", lineName=");
			result.Append(Line.Name);
			result.Append(", location=");
			result.Append(Location);
			result.Append(", mot=");
			result.Append(Line.MotTypeOrCode);
			result.Append(", isHermesEvent=");
			result.Append(IsHermesEvent);
			result.Append(", isCoveredByTicket=");
			result.Append(IsCoveredByTicket);
            result.Append(", notes=");
			result.Append(Notes);
			result.Append(", plannedTime=");
			result.Append(DateTimeHelper.GetTimeString(PlannedTime, true));
			result.Append(", time=");
			result.Append(DateTimeHelper.GetTimeString(_time, true));
			result.Append(", towardsText=");
			result.Append(TowardsText);
			result.Append(", entrances=");
			// Entrances are printed as coordinate pairs.
			using (HashSet<Odv>.Enumerator it = Entrances.GetEnumerator())
			{
				while (it.MoveNext()) 
				{
					Odv entrance = it.Current;
					result.Append("(").Append(entrance.CoordX).Append(",").Append(entrance.CoordY).Append(") ");
				}
			}
			result.Append("]");
			return result.ToString();
		}

		public string Description()
		{
			var result = new StringBuilder();
			result.Append("{action:");
			result.Append(CurrentAction);
			result.Append(", lineName: ");
			result.Append(Line.Name);
			result.Append(", towards: ");
			result.Append(TowardsText);
			result.Append(", mot: ");
			result.Append(Line.MotTypeOrCode);
			result.Append(", time: ");
			result.Append(DateTimeHelper.GetTimeString(_time, true));
			result.Append(", plannedTime: ");
			result.Append(DateTimeHelper.GetTimeString(PlannedTime, true));
			result.Append(", location: ");
			result.Append(Location);
			result.Append("}");
			return result.ToString();
		}

		/// <summary>
		/// 31-based hash; each long is folded to an int by XORing its high and low 32 bits.
		/// </summary>
		public override int GetHashCode()
		{
			const int prime = 31;
			var result = 1;
			result = prime*result + CurrentAction.GetHashCode();
			result = prime*result + (Line.Name == null ? 0 : Line.Name.GetHashCode());
			result = prime*result + (Location == null ? 0 : Location.GetHashCode());
			result = prime*result + Line.MotTypeOrCode;
			result = prime*result + (int) (PlannedTime ^ (PlannedTime >> 32));
			result = prime*result + (int) (Time ^ (Time >> 32));
			result = prime*result + (TowardsText == null ? 0 : TowardsText.GetHashCode());
			return result;
		}

		/// <summary>
		/// Step kinds; member names also serve as the suffix of TripAction_ localization keys, so
		/// renaming a member changes its text lookup.
		/// </summary>
		public enum Action
		{
			NONE,
			CUSTOM,
			CONTINUE,
			CONNECTION_INFO_97,
			CONNECTION_INFO_98,
			CYCLING,
			CYCLING_ARRIVE,
			ENTER_DRIVING,
			EXIT_DRIVING,
			ENTER_VEHICLE,
			EXIT_VEHICLE,
			GOTO,
			INDOOR_NAVIGATION_ARRIVAL,
			INDOOR_NAVIGATION_DEPARTURE,
			LEFT,
			NO_ACTION,
			PASS_THROUGH_STOP,
			PLAIN_TEXT,
			REACHED_DESTINATION,
			RIGHT,
			SHARP_LEFT,
			SHARP_RIGHT,
			SLIGHT_LEFT,
			SLIGHT_RIGHT,
			STARTING_AT,
			STRAIGHT,
			TRAVERSE_CROSSING,
			UNKNOWN_TURN_DIRECTION,
			UNKNOWN_TURN_INSTRUCTION,
			WALK,
			WALK_ARRIVE,
			WALK_PT,
			WALK_U_TURN,
			ARRIVE,
			PARK,
            FOLLOW,
            LEAVE,
            ENTER,
            STOP_LOCATION_SPECIFIED,
            MODE_CHANGE,
            INSIDE_VEHICLE,
            BORDERSTOP,
            CHECKIN,
            SEGMENT,
            PARK_AND_RIDE_START,
            PARK_AND_RIDE_END,
            VALIDATE_TICKET,
            enter_wait
        }

        /// <summary>
        /// Recursive walk along Predecessor; the depth grows with the length of the chain.
        /// </summary>
        private bool DetermineIfHasPTEventBefore(TripEvent tripEvent)
        {
            if (tripEvent == null)
                return false;

            if (tripEvent.IsITEvent == false)
                return true;

            return DetermineIfHasPTEventBefore(tripEvent.Predecessor);
        }
    }
}
