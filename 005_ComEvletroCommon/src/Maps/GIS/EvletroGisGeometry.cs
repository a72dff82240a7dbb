using System.Linq;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.GIS
{
    /// <summary>
    /// Geometry of a GIS object, as GeoJSON knows it; coordinates are world points.
    /// </summary>
    public abstract class EvletroGisGeometry
    {
        /// <summary>
        /// The numbers are written to the GIS cache files, so they must stay as they are.
        /// </summary>
        public enum GeometryType
        {
            Point = 0,
            LineString = 1,
            Polygon = 2,
            MultiPolygon = 3
        }

        public readonly GeometryType Type;

        protected EvletroGisGeometry(GeometryType type)
        {
            Type = type;
        }

        /// <summary>
        /// Smallest rectangle around all coordinates.
        /// </summary>
        public abstract Rectangle BoundingBox();
    }

    public class GisPoint : EvletroGisGeometry
    {
        public readonly Point Point;

        public GisPoint(Point point) : base(GeometryType.Point)
        {
            Point = point;
        }

        public override Rectangle BoundingBox()
        {
            return new Rectangle(Point, Point);
        }
    }

    public class LineString : EvletroGisGeometry
    {
        public readonly Point[] Points;

        /// <summary>
        /// True when the line runs from right to left; it is then drawn end first, so that text
        /// along it reads from left to right.
        /// </summary>
        public readonly bool IsReversed;

        public LineString(Point[] points) : base(GeometryType.LineString)
        {
            Points = points;
            IsReversed = points != null && points.Length > 1 && points[0].X > points[points.Length - 1].X;
        }

        public override Rectangle BoundingBox()
        {
            return Point.GetBoundingBox(Points);
        }
    }

    /// <summary>
    /// Outer ring first, then the holes.
    /// </summary>
    public class Polygon : EvletroGisGeometry
    {
        public readonly Point[][] Points;

        public Polygon(Point[][] points) : base(GeometryType.Polygon)
        {
            Points = points;
        }

        public override Rectangle BoundingBox()
        {
            return Point.GetBoundingBox(Points.Where(ring => ring != null).SelectMany(ring => ring));
        }
    }

    public class MultiPolygon : EvletroGisGeometry
    {
        public readonly Point[][][] Polygons;

        public MultiPolygon(Point[][][] polygons) : base(GeometryType.MultiPolygon)
        {
            Polygons = polygons;
        }

        public override Rectangle BoundingBox()
        {
            return Point.GetBoundingBox(Polygons.SelectMany(polygon => polygon).Where(ring => ring != null).SelectMany(ring => ring));
        }
    }
}
