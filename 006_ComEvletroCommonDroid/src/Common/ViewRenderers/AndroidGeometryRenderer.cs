/*
 * Draws a list of shapes onto an Android canvas for a Xamarin.Forms geometry element. The
 * constructor clears Android's no-draw flag and reads the pixel density once. Every element or
 * property change calls Invalidate, which schedules Draw. Draw goes through GeometryList in order
 * and sends each item, by its exact runtime type, to one drawing helper. Each helper builds fresh
 * Paint objects and scales every value by the stored density. Circles and rectangles paint their
 * border ring before an inset fill, while bubbles paint their fill before the stroke.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Com.Evletro.Common.Efa.Views.Geometry;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Math = System.Math;

namespace Com.Evletro.Common.Droid.Common.ViewRenderers
{
    /// <summary>
    /// Renders a EvletroGeometry by drawing each shape of its GeometryList onto the canvas,
    /// converting every coordinate and width from density-independent units to pixels.
    /// </summary>
    public class AndroidGeometryRenderer : VisualElementRenderer<EvletroGeometry>
    {
        /// <summary>
        /// Pixels per density-independent unit, fixed at construction; at 2.5, a 10-unit radius
        /// becomes 25 pixels.
        /// </summary>
        private float _pixelDensity;

        public AndroidGeometryRenderer(Context context) : base(context)
        {
            // Android skips Draw for views flagged as not drawing, so without this call none of
            // the shapes would appear.
            SetWillNotDraw(false);
            _pixelDensity = DependencyService.Get<IDeviceAndAppInfo>().PixelDensity;
        }
        
        protected override void OnElementChanged(ElementChangedEventArgs<EvletroGeometry> e)
        {
            base.OnElementChanged(e);
            
            // Invalidate schedules Draw, so a newly attached element gets painted.
            Invalidate();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            // Any property change, not just a geometry change, repaints every shape in the list.
            Invalidate();
        }

        public override void Draw(Canvas canvas)
        {
            // Shapes are painted in list order, so a later item covers an earlier one where they
            // overlap.
            foreach (var o in Element.GeometryList)
            {
                // The exact type comparison means a subclass of one of these shapes matches no
                // branch and is not drawn.
                if (o.GetType() == typeof(EvletroCircle))
                {
                    var evletroCircle = (EvletroCircle)o;
                    DrawCircle(evletroCircle, canvas);
                }
                else if (o.GetType() == typeof(EvletroRectangle))
                {
                    var evletroRectangle = (EvletroRectangle)o;
                    DrawRectangle(evletroRectangle, canvas);
                }
                else if (o.GetType() == typeof(EvletroLine))
                {
                    var evletroLine = (EvletroLine)o;
                    DrawLine(evletroLine, canvas);
                }
                else if (o.GetType() == typeof(EvletroRectangleDivided))
                {
                    var evletroRectangleDivided = (EvletroRectangleDivided)o;
                    DrawRectangleDivided(evletroRectangleDivided, canvas);
                }
                else if (o.GetType() == typeof(EvletroBubble))
                {
                    var evletroBubble = (EvletroBubble)o;
                    DrawBubble(evletroBubble, canvas);
                }
            }
        }

        /// <summary>
        /// Fills the rectangle with two colours split along a diagonal or through the middle,
        /// depending on Type. FillColorFirst goes to the part touching the top edge, or to the left
        /// half in the vertical case. FillColorSecond fills the rest. A Type with no matching case
        /// draws nothing.
        /// </summary>
        private void DrawRectangleDivided(EvletroRectangleDivided evletroRectangleDivided, Canvas canvas)
        {
            var x1 = (float)evletroRectangleDivided.Left * _pixelDensity;
            var y1 = (float)evletroRectangleDivided.Top * _pixelDensity;
            var x2 = (float)evletroRectangleDivided.Right * _pixelDensity;
            var y2 = (float)evletroRectangleDivided.Bottom * _pixelDensity;
            switch (evletroRectangleDivided.Type)
            {
                case EvletroRectangleDivided.SeperatorType.Seperator_Slash:
                    Paint slash1Paint = new Paint()
                    {
                        Color = evletroRectangleDivided.FillColorFirst.ToAndroid(),
                        AntiAlias = true
                    };
                    Paint slash2Paint = new Paint()
                    {
                        Color = evletroRectangleDivided.FillColorSecond.ToAndroid(),
                        AntiAlias = true
                    };

                    var slash1Path = new Path();
                    // EvenOdd only changes the result for self-crossing paths; these triangles and
                    // halves do not cross, so each one fills solid.
                    slash1Path.SetFillType(Path.FillType.EvenOdd);
                    slash1Path.MoveTo(x1, y1);
                    slash1Path.LineTo(x2, y1);
                    // With x1=0, y1=0, x2=100, y2=50 this is the triangle (0,0),(100,0),(0,50):
                    // the top-left half, cut by the line from top-right to bottom-left. slash2Path
                    // covers the bottom-right half.
                    slash1Path.LineTo(x1, y2);
                    slash1Path.Close();

                    var slash2Path = new Path();
                    slash2Path.SetFillType(Path.FillType.EvenOdd);
                    slash2Path.MoveTo(x2, y2);
                    slash2Path.LineTo(x2, y1);
                    slash2Path.LineTo(x1, y2);
                    slash2Path.Close();
                    
                    canvas.DrawPath(slash1Path, slash1Paint);
                    canvas.DrawPath(slash2Path, slash2Paint);
                    break;
                
                case EvletroRectangleDivided.SeperatorType.Seperator_Backslash:
                    Paint backSlash1Paint = new Paint()
                    {
                        Color = evletroRectangleDivided.FillColorFirst.ToAndroid(),
                        AntiAlias = true
                    };
                    Paint backSlash2Paint = new Paint()
                    {
                        Color = evletroRectangleDivided.FillColorSecond.ToAndroid(),
                        AntiAlias = true
                    };

                    var backSlash1Path = new Path();
                    backSlash1Path.SetFillType(Path.FillType.EvenOdd);
                    // Here the cut runs from top-left to bottom-right, so this triangle holds the
                    // top-right corner and backSlash2Path holds the bottom-left one.
                    backSlash1Path.MoveTo(x1, y1);
                    backSlash1Path.LineTo(x2, y1);
                    backSlash1Path.LineTo(x2, y2);
                    backSlash1Path.Close();

                    var backSlash2Path = new Path();
                    backSlash2Path.SetFillType(Path.FillType.EvenOdd);
                    backSlash2Path.MoveTo(x2, y2);
                    backSlash2Path.LineTo(x1, y1);
                    backSlash2Path.LineTo(x1, y2);
                    backSlash2Path.Close();
                    
                    canvas.DrawPath(backSlash1Path, backSlash1Paint);
                    canvas.DrawPath(backSlash2Path, backSlash2Paint);
                    break;
                
                case EvletroRectangleDivided.SeperatorType.Seperator_H:
                    Paint horizontal1Paint = new Paint()
                    {
                        Color = evletroRectangleDivided.FillColorFirst.ToAndroid(),
                        AntiAlias = true
                    };
                    Paint horizontal2Paint = new Paint()
                    {
                        Color = evletroRectangleDivided.FillColorSecond.ToAndroid(),
                        AntiAlias = true
                    };

                    var horizontal1Path = new Path();
                    horizontal1Path.SetFillType(Path.FillType.EvenOdd);
                    horizontal1Path.MoveTo(x1, y1);
                    horizontal1Path.LineTo(x2, y1);
                    // Midline: with y1=10 and y2=50 it sits at 10 + 40/2 = 30, so each half is 20
                    // pixels tall.
                    horizontal1Path.LineTo(x2, y1 + (y2 - y1) / 2);
                    horizontal1Path.LineTo(x1, y1 + (y2 - y1) / 2);
                    horizontal1Path.Close();

                    var horizontal2Path = new Path();
                    horizontal2Path.SetFillType(Path.FillType.EvenOdd);
                    horizontal2Path.MoveTo(x2, y2);
                    // The lower half is traced from the bottom-right corner up to the shared
                    // midline and back down the left side.
                    horizontal2Path.LineTo(x2, y1 + (y2 - y1) / 2);
                    horizontal2Path.LineTo(x1, y1 + (y2 - y1) / 2);
                    horizontal2Path.LineTo(x1, y2);
                    horizontal2Path.Close();
                    
                    canvas.DrawPath(horizontal1Path, horizontal1Paint);
                    canvas.DrawPath(horizontal2Path, horizontal2Paint);
                    break;

                case EvletroRectangleDivided.SeperatorType.Seperator_V:
                    Paint vertical1Paint = new Paint()
                    {
                        Color = evletroRectangleDivided.FillColorFirst.ToAndroid(),
                        AntiAlias = true
                    };
                    Paint vertical2Paint = new Paint()
                    {
                        Color = evletroRectangleDivided.FillColorSecond.ToAndroid(),
                        AntiAlias = true
                    };

                    var vertical1Path = new Path();
                    vertical1Path.SetFillType(Path.FillType.EvenOdd);
                    vertical1Path.MoveTo(x1, y1);
                    // Midpoint: with x1=0 and x2=100 it sits at x=50, so the left 50 pixels get
                    // FillColorFirst.
                    vertical1Path.LineTo(x1 + (x2 - x1) / 2, y1);
                    vertical1Path.LineTo(x1 + (x2 - x1) / 2, y2);
                    vertical1Path.LineTo(x1, y2);
                    vertical1Path.Close();

                    var vertical2Path = new Path();
                    vertical2Path.SetFillType(Path.FillType.EvenOdd);
                    vertical2Path.MoveTo(x2, y2);
                    vertical2Path.LineTo(x2, y1);
                    vertical2Path.LineTo(x1 + (x2 - x1) / 2, y1);
                    vertical2Path.LineTo(x1 + (x2 - x1) / 2, y2);
                    vertical2Path.Close();
                    
                    // The two paths share their cut edge exactly, so together they cover the whole
                    // rectangle with no gap.
                    canvas.DrawPath(vertical1Path, vertical1Paint);
                    canvas.DrawPath(vertical2Path, vertical2Paint);
                    break;
            }
        }

        /// <summary>
        /// Draws a straight stroked line, dashed when EvletroDashedLineProperties is set.
        /// </summary>
        private void DrawLine(EvletroLine evletroLine, Canvas canvas)
        {
            var x1 = (float)evletroLine.StartX * _pixelDensity;
            var y1 = (float)evletroLine.StartY * _pixelDensity;
            var x2 = (float)evletroLine.StopX * _pixelDensity;
            // Only the end y is rounded up to a whole pixel; the other coordinates keep their
            // fractions. For example, StopY 10.3 at density 2 gives 21 rather than 20.6.
            var y2 = (float)Math.Ceiling(evletroLine.StopY * _pixelDensity);
            var strokeWidth = (float)evletroLine.Width * _pixelDensity;

            Paint paint = new Paint()
            {
                Color = evletroLine.Color.ToAndroid(),
                AntiAlias = true,
                StrokeWidth = strokeWidth
            };
            
            Path path = new Path();
            path.MoveTo(x1, y1);
            path.LineTo(x2, y2);
            // A single-segment path encloses no area, so it must be stroked; filled, it would
            // paint nothing.
            paint.SetStyle(Paint.Style.Stroke);
            if (evletroLine.EvletroDashedLineProperties != null)
            {
                int denominator = 5; // denominator is used to scale the interval
                // Phase is converted to pixels but, unlike the interval entries, is not divided by
                // the denominator.
                float phase = evletroLine.EvletroDashedLineProperties.Phase * _pixelDensity;
                float[] interval = new float[evletroLine.EvletroDashedLineProperties.Interval.Length];
                for (int i = 0; i < evletroLine.EvletroDashedLineProperties.Interval.Length; i++)
                {
                    // Each dash or gap length is converted to pixels and divided by 5; for
                    // example, 10 at density 3 becomes 10*3/5 = 6 pixels.
                    interval[i] = evletroLine.EvletroDashedLineProperties.Interval[i] * _pixelDensity / denominator;
                }
                // DashPathEffect reads the array as alternating on and off lengths, and Android
                // requires an even number of entries, at least two.
                paint.SetPathEffect(new DashPathEffect(interval, phase));
            }
            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Draws a disc centred at X,Y. When Stroke is positive, the disc gets a border ring that
        /// lies wholly inside Radius.
        /// </summary>
        private void DrawCircle(EvletroCircle evletroCircle, Canvas canvas)
        {
            var upX = (float)evletroCircle.X * _pixelDensity;
            var upY = (float)evletroCircle.Y * _pixelDensity;
            var radius = (float)evletroCircle.Radius * _pixelDensity;
            var stroke = (float)evletroCircle.Stroke * _pixelDensity;

            Paint paint = new Paint()
            {
                Color = evletroCircle.FillColor.ToAndroid(),
                AntiAlias = true
            };

            if (stroke > 0)
            {
                Paint strokePaint = new Paint()
                {
                    Color = evletroCircle.StrokeColor.ToAndroid(),
                    AntiAlias = true,
                StrokeWidth = stroke
                };
                strokePaint.SetStyle(Paint.Style.Stroke);

                // A stroke is centred on its path, so a radius of radius - stroke/2 puts the
                // ring's outer edge exactly at Radius. With radius 20 and stroke 4, the ring
                // covers 16 to 20 pixels from the centre.
                canvas.DrawCircle(upX,upY, radius - stroke / 2, strokePaint);
                // The fill is drawn after the ring and stops at the ring's inner edge (16 pixels
                // in the example above), so the two do not overlap.
                canvas.DrawCircle(upX, upY, radius - stroke, paint);
            }
            else
            {
                canvas.DrawCircle(upX, upY, radius, paint);
            }
        }

        /// <summary>
        /// Draws a filled rectangle, with rounded corners when BorderRadius is positive. It is
        /// optionally shaded by a vertical gradient and bordered inside its bounds when Stroke is
        /// positive.
        /// </summary>
        private void DrawRectangle(EvletroRectangle evletroRectangle, Canvas canvas)
        {
            var left = (float)evletroRectangle.Left * _pixelDensity;
            var top = (float)evletroRectangle.Top * _pixelDensity;
            var right = (float)evletroRectangle.Right  * _pixelDensity;
            var bottom = (float)evletroRectangle.Bottom * _pixelDensity;
            var stroke = (float)evletroRectangle.Stroke * _pixelDensity;
            var borderRadius = (float)evletroRectangle.BorderRadius * _pixelDensity;

            Paint paint = new Paint()
            {
                Color = evletroRectangle.FillColor.ToAndroid(),
                AntiAlias = true
            };
            // A brush replaces the solid fill colour with a vertical gradient from Color[0] to
            // Color[1]. The gradient starts at canvas y=0 rather than at Top, and it reaches
            // Color[1] at Offset[1] times the pixel height. Clamp keeps Color[1] beyond that
            // point. Example: height 100 and Offset[1] 0.5 end the gradient at y=50. Both lists
            // need at least two entries.
            if (evletroRectangle.EvletroBrush != null)
            {
                var linearGradient = new LinearGradient(0, 0, 0, (bottom-top) * (float)evletroRectangle.EvletroBrush.Offset[1], evletroRectangle.EvletroBrush.Color[0].ToAndroid(), evletroRectangle.EvletroBrush.Color[1].ToAndroid(), Shader.TileMode.Clamp);
                paint.SetShader(linearGradient);
            }

            if (stroke > 0)
            {
                Paint strokePaint = new Paint()
                {
                    Color = evletroRectangle.StrokeColor.ToAndroid(),
                    AntiAlias = true,
                    StrokeWidth = stroke
                };
                strokePaint.SetStyle(Paint.Style.Stroke);

                if (borderRadius > 0)
                {
                    // Insetting by half the stroke keeps the centred border inside the bounds.
                    // With left 0 and stroke 4, the stroke path lies at x=2 and paints 0 to 4, and
                    // innerRect starts the fill at 4.
                    var rect = new RectF(left + stroke / 2, top + stroke / 2, right - stroke / 2, bottom - stroke / 2);
                    var innerRect = new RectF(left + stroke, top + stroke, right - stroke, bottom - stroke);
                    // Border and fill use the same corner radius even though the fill rectangle is
                    // smaller by one stroke width on each side.
                    canvas.DrawRoundRect(rect,borderRadius,borderRadius, strokePaint);
                    canvas.DrawRoundRect(innerRect, borderRadius, borderRadius, paint);
                }
                else
                {
                    // Square corners use the same insets as the rounded case, so the border still
                    // stays inside Left..Bottom.
                    var rect = new RectF(left + stroke / 2, top + stroke / 2, right - stroke / 2, bottom - stroke / 2);
                    var innerRect = new RectF(left + stroke, top + stroke, right - stroke, bottom - stroke);
                    canvas.DrawRect(rect, strokePaint);
                    canvas.DrawRect(innerRect, paint);
                }
            }
            else
            {
                // Without a border, the fill covers the full bounds.
                if (borderRadius > 0)
                {
                    var rect = new RectF(left, top, right, bottom);
                    canvas.DrawRoundRect(rect, borderRadius, borderRadius, paint);
                }
                else
                {
                    var rect = new RectF(left, top, right, bottom);
                    canvas.DrawRect(rect, paint);
                }
            }
        }

        /// <summary>
        /// Paints the same bubble outline twice: filled with FillColor, then stroked with
        /// StrokeColor, so the border lies over the fill's edge. Android treats a stroke width of 0
        /// as a one-pixel hairline, so an outline is drawn even when Stroke is 0.
        /// </summary>
        private void DrawBubble(EvletroBubble evletroBubble, Canvas canvas)
        {
            var stroke = (float)evletroBubble.Stroke * _pixelDensity;
            
            Paint paint = new Paint()
            {
                Color = evletroBubble.FillColor.ToAndroid(),
                StrokeWidth = stroke,
                AntiAlias = true
            };
            // In Fill style the StrokeWidth set above has no effect; it only matters for the
            // stroke paint below.
            paint.SetStyle(Paint.Style.Fill);
            DrawBubble(evletroBubble, canvas, paint);

            Paint strokePaint = new Paint()
            {
                Color = evletroBubble.StrokeColor.ToAndroid(),
                StrokeWidth = stroke,
                AntiAlias = true
            };
            strokePaint.SetStyle(Paint.Style.Stroke);
            DrawBubble(evletroBubble, canvas, strokePaint);
        }

        /// <summary>
        /// Builds a rounded rectangle with a downward tail on its bottom edge and paints it with
        /// whichever paint the caller passes. The path runs clockwise from the top centre: the top
        /// edge, the top-right arc, the right edge, the bottom-right arc, the tail, the bottom
        /// edge, the bottom-left arc, the left edge and the top-left arc.
        /// </summary>
        private void DrawBubble(EvletroBubble evletroBubble, Canvas canvas, Paint paint)
        {
            var stroke = (float)evletroBubble.Stroke * _pixelDensity;
            // Each bound moves inward by half the stroke, so the centred border stays within the
            // Rect bounds.
            var rectLeft = (float)evletroBubble.RectLeft * _pixelDensity + stroke / 2;
            var rectTop = (float)evletroBubble.RectTop * _pixelDensity + stroke / 2;
            var rectRight = (float)evletroBubble.RectRight * _pixelDensity - stroke / 2;
            var rectBottom = (float)evletroBubble.RectBottom * _pixelDensity - stroke / 2;
            var borderRadius = (float)evletroBubble.BorderRadius * _pixelDensity;
            // The tail's right x is shifted left by half the stroke, matching the inset of the
            // right edge.
            var triangleXRight = (float)evletroBubble.BubbleTriangleXRight * _pixelDensity - stroke / 2;

            var path = new Path();
            path.MoveTo(rectLeft + (rectRight - rectLeft)/2, rectTop);
            path.LineTo(rectRight - borderRadius, rectTop);

            var rectArcTopRight = new RectF(rectRight - borderRadius * 2, rectTop,
                rectRight, rectTop + borderRadius * 2);
            // Each corner arc is drawn in a square of side 2*borderRadius in its corner. Android
            // angles start at three o'clock and grow clockwise, so 270 to 360 is the top-right
            // quarter. With forceMoveTo false, a line joins the current point to the arc's start.
            path.ArcTo(rectArcTopRight, 270,90, false);
            path.LineTo(rectRight, rectBottom - borderRadius);

            var rectArcBottomRight= new RectF(rectRight - borderRadius * 2, rectBottom - borderRadius * 2,
                rectRight, rectBottom);
            path.ArcTo(rectArcBottomRight, 0,90, false);
            // Tail: it leaves the bottom edge at triangleXRight, drops straight down 40 units
            // scaled by density, then runs diagonally back up to the bottom edge at 70% of
            // rectRight. At density 2 with rectRight 200, the tip is 80 pixels below the bottom
            // and the tail rejoins at x=140.
            path.LineTo(triangleXRight, rectBottom);
            path.LineTo(triangleXRight, rectBottom + 40*_pixelDensity);
            path.LineTo(0.7f*rectRight, rectBottom);
            path.LineTo(rectLeft + borderRadius, rectBottom);

            var rectArcBottomLeft = new RectF(rectLeft, rectBottom - borderRadius * 2,
                rectLeft + borderRadius * 2, rectBottom);
            // 90 to 180 is the bottom-left quarter, which bends the path from the bottom edge up
            // into the left edge.
            path.ArcTo(rectArcBottomLeft,90,90, false);
            path.LineTo(rectLeft, rectTop + borderRadius);

            var rectArcTopLeft = new RectF(rectLeft, rectTop,
                rectLeft + borderRadius * 2, rectTop + borderRadius * 2);
            path.ArcTo(rectArcTopLeft,180,90, false);
            // Close runs from the end of the top-left arc back to the top-centre start, completing
            // the top edge.
            path.Close();
            
            canvas.DrawPath(path, paint);
        }
    }
}
