/*
 * Computes the layout metrics shared by the trip graphic's drawers: pixel scale, paddings, column
 * sizes, grid interval, first and last grid-line times, pixels per minute, and the overall graphic
 * size. SetProperties runs its steps in a fixed order. InitValues sets the base sizes, and
 * CheckForDayChange may then enlarge the paddings. The interval must be chosen before the first
 * and last line stamps are rounded to it, and PixelPerMin divides by it. Several steps are
 * virtual, and instances come from TEMPLATE_TYPE through CreateInstance, so a subclass can change
 * the sizes, the interval or the first line.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.TripGraphic
{
    public class TripGraphicHelper
    {
        /// <summary>
        /// Public so a subclass type can be substituted; that type needs a public constructor
        /// taking List&lt;Trip&gt;.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripGraphicHelper);

        protected List<Trip> _trips;

        public float Scale { get; set; }
        public float ScaleX { get; set; }
        public float ScaleY { get; set; }

        public long FirstLineTimestamp { get; set; }
        public long LastLineTimestamp { get; set; }
        public int IntervalInMinutes { get; set; }
        public float TripWidth { get; protected set; }
        public float TripPaddingHorizontal { get; protected set; }
        public float LinePaddingLeft { get; private set; }
        public float PaddingTop { get; set; }
        public float PaddingBottom { get; set; }
        public float PixelPerMin { get; set; }
        public float PixelsBetweenLines { get; protected set; }

        public float TripBuffer { get; set; }

        /// <summary>
        /// Width in pixels: a left padding for the labels, each trip column with padding on both
        /// sides, and a trailing buffer. Returns -1 when no trips were given, which the view's
        /// scroll range clamps to 0.
        /// </summary>
        public float GraphicWidth
        {
            get
            {
                return _trips != null ? ((LinePaddingLeft + (2 * _trips.Count * TripPaddingHorizontal) + (_trips.Count * TripWidth) + TripBuffer)) : -1;
            }
        }

        /// <summary>
        /// Height in pixels: the minutes from first to last grid line times PixelPerMin, which
        /// comes to PixelsBetweenLines per interval, plus top and bottom padding. Example at Scale
        /// 1: a 30-minute span with a 10-minute interval gives 30*5 + 30 + 30 = 210.
        /// </summary>
        public float GraphicHeight
        {
            get
            {
                return _trips != null ? (PaddingTop + (DateTimeHelper.GetMinutes((LastLineTimestamp - FirstLineTimestamp)) * PixelPerMin) + PaddingBottom) : -1;
            }
        }

        /// <summary>
        /// Uses the first trip's departure and the last trip's arrival instead of searching for the
        /// extremes; returns -1 when no trips were given.
        /// </summary>
        public long TripOverallDuration
        {
            get
            {
                if (_trips == null) return -1;

                long firstTripStamp = _trips[0].RealtimeDepartureStamp;
                long lastTripStamp = _trips[_trips.Count - 1].RealtimeArrivalStamp;

                return lastTripStamp - firstTripStamp;
            }
        }

        public static TripGraphicHelper CreateInstance(List<Trip> trips)
        {
            return (TripGraphicHelper)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { trips });
        }

        /// <summary>
        /// A null or empty list returns before anything is set, leaving _trips null and every size
        /// at 0.
        /// </summary>
        public TripGraphicHelper(List<Trip> trips)
        {
            if (trips == null || trips.Count == 0) return;

            _trips = trips;

            SetProperties();
        }

        private void SetProperties()
        {
            IDeviceAndAppInfo deviceInfo = DependencyService.Get<IDeviceAndAppInfo>();
            Scale = deviceInfo.PixelDensity;
            ScaleX = deviceInfo.PixelDensity;
            ScaleY = deviceInfo.PixelDensity;

            InitValues();

            CheckForDayChange();
            SetIntervalInMinutes();
            SetFirstLineTimeStamp();
            SetLastLineTimeStamp();
            SetPixelPerMin();
        }

        protected virtual void InitValues()
        {
            // The paddings and all widths scale with ScaleX and only the row spacing scales with
            // ScaleY; both equal the pixel density here.
            PaddingTop = 30 * ScaleX;
            PaddingBottom = 30 * ScaleX;
            TripWidth = 60 * ScaleX;
            TripPaddingHorizontal = 15 * ScaleX;
            LinePaddingLeft = 40 * ScaleX;

            PixelsBetweenLines = 50 * ScaleY;

            TripBuffer = 30 * ScaleX;
        }
        /// <summary>
        /// Adds 10*ScaleX of room at the top when the first trip's first leg departs on a date
        /// other than the presentation date, and at the bottom when the last trip's last leg does.
        /// Both checks use departure times, and impossible or explanatory trips use planned times.
        /// </summary>
        private void CheckForDayChange()
        {
            if (_trips.Count > 0 && _trips[0].PartialTrips != null && _trips[0].PartialTrips.Count > 0)
            {
                long timeToCheck = GetRealOrPlannedTimeDeparture(_trips[0].PartialTrips[0], _trips[0].TripImpossible || _trips[0].IsExplanatoryTrip);
                if (IsDayChange(timeToCheck))
                {
                    PaddingTop += 10 * ScaleX;
                }
            }

            if (_trips.Count > 0 && _trips[_trips.Count - 1].PartialTrips != null && _trips[_trips.Count - 1].PartialTrips.Count > 0)
            {
                var lastTripList = _trips[_trips.Count - 1].PartialTrips;
                PartialTrip lastPartialtrip = _trips[_trips.Count - 1].PartialTrips[lastTripList.Count - 1];
                long timeToCheck = GetRealOrPlannedTimeDeparture(lastPartialtrip, _trips[_trips.Count - 1].TripImpossible || _trips[_trips.Count - 1].IsExplanatoryTrip);
                if (IsDayChange(timeToCheck))
                {
                    PaddingBottom += 10 * ScaleX;
                }
            }
        }

        /// <summary>
        /// Starts from the earliest real-time departure of all trips and steps back one minute at a
        /// time until DateTimeHelper.GetMinutes of the stamp is a multiple of the interval.
        /// Example: if GetMinutes yields 17 and the interval is 5, two steps lead to 15. Only whole
        /// minutes are subtracted, so any seconds remain.
        /// </summary>
        protected virtual void SetFirstLineTimeStamp()
        {
            long y = _trips[0].RealtimeDepartureStamp;
            foreach (var trip in _trips)
            {
                if (trip.RealtimeDepartureStamp < y)
                {
                    y = trip.RealtimeDepartureStamp;
                }
            }

            long x = y;
            int currentMins = DateTimeHelper.GetMinutes(x);
            while (currentMins % IntervalInMinutes != 0)
            {
                x -= DateTimeHelper.MS_PER_MIN;
                currentMins = DateTimeHelper.GetMinutes(x);
            }

            FirstLineTimestamp = x;
        }

        /// <summary>
        /// Mirrors SetFirstLineTimeStamp: takes the latest real-time arrival and moves it forward a
        /// minute at a time to the next multiple of the interval, for example from 17 to 20 with a
        /// 5-minute interval.
        /// </summary>
        private void SetLastLineTimeStamp()
        {
            long y = _trips[_trips.Count - 1].RealtimeArrivalStamp;
            foreach (var trip in _trips)
            {
                if (trip.RealtimeArrivalStamp > y)
                {
                    y = trip.RealtimeArrivalStamp;
                }
            }

            long x = y;
            int currentMins = DateTimeHelper.GetMinutes(x);
            while (currentMins % IntervalInMinutes != 0)
            {
                x += DateTimeHelper.MS_PER_MIN;
                currentMins = DateTimeHelper.GetMinutes(x);
            }

            LastLineTimestamp = x;
        }

        private void SetPixelPerMin()
        {
            // Float division: 50 pixels between lines with a 20-minute interval gives 2.5 pixels
            // per minute at Scale 1.
            PixelPerMin = PixelsBetweenLines / IntervalInMinutes;
        }

        /// <summary>
        /// Chooses the grid interval from the span between the first trip's departure and the last
        /// trip's arrival. Each bracket's upper bound is twelve times its interval (12/1, 24/2,
        /// 60/5, up to 600/50), so spans under 600 minutes get at most about twelve rows. Longer
        /// spans, and a negative span, fall through to 60. Example: 75 minutes gives 10.
        /// </summary>
        protected virtual void SetIntervalInMinutes()
        {
            int cummulatedTripDurationMins = GetCummulatedTripDuration();

            int interval;

            if (cummulatedTripDurationMins >= 0 && cummulatedTripDurationMins < 12)
            {
                interval = 1;
            }
            else if (cummulatedTripDurationMins >= 12 && cummulatedTripDurationMins < 24)
            {
                interval = 2;
            }
            else if (cummulatedTripDurationMins >= 24 && cummulatedTripDurationMins < 60)
            {
                interval = 5;
            }
            else if (cummulatedTripDurationMins >= 60 && cummulatedTripDurationMins < 120)
            {
                interval = 10;
            }
            else if (cummulatedTripDurationMins >= 120 && cummulatedTripDurationMins < 240)
            {
                interval = 20;
            }
            else if (cummulatedTripDurationMins >= 240 && cummulatedTripDurationMins < 360)
            {
                interval = 30;
            }
            else if (cummulatedTripDurationMins >= 360 && cummulatedTripDurationMins < 480)
            {
                interval = 40;
            }
            else if (cummulatedTripDurationMins >= 480 && cummulatedTripDurationMins < 600)
            {
                interval = 50;
            }
            else
            {
                interval = 60;
            }

            IntervalInMinutes = interval;
        }

        protected int GetCummulatedTripDuration()
        {
            long startStamp = _trips[0].RealtimeDepartureStamp;
            long endStamp = _trips[_trips.Count - 1].RealtimeArrivalStamp;

            long duration = endStamp - startStamp;

            return DateTimeHelper.GetMinutes(duration);
        }

        public bool IsDayChange(long timeToCheck)
        {
            // The presentation date defaults to now and is replaced by the DateTimeSetting stored
            // under the global key DateTimeSetting when one exists.
            DateTimeSetting dtSetting = new DateTimeSetting();
            dtSetting.SetDateTime(DateTimeHelper.Now());

            if (GlobalDataManager.Instance.HasGlobalValue("DateTimeSetting"))
            {
                dtSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
            }

            DateTime? d = dtSetting.Date;
            if (d == null)
            {
                return false;
            }

            // Ticks are converted to milliseconds so that both values can go through
            // DateTimeHelper.GetDateAsInt; a missing date or a negative stamp counts as no day
            // change.
            long currentDate = dtSetting.Date.Value.Ticks / TimeSpan.TicksPerMillisecond;

            if (currentDate < 0 || timeToCheck < 0)
            {
                return false;
            }

            int datePresentation = DateTimeHelper.GetDateAsInt(currentDate);
            int dateToCheck = DateTimeHelper.GetDateAsInt(timeToCheck);

            if (datePresentation != dateToCheck)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The real-time stamp is used only when it is set (not -1), no override is requested and
        /// the leg is not individual transport; otherwise the planned departure is used.
        /// </summary>
        public long GetRealOrPlannedTimeDeparture(PartialTrip partialTrip, bool plannedTimeOverride = false)
        {
            if (partialTrip.Origin.RealTime != -1 && plannedTimeOverride == false && !partialTrip.IsIndividualTransport)
                return partialTrip.Origin.RealTime;
            else
                return partialTrip.PlannedDepartureStamp;
        }

        /// <summary>
        /// Unlike the departure variant, legs with individual transport still use the real-time
        /// arrival.
        /// </summary>
        public long GetRealOrPlannedTimeArrival(PartialTrip partialTrip, bool plannedTimeOverride = false)
        {
            if (partialTrip.Destination.RealTime != -1 && plannedTimeOverride == false)
                return partialTrip.Destination.RealTime;
            else
                return partialTrip.PlannedArrivalStamp;
        }

        /// <summary>
        /// Xamarin.Forms components range from 0 to 1 and are scaled to bytes; no alpha is passed,
        /// so the resulting color is opaque.
        /// </summary>
        public static SKColor ConvertXFColorToSKColor(Color color)
        {
            return new SKColor((byte)(color.R * 255), (byte)(color.G * 255), (byte)(color.B * 255));
        }

        /// <summary>
        /// Reads the app setting on every call, so callers follow its current value.
        /// </summary>
        public bool IsRTL()
        {
            return AppConfig.Instance.Layout_RTL;
        }
    }
}
