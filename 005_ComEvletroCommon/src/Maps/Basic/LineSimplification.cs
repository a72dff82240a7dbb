using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Basic
{
    /// <summary>
    /// Turns world point lines into Skia paths, dropping points that lie closer than the
    /// tolerance to the last point kept.
    /// </summary>
    public static class LineSimplification
    {
        /// <summary>
        /// Appends the line to the path; transform maps each point to path coordinates.
        /// </summary>
        public static void UpdatePath(Point[] points, SKPath path, Func<Point, Point> transform, float tolerance = 0.5f)
        {
            Point? last = null;
            for (int i = 0; i < points.Length; i++)
            {
                Point p = transform(points[i]);
                if (last == null)
                {
                    path.MoveTo((float)p.X, (float)p.Y);
                }
                else if (i == points.Length - 1 || p.DistanceSquared(last.Value) >= tolerance * tolerance)
                {
                    path.LineTo((float)p.X, (float)p.Y);
                }
                else
                {
                    continue;
                }
                last = p;
            }
        }

        /// <summary>
        /// Rebuilds paths from the line, starting a new path each time one grows longer than
        /// maxPathLength, so no single path gets too long to draw precisely.
        /// </summary>
        public static void UpdatePath(Point[] points, List<SKPath> paths, Func<Point, Point> transform, float maxPathLength, float tolerance)
        {
            foreach (SKPath old in paths)
            {
                old.Dispose();
            }
            paths.Clear();
            if (points == null || points.Length == 0)
            {
                return;
            }

            SKPath path = new SKPath();
            paths.Add(path);
            Point last = transform(points[0]);
            path.MoveTo((float)last.X, (float)last.Y);
            double length = 0;
            for (int i = 1; i < points.Length; i++)
            {
                Point p = transform(points[i]);
                double distance = p.Distance(last);
                if (distance < tolerance && i < points.Length - 1)
                {
                    continue;
                }
                path.LineTo((float)p.X, (float)p.Y);
                length += distance;
                last = p;
                if (length > maxPathLength && i < points.Length - 1)
                {
                    path = new SKPath();
                    paths.Add(path);
                    path.MoveTo((float)p.X, (float)p.Y);
                    length = 0;
                }
            }
        }
    }
}
