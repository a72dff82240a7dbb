/*
 * Fills and outlines one or more polygons, each given as rings of world points. The bounding box
 * is computed once in the constructor. It serves to skip drawing when the box lies outside the
 * visible world rectangle and as the origin of a cached path. The path is rebuilt only when the
 * integer zoom level changes: points are converted to layer coordinates relative to the box's
 * top-left corner and simplified into the path. Each draw places the path with a matrix that
 * translates to the box corner, then rotates and scales about the view center.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaPolygonLayer : EvletroSkiaMapLayer
    {
        /// <summary>
        /// Returns the union of the layers' boxes. For a null or empty list, left and top stay at
        /// double.MaxValue and right and bottom at double.MinValue, giving an inverted rectangle.
        /// </summary>
        public static Rectangle GetBoundingBox(List<EvletroSkiaPolygonLayer> layers)
        {
            double left = double.MaxValue, right = double.MinValue, top = double.MaxValue, bottom = double.MinValue;
            if (layers != null)
            {
                foreach (var l in layers)
                {
                    var bounds = l.BoundingBox;
                    if (bounds.Right > right)
                        right = bounds.Right;
                    if (bounds.Left < left)
                        left = bounds.Left;
                    if (bounds.Bottom > bottom)
                        bottom = bounds.Bottom;
                    if (bounds.Top < top)
                        top = bounds.Top;
                }
            }

            return new Rectangle(left, top, right, bottom);
        }

        public Rectangle BoundingBox { get; private set; }

        /// <summary>
        /// Both paints start transparent, so nothing is filled or stroked until a color with
        /// nonzero alpha is assigned.
        /// </summary>
        protected SKPaint _strokePaint = new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Transparent };
        protected SKPaint _fillPaint = new SKPaint { Style = SKPaintStyle.Fill, Color = SKColors.Transparent };

        public EvletroColor StrokeColor
        {
            set { _strokePaint.Color = value.ARGB; }
            get { return new EvletroColor((uint)_strokePaint.Color); }
        }

        public float StrokeWidth
        {
            set { _strokePaint.StrokeWidth = value; }
            get { return _strokePaint.StrokeWidth; }
        }

        public EvletroColor FillColor
        {
            set { _fillPaint.Color = value.ARGB; }
            get { return new EvletroColor((uint)_fillPaint.Color); }
        }

        private Point[][][] _unfilteredPolygons;

        /// <summary>
        /// Starts at int.MaxValue so that the first draw always builds the path.
        /// </summary>
        private int _lastZoomlevel = int.MaxValue;

        private SKPath _path;

        /// <summary>
        /// A single polygon is wrapped into a one-element array so that both constructors share one
        /// code path.
        /// </summary>
        public EvletroSkiaPolygonLayer(Point[][] points)
        {
            _unfilteredPolygons = new [] {points};
            UpdateBoundingBox();
            _path = new SKPath();
        }

        public EvletroSkiaPolygonLayer(Point[][][] polygons)
        {
            _unfilteredPolygons = polygons;
            UpdateBoundingBox();
            _path = new SKPath();
        }

        public override void DrawLineObjects(EvletroMapDrawingContext context)
        {
        }

        public override void DrawObjects(EvletroMapDrawingContext context)
        {
            // Skips all path work when the polygons cannot be visible.
            if (!context.WorldRect.ContainsOrIntersects(BoundingBox))
                return;

            UpdatePathIfNeeded(context);

            if (_path == null || _path.PointCount == 0)
            {
                return;
            }

            // Restores the canvas matrix when the block ends, so later layers are not drawn with
            // this transform.
            using (new SKAutoCanvasRestore(context.Canvas))
            {
                float xs = (float)context.RenderSize.Width / 2.0f, xy = (float)context.RenderSize.Height / 2.0f;
                float scalefactor = EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel, context.PointPixelRatio);
                double left = BoundingBox.Left, top = BoundingBox.Top;
                // The box's top-left corner in viewport coordinates becomes the translation for
                // the path, which is stored relative to that corner.
                context.Geometry.WorldToViewport(ref left, ref top, false, false);

                // PostConcat applies each step after the previous one. The path is first moved to
                // the corner, then rotated by the map rotation about the view center, then scaled
                // about that same center.
                SKMatrix combinedMatrix = SKMatrix.MakeIdentity();
                SKMatrix.PostConcat(ref combinedMatrix, SKMatrix.MakeTranslation((float)(left), (float)(top)));
                SKMatrix.PostConcat(ref combinedMatrix, SKMatrix.MakeRotation(context.Rotation, xs, xy));
                SKMatrix.PostConcat(ref combinedMatrix, SKMatrix.MakeScale(scalefactor, scalefactor, xs, xy));
                context.Canvas.SetMatrix(combinedMatrix);

                // Paints with zero alpha are skipped instead of being drawn invisibly.
                if (_fillPaint.Color.Alpha != 0)
                {
                    context.Canvas.DrawPath(_path, _fillPaint);
                }
                if (_strokePaint.Color.Alpha != 0)
                {
                    var strokeWidth = _strokePaint.StrokeWidth;
                    // The width is divided by the zoom scale without the pixel ratio, so the
                    // matrix's zoom scaling is divided back out of the outline. The configured
                    // width is restored afterwards.
                    _strokePaint.StrokeWidth = strokeWidth / EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel, 1);
                    context.Canvas.DrawPath(_path, _strokePaint);
                    _strokePaint.StrokeWidth = strokeWidth;
                }

            }
        }

        /// <summary>
        /// Empty or null rings are skipped. Top takes the smallest Y and bottom the largest Y.
        /// </summary>
        private void UpdateBoundingBox()
        {
            BoundingBox = new Rectangle();
            double left = double.MaxValue, right = double.MinValue, top = double.MaxValue, bottom = double.MinValue;
            foreach (var p1 in _unfilteredPolygons)
            {
                foreach (var ls in p1)
                {
                    if (ls == null || ls.Length == 0)
                        continue;
                    for (int i = 0; i < ls.Length; i++)
                    {
                        var p = ls[i];
                        if (p.X > right)
                            right = p.X;
                        if (p.X < left)
                            left = p.X;
                        if (p.Y > bottom)
                            bottom = p.Y;
                        if (p.Y < top)
                            top = p.Y;
                    }
                }
            }
            BoundingBox = new Rectangle(left, top, right, bottom);
        }

        private void UpdatePathIfNeeded(EvletroMapDrawingContext context)
        {
            // Fractional zoom changes reuse the cached path and rely on the matrix scale alone.
            if (_lastZoomlevel == (int) context.Zoomlevel)
            {
                return;
            }
            _lastZoomlevel = (int) context.Zoomlevel;
            _path.Rewind();
            var x = BoundingBox.Left;
            var y = BoundingBox.Top;
            //Translate to topleft of boundingrect
            context.Geometry.WorldToLayer(ref x, ref y);
            // Each ring is converted to layer coordinates minus the box corner and then simplified
            // into the path. Closing after every ring keeps the rings as separate subpaths.
            foreach (var pc in _unfilteredPolygons)
            {
                foreach (var ls in pc)
                {
                    if (ls == null || ls.Length == 0)
                        continue;

                    LineSimplification.UpdatePath(ls, _path, arg =>
                    {
                        context.Geometry.WorldToLayer(ref arg.X, ref arg.Y);
                        arg.X -= x;
                        arg.Y -= y;
                        return arg;
                    });
                    _path.Close();
                }
            }

        }
    }
}
