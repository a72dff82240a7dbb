using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Efa.Content;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;

namespace Com.Evletro.Common.Efa.Basic
{
	/// <summary>
	/// Represents a segment of a complete <see cref="Trip"/>
	/// betweent two stops.
	/// </summary>
	/// <remarks>
	/// This is what is called a "leg" in EFA.
	/// </remarks>
	public class PartialTrip
	{
		/// <summary>
		/// Gets the arrival time of this trip segment in Unix-Timestamp, without timezone! 
		/// </summary>
		/// <value>The arrival stamp. -1 means invalid stamp</value>
		public long ArrivalStamp { get { return Destination?.RealTime ?? -1; } }

		public BookingInfo BookingInfo { get; set; }

		/// <summary>
		/// A String with Coordinate information that describes the route of this trip segment.
		/// </summary>
		/// <value>The coordinate string.</value>
		public string CoordString { get; set; }

		/// <summary>
		/// Gets the departure time of this trip segment in Unix-Timestamp, without timezone! 
		/// </summary>
		/// <value>The departure stamp. -1 means invalid stamp.</value>
		public long DepartureStamp { get { return Origin?.RealTime ?? -1; } }

		/// <summary>
		/// Gets or sets the destination <see cref="Odv"/> of this segment.
		/// </summary>
		/// <value>The destination.</value>
		public Odv Destination { get; set; }

		/// <summary>
		/// Gets or sets the elevation data.
		/// </summary>
		/// <value>The elevation data.</value>
		public ElevationData ElevationData { get; set; }

		/// <summary>
		/// Occupancy from EFA-Occ
		/// </summary>
		public int EFAOccupancy { get; set; } = -1;

		/// <summary>
		/// Is set to true iff this trip segment is purely artificial, i.e. a transfer built by the 
		/// array rather than the EFA server
		/// </summary>
		public bool IsArtificialInterchange { get; set; }

		/// <summary>
		/// Returns true if the trip segment is covered by a ticketset in <see cref="Tickets" />.
		/// </summary>
		/// <value><c>true</c> if this instance is covered by ticket; otherwise, <c>false</c>.</value>
		public bool IsCoveredByTicket { get; set; }

		/// <summary>
		/// Is this a invdidual transport (bike, foot, car)
		/// Should be handled by routing daemon.
		/// </summary>
		public bool IsIndividualTransport { get { return (this.Line.MotTypeOrCode == MeansOfTransport.WALK_IT || this.Line.MotTypeOrCode == MeansOfTransport.WALK_PT || this.Line.MotTypeOrCode == MeansOfTransport.CAR || this.Line.MotTypeOrCode == MeansOfTransport.BIKE || this.Line.MotTypeOrCode == MeansOfTransport.CARRY_BIKE); } }

		/// <summary>
		/// Is this a public transport. 
		/// </summary>
		public bool IsPublicTransport { get { return (this.Line.MotTypeOrCode <= 96); } }

		/// <summary>
		/// Is realtime data in origin and/or destination?
		/// </summary>
		public bool IsRealtimeMonitored { get; set; }

		/// <summary>
		/// Gets or sets the line.
		/// </summary>
		/// <value>The line.</value>
		public Line Line { get; set; }

		/// <summary>
		/// Gets the notes.
		/// </summary>
		/// <value>The notes.</value>
		public List<Note> Notes { get; private set; }

		/// <summary>
		/// Gets or sets the origin <see cref="Odv"/> of this segment.
		/// </summary>
		/// <value>The origin.</value>
		public Odv Origin { get; set; }

		/// <summary>
		/// Gets intermediate stops if this is a public transport trip segment. 
		/// </summary>
		public List<Odv> PassedStops { get; private set; }

		/// <summary>
		/// Uses the planned time of Destination; -1 when Destination is null.
		/// </summary>
		public long PlannedArrivalStamp { get { return Destination?.PlannedTime ?? -1; } }

		/// <summary>
		/// Uses the planned time of Origin; -1 when Origin is null.
		/// </summary>
		public long PlannedDepartureStamp { get { return Origin?.PlannedTime ?? -1; } }

		/// <summary>
		/// Gets or sets the route.
		/// </summary>
		/// <value>The route.</value>
		public Route Route
		{
			// The route is built lazily from CoordString on first read and cached; setting Route
			// to null makes the next read rebuild it as long as CoordString is not null.
			get
			{
				if (_route == null && CoordString != null)
				{
					_route = new Route();
					// Parsing must come before level adjustment, which works on the points the
					// parse produced and reads this segment's data.
					Route.ParseRoute(_route, CoordString, 0);
					Route.AdjustRoutePointLevels(_route, this);
				}
				return _route;
			}
			set { _route = value; }
		}

