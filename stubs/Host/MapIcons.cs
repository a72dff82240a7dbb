// Stand-in for the phone's eyes and finger on a map: the icons the app's map view draws on screen
// (the places it loaded around the viewport and its layers: vehicles, reports, routes' stops), each
// named by what it stands for, and a touch of the screen where one is drawn, passed to the map's
// platform renderer as a finger down and up, whose gesture detector hands the tap to the map.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.Views;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Skia;
using Xamarin.Forms.Platform.Android;

namespace Evletro.Stubs.Host
{
    static class MapIcons
    {
        static readonly ConditionalWeakTable<EvletroSkiaMapView, IVisualElementRenderer> renderers = new ConditionalWeakTable<EvletroSkiaMapView, IVisualElementRenderer>();

        /// <summary>The icons drawn on the map's screen area, with the touch that hits each.</summary>
        public static IEnumerable<(string text, Action tap)> On(EvletroSkiaMapView map)
        {
            var size = map.RenderSize;
            if (!map.Initialized || map.MapSettings == null || size.IsEmpty())
                yield break;
            // Where the map draws: the geometry of its drawing context for the current viewport.
            var geometry = new EvletroMapDrawingContext(map, map.Viewport, size, map.Zoomlevel, map.Rotation, map.Level, map.MapSettings, null, map.PointPixelRatio).Geometry;
            // A hit test whose tolerance spans the whole world names every icon once.
            const int everywhere = int.MaxValue / 4;
            var layers = (map.SurroundingPointsLoader?.HitTest(map, map.Center, everywhere, geometry) ?? Enumerable.Empty<IEvletroSkiaMapLayer>())
                .Concat(map.Layers().ToList().SelectMany(l => l.HitTest(map, map.Center, everywhere, geometry)));
            foreach (var layer in layers.OfType<EvletroSkiaImageLayer>().Distinct().ToList())
            {
                double x = layer.Center.X, y = layer.Center.Y;
                geometry.WorldToViewport(ref x, ref y, true, true);
                if (layer.Center.IsZero || x < 0 || y < 0 || x > size.Width || y > size.Height)
                    continue;
                string name = layer switch
                {
                    EvletroSkiaOdvLayer odv => odv.Odv.Name + " (" + odv.Odv.Type + ")",
                    VelocSkiaImageLayer veloc => veloc.Veloc.LineText + " " + veloc.Veloc.Direction + " (vehicle)",
                    EvletroSkiaMobileCommunityLayer report => report.Report.Content + " (report)",
                    _ => layer.GetType().Name,
                };
                float fx = (float)x, fy = (float)y;
                yield return ("[map: " + name + "]", () => Touch(map, fx, fy));
            }
        }

        /// <summary>A finger down and up at the point (device pixels of the map's area).</summary>
        static void Touch(EvletroSkiaMapView map, float x, float y)
        {
            var renderer = renderers.GetValue(map, m => Platform.CreateRendererWithContext(m, Android.App.Application.Context));
            long now = Environment.TickCount64;
            renderer.View.DispatchTouchEvent(MotionEvent.Obtain(now, now, MotionEventActions.Down, x, y, 0));
            renderer.View.DispatchTouchEvent(MotionEvent.Obtain(now, now + 50, MotionEventActions.Up, x, y, 0));
        }
    }
}
