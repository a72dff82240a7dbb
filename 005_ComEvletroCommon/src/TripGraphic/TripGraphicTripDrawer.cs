/*
 * Turns each trip's legs into vertical shapes on a Skia canvas. A time stamp maps to y through the
 * helper's top padding, first line time and pixels per minute, and a trip's index maps to a column
 * x. DrawTrips walks the trips and then their legs, storing the current trip, leg and indices in
 * protected fields that every geometry and drawing method reads, so those methods only give
 * sensible results during that walk. Paints are built once and reused; the two walk-line methods
 * share one paint and each sets its dash effect before drawing. Subclasses change the look by
 * overriding the virtual steps.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Efa.Content;
using SkiaSharp;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.TripGraphic
{
    /// <summary>
    /// Draws each trip as a column over the time axis: a header with the duration, one bar per
    /// public transport leg in the colour of its means of transport, dashed lines for walks and
    /// the departure and arrival times. Each trip becomes a hit layer.
    /// </summary>
    public class TripGraphicTripDrawer
    {
        /// <summary>
        /// Replaceable by a brand's drawer; it needs a (List&lt;Trip&gt;, TripGraphicHelper)
        /// constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripGraphicTripDrawer);

        /// <summary>
        /// Stay null when the constructor got a null argument; DrawTrips then draws nothing.
        /// </summary>
        protected List<Trip> _trips;
        protected TripGraphicHelper _geometryHelper;
        protected SKCanvas _canvas;

        /// <summary>
        /// Cursor of the draw walk, set before each virtual step and read by every geometry helper
        /// below.
        /// </summary>
        protected Trip _currentTrip;
        protected int _currentTripIndex;
        protected PartialTrip _currentPartialTrip;
        protected int _currentPartialTripIndex;

        // Paint values
        protected float _motIconSize;
        /// <summary>
        /// Scaled in InitValues: at Scale 2 the text size is 24 and walk lines are 4 wide.
        /// </summary>
        protected float _textSize;
        protected float _footwalkLineWidth;

        // Paints
        protected SKPaint _partialTripPaint;
        protected SKPaint _partialTripLabelPaint;
        /// <summary>
        /// Shared by dashed walks and solid waiting lines; each sets PathEffect before drawing,
        /// since the other leaves its own effect on the paint.
        /// </summary>
        protected SKPaint _partialTripFootwalkLinePaint;
        protected SKPaint _tripTimeLabelPaint;
        protected SKPaint _textBackgroundPaint;

        public List<TripGraphicHitLayer> HitLayers { get; private set; } = new List<TripGraphicHitLayer>();

        public static TripGraphicTripDrawer CreateInstance(List<Trip> trips, TripGraphicHelper geometryHelper)
        {
            // Activator looks for a public constructor matching the two arguments; a type without
            // one throws MissingMethodException, and a type that is not a TripGraphicTripDrawer
            // fails the cast.
            return (TripGraphicTripDrawer)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { trips, geometryHelper });
        }

        public TripGraphicTripDrawer(List<Trip> trips, TripGraphicHelper geometryHelper)
        {
            // With a null argument no paints are built either; DrawTrips returns at the null
            // _trips before any paint is needed.
            if (trips == null || geometryHelper == null) return;

            _trips = trips;
            _geometryHelper = geometryHelper;

            // Values first: InitPaints reads _textSize and _footwalkLineWidth.
            InitValues();
            InitPaints();
        }

        protected virtual void InitValues()
        {
            // e.g. Scale 1.5 gives a 30-unit icon, text size 18 and 3-unit walk lines.
            _motIconSize = 20 * _geometryHelper.Scale;
            _textSize = 12 * _geometryHelper.Scale;
            _footwalkLineWidth = 2 * _geometryHelper.Scale;
        }

        protected virtual void InitPaints()
        {
            _partialTripPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill
            };

            _partialTripLabelPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Black,
                TextAlign = SKTextAlign.Center,
                TextSize = _textSize,
                Typeface = SKTypeface.FromFamilyName("sans-serif")
            };

            _partialTripFootwalkLinePaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                Color = SKColors.Gray,
                StrokeWidth = _footwalkLineWidth
            };

            _tripTimeLabelPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.Black,
                TextAlign = SKTextAlign.Center,
                TextSize = _textSize,
                Typeface = SKTypeface.FromFamilyName("sans-serif")
            };

            _textBackgroundPaint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SKColors.White
            };
        }

        /// <summary>
        /// Draws every trip and rebuilds the hit layers.
        /// </summary>
        public void DrawTrips(SKCanvas canvas)
        {
            _canvas = canvas;
            // Cleared before the null check, so a drawer with no trips reports no hit areas
            // instead of stale ones.
            HitLayers.Clear();
            if (_trips == null) return;

            for (int i = 0; i < _trips.Count; i++)
            {
                _currentTrip = _trips[i];
                _currentTripIndex = i;
                // Trips with no legs get no drawing and no hit layer, but they keep their index,
                // so their column stays empty and later trips do not shift.
                if (_currentTrip.PartialTrips == null || _currentTrip.PartialTrips.Count == 0) continue;
                DrawTrip();
            }
        }

        protected virtual void DrawTrip()
        {
            // Header and legs first, then the time labels, so their white backgrounds are painted
            // over the bars; the hit layer comes last.
            DrawTripHeader();
            for (int i = 0; i < _currentTrip.PartialTrips.Count; i++)
            {
                _currentPartialTrip = _currentTrip.PartialTrips[i];
                _currentPartialTripIndex = i;
                DrawPartialTrip();
            }
            DrawTripDepartureTime();
            DrawTripArrivalTime();
            AddCurrentTripToHitLayerList();
        }

        /// <summary>
        /// Walks are dashed lines, everything else a bar; a gap to the next leg gets a plain line.
        /// </summary>
        protected virtual void DrawPartialTrip()
        {
            // Both walk codes are drawn as lines with the walking icon; every other code gets a
            // filled bar in its colour.
            int mot = _currentPartialTrip.Line.MotTypeOrCode;
            if (mot == MeansOfTransport.WALK_PT || mot == MeansOfTransport.WALK_IT)
            {
                DrawFootwalk();
            }
            else
            {
                _partialTripPaint.Color = GetMotColor(mot);
                float centerX = GetPartialTripCenterX();
                // A bar TripWidth wide centred in the column, from the leg's departure y to its
                // arrival y.
                SKRect bar = new SKRect(centerX - _geometryHelper.TripWidth / 2, GetPartialTripYTop(_currentPartialTrip),
                    centerX + _geometryHelper.TripWidth / 2, GetPartialTripYBottom(_currentPartialTrip));
                _canvas.DrawRect(bar, _partialTripPaint);
                DrawPublicTransportContent();
            }

            PartialTrip successor = GetPartialTripSuccessor();
            // Only a real gap draws a waiting line: when the next leg starts at or above this
            // leg's bottom, nothing is added.
            if (successor != null && GetPartialTripYTop(successor) > GetPartialTripYBottom(_currentPartialTrip))
            {
                DrawManualFootwalk();
            }
        }

        protected virtual void DrawTripHeader()
        {
            // The header uses the trip's realtime stamps, while the time labels below use the
            // first and last legs' real or planned times.
            string duration = DateTimeHelper.GetDurationStringFromDepartureToArrival(_currentTrip.RealtimeDepartureStamp, _currentTrip.RealtimeArrivalStamp);
            // Baseline halfway into the top padding plus half a text height; e.g. PaddingTop 40
            // and text size 12 give y 26.
            DrawTextWithBackground(duration, GetPartialTripCenterX(), _geometryHelper.PaddingTop / 2 + _textSize / 2, _tripTimeLabelPaint);
        }

        protected virtual void DrawTripDepartureTime()
        {
            PartialTrip first = GetFirstPartialTrip();
            string time = DateTimeHelper.GetTimeString(_geometryHelper.GetRealOrPlannedTimeDeparture(first), true);
            // Baseline 2 scaled units above the first leg's top, so the departure time sits just
            // over the column.
            DrawTextWithBackground(time, GetPartialTripCenterX(), GetPartialTripYTop(first) - 2 * _geometryHelper.ScaleY, _tripTimeLabelPaint);
        }

        protected virtual void DrawTripArrivalTime()
        {
            PartialTrip last = GetLastPartialTrip();
            string time = DateTimeHelper.GetTimeString(_geometryHelper.GetRealOrPlannedTimeArrival(last), true);
            // Adding a text height puts the baseline below the last leg, so the arrival time hangs
            // under the column.
            DrawTextWithBackground(time, GetPartialTripCenterX(), GetPartialTripYBottom(last) + _textSize + 2 * _geometryHelper.ScaleY, _tripTimeLabelPaint);
        }

        /// <summary>
        /// The icon of the means of transport in the middle of the bar and the line name below it.
        /// </summary>
        protected virtual void DrawPublicTransportContent()
        {
            float centerX = GetPartialTripCenterX();
            float centerY = (GetPartialTripYTop(_currentPartialTrip) + GetPartialTripYBottom(_currentPartialTrip)) / 2;
            SKImage icon = GetMotImageOfCurrentPT();
            // The icon only goes in when the bar is at least as tall as the icon; e.g. with a
            // 20-unit icon, a 15-minute leg at 1 pixel per minute is too short.
            if (icon != null && GetPartialTripHeight(_currentPartialTrip) >= _motIconSize)
            {
                _canvas.DrawImage(icon, new SKRect(centerX - _motIconSize / 2, centerY - _motIconSize / 2, centerX + _motIconSize / 2, centerY + _motIconSize / 2), null);
                // Moves the label baseline under the icon: half the icon down to its edge, plus
                // one text height.
                centerY += _motIconSize / 2 + _textSize;
            }
            // Prefers the line number and falls back to the name.
            string label = string.IsNullOrEmpty(_currentPartialTrip.Line.Number) ? _currentPartialTrip.Line.Name : _currentPartialTrip.Line.Number;
            // Skipped when the baseline would fall at or past the bar's bottom, so text never
            // spills below a short bar.
            if (!string.IsNullOrEmpty(label) && centerY < GetPartialTripYBottom(_currentPartialTrip))
            {
                DrawTextWithBackground(label, centerX, centerY, _partialTripLabelPaint);
            }
        }

        protected virtual void DrawFootwalk()
        {
            float top = GetPartialTripYTop(_currentPartialTrip);
            float bottom = GetPartialTripYBottom(_currentPartialTrip);
            float centerX = GetPartialTripCenterX();
            // Dashes and gaps of 4 scaled units each, starting with a dash; a new effect is made
            // on every call.
            _partialTripFootwalkLinePaint.PathEffect = SKPathEffect.CreateDash(new float[] { 4 * _geometryHelper.Scale, 4 * _geometryHelper.Scale }, 0);
            _canvas.DrawLine(centerX, top, centerX, bottom, _partialTripFootwalkLinePaint);
            DrawFootWalkWalkingAndWaiting(top, bottom);
        }

        /// <summary>
        /// Marks the walk with the walking icon in the middle of the line.
        /// </summary>
        protected virtual void DrawFootWalkWalkingAndWaiting(float top, float bottom)
        {
            SKImage icon = GetImage("mot_100");
            // The walking icon is three quarters of the means-of-transport icon, e.g. 15 at size
            // 20, and is left out on walks shorter than that.
            float size = _motIconSize * 0.75f;
            if (icon != null && bottom - top >= size)
            {
                float centerX = GetPartialTripCenterX();
                float centerY = (top + bottom) / 2;
                _canvas.DrawImage(icon, new SKRect(centerX - size / 2, centerY - size / 2, centerX + size / 2, centerY + size / 2), null);
            }
        }

        /// <summary>
        /// A plain line through the waiting time up to the next leg.
        /// </summary>
        protected virtual void DrawManualFootwalk()
        {
            float top = GetPartialTripYBottom(_currentPartialTrip);
            // Index + 1 exists: DrawPartialTrip only calls this after finding a successor.
            float bottom = GetPartialTripYTop(_currentTrip.PartialTrips[_currentPartialTripIndex + 1]);
            float centerX = GetPartialTripCenterX();
            // Clears the dash left on the shared paint by DrawFootwalk, so the waiting line is
            // solid.
            _partialTripFootwalkLinePaint.PathEffect = null;
            _canvas.DrawLine(centerX, top, centerX, bottom, _partialTripFootwalkLinePaint);
        }

        protected virtual void AddCurrentTripToHitLayerList()
        {
            // The whole column from the first leg's top to the last leg's bottom; the time labels
            // above and below lie outside it.
            SKRect rect = new SKRect(
                GetPartialTripStartingX(),
                GetPartialTripYTop(GetFirstPartialTrip()),
                GetPartialTripStartingX() + _geometryHelper.TripWidth,
                GetPartialTripYBottom(GetLastPartialTrip()));
            TripGraphicHitLayer layer = new TripGraphicHitLayer(_currentTrip, rect);
            layer.Type = HitLayerType.Trip;
            HitLayers.Add(layer);
        }

        #region Geometry

        /// <summary>
        /// Left edge of the current trip's column; columns run from right to left in RTL.
        /// </summary>
        protected float GetPartialTripStartingX()
        {
            // Offset inside the trip area: e.g. padding 5, TripWidth 40 and index 2 give 5 + 2 ×
            // (40 + 10) = 105.
            float column = _geometryHelper.TripPaddingHorizontal + _currentTripIndex * (_geometryHelper.TripWidth + 2 * _geometryHelper.TripPaddingHorizontal);
            if (_geometryHelper.IsRTL())
            {
                // Mirrors the column: measured in from the right edge, keeping LinePaddingLeft
                // free on that side, and TripWidth is subtracted to reach the left edge.
                return _geometryHelper.GraphicWidth - _geometryHelper.LinePaddingLeft - column - _geometryHelper.TripWidth;
            }
            return _geometryHelper.LinePaddingLeft + column;
        }

        protected float GetPartialTripCenterX()
        {
            return GetPartialTripStartingX() + _geometryHelper.TripWidth / 2;
        }

        protected float GetPartialTripYTop(PartialTrip partialTrip)
        {
            // The helper gets the trip's TripImpossible flag with the leg when it picks the real
            // or planned time.
            return GetY(_geometryHelper.GetRealOrPlannedTimeDeparture(partialTrip, _currentTrip.TripImpossible));
        }

        protected float GetPartialTripYBottom(PartialTrip partialTrip)
        {
            return GetY(_geometryHelper.GetRealOrPlannedTimeArrival(partialTrip, _currentTrip.TripImpossible));
        }

        protected float GetPartialTripHeight(PartialTrip partialTrip)
        {
            return GetPartialTripYBottom(partialTrip) - GetPartialTripYTop(partialTrip);
        }

        private float GetY(long timeStamp)
        {
            // Milliseconds to minutes as a float, then to pixels: 90 minutes after
            // FirstLineTimestamp, at 2 pixels per minute with PaddingTop 40, lands at y 220.
            return _geometryHelper.PaddingTop + ((timeStamp - _geometryHelper.FirstLineTimestamp) / 60000f) * _geometryHelper.PixelPerMin;
        }

        protected PartialTrip GetFirstPartialTrip()
        {
            // Index 0 exists here because DrawTrips skips trips with no legs.
            return _currentTrip.PartialTrips[0];
        }

        protected PartialTrip GetLastPartialTrip()
        {
            return _currentTrip.PartialTrips[_currentTrip.PartialTrips.Count - 1];
        }

        protected PartialTrip GetPartialTripPredecessor()
        {
            // Null for the first leg.
            return _currentPartialTripIndex > 0 ? _currentTrip.PartialTrips[_currentPartialTripIndex - 1] : null;
        }

        protected PartialTrip GetPartialTripSuccessor()
        {
            return _currentPartialTripIndex < _currentTrip.PartialTrips.Count - 1 ? _currentTrip.PartialTrips[_currentPartialTripIndex + 1] : null;
        }

        #endregion

        #region Drawing helpers

        protected SKImage GetImage(string name)
        {
            return ImageHelper.GetSKImage(name);
        }

        protected SKImage GetMotImageOfCurrentPT()
        {
            // The image name comes from the code, e.g. code 5 asks for "mot_5".
            return GetImage("mot_" + _currentPartialTrip.Line.MotTypeOrCode);
        }

        private static SKColor GetMotColor(int mot)
        {
            // Colours come from the AppConfig table by code; any code missing from the table is
            // drawn grey.
            if (AppConfig.Instance.MotColors.TryGetValue(mot, out EvletroColor color))
            {
                return new SKColor(color.Red, color.Green, color.Blue, color.Alpha);
            }
            return SKColors.Gray;
        }

        /// <summary>
        /// Text centred on x with its baseline at y, on the text background.
        /// </summary>
        protected SKRect DrawTextWithBackground(string text, float x, float y, SKPaint textPaint)
        {
            // No minimum margin, no length cut, padding 2 on each side, on the shared white
            // background.
            return DrawTextWithBackground(text, x, y, 0, int.MaxValue, 2, 2, textPaint, _textBackgroundPaint);
        }

        /// <summary>
        /// Text centred on x with its baseline at y, cut to maxLength characters and drawn on a
        /// background that reaches padding beyond the text and at least margin to each side of x.
        /// Returns the background's rectangle.
        /// </summary>
        protected SKRect DrawTextWithBackground(string text, float x, float y, float margin, int maxLength, int paddingHorizontal, int paddingVertical, SKPaint textPaint, SKPaint backgroundPaint)
        {
            if (text == null) text = "";
            // Cut to the first maxLength characters; the default int.MaxValue never cuts.
            if (text.Length > maxLength) text = text.Substring(0, maxLength);

            SKRect bounds = new SKRect();
            textPaint.MeasureText(text, ref bounds);
            // The larger of half the text plus scaled padding and the margin; e.g. text 30 wide
            // with padding 2 at ScaleX 1.5 gives 18, and a margin of 20 widens it to 20.
            float halfWidth = Math.Max(bounds.Width / 2 + paddingHorizontal * _geometryHelper.ScaleX, margin);
            // The top sits the measured text height plus padding above the baseline, and the
            // bottom sits the padding below it.
            SKRect background = new SKRect(x - halfWidth, y - bounds.Height - paddingVertical * _geometryHelper.ScaleY,
                x + halfWidth, y + paddingVertical * _geometryHelper.ScaleY);
            // A null background paint draws the text alone, but the rectangle is still returned.
            if (backgroundPaint != null)
            {
                _canvas.DrawRect(background, backgroundPaint);
            }
            _canvas.DrawText(text, x, y, textPaint);
            return background;
        }

        #endregion
    }
}
