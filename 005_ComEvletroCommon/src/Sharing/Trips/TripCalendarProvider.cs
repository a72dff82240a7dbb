using System;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Sharing.Trips
{
	/// <summary>
	/// Puts a trip into the device calendar: titled like the shared trip, from the realtime
	/// departure to the realtime arrival, with the trip's text as details.
	/// </summary>
	public class TripCalendarProvider : IShareableTripProvider, IShareableContentProvider
	{
		private Trip _trip;

		/// <summary>
		/// The key identifying this provider.
		/// </summary>
		public string Label
		{
			get
			{
				return "ShareCalendar";
			}
		}

		public void SetTrip(Trip trip)
		{
			this._trip = trip;
		}

		/// <summary>
		/// Requires SetTrip with a non-null trip; a failure is logged and reported as false.
		/// </summary>
		public Task<bool> Share()
		{
			try
			{
				string title = I18n.I18n.Get("ShareTripHeader");
				title = title.Replace("-ORIGIN-", _trip.Origin.FullName);
				title = title.Replace("-DESTINATION-", _trip.Destination.FullName);

				// Stamps are milliseconds on the tick scale.
				DateTime start = new DateTime(_trip.RealtimeDepartureStamp * TimeSpan.TicksPerMillisecond);
				DateTime end = new DateTime(_trip.RealtimeArrivalStamp * TimeSpan.TicksPerMillisecond);

				DependencyService.Get<ICalendarService>(DependencyFetchTarget.NewInstance)
					.AddToCalendar(title, TripSharingProvider.CreateSMSContent(_trip), start, end - start, null);
				return Task.FromResult(true);
			}
			catch (Exception e)
			{
				EvletroLogger.e(e);
				return Task.FromResult(false);
			}
		}
	}
}
