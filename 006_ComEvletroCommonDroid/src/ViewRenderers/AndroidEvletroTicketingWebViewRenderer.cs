using System;

using Android.Graphics;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;
using WebViewClient = Android.Webkit.WebViewClient;
using Android.Content;
using Com.Evletro.Common.Droid.Util;
using Android.Webkit;

namespace Com.Evletro.Common.Droid.ViewRenderers
{
    /// <summary>
    /// Anpassungen am WebView-Renderer.
    /// </summary>
    public class AndroidEvletroTicketingWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="context"></param>
        public AndroidEvletroTicketingWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Nativen WebView nach den eigenen Wünschen anpassen.
        /// <note>Wird nur aufgerufen, wenn die Ansicht erstellt wird.</note>
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            // Remove the clear action from the old element so it no longer calls into this
            // renderer.
            if (e.OldElement != null)
            {
                ((EvletroTicketingWebView)e.OldElement).ClearCacheAction = null;
            }

            if (e.NewElement != null)
            {
                // WebView implements an own WebViewClient for URL interception
                Control.SetWebViewClient(new Client(Context, (EvletroTicketingWebView)e.NewElement));
                ((EvletroTicketingWebView)e.NewElement).ClearCacheAction = ClearCache;
            }
        }

        /// <summary>
        /// Methode zum Löschen des Cache des Ticketing Webviews. Wird aufgerufen, wenn man auf die neue Ticketingoberfläche klickt
        /// </summary>
        void ClearCache()
        {
            // Clear cache
            CookieManager.Instance.RemoveSessionCookie();
            // Removes session cookies and then all cookies. Flush writes the cookie store to disk
            // so the removal persists.
            CookieManager.Instance.RemoveSessionCookies(null);
            CookieManager.Instance.RemoveAllCookie();
            CookieManager.Instance.Flush();
        }
        /// <summary>
        /// WebViewClient for intercepting web requests
        /// </summary>
        class Client : WebViewClient
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="Client"/> class.
            /// </summary>
            /// <param name="context">Context.</param>
            /// <param name="webview">Web view.</param>
            public Client(Context context, EvletroTicketingWebView webview)
            {
                _context = context;
                _webview = webview;
            }

            private EvletroTicketingWebView _webview;
            private Context _context;

            /// <summary>
            /// Give the host application a chance to take control when a URL is about to be loaded in the current WebView.
            /// </summary>
            /// <returns><c>true</c>, if URL should be overridden, <c>false</c> otherwise.</returns>
            /// <param name="view">View.</param>
            /// <param name="url">URL.</param>
            public override bool ShouldOverrideUrlLoading(WebView view, string url)
            {
                string oldUrl = url;

                EvletroLogger.d(url);

                // The trailing slash is dropped so the last parameter matches exactly. Example:
                // "payId=7/" becomes "payId=7".
                if (url.EndsWith("/"))
                {
                    url = url.Substring(0, url.Length - 1);
                }

                // Only the part after the first '?' is read as parameters.
                string[] splittedUrl = url.Split('?', StringSplitOptions.None);
                
                if (splittedUrl.Length > 1)
                {
                    var splittedParameter = splittedUrl[1].Split('&', StringSplitOptions.None);

                    bool hasOrderId = false;
                    bool hasPayId = false;
                    foreach(string param in splittedParameter)
                    {
                        if (param.StartsWith("orderIds="))
                        {
                            hasOrderId = true;
                        }
                        if (param.StartsWith("payId="))
                        {
                            hasPayId = true;
                        }
                    }

                    // Both orderIds and payId must be present to count as a payment redirect. The
                    // URL goes to NavigatingAction, and the WebView does not load it.
                    if (hasOrderId && hasPayId)
                    {
                        // payment: close PayPal webview after redirect is calles from backend
                        // consider only string in which param exists
                        // MEX closes pay pal tab only after the redirect_after_pay is calles from backend
                        // no paypal check in webview for mex payment
                        _webview.NavigatingAction(url, null); 
                        return true;
                    }
                    
                    for (int i = 0; i < splittedParameter.Length; i++)
                    {
                        // A parameter must equal an accepted action exactly, or start with
                        // "orderId=" in any case. Note that "orderIds=" also matches.
                        if (_webview.AcceptedActions.Contains(splittedParameter[i]) || splittedParameter[i].StartsWith("orderId=", StringComparison.OrdinalIgnoreCase))
                        {
                            _webview.NavigatingAction(url, null);
                            return true;
                        }
                    }
                }

                // The whitelist is matched against the URL as received, with any trailing slash,
                // and is then opened in an external app.
                if(AppConfig.Instance.EvletroTicketingConfig != null && 
                   AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_WebViewWhitelistForExternalLinks.Contains(oldUrl))
                {
                    Intent i = new Intent(Intent.ActionView, Android.Net.Uri.Parse(url));
                    ((Android.App.Activity)Forms.Context).StartActivity(i);
                    return true;
                }
                
                // Everything else follows the default WebView handling.
                return base.ShouldOverrideUrlLoading(view, url);
            }
        }
    }
}
