/*
 * Builds shareable text for a Trip in two forms: an HTML body for email and a plain-text body for
 * SMS, both made by the same walk over the event list that TripEvent.GenerateFromTrip produces.
 * Each form writes a localized header with origin and destination, then the date and time range
 * with its duration, then one paragraph per start, ride or walk event. A ride paragraph pairs an
 * enter event with the next exit event and can end with a stop count and ride time from
 * SetPassedStops and GetDuration. The instance side keeps a trip set by SetTrip and, on Share,
 * hands the title and the plain-text body to a platform sharing service, so SetTrip must come
 * first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Common.Sharing.Trips
{

	public class TripSharingProvider : IShareableTripProvider, IShareableContentProvider
	{

		/// <summary>
		/// Returns an empty string for a null trip; otherwise the result is a full html/body
		/// document whose paragraphs are separated by double br tags.
		/// </summary>
		public static string CreateEmailHtmlContent(Trip trip)
		{
			if (trip == null)
			{
				return string.Empty;
			}

			StringBuilder message = new StringBuilder("<html><head></head><body>");

			string title = I18n.I18n.Get("ShareTripHeader");
			// The localized header is a template in which the -ORIGIN- and -DESTINATION- tokens
			// are replaced by the stops' full names.
			title = title.Replace("-ORIGIN-", trip.Origin.FullName);
			title = title.Replace("-DESTINATION-", trip.Destination.FullName);
			message.Append("<b><u>" + title + "</u></b>");
			message.Append("<br/>");

			string departureDate = DateTimeHelper.GetDateString(trip.RealtimeDepartureStamp);
			string arrivalDate = DateTimeHelper.GetDateString(trip.RealtimeArrivalStamp);
			long departureStamp = trip.RealtimeDepartureStamp;

			// Dates are compared as formatted strings: a same-day trip prints the date once on its
			// own line, while a trip that crosses midnight prefixes each time with its own date.
			if (departureDate.Equals(arrivalDate))
			{
				message.Append("<u>" + departureDate + "</u>");
				message.Append("<br/>");
				message.Append(" <u>" + DateTimeHelper.GetTimeString(departureStamp, true) + " - " + DateTimeHelper.GetTimeString(trip.RealtimeArrivalStamp, true) + " (" + DateTimeHelper.GetDurationStringFromDepartureToArrival(departureStamp, trip.RealtimeArrivalStamp) + "):</u>");
			}
			else
			{
				message.Append(" <u>" + departureDate + " " + DateTimeHelper.GetTimeString(departureStamp, true) + " - " + arrivalDate + " " + DateTimeHelper.GetTimeString(trip.RealtimeArrivalStamp, true) + " (" + DateTimeHelper.GetDurationStringFromDepartureToArrival(departureStamp, trip.RealtimeArrivalStamp) + "):</u>");
			}
			message.Append("<br/>");
			message.Append("<br/>");

			List<TripEvent> events = TripEvent.GenerateFromTrip(trip, false);
			// The index i is also moved forward inside the ride branch, so the events a ride
			// consumes are not visited again by this loop.
			for (int i = 0; i < events.Count; i++)
			{
				TripEvent currentTripEvent = events[i];
				// Events whose line code is 99 produce no output at all.
				if (currentTripEvent.Line.MotTypeOrCode != 99)
				{
					if (TripEvent.Action.STARTING_AT == currentTripEvent.CurrentAction)
					{
						message.Append(I18n.I18n.Get("TripDetail_" + currentTripEvent.ActionName) + " " + I18n.I18n.Get("Departure_DirectionLabel_Arrival") + " " + currentTripEvent.Location.FullName);
						message.Append("<br/><br/>");
					}
					else if (TripEvent.Action.ENTER_VEHICLE == currentTripEvent.CurrentAction || TripEvent.Action.ENTER_DRIVING == currentTripEvent.CurrentAction)
					{
						TripEvent endTripEvent = null;
						// The scan advances the outer i itself: with events [enter, stop, exit,
						// walk] starting at i = 0, it stops with i = 2, so the outer loop goes on
						// at the walk. If no exit is found, i ends at the last index and every
						// remaining event is skipped.
						for (int j = (i + 1); j < events.Count; j++)
						{
							i++;
							if (TripEvent.Action.EXIT_VEHICLE == events[i].CurrentAction || TripEvent.Action.EXIT_DRIVING == events[i].CurrentAction)
							{
								endTripEvent = events[i];
								break;
							}
						}

						// A ride with no matching exit writes nothing.
						if (endTripEvent != null)
						{
							string lineName = currentTripEvent.GetDisplayLineName();
							string lineTypePrefix = "Mot_" + currentTripEvent.Line.MotTypeOrCode;
							string prefixNameFromConfig = I18n.I18n.Get(lineTypePrefix);
							// A lookup result that is empty or equal to its own key counts as no
							// prefix. The prefix is also left off when the line name already
							// equals it, so the mode label is not written twice.
							if (!prefixNameFromConfig.Equals(lineTypePrefix) && prefixNameFromConfig.Length > 0)
							{
								if (!lineName.Equals(prefixNameFromConfig))
								{
									lineName = prefixNameFromConfig + " " + lineName;
								}
							}
							message.Append(DateTimeHelper.GetTimeString(currentTripEvent.Time, true) + " " + lineName + " " + I18n.I18n.Get("TripDetail_Direction") + " " + currentTripEvent.TowardsText + " " + currentTripEvent.Location.FullNameWithPlatform + " -> " + DateTimeHelper.GetTimeString(endTripEvent.Time, true) + " " + endTripEvent.Location.FullNameWithPlatform);

							// Only vehicle rides, not driving legs, get the stop and time suffix,
							// and only when a line name is present.
							if (TripEvent.Action.ENTER_VEHICLE == currentTripEvent.CurrentAction && !string.IsNullOrEmpty(lineName))
							{
								message.Append(" " + SetPassedStops(currentTripEvent));
							}
							message.Append("<br/><br/>");

						}
					}
					else if (TripEvent.Action.WALK_ARRIVE == currentTripEvent.CurrentAction)
					{
						message.Append(I18n.I18n.Get("TripDetail_" + currentTripEvent.ActionName) + " " + currentTripEvent.Location.FullNameWithPlatform);
						message.Append("<br/><br/>");
					}
					else if (TripEvent.Action.WALK == currentTripEvent.CurrentAction)
					{
						message.Append(I18n.I18n.Get("TripDetail_" + currentTripEvent.ActionName) + " " + currentTripEvent.Location.FullNameWithPlatform);
						message.Append("<br/>");
						// Walk paragraphs add a second line with the distance in meters and the
						// walk duration.
						message.Append(currentTripEvent.Distance + " " + I18n.I18n.Get("Meters") + ", " + DateTimeHelper.GetDurationStringFromDuration(currentTripEvent.Duration));
						message.Append("<br/><br/>");
					}
				}
			}

			message.Append("</body></html>");

			return message.ToString();
		}

		/// <summary>
		/// Mirrors CreateEmailHtmlContent step for step, but writes newlines instead of br tags and
		/// adds no markup, so the two bodies should be changed together.
		/// </summary>
		public static string CreateSMSContent(Trip trip)
		{
			if (trip == null)
			{
				return string.Empty;
			}

			StringBuilder message = new StringBuilder();

			string title = I18n.I18n.Get("ShareTripHeader");
			title = title.Replace("-ORIGIN-", trip.Origin.FullName);
			title = title.Replace("-DESTINATION-", trip.Destination.FullName);
			message.Append(title);
			message.Append("\n");

			// The second newline leaves a blank line between the header and the date line.
			message.Append("\n");

			string departureDate = DateTimeHelper.GetDateString(trip.RealtimeDepartureStamp);
			string arrivalDate = DateTimeHelper.GetDateString(trip.RealtimeArrivalStamp);
			long departureStamp = trip.RealtimeDepartureStamp;

			if (departureDate.Equals(arrivalDate))
			{
				message.Append(departureDate);
				message.Append("\n");
				message.Append(DateTimeHelper.GetTimeString(departureStamp, true) + " - " + DateTimeHelper.GetTimeString(trip.RealtimeArrivalStamp, true) + " (" + DateTimeHelper.GetDurationStringFromDepartureToArrival(departureStamp, trip.RealtimeArrivalStamp) + "):");
			}
			else
			{
				message.Append(departureDate + " " + DateTimeHelper.GetTimeString(departureStamp, true) + " - " + arrivalDate + " " + DateTimeHelper.GetTimeString(trip.RealtimeArrivalStamp, true) + " (" + DateTimeHelper.GetDurationStringFromDepartureToArrival(departureStamp, trip.RealtimeArrivalStamp) + "):");
			}
			message.Append("\n");
			message.Append("\n");

			List<TripEvent> events = TripEvent.GenerateFromTrip(trip, false);
			for (int i = 0; i < events.Count; i++)
			{
				TripEvent currentTripEvent = events[i];
				if (currentTripEvent.Line.MotTypeOrCode != 99)
				{
					if (TripEvent.Action.STARTING_AT == currentTripEvent.CurrentAction)
					{
						message.Append(I18n.I18n.Get("TripDetail_" + currentTripEvent.ActionName) + " " + I18n.I18n.Get("Departure_DirectionLabel_Arrival") + " " + currentTripEvent.Location.FullName);
						message.Append("\n\n");
					}
					else if (TripEvent.Action.ENTER_VEHICLE == currentTripEvent.CurrentAction || TripEvent.Action.ENTER_DRIVING == currentTripEvent.CurrentAction)
					{
						TripEvent endTripEvent = null;
						// Same forward scan as in the email body: it moves i past the exit event,
						// or to the end of the list if no exit follows.
						for (int j = (i + 1); j < events.Count; j++)
						{
							i++;
							if (TripEvent.Action.EXIT_VEHICLE == events[i].CurrentAction || TripEvent.Action.EXIT_DRIVING == events[i].CurrentAction)
							{
								endTripEvent = events[i];
								break;
							}
						}

						if (endTripEvent != null)
						{
							string lineName = currentTripEvent.GetDisplayLineName();
							string lineTypePrefix = "Mot_" + currentTripEvent.Line.MotTypeOrCode;
							string prefixNameFromConfig = I18n.I18n.Get(lineTypePrefix);
							if (!prefixNameFromConfig.Equals(lineTypePrefix) && prefixNameFromConfig.Length > 0)
							{
								if (!lineName.Equals(prefixNameFromConfig))
								{
									lineName = prefixNameFromConfig + " " + lineName;
								}
							}
							message.Append(DateTimeHelper.GetTimeString(currentTripEvent.Time, true) + " " + lineName + " " + I18n.I18n.Get("TripDetail_Direction") + " " + currentTripEvent.TowardsText + " " + currentTripEvent.Location.FullNameWithPlatform + " -> " + DateTimeHelper.GetTimeString(endTripEvent.Time, true) + " " + endTripEvent.Location.FullNameWithPlatform);

							if (TripEvent.Action.ENTER_VEHICLE == currentTripEvent.CurrentAction && !string.IsNullOrEmpty(lineName))
							{
								message.Append(" " + SetPassedStops(currentTripEvent));
							}
							message.Append("\n\n");

						}
					}
					else if (TripEvent.Action.WALK_ARRIVE == currentTripEvent.CurrentAction)
					{
						message.Append(I18n.I18n.Get("TripDetail_" + currentTripEvent.ActionName) + " " + currentTripEvent.Location.FullNameWithPlatform);
						message.Append("\n\n");
					}
					else if (TripEvent.Action.WALK == currentTripEvent.CurrentAction)
					{
						message.Append(I18n.I18n.Get("TripDetail_" + currentTripEvent.ActionName) + " " + currentTripEvent.Location.FullNameWithPlatform);
						message.Append("\n");
						message.Append(currentTripEvent.Distance + " " + I18n.I18n.Get("Meters") + ", " + DateTimeHelper.GetDurationStringFromDuration(currentTripEvent.Duration));
						message.Append("\n\n");
					}
				}
			}

			return message.ToString();
		}

		/// <summary>
		/// Returns text such as " (4 stops, &lt;duration&gt;)", where the count is the child events
		/// plus one, so 3 child events give 4. It returns an empty string when there are no child
		/// events or when GetDuration is zero or less, including its -1 result for a missing
		/// successor.
		/// </summary>
		private static string SetPassedStops(TripEvent tripEvent)
		{
			if (tripEvent.ChildEvents.Count > 0)
			{
				var childEvents = tripEvent.ChildEvents;
				if (GetDuration(tripEvent) > 0)
				{
					StringBuilder stringBuilder = new StringBuilder();
					stringBuilder.Append(" (");
					stringBuilder.Append(childEvents.Count + 1);
					stringBuilder.Append(" ");
					stringBuilder.Append(I18n.I18n.Get("TripDetail_stops"));
					stringBuilder.Append(",");
					stringBuilder.Append(" ");
					// GetDuration is called a second time here; it reads only the event, so both
					// calls give the same value.
					string time = DateTimeHelper.GetDurationStringFromDuration(GetDuration(tripEvent));
					stringBuilder.Append(time);
					stringBuilder.Append(")");
					return stringBuilder.ToString();
				}
				else
				{
					return string.Empty;
				}
			}
			else
			{
				return string.Empty;
			}
		}

		/// <summary>
		/// Gives the time from this event to its successor as a difference of stamps, e.g. 1600 -
		/// 1000 = 600. It returns -1 when there is no successor. When the successor is
		/// CONNECTION_INFO_97, that successor's location RealTime is used instead of its Time.
		/// </summary>
		private static long GetDuration(TripEvent tripEvent)
		{
			long seconds = -1;
			if (tripEvent.Successor != null){
				if(tripEvent.Successor.CurrentAction == TripEvent.Action.CONNECTION_INFO_97){
					 seconds = tripEvent.Successor.Location.RealTime - tripEvent.Time;
				}else{
					 seconds = tripEvent.Successor.Time - tripEvent.Time;
				}
			}

			return seconds;
		}

		public string Label
		{
			get
			{
				return "ShareTrip";
			}
		}

		/// <summary>
		/// Null until SetTrip is called; Share reads it.
		/// </summary>
		private Trip _trip;

		public void SetTrip(Trip trip)
		{

			this._trip = trip;
		}

		/// <summary>
		/// Builds the same localized title as the body header and gets a new ISharingService
		/// instance on each call. Any exception is logged and gives false, including the one raised
		/// when no trip was set, so true only means ShareText returned without throwing.
		/// </summary>
		public async Task<bool> Share()
		{
			try
			{

				string title = I18n.I18n.Get("ShareTripHeader");
				title = title.Replace("-ORIGIN-", _trip.Origin.FullName);
				title = title.Replace("-DESTINATION-", _trip.Destination.FullName);

				// The SMS plain-text body is shared, not the HTML one; the trip object is passed
				// along too.
				DependencyService.Get<ISharingService>(DependencyFetchTarget.NewInstance).ShareText(title, TripSharingProvider.CreateSMSContent(_trip), _trip);

				return true;
			}
			catch (Exception e)
			{
				EvletroLogger.e(e);
				return false;
			}

		}
	}
}
