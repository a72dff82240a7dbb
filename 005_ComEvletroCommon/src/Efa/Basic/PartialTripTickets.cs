using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Basic
{
	/// <summary>
	/// Groups the tickets of a complete <see cref="Trip" /> by its
	/// <see cref="PartialTrip" /> parts.
	/// </summary>
	/// <remarks>
	/// <para>
	/// Tickets are described in terms of the legs they can be used
	/// for: Each ticket has a starting leg (the index of the trip
	/// segment at which the journey starts), and an ending leg (the
	/// index of the trip segment at which the journey stops). For
	/// example the description for a ticket usable like this:
	/// </para>
	/// <para>
	/// Source walking -> ULM (Bus) -> Ulm (IC) -> München (S) ->Target walking
	/// </para>
	/// <para>
	/// would have a startingLeg of 1 and an endingLeg of 3.
	/// </para>
	/// </remarks>
	public class PartialTripTickets
	{
		/// <summary>
		/// Holds at most one group for each from and to leg pair when filled through the builder.
		/// </summary>
		protected List<Group> _groups = new List<Group>();

		/// <summary>
		/// Gets a value indicating whether this instance is empty (the
		/// trip has no tickets).
		/// </summary>
		/// <value><c>true</c> if this instance is empty; otherwise, <c>false</c>.</value>
		public bool IsEmpty { get { return _groups.Count == 0; } }

		/// <summary>
		/// Iterates over tickets that have more than one legs in their
		/// valid range.
		/// </summary>
		/// <returns>The leg groups.</returns>
		public IEnumerable<Group> MultiLegGroups()
		{
			foreach (Group g in _groups)
			{
				if (!g.IsSingleLeg)
				{
					yield return g;
				}
			}
		}

		/// <summary>
		/// Iterates over all tickets that only cover one leg.
		/// </summary>
		/// <returns>The leg groups.</returns>
		public IEnumerable<Group> SingleLegGroups()
		{
			foreach (Group g in _groups)
			{
				if (g.IsSingleLeg)
				{
					yield return g;
				}
			}
		}

		/// <summary>
		/// Iterates over all tickets up to some index in the trip.
		/// </summary>
		/// <returns>The leg groups up to a leg.</returns>
		/// <param name="index">The index of the leg to calculate all
		/// leg groups up to.</param>
		public IEnumerable<Group> SingleLegGroupsUpToIndex(int idx, bool fillGaps)
		{
			// Looks only at single-leg groups for legs 0 to idx - 1; groups spanning several legs
			// are never returned.
			for (int i = 0; i < idx; i++)
			{
				Group g = this.GroupForIndex(i);
				if (g == null)
				{
					// With fillGaps a placeholder group whose Tickets is null stands in for a leg
					// without tickets, so callers must check Tickets before use.
					if (fillGaps) yield return new Group(i, i, null);
				}
				else
				{
					yield return g;
				}
			}
		}

		/// <summary>
		/// Gets the group in this obect valid for the given from- and to-leg.
		/// </summary>
		/// <returns>The group, or null if the object has no matching group.</returns>
		/// <param name="from">The from-leg.</param>
		/// <param name="to">The to-leg.</param>
		public Group GroupForFromTo(int from, int to)
		{
			// Returns the first match or null; the lookup is linear in the number of groups.
			return this._groups.Find(g => g.FromLeg == from && g.ToLeg == to);
		}

		/// <summary>
		/// Gets tickets to cover a single leg (valid for this leg only).
		/// </summary>
		/// <returns>Thte tickets to get to a leg.</returns>
		/// <param name="idx">Index of the leg.</param>
		public Group GroupForIndex(int idx)
		{
			return this.GroupForFromTo(idx, idx);
		}

		/// <summary>
		/// Describes tickets valid for a TripSet.
		/// </summary>
		/// <remarks>
		/// <para>
		/// Each group has a PartialTrip part that must be covered by a certain
		/// set of tickets in order for the whole partial trip to be deemed
		/// coverd by ticket.
		/// </para>
		/// <para>
		/// For example, legs 0...3 may be one ticket, whereas 1...2 might be
		/// another. That is represented by 2 groups with from- and to-leg set
		/// to 0 and 3 in the first case, and 1 and 2 in the second case.
		/// </para>
		/// </remarks>
		public class Group
		{
			/// <summary>
			/// Gets the index of the starting [PartialTrip] in the trip this object represents.
			/// </summary>
			/// <value>From leg.</value>
			public int FromLeg { get; }

			/// <summary>
			/// Gets the index of the ending [PartialTrip] in the trip this object represents.
			/// </summary>
			/// <value>To leg.</value>
			public int ToLeg { get; }
			/// <summary>
			/// Gets the tickets that will get a passenger from the <see cref="FromLeg" /> 
			/// to the <see cref="ToLeg" />.
			/// </summary>
			/// <value>The tickets.</value>
			public IReadOnlyList<Ticket> Tickets { get; }

			/// <summary>
			/// Gets a value indicating whether this instance is a single leg ticket,
			/// iow it has from- and to-leg identical.
			/// </summary>
			/// <value><c>true</c> if this instance is single leg; otherwise, <c>false</c>.</value>
			public bool IsSingleLeg { get => FromLeg == ToLeg; }


			/// <summary>
			/// The tickets list is stored by reference, not copied, and the builder later adds to
			/// it through this same reference.
			/// </summary>
			public Group(int fromLeg, int toLeg, List<Ticket> tickets)
			{
				this.FromLeg = fromLeg;
				this.ToLeg = toLeg;
				this.Tickets = tickets;
			}
		}
	}
}
