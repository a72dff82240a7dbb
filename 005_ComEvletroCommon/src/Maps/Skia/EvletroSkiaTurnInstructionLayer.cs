/*
 * In the constructor, collects once the world points of a short route stretch around a walk
 * event's location. On each draw it projects these points to the viewport and strokes them as a
 * polyline that ends in a two-stroke arrow head. The points come from the route of the partial
 * trip the event belongs to, centred on the route point closest to the event's location. Each draw
 * strokes the same path twice: a wide white outline under a narrower dark line.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using SkiaSharp;
using Point = Com.Evletro.Common.Util.Basic.Point;

namespace Com.Evletro.Common.Maps.Skia
{
    /// <summary>
    /// Draws the turn of a walk instruction on the map: the stretch of the leg's route around the
    /// event's place (ARROW_LENGTH_POINTS route points before and after it) as a line ending in an
    /// arrow head in the walking direction. Events without a place or a route draw nothing.
    /// </summary>
    public class EvletroSkiaTurnInstructionLayer : EvletroSkiaMapLayer
    {
        /// <summary>
        /// Number of route points taken on each side of the closest one, so the stretch holds at
        /// most seven points.
        /// </summary>
        private const int ARROW_LENGTH_POINTS = 3;
        /// <summary>
        /// Length of each arrow-head stroke, in points; DrawObjects scales it by PointPixelRatio.
        /// </summary>
        private const float ARROW_HEAD_SIZE = 14f;

        private readonly Point[] _path;

        /// <summary>
        /// Drawn first and 4 units wider than ArrowPaint, which leaves a 2-unit white edge on each
        /// side of the dark line.
        /// </summary>
        private static readonly SKPaint OutlinePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 9f,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            Color = SKColors.White,
            IsAntialias = true
        };

        private static readonly SKPaint ArrowPaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 5f,
            StrokeCap = SKStrokeCap.Round,
            StrokeJoin = SKStrokeJoin.Round,
            Color = new SKColor(0xff202020),
            IsAntialias = true
        };

        public TripEvent TripEvent { get; private set; }

        public EvletroSkiaTurnInstructionLayer(TripEvent tripEvent, Trip trip)
        {
            TripEvent = tripEvent;
            _path = CreatePath(tripEvent, trip);
        }

        private static Point[] CreatePath(TripEvent tripEvent, Trip trip)
        {
            Odv location = tripEvent?.Location;
            if (location == null || !location.HasValidCoordinates() || trip == null
                || tripEvent.PartialTripIndex < 0 || tripEvent.PartialTripIndex >= trip.PartialTripCount)
            {
                return new Point[0];
            }
            Route route = trip.GetPartialTripAt(tripEvent.PartialTripIndex).Route;
            if (route == null || route.NumRoutePoints < 2)
            {
                return new Point[0];
            }

            RoutePoint closest = route.GetClosestPointTo(location.CoordX, location.CoordY);
            // If the closest point is not found in Points, IndexOf gives -1 and the stretch starts
            // at the route's first point.
            int index = Math.Max(0, route.Points.IndexOf(closest));
            int first = Math.Max(0, index - ARROW_LENGTH_POINTS);
            // Clamping keeps the window inside the route; for example, closest index 1 of 10
            // points gives points 0 to 4.
            int last = Math.Min(route.NumRoutePoints - 1, index + ARROW_LENGTH_POINTS);

            List<Point> points = new List<Point>();
            for (int i = first; i <= last; i++)
            {
                points.Add(new Point(route.Points[i].X, route.Points[i].Y));
            }
            return points.Count >= 2 ? points.ToArray() : new Point[0];
        }

        /// <summary>
        /// Left empty: the turn arrow is drawn only by DrawObjects.
        /// </summary>
        public override void DrawLineObjects(EvletroMapDrawingContext context)
        {
        }

        public override void DrawObjects(EvletroMapDrawingContext context)
        {
            if (_path.Length < 2)
            {
                return;
            }
            using (SKPath path = new SKPath())
            {
                SKPoint previous = default(SKPoint), current = default(SKPoint);
                // After the loop, current holds the last projected point and previous the one
                // before it; these two set the arrow's direction.
                for (int i = 0; i < _path.Length; i++)
                {
                    double x = _path[i].X, y = _path[i].Y;
                    context.Geometry.WorldToViewport(ref x, ref y, true, true);
                    previous = current;
                    current = new SKPoint((float)x, (float)y);
                    if (i == 0) path.MoveTo(current); else path.LineTo(current);
                }

                // Arrow head at the end, pointing along the last segment.
                double angle = Math.Atan2(current.Y - previous.Y, current.X - previous.X);
                // Each wing starts size units back from the tip, 30 degrees to either side of the
                // segment. For a segment pointing right with size 14, the wings start near (tip.X
                // - 12.1, tip.Y ± 7). If the last two points project to the same spot, Atan2(0, 0)
                // is 0 and the head points right.
                float size = ARROW_HEAD_SIZE * context.PointPixelRatio;
                path.MoveTo(current.X - size * (float)Math.Cos(angle - Math.PI / 6), current.Y - size * (float)Math.Sin(angle - Math.PI / 6));
                path.LineTo(current);
                path.LineTo(current.X - size * (float)Math.Cos(angle + Math.PI / 6), current.Y - size * (float)Math.Sin(angle + Math.PI / 6));

                context.Canvas.DrawPath(path, OutlinePaint);
                context.Canvas.DrawPath(path, ArrowPaint);
            }
        }
    }
}
