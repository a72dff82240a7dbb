/*
 * Builds a collapsible section with a tappable header row, holding an arrow image, above a
 * vertical stack of the given views. The constructor stores the collapsed flag first so that
 * CreateContentView can set the content's initial visibility. CreateHeaderView assigns
 * _expandButton, which the tap handler later updates through SetExpandState. Each tap flips
 * _isCollapsed, then shows or hides the content stack and swaps the arrow image.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public class ExpandableStack : ContentView
    {
        private View _header;
        private View _contentView;
        private Image _expandButton;
        private bool _isCollapsed;
        private List<View> _items;

        public ExpandableStack(
            View header, List<View> items, bool isCollapsed = false)
        {
            // Must be set before CreateContentView runs, because the content stack's IsVisible is
            // read from it.
            _isCollapsed = isCollapsed;
            _header = header;
            var headerView = CreateHeaderView(_header);
            _items = items;
            _contentView = CreateContentView(_items);
            var viewStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            viewStack.Children.Add(headerView);
            viewStack.Children.Add(_contentView);
            Content = viewStack;
        }

        private View CreateHeaderView(View header)
        {
            _expandButton = new Image
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Source = ImageHelper.GetImageSource("arrow_up_white", false),
                HeightRequest = 24,
                WidthRequest = 24,
            };
            
            // Indexes Application.Current.Resources by "SecondaryColor" and casts the result to
            // Color, so that resource has to exist and hold a Color when the view is built.
            var stacklayout = new StackLayout
            {
                Margin = new Thickness(0, 10, 0, 10),
                Padding = new Thickness(0, 10, 0, 10),
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 5,
                BackgroundColor = (Color)  Application.Current.Resources["SecondaryColor"]
            };

            stacklayout.Children.Add(_expandButton);
            stacklayout.Children.Add(header);

            var gesture = new TapGestureRecognizer();
            // The recognizer is attached to the whole row rather than to the arrow image alone.
            gesture.Tapped += (s, e) =>
            {
                _isCollapsed = !_isCollapsed;
                SetExpandState(_isCollapsed);
            };

            stacklayout.GestureRecognizers.Add(gesture);
            
            return stacklayout;
        }

        private View CreateContentView(List<View> items)
        {
            var stacklayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                IsVisible = !_isCollapsed,
                BackgroundColor = Color.White
            };

            // Items are added in list order, and a null list throws at items.Count.
            for (int i = 0; i < items.Count; i++)
            {
                var child = items[i];
                stacklayout.Children.Add(child);
            }

            return stacklayout;
        }

        /// <summary>
        /// Collapsed shows the down arrow and hides the content; expanded shows the up arrow and
        /// makes the content visible again.
        /// </summary>
        private void SetExpandState(bool isCollapsed)
        {
            if (isCollapsed)
            {
                _expandButton.Source = ImageHelper.GetImageSource("arrow_down_white", false);
                _contentView.IsVisible = false;
            }
            else
            {
                _expandButton.Source = ImageHelper.GetImageSource("arrow_up_white", false);
                _contentView.IsVisible = true;
            }
        }
        
    }
}
