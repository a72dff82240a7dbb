using Com.Evletro.Common.Efa.Basic;
using static Com.Evletro.Common.Efa.Basic.Odv;

namespace Com.Evletro.Common.ModeSharing.Basics
{
	public class SharingBooking
	{

		/// <summary>
		/// The bike's id (bikename)
		/// </summary>
		public Vehicle Vehicle { get; set; }

		/// <summary>
		/// The booking's ID
		/// </summary>
		public string Code { get; set; }

		public SharingLocation Origin { get; set; }

		public SharingLocation Destination { get; set; }

		/// <summary>
		/// The booking's creation date (as unix timestamp in milliseconds)
		/// </summary>
		public long StartingTime { get; set; } = -1;

		/// <summary>
		/// The booking's expiration date (as unix timestamp in milliseconds)
		/// </summary>
		public long EndingTime { get; set; } = -1;

		/// <summary>
		/// -1 marks "no price known", not a refund.
		/// </summary>
		public double Price { get; set; } = -1;

	}

}
