using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// Web view that loads a URL or a cached local file and tells when going back or forward
    /// becomes possible or impossible.
    /// </summary>
    public class EvletroWebView : WebView
    {
        public event EventHandler CanNavigateChanged;

        /// <summary>
        /// The address first loaded, to come back to when a navigation is turned away.
        /// </summary>
        public string InitUrl { get; set; }

        public EvletroWebView()
        {
            PropertyChanged += OnPropertyChanged;
            Navigating += (sender, e) => OnNavigating(sender, e);
        }

        /// <summary>
        /// Called before each navigation; subclasses may cancel it. The first address loaded is
        /// kept as InitUrl.
        /// </summary>
        public virtual void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (InitUrl == null)
            {
                InitUrl = e.Url;
            }
        }

        /// <summary>
        /// isLocalFile marks url as a path of a file cached on the device.
        /// </summary>
        public void Navigate(string url, bool isLocalFile = false)
        {
            if (isLocalFile && !url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
            {
                url = new Uri(url).AbsoluteUri;
            }
            Source = new UrlWebViewSource { Url = url };
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CanGoBackProperty.PropertyName || e.PropertyName == CanGoForwardProperty.PropertyName)
            {
                CanNavigateChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
