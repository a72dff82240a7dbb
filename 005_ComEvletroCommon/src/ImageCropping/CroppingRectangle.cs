/*
 * Keeps a crop rectangle inside a fixed bounding rectangle, optionally held to a width-to-height
 * ratio, and reshapes it from pointer input. The constructor places a starting rectangle inset 10%
 * from each side of the bounds. Callers use GetCornerIndex and HitTest to decide whether a touch
 * grabs a corner or the body, then call MoveCorner or MoveRect, which change Rect while clamping
 * it to the bounds. Corner indices 0 to 3 run top-left, top-right, bottom-right, bottom-left, the
 * order of Corners, and MoveCorner's switch cases depend on that order.
 */
using System;
using SkiaSharp;

namespace Com.Evletro.Common.ImageCropping
{
    public class CroppingRectangle
    {
        /// <summary>
        /// Bounds that every move and corner drag is clamped to.
        /// </summary>
        SKRect _maxRect;
        /// <summary>
        /// Width divided by height; null means the rectangle may take any shape.
        /// </summary>
        float? _aspectRatio;
        /// <summary>
        /// Smallest width and height that MoveCorner keeps when a corner is dragged. The
        /// constructor does not apply it.
        /// </summary>
        const float MINIMUM = 300;

        public SKRect Rect { get; set; }

        /// <summary>
        /// Builds a new array on each read from the current Rect, so changing it does not change
        /// the rectangle.
        /// </summary>
        public SKPoint[] Corners
        {
            get
            {
                return new SKPoint[]
                {
                    new SKPoint(Rect.Left, Rect.Top),
                    new SKPoint(Rect.Right, Rect.Top),
                    new SKPoint(Rect.Right, Rect.Bottom),
                    new SKPoint(Rect.Left, Rect.Bottom)
                };
            }
        }

        public CroppingRectangle(SKRect maxRect, float? aspectRatio = null)
        {
            _maxRect = maxRect;
            _aspectRatio = aspectRatio;

            // rectangle covering 80% of the image
            Rect = new SKRect(
                0.9F * maxRect.Left + 0.1F * maxRect.Right,
                0.9F * maxRect.Top + 0.1F * maxRect.Bottom,
                0.1F * maxRect.Left + 0.9F * maxRect.Right,
                0.1F * maxRect.Top + 0.9F * maxRect.Bottom);

            if (aspectRatio != null)
            {
                var rect = Rect;
                var ar = aspectRatio.Value;
                
                // If the rectangle is too wide for the ratio, width is reduced and recentred;
                // otherwise height is. Example: bounds (0,0,1000,500) and ratio 1 give an 800 by
                // 400 start; 800 > 400, so width becomes 400 with Left = (1000 - 400) / 2 = 300.
                if (rect.Width > ar * rect.Height)
                {
                    var newWidth = ar * rect.Height;
                    rect.Left = (maxRect.Width - newWidth) / 2;
                    rect.Right = rect.Left + newWidth;
                }
                else
                {
                    var newHeight = rect.Width / ar;
                    rect.Top = (maxRect.Height - newHeight) / 2;
                    rect.Bottom = rect.Top + newHeight;
                }

                Rect = rect;
            }
        }

        /// <summary>
        /// Slides the rectangle so its centre goes to the point, keeping its size. Each axis offset
        /// is capped so no edge leaves the bounds. Example: centre x 300, right edge 500, bounds
        /// right 1000, point x 900; dx = 600 is capped to 500 and the right edge lands at 1000.
        /// </summary>
        public void MoveRect(SKPoint point)
        {
            var rect = Rect;

            var dx = point.X - rect.MidX;
            var dy = point.Y - rect.MidY;

            float move_dx = 0, move_dy = 0;

            if (dx >= 0)
            {
                move_dx = Math.Min(dx, _maxRect.Right - rect.Right);
            }
            else
            {
                move_dx = Math.Max(dx, _maxRect.Left - rect.Left);
            }

            if (dy >= 0)
            {
                move_dy = Math.Min(dy, _maxRect.Bottom - rect.Bottom);
            }
            else
            {
                move_dy = Math.Max(dy, _maxRect.Top - rect.Top);
            }

            rect.Offset(move_dx, move_dy);

            Rect = rect;
        }

