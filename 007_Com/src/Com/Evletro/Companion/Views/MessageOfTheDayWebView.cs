/*
 * Hosts the message-of-the-day page and decides what each navigation inside it does. Close URLs
 * cancel navigation and raise MessageOfTheDayClosed. Outside web links open in the system browser,
 * and links with other schemes also close. After each navigation it measures the page height
 * through a renderer-supplied JavaScript delegate, caps it to the screen and reports it through
 * MessageOfTheDaySizeChanged.
 */
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Evletro.Companion.Util;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views
{
    public class MessageOfTheDayWebView : EvletroWebView
    {
        /// <summary>
        /// OneWayToSource lets the platform renderer push its JavaScript-evaluation delegate into
        /// this property rather than reading one from it.
        /// </summary>
        public static BindableProperty EvaluateJavascriptProperty = BindableProperty.Create("EvaluateJavascript", typeof(Func<string, Task<string>>), typeof(EvletroWebView), null,
            BindingMode.OneWayToSource, null, null, null, null, null);

        private readonly string _sidebarMenuEntry;
        public event EventHandler<double> MessageOfTheDaySizeChanged;
        public event EventHandler MessageOfTheDayClosed;

        /// <summary>
        /// Injects JavaScript into our WebView (https://github.com/xamarin/Xamarin.Forms/blob/master/Xamarin.Forms.Platform.Android/Renderers/WebViewRenderer.cs#L445)
        /// </summary>
        public Func<string, Task<string>> EvaluateJavascript
        {
            get { return GetValue(EvaluateJavascriptProperty) as Func<string, Task<string>>; }
            set { SetValue(EvaluateJavascriptProperty, value); }
        }

        public MessageOfTheDayWebView(string sidebarMenuEntry = null)
        {
            _sidebarMenuEntry = sidebarMenuEntry;
            // Subscribed for the view's lifetime, so the height is recalculated after every
            // navigation, not just the first.
            Navigated += OnNavigated;
        }

        public override void OnNavigating(object sender, WebNavigatingEventArgs e)
        {
            base.OnNavigating(sender, e);
            var url = e.Url;
            // These exact URLs are the page's way to ask to be closed; cancelling keeps the web
            // view from trying to load them.
            if (url.Equals("zenbetec://close") || url.Equals("http://zenbetec.motd/?command=close") || url.Equals("https://zenbetec.motd/?command=close"))
            {
                e.Cancel = true;
                MessageOfTheDayClosed?.Invoke(this, null);
                if (ProfileManager.Instance.HasAppSetting("LastUsedPage") &&
                    AppConfig.Instance.MessageOfTheDay_Sidebar &&
                    _sidebarMenuEntry == null)
                {
                    string lastUsedPageTag = ProfileManager.Instance.GetAppSetting("LastUsedPage", null).ToString();
                    var validLastUsedTags = AppConfig.Instance.OpeningPageValidLastUsedTags;

                    if (validLastUsedTags.Contains(lastUsedPageTag))
                    {
                        DependencyService.Get<ISidebarMessageOfTheDay>().InitSidebarMessageOfTheDay(lastUsedPageTag.ToLower());
                    }
                }
            }
            else if (url.StartsWith("http:") || url.StartsWith("https:"))
            {
                // Only links that are not themselves a configured message URL are sent to the
                // system browser. Resetting Source to InitUrl keeps the message page showing
                // inside the web view.
                if (!IsMessageOftheDay(url))
                {
                    MainThreadHelper.InvokeOnMainThread(
                        () =>
                        {
                            e.Cancel = true;
                            Source = InitUrl;
                            Device.OpenUri(new Uri(url));
                        });
                }
            }
            else
            {
                // Non-web schemes that are not a configured message URL are treated like a close
                // request.
                if (!IsMessageOftheDay(url))
                {
                    e.Cancel = true;
                    MessageOfTheDayClosed?.Invoke(this, null);
                }
            }
        }

        private bool IsMessageOftheDay(string url)
        {
            if (url == null)
            {
                return false;
            }
            var initUrlPart = GetUrlWithoutProtocol(url);
            foreach (var motd in AppConfig.Instance.MessageOfTheDayUrl.Values)
            {
                if (initUrlPart.Equals(GetUrlWithoutProtocol(motd), StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        private string GetUrlWithoutProtocol(string url)
        {
            if (url == null)
            {
                return null;
            }
            var i = url.IndexOf("://", StringComparison.InvariantCulture);
            if (i >= 0)
            {
                url = url.Substring(i + 3);
            }
            return url;
        }

        private async void OnNavigated(object sender, WebNavigatedEventArgs e)
        {
            try
            {
                // https://stackoverflow.com/questions/9338790/calculating-div-height
                string heightFunction = "document.body.scrollHeight";
                string documentHeightFunction = "document.documentElement.scrollHeight";

                // If the renderer has not supplied the delegate, or returns text that is not a
                // number, the exception is caught below and only logged, leaving the height
                // unchanged.
                string nativeWebViewHeight = await EvaluateJavascript(heightFunction);
                string nativeDocumentHeight = await EvaluateJavascript(documentHeightFunction);
                EvletroLogger.d("MOTDWebView nativeWebViewHeight" + nativeWebViewHeight + " or " + nativeDocumentHeight);
                var devInfo = DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.NewInstance);

                // Takes the larger of the two measurements, then caps it to the screen minus the
                // status bar. Body 300 and document 420 give 420, and a screen of 800 with a 20
                // status bar leaves it at 420. On Android the status bar is divided by pixel
                // density, so 60 at density 3 subtracts 20.
                var estimatedNativeWebViewHeight = Math.Max(Convert.ToDouble(nativeWebViewHeight), Convert.ToDouble(nativeDocumentHeight));

                if (Device.RuntimePlatform == Device.iOS)
                {
                    estimatedNativeWebViewHeight = Math.Min(estimatedNativeWebViewHeight, devInfo.ScreenHeight_XF - devInfo.StatusBarHeight);
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    estimatedNativeWebViewHeight = Math.Min(estimatedNativeWebViewHeight, (devInfo.ScreenHeight_XF - (devInfo.StatusBarHeight / devInfo.PixelDensity)));
                }

                HeightRequest = estimatedNativeWebViewHeight;

                MessageOfTheDaySizeChanged?.Invoke(this, estimatedNativeWebViewHeight);
            }
            catch (Exception ex)
            {
                EvletroLogger.w("MOTDWebView error", ex);
            }
        }
    }
}
