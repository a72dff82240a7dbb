/*
 * OnMeasure and LayoutChildren share one pass, Arrange. It walks the visible children, adds up the
 * extent along the current line and starts a new line when the next child would pass the limit.
 * With place false it only sums sizes; with place true it hands each finished line to PlaceLine
 * for positioning. A change to any bindable property invalidates the layout so the pass runs
 * again. Horizontal and vertical orientation use the same code with width and height swapped.
 */
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// Lays children out in a row (Horizontal) and starts a new row when the next child does not
    /// fit; Vertical does the same in columns. Spacing between children and between rows is
    /// HorizontalSpacing and VerticalSpacing. With StretchChildren each row's children share the
    /// row's height (or a column's children its width).
    /// </summary>
    public class WrapLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(WrapLayout), StackOrientation.Horizontal, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty HorizontalSpacingProperty =
            BindableProperty.Create(nameof(HorizontalSpacing), typeof(int), typeof(WrapLayout), 5, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty VerticalSpacingProperty =
            BindableProperty.Create(nameof(VerticalSpacing), typeof(int), typeof(WrapLayout), 5, propertyChanged: OnLayoutPropertyChanged);

        public static readonly BindableProperty StretchChildrenProperty =
            BindableProperty.Create(nameof(StretchChildren), typeof(bool), typeof(WrapLayout), false, propertyChanged: OnLayoutPropertyChanged);

        public StackOrientation Orientation
        {
            get { return (StackOrientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public int HorizontalSpacing
        {
            get { return (int)GetValue(HorizontalSpacingProperty); }
            set { SetValue(HorizontalSpacingProperty, value); }
        }

        public int VerticalSpacing
        {
            get { return (int)GetValue(VerticalSpacingProperty); }
            set { SetValue(VerticalSpacingProperty, value); }
        }

        public bool StretchChildren
        {
            get { return (bool)GetValue(StretchChildrenProperty); }
            set { SetValue(StretchChildrenProperty, value); }
        }

        private static void OnLayoutPropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((WrapLayout)bindable).InvalidateLayout();
        }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            // Measured from origin 0,0 without placing anything; an infinite constraint means no
            // wrapping, so all children fall into one line.
            Size size = Arrange(0, 0, widthConstraint, heightConstraint, false);
            return new SizeRequest(size);
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            Arrange(x, y, width, height, true);
        }

        /// <summary>
        /// Places (or only measures) the visible children; returns the size taken.
        /// </summary>
        private Size Arrange(double x, double y, double width, double height, bool place)
        {
            bool horizontal = Orientation == StackOrientation.Horizontal;
            double limit = horizontal ? width : height;
            double spacing = horizontal ? HorizontalSpacing : VerticalSpacing;
            double lineSpacing = horizontal ? VerticalSpacing : HorizontalSpacing;

            // along includes a trailing spacing after each child, lineThickness is the largest
            // cross size in the current line, and across is the offset of the current line.
            double along = 0, across = 0, lineThickness = 0, longest = 0;
            int lineStart = 0;

            // Runs one step past the last child, so the null child at i == Count flushes the final
            // line.
            for (int i = 0; i <= Children.Count; i++)
            {
                View child = i < Children.Count ? Children[i] : null;
                if (child != null && !child.IsVisible)
                {
                    continue;
                }
                SizeRequest request = child?.Measure(width, height, MeasureFlags.IncludeMargins) ?? default(SizeRequest);
                double childAlong = horizontal ? request.Request.Width : request.Request.Height;
                double childAcross = horizontal ? request.Request.Height : request.Request.Width;

                // A child starts a new line only if it is not first in its line, so a child wider
                // than the limit still gets a line of its own. Example: with limit 100, spacing 5
                // and widths 40, 40, 40, along becomes 45, then 90, and 90 + 40 > 100 wraps the
                // third child.
                bool wrap = child != null && along > 0 && !double.IsInfinity(limit) && along + childAlong > limit;
                if (child == null || wrap)
                {
                    if (place)
                    {
                        PlaceLine(lineStart, i, x, y, across, lineThickness, horizontal, spacing);
                    }
                    // Drops the trailing spacing, so in the example above the first line's length
                    // is 90 - 5 = 85.
                    longest = Math.Max(longest, along - (along > 0 ? spacing : 0));
                    if (child == null)
                    {
                        break;
                    }
                    across += lineThickness + lineSpacing;
                    along = 0;
                    lineThickness = 0;
                    // Hidden children between lineStart and i are also passed to PlaceLine, which
                    // skips them.
                    lineStart = i;
                }
                along += childAlong + spacing;
                lineThickness = Math.Max(lineThickness, childAcross);
            }
            // The last line's thickness is not yet in across. Example: rows 30 and 20 high with
            // VerticalSpacing 5 give 30 + 5 + 20 = 55; with no visible children the size is 0 by
            // 0.
            double totalAcross = across + lineThickness;
            return horizontal ? new Size(longest, totalAcross) : new Size(totalAcross, longest);
        }

        private void PlaceLine(int from, int to, double x, double y, double across, double thickness, bool horizontal, double spacing)
        {
            double along = 0;
            for (int i = from; i < to; i++)
            {
                View child = Children[i];
                if (!child.IsVisible)
                {
                    continue;
                }
                // Sizes here come from an unconstrained measure, not from the constrained one
                // Arrange used to decide wrapping.
                SizeRequest request = child.Measure(double.PositiveInfinity, double.PositiveInfinity, MeasureFlags.IncludeMargins);
                // With StretchChildren the cross size becomes the line's thickness, so each child
                // in a row takes the height of the row's tallest child.
                double w = horizontal ? request.Request.Width : (StretchChildren ? thickness : request.Request.Width);
                double h = horizontal ? (StretchChildren ? thickness : request.Request.Height) : request.Request.Height;
                Rectangle bounds = horizontal
                    ? new Rectangle(x + along, y + across, w, h)
                    : new Rectangle(x + across, y + along, w, h);
                LayoutChildIntoBoundingRegion(child, bounds);
                along += (horizontal ? w : h) + spacing;
            }
        }
    }
}
