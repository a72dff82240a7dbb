/*
 * Holds a snapshot of the map centre (point, level, zoom, rotation) plus a flag and a timestamp
 * used to report how old it is.
 */
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;

namespace Evletro.Companion.Maps.Basic
{
    public struct LastCenterPointParameters
    {
        public Point Center { get; set; }

        public int? Level { get; set; }

        public float? Zoomlevel { get; set; }

        public bool IsUpdated { get; set; }

        public float Rotation { get; set; }

        public long Timestamp { get; set; }

        public int SecondsSinceLastUpdate
        {
            get
            {
                // Returns -1 when the snapshot is not marked updated or has no timestamp.
                // Otherwise it returns the time since Timestamp in whole seconds, with the int
                // cast truncating any fraction.
                if (IsUpdated == false || Timestamp == 0)
                {
                    return -1;
                }

                return (int)((DateTimeHelper.Now() - Timestamp) / DateTimeHelper.MS_PER_SEC);
            }
        }
    }
}
