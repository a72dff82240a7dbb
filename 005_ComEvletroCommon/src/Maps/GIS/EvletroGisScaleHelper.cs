/*
 * Tests whether a scale lies within a range.
 */
namespace Com.Evletro.Common.Maps.GIS
{
    public static class EvletroGisScaleHelper
    {
        /// <summary>
        /// Both bounds are inclusive: 0.5 in 0.5 to 2 is true; if min exceeds max, the result is
        /// always false.
        /// </summary>
        public static bool IsInScaleRange(float scale, float min, float max)
        {
            if (scale > max)
            {
                return false;
            }
            else if (scale < min)
            {
                return false;
            }

            return true;
        }
    }
}
