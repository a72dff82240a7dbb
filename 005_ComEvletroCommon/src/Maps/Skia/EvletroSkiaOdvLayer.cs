/*
 * Draws one ODV as an icon at its coordinates, but only when the ODV's level equals the map's
 * current level, unless _drawAlways is set. FromOdv finds the icon through EvletroMapIconHelper
 * and falls back to an image named after the ODV type. A red circle is drawn when there is no
 * image or no position. For stations outside a collapsed cluster, with the matching AppConfig
 * flag, a small badge shows the station's vehicle count at the icon's upper right. HitTest applies
 * the same level filter.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaOdvLayer : EvletroSkiaImageLayer
    {
        /// <summary>
        /// One image helper, fetched once from the Xamarin.Forms DependencyService, serves every
        /// ODV layer.
        /// </summary>
        private static readonly IImageHelperUtils ImageUtils = global::Xamarin.Forms.DependencyService.Get<IImageHelperUtils>(global::Xamarin.Forms.DependencyFetchTarget.NewInstance);
        private static readonly SKPaint MissingIconPaint = new SKPaint { Color = SKColors.Red, Style = SKPaintStyle.Fill };

        public bool _drawAlways;
        private Odv _odv;

        /// <summary>
        /// Assigning a new ODV also moves Center to its coordinates. The cluster layer relies on
        /// this when it reuses sublayers.
        /// </summary>
        public Odv Odv
        {
            get { return _odv; }
            set
            {
                _odv = value;
                Center = new Point(_odv.CoordX, _odv.CoordY);
            }
        }

        /// <summary>
        /// Set by the cluster layer while collapsed, to suppress the vehicle-count badge.
        /// </summary>
        public bool IsClustered { get; set; } = false;

        private static readonly SKPaint ModeSharerBackroundPaint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill };
        private static readonly SKPaint _modeSharerOutlinePaint = new SKPaint { Color = SKColors.Black, Style = SKPaintStyle.Stroke, StrokeWidth = 2 };
        private static readonly SKPaint _modeSharerCountPaint = new SKPaint
        {
            Color = SKColors.Black,
            TextSize = 15,
            Typeface = SKTypeface.FromFamilyName("sans-serif")
        };

        public EvletroSkiaOdvLayer(Odv odv, SKImage image, Size size, bool drawAlways = false) : base(image, new Point(odv.CoordX, odv.CoordY), size)
        {
            _drawAlways = drawAlways;
            _odv = odv;
        }

        /// <summary>
        /// The size is looked up from the file name actually used, so the type-name fallback gets
        /// its own icon size.
        /// </summary>
        private static SKImage ImageForOdv(Odv odv, out Size size)
        {
            var fileName = EvletroMapIconHelper.DefaultImpl.IconNameForOdv(odv, ImageUtils);
            var image = EvletroMapIconHelper.DefaultImpl.ImageForFileName(fileName, ImageUtils);

            if (image == null)
            {
                fileName = odv.Type;
                image = EvletroMapIconHelper.DefaultImpl.ImageForFileName(odv.Type, ImageUtils);
            }
            
            size = EvletroMapIconHelper.DefaultImpl.SizeForIcon(fileName);
            return image;
        }

        public static EvletroSkiaOdvLayer FromOdv(Odv odv)
        {
            SKImage image = ImageForOdv(odv, out Size size);
            return new EvletroSkiaOdvLayer(odv, image, size);
        }

        public override void DrawLineObjects(EvletroMapDrawingContext context)
        {
            base.DrawLineObjects(context);
        }

        public override void DrawObjects(EvletroMapDrawingContext context)
        {
            int level = Odv.Level;
            // Layers on other levels are skipped unless _drawAlways is set.
            if (!_drawAlways && level != context.Level)
            {
                return;
            }
            var x = Center.X;
            var y = Center.Y;
            // A missing image or a zero center falls through to the red placeholder circle.
            if (Image != null && !Center.IsZero)
            {
                base.DrawObjects(context);
                if (!IsClustered && AppConfig.Instance.Map_ShowFreeVehiclesOnModeSharer && _odv.CoordInfoDetail != null && _odv.CoordInfoDetail.Type.Equals("STATION") && _odv.CoordInfoDetail.Station != null)
                {
                    // Example with ratio 2: text size 20 and a badge of radius 14, centered 24
                    // pixels right of and 24 pixels above the icon center.
                    _modeSharerCountPaint.TextSize = 10 * context.PointPixelRatio;
                    var countText = _odv.CoordInfoDetail.Station.Vehicles.Count.ToString();
                    float countWidth = _modeSharerCountPaint.MeasureText(countText);
                    float dy = -12 * context.PointPixelRatio;
                    float dx = 12 * context.PointPixelRatio;
                    float radius = 7 * context.PointPixelRatio;
                    context.Geometry.WorldToViewport(ref x, ref y);
                    context.Canvas.DrawCircle((float)x + dx, (float)y + dy, radius, ModeSharerBackroundPaint);
                    context.Canvas.DrawCircle((float)x + dx, (float)y + dy, radius, _modeSharerOutlinePaint);
                    // The count text is centered horizontally by subtracting half its width, and
                    // its baseline sits half a radius below the badge center.
                    context.Canvas.DrawText(countText, (float)x + dx - countWidth / 2, (float)y + dy + radius / 2, _modeSharerCountPaint);
                }
            }
            else
            {
                context.Geometry.WorldToViewport(ref x, ref y);
                // The placeholder's radius is the icon's width in pixels.
                context.Canvas.DrawCircle((float)x, (float)y, (float)Size.Width, MissingIconPaint);
            }
        }

        /// <summary>
        /// Returns no hits for ODVs on another level, so layers hidden by DrawObjects cannot be
        /// tapped.
        /// </summary>
        public override IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Point p, int toleranceMeters, EvletroMapSimpleGeometryHelper geometry)
        {
            return !_drawAlways && Odv.Level != mapView.Level ? 
                new List<IEvletroSkiaMapLayer>() : 
                base.HitTest(mapView, p, toleranceMeters, geometry);
        }
    }
}
