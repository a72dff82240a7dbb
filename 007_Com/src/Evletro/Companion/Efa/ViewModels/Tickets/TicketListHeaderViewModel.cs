/*
 * Supplies the display values for a ticket list header built from one Trip. These are the
 * departure and arrival times with optional delay figures, the trip date and duration, the layout
 * from GetMotLayout, and a flag for when the trip's date differs from a reference date. Each
 * property reads the stored Trip and the global configuration again on every read, so results
 * follow the current settings. The one exception is the layout on UWP, which is cached after its
 * first read.
 */
using Com.Evletro.Common.Efa.Basic;
using System;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;
using Com.Evletro.Common.I18n;
using Com.Evletro.Companion.Util;
using System.Linq;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Efa.Content;

namespace Evletro.Companion.Efa.ViewModels.Tickets
{
	public class TicketListHeaderViewModel : ViewModel
	{
        /// <summary>
        /// Public and writable so a derived type can be stored here; CreateInstance then builds
        /// that type instead, which needs a public constructor taking a single Trip or Activator
        /// throws MissingMethodException.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TicketListHeaderViewModel);
		protected Trip _trip;
		private Layout<View> _motLayout;

		public static TicketListHeaderViewModel CreateInstance(Trip trip)
		{
			Type type = TEMPLATE_TYPE;
			return (TicketListHeaderViewModel)Activator.CreateInstance(type, new object[] { trip });
		}

		public virtual ImageSource DifferentDateImageSource
		{
			get
			{
				return ImageHelper.GetImageSource("notify", true);
			}
		}

		public bool IsDifferentDate
		{
			get
			{
				// The reference date is the Date of the global DateTimeSetting when one is set,
				// otherwise the current local time. Both are reduced to milliseconds before going
				// through the same GetDateString used for the trip stamp, so the two strings are
				// comparable. For example, a setting of 23:30 on one day against a realtime
				// departure at 00:10 the next day gives two different date strings, so the result
				// is true.
				DateTimeSetting dateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
				long millis = -1L;
				if (dateTimeSetting != null && dateTimeSetting.Date.HasValue)
				{
					millis = Convert.ToInt64(new DateTime(dateTimeSetting.Date.Value.Ticks).Ticks / TimeSpan.TicksPerMillisecond);
				}
				else
				{
					millis = Convert.ToInt64(DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
				}

				string now = DateTimeHelper.GetDateString(millis);
				string then = DateTimeHelper.GetDateString(_trip.RealtimeDepartureStamp);
				return (!now.Equals(then));
			}
		}

		public Layout<View> MotLayout
		{
			get
			{
				// On UWP the layout is built on the first read and the same instance is returned
				// afterwards; on every other platform each read asks the customiser for a new
				// layout.
				if (Device.RuntimePlatform == Device.UWP)
				{
					if (this._motLayout == null)
					{
						this._motLayout = CompanionAppConfig.Instance.TripViewCustomiser.GetMotLayout(this._trip, false);
					}

					return this._motLayout;
				}

				return CompanionAppConfig.Instance.TripViewCustomiser.GetMotLayout(this._trip, false);
			}
		}

		public FormattedString TripTime
		{
			get
			{
				// Builds one line of spans: departure time, an optional small coloured delay for
				// the first partial trip's origin, a " - " separator, the arrival time, and an
				// optional delay for the last partial trip's destination. Planned stamps are used
				// when TimeDisplayType is PlannedTime and realtime stamps for any other value.
				FormattedString formattedString = new FormattedString();
				formattedString.Spans.Add(
					new Span
					{
                        Text = AppConfig.Instance.Trips_RealtimeDisplayConfig.TimeDisplayType == TimeDisplayType.PlannedTime ? DateTimeHelper.GetTimeString(this._trip.PlannedDepartureStamp, true) : DateTimeHelper.GetTimeString(this._trip.RealtimeDepartureStamp, true),
                        FontSize = (double)Application.Current.Resources["FontSizeMedium"],
						ForegroundColor = Color.Black
                    });
				// Indexing PartialTrips[0] requires at least one partial trip. The delay is the
				// origin's real time minus its planned time, converted by GetMinutes, and the
				// realtime customiser turns it into both the text and the colour.
				if (AppConfig.Instance.Trips_RealtimeDisplayConfig.ShowDelayBelowTime && this._trip.PartialTrips[0].IsRealtimeMonitored)
				{
                    long realTime = this._trip.PartialTrips[0].Origin.RealTime;
                    long plannedTime = this._trip.PartialTrips[0].Origin.PlannedTime;
                    int realtime = DateTimeHelper.GetMinutes(realTime - plannedTime);
					var realTimeCustomizor = CompanionAppConfig.Instance.RealtimeCustomizer;
					// This delay is padded on both sides so it stays apart from the separator that
					// follows; the arrival delay at the end gets only a leading space.
					formattedString.Spans.Add(
						new Span
						{
							Text = " " + realTimeCustomizor.GetRealtimeString(realtime) + " ",
							FontSize = (double)Application.Current.Resources["FontSizeSmall"],
							ForegroundColor = realTimeCustomizor.GetRealtimeColor(realtime)
						});
				}

				formattedString.Spans.Add(
					new Span
					{
						Text = " - ",
						FontSize = (double)Application.Current.Resources["FontSizeMedium"],
						ForegroundColor = Color.Black
					});
				formattedString.Spans.Add(
					new Span
					{
                        Text = AppConfig.Instance.Trips_RealtimeDisplayConfig.TimeDisplayType == TimeDisplayType.PlannedTime ? DateTimeHelper.GetTimeString(this._trip.PlannedArrivalStamp, true) : DateTimeHelper.GetTimeString(this._trip.RealtimeArrivalStamp, true),
                        FontSize = (double)Application.Current.Resources["FontSizeMedium"],
						ForegroundColor = Color.Black
					});
				if (AppConfig.Instance.Trips_RealtimeDisplayConfig.ShowDelayBelowTime && this._trip.PartialTrips[this._trip.PartialTrips.Count - 1].IsRealtimeMonitored)
				{
					// The last partial trip is checked by index above and read here through
					// LastOrDefault, which yields the same element whenever the list is non-empty.
					long realTime = this._trip.PartialTrips.LastOrDefault().Destination.RealTime;
					long plannedTime = this._trip.PartialTrips.LastOrDefault().Destination.PlannedTime;
					var realTimeDiff = realTime - plannedTime;
					int realtime = DateTimeHelper.GetMinutes(realTimeDiff);
					var realTimeCustomizor = CompanionAppConfig.Instance.RealtimeCustomizer;
					formattedString.Spans.Add(
						new Span
						{
							Text = " " + realTimeCustomizor.GetRealtimeString(realtime),
							FontSize = (double)Application.Current.Resources["FontSizeSmall"],
							ForegroundColor = realTimeCustomizor.GetRealtimeColor(realtime)
						});
				}
				return formattedString;
			}
		}

		public string TripDateString
		{
			get
			{
				return DateTimeHelper.GetDateString(this._trip.RealtimeDepartureStamp);
			}
		}

		public string TripDuration
		{
			get
			{
                // Uses the realtime stamps whatever TimeDisplayType is set, as TripDateString
                // does.
                return DateTimeHelper.GetDurationStringFromDepartureToArrival(this._trip.RealtimeDepartureStamp, this._trip.RealtimeArrivalStamp);
			}
		}

		public TicketListHeaderViewModel(Trip trip)
		{
			this._trip = trip;
		}
	}
}
