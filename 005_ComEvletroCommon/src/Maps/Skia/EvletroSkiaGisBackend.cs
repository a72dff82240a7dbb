/*
 * Renders vector GIS data (areas, lines and points) onto a Skia canvas as a map drawing backend.
 * An object manager loads the objects, and its load event prepares their drawing info, marks them
 * ready and requests a redraw. Styles and the paints built from them load asynchronously, and no
 * frame is drawn until they arrive. Each frame draws the ground level of every tile first, then
 * dims it and draws the current level on top, then adds captions, and finally reports which levels
 * the visible area offers. Icons are downloaded on first use and kept in a shared cache.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Numerics;
using System.Threading.Tasks;
using static Com.Evletro.Common.Efa.Gis.DrawClasses;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Location;
using SkiaSharp;
using Point = Com.Evletro.Common.Util.Basic.Point;

namespace Com.Evletro.Common.Maps.Skia
{
    /// <summary>
    /// Map backend that draws GIS objects itself rather than showing prerendered tiles. It reports
    /// its zoom range from the map's coordinate system scales and tracks the available floor levels
    /// while it draws.
    /// </summary>
    public class EvletroSkiaGisBackend : EvletroSkiaMapDrawingBackendBase
    {
        /// <summary>
        /// Supplies the objects for each drawing context, the current configuration, the cache size
        /// and the style download. Its load event is the only place objects become ready to draw.
        /// </summary>
        private readonly EvletroGisObjectManager _manager;
        /// <summary>
        /// Null until the asynchronous style load succeeds, and set back to null by UpdateConfig.
        /// DrawObjects skips the whole frame while it is null.
        /// </summary>
        private EvletroGisStyles _styles;
        /// <summary>
        /// Built from _styles in the same continuation that sets them, so the two are replaced
        /// together.
        /// </summary>
        private EvletroSkiaGisPaints _paints;
        /// <summary>
        /// Reused for every frame and reset before each caption pass.
        /// </summary>
        private EvletroSkiaGisCaptionHelper _captionHelper = new EvletroSkiaGisCaptionHelper();

        /// <summary>
        /// Used by UpdateConfig when it is passed a null configuration.
        /// </summary>
        private readonly EvletroGisObjectManagerConfiguration _defaultConfig;
        /// <summary>
        /// Guards LoadStyleConfig against starting a second request while one is still pending.
        /// </summary>
        private bool _isLoadingStyleConfig;

        /// <summary>
        /// Translucent black wash painted over the ground level before a below-ground level is
        /// drawn on top of it.
        /// </summary>
        private readonly SKPaint _underGroundPaint =
            new SKPaint {Color = SKColors.Black.WithAlpha(187), IsAntialias = false};

        /// <summary>
        /// Translucent white wash used in the same way when the current level is above ground.
        /// </summary>
        private readonly SKPaint _overGroundPaint =
            new SKPaint {Color = SKColors.White.WithAlpha(187), IsAntialias = false};

        /// <summary>
        /// Used for every direction marker and its shaft that DrawArrows draws.
        /// </summary>
        private readonly SKPaint _arrowPaint = new SKPaint {Color = SKColors.White, StrokeWidth = 2.0f};

        /// <summary>
        /// Draw classes hidden per object kind. ShouldDraw checks the matching sub-collection, and
        /// SetupBlacklist fills in the default entry at construction.
        /// </summary>
        public DrawClassCollection DrawClassBlackList = new DrawClassCollection();

        private bool _indoorEnabled = true;

        /// <summary>
        /// When false, AvailableLevels reports no levels. The level each object is drawn on is not
        /// affected.
        /// </summary>
        public bool IndoorEnabled
        {
            get => _indoorEnabled;
            set => _indoorEnabled = value;
        }

        /// <summary>
        /// Icon cache keyed by icon name. A key holding null means a download has started or its
        /// decoding failed. Because LoadIcon returns early for any key that already exists, such a
        /// name is not requested again.
        /// </summary>
        private ConcurrentDictionary<string, SKImage> _icons =
            new ConcurrentDictionary<string, SKImage>();

        /// <summary>
        /// The level list is seeded before anything else runs. The load handler is attached before
        /// the style load starts. The handler passes the styles and paints that exist at the moment
        /// the event fires.
        /// </summary>
        public EvletroSkiaGisBackend(EvletroGisObjectManagerConfiguration config, EvletroGisObjectManager manager)
        {
            _defaultConfig = config;
            _availableLevels.Clear();
            // Offers only ground level 0 until a drawn frame reports the levels that are actually
            // present.
            _availableLevels.AddRange(new[] {0});

            _manager = manager;
            // Prepares drawing info for each loaded batch and sets ReadyToDraw so DrawObjects
            // picks the batch up. It then requests a redraw so the new objects appear.
            _manager.OnObjectsLoaded += (sender, e) =>
            {
                EvletroGisObjectDrawingInfo.SetupGisObjects(e.Objects, _styles, _paints, e.MapSettings);
                e.Objects.ReadyToDraw = true;
                SetNeedsUpdate();
            };

            // Starts the asynchronous style load. Any draw that happens before it completes
            // returns without drawing anything.
            LoadStyleConfig();
            SetupBlacklist();
        }

        /// <summary>
        /// Creates its own manager from the same configuration.
        /// </summary>
        public EvletroSkiaGisBackend(EvletroGisObjectManagerConfiguration config) : this(config,
            new EvletroGisObjectManager(config))
        {
        }

        /// <summary>
        /// Builds the configuration from the key, the map name, the map URL and an optional
        /// purpose.
        /// </summary>
        public EvletroSkiaGisBackend(string key,
            string mapName,
            string mapUrl,
            string purpose = null) : this(new EvletroGisObjectManagerConfiguration(key, mapName, mapUrl, purpose))
        {
        }

        public override bool IsRasterised => false;

        public override bool IsHighDPI => true;

        /// <summary>
        /// Returns the shared list that DrawObjects updates under a lock, or a new empty array when
        /// indoor levels are off.
        /// </summary>
        public override IEnumerable<int> AvailableLevels
        {
            get
            {
                if (_indoorEnabled)
                    return _availableLevels;
                else
                {
                    return new int[0];
                }
            }
        }

        public override long CachedDataSize => _manager.CachedDataSize;

        public override void ClearCachedData()
        {
            _manager.ClearCachedData();
        }

        /// <summary>
        /// Accepts zoom levels from the map's MinZoom up to the last scale index, both ends
        /// included.
        /// </summary>
        protected override bool CanHandleZoomlevel(EvletroMapSettings mapSettings, float zoomlevel)
        {
            return zoomlevel >= mapSettings.MinZoom && zoomlevel <= MaxSupportedZoomlevel(mapSettings);
        }

        protected override int MaxSupportedZoomlevel(EvletroMapSettings mapSettings)
        {
            // Scales are indexed from zero, so a coordinate system with 20 scales supports zoom
            // levels up to 19.
            return mapSettings.Crs.Scales.Count - 1;
        }

        protected override bool ContainsPoint(double x, double y, double z, EvletroMapSettings mapSettings)
        {
            // The z coordinate is truncated to a whole level, so 1.7 is checked as level 1.
            return mapSettings.ContainsPoint(x, y, (int)z);
        }

        protected override void DrawObjects(EvletroMapDrawingContext context)
        {
            // Without styles nothing can be drawn. This call starts a load only if none is
            // pending, and the continuation's SetNeedsUpdate brings back a frame once the load
            // succeeds.
            if (_styles == null)
            {
                LoadStyleConfig();
                return;
            }

            // Only batches the load handler has prepared are drawn. The array is built so the
            // three passes below walk the same snapshot once each.
            var gisObjects = _manager.GisObjectsForDrawingContext(context).Where(arg => arg.ReadyToDraw).ToArray();
            // The background is drawn before the captions so that captions end up on top of the
            // map objects.
            DrawBackground(gisObjects, context);
            DrawCaptions(gisObjects, context);
            var availableLevels = EvletroGisObjects.AvailableLevelsInRect(gisObjects, context.WorldRect);
            // The same list instance is returned by AvailableLevels and handed to the event, so
            // replacing its contents is done under a lock.
            lock (_availableLevels)
            {
                // The check is order-sensitive. The event fires only when the fresh result differs
                // from the stored sorted list, and it receives the stored list itself.
                if (!(availableLevels).SequenceEqual(_availableLevels))
                {
                    _availableLevels.Clear();
                    _availableLevels.AddRange(availableLevels.OrderBy(arg => arg));
                    FireAvailableLevelsEvent(this,
                        new AvailableLevelsChangedEventArgs(_availableLevels));
                }
            }
        }

        private void DrawCaptions(IEnumerable<EvletroGisObjects> gisObjects, EvletroMapDrawingContext context)
        {
            _captionHelper.Reset();
            _captionHelper.DrawCaptions(gisObjects, context, _styles, _paints, ShouldDraw);
        }

        /// <summary>
        /// Each batch is drawn in its own coordinate frame with its own clip. Level 0 is always
        /// drawn first. For any other level, a tint is laid over the ground level and the current
        /// level is drawn above it. context.Level ends with its original value in both branches.
        /// </summary>
        private void DrawBackground(IEnumerable<EvletroGisObjects> gisObjects, EvletroMapDrawingContext context)
        {
            // Centre of the render area in pixels, used as the pivot for both rotation and scale.
            var cx = (float) (context.RenderSize.Width / 2.0);
            var cy = (float) (context.RenderSize.Height / 2.0);
            // Scale for the current zoom, adjusted for the device's point-to-pixel ratio.
            var adjustedScale = (float) EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel,
                context.PointPixelRatio);

            int originalLevel = context.Level;

            foreach (var objects in gisObjects)
            {
                // Restores the matrix and clip after each batch so that one batch's clip never
                // limits the next.
                using (new SKAutoCanvasRestore(context.Canvas))
                {
                    // Converts the batch's layer rectangle to world coordinates and then to
                    // viewport coordinates. Its corner and size position the drawing.
                    var rect = objects.Coord.LayerRect();
                    rect = context.Geometry.LayerToWorld(rect);
                    rect = context.Geometry.WorldToViewport(rect);

                    // With PostConcat each new matrix applies after the previous ones. Points are
                    // first moved to the batch's corner, then rotated about the viewport centre,
                    // then scaled about it.
                    var transformation = SKMatrix.MakeIdentity();
                    SKMatrix.PostConcat(ref transformation,
                        SKMatrix.MakeTranslation((float) rect.Left, (float) rect.Top));
                    SKMatrix.PostConcat(ref transformation, SKMatrix.MakeRotation(context.Rotation, cx, cy));
                    SKMatrix.PostConcat(ref transformation, SKMatrix.MakeScale(adjustedScale, adjustedScale, cx, cy));
                    context.Canvas.SetMatrix(transformation);
                    // The clip is given in the batch's local coordinates, so it follows the
                    // rotation and scale and cuts drawing at the batch's edges.
                    context.Canvas.ClipRect(SKRect.Create(0, 0, (float) rect.Width, (float) rect.Height));

                    // Ground-level objects are drawn for every level, as the base layer.
                    context.Level = 0;
                    IterateDrawingOrder(objects,
                        context,
                        DrawArea,
                        DrawLine,
                        DrawPoint);

                    if (originalLevel != 0)
                    {
                        context.Level = originalLevel;
                        // Fills the whole clipped batch with the black or white wash so the ground
                        // level shows through dimmed beneath the current level.
                        context.Canvas.DrawPaint(originalLevel < 0 ? _underGroundPaint : _overGroundPaint);
                        IterateDrawingOrder(objects,
                            context,
                            DrawArea,
                            DrawLine,
                            DrawPoint);
                    }
                }
            }
        }

        /// <summary>
        /// These delegates let the static IterateDrawingOrder call back into the instance drawing
        /// methods.
        /// </summary>
        private delegate void DrawAreaAction(EvletroGisArea area, int drawClass, EvletroMapDrawingContext context);

        private delegate void DrawLineAction(EvletroGisLine line, int drawClass, bool drawBorder,
            EvletroMapDrawingContext context);

        private delegate void DrawPointAction(EvletroGisPoint point, int drawClass, EvletroMapDrawingContext context);

        /// <summary>
        /// Merges areas and lines into one sequence ordered by SortKey, with ties going to the
        /// area. A run of consecutive lines first gets its border pass. Its fill pass is drawn
        /// before the next area, so the fills cover the borders where lines meet. For example,
        /// lines with keys 1 and 2 followed by an area with key 3 give: border L0, border L1, fill
        /// L0, fill L1, area. Points come last.
        /// </summary>
        private static void IterateDrawingOrder(EvletroGisObjects objects, EvletroMapDrawingContext context,
            DrawAreaAction drawArea, DrawLineAction drawLine, DrawPointAction drawPoint)
        {
            var areaIndex = 0;
            var areaCount = objects.Areas.Count;

            var lineIndex = 0;
            var lineCount = objects.Lines.Count;
            // int.MaxValue is the marker for "no run of bordered lines waiting for fills".
            var redrawLineIndex = int.MaxValue;

            // Only the first line of a run records its index, so the fill pass later starts at the
            // beginning of the run.
            Action triggerRedrawIfNeeded = () =>
            {
                if (redrawLineIndex == int.MaxValue)
                {
                    redrawLineIndex = lineIndex;
                }
            };

            while (areaIndex < areaCount || lineIndex < lineCount)
            {
                // An exhausted list yields null with sort key long.MaxValue, so the other list
                // always wins the comparison.
                var area = areaIndex < areaCount ? objects.Areas[areaIndex] : null;
                var line = lineIndex < lineCount ? objects.Lines[lineIndex] : null;

                var areaSortKey = area == null ? long.MaxValue : area.SortKey;
                var lineSortKey = line == null ? long.MaxValue : line.SortKey;

                if (areaSortKey <= lineSortKey)
                {
                    // draw previously skipped lines above _some_ areas
                    if (redrawLineIndex != int.MaxValue)
                    {
                        // Fills lines from the start of the run up to lineIndex, bounded by the
                        // end of the list.
                        while (redrawLineIndex <= lineIndex && redrawLineIndex < lineCount)
                        {
                            var redrawLine = objects.Lines[redrawLineIndex];
                            drawLine(redrawLine, redrawLine.DrawClass, false, context);
                            redrawLineIndex++;
                        }

                        redrawLineIndex = int.MaxValue;
                    }

                    drawArea(area, area.DrawClass, context);
                    areaIndex++;
                }
                else if (lineSortKey < areaSortKey)
                {
                    triggerRedrawIfNeeded();
                    // This is the border pass. The matching fill pass is the pending redraw
                    // started above.
                    drawLine(line, line.DrawClass, true, context);
                    lineIndex++;
                }
            }

            // Flushes the fills of a run that ends the list, because no later area triggers them.
            if (redrawLineIndex != int.MaxValue)
            {
                while (redrawLineIndex <= lineIndex && redrawLineIndex < lineCount)
                {
                    var redrawLine = objects.Lines[redrawLineIndex];
                    drawLine(redrawLine, redrawLine.DrawClass, false, context);
                    redrawLineIndex++;
                }

                redrawLineIndex = int.MaxValue;
            }

            // Points are drawn after every area and line, so they sit on top in list order.
            foreach (var point in objects.Points)
            {
                drawPoint(point, point.DrawClass, context);
            }
        }

        /// <summary>
        /// Fills the area's prepared path and then outlines it. The stroke width is recomputed on
        /// every draw so that it tracks the zoom. The paints belong to the object's UserInfo and
        /// are changed in place.
        /// </summary>
        private void DrawArea(EvletroGisArea area, int drawClass, EvletroMapDrawingContext context)
        {
            var info = area.UserInfo;

            if (!ShouldDraw(area, context))
                return;

            var path = info.LayerPath;
            if (path == null) return;
            if (info.FillPaint != null)
            {
                context.Canvas.DrawPath(path, info.FillPaint);
            }

            if (info.StrokePaint != null)
            {
                info.StrokePaint.StrokeWidth = WidthForWidthValue(info.Style.LineWidth, context);
                context.Canvas.DrawPath(path, info.StrokePaint);
            }
        }

        /// <summary>
        /// Places markers along the first segment of the path only. A direction of 1 walks it from
        /// the first point. A direction of 0 or -1 walks it from the last point backwards. The step
        /// vector has length 2*width, and markers are spaced three steps apart. For example, a
        /// 60-pixel segment with width 2 gives a step of 4 and 60/12 = 5, so markers i = 0 to 5 are
        /// drawn. For two-way lines, even markers point against the walk and odd markers point
        /// along it.
        /// </summary>
        private void DrawArrows(SKPath path, int direction, float width, SKPaint paint, EvletroMapDrawingContext context)
        {
            // Reading the neighbouring point at idx + increaser requires the path to have at least
            // two points.
            var idx = direction <= 0 ? path.PointCount - 1 : 0;
            var increaser = direction <= 0 ? -1 : 1;
            var a = path.Points[idx].X;
            var b = path.Points[idx].Y;
            double x = path.Points[idx + increaser].X - path.Points[idx].X;
            double y = path.Points[idx + increaser].Y - path.Points[idx].Y;
            var length = Math.Sqrt(x * x + y * y);
            x = x / length * width * 2;
            y = y / length * width * 2;
            var xylength = Math.Sqrt(x * x + y * y);
            // (x2, y2) is the step vector rotated by 90 degrees, used for the half-width of each
            // arrowhead.
            var x2 = -y;
            var y2 = x;

            var subPath = new SKPath();
            var loopCount = (int) (length / (xylength * 3));
            for (var i = 0; i <= loopCount; i++)
            {
                // The single path object is emptied and reused for each marker.
                subPath.Rewind();
                if (direction == 0 && i % 2 == 0)
                {
                    subPath.MoveTo(a, b);
                    subPath.LineTo((float) (a + x + x2), (float) (b + y + y2));
                    subPath.LineTo((float) (a + x - x2), (float) (b + y - y2));
                    subPath.LineTo(a, b);
                    subPath.LineTo((float) (a + 2 * x), (float) (b + 2 * y));
                    context.Canvas.DrawLine((float) (a + .5 * x), (float) (b + .5 * y), (float) (a + 2 * x),
                        (float) (b + 2 * y), _arrowPaint);
                }

                if (direction != 0 || i % 2 != 0)
                {
                    subPath.MoveTo((float) (a + x), (float) (b + y));
                    subPath.LineTo((float) (a + x2), (float) (b + y2));
                    subPath.LineTo((float) (a - x2), (float) (b - y2));
                    subPath.LineTo((float) (a + x), (float) (b + y));
                    context.Canvas.DrawLine((float) (a + .5 * x), (float) (b + .5 * y), (float) (a - x),
                        (float) (b - y), _arrowPaint);
                }

                context.Canvas.DrawPath(subPath, _arrowPaint);
                // Advances three step lengths to the position of the next marker.
                a += (float) (x * 3);
                b += (float) (y * 3);
            }
        }

        /// <summary>
        /// Draws either the border pass or the fill pass of a line. Lines whose geometry is a point
        /// are drawn as icons instead. Draw classes 45 and 46 get a colour gradient between their
        /// levels, and class 46 also gets direction markers. The fill paint's effect and shader are
        /// cleared at the end because the same paint is used on later draws.
        /// </summary>
        private void DrawLine(EvletroGisLine line, int drawClass, bool drawBorder, EvletroMapDrawingContext context)
        {
            var info = line.UserInfo;

            if (!ShouldDraw(line, context))
                return;

            var style = info.Style as EvletroGisLineStyle;
            var paint = info.FillPaint;
            if (paint == null) return;

            if (line.Geometry.Type == EvletroGisGeometry.GeometryType.Point)
            {
                DrawIcon(line, context);
                return;
            }

            if (drawBorder)
            {
                var borderPaint = info.StrokePaint;
                if (borderPaint == null)
                {
                    return;
                }

                // The border stroke is the line width plus the border width, both converted to
                // pixels, so the border shows on each side of the fill drawn later.
                borderPaint.StrokeWidth = WidthForWidthValue(style.LineWidth, context) +
                                          WidthForWidthValue(style.LineWidthBorder, context);
                context.Canvas.DrawPath(info.LayerPath, borderPaint);
            }
            else
            {
                var width = WidthForWidthValue(style.LineWidth, context);
                paint.StrokeWidth = width;

                // A dashed line is first drawn solid in the style colour. The dash effect set
                // afterwards then applies to the draw further below. The paint's own colour is
                // restored in between.
                if (style.Dash.On > 0)
                {
                    var orgColor = paint.Color;
                    paint.Color = new SKColor(style.Color.Signature.ARGB);
                    context.Canvas.DrawPath(info.LayerPath, paint);
                    paint.Color = orgColor;

                    if (drawClass != 46)
                    {
                        if (info.PathEffect == null)
                        {
                            // The intervals scale with the width at the time the effect is
                            // created. For example, On 2 and Off 1 at width 3 give intervals of 6
                            // and 3. The effect is cached on the info and reused on later draws.
                            var intervals = new float[]
                            {
                                (float) Math.Round(style.Dash.On * width),
                                (float) Math.Round(style.Dash.Off * width)
                            };
                            info.PathEffect = SKPathEffect.CreateDash(intervals, 0.0f);
                        }

                        paint.PathEffect = info.PathEffect;
                    }
                }
            }

            // The gradient runs from the path's first point to its last. When viewed from the
            // start level, the end turns black if the line leads down and transparent if it leads
            // up. When viewed from the end level, the start turns black if the line comes from
            // below. Reversed geometry swaps both colours.
            if (drawClass == 46 || drawClass == 45)
            {
                SKColor[] colors = new[] {paint.Color, paint.Color};
                bool isReversed = (line.Geometry as LineString).IsReversed;
                if (context.Level == line.Level && line.EndNiveau < context.Level)
                    colors[1] = SKColors.Black;
                else if (context.Level == line.Level && line.EndNiveau > context.Level)
                    colors[1] = SKColors.Transparent;
                else if (context.Level == line.EndNiveau && line.Level < context.Level)
                    colors[0] = SKColors.Black;
                else if (context.Level == line.EndNiveau && line.Level > context.Level)
                    colors[1] = paint.Color;
                if (isReversed)
                    Array.Reverse(colors);
                paint.Shader = SKShader.CreateLinearGradient(info.LayerPath.Points[0], info.LayerPath.LastPoint,
                    colors, null, SKShaderTileMode.Clamp);
            }

            context.Canvas.DrawPath(info.LayerPath, paint);

            if (drawClass == 46)
            {
                bool isReversed = (line.Geometry as LineString).IsReversed;
                // A direction counts as not allowed only when both its own directional value and
                // the general Allowed value are zero. isReversed swaps which directional value
                // belongs to the path's walk order.
                bool normalAllowed = !((!isReversed ? line.AllowedForward : line.AllowedBackward) == 0 &&
                                       line.Allowed == 0);
                bool reversedAllowed = !(line.Allowed == 0 &&
                                         (isReversed ? line.AllowedForward : line.AllowedBackward) == 0);
                var direction = 1; //1-Way
                // Both directions allowed gives 0, only the reversed direction gives -1, and any
                // other case, including neither, gives 1.
                if (reversedAllowed & normalAllowed)
                    direction = 0; //2-Way
                else if (reversedAllowed)
                    direction = -1; //1-Way Reversed
                DrawArrows(info.LayerPath, direction, style.LineWidth.Width, info.StrokePaint, context);
            }


            paint.PathEffect = null;
            paint.Shader = null;
        }

        /// <summary>
        /// Draw class 8 is drawn as a circle in screen space, highlighted when its name matches a
        /// beacon of the last determined position. Every other point is drawn as its icon.
        /// </summary>
        private void DrawPoint(EvletroGisPoint point, int drawClass, EvletroMapDrawingContext context)
        {
            if (!ShouldDraw(point, context))
                return;

            if (point.Level != context.Level)
                return;

            if (!context.WorldRect.Contains(point.Center))
                return;

            if (point.DrawClass == 8)
            {
                var info = point.UserInfo;
                // The circle paints are created on first draw and stored on the point's info for
                // reuse.
                if (info.FillPaint == null)
                {
                    info.FillPaint = new SKPaint {Color = SKColors.DarkBlue, Style = SKPaintStyle.Fill};
                    info.StrokePaint = new SKPaint
                        {Color = SKColors.LightBlue, Style = SKPaintStyle.Stroke, StrokeWidth = 2.0f};
                }

                using (new SKAutoCanvasRestore(context.Canvas))
                {
                    // Drawing with an identity matrix in viewport coordinates keeps the circle
                    // round and sized in screen pixels whatever the map rotation and scale are.
                    context.Canvas.ResetMatrix();
                    var x = point.Center.X;
                    var y = point.Center.Y;
                    context.Geometry.WorldToViewport(ref x, ref y, true, true);

                    // check if beacon id of point is in last determined position
                    bool isLastBeacon = false;
                    var positionData = EvletroLocationManager.LastDeterminedPosition?.PositionSourceData;
                    if (point.Name != null && positionData != null &&
                        positionData.TryGetValue("BeaconIDs", out var beaconIDs))
                    {
                        // The value is cast to a list of strings. The part of each entry before
                        // its first ';' is compared with the lowercased point name. For example,
                        // "abc;12" matches the name "ABC", but "ABC;12" does not, because the
                        // entry itself is not lowercased.
                        foreach (var BeaconID in (List<string>) beaconIDs)
                        {
                            var id = BeaconID;
                            if (BeaconID.Contains(";"))
                            {
                                id = BeaconID.Substring(0, BeaconID.IndexOf(";"));
                            }

                            if (id.Equals(point.Name.ToLower()))
                            {
                                isLastBeacon = true;
                                break;
                            }
                        }
                    }


                    if (isLastBeacon)
                    {
                        info.FillPaint.Color = SKColors.GreenYellow;
                        info.StrokePaint.Color = SKColors.DarkBlue;
                    }

                    // At least 5 units, scaled by the pixel ratio. If one meter is 3 pixels and
                    // the ratio is 2, the radius is max(3, 5) * 2 = 10.
                    var radius = Math.Max(context.Geometry.MetersToPixel(1), 5);
                    radius *= context.PointPixelRatio;
                    context.Canvas.DrawCircle((float) x, (float) y, radius, info.FillPaint);
                    context.Canvas.DrawCircle((float) x, (float) y, radius, info.StrokePaint);
                    // The default colours are restored after every draw so that a highlight does
                    // not carry into the next frame.
                    info.FillPaint.Color = SKColors.DarkBlue;
                    info.StrokePaint.Color = SKColors.LightBlue;
                }
            }
            else
            {
                DrawIcon(point, context);
            }
        }

        /// <summary>
        /// A point's own bitmap name takes precedence over its style's icon name. An icon not yet
        /// in the cache starts a download and is skipped for this frame. LoadIcon does not request
        /// a redraw, so the icon shows on a later frame. A null cache entry or an empty path draws
        /// nothing.
        /// </summary>
        private void DrawIcon(EvletroGisObject obj, EvletroMapDrawingContext context)
        {
            var info = obj.UserInfo;

            string iconName = null;
            if (obj is EvletroGisPoint)
                iconName = (obj as EvletroGisPoint).BitmapName;
            if (iconName == null)
                iconName = info.Style.IconName;

            if (iconName == null)
                return;

            if (!_icons.TryGetValue(iconName, out var bitmap))
            {
                LoadIcon(iconName);
                return;
            }

            if (bitmap == null || info.LayerPath == null || info.LayerPath.IsEmpty)
                return;

            var width = (float) info.Style.IconSize.X;
            var height = (float) info.Style.IconSize.Y;
            using (new SKAutoCanvasRestore(context.Canvas))
            {
                var point = info.LayerPath.GetPoint(0);
                var dest = SKRect.Create(0, 0, width, height);
                // The icon's top-left corner sits on the first point of the layer path. The
                // counter-rotation about the icon centre keeps it upright while the map is
                // rotated.
                context.Canvas.Translate(point.X, point.Y);
                context.Canvas.RotateRadians(-context.Rotation, width / 2f, height / 2f);
                context.Canvas.DrawImage(bitmap, dest);
            }
        }

        private void LoadIcon(String iconName)
        {
            if (String.IsNullOrEmpty(iconName))
            {
                return;
            }

            if (_icons.ContainsKey(iconName))
                return;
            // The null placeholder is inserted before the request, so draws that arrive during the
            // download return at the ContainsKey check and do not start the same download again.
            _icons.GetOrAdd(iconName, (SKImage) null);
            var handler = new HttpClientHandler
            {
                AutomaticDecompression = System.Net.DecompressionMethods.Deflate |
                                         System.Net.DecompressionMethods.GZip
            };
            var client = new HttpClient(handler);
            {
                string url =
                    $"{_manager.Configuration.MapUrl}?REQUEST=Image&PURPOSE=Wms.Wfs.MapApplet&FILE={iconName}&DPI=288&OUTPUTFORMAT=image/png,image/jpeg";
                try
                {
                    // The request runs asynchronously. Network and decoding errors surface through
                    // arg.Result inside the continuation, where they are logged and the
                    // placeholder stays null. The client is disposed in the continuation's finally
                    // block once the request has finished.
                    client.GetStreamAsync(url).ContinueWith(arg =>
                    {
                        try
                        {
                            var bitmap = SKBitmap.Decode(arg.Result);
                            bitmap.SetImmutable();
                            var bitmapImage = SKImage.FromBitmap(bitmap);
                            // Store icons forever to avoid reloading constantly
                            _icons[iconName] = bitmapImage;
                        }
                        catch (Exception)
                        {
                            EvletroLogger.e("Error while decoding image in LoadIcon in EvletroSkiaGisBackend");
                        }
                        finally
                        {
                            client.Dispose();
                        }
                    });
                }
                catch (TaskCanceledException)
                {
                    client.Dispose();
                    EvletroLogger.e("HTTP TaskCanceledException in LoadIcon in EvletroSkiaGisBackend");
                }
                catch (Exception ex)
                {
                    client.Dispose();
                    EvletroLogger.e(
                        "Unknown error occured  in LoadIcon in EvletroSkiaGisBackend. Guessing http 4xx", ex);
                }
            }
        }

        /// <summary>
        /// Converts a style width to pixels. Meter widths go through the geometry's meter-to-pixel
        /// scale. Other widths are divided by the zoom's layer scale so they keep their size after
        /// the canvas scaling. For example, 3 divided by a scale of 2 is 1.5, which Math.Round
        /// turns into 2.
        /// </summary>
        private float WidthForWidthValue(EvletroGisStyle.LineWidthValues value, EvletroMapDrawingContext context)
        {
            if (value.Unit == EvletroGisStyle.WidthUnit.Meter)
            {
                value.Width = context.Geometry.MetersToPixel(value.Width);
            }
            else
            {
                value.Width /= EvletroMapGeometryHelper.LayerSpecificScale(context.Zoomlevel, 1.0f);
            }

            return (float) Math.Round(value.Width);
        }

        /// <summary>
        /// Filters every object before drawing. It rejects an object with no style, a map scale
        /// outside the style's range, or a bounding box outside the visible world rectangle. It
        /// then applies the level and blacklist rules for each kind. Any other kind of object
        /// passes.
        /// </summary>
        private bool ShouldDraw(EvletroGisObject gisObject, EvletroMapDrawingContext context)
        {
            var info = gisObject.UserInfo;
            if (info.Style == null)
                return false;

            if (context.MapScale > info.Style.Scale.Max || context.MapScale < info.Style.Scale.Min)
                return false;

            if (!context.WorldRect.ContainsOrIntersects(gisObject.BoundixBox))
                return false;

            if (gisObject is EvletroGisArea area)
            {
                if (area.Level != context.Level)
                    return false;

                if (DrawClassBlackList.Areas.IsDrawClassSet(area.DrawClass))
                    return false;

                return true;
            }

            if (gisObject is EvletroGisLine line)
            {
                if (DrawClassBlackList.Lines.IsDrawClassSet(line.DrawClass))
                    return false;

                // A line with an end level other than int.MaxValue spans levels and is drawn on
                // each level between its start and end levels in either order. For example, start
                // 3 and end 1 cover levels 1 to 3.
                if (line.EndNiveau != Int32.MaxValue)
                {
                    var min = Math.Min(line.StartNiveau, line.EndNiveau);
                    var max = Math.Max(line.StartNiveau, line.EndNiveau);
                    return context.Level <= max && context.Level >= min;
                }

                else return line.Level == context.Level;
            }

            if (gisObject is EvletroGisPoint point)
            {
                if (point.Level != context.Level)
                    return false;

                if (DrawClassBlackList.Points.IsDrawClassSet(point.DrawClass))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// On success the continuation stores the styles, builds the paints, clears the flag and
        /// requests a redraw. arg.Result throws for a faulted task, so a failed download is logged
        /// by the inner catch. The outer handlers only see exceptions thrown while the load is
        /// being started.
        /// </summary>
        private void LoadStyleConfig()
        {
            // The flag stops overlapping requests from repeated draws. A null result clears the
            // flag, so a later draw starts a new load.
            if (_styles != null || _isLoadingStyleConfig)
            {
                return;
            }

            _isLoadingStyleConfig = true;
            try
            {
                _manager.LoadGisStyles().ContinueWith(arg =>
                {
                    if (arg.IsCanceled)
                    {
                        _isLoadingStyleConfig = false;
                        return;
                    }

                    try
                    {
                        _styles = arg.Result;
                        if (_styles == null)
                        {
                            _isLoadingStyleConfig = false;
                            return;
                        }

                        _paints = new EvletroSkiaGisPaints(_styles);
                        _isLoadingStyleConfig = false;
                        SetNeedsUpdate();
                    }
                    catch (Exception ex)
                    {
                        EvletroLogger.e("Failed parsing style config", ex);
                        _isLoadingStyleConfig = false;
                    }
                });
            }
            catch (TaskCanceledException)
            {
                _isLoadingStyleConfig = false;
                EvletroLogger.e("HTTP TaskCanceledException in LoadStyleConfig in EvletroSkiaGisBackend");
            }
            catch (Exception ex)
            {
                _isLoadingStyleConfig = false;
                EvletroLogger.e(
                    "Unknown error occured  in LoadStyleConfig in EvletroSkiaGisBackend. Guessing http 4xx", ex);
            }
        }

        private void SetupBlacklist()
        {
            // Areas of draw class 84 are hidden by default. Callers can change the public
            // DrawClassBlackList afterwards.
            DrawClassBlackList.Areas.SetDrawClass(84);
        }

        /// <summary>
        /// Null falls back to the configuration given at construction, and a configuration equal to
        /// the current one changes nothing. Clearing _styles makes the next DrawObjects start a new
        /// style load. _paints stays as it is until that load replaces it.
        /// </summary>
        public void UpdateConfig(EvletroGisObjectManagerConfiguration gisConfig)
        {
            var config = gisConfig ?? _defaultConfig;
            if (config == _manager.Configuration)
                return;
            _manager.UpdateConfig(config);
            _styles = null;
        }
    }

    /// <summary>
    /// Pairs a bitmap with the zoom level recorded for it.
    /// </summary>
    public class GisObjectsUserInfo
    {
        public SKBitmap bitmap;
        public float renderedZoomlevel;
    }
}
