// Stand-in for SkiaSharp.Views.Forms.SKGLView: there is no GPU here, so it paints like SKCanvasView
// on a real raster SkiaSharp surface and describes that surface as the render target; with
// HasRenderLoop it repaints every frame (16 ms) on the Xamarin.Forms timer.
using System;
using Xamarin.Forms;

namespace SkiaSharp.Views.Forms
{
    public class SKGLView : View
    {
        private readonly SurfaceRenderer _renderer;
        private bool _hasRenderLoop;

        public SKGLView()
        {
            _renderer = new SurfaceRenderer(this, (surface, info) =>
            {
                using (var target = new GRBackendRenderTarget(info.Width, info.Height, 0, 8, new GRGlFramebufferInfo(0, SKColorType.Rgba8888.ToGlSizedFormat())))
                {
                    PaintSurface?.Invoke(this, new SKPaintGLSurfaceEventArgs(surface, target));
                }
            });
        }

        public event EventHandler<SKPaintGLSurfaceEventArgs> PaintSurface;

        public event EventHandler<SKTouchEventArgs> Touch;

        public bool EnableTouchEvents { get; set; }

        public bool HasRenderLoop
        {
            get => _hasRenderLoop;
            set
            {
                if (value && !_hasRenderLoop)
                {
                    Device.StartTimer(TimeSpan.FromMilliseconds(16), () =>
                    {
                        InvalidateSurface();
                        return _hasRenderLoop;
                    });
                }
                _hasRenderLoop = value;
            }
        }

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
