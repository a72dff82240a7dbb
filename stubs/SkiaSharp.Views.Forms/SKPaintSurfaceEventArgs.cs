// Stand-in for SkiaSharp.Views.Forms.SKPaintSurfaceEventArgs and SKPaintGLSurfaceEventArgs: the
// surface to paint on and its description.
using System;

namespace SkiaSharp.Views.Forms
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }

        public SKImageInfo Info { get; }
    }

    /// <summary>
    /// Unlike SkiaSharp's SKPaintGLSurfaceEventArgs, this stub has no Origin or ColorType property.
    /// </summary>
    public class SKPaintGLSurfaceEventArgs : EventArgs
    {
        public SKPaintGLSurfaceEventArgs(SKSurface surface, GRBackendRenderTarget renderTarget)
        {
            Surface = surface;
            BackendRenderTarget = renderTarget;
        }

        public SKSurface Surface { get; }

        public GRBackendRenderTarget BackendRenderTarget { get; }
    }
}
