using System;
using SkiaSharp;
using SkiaSharp.Views.Forms;

namespace Com.Evletro.Common.ImageCropping
{
    /// <summary>
    /// Shows a bitmap fitted into the view with a crop frame of the given aspect ratio (width per
    /// height, e.g. 1 for a square profile picture) over it. Dragging inside the frame moves it;
    /// dragging near a corner resizes it (keeping the ratio). CroppedBitmap is the part of the
    /// bitmap inside the frame.
    /// </summary>
    public class ImageCroppingCanvasView : SKCanvasView
    {
        private const float CORNER_TOUCH_RADIUS = 40f;
        private const float MINIMUM_FRAME_SIZE = 40f;

        private readonly SKBitmap _bitmap;
        private readonly float _aspectRatio;

        // The frame in bitmap pixels; the view maps it to the screen when drawing.
        private SKRect _frame;
        private SKRect _imageRect;
        private float _scale = 1f;
        private SKPoint _lastTouch;
        private bool _resizing;

        private static readonly SKPaint ShadePaint = new SKPaint { Color = new SKColor(0, 0, 0, 128), Style = SKPaintStyle.Fill };
        private static readonly SKPaint FramePaint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Stroke, StrokeWidth = 3, IsAntialias = true };

        public ImageCroppingCanvasView(SKBitmap bitmap, int aspectRatio)
        {
            _bitmap = bitmap;
            _aspectRatio = aspectRatio > 0 ? aspectRatio : 1;

            // The largest frame of the ratio that fits, centred.
            float width = Math.Min(bitmap.Width, bitmap.Height * _aspectRatio);
            float height = width / _aspectRatio;
            _frame = SKRect.Create((bitmap.Width - width) / 2, (bitmap.Height - height) / 2, width, height);

            PaintSurface += OnPaintSurface;
            Touch += OnTouch;
        }

        /// <summary>
        /// A new bitmap with the pixels inside the frame.
        /// </summary>
        public SKBitmap CroppedBitmap
        {
            get
            {
                SKRectI source = SKRectI.Round(_frame);
                SKBitmap cropped = new SKBitmap(source.Width, source.Height);
                using (SKCanvas canvas = new SKCanvas(cropped))
                {
                    canvas.DrawBitmap(_bitmap, source, SKRect.Create(0, 0, source.Width, source.Height));
                }
                return cropped;
            }
        }

        private void OnPaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            SKCanvas canvas = e.Surface.Canvas;
            canvas.Clear(SKColors.Black);

            // Fit the bitmap into the view, centred.
            _scale = Math.Min((float)e.Info.Width / _bitmap.Width, (float)e.Info.Height / _bitmap.Height);
            float width = _bitmap.Width * _scale, height = _bitmap.Height * _scale;
            _imageRect = SKRect.Create((e.Info.Width - width) / 2, (e.Info.Height - height) / 2, width, height);
            canvas.DrawBitmap(_bitmap, _imageRect);

            SKRect frame = ToView(_frame);
            using (SKPath shade = new SKPath { FillType = SKPathFillType.EvenOdd })
            {
                shade.AddRect(_imageRect);
                shade.AddRect(frame);
                canvas.DrawPath(shade, ShadePaint);
            }
            canvas.DrawRect(frame, FramePaint);
        }

        private void OnTouch(object sender, SKTouchEventArgs e)
        {
            switch (e.ActionType)
            {
                case SKTouchAction.Pressed:
                    _lastTouch = e.Location;
                    SKRect frame = ToView(_frame);
                    _resizing = Distance(e.Location, new SKPoint(frame.Right, frame.Bottom)) < CORNER_TOUCH_RADIUS
                        || Distance(e.Location, new SKPoint(frame.Left, frame.Top)) < CORNER_TOUCH_RADIUS;
                    break;
                case SKTouchAction.Moved:
                    float dx = (e.Location.X - _lastTouch.X) / _scale;
                    float dy = (e.Location.Y - _lastTouch.Y) / _scale;
                    _lastTouch = e.Location;
                    if (_resizing)
                    {
                        Resize(Math.Abs(dx) > Math.Abs(dy) ? dx : dy * _aspectRatio);
                    }
                    else
                    {
                        Move(dx, dy);
                    }
                    InvalidateSurface();
                    break;
                case SKTouchAction.Released:
                    _resizing = false;
                    break;
            }
        }

        /// <summary>
        /// Moves the frame, keeping it inside the bitmap.
        /// </summary>
        private void Move(float dx, float dy)
        {
            float left = Clamp(_frame.Left + dx, 0, _bitmap.Width - _frame.Width);
            float top = Clamp(_frame.Top + dy, 0, _bitmap.Height - _frame.Height);
            _frame = SKRect.Create(left, top, _frame.Width, _frame.Height);
        }

        /// <summary>
        /// Grows or shrinks the frame by dWidth around its top left corner, keeping the ratio, a
        /// minimum size and the bitmap's bounds.
        /// </summary>
        private void Resize(float dWidth)
        {
            float maxWidth = Math.Min(_bitmap.Width - _frame.Left, (_bitmap.Height - _frame.Top) * _aspectRatio);
            float width = Clamp(_frame.Width + dWidth, MINIMUM_FRAME_SIZE, maxWidth);
            _frame = SKRect.Create(_frame.Left, _frame.Top, width, width / _aspectRatio);
        }

        private SKRect ToView(SKRect rect)
        {
            return SKRect.Create(_imageRect.Left + rect.Left * _scale, _imageRect.Top + rect.Top * _scale, rect.Width * _scale, rect.Height * _scale);
        }

        private static float Clamp(float value, float min, float max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        private static float Distance(SKPoint a, SKPoint b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }
    }
}
