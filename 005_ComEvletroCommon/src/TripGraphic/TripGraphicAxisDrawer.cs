/*
 * Draws the time axis of the trip graphic: a gray line with a time label for each grid interval,
 * then a colored line and triangle marking the current time. All positions come from the shared
 * TripGraphicHelper. Each line's horizontal extent is derived from the trip count so that it spans
 * every trip column; in RTL layouts lines run from that extent down to 0 and the labels move
 * right. DrawBackgroundGrid stores its canvas in _canvas, which DrawCurrentTime then draws on, so
 * DrawCurrentTime only works when called from DrawBackgroundGrid.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.TripGraphic
{
    public class TripGraphicAxisDrawer
    {
        /// <summary>
        /// CreateInstance builds whatever type this public field names, so it can be set to a
        /// subclass; that subclass needs a public constructor taking (List&lt;Trip&gt;,
        /// TripGraphicHelper).
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripGraphicAxisDrawer);

        List<Trip> _trips;

        SKCanvas _canvas;

        // Helpers
        TripGraphicHelper _geometryHelper;

        // Paint values
        float _timeTextSize;
        float _axisLineStrokeWidth;
        float _currentTimeLineWidth;

        // Paints
        SKPaint _axisLinePaint;
        SKPaint _currentTimeLinePaint;
        SKPaint _timeTextPaint;
        SKPaint _currentTimeIndicatorPaint;

        public static TripGraphicAxisDrawer CreateInstance(List<Trip> trips, TripGraphicHelper geometryHelper)
        {
            return (TripGraphicAxisDrawer)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { trips, geometryHelper });
        }

        public TripGraphicAxisDrawer(List<Trip> trips, TripGraphicHelper geometryHelper)
        {
            // With a null argument, no fields or paints are set.
            if (trips == null || geometryHelper == null) return;

            _trips = trips;

            _geometryHelper = geometryHelper;

            InitValues();

            InitPaints();
        }

        /// <summary>
        /// Sizes are points multiplied by the pixel density, so 12 points of text become 24 pixels
        /// at Scale 2.
        /// </summary>
        void InitValues()
        {
            _timeTextSize = 12 * _geometryHelper.Scale;
            _axisLineStrokeWidth = 0.5f * _geometryHelper.Scale;
            _currentTimeLineWidth = 1.5f * _geometryHelper.Scale;
        }

        void InitPaints()
        {
            _axisLinePaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Gray,
                StrokeWidth = _axisLineStrokeWidth
            };

            // Requires an application resource named TripGraphicCurrentTimeColor holding a Color;
            // the conversion drops its alpha.
            _currentTimeLinePaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = TripGraphicHelper.ConvertXFColorToSKColor((Color)Application.Current.Resources["TripGraphicCurrentTimeColor"]),
                StrokeWidth = _currentTimeLineWidth
            };

            _currentTimeIndicatorPaint = new SKPaint()
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = TripGraphicHelper.ConvertXFColorToSKColor((Color)Application.Current.Resources["TripGraphicCurrentTimeColor"])
            };

            _timeTextPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Black,
                TextSize = _timeTextSize,
                Typeface = SKTypeface.FromFamilyName("sans-serif")
            };
        }

        public void DrawBackgroundGrid(SKCanvas canvas)
        {
            _canvas = canvas;

            long firstLineTimestamp = _geometryHelper.FirstLineTimestamp;

            long lastLineTimestamp = _geometryHelper.LastLineTimestamp;

            long intervalInMs = _geometryHelper.IntervalInMinutes * DateTimeHelper.MS_PER_MIN;

            int counter = 0;
            // Draws one row per interval, from the first to the last line stamp inclusive; the
            // intervalInMs > 0 check ends the loop at once when the interval is 0. Example: first
            // 10:00, last 10:30 and a 10-minute interval give four rows, at PaddingTop plus 0, 50,
            // 100 and 150 times ScaleY.
            for (long i = firstLineTimestamp; intervalInMs > 0 && i <= lastLineTimestamp; i += intervalInMs)
            {
                float lineXStart = GetLineXStart();

                float lineXEnd = GetLineXEnd();

                // Rows are spaced by PixelsBetweenLines, which equals IntervalInMinutes times
                // PixelPerMin, so they line up with the minute-based current-time line.
                float lineY = _geometryHelper.PaddingTop + (counter * _geometryHelper.PixelsBetweenLines);

                _canvas.DrawLine(lineXStart, lineY, lineXEnd, lineY, _axisLinePaint);

                string timeString = Com.Evletro.Common.Util.Helpers.DateTimeHelper.GetTimeString(i, true);

                if (!String.IsNullOrEmpty(timeString))
                {
                    // In LTR the label sits 2*ScaleX from the left edge, inside the
                    // LinePaddingLeft gap; in RTL it starts just past the line's right end.
                    float timeTextX = _geometryHelper.IsRTL() ? lineXStart + (2 * _geometryHelper.ScaleX) : (2 * _geometryHelper.ScaleX);

                    float timeTextY = GetTimeTextY(counter, timeString);

                    _canvas.DrawText(timeString, timeTextX, timeTextY, _timeTextPaint);
                }

                counter++;
            }

            // Drawn after the grid so that the marker lies on top of the lines.
            DrawCurrentTime();
        }

        void DrawCurrentTime()
        {
            long firstLineTimestamp = _geometryHelper.FirstLineTimestamp;

            long currentTimestamp = DateTimeHelper.Now();

            int minutes = GetTimeDifferenceInMinutes(firstLineTimestamp, currentTimestamp);

            // A current time before the first grid line draws nothing; a later time is not checked
            // against the last line.
            if (minutes < 0) return;

            float lineXStart = GetLineXStart();

            float lineXEnd = GetLineXEnd();

            float lineY = _geometryHelper.PaddingTop +(minutes * _geometryHelper.PixelPerMin);

            _canvas.DrawLine(lineXStart, lineY, lineXEnd, lineY, _currentTimeLinePaint);

            // The triangle is 10*Scale tall and wide, with its vertical edge on lineXStart and its
            // tip pointing into the trip area: right in LTR, left in RTL.
            float height = 10 * _geometryHelper.Scale;
            float width = 10 * _geometryHelper.Scale;

            var path = new SKPath();
            var points = new SKPoint[]
            {
                new SKPoint(lineXStart, lineY - ( height/2)),
                new SKPoint(_geometryHelper.IsRTL() ? lineXStart - width : (lineXStart + width), lineY),
                new SKPoint(lineXStart, lineY + (height/2)),
            };

            path.AddPoly(points, true);

            _canvas.DrawPath(path, _currentTimeIndicatorPaint);
        }

        int GetTimeDifferenceInMinutes(long timeStamp1, long timeStamp2)
        {
            return Com.Evletro.Common.Util.Helpers.DateTimeHelper.GetMinutes((timeStamp2 - timeStamp1));
        }

        /// <summary>
        /// The line spans every trip column, each TripWidth wide with padding on both sides, plus
        /// 30*Scale. Example at Scale 1 with three trips: 2*3*15 + 3*60 + 30 = 300. RTL lines then
        /// run from 300 to 0, and LTR lines from 40 to 340.
        /// </summary>
        float GetLineXStart()
        {
            if (_geometryHelper.IsRTL())
            {
                return ((2 * _trips.Count * _geometryHelper.TripPaddingHorizontal) + (_trips.Count * _geometryHelper.TripWidth) + (30 * _geometryHelper.Scale));
            }
            else
            {
                return _geometryHelper.LinePaddingLeft;
            }
        }

        float GetLineXEnd()
        {
            if (_geometryHelper.IsRTL())
            {
                return 0;
            }
            else
            {
                return (_geometryHelper.LinePaddingLeft + ((2 * _trips.Count * _geometryHelper.TripPaddingHorizontal) + (_trips.Count * _geometryHelper.TripWidth) + (30 * _geometryHelper.Scale)));
            }
        }

        /// <summary>
        /// Returns a baseline half the text's measured height below the row line, which centers the
        /// label vertically on it.
        /// </summary>
        float GetTimeTextY(int rowCounter, string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return 0;
            }

            SKRect sKRect = new SKRect();

            _timeTextPaint.MeasureText(text, ref sKRect);

            var height = sKRect.Height;

            return _geometryHelper.PaddingTop + (rowCounter * _geometryHelper.PixelsBetweenLines) + (height / 2);
        }
    }
}
