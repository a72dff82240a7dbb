using System;
using System.Runtime.CompilerServices;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Common.Maps.Basic
{
    /// <summary>
    /// Static conversions between world metres, layer pixels of one zoom level and viewport pixels.
    /// </summary>
    public static class EvletroMapGeometryHelper
    {
        /// <summary>
        ///     Calculates the coordinates of the layer-specific coordinate system from Longitude and Latitude.
        /// </summary>
        /// <param name="x">Longitude in meters</param>
        /// <param name="y">Latitude in meters</param>
        /// <param name="tileOrigin"></param>
        /// <param name="mapScale"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void WorldToLayer(ref double x, ref double y, Point tileOrigin, double mapScale)
        {
            x -= tileOrigin.X;
            y -= tileOrigin.Y;
            // Origin is subtracted before scaling, so LayerToWorld must divide first and add after
            // to invert it exactly.
            x *= mapScale;
            y *= mapScale;
        }

        /// <summary>
        ///     Calculates the meters of a point based on a pixel in the layer canvas.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="tileOrigin"></param>
        /// <param name="mapScale"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LayerToWorld(ref double x, ref double y, Point tileOrigin, double mapScale)
        {
            x /= mapScale;
            y /= mapScale;
            x += tileOrigin.X;
            y += tileOrigin.Y;
        }

        /// <summary>
        ///     Calculates the coordinates of the viewport for a layer-specific pixel in the canvas.
        /// </summary>
        /// <param name="x">The point to be converted.</param>
        /// <param name="y">The point to be converted.</param>
        /// <param name="layerViewport">The viewport that is visible to user.</param>
        /// <param name="scale"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void LayerToViewport(ref double x, ref double y, Rectangle layerViewport, double scale)
        {
            x -= layerViewport.Location.X;
            y -= layerViewport.Location.Y;
            // Only enlarging scales are applied, around the viewport centre; scale 1 or below
            // leaves the point unshifted. Example: width 200, x 60, scale 1.5 gives 100 − 40 × 1.5
            // = 40.
            if (scale > 1)
            {
                var centerX = layerViewport.Size.Width / 2.0;
                var centerY = layerViewport.Size.Height / 2.0;

                var diffX = centerX - x;
                var diffY = centerY - y;

                x = centerX - diffX * scale;
                y = centerY - diffY * scale;
            }
        }

        /// <summary>
        ///     Calculates the coordinates of the viewport for a layer-specific pixel in the canvas.
        /// </summary>
        /// <param name="x">The point to be converted.</param>
        /// <param name="y">The point to be converted.</param>
        /// <param name="tileOrigin"></param>
        /// <param name="mapScale"></param>
        /// <param name="layerViewport">The viewport that is visible to user.</param>
        /// <param name="scale"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void WorldToViewport(ref double x, ref double y, Point tileOrigin, double mapScale,
            Rectangle layerViewport, double scale)
        {
            WorldToLayer(ref x, ref y, tileOrigin, mapScale);
            LayerToViewport(ref x, ref y, layerViewport, scale);
        }

        /// <summary>
        ///     Gets the world position (norhting and easting for crs) for the center of the screen.
        /// </summary>
        /// <param name="x">The Value to be converted</param>
        /// <param name="y">The value to be converted</param>
        /// <param name="canvasSize">The rendersize of the map</param>
        /// <param name="worldCenter">The current mapposition [CenterPoint]</param>
        /// <param name="mapScale"> The szalefactor of the map in the current zoomlevel</param>
        /// <param name="zoomlevel">The current zoomlevel</param>
        /// <param name="deviceScale">The PixelFactor of the Device</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void ViewportToWorld(ref double x, ref double y, Size canvasSize, Point worldCenter,
            double mapScale, float zoomlevel, float deviceScale = 1)
        {
            // Divides out both the map scale and the fractional zoom stretch, mirroring the scaled
            // forward path.
            var realScale = LayerSpecificScale(zoomlevel, deviceScale);
            var diffX = canvasSize.Width / 2.0 - x;
            var diffY = canvasSize.Height / 2.0 - y;
            diffX = diffX / mapScale / realScale;
            diffY = diffY / mapScale / realScale;
            x = worldCenter.X - diffX;
            y = worldCenter.Y - diffY;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Rotate(ref double x, ref double y, double originX, double originY, double radians)
        {
            // Exact zero skips the trig so unrotated maps keep exact coordinates.
            if (radians == 0.0) return;
            var cos = Math.Cos(radians);
            var sin = Math.Sin(radians);
            var tx = x - originX;
            var ty = y - originY;
            x = cos * tx - sin * ty + originX;
            y = sin * tx + cos * ty + originY;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RotateF(ref float x, ref float y, float originX, float originY, float radians)
        {
            if (radians == 0.0) return;
            var cos = (float) Math.Cos(radians);
            var sin = (float) Math.Sin(radians);
            var tx = x - originX;
            var ty = y - originY;
            x = cos * tx - sin * ty + originX;
            y = sin * tx + cos * ty + originY;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static float LayerSpecificScale(float scale, float deviceScale = 1)
        {
            // Stretch from the fractional part of the zoom, between 1 and 2. Example: zoom 14.25,
            // device 2 gives 2 × 1.25 = 2.5.
            return deviceScale * (1 + scale - (int) scale);
        }

        public static double DegToRad(double deg, bool normalize = true)
        {
            var res = deg * Math.PI / 180;
            if (normalize)
                res = NormalizeRad(res);
            return res;
        }

        public static double NormalizeRad(double rad)
        {
            // Maps any angle into [−π, π). Example: 3π/2 becomes −π/2.
            return rad - (2 * Math.PI) * Math.Floor((rad + Math.PI) / (2 * Math.PI));
        }
    }
}
