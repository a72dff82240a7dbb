/*
 * Map layer that draws one image centered on a world point and sized in points times the device
 * pixel ratio, with an optional highlight circle. In hit tests it returns itself when the tested
 * point falls inside a box around that center.
 */
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util.Basic;
using SkiaSharp;

namespace Com.Evletro.Common.Maps.Skia
{
	public class EvletroSkiaImageLayer : EvletroSkiaMapLayer
	{
		//image
		public              SKImage         Image;
		public              Com.Evletro.Common.Util.Basic.Point        Center;
		public              Size            Size;
		public              SKPaint         ImagePaint;

		public EvletroSkiaImageLayer(SKImage image, Com.Evletro.Common.Util.Basic.Point center, Size size)
		{
			Image = image;
			Center = center;
			Size = size;
			// An empty or negative size falls back to the image's pixel size; with a null image
			// the given size is kept.
			if ((Size.IsEmpty()) || Size.Width < 0 || Size.Height < 0)
			{
				if (image != null) Size = new Size(image.Width, image.Height);
			}
 
		}

		public EvletroSkiaImageLayer (SKImage image, Com.Evletro.Common.Util.Basic.Point center) : this(image, center, Size.Empty)
		{
			
		}

		public override void DrawLineObjects	(EvletroMapDrawingContext context)
		{

		}

		public override void DrawObjects (EvletroMapDrawingContext context)
		{
			// A null image or a center at zero draws nothing.
			if (Image == null || Center.IsZero) return;

			double x = Center.X, y = Center.Y;
			context.Geometry.WorldToViewport (ref x, ref y, true, true);

			// Size is in points, e.g. 24 × 24 at PointPixelRatio 2 becomes 48 × 48 pixels.
			double width = Size.Width * context.PointPixelRatio;
			double height = Size.Height * context.PointPixelRatio;

			SKRect rect = SKRect.Create ((float)(x - width / 2), (float)(y - height / 2), (float)width, (float)height);

			// Circle radius is the average of half the width and half the height plus 10, e.g. 48
			// × 48 gives 34.
			if (m_Highlighted) context.Canvas.DrawCircle ((float)x, (float)y, (rect.Width + rect.Height) / 4 + 10, HighlightPaint);

			// Images lying wholly outside the render area are not drawn.
			if (rect.Left > context.RenderSize.Width || rect.Top > context.RenderSize.Height || rect.Right < 0 || rect.Bottom < 0) return;

			context.Canvas.DrawImage (Image, rect, ImagePaint);
		}

		/// <summary>
		/// Builds a world rectangle of half the image width and half its height on each side of
		/// Center, converted from pixels, widened by toleranceMeters / 2 (integer division, so 5
		/// gives 2), and yields this layer once if p lies inside.
		/// </summary>
		public override System.Collections.Generic.IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Com.Evletro.Common.Util.Basic.Point p, int toleranceMeters, EvletroMapSimpleGeometryHelper geometry)
		{
			double lat = geometry.PixelToWorld(Size.Height * geometry.PointPixelRatio);
			double lng = geometry.PixelToWorld(Size.Width * geometry.PointPixelRatio) / 2;
			
			double hitWidth = lng;
			double hitHeight = lat / 2;
			double margin = toleranceMeters / 2;
			double left = Center.X - hitWidth - margin;
			double right = Center.X + hitWidth + margin;
			double top = Center.Y - hitHeight - margin;
			double bottom = Center.Y + hitHeight + margin;
			Rectangle rect = new Rectangle(left, top, right, bottom);
			if (rect.Contains(ref p))
			{
				yield return this;
			}
		}
	}
}
