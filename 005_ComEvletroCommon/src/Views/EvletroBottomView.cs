/*
 * Builds a bottom sheet from BottomViewParameters: a CustomSwipeGrid holding the header, an
 * optional fixed upper part and optional scrollable content. It keeps the grid's bottom anchor
 * matched to the header's measured height. A size change of the header or of the grid runs
 * TriggerSizeChanged, which first updates the header height and then puts the grid back at its
 * anchor without animation. When the grid comes to rest, the view reports the visible height and
 * passes on PositionSet. CreateInstance is the way in, since the constructor is protected and a
 * header is required.
 */
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// Sheet at the bottom of a page: a header that always stays visible and content below it,
    /// dragged between anchor points by its swipe grid.
    /// </summary>
    public class EvletroBottomView : ContentView
    {
        private readonly CustomSwipeGrid _swipeGrid;
        private readonly BottomViewParameters _parameters;
        /// <summary>
        /// Last header height passed to the grid; it starts at 0, so a header first measured at 0
        /// raises no HeaderSizeChanged.
        /// </summary>
        private double _headerHeight;

        public event EventHandler<double> HeaderSizeChanged;

        public event EventHandler<double> VisibleHeightChanged;

        public event EventHandler PositionSet;

        public CustomSwipeGrid.AnchorPointPosition? CurrentAnchorPointPosition
        {
            get { return _swipeGrid.CurrentAnchorPointPosition; }
        }

        public bool HasContent
        {
            get { return _parameters.Content != null || _parameters.NonScrollableUpperContent != null; }
        }

        /// <summary>
        /// Null when the parameters have no header.
        /// </summary>
        public static EvletroBottomView CreateInstance(BottomViewParameters parameters)
        {
            if (parameters == null || parameters.Header == null)
            {
                return null;
            }
            return new EvletroBottomView(parameters);
        }

        protected EvletroBottomView(BottomViewParameters parameters)
        {
            _parameters = parameters;
            InputTransparent = false;

            _swipeGrid = new CustomSwipeGrid
            {
                Mode = parameters.AnchorMode,
                RowSpacing = 0,
                BackgroundColor = parameters.ArrowBackground ?? Color.White
            };
            // Zero or less keeps the grid's own top anchor.
            if (parameters.AnchorPointTop > 0)
            {
                _swipeGrid.AnchorPointTop = parameters.AnchorPointTop;
            }
            // Row 0 is the header, row 1 the upper part, and row 2 takes the remaining height;
            // only row 2 scrolls.
            _swipeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _swipeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _swipeGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            _swipeGrid.Children.Add(parameters.Header, 0, 0);
            if (parameters.NonScrollableUpperContent != null)
            {
                _swipeGrid.Children.Add(parameters.NonScrollableUpperContent, 0, 1);
            }
            if (parameters.Content != null)
            {
                _swipeGrid.Children.Add(new ScrollView { Content = parameters.Content }, 0, 2);
            }
            if (parameters.AdditionalButtonsView != null)
            {
                parameters.AdditionalButtonsView.IsVisible = false;
            }
            // A positive MaxHeight fixes the grid height and pins the grid to the bottom of the
            // view.
            if (parameters.MaxHeight > 0)
            {
                _swipeGrid.HeightRequest = parameters.MaxHeight;
                _swipeGrid.VerticalOptions = LayoutOptions.End;
            }

            parameters.Header.SizeChanged += (sender, e) => TriggerSizeChanged();
            _swipeGrid.SizeChanged += (sender, e) => TriggerSizeChanged();
            _swipeGrid.PositionSet += (sender, e) =>
            {
                // Visible height is the grid height less its downward shift, e.g. a grid 600 high
                // moved 510 down leaves 90 visible.
                VisibleHeightChanged?.Invoke(this, _swipeGrid.Height - _swipeGrid.TranslationY);
                PositionSet?.Invoke(this, EventArgs.Empty);
            };
            Content = _swipeGrid;
        }

        /// <summary>
        /// Takes the header height again and moves the sheet to its position for the new size.
        /// </summary>
        public void TriggerSizeChanged()
        {
            double headerHeight = _parameters.Header.Height;
            // Height is negative before the first layout, so both that case and an unchanged
            // height skip the update.
            if (headerHeight >= 0 && headerHeight != _headerHeight)
            {
                _headerHeight = headerHeight;
                _swipeGrid.BottomVisibleHeight = headerHeight;
                HeaderSizeChanged?.Invoke(this, headerHeight);
            }
            // A position once set is kept across size changes; before that, the parameters'
            // position applies, or Bottom when that is Undefined too.
            CustomSwipeGrid.AnchorPointPosition position = _swipeGrid.CurrentAnchorPointPosition;
            if (position == CustomSwipeGrid.AnchorPointPosition.Undefined)
            {
                position = _parameters.Position == CustomSwipeGrid.AnchorPointPosition.Undefined ? CustomSwipeGrid.AnchorPointPosition.Bottom : _parameters.Position;
            }
            // Runs after BottomVisibleHeight is set, because the bottom anchor is the grid height
            // minus the header height.
            _swipeGrid.SetPosition(position, false);
        }

        public void SetPosition(CustomSwipeGrid.AnchorPointPosition position, bool animated)
        {
            _swipeGrid.SetPosition(position, animated);
        }

        /// <summary>
        /// The top position when the sheet has content, else the bottom one.
        /// </summary>
        public void TranslateToBottomOrTopPosition()
        {
            SetPosition(HasContent ? CustomSwipeGrid.AnchorPointPosition.Top : CustomSwipeGrid.AnchorPointPosition.Bottom, true);
        }
    }
}
