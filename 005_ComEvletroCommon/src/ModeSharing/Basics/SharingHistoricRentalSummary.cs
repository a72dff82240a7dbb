/*
 * Groups rentals under DayOfRental. OverallDuration sums each rental's absolute end-minus-start
 * span on every read and gives 0 when Rentals is null or empty.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.ModeSharing.Basics
{
	public class SharingHistoricRentalSummary
	{

		public long DayOfRental { get; set; }

		public long OverallDuration
		{
			get
			{
				long sum = 0L;
				if (Rentals != null)
				{
					foreach (SharingRental rental in Rentals)
					{
						sum += Math.Abs(rental.EndingTime - rental.StartingTime);
					}
				}
				return sum;
			}
		}

		public List<SharingRental> Rentals { get; set; }

	}

}
