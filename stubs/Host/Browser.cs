// Stand-in for the phone's web engine behind Forms' web views: it loads a web view's address over
// HTTP or from a file (file:///android_asset/ from the app's assets), or takes the HTML it was
// given, keeps the page's text and links (no layout, no script, no cookies), and a followed link
// loads the same way. Each load is announced through the web view's Navigating (which may cancel
// it) and, once loaded, its Navigated, as Forms' web view renderer and client send them.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evletro.Stubs.Host
{
    public sealed class Browser
    {
        public sealed class Loaded
        {
            public string Url;
            public string Html;
            public string Text = "";
            public readonly List<(string Text, string Url)> Links = new List<(string, string)>();
        }

        const string Asset = "/android_asset/";
        static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly ConditionalWeakTable<WebView, Loaded> pages = new ConditionalWeakTable<WebView, Loaded>();

        /// <summary>What the web view shows; an address it was given and has not loaded yet is loaded first.</summary>
        public Loaded Show(WebView web)
        {
            var page = pages.GetValue(web, _ => new Loaded());
            if (web.Source is UrlWebViewSource source && source.Url != null && source.Url != page.Url)
                Load(web, page, source.Url);
            else if (web.Source is HtmlWebViewSource given && given.Html != page.Html)
            {
                page.Html = given.Html;
                Read(page, given.Html ?? "", Uri.TryCreate(given.BaseUrl, UriKind.Absolute, out var baseUri) ? baseUri : null);
            }
            return page;
        }

        /// <summary>A tap on a link of the page.</summary>
        public void Follow(WebView web, string url) => Load(web, pages.GetValue(web, _ => new Loaded()), url);

        void Load(WebView web, Loaded page, string url)
        {
            page.Url = url;
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            ((IWebViewController)web).SendNavigating(navigating);
            if (navigating.Cancel)
                return;
            page.Text = "";
            page.Links.Clear();
            var result = WebNavigationResult.Success;
            try
            {
                if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && (uri.Scheme == "http" || uri.Scheme == "https"))
                {
                    Read(page, Http.GetStringAsync(uri).GetAwaiter().GetResult(), uri);
                }
                else if (uri != null && uri.IsFile)
                    Read(page, uri.AbsolutePath.StartsWith(Asset) ? new System.IO.StreamReader(Android.App.Application.Context.Assets.Open(uri.AbsolutePath.Substring(Asset.Length))).ReadToEnd()
                        : System.IO.File.ReadAllText(uri.LocalPath), uri);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is UriFormatException || e is System.IO.IOException || e is Java.IO.FileNotFoundException)
            {
                result = WebNavigationResult.Failure;
            }
            ((IElementController)web).SetValueFromRenderer(WebView.SourceProperty, source);
            ((IWebViewController)web).SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
        }

        static void Read(Loaded page, string html, Uri baseUri)
        {
            page.Links.Clear();
            foreach (Match link in Regex.Matches(html, "<a\\s[^>]*href=\"([^\"]*)\"[^>]*>(.*?)</a>", RegexOptions.IgnoreCase | RegexOptions.Singleline))
            {
                var href = WebUtility.HtmlDecode(link.Groups[1].Value);
                page.Links.Add((Plain(link.Groups[2].Value), baseUri != null ? new Uri(baseUri, href).ToString() : href));
            }
            page.Text = Plain(Regex.Replace(html, "<a\\s.*?</a>", " ", RegexOptions.IgnoreCase | RegexOptions.Singleline));
        }

        static string Plain(string html) =>
            WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<[^>]*>", " "), "\\s+", " ")).Trim();
    }
}
