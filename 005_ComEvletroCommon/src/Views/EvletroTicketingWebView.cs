/*
 * Web view for a ticketing and payment flow that reports the flow's outcome through
 * ActionFinished, found in the query parameters of navigated URLs. On iOS it hooks its own
 * Navigating event; elsewhere outside code must call NavigatingAction. Clearing the cache is left
 * to an action assigned from outside.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Views
{
    public class EvletroTicketingWebView : WebView
    {
        /// <summary>
        /// Navigate sets this together with Source, so bindings can see the last requested URL.
        /// </summary>
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
                "Uri", typeof(string), typeof(EvletroTicketingWebView), default(string));

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }
        public Action ClearCacheAction { get; set; }

        public event EventHandler<string> ActionFinished;

        public EvletroTicketingWebView()
        {
            if (Device.RuntimePlatform == Device.iOS) { this.Navigating += EvletroTicketingWebView_Navigating; }
        }


        void EvletroTicketingWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            NavigatingAction(e.Url, e);

            // The outcome check runs first, so a whitelisted URL is still checked for outcomes
            // before it is cancelled and opened in the system browser.
            if(Util.AppConfig.Instance.EvletroTicketingConfig != null && Util.AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_WebViewWhitelistForExternalLinks.Contains(e.Url))
            {
                e.Cancel = true;
                Device.OpenUri(new Uri(e.Url, UriKind.Absolute));
            }
        }

       /// <summary>
       /// Exact parameter texts that end the flow.
       /// </summary>
       public List<string> AcceptedActions { get; } = new List<string>()
                {"step=verifyemail", "step=finished", "step=editPaymentSuccess","step=editPaymentCancel", "message=paymentConfirmFailedMismatch",
                    "message=cancelledByUser", "message=paymentConfirmCallAborted", "message=paymentConfirmCallNotPossible",
                    "message=paymentConfirmCallRejected", "message=paymentConfirmCallFailed"};
        public void NavigatingAction(string url, WebNavigatingEventArgs e = null)
        {
            EvletroLogger.d($"EvletroTicketingWebViewPage - {url}");
            // Drops a trailing slash so that a last parameter such as step=finished/ still matches
            // exactly.
            if (url.EndsWith("/"))
                 url = url.Substring(0, url.Length - 1);

            // Only the text after the first '?' is examined, and a URL without one raises nothing.
            string[] elements = url.Split('?');
            if(elements.Length > 1)
            {
                string[] parametersArray = elements[1].Split('&');
                bool containsOrderIds = false;
                bool containsPayId = false;
                foreach (string parameter in parametersArray)
                {
                    if (parameter.StartsWith("orderIds=")) containsOrderIds = true;
                    if (parameter.StartsWith("payId=")) containsPayId = true;
                }

                // Example: ...?orderIds=5&payId=9 cancels navigation and reports the whole URL
                // rather than a single parameter.
                if(containsOrderIds & containsPayId)
                {
                    if (e != null)
                        e.Cancel = true;
                    ActionFinished?.Invoke(this, url);
                }
                else
                {
                    string[] parameters = elements[1].Split('&');
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        // With an event present, these two cancel navigation and end the loop
                        // without raising ActionFinished; without one, they fall through and are
                        // reported as accepted actions.
                        if (parameters[i].Equals("step=editPaymentCancel") || parameters[i].Equals("message=cancelledByUser"))
                            if (e != null) // for web support
                            {
                                e.Cancel = true;
                                break;
                            }
                        // Any orderId= parameter counts too, in any letter case; only the first
                        // match is reported.
                        if (AcceptedActions.Contains(parameters[i]) ||
                              parameters[i].StartsWith("orderId=", StringComparison.OrdinalIgnoreCase))
                        {

                            ActionFinished?.Invoke(this, parameters[i]);
                            break;
                        }
                    }
                }

            }
        }

        public void ClearCache()
        {
            if (ClearCacheAction != null)
                ClearCacheAction();
        }

        public void Navigate(string url)
        {
            Source = url;
            Uri = url;
        }

        public void NavigateFromString(string pspData)
        {
            // Loads raw HTML instead of a URL, and Uri keeps its previous value.
            Source = new HtmlWebViewSource() { Html = pspData };
        }
    }
}
