/*
 * Shows a message-of-the-day web page in a transparent grid once the embedded web view is first
 * laid out, but only if the server reports content newer than the last copy shown. On that first
 * size change the view looks up the URL for the sidebar entry plus current language and sends a
 * HEAD request with If-Modified-Since built from a stored timestamp. It then stores the server's
 * Last-Modified time and navigates the web view. A missing URL, a failed request or content that
 * is not newer raises MessageOfTheDayViewClosed instead. Height and close events from the web view
 * are re-raised to subscribers of this grid.
 */
using Com.Evletro.Common.Efa.Views.Geometry;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Evletro.Companion.Util;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views
{
    public class MessageOfTheDayView : Grid
    {
        /// <summary>
        /// Assigning a subclass type here makes CreateInstance build that subclass instead, so the
        /// subclass needs a public constructor taking one string.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(MessageOfTheDayView);
        protected MessageOfTheDayWebView _messageOfTheDayWebView;
        protected string _sidebarMenuEntry;
        public static MessageOfTheDayView CreateInstance(string sidebarMenuEntry = null)
        {
            return (MessageOfTheDayView)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { sidebarMenuEntry });
        }

        public event EventHandler<double> MessageOfTheDayViewSizeChanged;
        public event EventHandler MessageOfTheDayViewClosed;

        public MessageOfTheDayView(string sidebarMenuEntry)
        {
            if (sidebarMenuEntry != null)
            {
                // Lowercasing keeps the timestamp setting name and the URL lookup key consistent
                // regardless of how callers spell the entry.
                _sidebarMenuEntry = sidebarMenuEntry.ToLower();
            }
            InitLayout();
        }

        private async void InitializeMOTD()
        {
            if (!AppConfig.Instance.MessageOfTheDayUrl.ContainsKey(I18n.LANGUAGE) &&
                _sidebarMenuEntry == null)
            {
                return;
            }
            try
            {
                // Any exception from the check, including the deliberate throws for an
                // unconfigured or unchanged message, lands in the catch and closes the view.
                string motdURL = await CheckForNewMOTD();
                _messageOfTheDayWebView.Navigated += OnMOTDLoaded;
                _messageOfTheDayWebView.Navigate(motdURL);
            }
            catch (Exception e)
            {
                EvletroLogger.e(e);
                MessageOfTheDayViewClosed?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void InitLayout()
        {
            // The web view and the optional close button share the grid's single cell; the button
            // is added later, so it is drawn over the page.
            this.SetAutomationProperties("View.MessageOfTheDay", null, null);

            _messageOfTheDayWebView = new MessageOfTheDayWebView(_sidebarMenuEntry);
            _messageOfTheDayWebView.SetAutomationProperties("View.MessageOfTheDay.WebView", null, null);
            // Loading waits for the first size change, so the web view has real bounds before
            // navigation.
            _messageOfTheDayWebView.SizeChanged += MessageOfTheDayWebView_SizeChanged;

            BackgroundColor = Color.Transparent;
            _messageOfTheDayWebView.BackgroundColor = Color.Transparent;
            _messageOfTheDayWebView.MessageOfTheDaySizeChanged += OnMessageOfTheDaySizeChanged;
            _messageOfTheDayWebView.MessageOfTheDayClosed += OnMessageOfTheDayClosed;
            Children.Add(_messageOfTheDayWebView);
            if (AppConfig.Instance.MessageOfTheDay_EnableCloseButton)
            {
                var closeButton = EvletroGeometryHelper.GetCloseButton(
                            15,
                            (Color)Application.Current.Resources["MOTDrBackgroundColor"],
                            (Color)Application.Current.Resources["MOTDCloseButtonColor"],
                                    OnMessageOfTheDayClosed);
                closeButton.SetAutomationProperties("View.MessageOfTheDay.View.CloseButton", null, null);
                closeButton.HorizontalOptions = LayoutOptions.End;
                closeButton.VerticalOptions = LayoutOptions.Start;
                Children.Add(closeButton);
            }
        }

        protected void MessageOfTheDayWebView_SizeChanged(object sender, EventArgs e)
        {
            // Unsubscribing before loading makes the download check run once per instance, even
            // though layout keeps changing size.
            _messageOfTheDayWebView.SizeChanged -= MessageOfTheDayWebView_SizeChanged;
            InitializeMOTD();
        }

        /// <summary>
        /// Returns the last stored Last-Modified time in milliseconds counted from DateTime's zero
        /// point, not from the Unix epoch. With nothing stored it returns the Unix epoch start in
        /// those same units. The caller multiplies by 10000 to get ticks back.
        /// </summary>
        private long GetLastModifiedSince()
        {
            var epochBeginTicks = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).Ticks / 10000L;
            long ticksLastDownload = epochBeginTicks;
            if (ProfileManager.Instance.HasAppSetting("MessageOfTheDayTimestamp" + _sidebarMenuEntry))
            {
                var lastTicksAsString = ProfileManager.Instance.GetAppSetting("MessageOfTheDayTimestamp" + _sidebarMenuEntry, null).ToString();
                if (lastTicksAsString != null)
                {
                    // If the stored text does not parse, TryParse sets the result to 0.
                    long.TryParse(lastTicksAsString, out ticksLastDownload);
                    EvletroLogger.v(("Saved Last MOTD time stamp= " + new DateTime((long.Parse(lastTicksAsString) * 10000L)).ToString("r")));
                }
            }

            return ticksLastDownload;
        }

        protected async Task<string> CheckForNewMOTD()
        {
            var motdLangKey = _sidebarMenuEntry + Com.Evletro.Common.I18n.I18n.LANGUAGE;
            if (!AppConfig.Instance.MessageOfTheDayUrl.ContainsKey(motdLangKey))
            {
                throw new ArgumentNullException("No MOTD configured");
            }

            var motdURL = AppConfig.Instance.MessageOfTheDayUrl[motdLangKey];
            // With nothing stored this is the Unix epoch start in UTC, so the If-Modified-Since
            // header effectively asks for any content.
            var localLastModified = new DateTime(GetLastModifiedSince() * 10000L, DateTimeKind.Utc);

            using (HttpClient client = LoggingHttpClient.Get("MOTD")) //HTTPClient for the download
            {
                // Disables caching on the request so the HEAD response reflects the server's
                // current Last-Modified.
                client.DefaultRequestHeaders.CacheControl = CacheControlHeaderValue.Parse("no-cache, no-store, must-revalidate");
                client.DefaultRequestHeaders.IfModifiedSince = localLastModified;
                client.DefaultRequestHeaders.UserAgent.TryParseAdd(string.Format("{0}/{1} {2}", AppInfo.Name, AppInfo.Version, Device.RuntimePlatform));
                // Send HEAD request to remote MOTD endpoint
                var motdResponse = await client.SendAsync(new HttpRequestMessage(HttpMethod.Head, motdURL));
                motdResponse.EnsureSuccessStatusCode();
                var motdLastModified = motdResponse.Content.Headers.LastModified;

                // Equal or older content means the user already saw this message, so the throw
                // suppresses it via InitializeMOTD's catch.
                if (motdLastModified != null && motdLastModified.Value.DateTime <= localLastModified)
                {
                    throw new Exception("Server responded with an older or equal LastModified timestamp than requested.");
                }
                // Saved in the same millisecond units GetLastModifiedSince reads. If the server
                // sends no Last-Modified, the current local time is stored instead, so the next
                // check compares against now.
                ProfileManager.Instance.AddAppSetting("MessageOfTheDayTimestamp" + _sidebarMenuEntry, ((motdLastModified.GetValueOrDefault(DateTime.Now)).Ticks / 10000L).ToString());
                return motdURL;
            }
        }

        protected virtual void OnMOTDLoaded(object sender, WebNavigatedEventArgs e)
        {
            // Detaches itself so only the first completed navigation reaches this handler;
            // subclasses can override to react to that load.
            _messageOfTheDayWebView.Navigated -= OnMOTDLoaded;
        }
        protected void OnMessageOfTheDayClosed(object sender, EventArgs e)
        {
            MessageOfTheDayViewClosed?.Invoke(this, null);
            // Only a main view, not a sidebar one, hands over to the sidebar message for the last
            // used page. It does so when that page's tag is in the configured list of valid
            // opening pages.
            if (ProfileManager.Instance.HasAppSetting("LastUsedPage") &&
               AppConfig.Instance.MessageOfTheDay_Sidebar &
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

        protected void OnMessageOfTheDaySizeChanged(object sender, double e)
        {
            MessageOfTheDayViewSizeChanged?.Invoke(this, e);
        }
    }
}
