/*
 * Represents a possibly rotated rectangle by its four corners A, B, C and D, taken in order around
 * the outline so that AB and BC are adjacent edges. The corners are either passed in directly or
 * built from an axis-aligned Rectangle, which can be rotated first by Rectangle.Rotate writing
 * straight into the readonly fields. Point tests project onto edges AB and BC. The overlap tests
 * combine those point tests with segment crossings from the two private Intersects helpers.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Com.Evletro.Common.Util.Basic
{
    public class Rectangle4P
    {
        /// <summary>
        /// Set only in a constructor; the projection test in Contains is valid only when A, B, C, D
        /// are consecutive corners with a right angle at B.
        /// </summary>
        public readonly Point A;

        public readonly Point B;

        public readonly Point C;

        public readonly Point D;


        public Rectangle4P(Point a, Point b, Point c, Point d)
        {
            A = a;
            B = b;
            C = c;
            D = d;
        }

        public Rectangle4P(Rectangle rectangle)
        {
            // Corners run top-left, top-right, bottom-right, bottom-left, which gives the edge
            // order the containment tests rely on.
            A = new Point(rectangle.Left , rectangle.Top);
            B = new Point(rectangle.Right , rectangle.Top);
            C = new Point(rectangle.Right, rectangle.Bottom);
            D = new Point(rectangle.Left , rectangle.Bottom);
        }


        /// <summary>
        /// The rotation is about the coordinate origin (0, 0), not about the rectangle's middle.
        /// </summary>
        public Rectangle4P(Rectangle rectangle, double rotation) : this(rectangle, rotation, 0, 0)
        {
        }

        public Rectangle4P(Rectangle rectangle, double rotation, double originX, double originY)
        {
            // Readonly fields may be passed by ref only inside a constructor; Rotate writes each
            // corner turned by rotation radians about (originX, originY).
            rectangle.Rotate(rotation, originX, originY, ref A, ref B, ref C, ref D);
        }

        public IEnumerable<Point> Points()
        {
            // Yields lazily, always in A, B, C, D order.
            yield return A;
            yield return B;
            yield return C;
            yield return D;
        }

        public Point Mid()
        {
            // Takes the Mid of the bounding box Point.GetBoundingBox builds from the four corners.
            return Point.GetBoundingBox(Points()).Mid;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Point point)
        {
            return Contains(point.X, point.Y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(double x, double y)
        {
            // A point is inside when its offset from A projects onto AB between 0 and |AB|², and
            // its offset from B projects onto BC between 0 and |BC|²; squared lengths avoid a
            // square root. Example: A(0,0), B(4,0), C(4,2) and point (1,1) give dotUVU 4 within 16
            // and dotUVU2 2 within 4, so true. Points on the edges count as inside.
            double uX = B.X - A.X;
            double uY = B.Y - A.Y;
            double vX = x - A.X;
            double vY = y - A.Y;

            double uX2 = C.X - B.X;
            double uY2 = C.Y - B.Y;
            double vX2 = x - B.X;
            double vY2 = y - B.Y;

            double dotUVU = uX * vX + uY * vY;
            double dotUU = uX * uX + uY * uY;
            double dotUVU2 = uX2 * vX2 + uY2 * vY2;
            double dotUU2 = uX2 * uX2 + uY2 * uY2;

            // Returns early when the first projection is out of range, skipping the BC check.
            if (!(0 <= dotUVU && dotUVU <= dotUU)) return false;
            return (0 <= dotUVU2 && dotUVU2 <= dotUU2);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Contains(Rectangle r)
        {
            // Testing the four corners is enough because both shapes are convex.
            return Contains(r.Left, r.Top) &&
                Contains(r.Right, r.Top) &&
                Contains(r.Right, r.Bottom) &&
                Contains(r.Left, r.Bottom);
        }


        // <summary>
        // Has an intersection with either an edge or is completely contained in. 
        // Has intersection test is really slow since it basically tests all 4RS.
        // </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ContainsOrIntersects(Rectangle r)
        {
            // Corners of r, numbered 1 to 4 in the comments below: top-left, top-right,
            // bottom-right, bottom-left.
            double x1 = r.Left;
            double y1 = r.Top;
            double x2 = r.Right;
            double y2 = r.Top;
            double x3 = r.Right;
            double y3 = r.Bottom;
            double x4 = r.Left;
            double y4 = r.Bottom;

            // A corner of either shape inside the other settles the overlap; this also covers full
            // containment, which no edge crossing would reveal.
            bool ret = Contains(x1, y1) || Contains(x2, y2) || Contains(x3, y3) || Contains(x4, y4) ||
                       r.Contains(A) || r.Contains(B) || r.Contains(C) || r.Contains(D);
            if (ret) return ret;
            
            
            // A -> B vs r (2->3)
            if (this.Intersects(A.X, A.Y, B.X, B.Y, x2, y2, x3, y3))
                return true;
             
            // A -> B vs r (4->1)
            if (this.Intersects(A.X, A.Y, B.X, B.Y, x4, y4, x1, y1))
                return true;

            // A -> B vs r (1->2)
            if (this.Intersects(A.X, A.Y, B.X, B.Y, x1, y1, x2, y2))
                return true;

            // A -> B vs r (3->4)
            if (this.Intersects(A.X, A.Y, B.X, B.Y, x3, y3, x4, y4))
                return true;

            // B -> C vs r (1->2)
            if (this.Intersects(B.X, B.Y, C.X, C.Y, x1, y1, x2, y2))
                return true;

            // B -> C vs r (2->3)
            if (this.Intersects(B.X, B.Y, C.X, C.Y, x2, y2, x3, y3))
                return true;

            // B -> C  vs r (3->4)
            if (this.Intersects(B.X, B.Y, C.X, C.Y, x3, y3, x4, y4))
                return true;

            // B -> C  vs r (4->1)
            if (this.Intersects(B.X, B.Y, C.X, C.Y, x4, y4, x1, y1))
                return true;

            // C -> D vs r (1->2)
            if (this.Intersects(C.X, C.Y, D.X, D.Y, x1, y1, x2, y2))
                return true;

            // C -> D  vs r (2->3)
            if (this.Intersects(C.X, C.Y, D.X, D.Y, x2, y2, x3, y3))
                return true;

            // C -> D  vs r (3->4)
            if (this.Intersects(C.X, C.Y, D.X, D.Y, x3, y3, x4, y4))
                return true;

            // C -> D  vs r (4->1)
            if (this.Intersects(C.X, C.Y, D.X, D.Y, x4, y4, x1, y1))
                return true;

            // D -> A vs r (1->2)
            if (this.Intersects(D.X, D.Y, A.X, A.Y, x1, y1, x2, y2))
                return true;

            // D -> A  vs r (2->3)
            if (this.Intersects(D.X, D.Y, A.X, A.Y, x2, y2, x3, y3))
                return true;

            // D -> A  vs r (3->4)
            if (this.Intersects(D.X, D.Y, A.X, A.Y, x3, y3, x4, y4))
                return true;

            // D -> A  vs r (4->1)
            if (this.Intersects(D.X, D.Y, A.X, A.Y, x4, y4, x1, y1))
                return true;

            // Reached only when no corner lies inside the other shape and none of the 16 edge
            // pairs cross.
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ContainsOrIntersects(Point a, Point b, List<Point> intersections)
        {
            // When both endpoints are inside, the segment lies wholly within and the list is left
            // unchanged.
            if (Contains(a.X, a.Y) && Contains(b.X, b.Y)) return true;
            
            // All four edges are tested with no early exit, so a segment crossing two edges adds
            // two points.
            Intersects(A.X, A.Y, B.X, B.Y, a.X, a.Y, b.X, b.Y, intersections);
            Intersects(B.X, B.Y, C.X, C.Y, a.X, a.Y, b.X, b.Y, intersections);
            Intersects(C.X, C.Y, D.X, D.Y, a.X, a.Y, b.X, b.Y, intersections);
            Intersects(D.X, D.Y, A.X, A.Y, a.X, a.Y, b.X, b.Y, intersections);
            // Entries already in the list before the call also count toward this result.
            return intersections.Count > 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool ContainsOrIntersects(Point a, Point b)
        {
            // Unlike the list overload, one inside endpoint is enough here.
            if (Contains(a.X, a.Y) || Contains(b.X, b.Y)) return true;

            if (Intersects(A.X, A.Y, B.X, B.Y, a.X, a.Y, b.X, b.Y)) return true;
            if (Intersects(B.X, B.Y, C.X, C.Y, a.X, a.Y, b.X, b.Y)) return true;
            if (Intersects(C.X, C.Y, D.X, D.Y, a.X, a.Y, b.X, b.Y)) return true;
            if (Intersects(D.X, D.Y, A.X, A.Y, a.X, a.Y, b.X, b.Y)) return true;
            return false;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool Intersects(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4)
        {
            // a is the cross product of the two direction vectors; zero means the segments are
            // parallel or collinear.
            double a = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            double b = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double c = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);

            if (a == 0)
            {
                if (b == 0)
                    return false; //Coincide - Treated as no intersection - which it is since we deal with the case that it is contained in the if statement before!
                return false;     //Parallel - realy no intersection!
            }

            // b / a is the parameter along the first segment and c / a along the second; both
            // within [0, 1] means the crossing lies on both segments, ends included. Example:
            // (0,0)-(2,0) against (1,-1)-(1,1) gives a 4, b 2 and c 2, so both parameters are 0.5
            // and the result is true.
            double intersectionOnLine1 = b / a;
            double intersectionOnLine2 = c / a;

            if (intersectionOnLine1 >= 0 && intersectionOnLine1 <= 1 &&
                intersectionOnLine2 >= 0 && intersectionOnLine2 <= 1)
                return true;

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool Intersects(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4,
            List<Point> intersections)
        {
            double a = (y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1);

            double b = (x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3);
            double c = (x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3);

            if (a == 0)
            {
                if (b == 0)
                {
                    // Collinear segments add no point to the list, even where they overlap.
                    return false; //Coincide - treated as no intersection.
                }

                return false; //Parallel
            }

            double intersectionOnLine1 = b / a;
            double intersectionOnLine2 = c / a;

            if (intersectionOnLine1 >= 0 && intersectionOnLine1 <= 1 &&
                intersectionOnLine2 >= 0 && intersectionOnLine2 <= 1)
            {
                // Point from the first segment's parameter; with the example above, (0 + 0.5 * 2,
                // 0 + 0.5 * 0) = (1, 0).
                intersections.Add(new Point(x1 + intersectionOnLine1 * (x2 - x1),
                    y1 + intersectionOnLine1 * (y2 - y1))); //one line so just use 1!
                return true;
            }

            return false;
        }
    }
}