		private Route _route;

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Com.Evletro.Common.Efa.Basic.PartialTrip"/> is impossible.
		/// </summary>
		/// <value><c>true</c> if impossible; otherwise, <c>false</c>.</value>
		public bool ParentTripImpossible { get; set; }

		/// <summary>
		/// Gets or sets z reports.
		/// </summary>
		/// <value>The reports.</value>
		public List<Report> Reports { get; private set; }

		/// <summary>
		/// Gets the tickets.
		/// </summary>
		/// <value>The tickets.</value>
		public List<Ticket> Tickets { get; private set; }

		/// <summary>
		/// to total elevation down for this trip.
		/// </summary>
		/// <value>The total elevation down.</value>
		public int TotalElevationDown
		{
			get
			{
				int result = 0;
				foreach (TurnInstruction t in TurnInstructions)
				{
					result += t.ElevDown;
				}
				return result;
			}
		}

		/// <summary>
		/// the type of train in this trip: ICE, IC, RE, RB, SPTNV etc.
		/// GraphQL only.
		/// </summary>
		/// <value>The type of the train.</value>
		public string TrainType { get; set; }

		/// <summary>
		/// to total elevation up for this trip.
		/// </summary>
		/// <value>The total elevation up.</value>
		public int TotalElevationUp
		{
			get
			{
				int result = 0;
				foreach (TurnInstruction t in TurnInstructions)
				{
					result += t.ElevUp;
				}
				return result;
			}
		}
		/// <summary>
		/// Gets or sets the towards text.
		/// </summary>
		/// <value>The towards text.</value>
		public string TowardsText { get; set; }

		/// <summary>
		/// Gets or sets the trip code.
		/// </summary>
		/// <value>The trip code.</value>
		public string TripCode { get; set; }

		/// <summary>
		/// Get Picto instructions
		/// </summary>
		/// <value>The turn instructions.</value>
		public List<TurnInstruction> TurnInstructions { get; set; }
		public Dictionary<string, string> GenericAttributes { get; set; }

		/// <summary>
		/// Every collection starts empty and Line starts as a new instance, so the getters, Copy
		/// and ToJSON can iterate them without null checks; CoordString starts empty rather than
		/// null.
		/// </summary>
		public PartialTrip()
		{
			CoordString = "";
			GenericAttributes = new Dictionary<string, String>();
			this.Line = new Line();
			Notes = new List<Note>();
			PassedStops = new List<Odv>();
			Reports = new List<Report>();
			Tickets = new List<Ticket>();
			TurnInstructions = new List<TurnInstruction>();
		}

		/// <summary>
		/// Clears references and lists when the object is finalized; copies hold their own lists,
		/// so clearing them here does not empty those in any clone.
		/// </summary>
		~PartialTrip()
		{
			Destination = null;
			Origin = null;
			if (Notes != null) Notes.Clear();
			if (PassedStops != null) PassedStops.Clear();
			if (Reports != null) Reports.Clear();
			// Setting Route to null goes through the property setter and only drops the cached
			// route.
			this.Route = null;
			if (Tickets != null) Tickets.Clear();
			if (TurnInstructions != null) TurnInstructions.Clear();
		}

		/// <summary>
		/// Perform a deep cloning of this instance.
		/// </summary>
		/// <returns>Returns a cloned copy.</returns>
		public PartialTrip Copy()
		{
			// Origin, Destination, Line, passed stops and tickets are copied per item; Route,
			// BookingInfo and ElevationData are shared with this instance, and Notes,
			// TurnInstructions, Reports and GenericAttributes are new collections holding the same items.
			PartialTrip clone = new PartialTrip();
			clone.CoordString = CoordString;
			clone.BookingInfo = BookingInfo;
			clone.ElevationData = ElevationData;
			clone.TrainType = TrainType;
			clone.GenericAttributes = GenericAttributes == null ? null : new Dictionary<string, string>(GenericAttributes);
			if (Destination != null) clone.Destination = Destination.Copy();
			clone.IsCoveredByTicket = IsCoveredByTicket;
			clone.IsArtificialInterchange = IsArtificialInterchange;
			clone.IsRealtimeMonitored = IsRealtimeMonitored;
			clone.EFAOccupancy = EFAOccupancy;
			// Line is copied without a null check, so Line must be set before Copy is called.
			clone.Line = this.Line.Copy();
			clone.Notes = new List<Note>(Notes); // Do not copy the message since it's read-only
			if (Origin != null) clone.Origin = Origin.Copy();
			foreach (Odv o in PassedStops)
			{
				clone.PassedStops.Add(o.Copy());
			}
			clone.Reports = new List<Report>(Reports);
			clone.Route = this.Route;
			foreach (Ticket t in Tickets)
			{
				clone.Tickets.Add(new Ticket(t));
			}
			clone.TowardsText = TowardsText;
			clone.TripCode = TripCode;
			clone.TurnInstructions = TurnInstructions == null ? null : new List<TurnInstruction>(TurnInstructions); // Do not copy the message, it is read-only
			clone.ParentTripImpossible = ParentTripImpossible;
			return clone;
		}

