/*
 * Adjusts the base trip-graphic geometry. It adds top padding for an interval line with a time
 * label and widens the trip spacing. The minute interval between time lines is picked from the
 * cumulative trip duration. The first line is placed on an interval boundary, two intervals before
 * the earliest realtime departure.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.TripGraphic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;

namespace ElbeZa.Views {
	public class TELVILIATripGraphicHelper : TripGraphicHelper {

		public TELVILIATripGraphicHelper (List<Trip> trips) : base (trips)
		{
		}

		protected override void InitValues()
		{
			base.InitValues ();
			//interval line with time label
			PaddingTop += 70;
			TripWidth = 1.5f * ScaleX;

			//increase padding horizontal
			TripPaddingHorizontal = 50 * ScaleX;
			PixelsBetweenLines = 20 * ScaleY;
		}

		protected override void SetIntervalInMinutes()
		{
			int cummulatedTripDuration = GetCummulatedTripDuration ();

			int interval;
			// Durations under 12 give 1-minute lines, 12 to 23 give 2, and anything else,
			// negatives included, gives 5; e.g. 15 gives 2.
			if (cummulatedTripDuration >= 0 && cummulatedTripDuration < 12) {
				interval = 1;
			} else if (cummulatedTripDuration >= 12 && cummulatedTripDuration < 24) {
				interval = 2; 
			} else {
				interval = 5;
			}
			IntervalInMinutes = interval;
		}

		protected override void SetFirstLineTimeStamp()
		{
			long firstLineTimestamp = _trips[0].RealtimeDepartureStamp;
			foreach (Trip trip in _trips) {
				if (trip.RealtimeDepartureStamp < firstLineTimestamp) {
					firstLineTimestamp = trip.RealtimeDepartureStamp;
				}
			}
			int minutes = DateTimeHelper.GetMinutes (firstLineTimestamp);
			// Steps back one minute at a time until the minute is a multiple of the interval; e.g.
			// 10:07 with interval 5 becomes 10:05, then the step below moves it to 09:55.
			while(minutes%IntervalInMinutes != 0)
			{
				firstLineTimestamp -= DateTimeHelper.MS_PER_MIN; //one minute less
				minutes = DateTimeHelper.GetMinutes (firstLineTimestamp);
			}
			firstLineTimestamp -= (2 * IntervalInMinutes * DateTimeHelper.MS_PER_MIN); //twice the interval in minutes
			FirstLineTimestamp = firstLineTimestamp;
		}
	}
}
