// Stand-in for the phone's web engine behind a Forms web view: an address the view is given is
// loaded as a browser loads it (the view hears Navigating, which may cancel it, then the page is
// fetched and the view hears Navigated), and the links of the loaded page are shown; a tap on one
// follows it the same way.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Evletro.Stubs.Host
{
    static class WebPages
    {
        sealed class Page
        {
            public string Url;
            public List<(string text, string href)> Links = new List<(string, string)>();
        }

        static readonly HttpClient client = new HttpClient();
        static readonly ConditionalWeakTable<WebView, Page> loaded = new ConditionalWeakTable<WebView, Page>();

        /// <summary>The links of the page the view shows, loading its address first when it is new.</summary>
        public static IEnumerable<(string text, Action tap)> Links(WebView web)
        {
            if (web.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url)
                && (!loaded.TryGetValue(web, out var page) || page.Url != source.Url))
                Load(web, source.Url);
            if (!loaded.TryGetValue(web, out var shown))
                yield break;
            foreach (var (text, href) in shown.Links)
                yield return ("[link: " + text + "]", () => Load(web, href));
        }

        /// <summary>Navigating (the app may cancel), then the page's fetch and Navigated.</summary>
        static void Load(WebView web, string url)
        {
            var controller = (IWebViewController)web;
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel)
            {
                // The view keeps the page it shows.
                if (!loaded.TryGetValue(web, out _))
                    loaded.AddOrUpdate(web, new Page { Url = url });
                return;
            }
            var page = new Page { Url = url };
            loaded.AddOrUpdate(web, page);
            var result = WebNavigationResult.Failure;
            try
            {
                var response = client.GetAsync(url).GetAwaiter().GetResult();
                if (response.IsSuccessStatusCode)
                {
                    result = WebNavigationResult.Success;
                    var html = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    foreach (Match link in Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                        page.Links.Add((WebUtility.HtmlDecode(Regex.Replace(link.Groups[2].Value, "<[^>]*>", "")).Trim(),
                            new Uri(new Uri(url), WebUtility.HtmlDecode(link.Groups[1].Value)).ToString()));
                }
            }
            catch (Exception)
            {
                // An address no server answers (or an app's own scheme) does not load.
            }
            if (web.Source is UrlWebViewSource shown && shown.Url != url)
                web.Source = source;
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
        }
    }
}
