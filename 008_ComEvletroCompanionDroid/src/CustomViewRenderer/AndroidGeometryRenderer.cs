/*
 * Draws a list of shape models from the Forms element onto the native Android canvas. Draw walks
 * Element.GeometryList in order and passes each item to the drawing method for its exact runtime
 * type, so later shapes paint over earlier ones. Every position, size and stroke width in the
 * models is multiplied by the density factor read once in the constructor, so models use
 * density-independent units. Any element swap or property change calls Invalidate, which makes
 * Android run Draw again with the current list.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Com.Evletro.Common.Efa.Views.Geometry;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Droid.CustomViewRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidColor = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(EvletroGeometry), typeof(AndroidGeometryRenderer))]

namespace Com.Evletro.Companion.Droid.CustomViewRenderer
{
    public class AndroidGeometryRenderer : VisualElementRenderer<EvletroGeometry>
    {
        /// <summary>
        /// Density factor by which every coordinate, radius and width is multiplied; for example, a
        /// model left of 10 at density 2.5 lands at 25 px. It is read once, so a later change in
        /// the reported density is not picked up by this renderer.
        /// </summary>
        float _pixelDensity;

        protected override void OnElementChanged(ElementChangedEventArgs<EvletroGeometry> e)
        {
            base.OnElementChanged(e);

            // Schedules a redraw so the new element's shapes replace whatever was painted for the
            // previous one.
            Invalidate();
        }

        public AndroidGeometryRenderer(Context context) : base(context)
        {
            // Android skips Draw on views flagged as not drawing, which is the default for view
            // groups such as this renderer; clearing the flag makes the Draw override run.
            SetWillNotDraw(false);
            _pixelDensity = DependencyService.Get<Common.Util.IDeviceAndAppInfo>(DependencyFetchTarget.GlobalInstance).PixelDensity;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Any property change at all, not only a change of the shape list, repaints every
            // shape.
            Invalidate();
        }

        /// <summary>
        /// Shapes are painted in list order onto the same canvas, so overlapping shapes later in
        /// the list cover earlier ones.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            foreach (object shape in Element.GeometryList)
            {
                // The check uses exact type equality, so a subclass of one of these shape types
                // matches no branch and is silently skipped, as is any other object in the list.
                if (shape.GetType() == typeof(EvletroCircle))
                {
                    EvletroCircle circle = (EvletroCircle)shape;
                    DrawCircle(circle, canvas);
                }
                else if (shape.GetType() == typeof(EvletroRectangle))
                {
                    EvletroRectangle rectangle = (EvletroRectangle)shape;
                    DrawRectangle(rectangle, canvas);
                }
                else if (shape.GetType() == typeof(EvletroLine))
                {
                    EvletroLine line = (EvletroLine)shape;
                    DrawLine(line, canvas);
                }
                else if (shape.GetType() == typeof(EvletroRectangleDivided))
                {
                    EvletroRectangleDivided rectangle = (EvletroRectangleDivided)shape;
                    DrawRectangleDivided(rectangle, canvas);
                }
                else if (shape.GetType() == typeof(EvletroBubble))
                {
                    EvletroBubble rectangle = (EvletroBubble)shape;
                    DrawBubble(rectangle, canvas);
                }
            }
        }

        /// <summary>
        /// Fills the rectangle's bounds as two regions, the first with FillColorFirst and the
        /// second with FillColorSecond, split according to Type; a Type value not covered by the
        /// switch draws nothing.
        /// </summary>
        void DrawRectangleDivided(EvletroRectangleDivided evletroRectangleDivided, Canvas canvas)
        {
            float left = (float)evletroRectangleDivided.Left * _pixelDensity;
            float top = (float)evletroRectangleDivided.Top * _pixelDensity;
            float right = (float)evletroRectangleDivided.Right * _pixelDensity;
            float bottom = (float)evletroRectangleDivided.Bottom * _pixelDensity;

            switch (evletroRectangleDivided.Type)
            {
                // The diagonal runs from bottom-left to top-right: the first triangle holds the
                // top-left corner and the second holds the bottom-right corner.
                case EvletroRectangleDivided.SeperatorType.ASCENDING:
                    {
                        Paint firstPaint = new Paint
                        {
                            Color = evletroRectangleDivided.FillColorFirst.ToAndroid(),
                            AntiAlias = true
                        };
                        Paint secondPaint = new Paint
                        {
                            Color = evletroRectangleDivided.FillColorSecond.ToAndroid(),
                            AntiAlias = true
                        };

                        Path firstPath = new Path();
                        firstPath.SetFillType(Path.FillType.EvenOdd);
                        firstPath.MoveTo(left, top);
                        firstPath.LineTo(right, top);
                        firstPath.LineTo(left, bottom);
                        firstPath.Close();

                        Path secondPath = new Path();
                        secondPath.SetFillType(Path.FillType.EvenOdd);
                        secondPath.MoveTo(right, bottom);
                        secondPath.LineTo(right, top);
                        secondPath.LineTo(left, bottom);
                        secondPath.Close();

                        // The second region is painted after the first, so along the shared edge
                        // the anti-aliased seam shows the second colour on top.
                        canvas.DrawPath(firstPath, firstPaint);
                        canvas.DrawPath(secondPath, secondPaint);
                        break;
                    }
                // The diagonal runs from top-left to bottom-right: the first triangle holds the
                // top-right corner and the second holds the bottom-left corner.
                case EvletroRectangleDivided.SeperatorType.DESCENDING:
                    {
                        Paint firstPaint = new Paint
                        {
                            Color = evletroRectangleDivided.FillColorFirst.ToAndroid(),
                            AntiAlias = true
                        };
                        Paint secondPaint = new Paint
                        {
                            Color = evletroRectangleDivided.FillColorSecond.ToAndroid(),
                            AntiAlias = true
                        };

                        Path firstPath = new Path();
                        firstPath.SetFillType(Path.FillType.EvenOdd);
                        firstPath.MoveTo(left, top);
                        firstPath.LineTo(right, top);
                        firstPath.LineTo(right, bottom);
                        firstPath.Close();

                        Path secondPath = new Path();
                        secondPath.SetFillType(Path.FillType.EvenOdd);
                        secondPath.MoveTo(right, bottom);
                        secondPath.LineTo(left, top);
                        secondPath.LineTo(left, bottom);
                        secondPath.Close();

                        canvas.DrawPath(firstPath, firstPaint);
                        canvas.DrawPath(secondPath, secondPaint);
                        break;
                    }
                // Splits at the vertical midpoint, with the top half first and the bottom half
                // second; for top 0 and bottom 100 the split lies at 0 + 100 / 2 = 50.
                case EvletroRectangleDivided.SeperatorType.HORIZONTAL:
                    {
                        Paint firstPaint = new Paint
                        {
                            Color = evletroRectangleDivided.FillColorFirst.ToAndroid(),
                            AntiAlias = true
                        };
                        Paint secondPaint = new Paint
                        {
                            Color = evletroRectangleDivided.FillColorSecond.ToAndroid(),
                            AntiAlias = true
                        };

                        Path firstPath = new Path();
                        firstPath.SetFillType(Path.FillType.EvenOdd);
                        firstPath.MoveTo(left, top);
                        firstPath.LineTo(right, top);
                        firstPath.LineTo(right, top + (bottom - top) / 2);
                        firstPath.LineTo(left, top + (bottom - top) / 2);
                        firstPath.Close();

                        Path secondPath = new Path();
                        secondPath.SetFillType(Path.FillType.EvenOdd);
                        secondPath.MoveTo(right, bottom);
                        secondPath.LineTo(right, top + (bottom - top) / 2);
                        secondPath.LineTo(left, top + (bottom - top) / 2);
                        secondPath.LineTo(left, bottom);
                        secondPath.Close();

                        canvas.DrawPath(firstPath, firstPaint);
                        canvas.DrawPath(secondPath, secondPaint);
                        break;
                    }
                // Splits at the horizontal midpoint, with the left half first and the right half
                // second; for left 20 and right 220 the split lies at 20 + 200 / 2 = 120.
                case EvletroRectangleDivided.SeperatorType.VERTICAL:
                    {
                        Paint firstPaint = new Paint
                        {
                            Color = evletroRectangleDivided.FillColorFirst.ToAndroid(),
                            AntiAlias = true
                        };
                        Paint secondPaint = new Paint
                        {
                            Color = evletroRectangleDivided.FillColorSecond.ToAndroid(),
                            AntiAlias = true
                        };

                        Path firstPath = new Path();
                        firstPath.SetFillType(Path.FillType.EvenOdd);
                        firstPath.MoveTo(left, top);
                        firstPath.LineTo(left + (right - left) / 2, top);
                        firstPath.LineTo(left + (right - left) / 2, bottom);
                        firstPath.LineTo(left, bottom);
                        firstPath.Close();

                        Path secondPath = new Path();
                        secondPath.SetFillType(Path.FillType.EvenOdd);
                        secondPath.MoveTo(right, bottom);
                        secondPath.LineTo(right, top);
                        secondPath.LineTo(left + (right - left) / 2, top);
                        secondPath.LineTo(left + (right - left) / 2, bottom);
                        secondPath.Close();

                        canvas.DrawPath(firstPath, firstPaint);
                        canvas.DrawPath(secondPath, secondPaint);
                        break;
                    }
            }
        }

        /// <summary>
        /// Strokes a straight path from the start point to the stop point with the line's colour
        /// and width, dashed when dash properties are present.
        /// </summary>
        void DrawLine(EvletroLine evletroLine, Canvas canvas)
        {
            float startX = (float)evletroLine.StartX * _pixelDensity;
            float startY = (float)evletroLine.StartY * _pixelDensity;
            float stopX = (float)evletroLine.StopX * _pixelDensity;
            // Only the stop Y is rounded up to a whole pixel after scaling; for example, 10.3 at
            // density 2 gives 20.6, which becomes 21, while the other coordinates keep their
            // fractions.
            float stopY = (float)Math.Ceiling(evletroLine.StopY * _pixelDensity);
            // The stroke width is centred on the path, so half of it falls on each side of the
            // line.
            float width = (float)evletroLine.Width * _pixelDensity;

            Paint paint = new Paint
            {
                Color = evletroLine.Color.ToAndroid(),
                AntiAlias = true,
                StrokeWidth = width
            };
            Path path = new Path();
            path.MoveTo(startX, startY);
            path.LineTo(stopX, stopY);
            // Stroke style makes the paint trace the path instead of filling it, which is what
            // gives the line its width.
            paint.SetStyle(Paint.Style.Stroke);


            if (evletroLine.EvletroDashedLineProperties != null)
            {
                // Every dash and gap length is divided by this fixed 5 after scaling, but the
                // phase is not.
                int eachSpaceWidth = 5;

                float phase = evletroLine.EvletroDashedLineProperties.Phase * _pixelDensity;
                // Android's DashPathEffect reads this array as alternating on and off lengths and
                // needs an even count of at least two entries.
                float[] interval = new float[evletroLine.EvletroDashedLineProperties.Interval.Length];

                for (int i = 0; i < evletroLine.EvletroDashedLineProperties.Interval.Length; i++)
                {
                    // For example, an interval entry of 10 at density 2 becomes 10 * 2 / 5 = 4 px.
                    interval[i] = evletroLine.EvletroDashedLineProperties.Interval[i] * _pixelDensity / eachSpaceWidth;
                }

                paint.SetPathEffect(new DashPathEffect(interval, phase));
            }

            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Paints a filled circle; with a positive stroke it first draws a ring and then a fill
        /// inset by the ring's width, so the whole circle stays within the model radius.
        /// </summary>
        void DrawCircle(EvletroCircle evletroCircle, Canvas canvas)
        {

            float x = (float)evletroCircle.X * _pixelDensity;
            float y = (float)evletroCircle.Y * _pixelDensity;
            float radius = (float)evletroCircle.Radius * _pixelDensity;

            float strokeWidth = (float)evletroCircle.Stroke * _pixelDensity;

            Paint fillPaint = new Paint
            {
                Color = evletroCircle.FillColor.ToAndroid(),
                AntiAlias = true
            };

            if (strokeWidth > 0)
            {
                Paint strokePaint = new Paint
                {
                    Color = evletroCircle.StrokeColor.ToAndroid(),
                    AntiAlias = true,
                    StrokeWidth = strokeWidth
                };
                strokePaint.SetStyle(Paint.Style.Stroke);
                // The stroke is centred on the circle, so placing it at radius minus half the
                // stroke keeps its outer edge at the model radius: radius 20 with stroke 4 gives a
                // ring centred at 18 that covers 16 to 20.
                canvas.DrawCircle(x, y, radius - (strokeWidth / 2), strokePaint);
                // The fill is drawn after the ring with the radius reduced by the full stroke (16
                // in the example above), so it meets the ring's inner edge.
                canvas.DrawCircle(x, y, radius - strokeWidth, fillPaint);
            } 
            else
            {
                canvas.DrawCircle(x, y, radius, fillPaint);
            }
        }

        /// <summary>
        /// Paints a rectangle with an optional gradient fill, an optional inner border and optional
        /// rounded corners; the same radius is used for both the x and y corner radii.
        /// </summary>
        void DrawRectangle(EvletroRectangle evletroRectangle, Canvas canvas)
        {
            float left = (float)evletroRectangle.Left * _pixelDensity;
            float top = (float)evletroRectangle.Top * _pixelDensity;
            float right = (float)evletroRectangle.Right * _pixelDensity;
            float bottom = (float)evletroRectangle.Bottom * _pixelDensity;

            float strokeWidth = (float)evletroRectangle.Stroke * _pixelDensity;

            float borderRadius = (float)evletroRectangle.BorderRadius * _pixelDensity;

            Paint fillPaint = new Paint
            {
                Color = evletroRectangle.FillColor.ToAndroid(),
                AntiAlias = true
            };

            if (evletroRectangle.EvletroBrush != null)
            {
                // The gradient runs vertically from canvas y 0, not from the rectangle's top, down
                // to the height times Offset[1], going from Color[0] to Color[1]; Clamp holds
                // Color[1] below that. For example, a height of 100 with Offset[1] 0.5 blends over
                // y 0 to 50. Both the Color and Offset arrays must have at least two entries.
                Shader shader = new LinearGradient(0, 0, 0, (bottom - top) * (float)evletroRectangle.EvletroBrush.Offset[1], evletroRectangle.EvletroBrush.Color[0].ToAndroid(), evletroRectangle.EvletroBrush.Color[1].ToAndroid(), Shader.TileMode.Clamp);
                fillPaint.SetShader(shader);
            }

            // The stroke is centered half a stroke inside the bounds and the fill is inset by the
            // full stroke width, so a 4 px stroke shows as a border from 0 to 4 px inside them.
            if (strokeWidth > 0)
            {
                Paint strokePaint = new Paint
                {
                    Color = evletroRectangle.StrokeColor.ToAndroid(),
                    AntiAlias = true,
                    StrokeWidth = strokeWidth
                };
                strokePaint.SetStyle(Paint.Style.Stroke);
                // The same corner radius is applied to both the stroke rectangle and the smaller
                // fill rectangle inside it.
                if (borderRadius > 0)
                {
                    RectF rect = new RectF(left + strokeWidth / 2, top + strokeWidth / 2, right - strokeWidth / 2, bottom - strokeWidth / 2);
                    RectF fillRect = new RectF(left + strokeWidth, top + strokeWidth, right - strokeWidth, bottom - strokeWidth);
                    canvas.DrawRoundRect(rect, borderRadius, borderRadius, strokePaint);
                    canvas.DrawRoundRect(fillRect, borderRadius, borderRadius, fillPaint);
                }
                else
                {
                    RectF rect = new RectF(left + strokeWidth / 2, top + strokeWidth / 2, right - strokeWidth / 2, bottom - strokeWidth / 2);
                    RectF fillRect = new RectF(left + strokeWidth, top + strokeWidth, right - strokeWidth, bottom - strokeWidth);
                    canvas.DrawRect(rect, strokePaint);
                    canvas.DrawRect(fillRect, fillPaint);
                }
            }
            else
            {
                // Without a stroke, the fill covers the full scaled bounds.
                if (borderRadius > 0)
                {
                    RectF rect = new RectF(left, top, right, bottom);
                    canvas.DrawRoundRect(rect, borderRadius, borderRadius, fillPaint);
                }
                else
                {
                    RectF rect = new RectF(left, top, right, bottom);
                    canvas.DrawRect(rect, fillPaint);
                }
            }
        }

        /// <summary>
        /// Builds the same bubble outline twice, filling it first and then stroking it, so the
        /// border is painted over the fill's edge.
        /// </summary>
        void DrawBubble(EvletroBubble evletroBubble, Canvas canvas)
        {
            float strokeWidth = (float)evletroBubble.Stroke * _pixelDensity;
            Paint fillPaint = new Paint
            {
                Color = evletroBubble.FillColor.ToAndroid(),
                StrokeWidth = strokeWidth,
                AntiAlias = true
            };
            fillPaint.SetStyle(Paint.Style.Fill);
            DrawBubble(evletroBubble, canvas, fillPaint);

            Paint paint = new Paint
            {
                Color = evletroBubble.StrokeColor.ToAndroid(),
                StrokeWidth = strokeWidth,
                AntiAlias = true
            }; 
            paint.SetStyle(Paint.Style.Stroke);
            DrawBubble(evletroBubble, canvas, paint);
        }

        /// <summary>
        /// Traces a rounded rectangle, inset by half the stroke, with a downward tail on its bottom
        /// edge, and draws it with the given paint; the path runs clockwise from the middle of the
        /// top edge.
        /// </summary>
        void DrawBubble(EvletroBubble evletroBubble, Canvas canvas, Paint paint)
        {
            float strokeWidth = (float)evletroBubble.Stroke * _pixelDensity;

            // Each edge is inset by half the stroke so that the centred stroke stays inside the
            // model rectangle instead of spilling past it.
            float left = (float)evletroBubble.RectLeft * _pixelDensity + strokeWidth / 2;
            float top  = (float)evletroBubble.RectTop * _pixelDensity + strokeWidth / 2;
            float right = (float)evletroBubble.RectRight * _pixelDensity - strokeWidth / 2;
            float bottom = (float)evletroBubble.RectBottom * _pixelDensity - strokeWidth / 2;

            float borderRadius = (float)evletroBubble.BorderRadius * _pixelDensity;

            // X position of the tail's vertical right edge, inset by half the stroke like the
            // right edge.
            float triangleRight = (float)evletroBubble.BubbleTriangleXRight * _pixelDensity - strokeWidth / 2;

            Path path = new Path();
            path.MoveTo(left + (right - left) / 2, top);

            // top left -> right
            path.LineTo(right - borderRadius, top);
            RectF topRightArcRect = new RectF(right - borderRadius * 2, top, right, top + borderRadius * 2);
            // Android arc angles start at 3 o'clock and sweep clockwise, so 270 begins at the top
            // and a 90-degree sweep ends on the right side; passing false for the last argument
            // joins the arc to the current point with a line.
            path.ArcTo(topRightArcRect, 270, 90, false);

            // top right -> down
            path.LineTo(right, bottom - borderRadius);
            RectF bottomRightArcRect = new RectF(right - borderRadius * 2, bottom - borderRadius * 2, right, bottom);
            path.ArcTo(bottomRightArcRect, 0, 90, false);

            // bottom right -> bottom left
            path.LineTo(triangleRight, bottom);
            // The tail tip sits 40 density units below the bottom edge at triangleRight, then the
            // path returns to the bottom edge at 70 percent of the right coordinate; for right 200
            // that gives x 140, measured from the canvas origin and not from left.
            path.LineTo(triangleRight, bottom + 40 * _pixelDensity);
            path.LineTo(0.7f * right, bottom);
            path.LineTo(left + borderRadius, bottom);
            RectF bottomLeftArcRect = new RectF(left, bottom - borderRadius * 2, left + borderRadius * 2, bottom);
            path.ArcTo(bottomLeftArcRect, 90, 90, false);

            // left bottom -> top right
            path.LineTo(left, top + borderRadius);
            RectF topLeftArcRect = new RectF(left, top, left + borderRadius * 2, top + borderRadius * 2);
            path.ArcTo(topLeftArcRect, 180, 90, false);

            // Closing the path joins the top-left arc back to the starting point in the middle of
            // the top edge.
            path.Close();

            canvas.DrawPath(path, paint);
        }

    }
}
