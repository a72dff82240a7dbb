/*
 * Draws a partial trip's line number as rounded badges on its route polyline, one for each stretch
 * of the route that touches the viewport. The constructor stores the points, precomputes
 * cumulative distances along them and their bounding box, and takes border and text color from the
 * configured mode colors when the line's mode has one. DrawObjects scales the paints to the pixel
 * ratio. GetSections then splits the polyline into runs of segments touching the view, and
 * GetInfoPositionForSection picks the point halfway along the visible part of each run by walking
 * the cumulative distances and interpolating. Each badge is drawn at that point converted to
 * viewport coordinates.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaLineInfoLayer : EvletroSkiaMapLayer
    {
        private PartialTrip _partialTrip;
        private Com.Evletro.Common.Util.Basic.Point[] _points;
        /// <summary>
        /// Path length from the first point to each point, filled by SetUpDistances.
        /// </summary>
        private double[] _distances;
        private Rectangle _boundingBox;
        private SKPaint _borderPaint;
        private SKPaint _backroundPaint;
        private SKPaint _textPaint;
        private SKPaint _pointPaint = new SKPaint() { Color = SKColors.Red, StrokeWidth = 10 };
        /// <summary>
        /// Base sizes in points; DrawObjects multiplies them by PointPixelRatio on every draw.
        /// </summary>
        private int _textSize = 12;
        private int _textStrokeWidth = 1;
        private int _backroundStrokeWidth = 2;

        public EvletroSkiaLineInfoLayer(PartialTrip pt, Com.Evletro.Common.Util.Basic.Point[] points)
        {
            _partialTrip = pt;
            _points = points;

            // Needs at least one point, since SetUpDistances reads the first element.
            SetUpDistances();
            _boundingBox = Com.Evletro.Common.Util.Basic.Point.GetBoundingBox(points);

            _borderPaint = new SKPaint() { Style = SKPaintStyle.Stroke, Color = SKColors.Black, StrokeWidth = 7 };
            _backroundPaint = new SKPaint() { Style = SKPaintStyle.StrokeAndFill, Color = SKColors.White, StrokeWidth = 7 };
            _textPaint = new SKPaint() {Style = SKPaintStyle.StrokeAndFill, Color = SKColors.Black, TextSize = _textSize, StrokeWidth = 3 };

            // Without a configured color for the line's mode, border and text stay black.
            if (!AppConfig.Instance.MotColors.ContainsKey(_partialTrip.Line.MotTypeOrCode))
            {
                return;
            }

            EvletroColor color = AppConfig.Instance.MotColors[_partialTrip.Line.MotTypeOrCode];
            _borderPaint.Color = (SKColor)color.ARGB;
            _textPaint.Color = (SKColor)color.ARGB;
            
        }

        public override void DrawLineObjects(EvletroMapDrawingContext context)
        {
            
        }

        public override void DrawObjects(EvletroMapDrawingContext context)
        {
            // Skips all work when the route's bounding box does not touch the visible world
            // rectangle.
            if (!context.WorldRect.ContainsOrIntersects(_boundingBox))
            {
                // no need to draw
                return;
            }

            // The int casts truncate, e.g. at ratio 1.5 the text size 12 becomes 18 and stroke
            // width 1 stays 1.
            _textPaint.TextSize = (int)(_textSize * context.PointPixelRatio);
            _textPaint.StrokeWidth = (int)(_textStrokeWidth * context.PointPixelRatio);
            _backroundPaint.StrokeWidth = (int)(_backroundStrokeWidth * context.PointPixelRatio);
            _borderPaint.StrokeWidth = (int)(_backroundStrokeWidth * context.PointPixelRatio);

            string text = _partialTrip.Line.Number;

            // Measured once, because every badge shows the same text.
            var width = _textPaint.MeasureText(text);
            float infoWidth = 10 * context.PointPixelRatio;
            float infoHeight = 4 * context.PointPixelRatio;

            foreach (var point in GetInfoPositions(context))
            {
                var x = point.X;
                var y = point.Y;
                context.Geometry.WorldToViewport(ref x, ref y, true, true);
                float w = width + infoWidth;
                float h = _textPaint.TextSize + infoHeight;
                // The box is infoWidth wider than the text and its center lies infoWidth / 2 left
                // of the point. The text below starts at the same offset, leaving infoWidth / 2 of
                // padding on each side.
                var roundedRect = new SKRoundRect(SKRect.Create((float)x - width / 2 - infoWidth, (float)y - _textPaint.TextSize / 2 - infoHeight, w, h), 10, 10);
                // White fill first, then the colored border stroked over it.
                context.Canvas.DrawRoundRect(roundedRect, _backroundPaint);
                context.Canvas.DrawRoundRect(roundedRect, _borderPaint);

                context.Canvas.DrawText(text, (float)x - width / 2  - infoWidth / 2, (float)y + _textPaint.TextSize / 2 - infoHeight, _textPaint);

            }
        }

        private IEnumerable<Com.Evletro.Common.Util.Basic.Point> GetInfoPositions(EvletroMapDrawingContext context)
        {
            // split path into sections of arcs inside current view port
            IEnumerable<Section> sections = GetSections(context.WorldRect);

            // for each section we calculate a position one the line that we can use to display the line info
            foreach (var section in sections)
            {
                yield return GetInfoPositionForSection(context, section);
            }
        }

        /// <summary>
        /// Walks segment i → i+1 and collects runs of consecutive segments that touch the view.
        /// ContainsOrIntersects puts the segment's crossings with the view border into
        /// intersections; the first crossing of a run becomes its entry point, and the latest
        /// crossing becomes its exit.
        /// </summary>
        private IEnumerable<Section> GetSections(Rectangle4P worldRect)
        {
            int start = -1, end = -1;
            Com.Evletro.Common.Util.Basic.Point? intersectionStart = null;
            Com.Evletro.Common.Util.Basic.Point? intersectionEnd = null;
            List<Com.Evletro.Common.Util.Basic.Point> intersections = new List<Com.Evletro.Common.Util.Basic.Point>(2);
            for (int i = 0; i < _points.Length - 1; i++)
            {
                var p1 = _points[i];
                var p2 = _points[i + 1];

                intersections.Clear();
                if (worldRect.ContainsOrIntersects(p1, p2, intersections))
                {
                    // our line section intersects with the view (or is inside the view)

                    if (intersections.Count == 2)
                    {
                        // we have two intersection points with the view
                        // i.e. our entire section is inside the view
                        // in this case we just want to return it as is
                        // so we don't touch the start and end point indices
                        yield return new Section()
                        {
                            // this section does not touch a viewport border
                            StartPointIdx = i,
                            EndPointIdx = i + 1,
                            IntersectionStart = intersections[0],
                            IntersectionEnd = intersections[1]
                        };
                        // A segment with two crossings is returned alone, and any run opened
                        // before it is dropped.
                        start = -1;
                        end = -1;
                        intersectionStart = null;
                        intersectionEnd = null;
                    }
                    else if (start == -1)
                    {
                        // The first touching segment opens a run at its start point.
                        start = i;
                        if (intersections.Count > 0)
                        {
                            intersectionStart = intersections[0];
                        }
                    }
                    else
                    {
                        // Each further touching segment extends the run to its end point and may
                        // replace the exit crossing.
                        end = i + 1;
                        if (intersections.Count > 0)
                        {
                            intersectionEnd = intersections[0];
                        }
                    }
                }
                else if (start != -1)
                {
                    // we have reached the end of our view, even if this section
                    // is entirely outside, the end may be the border of another
                    // section that will be closer to the middle of the viewport
                    if (end == -1)
                    {
                        // A run of one segment has no end yet, so it ends at the first point of
                        // this outside segment. For example, a run opened at 3 ends at 4.
                        end = i;
                    }
                    yield return new Section()
                    {
                        // this section does not touch a viewport border
                        StartPointIdx = start,
                        EndPointIdx = end,
                        IntersectionStart = intersectionStart,
                        IntersectionEnd = intersectionEnd
                    };
                    start = -1;
                    end = -1;
                    intersectionStart = null;
                    intersectionEnd = null;
                }
            }

            // A run still open at the last point is returned only if it has an end, so a run of
            // just the final segment is not returned.
            if (start != -1 && end != -1)
            {
                // in this case, we are still inside the end of the path, so
                // we want to return another section
                yield return new Section()
                {
                    // this section does not touch a viewport border
                    StartPointIdx = start,
                    EndPointIdx = end,
                    IntersectionStart = intersectionStart,
                    IntersectionEnd = intersectionEnd
                };
            }
        }

        /// <summary>
        /// Finds the point halfway along the visible part of a section. Visible length is the path
        /// distance between the section's end points minus the hidden stretches before the entry
        /// crossing and after the exit crossing, each 0 when that crossing is absent. E.g. d1 =
        /// 100, d2 = 300, dist1 = 20, dist2 = 40 gives 100 + 20 + (200 − 60) / 2 = 190.
        /// </summary>
        private Com.Evletro.Common.Util.Basic.Point GetInfoPositionForSection(EvletroMapDrawingContext context, Section section)
        {
            // DEBUG
            if (section.IntersectionStart.HasValue)
            {
                var p = section.IntersectionStart.Value;
                DrawPoint(context, p.X, p.Y, SKColors.Green, 30f);
            }
            if (section.IntersectionEnd.HasValue)
            {
                var p = section.IntersectionEnd.Value;
                DrawPoint(context, p.X, p.Y, SKColors.Green, 30f);
            }
            int i1 = section.StartPointIdx;
            var p1 = _points[i1];
            int i2 = section.EndPointIdx;
            var p2 = _points[i2];
            DrawPoint(context, p1, SKColors.Orange, 30f);
            DrawPoint(context, p2, SKColors.Orange, 30f);

            var d1 = _distances[i1];
            var d2 = _distances[i2];

            // acutal visible length
            var dist1 = section.IntersectionStart.GetValueOrDefault(p1).Distance(p1);
            var dist2 = section.IntersectionEnd.GetValueOrDefault(p2).Distance(p2);

            var infoPos = d1 + dist1 + (d2 - d1 - dist1 - dist2) / 2;

            // Stops at the first point whose cumulative distance reaches infoPos, so infoPos lies
            // on the segment from i − 1 to i.
            int i = i1;
            while (_distances[i] < infoPos)
            {
                i++;
            }
            // we just went one point too far
            var _p1 = _points[i - 1];
            var _p2 = _points[i];
            DrawPoint(context, _p1, SKColors.Magenta, 20f);
            DrawPoint(context, _p2, SKColors.DarkMagenta, 20f);

            // Moves from the earlier point toward the later one by the remaining distance; e.g.
            // infoPos 190 with _distances[i − 1] = 150 moves 40 along the unit direction.
            var interpolatedDist = infoPos - _distances[i - 1];
            var scale = (_p2 - _p1).Normalize().Scale(interpolatedDist);
            var infoPoint = _p1 + scale;
            DrawPoint(context, infoPoint.X, infoPoint.Y, SKColors.Black, 30f);

            return infoPoint;
        }

        private void DrawPoint(EvletroMapDrawingContext context, double x, double y, SKColor color, float width = 10f)
        {
        }

        private void DrawPoint(EvletroMapDrawingContext context, Com.Evletro.Common.Util.Basic.Point p, SKColor color, float width = 10f)
        {
            DrawPoint(context, p.X, p.Y, color, width);
        }

        /// <summary>
        /// Cumulative distances; e.g. points (0,0), (3,4), (3,10) give 0, 5, 11.
        /// </summary>
        private void SetUpDistances()
        {
            _distances = new double[_points.Length];

            _distances[0] = 0;
            var last = _points[0];
            for (int i = 1; i < _points.Length; i++)
            {
                var p = _points[i];

                _distances[i] = _distances[i - 1] + last.Distance(p);

                last = p;
            }
        }

        /// <summary>
        /// One run of the polyline: indices into _points for its first and last point, plus the
        /// optional entry and exit crossings with the view border.
        /// </summary>
        private class Section
        {
            public int StartPointIdx;
            public int EndPointIdx;
            public Com.Evletro.Common.Util.Basic.Point? IntersectionStart;
            public Com.Evletro.Common.Util.Basic.Point? IntersectionEnd;
        }
    }
}
