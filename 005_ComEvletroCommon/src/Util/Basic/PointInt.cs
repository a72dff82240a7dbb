
namespace Com.Evletro.Common.Util.Basic
{
    /// <summary>
    /// Mutable integer point. Equality and hash depend on X and Y, so changing a point while it
    /// sits in a hashed collection loses the entry.
    /// </summary>
    public class PointInt
    {
        public int X { get; set; }
        public int Y { get; set; }

        public PointInt()
        {

        }

        // @param x X coordinate
        // @param y Y coordinate
        // @since 1.0
        public PointInt(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }

        // @param src Source point with data to replicate
        // @since 1.0
        public PointInt(PointInt src)
        {
            this.X = src.X;
            this.Y = src.Y;
        }

        // @param x X coordinate
        // @param y Y coordinate
        // @since 1.0
        public void Set(int x, int y)
        {
            this.X = x;
            this.Y = y;
        }



        // <summary>
        // Negate the X and Y coordinates.
        // </summary>
        // <since>1.0.0</since>
        public void Negate()
        {
            // Under default unchecked arithmetic, int.MinValue negates to itself.
            this.X = -this.X;
            this.Y = -this.Y;
        }

        // Offset point by DX and DY.
        // @param dx Delta X coordinate
        // @param dy Delta Y coordinate
        // @since 1.0
        public void Offset(int dx, int dy)
        {
            this.X += dx;
            this.Y += dy;
        }

        // Computes, whether this point equals the given coordinates.
        //
        // <returns>Whether this point is exactly equal to the given coordinates.
        // </returns>
        // <since>1.0.0</since>
        public bool Equals(int x, int y)
        {
            if (this.X != x)
                return false;
            if (this.Y != y)
                return false;
            return true;
        }

        // Computes whether this instance of a point and a given point are exactly equal.
        //
        // @param o either an instance of Point or an instance of a subclass.
        // <returns>Whether this point is exactly equal to the given point</returns>
        // <since>1.0.0</since>
        public  override bool Equals(object o)
        {
            if (this == o)
            {
                return true;
            }

            // The exact runtime type must match, so a subclass instance never equals a plain
            // PointInt, even with the same coordinates.
            if (o == null || !this.GetType().Equals(o.GetType()))
            {
                return false;
            }
            var other = (PointInt)o;
            if (this.X != other.X)
                return false;
            if (this.Y != other.Y)
                return false;
            return true;

        }

        // <summary>
        // Computes a reasonable hashCode from the values.
        // </summary>
        // <returns>Hashcode based on the value</returns>
        // <since>1.0.0</since>
        public override int GetHashCode()
        {
            // Hash is 31 * X + Y in unchecked int arithmetic. For example, (1,2) gives 33 and so
            // does (0,33); such collisions only cost lookup speed.
            int hash = this.X;
            hash = 31 * hash + this.Y;
            return hash;
        }

        // <summary>
        // Generates a string representation of this point.
        // </summary>
        // <returns>A new String that represents this instance.</returns>
        // <since>1.0.0</since>
        public override string ToString()
        {
            return "PointInt(" + X + ", " + Y + ")";
        }
    }
}
