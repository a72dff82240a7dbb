// Stand-in for Mono.Android's Android.Graphics and Android.Graphics.Drawables, drawing for real on
// SkiaSharp: a Canvas paints into an SKCanvas, a Bitmap is an SKBitmap, text is measured with Skia.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public struct Color
	{
		readonly uint argb;
		public Color(int argb) { this.argb = (uint)argb; }
		public Color(byte r, byte g, byte b, byte a) { argb = (uint)(a << 24 | r << 16 | g << 8 | b); }

		public byte A => (byte)(argb >> 24);
		public byte R => (byte)(argb >> 16);
		public byte G => (byte)(argb >> 8);
		public byte B => (byte)argb;
		public int ToArgb() => (int)argb;

		public static implicit operator int(Color c) => (int)c.argb;
		internal SKColor ToSK() => new SKColor(argb);

		public static Color Black => new Color(unchecked((int)0xFF000000));
		public static Color White => new Color(unchecked((int)0xFFFFFFFF));
		public static Color Gray => new Color(unchecked((int)0xFF808080));
		public static Color Red => new Color(unchecked((int)0xFFFF0000));
		public static Color DarkRed => new Color(unchecked((int)0xFF8B0000));
		public static Color Blue => new Color(unchecked((int)0xFF0000FF));
		public static Color DarkBlue => new Color(unchecked((int)0xFF00008B));
		public static Color Transparent => new Color(0);

		public override string ToString() => "#" + argb.ToString("X8");
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect() { }
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;
		public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		internal SKRect ToSK() => new SKRect(Left, Top, Right, Bottom);
	}

	public enum PaintFlags { AntiAlias = 1 }

	public class Paint : Java.Lang.Object
	{
		internal readonly SKPaint sk = new SKPaint();

		public Paint() { }
		public Paint(PaintFlags flags) { sk.IsAntialias = (flags & PaintFlags.AntiAlias) != 0; }

		public bool AntiAlias { get => sk.IsAntialias; set => sk.IsAntialias = value; }
		public Color Color { get => new Color((int)(uint)sk.Color); set => sk.Color = value.ToSK(); }
		public float StrokeWidth { get => sk.StrokeWidth; set => sk.StrokeWidth = value; }
		public float TextSize { get => sk.TextSize; set => sk.TextSize = value; }

		public void SetStyle(Style style) => sk.Style = style.sk;
		public Shader SetShader(Shader shader) { sk.Shader = shader?.sk; return shader; }
		public PathEffect SetPathEffect(PathEffect effect) { sk.PathEffect = effect?.sk; return effect; }

		public void GetTextBounds(string text, int start, int end, Rect bounds)
		{
			var r = new SKRect();
			sk.MeasureText(text.Substring(start, end - start), ref r);
			bounds.Left = (int)Math.Floor(r.Left); bounds.Top = (int)Math.Floor(r.Top);
			bounds.Right = (int)Math.Ceiling(r.Right); bounds.Bottom = (int)Math.Ceiling(r.Bottom);
		}

		public sealed class Style : Java.Lang.Object
		{
			internal readonly SKPaintStyle sk;
			Style(SKPaintStyle sk) { this.sk = sk; }
			public static Style Fill { get; } = new Style(SKPaintStyle.Fill);
			public static Style Stroke { get; } = new Style(SKPaintStyle.Stroke);
			public static Style FillAndStroke { get; } = new Style(SKPaintStyle.StrokeAndFill);
		}
	}

	public class PathEffect : Java.Lang.Object
	{
		internal SKPathEffect sk;
	}

	public class DashPathEffect : PathEffect
	{
		public DashPathEffect(float[] intervals, float phase) { sk = SKPathEffect.CreateDash(intervals, phase); }
	}

	public class Shader : Java.Lang.Object
	{
		internal SKShader sk;

		public sealed class TileMode : Java.Lang.Object
		{
			internal readonly SKShaderTileMode sk;
			TileMode(SKShaderTileMode sk) { this.sk = sk; }
			public static TileMode Clamp { get; } = new TileMode(SKShaderTileMode.Clamp);
		}
	}

	public class LinearGradient : Shader
	{
		public LinearGradient(float x0, float y0, float x1, float y1, int color0, int color1, TileMode tile)
		{
			sk = SKShader.CreateLinearGradient(new SKPoint(x0, y0), new SKPoint(x1, y1), new[] { new SKColor((uint)color0), new SKColor((uint)color1) }, tile.sk);
		}
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			internal readonly SKBlendMode sk;
			Mode(SKBlendMode sk) { this.sk = sk; }
			public static Mode Src { get; } = new Mode(SKBlendMode.Src);
			public static Mode Multiply { get; } = new Mode(SKBlendMode.Multiply);
		}
	}

	public class Path : Java.Lang.Object
	{
		internal readonly SKPath sk = new SKPath();
		public void MoveTo(float x, float y) => sk.MoveTo(x, y);
		public void LineTo(float x, float y) => sk.LineTo(x, y);
		public void ArcTo(RectF oval, float startAngle, float sweepAngle, bool forceMoveTo) => sk.ArcTo(oval.ToSK(), startAngle, sweepAngle, forceMoveTo);
		public void Close() => sk.Close();
		public void SetFillType(FillType ft) => sk.FillType = ft.sk;

		public sealed class FillType : Java.Lang.Object
		{
			internal readonly SKPathFillType sk;
			FillType(SKPathFillType sk) { this.sk = sk; }
			public static FillType Winding { get; } = new FillType(SKPathFillType.Winding);
			public static FillType EvenOdd { get; } = new FillType(SKPathFillType.EvenOdd);
		}
	}

	public class Bitmap : Java.Lang.Object
	{
		internal readonly SKBitmap sk;
		internal Bitmap(SKBitmap sk) { this.sk = sk; }

		public int Width => sk.Width;
		public int Height => sk.Height;

		/// <summary>
		/// The config argument is ignored, and the SKBitmap gets Skia's platform color type,
		/// whereas Android allocates the bitmap in the config it is given.
		/// </summary>
		public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(new SKBitmap(width, height));
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
			=> new Bitmap(src.sk.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? SKFilterQuality.Medium : SKFilterQuality.None));

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			using var data = sk.Encode(format.sk, quality);
			if (data == null) return false;
			data.SaveTo(stream);
			return true;
		}

		public sealed class Config : Java.Lang.Object
		{
			Config() { }
			public static Config Argb8888 { get; } = new Config();
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			internal readonly SKEncodedImageFormat sk;
			CompressFormat(SKEncodedImageFormat sk) { this.sk = sk; }
			public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
			public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
		}
	}

	public class BitmapFactory : Java.Lang.Object
	{
		/// <summary>Null when the bytes are no image, as on Android.</summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			var sk = SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length));
			return sk == null ? null : new Bitmap(sk);
		}

		public static Bitmap DecodeStream(Stream stream)
		{
			var sk = SKBitmap.Decode(stream);
			return sk == null ? null : new Bitmap(sk);
		}
	}

	public class Canvas : Java.Lang.Object
	{
		readonly SKCanvas sk;
		public Canvas(Bitmap bitmap) { sk = new SKCanvas(bitmap.sk); }

		public void DrawCircle(float cx, float cy, float radius, Paint paint) => sk.DrawCircle(cx, cy, radius, paint.sk);
		public void DrawPath(Path path, Paint paint) => sk.DrawPath(path.sk, paint.sk);
		public void DrawRect(RectF rect, Paint paint) => sk.DrawRect(rect.ToSK(), paint.sk);
		public void DrawRect(float left, float top, float right, float bottom, Paint paint) => sk.DrawRect(new SKRect(left, top, right, bottom), paint.sk);
		public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) => sk.DrawRoundRect(rect.ToSK(), rx, ry, paint.sk);
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		public Rect Bounds { get; } = new Rect();
		public Color? ColorFilter { get; private set; }
		public void SetBounds(int left, int top, int right, int bottom) { Bounds.Left = left; Bounds.Top = top; Bounds.Right = right; Bounds.Bottom = bottom; }
		/// <summary>
		/// Only the color is kept and the mode is ignored; Android wraps both in a
		/// PorterDuffColorFilter that tints the drawable when it is drawn, while this stub's
		/// Drawable has no draw method and only stores the color for reading back.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) { Color = color; }
		public Color Color { get; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => Bitmap.Width;
		public override int IntrinsicHeight => Bitmap.Height;
	}

	/// <summary>A drawable resource without an image file, named by its id.</summary>
	public class ResourceDrawable : Drawable
	{
		public ResourceDrawable(int id) { Id = id; }
		public int Id { get; }
	}
}
