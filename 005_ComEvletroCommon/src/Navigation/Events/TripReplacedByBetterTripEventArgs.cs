using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.Navigation.Events
{
	public class TripReplacedByBetterTripEventArgs : NavigationEventArgs
	{

		/// <summary>
		/// The new trip
		/// </summary>
		public Trip NewTrip { get; set; }

		/// <summary>
		/// The current trip (for which the new object is offered)
		/// </summary>
		public Trip CurrentTrip { get; set; }

		/// <summary>
		/// The index of the first partial trip that changed
		/// </summary>
		public int IndexOfFirstPartialTripThatChanged { get; set; }

		/// <summary>
		/// The mode the new trip was calculated with (gradual or total search)
		/// </summary>
		public String TripAlternativeCalculationMode { get; set; } = null;

		/// <summary>
		/// The constructor to use for full trip updates exposing both trip objects (new and current).
		/// </summary>
		/// <param name="source"></param>
		/// <param name="trip"></param>
		/// <param name="currentTrip"></param>
		public TripReplacedByBetterTripEventArgs(NavigationObserver source, Trip trip, Trip currentTrip) : base(source)
		{
			// IndexOfFirstPartialTripThatChanged is not set by this constructor and stays 0 unless
			// the caller assigns it.
			NewTrip = trip;
			CurrentTrip = currentTrip;
			TripAlternativeCalculationMode = null;
		}

        /// <summary>
        /// This constructor is if you want to execute a trip update and only expose the current trip.
        /// Warning: This means that the NewTrip is not set and that the new trip is not published.
        /// </summary>
        /// <param name="source"></param>
		public TripReplacedByBetterTripEventArgs(NavigationObserver source) : base(source)
		{
			// Neither trip is set, and IndexOfFirstPartialTripThatChanged keeps its default of 0;
			// listeners must null-check NewTrip and CurrentTrip before use.
			NewTrip = null;
			CurrentTrip = null;
			TripAlternativeCalculationMode = null;
		}

		/// <summary>
		/// Yields both trips' contents for debug reasons.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// A trip that is not set (as with the source-only constructor) is shown as empty.
			return base.ToString()
				+ ": "
				+ "\nOLD:\n"
				+ CurrentTrip?.ToDetailedString()
				+ "\nNEW:\n"
				+ NewTrip?.ToDetailedString();
		}

	}

}
