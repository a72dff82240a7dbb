/*
 * Holds an ordered list of planar route points and provides the geometry used on them: reading and
 * writing a space-separated "x,y[,elevation]" coordinate string, path length, nearest-point and
 * nearest-segment searches, snapping, interpolation along the path, and splitting by level.
 * AdjustRoutePointLevels sets each point's level from a partial trip's turn instructions, and
 * GetSubRoutes, HasMultipleLevels and the level-filtered searches read those levels, so levels
 * should be set before those calls. Distances are plain Euclidean ones on the stored X and Y. The
 * segment searches share FindDistanceSquaredToSegment and compare squared values, taking a square
 * root only for the final result. GetRoutePointAfterMeters measures forward from a point and hands
 * off to GetRoutePointBetween for the interpolated position.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;

namespace  Com.Evletro.Common.Efa.Basic
{
    public class Route
    {
        /// <summary>
        /// Appends one point per kept token of innerText to route, leaving existing points in
        /// place. Tokens are split on single spaces and then on commas. A token with fewer than two
        /// comma parts, such as the empty token between two spaces, is skipped without a message. A
        /// token whose numbers fail to parse with the invariant culture is logged and skipped.
        /// Example: "1.5,2.5,10 3,4" adds (1.5,2.5) with elevation 10 and (3,4) without one.
        /// </summary>
        public static void ParseRoute(Route route, string innerText, int skipNthPoint)
        {
            var strCoords = innerText.Trim().Split(' ');

            float x = -1;
            float y = -1;
            float elevation = -1;

            // A step of 0 would never advance i, so it becomes 1 and every token is kept. With a
            // step of 2, tokens 0, 2, 4 and so on are kept, and skipped and empty tokens both
            // count toward the step.
            if (skipNthPoint == 0) skipNthPoint = 1;

            for (var i = 0; i < strCoords.Length; i += skipNthPoint)
            {
                if (i >= strCoords.Length)
                {
                    return;
                }
                var coordPair = strCoords[i].Split(',');

                if (coordPair.Length >= 2)
                {
                    try {
                        // If x parses but y fails, the catch logs the token and no point is added
                        // for it.
                        x = float.Parse(coordPair[0], CultureInfo.InvariantCulture);
                        y = float.Parse(coordPair[1], CultureInfo.InvariantCulture);

                        // An empty third part, as in "3,4,", counts as no elevation, so the
                        // two-argument AddPoint leaves Elevation at Double.MinValue.
                        if (coordPair.Length >= 3 && coordPair[2].Length > 0) {
                            elevation = float.Parse(coordPair[2], CultureInfo.InvariantCulture);
                            route.AddPoint(x, y, elevation);
                        } else {
                            route.AddPoint(x, y);
                        }
                    } catch (Exception) {
                        EvletroLogger.e("Route path's coordinate pair not wellformed: " + string.Join(",", coordPair));
                    }
                }
            }
        }

        /// <summary>
        /// Writes "x,y" or "x,y,elevation" for each point with the invariant culture, each followed
        /// by a space, so the result ends in a space and an empty route gives "". ParseRoute reads
        /// this format back.
        /// </summary>
        public static string CreateRouteString(Route route)
        {
            String strRoute = "";

            foreach (RoutePoint rp in route.Points)
            {
                strRoute += (rp.X.ToString(CultureInfo.InvariantCulture) + "," + rp.Y.ToString(CultureInfo.InvariantCulture)); 
                
                // Double.MinValue is the "no elevation" value set by the two-argument RoutePoint
                // constructor, so points built without an elevation are written without the third
                // part.
                if (rp.Elevation > Double.MinValue)
                {
                    strRoute += ("," + rp.Elevation.ToString(CultureInfo.InvariantCulture));
                }
                
              strRoute += (" ");
            }

            return strRoute;
        }

        /// <summary>
        /// Euclidean distance truncated toward zero to an int: (0,0) to (3,4) gives 5, and (0,0) to
        /// (1,1) gives 1 rather than 1.414.
        /// </summary>
        public static int DistanceTo(double x1, double y1, double x2, double y2)
        {
            double dx = x1 - x2;
            double dy = y1 - y2;
            return (int)Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Returns null instead of throwing when the route has no points; LastRoutePoint behaves
        /// the same way.
        /// </summary>
        public RoutePoint FirstRoutePoint => Points.Count > 0 ? Points[0] : null;

        public int NumRoutePoints => Points.Count;

        public RoutePoint LastRoutePoint => Points.Count > 0 ? Points[Points.Count - 1] : null;

        /// <summary>
        /// Only the constructors replace the list; AddPoint and AddPoints append to it in place.
        /// </summary>
        public List<RoutePoint> Points { get; private set; }

        static public string DEFAULT_MAP_TYPE = "WGS84[DD.ddddd]";

        readonly string _mapName = DEFAULT_MAP_TYPE;

        public Route()
        {
            Points = new List<RoutePoint>();
        }

        public Route(List<RoutePoint> points)
        {
            // The caller's list is stored as is, not copied, so later changes through either
            // reference show up in both.
            Points = points;
            GC.SuppressFinalize(this);
        }

        ~Route()
        {
            if (Points != null)
                Points.Clear();
        }

        public void AddPoint(float x, float y, float elevation)
        {
            AddPoint(new RoutePoint(x, y, elevation));
        }

        public void AddPoint(float x, float y)
        {
            AddPoint(new RoutePoint(x, y));
        }

        public void AddPoint(RoutePoint point)
        {
            Points.Add(point);
        }

        public void AddPoints(List<RoutePoint> points)
        {
            foreach(var p in points)
                Points.Add(p);
        }

        /// <summary>
        /// Assigns a Level to route points by walking pt.TurnInstructions in order. For each
        /// instruction it scans forward from fromIndex. Points before the first one within 0.1 of
        /// the instruction's X/Y get the level reached so far, the matching point gets the
        /// instruction's Level, and the next scan starts just after it. Example: instructions
        /// matching p2 (level 1) and p4 (level 2) on points p0 to p5 give levels 0,0,1,1,2,2.
        /// </summary>
        public static void AdjustRoutePointLevels(Route route, PartialTrip pt)
        {
            int fromIndex = 0;
            int currentLevel = 0;
            foreach (TurnInstruction ti in pt.TurnInstructions)
            {
                // If no point matches an instruction, the loop runs to the end, giving every
                // remaining point the current level. It leaves fromIndex unchanged, so the next
                // instruction is searched from the same place.
                for (int i = fromIndex; i < route.NumRoutePoints; i++)
                {
                    RoutePoint rp = route.Points[i];
                    if (rp.DistanceTo(ti.X, ti.Y) < 0.1)
                    {
                        currentLevel = ti.Level;
                        rp.Level = currentLevel;
                        fromIndex = i + 1;
                        break;
                    }
                    else
                    {
                        rp.Level = currentLevel;
                    }
                }
            }

            // Points before fromIndex already have their levels. This covers the tail after the
            // last matched instruction, or the whole route when none matched.
            for (int i = fromIndex; i < route.NumRoutePoints; i++)
            {
                RoutePoint rp = route.Points[i];
                if (rp != null)
                    rp.Level = currentLevel;
            }
        }

        /**
         * Estimates the real length the route has by calculating the distance between every two route points
         * and adding it up.
         * 
         * @return The sum of the distances between the route points of this trip as an estimation for the real route length.
         */
        public double EstimateLength()
        {
            // With fewer than two points the loop does not run and 0 is returned. For
            // (0,0),(3,4),(3,0) the sum is 5 + 4 = 9.
            double sum = 0;

            for (int i = 0; i < Points.Count - 1; i++)
            {
                RoutePoint rp1 = Points[i];
                RoutePoint rp2 = Points[i + 1];

                sum += Math.Sqrt(Math.Pow(rp1.X - rp2.X, 2) + Math.Pow(rp1.Y - rp2.Y, 2));
            }

            return sum;
        }

        /**
         * Searches for the RoutePoint with the smallest distance to the point (x|y)
         * 
         * @return The closest RoutePoint to (x|y)
         */
        public RoutePoint GetClosestPointTo(double x, double y)
        {
            // Stays null and is returned as null for an empty route.
            double mindDist = Double.MaxValue;
            RoutePoint min = null;

            for (int i = 0; i < NumRoutePoints; i++) {
                RoutePoint rp = Points[i];
                // Untruncated planar distances are compared. On an exact tie the earlier point is
                // kept.
                double dist = Math.Sqrt((x - rp.X) * (x - rp.X) + (y - rp.Y) * (y - rp.Y));
                if (dist < mindDist) {
                    min = rp;
                    mindDist = dist;
                }
            }
            return min;
        }

        /**
         * Searches for the RoutePoint with the smallest distance to the point (x|y) at the desired level.
         * 
         * @param x
         *            The x-coordinate of the closed point.
         * @param y
         *            The y-coordinate of the closed point.
         * @param level
         *            The desired level of the RoutePoint.
         * @return The closest RoutePoint to (x|y) at the level {@code level} or {@code null} if there is no point at this level.
         */
        public RoutePoint GetClosestPointTo(double x, double y, int level)
        {
            double mindDist = Double.MaxValue;
            RoutePoint min = null;
            for (int i = 0; i < NumRoutePoints; i++) {
                RoutePoint rp = Points[i];
                double dist = Math.Sqrt((x - rp.X) * (x - rp.X) + (y - rp.Y) * (y - rp.Y));
                // Level is checked before a distance is kept, so a nearer point on another level
                // never blocks a farther one on the requested level.
                if (rp.Level == level && dist < mindDist) {
                    min = rp;
                    mindDist = dist;
                }
            }
            return min;
        }

        /// <summary>
        /// Measures to the nearest segment, not the nearest point. With fewer than two points
        /// FindDistanceToRoute compares no segment, and this returns the square root of
        /// Double.MaxValue.
        /// </summary>
        public double DistanceTo(double x, double y)
        {
            return FindDistanceToRoute(this, x, y, out Point _);
        }

        public RoutePoint GetPointAt(int index)
        {
            // The List indexer throws ArgumentOutOfRangeException for an index outside 0 to
            // NumRoutePoints-1.
            return Points[index];
        }

        /// <summary>
        /// Takes the axis-aligned minimum and maximum over all points. For an empty route the
        /// starting values remain: minX and minY stay at Double.MaxValue, and maxX and maxY stay at
        /// Double.MinValue.
        /// </summary>
        public Rectangle GetBoundingBox()
        {
            double minX = Double.MaxValue;
            double maxX = Double.MinValue;
            double minY = Double.MaxValue;
            double maxY = Double.MinValue;
            foreach (RoutePoint p in Points)
            {
                minX = Math.Min(minX, p.X);
                maxX = Math.Max(maxX, p.X);
                minY = Math.Min(minY, p.Y);
                maxY = Math.Max(maxY, p.Y);
            }
            return new Rectangle(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Null or empty input gives Rectangle.Null. Otherwise the first route's box is combined
        /// with each further route's box through Rectangle.Union.
        /// </summary>
        public static Rectangle GetBoundingBox(List<Route> routes)
        {
            if (routes == null || routes.Count == 0)
                return Rectangle.Null;

            Rectangle rect = routes[0].GetBoundingBox();
            for (int i = 1; i < routes.Count; i++)
            {
                rect.Union(routes[i].GetBoundingBox());
            }

            return rect;
        }

        /// <summary>
        /// Splits the route wherever Level changes between neighbours, keeping the original point
        /// objects. Each sub-route after the first starts with a new point at the previous point's
        /// X/Y, carrying the new level and no elevation, so consecutive sub-routes join. Example:
        /// levels 0,0,1,1 on p0 to p3 give [p0,p1] and [copy of p1 at level 1, p2, p3]. A
        /// single-level route gives one sub-route with all points; an empty route gives an empty
        /// list.
        /// </summary>
        public List<Route> GetSubRoutes()
        {
            List<Route> subRoutes = new List<Route>();
            if (NumRoutePoints == 0)
            {
                return subRoutes;
            }
            Route sr = new Route();
            int fromIndex = 0;
            int currentLevel = Points[0].Level;
            for (int i = 1; i < NumRoutePoints; i++)
            {
                if (Points[i].Level != currentLevel)
                {
                    for (int j = fromIndex; j < i; j++)
                    {
                        sr.AddPoint(Points[j]);
                    }
                    subRoutes.Add(sr);
                    fromIndex = i;
                    currentLevel = Points[i].Level;
                    sr = new Route();
                    if (fromIndex > 0)
                    {
                        RoutePoint rp = new RoutePoint(Points[fromIndex - 1].X, Points[fromIndex - 1].Y);
                        rp.Level = currentLevel;
                        sr.AddPoint(rp);

                    }
                }
            }
            // Adds the run after the last level change, or all points when no change was found.
            for (int j = fromIndex; j < NumRoutePoints; j++)
            {
                sr.AddPoint(Points[j]);
            }
            subRoutes.Add(sr);
            return subRoutes;
        }

        /// <summary>
        /// Returns true as soon as any point's level differs from the first point's; returns false
        /// for empty or single-level routes.
        /// </summary>
        public bool HasMultipleLevels()
        {
            if (NumRoutePoints == 0)
            {
                return false;
            }
            int firstLevel = Points[0].Level;
            for (int i = 1; i < NumRoutePoints; i++)
            {
                if (Points[i].Level != firstLevel)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks the route from originRoutePoint, which is matched by reference, summing segment
        /// lengths until the next segment would pass meters. It then interpolates inside that
        /// segment through GetRoutePointBetween. Example: with segments of 10 and 10 after the
        /// origin and meters 15, the first segment brings the sum to 10. The second would make 20
        /// &gt; 15, so the multiplier is (15-10)/10 = 0.5. Returns null when the origin is not in
        /// the route or the rest of the route is not longer than meters.
        /// </summary>
        public Odv GetRoutePointAfterMeters(RoutePoint originRoutePoint, double meters)
        {
            double currentMeters = 0;
            bool takeSegment = false;
            for (int i = 0; i < NumRoutePoints; i++)
            {
                RoutePoint rp = Points[i];
                // Reaching the origin point starts the walk; only segments that end after it are
                // counted.
                if (ReferenceEquals(originRoutePoint, rp))
                    takeSegment = true;
                else if (i > 0 & takeSegment)
                {
                    double distance = Points[i - 1].DistanceTo(rp.X, rp.Y);
                    if (currentMeters + distance > meters)
                    {
                        double multiplier = (meters - currentMeters) / distance;
                        return GetRoutePointBetween(Points[i - 1], rp, multiplier);
                    }
                    else
                    {
                        currentMeters += distance;
                    }
                }
            }
            return null;
        }

        /**
         * Returns the RoutePoint between route points rp1 and rp2 which is at
         * percentage % of the way between rp1 and rp2.
         * 
         * It is assumed that rp2 comes after rp1.
         * 
         * Returns null if invalid parameters are given.
         */
        public Odv GetRoutePointBetween(RoutePoint rp1, RoutePoint rp2, double percentage)
        {
            bool foundFirst = false;
            double distance = 0;

            for (int i = 0; i < NumRoutePoints; i++)
            {
                RoutePoint rp = Points[i];
                if (foundFirst)
                {
                    RoutePoint previous = Points[i - 1];
                    distance += previous.DistanceTo(rp.X, rp.Y);
                }

                // This check comes after the length of the segment ending at rp2 is added, so that
                // segment counts. It also comes before the rp1 check, so nothing after rp2 is
                // summed.
                if (ReferenceEquals(rp2, rp))
                    break;

                if (ReferenceEquals(rp1, rp))
                    foundFirst = true;
            }

            foundFirst = false;

            double currentDistance = 0;
            double remainingDistance = distance * percentage;

            for (int i = 0; i < NumRoutePoints; i++)
            {
                RoutePoint rp = Points[i];
                if (foundFirst)
                {
                    RoutePoint previous = Points[i - 1];
                    double d = previous.DistanceTo(rp.X, rp.Y);
                    // Using >= lets a target of 0 resolve to the start of the first segment after
                    // rp1, which is rp1 itself.
                    if (currentDistance + d >= remainingDistance)
                    {
                        double currentRemainingDistance = remainingDistance - currentDistance;
                        double dX = rp.X - previous.X;
                        double dY = rp.Y - previous.Y;

                        // The segment's unit direction, scaled by the leftover length, gives the
                        // offset from previous toward rp.
                        double nX = dX / d * currentRemainingDistance;
                        double nY = dY / d * currentRemainingDistance;

                        return new Odv(previous.X + nX, previous.Y + nY);
                    }
                    else
                    {
                        currentDistance += previous.DistanceTo(rp.X, rp.Y);
                    }
                }

                if (ReferenceEquals(rp1, rp))
                    foundFirst = true;
            }
            return null;
        }

        /// <summary>
        /// Finds the nearest point on any segment with at least one endpoint at level and within
        /// maxAllowedDistance, and returns it with that segment's end point. Returns false with
        /// both outputs null for fewer than two points, a negative limit, a NaN coordinate, or no
        /// segment strictly nearer than the limit, so a limit of 0 never snaps.
        /// </summary>
        public bool SnapPointToRoute(Point pointToSnap, double maxAllowedDistance, int level, out Point? snappedPoint, out Point? snappedSegmentEndPoint)
        {
            snappedPoint = null;
            snappedSegmentEndPoint = null;

            if (NumRoutePoints < 2 || maxAllowedDistance < 0.0 ||
                Double.IsNaN(pointToSnap.X) || Double.IsNaN(pointToSnap.Y))
                return false;

            double minDistance = Double.MaxValue;
            double minDistX = Double.MinValue;
            double minDistY = Double.MinValue;
            double endX = Double.MinValue;
            double endY = Double.MinValue;
            // Squared once here so it can be compared directly with the squared segment distances;
            // a limit of 3 becomes 9.
            maxAllowedDistance = Math.Pow(maxAllowedDistance, 2);

            for (int i = 0; i < NumRoutePoints - 1; i++)
            {
                if (Points[i].Level == level || Points[i + 1].Level == level)
                {
                    double closestX = 0.0;
                    double closestY = 0.0;
                    double distance = FindDistanceSquaredToSegment(pointToSnap.X, pointToSnap.Y,
                                                                   Points[i].X, Points[i].Y,
                                                                   Points[i + 1].X, Points[i + 1].Y,
                                                                   ref closestX, ref closestY);
                    // The strict < keeps the earlier segment on a tie.
                    if (distance < minDistance && distance < maxAllowedDistance)
                    {
                        minDistance = distance;
                        minDistX = closestX;
                        minDistY = closestY;
                        endX = Points[i + 1].X;
                        endY = Points[i + 1].Y;
                    }
                }
            }

            if (minDistance < Double.MaxValue)
            {
                snappedPoint = new Point(minDistX, minDistY);
                snappedSegmentEndPoint = new Point(endX, endY);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Finds the distance between the given point and the route. The point is snapped
        /// to its closest location on the route and that location is provided by the out parameter
        /// reference.
        /// </summary>
        public static double FindDistanceToRoute(Route route, double pX, double pY, out Point closestPoint)
        {
            // Compares squared distances to every segment and takes the root only of the smallest.
            // With fewer than two points no segment is checked, closestPoint stays (0,0), and the
            // result is the square root of Double.MaxValue.
            closestPoint = new Point();

            double closestX = 0.0;
            double closestY = 0.0;

            double closestDistance = Double.MaxValue;
            for (int i = 0; i < route.NumRoutePoints - 1; i++)
            {
                double xClosest = 0.0;
                double yClosest = 0.0;
                double distanceSquared = FindDistanceSquaredToSegment(pX, pY,
                                                     route.Points[i].X, route.Points[i].Y,
                                                     route.Points[i + 1].X, route.Points[i + 1].Y,
                                                     ref xClosest, ref yClosest);

                if (distanceSquared < closestDistance)
                {
                    closestDistance = distanceSquared;
                    closestX = xClosest;
                    closestY = yClosest;
                }
            }

            closestPoint.X = closestX;
            closestPoint.Y = closestY;

            return Math.Sqrt(closestDistance);
        }

        /// <summary>
        /// Calculates the shortest distance between the given point and the segment
        /// </summary>
        public static double FindDistanceToSegment(Point pt, Point p1, Point p2, out Point closest)
        {
            // Projects pt onto the line through p1 and p2 and clamps the projection to the
            // segment. Example: p1 (0,0), p2 (10,0), pt (4,3) gives t 0.4, closest (4,0) and
            // distance 3. pt (-2,1) gives t -0.2, so the closest point is p1 and the distance is
            // √5.
            closest = new Point();

            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            if ((dx == 0) && (dy == 0))
            {
                // It's a point not a line segment.
                closest.X = p1.X;
                closest.Y = p1.Y;
                dx = pt.X - p1.X;
                dy = pt.Y - p1.Y;
                return Math.Sqrt(dx * dx + dy * dy);
            }

            // Calculate the t that minimizes the distance.
            double t = ((pt.X - p1.X) * dx + (pt.Y - p1.Y) * dy) / (dx * dx + dy * dy);

            // See if this represents one of the segment's
            // end points or a point in the middle.
            if (t < 0)
            {
                closest.X = p1.X;
                closest.Y = p1.Y;
                dx = pt.X - p1.X;
                dy = pt.Y - p1.Y;
            }
            else if (t > 1)
            {
                closest.X = p2.X;
                closest.Y = p2.Y;
                dx = pt.X - p2.X;
                dy = pt.Y - p2.Y;
            }
            else
            {
                closest.X = p1.X + t * dx;
                closest.Y = p1.Y + t * dy;
                dx = pt.X - closest.X;
                dy = pt.Y - closest.Y;
            }

            return Math.Sqrt(dx * dx + dy * dy);
        }

        /// <summary>
        /// Uses the same projection as FindDistanceToSegment on raw coordinates, but returns the
        /// squared distance and writes the closest point through the ref parameters. Callers that
        /// only compare distances thus avoid a square root per segment.
        /// </summary>
        public static double FindDistanceSquaredToSegment(
                double ptX, double ptY, double p1X, double p1Y, double p2X, double p2Y,
                ref double closestX, ref double closestY)
        {
            double dx = p2X - p1X;
            double dy = p2Y - p1Y;
            if ((dx == 0) && (dy == 0))
            {
                // It's a point not a line segment.
                closestX = p1X;
                closestY = p1Y;
                dx = ptX - p1X;
                dy = ptY - p1Y;
                return (dx * dx + dy * dy);
            }

            // Calculate the t that minimizes the distance.
            double t = ((ptX - p1X) * dx + (ptY - p1Y) * dy) /
                       (dx * dx + dy * dy);

            // See if this represents one of the segment's
            // end points or a point in the middle.
            if (t < 0)
            {
                closestX = p1X;
                closestY = p1Y;
                dx = ptX - p1X;
                dy = ptY - p1Y;
            }
            else if (t > 1)
            {
                closestX = p2X;
                closestY = p2Y;
                dx = ptX - p2X;
                dy = ptY - p2Y;
            }
            else
            {
                closestX = p1X + t * dx;
                closestY = p1Y + t * dy;
                dx = ptX - closestX;
                dy = ptY - closestY;
            }

            return dx * dx + dy * dy;
        }
    }
}
