using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.Navigation.Events
{
	public class UpdateOnCurrentTripEventArgs : NavigationEventArgs
	{

		public int ChildEventIndex { get; set; }

		public TripEvent TripEvent { get; set; }

		public TripEventSuggestionType Type { get; set; }
		public enum TripEventSuggestionType {
				/// <summary>
				/// User could walk faster to reach connection in time
				/// </summary>
				Soon,
				/// <summary>
				/// User needs to do something now
				/// </summary>
				Now,
                /// <summary>
                /// User only needs to remember event
                /// </summary>
                Reminder
			}

		/// <summary>
		/// The constructor to use for updates exposing the trip event.
		/// </summary>
		/// <param name="source"></param>
		/// <param name="tripEvent"></param>
		public UpdateOnCurrentTripEventArgs(NavigationObserver source, TripEvent tripEvent) : base(source)
		{
			TripEvent = tripEvent;
			// Both constructors default to Now and ChildEventIndex -1; callers change these
			// afterwards for child events or softer suggestions.
			Type = TripEventSuggestionType.Now;
			ChildEventIndex = -1;
		}

        /// <summary>
        /// This constructor is if you want to execute an update without a trip event.
        /// Warning: This means that the TripEvent is not set.
        /// </summary>
        /// <param name="source"></param>
		public UpdateOnCurrentTripEventArgs(NavigationObserver source) : base(source)
		{
			TripEvent = null;
			Type = TripEventSuggestionType.Now;
			ChildEventIndex = -1;
		}

		public override string ToString()
		{
			TripEvent print = TripEvent;
			// -1 means "print the parent event"; any other value must be a valid index into
			// TripEvent.ChildEvents or this throws.
			if (ChildEventIndex != -1)
			{
				// Requires TripEvent to be non-null, which the source-only constructor does not
				// guarantee.
				print = TripEvent.ChildEvents[ChildEventIndex];
			}

			if (print == null)
			{
				return base.ToString();
			}

			return base.ToString()
				+ ": "
				+ string.Format("{0}: {1}",
					Com.Evletro.Common.Util.Helpers.DateTimeHelper.GetTimeString(print.Time),
					print.ToString()
				);
		}

	}

}
