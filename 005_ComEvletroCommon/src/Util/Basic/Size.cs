
/*
 * Holds a width and height as a mutable pair of doubles, used by Rectangle for its extent;
 * equality and emptiness compare the values exactly.
 */
namespace Com.Evletro.Common.Util.Basic
{
    public struct Size
    {
        public double Width;
        public double Height;

        public Size(double width, double height)
        {
            Width = width;
            Height = height;
        }

        public Size(Size s)
        {
            Width = s.Width;
            Height = s.Height;
        }

        public bool IsEmpty()
        {
            // Both must be exactly zero; a zero width with a non-zero height is not empty.
            return this.Width == 0 && this.Height == 0;
        }

        /// <summary>
        /// The default struct value, so both fields are 0 and IsEmpty returns true.
        /// </summary>
        public static readonly Size Empty = new Size();

        public override string ToString()
        {
            return $"[Size: Width={Width}, Height={Height}]";
        }

        public override bool Equals(object obj)
        {
            // Exact double comparison, so sizes differing only by rounding are unequal, and a Size
            // holding NaN never equals itself.
            return obj is Size size &&
                   Width == size.Width &&
                   Height == size.Height;
        }

        public override int GetHashCode()
        {
            int hashCode = 859600377;
            hashCode = hashCode * -1521134295 + base.GetHashCode();
            hashCode = hashCode * -1521134295 + Width.GetHashCode();
            return hashCode * -1521134295 + Height.GetHashCode();
        }
    }
}
