/*
 * Tracks a web view's position in its own history by handling its Navigated event, and shows back
 * and forward arrow images only while a move in that direction is possible. The constructor
 * subscribes to the event and starts with everything hidden. Each event first updates the index
 * and page counter, then recomputes visibility from them. CreateNavigatorView lays the two images
 * out side by side in the grid. Each call adds another row definition and adds the images again.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;

namespace Com.Evletro.Companion.Views
{
    public class EvletroWebViewNavigatorView
    {
        private int _newPageCounter;
        private int _currentPageIndex;

        private Image _backButton;
        private Image _forwardButton;
        private Grid _navigationView;
        private EvletroWebView _webView;

        public EvletroWebViewNavigatorView(EvletroWebView webView)
        {
            // Starting at -1 means the first NewPage event lifts the index to 0, so no back arrow
            // is shown on the first page.
            _currentPageIndex = -1;
            _backButton = new Image {IsVisible = false};
            _forwardButton = new Image {IsVisible = false};
            _navigationView = new Grid() {IsVisible = false};
            _webView = webView;
            _webView.Navigated += _webView_Navigated;
        }

        /// <summary>
        /// _newPageCounter counts pages in the history, and _currentPageIndex tracks the position among
        /// them, starting at -1 so the first page is index 0.
        /// </summary>
        private void _webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (e.NavigationEvent.Equals(WebNavigationEvent.NewPage))
            {
                _currentPageIndex++;
                // A new page cuts off any forward history. With pages 0..2, going back gives index
                // 1. A new page then gives index 2 and counter 3, so CanGoForward is false again.
                _newPageCounter = _currentPageIndex + 1;
            }

            if (e.NavigationEvent.Equals(WebNavigationEvent.Forward))
            {
                _currentPageIndex++;
            }
            else if (e.NavigationEvent.Equals(WebNavigationEvent.Back))
            {
                _currentPageIndex--;
            }


            // Buttons and the bar are hidden, then made visible again when back or
            // forward is possible.
            _backButton.IsVisible = false;
            _forwardButton.IsVisible = false;
            _navigationView.IsVisible = false;
            // Bar visibility is the OR of the two checks: it shows if either arrow is shown.
            if (CanGoBack())
            {
                _backButton.IsVisible = true;
                _navigationView.IsVisible = true;
            }

            if (CanGoForward())
            {
                _forwardButton.IsVisible = true;
                _navigationView.IsVisible = true;
            }
        }

        private bool CanGoBack()
        {
            // True from the second page onward, since index 0 is the oldest page.
            if (_currentPageIndex > 0)
            {
                return true;
            }

            return false;
        }

        private bool CanGoForward()
        {
            // Example: counter 3 and index 1 gives 1 < 2, so forward is possible. At index 2 it is
            // not.
            if (_currentPageIndex < _newPageCounter - 1)
            {
                return true;
            }

            return false;
        }

        public View CreateNavigatorView()
        {
            _navigationView.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});

            _backButton.Source = ImageHelper.GetImageSource("direction_left");
            _forwardButton.Source = ImageHelper.GetImageSource("direction_right");

            // Back is placed in column 0 and forward in column 1 of the single auto-height row.
            _navigationView.Children.Add(_backButton, 0, 0);
            _navigationView.Children.Add(_forwardButton, 1, 0);

            return _navigationView;
        }
    }
}
