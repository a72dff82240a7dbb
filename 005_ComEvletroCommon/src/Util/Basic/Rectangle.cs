using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Util.Basic
{
    /// <summary>
    /// Mutable struct stored as top-left Location plus Size. Width and height may be negative until
    /// Standardize is applied. Mutating methods act on a copy unless called on a variable.
    /// </summary>
    public struct Rectangle
    {
        public Point Location;

        public Size Size;
         

        // <summary>
        // The Left coordinate of the rectangle. Analogous to X.
        // </summary>
        // <since>1.0.0</since>
        public double Left
        {
            get => Location.X;
            set => Location.X = value;
        }

        // <summary>
        // The Right coordinate of the rectangle. Analogous to X + Width.
        // </summary>
        // <since>1.0.0</since>
        public double Right
        {
            get => Location.X + Size.Width;
            // Setting Right keeps Left fixed and changes Width. For example, Left 2 with Right set
            // to 10 gives Width 8. When moving both edges, set Left first.
            set => Size.Width = value - Left;
        }

        // <summary>
        // The Top coordinate of the rectangle. Analogous to Y.
        // </summary>
        // <since>1.0.0</since>
        public double Top
        {
            get => Location.Y;
            set => Location.Y = value;
        }

        // <summary>
        // The Bottom coordinate of the rectangle. Analogous to Y + Height.
        // </summary>
        // <since>1.0.0</since>
        public double Bottom
        {
            get => Location.Y + Size.Height;
            // Setting Bottom keeps Top fixed and changes Height, so set Top before Bottom.
            set => Size.Height = value - Top;
        }

        // <summary>
        // The width of the rectangle.
        // </summary>
        // <since>1.0.0</since>
        public double Width
        {
            get => Size.Width;
            set => Size.Width = value;
        }

        // <summary>
        // The height of the rectangle.
        // </summary>
        // <since>1.0.0</since>
        public double Height
        {
            get => Size.Height;
            set => Size.Height = value;
        }

        // <summary>
        // The horizontal midpoint of the rectangle. Analogous to X + Width / 2.
        // </summary>
        // <since>1.0.0</since>
        public double MidX
        {
            get => Left + Width / 2;
            // Keeps Width and moves Left. For example, Width 4 with MidX set to 10 gives Left 8.
            set => Left = value - Width / 2;
        }

        // <summary>
        // The vertical midpoint of the rectangle. Analogous to Y + Height / 2.
        // </summary>
        // <since>1.0.0</since>
        public double MidY
        {
            get => Top + Height / 2;
            set => Top = value - Height / 2;
        }

        public Point Mid
        {
            get => new Point(MidX, MidY);
            set
            {
                MidX = value.X;
                MidY = value.Y;
            }
        }

        // <summary>
        // The Null Rectangle - used as a return value for operations on empty rectangles
        // </summary>
        // <since>1.0.0</since>
        public static readonly Rectangle Null = new Rectangle(Point.Zero, Size.Empty);

        // <summary>
        // Constructs a rectangle specified by the left, top, right, bottom coordinates.
        // </summary>
        // <param name="left">Left or min-X coordinate</param>
        // <param name="top">Top or min-Y coordinate</param>
        // <param name="right">Right or max-X coordinate</param>
        // <param name="bottom">Bottom or max-Y coordinate</param>
        // <since>1.0</since>
        public Rectangle(double left, double top, double right, double bottom)
        {
            this.Location = new Point(left, top);
            // Arguments are not reordered, so right < left or bottom < top yields a negative size.
            this.Size = new Size(right - left, bottom - top);
        }


        // <summary>
        // Constructs a Rectangle at the given location with the given size.
        // </summary>
        // <param name="location">Top left point of the rectangle</param>
        // <param name="size">Size of the rectangle</param>
        // <since>1.0.0</since>
        public Rectangle(Point location, Size size)
        {
            this.Location = location;
            this.Size = size;
        }

        // <summary>
        // Constructs a Rectangle that fully covers the area between the two points passed to it.
        // </summary>
        // <param name="p1">First point</param>
        // <param name="p2">Second point</param>
        // <since>1.0.0</since>
        public Rectangle(Point p1, Point p2)
        {
            this.Location = new Point(Math.Min(p1.X, p2.X), Math.Min(p1.Y, p2.Y));
            // The order of the two points does not matter: (5,1) and (2,4) give Location (2,1) and
            // Size (3,3).
            this.Size = new Size(Math.Abs(p2.X - p1.X), Math.Abs(p2.Y - p1.Y));
        }

        // <summary>
        // Constructs a rectangle that is a replicate of the provided one.
        // </summary>
        // <param name="r">The rectangle to replicate</param>
        // <since>1.0.0</since>
        public Rectangle(Rectangle r)
        {
            Location = new Point(r.Location.X, r.Location.Y);
            Size = new Size(r.Size.Width, r.Size.Height);
        }

        // see .ctor(Point, Size)
        public static Rectangle Create(double x, double y, double width, double height)
        {
            return new Rectangle(new Point(x, y), new Size(width, height));
        }

        // Creates a standardized rectangle.  I.e. the mathematical representation of the
        // rectangle is modified so that the width and height are positive.
        // </summary>
        // <param name="rect">Rectangle to standardize.</param>
        // <returns>Rectangle that's width and height are both positive.</returns>
        // <since>1.0.0</since>
        public static Rectangle Standardize(Rectangle rect)
        {
            // A size of exactly plus or minus double.MaxValue is treated as unbounded and yields
            // Null instead of being flipped.
            if (Math.Abs(rect.Size.Width) == double.MaxValue || 
                Math.Abs(rect.Size.Height) == double.MaxValue)
            {
                return Null;
            }

            if (rect.Size.Width < 0)
            {
                rect.Size = new Size(-rect.Size.Width, rect.Size.Height);
                // Size is flipped first because this line reads the new positive width. For
                // example, X 10 with Width -4 becomes Width 4 at X 6.
                rect.Location = new Point(rect.Location.X - rect.Size.Width, rect.Location.Y);
            }

            if (rect.Size.Height < 0)
            {
                rect.Size = new Size(rect.Size.Width, -rect.Size.Height);
                rect.Location = new Point(rect.Location.X, rect.Location.Y - rect.Size.Height);
            }

            return rect;
        }

        public Rectangle Standardize()
        {
            return Standardize(this);
        }

        // Creates an integral rectangle that bounds the passed-in rectangle.  I.e.
        // the new rectangle is either equal to the old rectangle or is larger with
        // fractional co-ordinates and sizes rounded.
        // </summary>
        // <param name="rect">Rectangle to integralize.</param>
        // <returns> Rectangle with only integral values.</returns>
        // <since>1.0.0</since>
        public static Rectangle Integral(Rectangle rect)
        {
            // Unbounded sizes are returned unchanged here, whereas Standardize returns Null for
            // them.
            if (Math.Abs(rect.Size.Width) == double.MaxValue ||
                Math.Abs(rect.Size.Height) == double.MaxValue)
            {
                return rect;
            }

            if (rect.Size.Width < 0 || rect.Size.Height < 0)
            {
                rect = Standardize(rect);
            }

            // Floors the origin and ceils the far edges. For example, (0.5, 0.5) with size 1.2 x 1.2
            // becomes (0, 0) with size 2 x 2.
            double right = Math.Ceiling(rect.Location.X + rect.Size.Width);
            double bottom = Math.Ceiling(rect.Location.Y + rect.Size.Height);
            rect.Location = new Point(Math.Floor(rect.Location.X), Math.Floor(rect.Location.Y));
            rect.Size = new Size(right - rect.Location.X, 
                bottom - rect.Location.Y);
            return rect;
        }

        public Rectangle Integral()
        {
            return Integral(this);
        }


        // Computes whether a point is enclosed by a rectangle.
        // </summary>
        public static bool Contains(ref Rectangle rect, double x, double y)
        {
            // Edges are inclusive. With a negative width or height, no point matches.
            return x >= rect.Location.X && x <= rect.Location.X + rect.Size.Width &&
                y >= rect.Location.Y && y <= rect.Location.Y + rect.Size.Height;
        }

        public bool Contains(ref Point point)
        {
            return point.X >= this.Location.X && point.X <= this.Location.X + this.Size.Width &&
                point.Y >= this.Location.Y && point.Y <= this.Location.Y + this.Size.Height;
        }

        public bool Contains(Point point)
        {
            return point.X >= this.Location.X && point.X <= this.Location.X + this.Size.Width &&
                point.Y >= this.Location.Y && point.Y <= this.Location.Y + this.Size.Height;
        }

        public bool Contains(double x, double y)
        {
            return x >= this.Location.X && x <= this.Location.X + this.Size.Width &&
                y >= this.Location.Y && y <= this.Location.Y + this.Size.Height;
        }


        // Computes whether a rectangle is entirely enclosed within another rectangle
        // <param name="b">Rectangle to test to see if it's within rectangle a.</param>
        // <returns>Whether the given Rectangle is contained entirely in the other Rectangle</returns>
        // <since>1.0.0</since>
        public static bool Contains(Rectangle a, Rectangle b)
        {
            // Edges are inclusive, so a rectangle contains itself.
            return b.Location.X >= a.Location.X &&
                b.Location.Y >= a.Location.Y &&
                b.Location.X + b.Size.Width <= a.Location.X + a.Size.Width &&
                b.Location.Y + b.Size.Height <= a.Location.Y + a.Size.Height;
        }

        public static bool Contains(ref Rectangle a, ref Rectangle b)
        {
            return b.Location.X >= a.Location.X &&
                b.Location.Y >= a.Location.Y &&
                b.Location.X + b.Size.Width <= a.Location.X + a.Size.Width &&
                b.Location.Y + b.Size.Height <= a.Location.Y + a.Size.Height;
        }

        public bool Contains(Rectangle rect)
        {
            return rect.Location.X >= this.Location.X &&
                rect.Location.Y >= this.Location.Y &&
                rect.Location.X + rect.Size.Width <= this.Location.X + this.Size.Width &&
                rect.Location.Y + rect.Size.Height <= this.Location.Y + this.Size.Height;
        }

        public bool Contains(ref Rectangle rect)
        {
            return rect.Location.X >= this.Location.X &&
                rect.Location.Y >= this.Location.Y &&
                rect.Location.X + rect.Size.Width <= this.Location.X + this.Size.Width &&
                rect.Location.Y + rect.Size.Height <= this.Location.Y + this.Size.Height;
        }



        // Computes whether a rectangle intersects with any part of another rectangle.
        // <param name="b">Rectangle to test to see if it intersects with this rectangle.</param>
        // <returns>Whether the given Rectangle partially or completely overlaps with this Rectangle.</returns>
        // <since>1.0.0</since>
        public static bool Intersects(ref Rectangle a, ref Rectangle b)
        {
            // The comparisons are strict, so rectangles that only touch at an edge count as
            // intersecting.
            return !(b.Location.X > a.Location.X + a.Size.Width ||
                     b.Location.X + b.Size.Width < a.Location.X ||
                     b.Location.Y > a.Location.Y + a.Size.Height ||
                     b.Location.Y + b.Size.Height < a.Location.Y);
        }

        public static bool Intersects(Rectangle a, Rectangle b)
        {
            return !(b.Location.X > a.Location.X + a.Size.Width || 
                     b.Location.X + b.Size.Width < a.Location.X || 
                     b.Location.Y > a.Location.Y + a.Size.Height ||
                     b.Location.Y + b.Size.Height < a.Location.Y);
        }

        public bool Intersects(ref Rectangle b)
        {
            return !(b.Location.X > this.Location.X + this.Size.Width ||
                     b.Location.X + b.Size.Width < this.Location.X ||
                     b.Location.Y > this.Location.Y + this.Size.Height ||
                     b.Location.Y + b.Size.Height < this.Location.Y);
        }

        public bool Intersects(Rectangle b)
        {
            return !(b.Location.X > this.Location.X + this.Size.Width ||
                     b.Location.X + b.Size.Width < this.Location.X ||
                     b.Location.Y > this.Location.Y + this.Size.Height ||
                     b.Location.Y + b.Size.Height < this.Location.Y);
        }

        // Computes the union of two Rectangles.
        // <param name="outRect">Rectangle that receives the computed union.</param>
        // <since>1.0.0</since>
        public static void Union(ref Rectangle a, ref Rectangle b, ref Rectangle outRect)
        {
            // Reads Left/Right/Top/Bottom, so the result has a non-negative size only when both
            // inputs are standardized.
            double minx =  Math.Min(a.Left, b.Left);
            double miny = Math.Min(a.Top, b.Top);
            double maxx = Math.Max(a.Right, b.Right);
            double maxy = Math.Max(a.Bottom, b.Bottom);
            
            // outRect may be the same variable as a or b (the instance Union passes this three
            // times). All extremes are read into locals before any write.
            outRect.Location.X = minx;
            outRect.Location.Y = miny;
            outRect.Size.Width = maxx - minx;
            outRect.Size.Height = maxy - miny;
        }

        public void Union(ref Rectangle other)
        {
            Union(ref this, ref other,  ref this);
        }

        public void Union(Rectangle other)
        {
            Union(ref this, ref other, ref this);
        }


        /// <summary>
        /// Rotates only the top-left and bottom-right corners and rebuilds the rectangle from them.
        /// Turning (0,0)-(2,1) by 90 degrees about (0,0) gives Right -1 and Bottom 2, so Width is
        /// -1.
        /// </summary>
        public static void Rotate(ref Rectangle r, double originX, double originY, double radians)
        {
            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);

            var x = r.Location.X - originX;
            var y = r.Location.Y - originY;

            var x2 = r.Right - originX;
            var y2 = r.Bottom - originY;


            var xnew = (cos * x) - (sin * y);
            var ynew = (sin * x) + (cos * y);


            var xnew2 = (cos * x2) - (sin * y2);
            var ynew2 = (sin * x2) + (cos * y2);

            // Left and Top must be set before Right and Bottom, because those setters compute
            // Width and Height from the current Left and Top.
            r.Left = xnew + originX;
            r.Top = ynew + originY;
            r.Right = xnew2 + originX;
            r.Bottom = ynew2 + originY;
        }



        // Rotates the rectangle by the given amount (positive is counter clockwise,
        // negative is clockwise).
        // <param name="radians">Radians to rotate the rectangle by.</param>
        // <since>1.0.0</since>
        public void Rotate(double originX, double originY, double radians)
        {
            Rotate(ref this, originX, originY, radians);
        }

        public void RotateAroundMiddle(double radians)
        {
            Rotate(ref this, MidX, MidY, radians);
        }

        /// <summary>
        /// Outputs the corners in order top-left, top-right, bottom-right, bottom-left, each
        /// rotated about the origin point; the rectangle itself is unchanged. Note that radians
        /// comes first here, unlike in Rotate(originX, originY, radians).
        /// </summary>
        public void Rotate(double radians, double originX, double originY, ref Point a,  ref Point b,  ref Point c, ref Point d)
        {
            
            var x = Left - originX;
            var y = Top - originY;

            var x2 = Right - originX;
            var y2 = Top-originY;

            var x3 = Right - originX;
            var y3 = Bottom-originY;

            var x4 = Left-originX;
            var y4 = Bottom-originY;


            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);

            a.X = cos * x - sin * y + originX;
            a.Y = sin * x + cos * y + originY;

            b.X = cos * x2 - sin * y2 + originX;
            b.Y = sin * x2 + cos * y2 + originY;

            c.X = cos * x3 - sin * y3 + originX;
            c.Y = sin * x3 + cos * y3 + originY;

            d.X = cos * x4 - sin * y4 + originX;
            d.Y = sin * x4 + cos * y4 + originY;
        }


        public void RotateAroundMiddle(double radians, ref Point a,  ref Point b,  ref Point c, ref Point d)
        {
            Rotate(radians, MidX, MidY, ref a, ref b, ref c, ref d);
        }

        public static bool IsNull(Rectangle r)
        {
            // Any rectangle built with a zero location and zero size, such as Create(0,0,0,0),
            // counts as Null.
            return r.Location.IsZero && r.Size.IsEmpty();
        }

        public bool IsNull()
        {
            return IsNull(this);
        }

        public static bool HasNaN(Rectangle r)
        {
            return double.IsNaN(r.Location.X) ||
                double.IsNaN(r.Location.Y) ||
                double.IsNaN(r.Size.Width) ||
                double.IsNaN(r.Size.Height);
        }

        public bool HasNaN()
        {
            return HasNaN(this);
        }


        // <summary>
        // Scales the rectangle by the given scale factor. Scaling is relative to the center.
        // </summary>
        // <param name="scaleFactor"> a double that represents the scalar.
        // </param>
        // <since>1.0.0</since>
        public void Scale(double scaleFactor)
        {
            // A negative factor leaves the rectangle unchanged; a factor of zero collapses it to
            // its center.
            if (scaleFactor < 0.0)
            {
                return;
            }

            double oldWidth = Width;
            double oldHeight = Height;
            Width *= scaleFactor;
            Height *= scaleFactor;
            double changeWidth = Width - oldWidth;
            double changeHeight = Height - oldHeight;
            // Shifts the location by half the growth so the center stays put. For example, a 10x10
            // rectangle scaled by 2 moves its Location by (-5,-5).
            this.Location = new Point(Left - changeWidth / 2.0, Top - changeHeight / 2.0);
        }


        
        // <summary>
        // Generates a string representation of this rectangle.
        // </summary>
        // <returns>A new String that represents this instance.</returns>
        // <since>1.0.0</since>
        public override string ToString()
        {
            return $"[Rectangle: Location={this.Location}, Size={this.Size}]";
        }

        /// <summary>
        /// Components are compared exactly, with no tolerance.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Rectangle rectangle &&
                   EqualityComparer<Point>.Default.Equals(this.Location, rectangle.Location) &&
                   EqualityComparer<Size>.Default.Equals(this.Size, rectangle.Size);
        }

        public override int GetHashCode()
        {
            int hashCode = -135331534;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<Point>.Default.GetHashCode(this.Location);
            return hashCode * -1521134295 + EqualityComparer<Size>.Default.GetHashCode(this.Size);
        }
    }
}
