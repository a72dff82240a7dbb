/*
 * Caches a polyline given in world coordinates as one or more SKPaths in layer coordinates,
 * relative to the bounding box's top-left corner, and draws them on a map canvas. Draw calls
 * Update first, which rebuilds the paths through LineSimplification only when the integer zoom
 * level changes. Draw then moves the canvas to that corner, rotates and scales it around the view
 * centre, and strokes only the sub-paths inside the visible layer rectangle.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaTiledPath
    {
        private Point[]               _worldPoints;
        private Rectangle             _bounds;
        private List<SKPath>          _paths        = new List<SKPath>();
        /// <summary>
        /// Starts at -1 so the first Update builds the paths; fractional zoom changes within one
        /// integer level reuse them.
        /// </summary>
        private int                   _lastZoomlevel = -1;

        public EvletroSkiaTiledPath(Point[] worldPoints)
        {
            _worldPoints = worldPoints;
            _bounds = Point.GetBoundingBox(_worldPoints);
            _paths.Add(new SKPath());
        }

        public void Update(EvletroMapDrawingContext context)
        {
            if (_lastZoomlevel == (int) context.Zoomlevel)
            {
                return;
            }
            _lastZoomlevel = (int) context.Zoomlevel;
            var zero_x = _bounds.Left;
            var zero_y = _bounds.Top;
            context.Geometry.WorldToLayer(ref zero_x, ref zero_y);
            // Points are converted to layer coordinates and shifted by the box corner, so Draw
            // only has to translate by that corner's viewport position.
            LineSimplification.UpdatePath(
                _worldPoints, 
                _paths, 
                (p) => { context.Geometry.WorldToLayer(ref p.X, ref p.Y); p.X -= zero_x; p.Y -= zero_y; return p; },
                (float) (10000d / context.Geometry.MapScaleFactor),
                1f);
        }

        public void Draw(EvletroMapDrawingContext context, SKPaint paint)
        {
            Update(context);
            if (_worldPoints == null || _worldPoints.Length == 0)
            {
                return;
            }
            if (!context.WorldRect.ContainsOrIntersects(_bounds))
            {
                return;
            }
            using (new SKAutoCanvasRestore(context.Canvas))
            {
                var half_width = (float) context.RenderSize.Width / 2.0f;
                var half_height = (float) context.RenderSize.Height / 2.0f;

                var scale = EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel, context.PointPixelRatio);
                var vpx = _bounds.Left;
                var vpy = _bounds.Top;
                context.Geometry.WorldToViewport(ref vpx, ref vpy);
                // The matrix applies the translation first, then rotation and the layer-specific
                // scale, both about the centre of the render area.
                var m = SKMatrix.MakeIdentity();
                SKMatrix.PostConcat(ref m, SKMatrix.MakeTranslation((float)vpx, (float)vpy ));
                SKMatrix.PostConcat(ref m, SKMatrix.MakeRotation(context.Rotation, half_width, half_height));
                SKMatrix.PostConcat(ref m, SKMatrix.MakeScale(scale, scale, half_width, half_height));
                context.Canvas.SetMatrix(m);

                var zero_x = _bounds.Left;
                var zero_y = _bounds.Top;
                context.Geometry.WorldToLayer(ref zero_x, ref zero_y);
                foreach (var path in _paths)
                {
                    var bounds = new Rectangle(
                        zero_x + path.Bounds.Left,
                        zero_y + path.Bounds.Top,
                        zero_x + path.Bounds.Right,
                        zero_y + path.Bounds.Bottom);
                    // Each sub-path's bounds are shifted back by the corner so they can be culled
                    // against the layer rectangle.
                    if (!context.LayerRect.ContainsOrIntersects(bounds))
                    {
                        continue;
                    }
                    // The stroke width is divided by the zoom's layer scale so the canvas scale
                    // does not thicken the line. It is then restored because the paint belongs to
                    // the caller.
                    var oldStroke = paint.StrokeWidth;
                    paint.StrokeWidth = oldStroke / EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel, 1f);
                    context.Canvas.DrawPath(path, paint);
                    paint.StrokeWidth = oldStroke;
                }
            }
        }
    }
}
