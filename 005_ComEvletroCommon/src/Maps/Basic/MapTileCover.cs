/*
 * Works out which tiles at a zoom level cover a polygon given in layer coordinates. The ring
 * points of the polygon give a bounding box, and MapTileCoord.CoordsInRect lists the tiles of that
 * box. When exact cover is on, each tile's rectangle is then tested against the polygon. A tile
 * counts as touched if a ring point lies in the tile, if a tile corner lies inside a ring, or if a
 * ring edge properly crosses a tile edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.Basic
{
    /// <summary>
    /// Finds the tiles that cover a polygon given in layer coordinates, e.g. the rotated
    /// viewport. With exactCover only tiles that really touch the polygon are kept; without, all
    /// tiles of its bounding box.
    /// </summary>
    public class MapTileCover
    {
        private readonly EvletroMapSettings _mapSettings;
        private readonly int _tileSize;
        private readonly bool _exactCover;

        public MapTileCover(EvletroMapSettings mapSettings, int tileSize, bool exactCover)
        {
            _mapSettings = mapSettings;
            _tileSize = tileSize;
            _exactCover = exactCover;
        }

        public (int x, int y, int z)[] PolyCover(Polygon polygon, int zoomlevel)
        {
            // The zoom is clamped to [0, MaxZoom]; for example, 25 with MaxZoom 20 gives 20, and
            // the clamped value goes into each result.
            int z = Math.Max(0, Math.Min(zoomlevel, _mapSettings.MaxZoom));
            Point[] points = polygon.Points.SelectMany(ring => ring).ToArray();
            if (points.Length == 0)
            {
                return new (int, int, int)[0];
            }
            Rectangle bounds = Point.GetBoundingBox(points);
            List<(int x, int y, int z)> tiles = new List<(int x, int y, int z)>();
            // With tile size 256 and a box running in x from 100 to 600, columns 0 to 2 are
            // listed, because floor(600/256) = 2.
            foreach (MapTileCoord coord in MapTileCoord.CoordsInRect(bounds, z, _tileSize))
            {
                if (!_exactCover || Touches(polygon, coord.LayerRect()))
                {
                    tiles.Add((coord.X, coord.Y, z));
                }
            }
            return tiles.ToArray();
        }

        /// <summary>
        /// True when a corner of one lies in the other or two edges cross.
        /// </summary>
        private static bool Touches(Polygon polygon, Rectangle tile)
        {
            Point[] corners = { new Point(tile.Left, tile.Top), new Point(tile.Right, tile.Top), new Point(tile.Right, tile.Bottom), new Point(tile.Left, tile.Bottom) };
            // Holes are tested like the outer ring, so a tile corner that lies inside a hole also
            // counts as a touch.
            foreach (Point[] ring in polygon.Points)
            {
                foreach (Point p in ring)
                {
                    if (p.X >= tile.Left && p.X <= tile.Right && p.Y >= tile.Top && p.Y <= tile.Bottom)
                    {
                        return true;
                    }
                }
                foreach (Point corner in corners)
                {
                    if (Contains(ring, corner))
                    {
                        return true;
                    }
                }
                // Only consecutive points form edges; the edge from the last point back to the
                // first is tested only when the ring repeats its first point at the end.
                for (int i = 0; i + 1 < ring.Length; i++)
                {
                    for (int j = 0; j < 4; j++)
                    {
                        if (Cross(ring[i], ring[i + 1], corners[j], corners[(j + 1) % 4]))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        private static bool Contains(Point[] ring, Point p)
        {
            bool inside = false;
            // Even-odd ray test: each ring edge that straddles p's Y and crosses the horizontal
            // ray to the right of p flips inside. The straddle check keeps the divisor from being
            // zero.
            for (int i = 0, j = ring.Length - 1; i < ring.Length; j = i++)
            {
                if ((ring[i].Y > p.Y) != (ring[j].Y > p.Y)
                    && p.X < (ring[j].X - ring[i].X) * (p.Y - ring[i].Y) / (ring[j].Y - ring[i].Y) + ring[i].X)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        private static bool Cross(Point a, Point b, Point c, Point d)
        {
            double d1 = Side(c, d, a), d2 = Side(c, d, b), d3 = Side(a, b, c), d4 = Side(a, b, d);
            // Proper crossings only: the ends of each segment must lie strictly on opposite sides
            // of the other segment's line, so touching or collinear segments give false.
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }

        private static double Side(Point a, Point b, Point p)
        {
            // Sign of the cross product: positive, negative or zero for p on one side of the line
            // from a to b, on the other side, or on the line. For example, a (0,0), b (1,0), p
            // (0,1) gives 1.
            return (b.X - a.X) * (p.Y - a.Y) - (b.Y - a.Y) * (p.X - a.X);
        }
    }
}
