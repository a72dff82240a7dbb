// Stand-in for SkiaSharp.Views.Forms.SKCanvasView: a Xamarin.Forms view painted in software on a
// real SkiaSharp surface (see SurfaceRenderer); touches reach it through OnTouch.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKCanvasView : View
    {
        private readonly SurfaceRenderer _renderer;

        public SKCanvasView()
        {
            _renderer = new SurfaceRenderer(this, (surface, info) => PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info)));
        }

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }

        public void InvalidateSurface() => _renderer.Invalidate();

        /// <summary>Hands a touch of the device's screen to the view, as its platform renderer does.</summary>
        public void OnTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
            {
                Touch?.Invoke(this, e);
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            InvalidateSurface();
        }
    }
}
