using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.GIS
{
    /// <summary>
    /// A feature of the GIS map: its class for styling, sort key and z-index for drawing order,
    /// the building level, a centre for captions and its geometry.
    /// </summary>
    public abstract class EvletroGisObject
    {
        public readonly long Id;
        public readonly int DrawClass;
        public readonly EvletroGisType GisType;
        public readonly long SortKey;
        public readonly Point Center;
        public readonly int Level;
        public readonly int ZIndex;
        public readonly string Name;
        public readonly EvletroGisGeometry Geometry;

        /// <summary>
        /// Cached drawing data of the backend.
        /// </summary>
        public EvletroGisObjectDrawingInfo UserInfo { get; set; }

        private Rectangle? _boundingBox;

        protected EvletroGisObject(long id, int drawClass, EvletroGisType gisType, long sortKey, Point center, int level, int zIndex, string name, EvletroGisGeometry geometry)
        {
            Id = id;
            DrawClass = drawClass;
            GisType = gisType;
            SortKey = sortKey;
            Center = center;
            Level = level;
            ZIndex = zIndex;
            Name = name;
            Geometry = geometry;
        }

        /// <summary>
        /// The bounding box of the geometry, or of the centre when there is none.
        /// </summary>
        public Rectangle BoundixBox
        {
            get
            {
                if (_boundingBox == null)
                {
                    _boundingBox = Geometry != null ? Geometry.BoundingBox() : new Rectangle(Center, Center);
                }
                return _boundingBox.Value;
            }
        }
    }

    public class EvletroGisArea : EvletroGisObject
    {
        public EvletroGisArea(long id, int drawClass, EvletroGisType gisType, long sortKey, Point center, int level, int zIndex, string name, EvletroGisGeometry geometry)
            : base(id, drawClass, gisType, sortKey, center, level, zIndex, name, geometry)
        {
        }

        public EvletroGisArea Copy()
        {
            return new EvletroGisArea(Id, DrawClass, GisType, SortKey, Center, Level, ZIndex, Name, Geometry);
        }
    }

    /// <summary>
    /// A line that may lead from one level to another (StartNiveau to EndNiveau); the Allowed
    /// values say in which directions it may be walked (null = unknown).
    /// </summary>
    public class EvletroGisLine : EvletroGisObject
    {
        public readonly int StartNiveau;
        public readonly int EndNiveau;

        public int? Allowed { get; set; }
        public int? AllowedForward { get; set; }
        public int? AllowedBackward { get; set; }

        public EvletroGisLine(long id, int drawClass, EvletroGisType gisType, long sortKey, Point center, int level, int zIndex, string name, EvletroGisGeometry geometry, int startNiveau, int endNiveau)
            : base(id, drawClass, gisType, sortKey, center, level, zIndex, name, geometry)
        {
            StartNiveau = startNiveau;
            EndNiveau = endNiveau;
        }

        public EvletroGisLine Copy()
        {
            return new EvletroGisLine(Id, DrawClass, GisType, SortKey, Center, Level, ZIndex, Name, Geometry, StartNiveau, EndNiveau)
            {
                Allowed = Allowed,
                AllowedForward = AllowedForward,
                AllowedBackward = AllowedBackward
            };
        }
    }
}
