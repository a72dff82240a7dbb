/*
 * Draws a group of ODVs either as one collapsed representative icon with a count badge or as
 * separate ODV layers. Which form is drawn depends on the integer zoom level compared with
 * AppConfig.Instance.ClusteringMinZoomLevel, on the number of ODVs and on the Expanded flag.
 * HitTest drives the state changes. A hit on the collapsed icon calls Expand, which builds
 * sublayers and animates them out from the representative's center. A miss calls Collapse, which
 * animates them back and removes each one when its animation finishes. UpdateOdvs swaps in a new
 * list and reuses sublayers whose ODV compares equal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
    /// <summary>
    /// This layer eats up a whole list of ODVs.
    /// If the zoom level is not above
    /// AppConfig.Instance.ClusteringMinZoomLevel
    /// it will use the Layer-member for drawing.
    /// </summary>
    public class EvletroSkiaOdvClusterLayer : EvletroSkiaMapLayer
    {
        /// <summary>
        /// Static and shared by every cluster, so DrawObjects rewrites its stroke width before each
        /// use instead of relying on the initializer value.
        /// </summary>
        private static readonly SKPaint LinePaint = new SKPaint { StrokeWidth = 2, Color = new SKColor(0x33000000) };
        /// <summary>
        /// Shared by all clusters; DrawCounter scales TextSize by the pixel ratio for one badge and
        /// puts the previous size back afterwards.
        /// </summary>
        private static readonly SKPaint CountPaint = new SKPaint
        {
            Color = SKColors.Black,
            TextSize = 15,
            Typeface = SKTypeface.FromFamilyName("sans-serif")
        };

        /// <summary>
        /// Used twice per badge, first as white fill and then as black outline, so Style and Color
        /// are set before each draw.
        /// </summary>
        private static readonly SKPaint CountBGPaint = new SKPaint
        {
            Color = SKColors.White,
            TextSize = 15,
            Typeface = SKTypeface.FromFamilyName("sans-serif")
        };
        /// <summary>
        /// This layer will be used if the zoom level is not above
        /// AppConfig.Instance.ClusteringMinZoomLevel and the cluster
        /// holds more than one ODV.
        /// <seealso cref="_sublayers"/>
        /// </summary>
        public EvletroSkiaOdvLayer Layer;
        /// <summary>
        /// This collection will be used to draw the sublayers, aka the odvs
        /// if the conditions for drawing the layer-member are not met
        /// or the cluster is expanded.
        /// </summary>
        private List<EvletroSkiaOdvLayer> _sublayers;
        /// <summary>
        /// The ODV-List backstore.
        /// </summary>
        public List<Odv> Odvs = new List<Odv>();
        /// <summary>
        /// The center of the cluster.
        /// </summary>
        public Point Center;

        /// <summary>
        /// Indicates whether the layer is expanded.
        /// </summary>
        public bool Expanded;

        /// <summary>
        /// Takes the first ODV's coordinates as the cluster center, so the list must hold at least
        /// one ODV; indexing an empty List throws.
        /// </summary>
        public EvletroSkiaOdvClusterLayer(List<Odv> odvs) : this(odvs, new Point(odvs[0].CoordX, odvs[0].CoordY)) { }

        public EvletroSkiaOdvClusterLayer(List<Odv> odvs, Point center)
        {
            this.Odvs = odvs;
            // A representative is picked by UpdateLayer only for a mode-sharer group of two or
            // more; otherwise the first ODV's icon stands for the cluster.
            if (odvs[0].IsModeSharer() && odvs.Count > 1)
            {
                UpdateLayer(odvs);
            }
            else
            {
                Layer = EvletroSkiaOdvLayer.FromOdv(odvs[0]);
            }
            // The representative sits at the mean position, e.g. ODVs at X 10 and 20 put it at X
            // 15, while the Center field keeps the constructor's center.
            Layer.Center.X = Odvs.Average(arg => arg.CoordX);
            Layer.Center.Y = Odvs.Average(arg => arg.CoordY);
            // Each cluster gets its own paint so that Expand and Collapse can change the
            // representative's color without touching other layers.
            Layer.ImagePaint = new SKPaint { IsAntialias = false, FilterQuality = SKFilterQuality.Low };
            this.Center = center;
        }

        /// <summary>
        /// Chooses the representative among ODVs whose detail type is "STATION". The first station
        /// with vehicles wins, then the first empty station, and otherwise the first ODV in the
        /// list.
        /// </summary>
        private void UpdateLayer(List<Odv> odvs)
        {
            Odv bestOdv = null;
            Odv fallbackOdv = null;
            foreach (var o in odvs)
            {
                if (o.CoordInfoDetail.Type.Equals("STATION"))
                {
                    if (o.CoordInfoDetail != null && o.CoordInfoDetail.Station?.Vehicles?.Count == 0 && fallbackOdv == null)
                    {
                        fallbackOdv = o;
                    }
                    else if (o.CoordInfoDetail?.Station?.Vehicles?.Count != 0 && bestOdv == null)
                    {
                        bestOdv = o;
                    }
                }
            }

            if (bestOdv != null)
            {
                Layer = EvletroSkiaOdvLayer.FromOdv(bestOdv);
            }
            else if (fallbackOdv != null)
            {
                Layer = EvletroSkiaOdvLayer.FromOdv(fallbackOdv);
            }
            else
            {
                Layer = EvletroSkiaOdvLayer.FromOdv(odvs[0]);
            }
        }

        public void UpdateOdvs(List<Odv> list, EvletroMapDrawingContext context)
        {
            Odvs = list;

            // While collapsed at or below the clustering zoom, drawing uses only Layer, so
            // sublayers are dropped. The representative is left unchanged in this case.
            if (!Expanded && (int)context.Zoomlevel <= AppConfig.Instance.ClusteringMinZoomLevel && Odvs.Count != 1)
            {
                _sublayers = null;
                return;
            }
            // Re-picks and recenters the representative with a fresh paint. When the cluster is
            // expanded, the paint is made transparent so the icon stays hidden behind its
            // sublayers.
            if (Odvs[0].IsModeSharer() && Odvs.Count != 1)
            {
                UpdateLayer(Odvs);
                Layer.Center.X = Odvs.Average(arg => arg.CoordX);
                Layer.Center.Y = Odvs.Average(arg => arg.CoordY);
                Layer.ImagePaint = new SKPaint { IsAntialias = false, FilterQuality = SKFilterQuality.Low };
                if (Expanded)
                {
                    Layer.ImagePaint.Color = SKColors.Transparent;
                }
            }
            // Builds the new sublayer list in the order of the new ODVs. Existing layers whose ODV
            // compares equal are reused, and assigning Odv moves each reused layer back to its
            // ODV's coordinates.
            var tempLayers = new List<EvletroSkiaOdvLayer>();
            foreach (var odv in list)
            {
                var layer = _sublayers?.Find(arg => arg.Odv.Equals(odv));
                if (layer != null)
                {
                    layer.Odv = odv;
                    tempLayers.Add(layer);
                }
                else
                {
                    tempLayers.Add(EvletroSkiaOdvLayer.FromOdv(odv));
                }
            }
            _sublayers = tempLayers;
        }

        /// <summary>
        /// Clusters contribute no line objects.
        /// </summary>
        public override void DrawLineObjects(EvletroMapDrawingContext context) { }

        public override void DrawObjects(EvletroMapDrawingContext context)
        {
            // This is individual mode. The sublayer list is created lazily and is also refilled
            // when it is empty, for example after Collapse animations have removed every entry.
            if ((int)context.Zoomlevel > AppConfig.Instance.ClusteringMinZoomLevel || Odvs.Count == 1)
            {
                if (_sublayers == null)
                {
                    _sublayers = new List<EvletroSkiaOdvLayer>();
                }
                if (_sublayers.Count == 0)
                {
                    _sublayers.AddRange(Odvs.Select(EvletroSkiaOdvLayer.FromOdv));
                }

                _sublayers.ForEach(arg => arg.DrawObjects(context));
            }
            else
            {
                // IsClustered stops the ODV layer from drawing its own vehicle-count circle,
                // because the cluster draws a count badge instead.
                Layer.IsClustered = true;
                Layer.DrawObjects(context);
                // The representative's world center is converted to screen coordinates so the
                // badge and the connector lines share one anchor.
                var collapsedPoint = Layer.Center;
                context.Geometry.WorldToViewport(ref collapsedPoint.X, ref collapsedPoint.Y);

                DrawCounter(context, collapsedPoint);
                
                // Connector lines are drawn from the collapsed point to each sublayer's current,
                // possibly animated, center before any sublayer. This keeps the icons on top of
                // the lines.
                if (_sublayers != null && Expanded)
                {
                    // Scales with pixel density, e.g. a ratio of 3 gives a 6-pixel line.
                    LinePaint.StrokeWidth = 2 * context.PointPixelRatio;
                    foreach (var sublayer in _sublayers)
                    {
                        var point = sublayer.Center;
                        context.Geometry.WorldToViewport(ref point.X, ref point.Y);
                        context.Canvas.DrawLine((float)collapsedPoint.X, (float)collapsedPoint.Y, (float)point.X, (float)point.Y, LinePaint);
                    }
                    foreach (var sublayer in _sublayers)
                    {
                        sublayer.DrawObjects(context);
                    }
                }
            }
        }

        /// <summary>
        /// Draws a tag-shaped badge pointing back at the icon, with the ODV count inside. Nothing
        /// is drawn for a single ODV or while expanded.
        /// </summary>
        private void DrawCounter(EvletroMapDrawingContext context, Point center)
        {
            if (Odvs.Count == 1 || Expanded)
            {
                return;
            }

            var prevCountTextSize = CountPaint.TextSize;
            CountPaint.TextSize *= context.PointPixelRatio;
            CountPaint.StrokeWidth = context.PointPixelRatio;

            var text = Odvs.Count.ToString();
            var drawCenter = center;
            // Example with icon width 30 and ratio 2: X moves 40 right and the text size becomes
            // 30, so Y moves 12.5 down. The text baseline therefore sits slightly below the icon
            // center.
            drawCenter.X += Layer.Size.Width * context.PointPixelRatio - 20;
            drawCenter.Y += -2.5 + CountPaint.TextSize / 2;

            // The box runs 5 pixels beyond the text on each side, from one text height above the
            // baseline to 5 pixels below it.
            var endX = (float)(drawCenter.X - 5);
            var endX2 = (float)(drawCenter.X + 5 + CountPaint.MeasureText(text));
            var top = (float)(drawCenter.Y - CountPaint.TextSize);
            var bottom = (float)(drawCenter.Y + 5);

            // The path starts at a tip 20 pixels left of the text start at the icon's height, runs
            // to the box's corners and returns to the tip, forming an arrow-like tag.
            var path = new SKPath();
            path.MoveTo((float)(drawCenter.X - 20), (float)center.Y);
            path.LineTo(endX, top);
            path.LineTo(endX2, top);
            path.LineTo(endX2, bottom);
            path.LineTo(endX, bottom);
            path.LineTo((float)(drawCenter.X - 20), (float)center.Y);

            CountBGPaint.Style = SKPaintStyle.Fill;
            CountBGPaint.Color = SKColors.White;
            context.Canvas.DrawPath(path, CountBGPaint);

            CountBGPaint.Style = SKPaintStyle.Stroke;
            CountBGPaint.Color = SKColors.Black;
            context.Canvas.DrawPath(path, CountBGPaint);

            CountPaint.Style = SKPaintStyle.Fill;
            CountPaint.Color = SKColors.Black;
            context.Canvas.DrawText(text, (float)drawCenter.X, (float)drawCenter.Y, CountPaint);

            // The text size is put back because CountPaint is static and the scaling above would
            // otherwise compound on every draw.
            CountPaint.TextSize = prevCountTextSize;
        }

        /// <summary>
        /// This is an iterator, so the hit tests and any Expand or Collapse side effects run only
        /// when the caller enumerates the result.
        /// </summary>
        public override IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Point p, int toleranceMeters, EvletroMapSimpleGeometryHelper geometry)
        {
            if ((int)mapView.Zoomlevel > AppConfig.Instance.ClusteringMinZoomLevel || Odvs.Count == 1)
            {
                var sublayerHits = _sublayers.SelectMany(arg => arg.HitTest(mapView, p, toleranceMeters, geometry));
                foreach (var hit in sublayerHits)
                {
                    yield return hit;
                }
            }
            else if (Expanded && _sublayers != null)
            {
                // hits is a deferred query, so the sublayer hit tests run once for Any and again
                // in the loop below.
                var hits = _sublayers.SelectMany(arg => arg.HitTest(mapView, p, toleranceMeters, geometry));

                if (!hits.Any())
                {
                    // A tap outside every expanded sublayer folds the cluster back.
                    Collapse(mapView);
                }

                foreach (var hit in hits)
                {
                    yield return hit;
                }
            }
            else if (Layer.HitTest(mapView, p, toleranceMeters, geometry).Contains(Layer))
            {
                if (Odvs.Count == 1)
                {
                    yield return Layer;
                }
                if (!Expanded)
                {
                    Expand(mapView);
                }
            }
            else
            {
                Collapse(mapView);
            }
        }

        /// <summary>
        /// Hides the representative and builds fresh sublayers, each animated from the
        /// representative's center to its own ODV position by writing the animated point into its
        /// Center.
        /// </summary>
        public void Expand(IEvletroMapView mapView)
        {
            if (Expanded || Odvs.Count == 1)
            {
                return;
            }
            Layer.ImagePaint.Color = SKColors.Transparent;
            Expanded = true;
            _sublayers = Odvs.Select(EvletroSkiaOdvLayer.FromOdv).ToList();
            var animations = _sublayers.Select(arg =>
                (Animation)new PointAnimation(Layer.Center, arg.Center, obj => arg.Center = obj));
            mapView.AnimationCoordinator.AddAnimations(animations);
        }

        /// <summary>
        /// Makes the representative visible again and builds fresh sublayers that animate from
        /// their own positions into the representative's center. Each sublayer removes itself from
        /// the list when its animation finishes, so the list drains to empty.
        /// </summary>
        public void Collapse(IEvletroMapView mapView)
        {
            if (!Expanded || Odvs.Count == 1)
            {
                return;
            }
            if (Layer.ImagePaint == null)
            {
                Layer.ImagePaint = new SKPaint { IsAntialias = false, FilterQuality = SKFilterQuality.Low };
            }
            Layer.ImagePaint.Color = SKColors.White;
            Expanded = false;
            _sublayers = Odvs.Select(EvletroSkiaOdvLayer.FromOdv).ToList();
            var animations = _sublayers.Select(arg =>
                new PointAnimation(arg.Center, Layer.Center, obj => arg.Center = obj)
                {
                    Finished = () =>
                    {
                        // The list may have been set to null by UpdateOdvs while the animation
                        // ran.
                        if (arg != null && _sublayers != null)
                        {
                            _sublayers.Remove(arg);
                        }
                    }
                });
            mapView.AnimationCoordinator.AddAnimations(animations);
        }
    }
}
