using Com.Evletro.Common.Efa.Basic;
using static Com.Evletro.Common.Efa.Basic.Odv;
using Com.Evletro.Common.Util.Location;
using System.Linq;

namespace Com.Evletro.Common.ModeSharing.Basics
{
	/// <summary>
	/// Collects all details about a rental. May contain a booking or not. In contrast to that a booking always is a rental.
	/// </summary>
	public class SharingRental
    {

        /// <summary>
        /// The bike's ID
        /// </summary>
		public string Code { get; set; }

		/// <summary>
		/// Not used by iFahrplan. Only relevant if the user is a evletro developer.
		/// </summary>
		public string LockCode { get; set; }

		/// <summary>
		/// The rental's begin
		/// </summary>
		public long StartingTime { get; set; }

		/// <summary>
		/// The rental's end
		/// </summary>
		public long EndingTime { get; set; }

		/// <summary>
		/// Indicates whether this rental is paused at the moment.
		/// </summary>
		public bool IsPaused { get; set; }

		/// <summary>
		/// The start of the rental if applicable or simply the bike's current position
		/// </summary>
		public SharingLocation Origin { get; set; }

		/// <summary>
		/// The rental's end if applicable or simply the bike's current position
		/// </summary>
		public SharingLocation Destination { get; set; }

		/// <summary>
		/// The rented bike
		/// </summary>
		public Vehicle Vehicle { get; set; }

		/// <summary>
		/// The costs of the rental
		/// </summary>
		public SharingCosts Costs { get; set; }

		/// <summary>
		/// A system message (e.g. from the control room)
		/// </summary>
		public SharingSystemMessage SystemMessage { get; set; }

	}

}
