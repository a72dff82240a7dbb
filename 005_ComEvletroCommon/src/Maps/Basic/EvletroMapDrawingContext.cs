/*
 * Bundles everything one map frame needs to draw: the view, canvas, zoom, rotation, level and
 * settings, plus the visible area in both world and layer coordinates. The constructor derives the
 * rotated world rectangle, the scale and an EvletroMapSimpleGeometryHelper, then uses that helper
 * to carry the world corners into layer space.
 */
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Basic
{
    public class EvletroMapDrawingContext
    {
        public IEvletroMapView MapView;
        public EvletroMapSimpleGeometryHelper Geometry;
        public Rectangle4P WorldRect;
        public Rectangle4P LayerRect;
        public Size RenderSize;
        public float Zoomlevel;
        public float Rotation;
        public int Level;
        public EvletroMapSettings MapSettings;
        public SKCanvas Canvas;
        public float MapScale;
        public float PointPixelRatio;

        public EvletroMapDrawingContext(IEvletroMapView mapView, Rectangle worldRect, Size renderSize, float zoomlevel,
            float rotation, int level,
            EvletroMapSettings mapSettings, SKCanvas canvas, float pointPixelRatio)
        {
            MapView = mapView;
            // The world rectangle is rotated by the negative map rotation around its own center.
            WorldRect = new Rectangle4P(worldRect, -rotation, worldRect.MidX, worldRect.MidY);
            Zoomlevel = zoomlevel;
            Rotation = rotation;
            RenderSize = renderSize;
            Level = level;
            MapSettings = mapSettings;
            Canvas = canvas;
            // A fixed constant times the settings' scale for the whole-number zoom, divided by
            // LayerSpecificScale, which with device scale 1 is 1 plus the zoom's fraction; for
            // example, zoom 12.5 divides by 1.5.
            MapScale = (float) (2834.645669291339 * (MapSettings.MapScaleForZoomlevel((int) zoomlevel) /
                                                     EvletroMapGeometryHelper.LayerSpecificScale(zoomlevel)));
            PointPixelRatio = pointPixelRatio;
            var tileOrigin = mapSettings.ConvertWorldPointToLayerPoint(worldRect.MidX, worldRect.MidY, (int) zoomlevel);
            // An axis-aligned rectangle of the render size centered on the layer point of the
            // world center. For example, center (1000, 2000) and size 400 by 300 give left 800,
            // top 1850, right 1200 and bottom 2150.
            var layerRect = new Rectangle(tileOrigin.X - renderSize.Width / 2,
                tileOrigin.Y - renderSize.Height / 2,
                tileOrigin.X + renderSize.Width / 2,
                tileOrigin.Y + renderSize.Height / 2
            );
            Geometry = new EvletroMapSimpleGeometryHelper(MapSettings, layerRect, Zoomlevel, PointPixelRatio,
                rotation);

            var a = WorldRect.A;
            var b = WorldRect.B;
            var c = WorldRect.C;
            var d = WorldRect.D;
            // Corners go through WorldToLayer one by one, so LayerRect keeps the rotated shape of
            // WorldRect, unlike the axis-aligned rectangle given to Geometry.
            Geometry.WorldToLayer(ref a.X, ref a.Y);
            Geometry.WorldToLayer(ref b.X, ref b.Y);
            Geometry.WorldToLayer(ref c.X, ref c.Y);
            Geometry.WorldToLayer(ref d.X, ref d.Y);
            LayerRect = new Rectangle4P( a, b, c, d);
        }
    }
}
