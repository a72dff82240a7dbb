using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util.Basic
{
    /// <summary>
    /// Mutable double point. X and Y are fields, so they can be passed by ref.
    /// </summary>
    public struct Point
    {
        public double X;
        public double Y;

        public static readonly Point Zero = new Point();

        public Point(double x, double y)
        {
            X = x;
            Y = y;
        }

        public bool IsZero
        {
            get { return X == 0 && Y == 0; }
        }

        public double Distance(Point other)
        {
            return Math.Sqrt(DistanceSquared(other));
        }

        /// <summary>
        /// (-1, -1), the mark of a coordinate that is not known (e.g. of an odv without one).
        /// </summary>
        public bool IsMinus1
        {
            get { return X == -1 && Y == -1; }
        }

        /// <summary>
        /// Length of the vector from the origin to this point.
        /// </summary>
        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y); }
        }

        /// <summary>
        /// Same direction with length 1; the zero vector stays zero.
        /// </summary>
        public Point Normalize()
        {
            double length = Length;
            return length == 0 ? Zero : new Point(X / length, Y / length);
        }

        public Point Scale(double factor)
        {
            return new Point(X * factor, Y * factor);
        }

        public double DistanceSquared(Point other)
        {
            return DistanceSquared(this, other);
        }

        public static double DistanceSquared(Point a, Point b)
        {
            double dx = a.X - b.X;
            double dy = a.Y - b.Y;
            return dx * dx + dy * dy;
        }

        /// <summary>
        /// Smallest rectangle holding all points; no or an empty list gives Rectangle.Null.
        /// </summary>
        public static Rectangle GetBoundingBox(IEnumerable<Point> points)
        {
            bool first = true;
            double left = 0, top = 0, right = 0, bottom = 0;
            foreach (Point p in points ?? new Point[0])
            {
                if (first)
                {
                    left = right = p.X;
                    top = bottom = p.Y;
                    first = false;
                    continue;
                }
                left = Math.Min(left, p.X);
                right = Math.Max(right, p.X);
                top = Math.Min(top, p.Y);
                bottom = Math.Max(bottom, p.Y);
            }
            if (first)
            {
                return Rectangle.Null;
            }
            return new Rectangle(left, top, right, bottom);
        }

        public static Point operator +(Point a, Point b)
        {
            return new Point(a.X + b.X, a.Y + b.Y);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y);
        }

        public static Point operator *(Point a, double f)
        {
            return new Point(a.X * f, a.Y * f);
        }

        public static bool operator ==(Point a, Point b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Point a, Point b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is Point p && p == this;
        }

        public override int GetHashCode()
        {
            return X.GetHashCode() * 31 + Y.GetHashCode();
        }

        public override string ToString()
        {
            return $"[Point: X={X}, Y={Y}]";
        }
    }
}