        /// <summary>
        /// Moves the dragged corner to the point while the opposite corner stays put. An index
        /// outside 0 to 3 leaves Rect unchanged.
        /// </summary>
        public void MoveCorner(int index, SKPoint point)
        {
            var rect = Rect;

            switch (index)
            {
                case 0:
                    // The inner Max/Min clamps to the bounds, and the outer one then keeps MINIMUM
                    // to the opposite edge. When the two limits conflict, the minimum size wins.
                    rect.Left = Math.Min(Math.Max(point.X, _maxRect.Left), rect.Right - MINIMUM);
                    rect.Top = Math.Min(Math.Max(point.Y, _maxRect.Top), rect.Bottom - MINIMUM);
                    break;

                case 1:
                    rect.Right = Math.Max(Math.Min(point.X, _maxRect.Right), rect.Left + MINIMUM);
                    rect.Top = Math.Min(Math.Max(point.Y, _maxRect.Top), rect.Bottom - MINIMUM);
                    break;

                case 2:
                    rect.Right = Math.Max(Math.Min(point.X, _maxRect.Right), rect.Left + MINIMUM);
                    rect.Bottom = Math.Max(Math.Min(point.Y, _maxRect.Bottom), rect.Top + MINIMUM);
                    break;

                case 3:
                    rect.Left = Math.Min(Math.Max(point.X, _maxRect.Left), rect.Right - MINIMUM);
                    rect.Bottom = Math.Max(Math.Min(point.Y, _maxRect.Bottom), rect.Top + MINIMUM);
                    break;
            }

            // The dimension that is too large for the ratio is shortened on the dragged corner's
            // side, so the opposite corner stays anchored. Example: ratio 2 with a 600 by 400
            // rectangle; 600 is not above 800, so height becomes 300, and for corner 0 Top moves
            // to Bottom - 300.
            if (_aspectRatio != null)
            {
                var ar = _aspectRatio.Value;

                if (rect.Width > ar * rect.Height)
                {
                    var newWidth = ar * rect.Height;

                    switch (index)
                    {
                        case 0:
                        case 3:
                            rect.Left = rect.Right - newWidth;
                            break;

                        case 1:
                        case 2:
                            rect.Right = rect.Left + newWidth;
                            break;
                    }
                }
                else
                {
                    var newHeight = rect.Width / ar;

                    switch (index)
                    {
                        case 0:
                        case 1:
                            rect.Top = rect.Bottom - newHeight;
                            break;

                        case 2:
                        case 3:
                            rect.Bottom = rect.Top + newHeight;
                            break;
                    }
                }
            }

            Rect = rect;
        }

        /// <summary>
        /// Returns the index of the first corner, in Corners order, whose distance to the point is
        /// strictly less than radius, or -1 if there is none. When corners overlap, the lower index
        /// wins.
        /// </summary>
        public int GetCornerIndex(SKPoint point, float radius)
        {
            var corners = Corners;

            for (int i = 0; i < corners.Length; i++)
            {
                var diff = point - corners[i];

                if (Math.Sqrt(diff.X*diff.X + diff.Y*diff.Y) < radius)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The edges count as inside the rectangle.
        /// </summary>
        public bool HitTest(SKPoint point)
        {
            var x = point.X;
            var y = point.Y;

            if (x >= Rect.Left)
                if (x <= Rect.Right)
                    if (y >= Rect.Top)
                        if (y <= Rect.Bottom)
                        {
                            return true;
                        }

            return false;
        }
    }
}
