/*
 * Holds the areas, lines and points of one tile, with its coordinate and flags used by the
 * manager. The static helpers find which Level values occur among objects lying in a rectangle by
 * setting bit (31 + level) of a 64-bit mask, which fits levels from -31 to 32, then turning the
 * set bits back into levels in ascending order.
 */
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util.Basic;
using System.Collections.Generic;

namespace Com.Evletro.Common.Maps.GIS
{
    public class EvletroGisObjects
    {
        public List<EvletroGisArea> Areas { get; private set; }
        public List<EvletroGisLine> Lines { get; private set; }
        public List<EvletroGisPoint> Points { get; private set; }
		
        /// <summary>
        /// Fixed at construction from the list counts; adding to the lists later does not update
        /// it.
        /// </summary>
        public bool HasObjects { get; private set; }

        public MapTileCoord Coord;

        public bool ReadyToDraw;
        public bool IsArtificial;

        /// <summary>
        /// All three lists must be non-null, since their Count is read here.
        /// </summary>
        public EvletroGisObjects(List<EvletroGisArea> areas, List<EvletroGisLine> lines, List<EvletroGisPoint> points, MapTileCoord coord)
        {
            Areas = areas;
            Lines = lines;
            Points = points;

            Coord = coord;

            HasObjects = Areas.Count > 0 || Lines.Count > 0 || Points.Count > 0;
        }

        /// <summary>
        /// Copies each element through its own Copy; Coord carries over, while ReadyToDraw and
        /// IsArtificial start as false in the copy.
        /// </summary>
        public EvletroGisObjects Copy()
        {
            var areas = new List<EvletroGisArea>(Areas.Count);
            foreach(var x in Areas)
            {
                areas.Add(x.Copy());
            }

            var lines = new List<EvletroGisLine>(Lines.Count);
            foreach (var x in Lines)
            {
                lines.Add(x.Copy());
            }

            var points = new List<EvletroGisPoint>(Points.Count);
            foreach (var x in Points)
            {
                points.Add(x.Copy());
            }

            return new EvletroGisObjects(areas, lines, points, Coord);
        }

        /// <summary>
        /// List&lt;T&gt; does not override Equals, so this compares list references rather than
        /// contents; Coord and the flags are ignored.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is EvletroGisObjects objects &&
                   EqualityComparer<List<EvletroGisArea>>.Default.Equals(Areas, objects.Areas) &&
                   EqualityComparer<List<EvletroGisLine>>.Default.Equals(Lines, objects.Lines) &&
                   EqualityComparer<List<EvletroGisPoint>>.Default.Equals(Points, objects.Points);
        }

        public override int GetHashCode()
        {
            var hashCode = -777611225;
            hashCode = hashCode * -1521134295 + EqualityComparer<List<EvletroGisArea>>.Default.GetHashCode(Areas);
            hashCode = hashCode * -1521134295 + EqualityComparer<List<EvletroGisLine>>.Default.GetHashCode(Lines);
            hashCode = hashCode * -1521134295 + EqualityComparer<List<EvletroGisPoint>>.Default.GetHashCode(Points);
            return hashCode;
        }

        public override string ToString()
        {
            return $"[EvletroGisObjects: Areas={Areas}, Lines={Lines}, Points={Points}, HasObjects={HasObjects}]";
        }

        /// <summary>
        /// Each level's bit is set at most once, and bitsSet counts the bits newly set in this
        /// call. Once a level is found, its remaining objects skip the rectangle test. Areas and
        /// lines match when their bounding box touches the rectangle; points match when their
        /// center lies inside it.
        /// </summary>
        private static ulong AvailableLevelsInRectBitMask(
            IEnumerable<EvletroGisArea> areas, IEnumerable<EvletroGisLine> lines, IEnumerable<EvletroGisPoint> points, Rectangle4P rectangle,
            ref int bitsSet, int middle = 31)
        {
            ulong bitMask = 0;
            
            foreach(var x in areas)
            {
                var bit = 1ul << (middle + x.Level);
                if((bitMask & bit) == 0 && rectangle.ContainsOrIntersects(x.BoundixBox))
                {
                    bitMask |= bit;
                    bitsSet++;
                }
            }

            foreach (var x in lines)
            {
                var bit = 1ul << (middle + x.Level);
                if ((bitMask & bit) == 0 && rectangle.ContainsOrIntersects(x.BoundixBox))
                {
                    bitMask |= bit;
                    bitsSet++;
                }
            }

            foreach (var x in points)
            {
                var bit = 1ul << (middle + x.Level);
                if ((bitMask & bit) == 0 && rectangle.Contains(x.Center))
                {
                    bitMask |= bit;
                    bitsSet++;
                }
            }

            return bitMask;
        }

        /// <summary>
        /// Scans upward from bit 0 and clears each set bit it finds, so the loop ends after the
        /// highest one. With middle 31, bits 30 and 33 give levels -1 and 2.
        /// </summary>
        private static IEnumerable<int> BitMaskToEnumerable(ulong bitmask, int middle, int bitCount)
        {
            var retVal = new List<int>(bitCount);

            var bit = 0;
            while (bitmask != 0)
            {
                var current = 1ul << bit;
                if ((bitmask & current) != 0)
                {
                    var entry = bit - middle;
                    retVal.Add(entry);

                    bitmask &= ~current;
                }

                bit++;
            }

            return retVal;
        }

        /// <summary>
        /// Masks from all tiles are ORed together. Each call starts with an empty mask, so a level
        /// found in two tiles is counted twice; count only sizes the result list and does not limit
        /// it.
        /// </summary>
        public static IEnumerable<int> AvailableLevelsInRect(IEnumerable<EvletroGisObjects> objects, Rectangle4P rectangle)
        {
            ulong bitMask = 0;
            var middle = 31;

            var count = 0;
            foreach (var x in objects)
            {
                bitMask |= AvailableLevelsInRectBitMask(x.Areas, x.Lines, x.Points, rectangle, ref count, middle);
            }

            return BitMaskToEnumerable(bitMask, middle, count);
        }

        /// <summary>
        /// Same as above for one set of lists, giving each level at most once.
        /// </summary>
        public static IEnumerable<int> AvailableLevelsInRect(
            IEnumerable<EvletroGisArea> areas, IEnumerable<EvletroGisLine> lines, IEnumerable<EvletroGisPoint> points, Rectangle4P rectangle)
        {
            var bitsSet = 0;
            var middle = 31;
            
            var bits = AvailableLevelsInRectBitMask(areas, lines, points, rectangle, ref bitsSet, middle);
            return BitMaskToEnumerable(bits, middle, bitsSet);
        }
    }
}
