/*
 * A planar route point with an optional elevation and a level, plus a helper that flattens a trip
 * into one point list. An Elevation of Double.MinValue means none, which Route.CreateRouteString
 * checks before writing it. Equality and hashing use only X and Y.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Basic
{
    public class RoutePoint
    {
        /// <summary>
        /// For each partial trip in order, adds a new point at its origin, then that partial
        /// route's own point objects (shared, not copied), then a new point at its destination.
        /// </summary>
        public static List<RoutePoint> GenerateFromTrip(Trip trip)
        {
            List<RoutePoint> points = new List<RoutePoint>();
            for (int i = 0; i < trip.PartialTripCount; i++)
            {
                PartialTrip pt = trip.GetPartialTripAt(i);
                Odv o = pt.Origin;
                points.Add(new RoutePoint(o.CoordX, o.CoordY));
                for (int j = 0; j < pt.Route.NumRoutePoints; j++)
                {
                    RoutePoint rp = pt.Route.GetPointAt(j);
                    points.Add(rp);
                }
                o = pt.Destination;
                points.Add(new RoutePoint(o.CoordX, o.CoordY));
            }
            return points;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Elevation { get; set; }

        public int Level { get; set; }

        public RoutePoint()
        {
            X = -1;
            Y = -1;
            Elevation = Double.MinValue;
            Level = 0;
        }

        public RoutePoint(double x, double y, double elevation)
        {
            X = x;
            Y = y;
            Elevation = elevation;
            Level = 0;
        }

        public RoutePoint(double x, double y)
        {
            X = x;
            Y = y;
            Elevation = Double.MinValue;
            Level = 0;
        }

        /// <summary>
        /// Level is not carried over; the constructor resets it to 0.
        /// </summary>
        public RoutePoint Copy()
        {
            return new RoutePoint(X, Y, Elevation);
        }

        public double DistanceTo(double x, double y)
        {
            double dx = x - X;
            double dy = y - Y;
            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Elevation and Level are ignored, so two points at the same X and Y are equal even on
        /// different levels. GetHashCode uses the same two values, which keeps it consistent with
        /// this check.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
                return true;
            if (obj == null)
                return false;
            if (GetType() != obj.GetType())
                return false;
            RoutePoint other = (RoutePoint)obj;
            if (X != other.X)
                return false;
            if (Y != other.Y)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            return 37 + 13 * X.GetHashCode() + 13 * Y.GetHashCode();
        }
    }
}
