/*
 * Builds a map layer that draws a trip or a line's routes as stroked polylines, plus icon layers
 * for stops, origin, destination and via points and line names. Each constructor turns its input
 * into an array of RouteSegment entries. Each entry pairs an optional EvletroSkiaTiledPath and
 * paint with optional image layers. Drawing is split into two passes: DrawLineObjects strokes
 * every segment's path and DrawObjects draws the icons, so the map can put all lines below all
 * icons. HitTest and Sublayers look only at the image layers, and the pins are chosen from
 * AppConfig's allowed pin usages while the layer is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using SkiaSharp;
using Xamarin.Forms;
using Point = Com.Evletro.Common.Util.Basic.Point;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaRouteLayer : EvletroSkiaMapLayer
    {
        /// <summary>
        /// When AppConfig has no colour for the partial trip's line mode or code, a fixed fallback
        /// colour is used.
        /// </summary>
        public EvletroSkiaRouteLayer(Trip trip) : this(trip, (pt) =>
             AppConfig.Instance.MotColors.TryGetValue(pt.Line.MotTypeOrCode, out var color)  ? color : new EvletroColor(0xFF000000))
        {}

        public EvletroSkiaRouteLayer(Trip trip, Func<PartialTrip, EvletroColor> colorForPartialTrip)
        {
            var partialTrips = trip.PartialTrips;
            var partialRoutes = partialTrips.Select(arg => arg.Route?.GetSubRoutes()).ToArray();
            // Each partial trip takes as many slots as it has sub-routes, but at least one,
            // because RouteSegmentsForPartialTrip yields a single pin-only segment when there are
            // none; e.g. sub-route counts 3, none and 2 give 3 + 1 + 2 = 6 slots.
            var numRouteComponents = partialRoutes.Select(arg => Math.Max(1, arg?.Count ?? 0)).Sum();
            _routeMapping = new RouteSegment[numRouteComponents];

            // One new IImageHelperUtils instance is fetched here and passed to every icon lookup
            // for this trip.
            var imageUtils = DependencyService.Get<IImageHelperUtils>(DependencyFetchTarget.NewInstance);
            int newMapping = 0;

            int numParts = trip.PartialTripCount;
            int lastPart = numParts - 1;

            for (int i = 0; i < numParts; i++)
            {
                var pt = partialTrips[i];
                var routes = partialRoutes[i];
                var color = colorForPartialTrip(pt);
                // i and lastPart let the helper decide which segments carry the origin, via and
                // destination pins.
                var mappings = RouteSegmentsForPartialTrip(trip, pt, routes, color, i, lastPart, imageUtils);
                foreach (var routeInfo in mappings)
                {
                    if (routeInfo != null)
                    {
                        _routeMapping[newMapping++] = routeInfo;
                    }
                }
            }
        }

        /// <summary>
        /// Builds segments for a line's routes, all stroked with one shared paint, plus an optional
        /// extra segment that holds one icon layer per stop.
        /// </summary>
        public EvletroSkiaRouteLayer(List<Route> routes, 
            Line line, 
            List<Odv> stops, 
            EvletroColor lineColor,
            Action<EvletroSkiaOdvLayer> layerCustomizer = null)
        {
            var linePaint = CreatePaintWithColor(lineColor.ARGB);
            var imageUtils = DependencyService.Get<IImageHelperUtils>(DependencyFetchTarget.NewInstance);

            // one mapping for each route, and the stop layer
            var numMappings = stops != null ? routes.Count + 1 : routes.Count;
            _routeMapping = new RouteSegment[numMappings];

            // create path segments for each route
            for (int i = 0; i < routes.Count; i++)
            {
                var route = routes[i];
                _routeMapping[i] = new RouteSegment(CreatePathFromRoute(route), linePaint);
            }

            // create layer with pins/dots for stops
            if (stops != null)
            {
                var stopLayers = new EvletroSkiaImageLayer[stops.Count];
                for (int i = 0; i < stops.Count; i++)
                {
                    var stop = CreateLayerForOdv(stops[i], line, imageUtils);
                    // The customizer runs on each stop layer before it is stored, so callers can
                    // adjust stop icons.
                    layerCustomizer?.Invoke(stop);
                    stopLayers[i] = stop;
                }
                // The stop segment has no path, only image layers, and it takes the last slot of
                // the array.
                var stopsSegment = new RouteSegment(null, linePaint, stopLayers);
                _routeMapping[_routeMapping.Length - 1] = stopsSegment;
            }
        }

        /// <summary>
        /// Segments in drawing order, filled once by a constructor and then read by the draw,
        /// hit-test and sublayer methods.
        /// </summary>
        private RouteSegment[] _routeMapping;

        /// <summary>
        /// First pass: strokes each segment's path in array order, before any icons are drawn.
        /// </summary>
        public override void DrawLineObjects(EvletroMapDrawingContext context)
        {
            for (int i = 0; i < _routeMapping.Length; i++)
            {
                _routeMapping[i].DrawRoute(context);
            }
        }

        public override void DrawObjects(EvletroMapDrawingContext context)
        {
            for (int i = 0; i < _routeMapping.Length; i++)
            {
                _routeMapping[i].DrawImages(context);
            }
        }
        /// <summary>
        /// Only icon layers are hit-tested, so route paths never produce a hit. Null icon layers,
        /// which the create methods return when no icon name is found, are skipped. Every hit from
        /// each icon layer is passed through in segment order.
        /// </summary>
        public override IEnumerable<IEvletroSkiaMapLayer> HitTest(
            IEvletroMapView mapView,
            Point p,
            int toleranceMeters,
            EvletroMapSimpleGeometryHelper geometry)
        {
            foreach (var rm in _routeMapping)
            {
                if (rm.ImageLayers == null)
                {
                    continue;
                }
                foreach (var isl in rm.ImageLayers)
                {
                    if (isl == null)
                    {
                        continue;
                    }
                    foreach (var ld in isl.HitTest(mapView, p, toleranceMeters, geometry))
                    {
                        yield return ld;
                    }
                }
            }
        }

        /// <summary>
        /// Yields the icon layers of every segment as they are stored, without the null filter that
        /// HitTest applies.
        /// </summary>
        public IEnumerable<IEvletroSkiaMapLayer> Sublayers()
        {
            foreach (var rm in _routeMapping)
            {
                if (rm.ImageLayers == null)
                {
                    continue;
                }
                foreach (var isl in rm.ImageLayers)
                {
                    yield return isl;
                }
            }
        }

        /// <summary>
        /// With a line, every stop gets the line's icon; without one, each stop uses its own icon.
        /// Returns null when no icon name is found.
        /// </summary>
        private static EvletroSkiaOdvLayer CreateLayerForOdv(
            Odv odv, Line line, IImageHelperUtils imageUtils)
        {
            string iconName = null;
            if (line != null)
            {
                iconName = EvletroMapIconHelper.DefaultImpl.IconNameForLine(line, imageUtils, "");
            }
            else
            {
                iconName = EvletroMapIconHelper.DefaultImpl.IconNameForOdv(odv, imageUtils);
            }
            if (iconName == null)
            {
                return null;
            }
            var icon = EvletroMapIconHelper.DefaultImpl.ImageForFileName(iconName, imageUtils);
            return new EvletroSkiaOdvLayer(odv, icon, EvletroMapIconHelper.DefaultImpl.SizeForIcon(iconName), false);
        }

        /// <summary>
        /// Yields the segments for partial trip i out of lastIndex + 1. There is one segment per
        /// sub-route, or exactly one pin-only segment when there are no sub-routes, which matches
        /// the slot count the trip constructor reserves. Origin pins go on the first sub-route, and
        /// the destination pin goes only on the last sub-route of the last partial trip.
        /// </summary>
        private static IEnumerable<RouteSegment> RouteSegmentsForPartialTrip(
            Trip trip,
            PartialTrip pt,
            List<Route> routes,
            EvletroColor routeColor,
            int i,
            int lastIndex,
            IImageHelperUtils imageUtils)
        {
            List<AppConfig.MapPinUsages> allowedUsages = AppConfig.Instance.Map_PinUsages;

            // Without route geometry only pins are drawn. The origin pin is always added, using
            // the Origin pin icon for the first partial trip when that usage is allowed. The last
            // partial trip also gets the destination pin.
            if (routes == null || routes.Count == 0)
            {
                List<EvletroSkiaImageLayer> ls;
                AppConfig.MapPinUsages? usage = null;
                if (i == 0 && allowedUsages?.Contains(AppConfig.MapPinUsages.Origin) == true)
                {
                    usage = AppConfig.MapPinUsages.Origin;
                }
                ls = new List<EvletroSkiaImageLayer>(2)
                {
                    CreateLayerForPartialTrip(pt, pt.Origin, usage, imageUtils)
                };
                if (i == lastIndex)
                {
                    AppConfig.MapPinUsages? usage2 = null;
                    if (i == lastIndex && allowedUsages?.Contains(AppConfig.MapPinUsages.Destination) == true)
                    {
                        usage2 = AppConfig.MapPinUsages.Destination;
                    }
                    ls.Add(CreateLayerForPartialTrip(pt, pt.Destination, usage2, imageUtils));
                }
                yield return new RouteSegment(null, null, ls);
                yield break;
            }

            // Each sub-route gets its own path and its own paint instance, so the dash effect that
            // DrawRoute sets on one segment leaves the others unchanged.
            for (int j = 0; j < routes.Count; j++)
            {
                var route = routes[j];
                var path = CreatePathFromRoute(route);
                var paint = CreatePaintWithColor(routeColor.ARGB);
                // icon stops
                var ls = new List<EvletroSkiaMapLayer>(2);
                if (j == 0)
                {
                    // Pin choice at a partial trip's start is Origin for the first partial trip,
                    // otherwise Via if the trip lists i in ViaIndices. With no allowed usage, the
                    // partial trip's own icon is used; e.g. i = 2 with ViaIndices containing 2 and
                    // Via allowed gives the icon name pin_via.
                    AppConfig.MapPinUsages? usage = null;
                    if (i == 0)
                    {
                        if (allowedUsages?.Contains(AppConfig.MapPinUsages.Origin) == true)
                        {
                            usage = AppConfig.MapPinUsages.Origin;
                        }
                    }
                    else if (trip.ViaIndices.Contains(i)
                             && allowedUsages?.Contains(AppConfig.MapPinUsages.Via) == true)
                    {
                        usage = AppConfig.MapPinUsages.Via;
                    }

                    ls.Add(CreateLayerForPartialTrip(pt, pt.Origin, usage, imageUtils));
                }
                if (i == lastIndex && j == routes.Count - 1)
                {
                    AppConfig.MapPinUsages? usage = null;
                    if (allowedUsages?.Contains(AppConfig.MapPinUsages.Destination) == true)
                    {
                        usage = AppConfig.MapPinUsages.Destination;
                    }
                    ls.Add(CreateLayerForPartialTrip(pt, pt.Destination, usage, imageUtils));
                }
                // The line-name label follows the last sub-route's path. It is added only for
                // public transport and only when AppConfig enables it.
                if (j == routes.Count - 1 && AppConfig.Instance.Map_ShowLineNameOnLineRoute && pt.IsPublicTransport)
                {
                    ls.Add(CreateLayerForPartialTripLineName(pt, path));
                }
                
                // The segment's level comes from the first route point, and individual-transport
                // segments are dashed while the map shows another level.
                yield return new RouteSegment(path, paint, ls)
                {
                    Level = route.Points[0].Level,
                    IsDashedOnOtherLevels = pt.IsIndividualTransport
                };
            }
        }

        /// <summary>
        /// Returns null when the partial trip or place is missing or when no icon name results. A
        /// pin usage overrides the partial trip's icon: its enum name is lowered and prefixed, so
        /// Destination gives pin_destination. The final flag is true here and false for stop icons.
        /// </summary>
        private static EvletroSkiaOdvLayer CreateLayerForPartialTrip(
            PartialTrip pt, 
            Odv odv, 
            AppConfig.MapPinUsages? pinUsage, 
            IImageHelperUtils imageUtils)
        {
            if (pt == null || odv == null)
            {
                return null;
            }

            string iconName = null;
            if (pinUsage != null)
            {
                iconName = "pin_" + pinUsage.Value.ToString().ToLower();
            }
            if (iconName == null)
            {
                iconName = EvletroMapIconHelper.DefaultImpl.IconNameForPartialTrip(pt, imageUtils);
            }
            if (iconName == null)
            {
                return null;
            }
            var icon = EvletroMapIconHelper.DefaultImpl.ImageForFileName(iconName, imageUtils);
            return new EvletroSkiaOdvLayer(odv, icon, EvletroMapIconHelper.DefaultImpl.SizeForIcon(iconName), true);
        }

        private static EvletroSkiaLineInfoLayer CreateLayerForPartialTripLineName(
            PartialTrip pt,
            Point[] path)
        {
            return new EvletroSkiaLineInfoLayer(pt, path);
        }

        private static Point[] CreatePathFromRoute(Route route)
        {
            return CreatePathFromRoute(route, 0, route.NumRoutePoints);
        }

        /// <summary>
        /// The array always has NumRoutePoints entries; only indices from firstIndex up to
        /// pointCount - 1 are filled, and the one-argument overload copies every point.
        /// </summary>
        private static Point[] CreatePathFromRoute(Route route, int firstIndex, int pointCount)
        {
            var path = new Point[route.NumRoutePoints];
            for (int i = firstIndex; i < pointCount; i++)
            {
                var p = route.Points[i];
                path[i] = new Point(p.X, p.Y);
            }
            return path;
        }

        /// <summary>
        /// Round-capped, round-joined stroke 5 units wide; EvletroSkiaTiledPath.Draw rescales the
        /// width per zoom level when it draws.
        /// </summary>
        private static SKPaint CreatePaintWithColor(uint color)
        {
            return new SKPaint()
            {
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 5f,
                StrokeCap = SKStrokeCap.Round,
                StrokeJoin = SKStrokeJoin.Round,
                Color = new SKColor(color)
            };
        }

        /// <summary>
        /// One drawable unit: an optional path with its paint, an optional set of icon layers, and
        /// the floor level that decides dashing.
        /// </summary>
        class RouteSegment
        {
            public EvletroSkiaTiledPath TiledPath;
            public SKPaint Paint;
            public int Level;
            public IEnumerable<EvletroSkiaMapLayer> ImageLayers;
            public bool IsDashedOnOtherLevels;

            public RouteSegment(Point[] worldPoints, SKPaint paint, IEnumerable<EvletroSkiaMapLayer> imageLayers)
            {
                TiledPath = new EvletroSkiaTiledPath(worldPoints);
                Paint = paint;
                ImageLayers = imageLayers;
                Level = 0;
                IsDashedOnOtherLevels = false;
            }

            /// <summary>
            /// Wraps a single image layer in a one-element array, or leaves ImageLayers null when
            /// none is given.
            /// </summary>
            public RouteSegment(Point[] worldPoints, SKPaint paint, EvletroSkiaImageLayer imageLayer = null) : this(
                worldPoints, paint, imageLayer != null 
                        ? new EvletroSkiaImageLayer[]{ imageLayer } 
                        : default(IEnumerable<EvletroSkiaMapLayer>))
            {
            }

            public void DrawImages(EvletroMapDrawingContext context)
            {
                if (ImageLayers == null)
                {
                    return;
                }
                foreach (var il in ImageLayers)
                {
                    il?.DrawObjects(context);
                }
            }

            /// <summary>
            /// For dashed segments the paint's effect is switched as the level changes. It is
            /// removed when the context shows this segment's level. A 6-on, 10-off dash is created
            /// when another level is shown and no effect is set yet, so the dash is not rebuilt
            /// every frame.
            /// </summary>
            public void DrawRoute(EvletroMapDrawingContext context)
            {
                if (IsDashedOnOtherLevels)
                {
                    if (context.Level == Level)
                    {
                        Paint.PathEffect = null;
                    }
                    else if (Paint.PathEffect == null)
                    {
                        Paint.PathEffect = SKPathEffect.CreateDash(new float[] {6f, 10f}, 0);
                    }
                }
                TiledPath.Draw(context, Paint);
            }
        }
    }
}
