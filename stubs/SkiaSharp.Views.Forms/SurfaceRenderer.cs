// Stand-in for the platform renderers of SkiaSharp.Views.Forms (no published code): a view's
// invalidation is drawn on the Xamarin.Forms main thread (at once when no platform stand-in runs),
// once for any number of invalidations before it, on a raster SKSurface of the view's size in
// device pixels (size times the platform's scaling factor).
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    internal class SurfaceRenderer
    {
        private readonly View _view;
        private readonly Action<SKSurface, SKImageInfo> _paint;
        private readonly object _lock = new object();
        private bool _pending;

        public SurfaceRenderer(View view, Action<SKSurface, SKImageInfo> paint)
        {
            _view = view;
            _paint = paint;
        }

        public void Invalidate()
        {
            bool formsRunning;
            try
            {
                formsRunning = Device.PlatformServices != null;
            }
            catch (InvalidOperationException)
            {
                formsRunning = false;
            }
            if (!formsRunning)
            {
                Draw();
                return;
            }
            lock (_lock)
            {
                if (_pending)
                {
                    return;
                }
                _pending = true;
            }
            Device.BeginInvokeOnMainThread(Draw);
        }

        private void Draw()
        {
            lock (_lock)
            {
                _pending = false;
            }
            double scale = 1;
            try
            {
                scale = Device.Info.ScalingFactor;
            }
            catch (InvalidOperationException)
            {
            }
            int width = (int)Math.Round(_view.Width * scale);
            int height = (int)Math.Round(_view.Height * scale);
            // An unlaid-out or empty view has no surface to draw on.
            if (width <= 0 || height <= 0)
            {
                return;
            }
            var info = new SKImageInfo(width, height, SKImageInfo.PlatformColorType, SKAlphaType.Premul);
            using (var surface = SKSurface.Create(info))
            {
                _paint(surface, info);
                surface.Canvas.Flush();
            }
        }
    }
}
