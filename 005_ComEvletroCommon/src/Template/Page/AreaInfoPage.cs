/*
 * Shows a URL in a web view under an icon, with an optional close button that pops the current
 * modal page. The constructor stores the URL and flag, builds the grid and web view, and only then
 * starts navigation, because navigation needs the web view that the layout step creates. The first
 * navigation shows a shared progress view through MessagingCenter and each finished navigation
 * hides it, so later reloads run without the overlay.
 */
using System;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Template.Page
{
    /// <summary>
    /// Page to open a url inside a webview.
    /// </summary>
    public class AreaInfoPage : EvletroContentPage
    {
        /// <summary>
        /// Instantiates whatever TEMPLATE_TYPE currently holds, so an app can swap in a subclass;
        /// that type needs a public constructor taking (string, bool) or Activator throws.
        /// </summary>
        public static AreaInfoPage CreateInstance(string url, bool showCloseButton = true)
        {
            return (AreaInfoPage)Activator.CreateInstance(TEMPLATE_TYPE, url, showCloseButton);
        }


        public static Type TEMPLATE_TYPE = typeof(AreaInfoPage);

        /// <summary>
        /// The url to browse.
        /// </summary>
        public string Url { get; set; }

        public bool ShowCloseButton { get; private set; }

        private EvletroWebView _webView;

        public AreaInfoPage(string url, bool showCloseButton)
        {
            // ShowCloseButton must be set before InitLayout, which reads it to decide whether to
            // add the button in the third row.
            Url = url;
            ShowCloseButton = showCloseButton;
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Inits the page layout.
        /// </summary>
        private void InitLayout()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            Grid grid = new Grid();

            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Setup rows
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The button row is Auto, so without a button it takes no height and the star row of
            // the web view fills the rest.
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Image bulbSensitivity = new Image
            {
                Source = ImageHelper.GetImageSource("notify")
            };
            bulbSensitivity.HeightRequest = 50;
            bulbSensitivity.WidthRequest = 50;
            bulbSensitivity.Margin = EvletroThickness.Thickness(15, 20, 15, 5);

            _webView = new EvletroWebView
            {
                Margin = EvletroThickness.Thickness(10)
            };
            grid.Children.Add(bulbSensitivity, 0, 0);
            grid.Children.Add(_webView, 0, 1);

            if (ShowCloseButton)
            {
                grid.Children.Add(GetCloseButton(), 0, 2);
            }

            Content = grid;
        }

        private View GetCloseButton()
        {
            EvletroButton close = new EvletroButton(I18n.I18n.Get("Close"), EvletroButton.ButtonShape.RoundedRectangle, null, null, 0)
            {
                FillColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                TextColor = (Color)Application.Current.Resources["PrimaryColor"],
                Margin = EvletroThickness.Thickness(15),
                BorderRadius = 6
            };

            // Pops the top modal page, so the button only closes this page when it is the top
            // modal page.
            close.Clicked += (s, e) => {
                NavigationManager.Instance.PopModalAsync();
            };

            return close;
        }

        private bool _firstNavigation = true;

        /// <summary>
        /// Inits the web view content.
        /// </summary>
        private void InitContent()
        {
            _webView.Navigating += OnNavigating;
            _webView.Navigated += OnNavigated;

            _webView.Navigate(Url);
        }

        private void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            MessagingCenter.Send<object>(this, "HideProgressView");
        }

        private void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (_firstNavigation)
            {
                // Sends a null cancel handler before showing the progress view.
                MessagingCenter.Send<object, ProgressViewCancelledHandler>(this, "SetProgressViewOnCancel", null);
                MessagingCenter.Send<object>(this, "ShowProgressView");
            }
            // Cleared on every call, so ReloadUrl and later link loads never show the progress
            // view again, while OnNavigated still sends HideProgressView each time.
            _firstNavigation = false;
        }

        public void ReloadUrl()
        {
            _webView.Navigate(Url);
        }
    }
}
