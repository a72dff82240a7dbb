/*
 * Small geometry and interpolation routines: angle conversion, linear interpolation, the signed
 * angle between 2-D vectors, the intersection of two infinite lines, the view rotation toward a
 * target ODV, and winding and concavity tests on a Route's points. GetAngleBetweenVectors works in
 * radians normalized to [-π, π]. GetRotation works in degrees normalized to [-180, 180].
 * IsConcavePolygon relies on GetAngleBetweenVectors, and the ODV overload of GetRotation relies on
 * the bearing overload.
 */
using System;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Efa.Basic;
using Mdv.CoordTrafo;

namespace Com.Evletro.Common.Util.Helpers
{
    public class MathHelper
    {
        public static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }
        public static double RadianToDegree(double angle)
        {
            return angle * (180.0 / Math.PI);
        }

        /// <summary>
        /// amount is not clamped: 0 gives lower, 1 gives upper, and values outside 0..1
        /// extrapolate. For example, lower 10, upper 20, amount 0.25 gives 12.5.
        /// </summary>
        public static float LerpF(float lower, float upper, float amount) {
            return (upper - lower) * amount + lower;
        }
        public static double LerpD(double lower, double upper, double amount) {
            return (upper - lower) * amount + lower;
        }

        public static double GetAngleBetweenVectors(double ux, double uy, double vx, double vy) {
            // Positive means v is counter-clockwise from u in standard axes. For example, u=(1,0)
            // and v=(0,1) give π/2. The two checks fold differences beyond ±π back into range.
            double angle = Math.Atan2(vy, vx) - Math.Atan2(uy, ux);
            if (angle > Math.PI) angle -= 2 * Math.PI;
            if (angle < -Math.PI) angle += 2 * Math.PI;
            return angle;
        }

        /// <summary>
        /// Intersects the infinite lines through a1-b1 and a2-b2, so the point may lie outside both
        /// segments. Parallel or coincident lines make div 0, and the method returns null instead
        /// of a Point.
        /// </summary>
        public static Object GetLineIntersection(Point a1, Point b1, Point a2, Point b2) {
            double div = (a1.X - b1.X) * (a2.Y - b2.Y) - (a1.Y - b1.Y) * (a2.X - b2.X);
            if (div == 0) {
                return null;
            }
            double x = ((a2.X - b2.X) * (a1.X * b1.Y - a1.Y * b1.X) - (a1.X - b1.X) * (a2.X * b2.Y - a2.Y * b2.X)) / div;
            double y = ((a2.Y - b2.Y) * (a1.X * b1.Y - a1.Y * b1.X) - (a1.Y - b1.Y) * (a2.X * b2.Y - a2.Y * b2.X)) / div;
            return new Point(x, y);
        }

        /// <param name="lookBearing">the looking direction in degree</param>
        /// <param name="targetBearing">the ideal looking direction to the next point in degree</param>
        /// <returns>the angle in which the view has to be rotated in degree. Can be negative.</returns>
        public static double GetRotation(double lookBearing, double targetBearing) {
            // Takes the shorter way around. For example, look 10 and target 280 give a difference
            // of 270, which becomes -90.
            double dbear = targetBearing - lookBearing;
            if (dbear < -180.0) {
                dbear += 360;
            }
            if (dbear > 180.0) {
                dbear -= 360.0;
            }
            return dbear;
        }

        /// <param name="lookBearing">the bearing of the view in degree</param>
        /// <param name="current">the current odv</param>
        /// <param name="target">the odv/target we want to look at</param>
        /// <returns>the angle in which the view has to be rotated in degree. Can be negative.</returns>
        public static double GetRotation(double lookBearing, Odv current, Odv target) {
            // Works on a copy so the caller's ODV keeps its coordinates. WGS84 degrees are
            // transformed into the target's map system, so both points are in the same planar
            // coordinates.
            Odv cur = current.Copy();
            if (cur.MapName.Equals("WGS84[DD.ddddd]")) {
                double[] point = {cur.CoordX, cur.CoordY};
                double[] transformed;
                CoordTrafo.Instance.Transform(point, target.MapName, out transformed);
                cur.CoordX = transformed[0];
                cur.CoordY = transformed[1];
            }
            double dx = target.CoordX - cur.CoordX;
            double dy = cur.CoordY - target.CoordY;
            double d = Math.Sqrt(dx * dx + dy * dy);
            // acos(dy/d) gives the unsigned angle from the dy axis, and the sign is set from dx.
            // If both points coincide, d is 0 and the bearing becomes NaN.
            double targetBearing = Math.Acos(dy / d) / Math.PI * 180;
            if (dx < 0)
            {
                // target lies to the left
                targetBearing = -targetBearing;
            }
            return GetRotation(lookBearing, targetBearing);
        }



        public static bool IsClockwiseWinding(Route route) {
            double sum = 0;
            // Shoelace sum: a positive signed area returns true. The loop wraps around to
            // include the closing edge.
            for (int i = 0; i < route.NumRoutePoints; i++)
            {
                int j = (i + 1) % route.NumRoutePoints;
                sum += route.GetPointAt(i).X * route.GetPointAt(j).Y -
                       route.GetPointAt(j).X * route.GetPointAt(i).Y;
            }
            sum /= 2;
            // A zero sum, from collinear points or fewer than three, returns false.
            return sum > 0;
        }

        /// <summary>
        /// Compares the sign of the turn angle at each vertex, wrapping around the ends, with the
        /// previous vertex. The first sign change returns true, and an empty route returns false.
        /// </summary>
        public static bool IsConcavePolygon(Route route) {
            double lastCross = 0;
            for (int i = 0; i < route.Points.Count; i++)
            {
                var a = route.Points[(i + route.Points.Count - 1) % route.Points.Count];
                var b = route.Points[i];
                var c = route.Points[(i + 1) % route.Points.Count];

                double vec1X = b.X - a.X;
                double vec1Y = b.Y - a.Y;
                double vec2X = c.X - b.X;
                double vec2Y = c.Y - b.Y;
                double grad = GetAngleBetweenVectors(vec1X, vec1Y, vec2X, vec2Y);
                if ((grad < 0 && lastCross > 0) || (grad > 0 && lastCross < 0))
                {
                    return true;
                }
                lastCross = grad;
            }
            return false;


        }

        /// <summary>
        /// Uses IComparable, so it works for any comparable type. For example, Clamp(15, 0, 10)
        /// gives 10.
        /// </summary>
        public static T Clamp<T>(T value, T min, T max) where T : System.IComparable<T>
        {
            if (value.CompareTo(min) < 0) return min;
            else if (value.CompareTo(max) > 0) return max;
            else return value;
        }
    }
}