		/// <summary>
		/// Equality uses stops, planned times and line only; realtime values, tickets and notes do
		/// not affect it. Origin, Destination and Line must not be null, or this throws.
		/// </summary>
		public override bool Equals(Object obj)
		{
			if (obj == null || !(obj is PartialTrip)) return false;
			PartialTrip other = (PartialTrip)obj;
			if ((!Origin.Equals(other.Origin)) ||
				(!Destination.Equals(other.Destination)) ||
				(Origin.PlannedTime != other.Origin.PlannedTime) ||
				(Destination.PlannedTime != other.Destination.PlannedTime) ||
				(!Line.Equals(other.Line)))
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Hashes the same fields Equals compares, so equal segments give equal hashes; throws if
		/// Origin, Destination or Line is null.
		/// </summary>
		public override int GetHashCode()
		{
			return
				(((((13 * 7) + Origin.GetHashCode()) * 7
				+ Destination.GetHashCode()) * 7
				+ Origin.PlannedTime.GetHashCode()) * 7
				+ Destination.PlannedTime.GetHashCode()) * 7
				+ Line.GetHashCode();
		}

		/// <summary>
		/// Returns true if there has been a realtime update to this instance.
		/// </summary>
		/// <returns><c>true</c>, if realtime has changed, <c>false</c> otherwise.</returns>
		/// <param name="opt">The current state of this instance</param>
		public bool HasRealtimeChanged(PartialTrip opt)
		{
			// Compares only realtime values at origin and destination; a change at a passed stop
			// alone gives false.
			bool ov = (this.Origin.RealTime == opt.Origin.RealTime);
			bool dv = (this.Destination.RealTime == opt.Destination.RealTime);

			return !(ov && dv);
		}

		/// <summary>
		/// If this instance and PartialTrip other have identical contents
		/// in all relevant infos (backendinfos, timetadata, realdata)
		/// returns true.
		/// </summary>
		/// <returns><c>true</c>, if time invariant was ised, <c>false</c> otherwise.</returns>
		/// <param name="other">The instance to compare this instance against</param>
		public bool IsTimeInvariant(PartialTrip other)
		{
			// Unlike Equals, this compares stop ids, line number and MOT code rather than whole
			// objects; Id and Number must not be null on this instance.
			bool originId = this.Origin.Id.Equals(other.Origin.Id);
			bool destinationId = this.Destination.Id.Equals(other.Destination.Id);
			bool plannedOriginTime = this.Origin.PlannedTime == other.Origin.PlannedTime;
			bool plannedDestinationTime = this.Destination.PlannedTime == other.Destination.PlannedTime;
			bool routeTypeMotType = this.Line.MotTypeOrCode == other.Line.MotTypeOrCode;
			bool routeTypeLine = this.Line.Number.Equals(other.Line.Number);
			// When this TowardsText is null the towards text is not compared at all, whatever the
			// other one holds.
			bool towards = true;
			if (this.TowardsText != null)
			{
				towards = this.TowardsText.Equals(other.TowardsText);
			}
			return (originId && destinationId && plannedOriginTime && plannedDestinationTime && routeTypeMotType && routeTypeLine && towards);
		}

		public override string ToString()
		{
			// Delay is shown as whole minutes, so times are taken as milliseconds: a delay of
			// 150000 becomes "+2".
			return DateTimeHelper.GetTimeString(Origin.PlannedTime) +
				(IsRealtimeMonitored ? "+" + ((Origin.RealTime - Origin.PlannedTime) / DateTimeHelper.MS_PER_MIN).ToString() : "") +
				" (" + Origin.Id + ", " + Origin.FullName + ") -> " +
				Line.Number +
				" -> " +
				DateTimeHelper.GetTimeString(Destination.PlannedTime) +
				(IsRealtimeMonitored ? "+" + ((Destination.RealTime - Destination.PlannedTime) / DateTimeHelper.MS_PER_MIN).ToString() : "") +
					" (" + Destination.Id + ", " + Destination.FullName + ")";
		}

		/// <summary>
		/// Clears realtime on origin, destination and every passed stop; Origin and Destination
		/// must be set.
		/// </summary>
		internal void ClearRealTime()
		{
			IsRealtimeMonitored = false;
			Origin.ClearRealTime();
			Destination.ClearRealTime();
			foreach (Odv f in PassedStops)
			{
				f.ClearRealTime();
			}
		}

		#region JSON

		public static PartialTrip FromJSON(JObject json)
		{
			PartialTrip pt = new PartialTrip();
			// origin, dest and line are required in the JSON; hasRealtime is cast to bool and
			// throws if it is absent.
			Odv origin = Odv.FromJSON((JObject)json["origin"]);
			pt.Origin = origin;
			Odv dest = Odv.FromJSON((JObject)json["dest"]);
			pt.Destination = dest;
			Line line = Line.FromJSON((JObject)json["line"]);
			pt.Line = line;
			if (json["attr"] != null)
			{
				foreach (JProperty p in ((JObject)json["attr"]).Properties())
				{
					// Add throws on a duplicate key, which cannot occur here because JSON property
					// names come from a single object.
					pt.GenericAttributes.Add(p.Name, p.Value.ToString());
				}
			}
			pt.IsRealtimeMonitored = (bool)json["hasRealtime"];
			if (json["notes"] != null)
			{
				EvletroLogger.v(json.ToString());
				foreach (JToken t in (JArray)json["notes"])
				{
					Note n = Note.FromJSON((JObject)t);
					pt.Notes.Add(n);
				}
			}
			if (json["passed"] != null)
			{
				foreach (JToken f in (JArray)json["passed"])
				{
					Odv odv = Odv.FromJSON((JObject)f);
					pt.PassedStops.Add(odv);
				}
			}
			// Route is always parsed here, even when the route string is absent, so ToJSON's null
			// check never skips it for parsed segments.
			string routeString = (string)json["route"];
			pt.Route = new Route();
			Route.ParseRoute(pt.Route, routeString, 0);
			pt.TripCode = (string)json["tripCode"];
			if (json["turnInstructions"] != null)
			{
				foreach (JToken turnToken in (JArray)json["turnInstructions"])
				{
					TurnInstruction turn = TurnInstruction.FromJSON((JObject)turnToken);
					pt.TurnInstructions.Add(turn);
				}
			}
			return pt;
		}

		public JObject ToJSON()
		{
			JObject json = new JObject();
			JObject origin = Origin.ToJSON();
			json.Add("origin", origin);
			JObject dest = Destination.ToJSON();
			json.Add("dest", dest);
			JObject line = Line.ToJSON();
			json.Add("line", line);
			// Writes the same keys FromJSON reads, so a segment survives a round trip except for
			// the fields not listed here, such as tickets, reports and booking info.
			if (GenericAttributes != null)
			{
				JObject attr = new JObject();
				json.Add("attr", attr);
				foreach (string k in GenericAttributes.Keys)
				{
					attr.Add(k, GenericAttributes[k]);
				}
			}
			json.Add("hasRealtime", IsRealtimeMonitored);
			if (Notes != null)//we can store notes 
			{
				JArray notes = new JArray();
				foreach (Note n in Notes)
				{
					JObject note = n.ToJSON();
					notes.Add(note);
				}
				json.Add("notes", notes);
			}
			if (PassedStops != null)
			{
				JArray passed = new JArray();
				foreach (Odv p in PassedStops)
				{
					JObject odv = p.ToJSON();
					passed.Add(odv);
				}
				json.Add("passed", passed);
			}
			if (Route != null)
			{
				string routeString = Route.CreateRouteString(Route);
				json.Add("route", routeString);
			}
			json.Add("tripCode", TripCode);
			if (TurnInstructions != null)
			{
				JArray turnInstructions = new JArray();
				foreach (TurnInstruction TI in TurnInstructions)
				{
					JObject turnInstruction = TI.ToJSON();
					turnInstructions.Add(turnInstruction);
				}
				json.Add("turnInstructions", turnInstructions);
			}
			return json;
		}
		#endregion
	}
}
