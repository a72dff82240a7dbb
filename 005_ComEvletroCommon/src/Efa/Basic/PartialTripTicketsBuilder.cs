using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Basic
{
	/// <summary>
	/// Builds a PartialTripTickets object one ticket at a time.
	/// </summary>
	public class PartialTripTicketsBuilder : PartialTripTickets
	{
		/// <summary>
		/// Adds the entry to the instance.
		/// </summary>
		/// <param name="entry">The ticket to add.</param>
		public void AddTicket(Ticket entry)
		{
			// Tickets with the same from and to leg go into one shared group; a new group is
			// created only for a new pair.
			Group g = this.GroupForFromTo(entry.FromPr, entry.ToPr);
			if (g != null)
			{
				((List<Ticket>)g.Tickets).Add(entry);
			}
			else
			{
				// Groups created here are always backed by List<Ticket>, which the casts in this
				// class depend on.
				this._groups.Add(new Group(entry.FromPr, entry.ToPr, new List<Ticket>() { entry }));
			}
		}

		/// <summary>
		/// Adds tickets that have the same from-pr and to-pr properties.
		/// </summary>
		/// <param name="tickets">The tickets to add; they must all have the same from-pr
		/// and to-pr properties.</param>
		public void AddTickets(IEnumerable<Ticket> tickets)
		{
			foreach (Ticket ticket in tickets)
			{
				this.AddTicket(ticket);
			}
		}

		/// <summary>
		/// Adds the tickets.
		/// </summary>
		/// <param name="tickets">Tickets.</param>
		/// <param name="fromPr">From pr.</param>
		/// <param name="toPr">To pr.</param>
		public void AddTickets(IEnumerable<Ticket> tickets, int fromPr, int toPr)
		{
			// Unlike AddTicket, the legs come from the arguments, not from the tickets themselves.
			Group g = this.GroupForFromTo(fromPr, toPr);
			if (g == null)
			{
				g = new Group(fromPr, toPr, new List<Ticket>());
				this._groups.Add(g);
			}
			((List<Ticket>)g.Tickets).AddRange(tickets);
		}

		/// <summary>
		/// Sorts the contents of this instance to make sure tickets are in 
		/// sequence of their from- and to-legs, and returns it.
		/// </summary>
		/// <returns>The current PartialTripTickets, sorted.</returns>
		public PartialTripTickets Build()
		{
			// Sorts by FromLeg only; groups with the same start keep no fixed order because
			// List.Sort is not stable.
			this._groups.Sort(delegate (Group a, Group b) { return a.FromLeg - b.FromLeg; });
			return this;
		}
	}
}
