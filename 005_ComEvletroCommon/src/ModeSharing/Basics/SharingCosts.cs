/*
 * Holds a rental's price and currency; Price stays -1 until assigned.
 */
namespace Com.Evletro.Common.ModeSharing.Basics
{
	public class SharingCosts
	{

		public string Currency { get; set; }

		public double Price { get; set; } = -1;

	}

}
