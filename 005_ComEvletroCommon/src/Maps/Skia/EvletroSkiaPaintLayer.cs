/*
 * Draws a filled circle with a given paint and radius at a world point, with a wider highlight
 * circle behind it when highlighted.
 */
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
    public class EvletroSkiaPaintLayer : EvletroSkiaMapLayer
    {
        public SKPaint Paint;
        public Point Center;
        public float Radius;

        public EvletroSkiaPaintLayer(SKPaint paint, Point center, float radius = 15)
        {
            Paint = paint;
            Center = center;
            Radius = radius;
        }

        public override void DrawLineObjects(EvletroMapDrawingContext context)
        {
        }

        public override void DrawObjects(EvletroMapDrawingContext context)
        {
            // A missing paint or a zero center means nothing is drawn.
            if (Paint == null || Center.IsZero)
            {
                return;
            }
            var p = context.Geometry.WorldToViewport(Center);
            // Only points past the right or bottom edge are skipped; negative screen coordinates
            // are still drawn.
            if (p.X > context.RenderSize.Width || p.Y > context.RenderSize.Height)
            {
                return;
            }
            if (m_Highlighted)
            {
                // The highlight ring is drawn first, 10 larger in radius, so the main circle
                // covers its middle.
                context.Canvas.DrawCircle((float)p.X, (float)p.Y, Radius + 10, HighlightPaint);
            }
            context.Canvas.DrawCircle((float)p.X, (float)p.Y, Radius, Paint);
        }
    }
}
