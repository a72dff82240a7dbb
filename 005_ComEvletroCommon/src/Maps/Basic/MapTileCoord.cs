using System;
using System.Collections.Generic;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.Basic
{
    /// <summary>
    /// One map tile: its column X, row Y and zoom level Z, each tile Size layer units wide.
    /// </summary>
    public struct MapTileCoord
    {
        public int X;
        public int Y;
        public int Z;
        public int Size;

        public MapTileCoord(int x, int y, int z, int size)
        {
            X = x;
            Y = y;
            Z = z;
            Size = size;
        }

        /// <summary>
        /// The tile's area in layer coordinates.
        /// </summary>
        public Rectangle LayerRect()
        {
            return new Rectangle(X * Size, Y * Size, (X + 1) * Size, (Y + 1) * Size);
        }

        /// <summary>
        /// Every tile of the zoom level that overlaps the layer rectangle.
        /// </summary>
        public static IEnumerable<MapTileCoord> CoordsInRect(Rectangle layerRect, int zoomlevel, int tileSize)
        {
            int minX = (int)Math.Floor(Math.Min(layerRect.Left, layerRect.Right) / tileSize);
            int maxX = (int)Math.Floor(Math.Max(layerRect.Left, layerRect.Right) / tileSize);
            int minY = (int)Math.Floor(Math.Min(layerRect.Top, layerRect.Bottom) / tileSize);
            int maxY = (int)Math.Floor(Math.Max(layerRect.Top, layerRect.Bottom) / tileSize);
            for (int y = minY; y <= maxY; y++)
            {
                for (int x = minX; x <= maxX; x++)
                {
                    yield return new MapTileCoord(x, y, zoomlevel, tileSize);
                }
            }
        }

        public override string ToString()
        {
            return $"[MapTileCoord: X={X}, Y={Y}, Z={Z}, Size={Size}]";
        }
    }
}
