/*
 * A sharing location with an ID, a name and a Point position.
 */
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.ModeSharing.Basics
{
	public class SharingLocation
	{

		/// <summary>
		/// The location's ID
		/// </summary>
		public string Id { get; set; }

		public string Name { get; set; }

		public Point Coordinates { get; set; }

	}

}
