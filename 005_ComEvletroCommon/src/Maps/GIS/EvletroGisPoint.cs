/*
 * A point GIS object that hands its center to the base class both as position and as a new
 * GisPoint geometry, and carries the name of its bitmap.
 */
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.GIS
{
    public class EvletroGisPoint : EvletroGisObject
    {
        public readonly string BitmapName;

        public EvletroGisPoint(long id, int drawClass, EvletroGisType gisType, long sortKey, Point center, int level, int zIndex,
            string name, string bitmapName) :
            base(id, drawClass, gisType, sortKey, center, level, zIndex, name, new GisPoint(center))
        {
            BitmapName = bitmapName;
        }

        /// <summary>
        /// Built from the same values, so the copy gets its own GisPoint made from Center.
        /// </summary>
        public EvletroGisPoint Copy()
        {
            return new EvletroGisPoint(Id, DrawClass, GisType, SortKey, Center, Level, ZIndex, Name, BitmapName);
        }
    }
}
