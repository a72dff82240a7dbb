using System.Runtime.CompilerServices;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.Basic
{
    /// <summary>
    /// Bundles one zoom level's origin, scale, layer rectangle and rotation so callers convert
    /// points without passing them each time.
    /// </summary>
    public class EvletroMapSimpleGeometryHelper
    {
        public readonly Rectangle LayerRect;
        public readonly float Zoomlevel;
        public readonly double MapScaleFactor;
        public readonly Point TileOrigin;
        public readonly float PointPixelRatio;
        public readonly float Rotation;

        public EvletroMapSimpleGeometryHelper(EvletroMapSettings mapSettings, Rectangle layerRect, float zoomlevel,
            float pointPixelRatio, float rotation)
        {
            // The integer part of the zoom picks the CRS scale; an index past Scales throws.
            MapScaleFactor = 1.0 / mapSettings.Crs.Scales[(int) zoomlevel];
            TileOrigin = mapSettings.TileOrigin((int) zoomlevel);
            Zoomlevel = zoomlevel;
            PointPixelRatio = pointPixelRatio;
            Rotation = rotation;

            LayerRect = layerRect;
        }

        public EvletroMapSimpleGeometryHelper(Rectangle layerRect, float zoomlevel, double mapScaleFactor,
            Point tileOrigin, float pointPixelRatio, float rotation)
        {
            LayerRect = layerRect;
            Zoomlevel = zoomlevel;
            MapScaleFactor = mapScaleFactor;
            TileOrigin = tileOrigin;
            PointPixelRatio = pointPixelRatio;
            Rotation = rotation;
        }

        public EvletroMapSimpleGeometryHelper(Rectangle worldRect, Size renderSize, float zoomlevel,
            EvletroMapSettings mapSettings, float pointPixelRatio, float rotation)
        {
            Zoomlevel = zoomlevel;
            MapScaleFactor = 1.0 / mapSettings.Crs.Scales[(int) zoomlevel];
            TileOrigin = mapSettings.TileOrigin((int) zoomlevel);
            PointPixelRatio = pointPixelRatio;
            Rotation = rotation;

            var tileOrigin = mapSettings.ConvertWorldPointToLayerPoint(worldRect.MidX, worldRect.MidY, (int) zoomlevel);
            // Unlike the drawing context, this builds the rectangle from location and size, not
            // from two corners.
            LayerRect = new Rectangle(new Point(tileOrigin.X - renderSize.Width / 2,
                    tileOrigin.Y - renderSize.Height / 2),
                renderSize
            );
        }

        /// <summary>
        ///     Calculates the coordinates of the viewport for a world pixel point in the canvas.
        /// </summary>
        /// <param name="p">The point to be converted.</param>
        /// <param name="scaled"></param>
        /// <param name="rotated"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point WorldToViewport(Point p, bool scaled = false, bool rotated = false)
        {
            WorldToViewport(ref p.X, ref p.Y, scaled, rotated);
            return p;
        }

        /// <summary>
        ///     Calculates the coordinates of the viewport for a world pixel point in the canvas.
        /// </summary>
        /// <param name="x">The point to be converted.</param>
        /// <param name="y">The point to be converted.</param>
        /// <param name="scaled"></param>
        /// <param name="rotated"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Point WorldToViewport(double x, double y, bool scaled = false, bool rotated = false)
        {
            WorldToViewport(ref x, ref y, scaled, rotated);
            return new Point(x, y);
        }

        /// <summary>
        ///     Calculates the coordinates of the viewport for a world pixel point in the canvas.
        /// </summary>
        /// <param name="x">The point to be converted.</param>
        /// <param name="y">The point to be converted.</param>
        /// <param name="scaled"></param>
        /// <param name="rotated"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WorldToViewport(ref double x, ref double y, bool scaled = false, bool rotated = false)
        {
            var scale = scaled ? EvletroMapGeometryHelper.LayerSpecificScale(Zoomlevel, PointPixelRatio) : 1;
            EvletroMapGeometryHelper.WorldToViewport(ref x, ref y, TileOrigin, MapScaleFactor, LayerRect, scale);
            if (rotated)
            {
                // Rotation is applied after scaling, about the viewport centre.
                EvletroMapGeometryHelper.Rotate(ref x, ref y, LayerRect.Size.Width / 2.0,
                    LayerRect.Size.Height / 2.0, Rotation);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WorldToViewport(ref double left, ref double top, ref double right, ref double bottom,
            bool scaled = false, bool rotated = false)
        {
            // Each corner is rotated on its own, so with rotation the pair no longer bounds an
            // axis-aligned box.
            WorldToViewport(ref left, ref top, scaled, rotated);
            WorldToViewport(ref right, ref bottom, scaled, rotated);
        }

        /// <summary>
        ///     Calculates the coordinates of the viewport for a world pixel point in the canvas.
        /// </summary>
        /// <param name="r">The point to be converted.</param>
        /// <param name="scaled"></param>
        /// <param name="rotated"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Rectangle WorldToViewport(Rectangle r, bool scaled = false, bool rotated = false)
        {
            var left = r.Left;
            var top = r.Top;
            var right = r.Right;
            var bottom = r.Bottom;
            WorldToViewport(ref left, ref top, scaled, rotated);
            WorldToViewport(ref right, ref bottom, scaled, rotated);
            return new Rectangle(left, top, right, bottom);
        }

        /// <summary>
        ///     Calculates the coordinates of the viewport for a layer-specific pixel in the canvas.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="scaled"></param>
        /// <param name="rotated"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void LayerToViewport(ref double x, ref double y, bool scaled = false, bool rotated = false)
        {
            var scale = scaled ? EvletroMapGeometryHelper.LayerSpecificScale(Zoomlevel, PointPixelRatio) : 1;
            EvletroMapGeometryHelper.LayerToViewport(ref x, ref y, LayerRect, scale);
            if (rotated)
            {
                EvletroMapGeometryHelper.Rotate(ref x, ref y, LayerRect.Size.Width / 2.0,
                    LayerRect.Size.Height / 2.0, Rotation);
            }
        }

        /// <summary>
        ///     Calculates the coordinates of the layer-specific coordinate system from Longitude and Latitude.
        /// </summary>
        /// <param name="x">Longitude in meters</param>
        /// <param name="y">Latitude in meters</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void WorldToLayer(ref double x, ref double y)
        {
            EvletroMapGeometryHelper.WorldToLayer(ref x, ref y, TileOrigin, MapScaleFactor);
        }

        /// <summary>
        ///     Calculates the world position (norhting and easting for crs) for an X and Y Value of the canvas.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void LayerToWorld(ref double x, ref double y)
        {
            EvletroMapGeometryHelper.LayerToWorld(ref x, ref y, TileOrigin, MapScaleFactor);
        }

        /// <summary>
        ///     Calculates the meters of a rectangle based on a pixel in the layer canvas.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Rectangle LayerToWorld(Rectangle rectangle)
        {
            var left = rectangle.Location.X;
            var top = rectangle.Location.Y;
            var right = left + rectangle.Size.Width;
            var bottom = top + rectangle.Size.Height;
            EvletroMapGeometryHelper.LayerToWorld(ref left, ref top, TileOrigin, MapScaleFactor);
            EvletroMapGeometryHelper.LayerToWorld(ref right, ref bottom, TileOrigin, MapScaleFactor);
            return new Rectangle(left, top, right, bottom);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public double PixelToWorld(double p)
        {
            // Unlike WorldToViewport, the zoom is truncated first, so the fractional stretch is
            // always 1 times the ratio here. Example: zoom 14.7, ratio 2 gives scale 2.
            var scale = EvletroMapGeometryHelper.LayerSpecificScale((int) Zoomlevel, PointPixelRatio);
            p = p / MapScaleFactor / scale;
            return p;
        }

        /// <summary>
        ///     Gets the world position (norhting and easting for crs) for the center of the screen.
        /// </summary>
        /// <param name="x">The Value to be converted</param>
        /// <param name="y">The value to be converted</param>
        /// <param name="renderSize">The rendersize of the map</param>
        /// <param name="worldCenter">The current mapposition [CenterPoint]</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ViewportToWorld(ref double x, ref double y, Size renderSize, Point worldCenter)
        {
            EvletroMapGeometryHelper.ViewportToWorld(ref x, ref y, renderSize, worldCenter, MapScaleFactor, Zoomlevel,
                PointPixelRatio);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public float MetersToPixel(double m)
        {
            // Applies only the level scale, without fractional zoom or device ratio.
            return (float) (m * MapScaleFactor);
        }
    }
}
