/*
 * Shows a web address from its bundle in an EvletroWebView, with back and forward toolbar buttons
 * for the web history. On appearing, it reads the title key, navigation flag and offline-cache
 * flag from the bundle and checks connectivity. It then shows the progress view and loads the URL
 * for the current language; the progress view is hidden when navigation finishes or no URL is
 * found. Pages cached for offline use load the cached file without internet and ask AddPageManager
 * to update the cache with it. Telephone and mail links are handed to the system, on iOS while
 * navigating and on Android after navigation.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Page
{
    public class WebPage : EvletroContentPage
    {
        private EvletroWebView _evletroWebView;
        private string _url;
        /// <summary>
        /// Set from the bundle in OnAppearing. It decides whether the page may load without
        /// internet and whether SetWebViewSourceURL uses the cache.
        /// </summary>
        private bool _cacheForOfflineUse = false;

        private bool _useHTMLSource = true;

        /// <summary>
        /// Controls whether UpdateToolbar adds any buttons; read from the bundle each time the page
        /// appears.
        /// </summary>
        private bool _showNavigation = true;

        /// <summary>
        /// A DefaultPageController used here only to send the progress view show and hide messages.
        /// </summary>
        protected PageController _fakePageController = new DefaultPageController();

        public WebPage()
        {
            InitLayout();
        }

        /// <summary>
        /// Handlers are attached once, from the constructor; the web view starts white and is the
        /// whole page content.
        /// </summary>
        private void InitLayout()
        {
            _evletroWebView = new EvletroWebView();
            _evletroWebView.SetAutomationProperties("EvletroWebView");
            _evletroWebView.Navigated += EvletroWebView_Navigated;
            _evletroWebView.CanNavigateChanged += OnCanNavigateChanged;
            _evletroWebView.Navigating += EvletroWebView_Navigating;
            _evletroWebView.BackgroundColor = Color.White;
            Content = _evletroWebView;
        }

        /// <summary>
        /// Android only. tel and mailto URLs are opened by the system and the web view is hidden. A
        /// failed load of any other scheme that is not http or file steps back in history and tries
        /// opening the URL externally. Any other result makes the web view visible again, and
        /// errors from opening are ignored. On every platform, the progress view is hidden at the
        /// end.
        /// </summary>
        private void EvletroWebView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                if (e.Url.StartsWith("tel") || e.Url.StartsWith("mailto"))
                {
                    try
                    {
                        Device.OpenUri(new Uri(e.Url));
                        _evletroWebView.IsVisible = false;
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
                else if (e.Result == WebNavigationResult.Failure && !e.Url.StartsWith("http") && !e.Url.StartsWith("file"))
                {
                    _evletroWebView.GoBack();

                    try
                    {
                        Device.OpenUri(new Uri(e.Url, UriKind.Absolute));
                    }
                    catch (Exception)
                    {
                        // ignore
                    }
                }
                else
                {
                    _evletroWebView.IsVisible = true;
                }
            }
            
            _fakePageController.HidePleaseWait();
        }

        /// <summary>
        /// Records every URL being loaded in _url, which UpdateToolbar reads. On iOS, mailto: and
        /// tel: loads are cancelled and opened by the system instead, with failures logged.
        /// </summary>
        private void EvletroWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            _url = e.Url;
            
            if (Device.RuntimePlatform == Device.iOS)
            {
                if (_url.StartsWith("mailto:", StringComparison.InvariantCulture) ||
                    _url.StartsWith("tel:", StringComparison.InvariantCulture))
                {
                    e.Cancel = true;
            
                    try
                    {
                        Device.OpenUri(new Uri(_url));
                    }
                    catch (Exception ex)
                    {
                        EvletroLogger.e($"URI could not be opened: {ex.ToString()}");
                    }
                }
            }
        }
        
        /// <summary>
        /// Rebuilds the toolbar whenever the web view's ability to go back or forward changes.
        /// </summary>
        private void OnCanNavigateChanged(object source, EventArgs args)
        {
            UpdateToolbar();
        }
        
        public override EvletroBundle Bundle { get; set; }

        /// <summary>
        /// Back walks the web history first; the normal page back runs only when there is no
        /// earlier web page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (_evletroWebView.CanGoBack)
            {
                _evletroWebView.GoBack();
                return true;
            }

            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Bundle settings are applied before anything loads. Without internet, a page not marked
        /// for offline use shows an alert and returns without calling base.OnAppearing or loading
        /// anything. A page marked for offline use follows the same steps as the online path.
        /// </summary>
        protected override void OnAppearing()
        {
            if (Bundle != null)
            {
                // Sets the title of the page
                string value = Bundle.GetValue(Keys.KEY, (string) null);
                if (value != null)
                {
                    // For a KEY value of "Help", the title comes from the "Title_Help"
                    // translation.
                    Title = I18n.I18n.Get("Title_" + value);
                }

                if (Bundle.HasValue(Keys.WebPage_ShowNavigation))
                {
                    _showNavigation = Bundle.GetValue(Keys.WebPage_ShowNavigation, _showNavigation);
                    UpdateToolbar();
                }

                 // check if this WebPage supposed to  be cache and used offline
                 if (Bundle.HasValue(Keys.CacheAddPageUrlForOfflineUse))
                 {
                     _cacheForOfflineUse = Bundle.GetValue(Keys.CacheAddPageUrlForOfflineUse, false);
                 }
            }
            
            // Checks for Internet connection
            if (!DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance).HasInternetAccess())
            {
                // Pages not cached for offline use stop here after the alert, so the progress view
                // is never shown.
                if (!_cacheForOfflineUse)
                {
                    Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Error_NoConnectionToServer_Header"), I18n.I18n.Get("Error_NoConnectionToServer_Description"), I18n.I18n.Get("Confirm"));
                    return;
                }
                    
                
                    base.OnAppearing();
               // Shows the loading indicator
                    _fakePageController.ShowPleaseWait();
               
                // Sets the source of the WebView
                
                    SetWebViewSourceURL();
                    _useHTMLSource = false;   
             
                
                
                return;
            }

            // base.OnAppearing runs before the progress view is shown and the URL is loaded, the
            // same order as the offline path above.
            base.OnAppearing();
            // Shows the loading indicator
                _fakePageController.ShowPleaseWait();
            
            // Sets the source of the WebView
           
                SetWebViewSourceURL();
                _useHTMLSource = false;
           
        }

        /// <summary>
        /// Takes the URL for the current language from the bundle's URL_KEY dictionary. If the
        /// dictionary, the language entry or its value is missing, it hides the progress view, logs
        /// an error and loads nothing. Bundle must be set here.
        /// </summary>
        private void SetWebViewSourceURL()
        {
            var urlKey = Bundle.GetValue<Dictionary<string, string>>(Keys.URL_KEY, null);

            if (urlKey == null || !urlKey.ContainsKey(I18n.I18n.LANGUAGE) || urlKey[I18n.I18n.LANGUAGE] == null)
            {
                _fakePageController.HidePleaseWait();
                EvletroLogger.e("WebPage has no url to load !");
                return;
            }
            
            bool isAlreadyOffline = false;

            string url = urlKey[I18n.I18n.LANGUAGE];

            // With internet, the cache is updated from the bundle and the live URL still loads.
            // Without it, a non-empty cached file path replaces the URL and isAlreadyOffline tells
            // Navigate the source is local. An empty cached path keeps the live URL.
            if (_cacheForOfflineUse)
            {
                    if(Connectivity.NetworkAccess == NetworkAccess.Internet)
                    {
                        AddPageManager.Instance.TryUpdateCache(Bundle);
                    }
                    else
                    {
                        string cachedFile = AddPageManager.Instance.GetCachedFile(Bundle);

                        if (cachedFile != String.Empty)
                        {
                            url = cachedFile;
                            isAlreadyOffline = true;
                        }
                    }    
            }
            

            _evletroWebView.Navigate(url, isAlreadyOffline);
        }

        /// <summary>
        /// Clears and rebuilds the toolbar. When navigation is shown, a back and a forward button
        /// are always added. Each is active with a working command only when the web view can move
        /// that way and the current URL starts with "http". Otherwise it gets an inactive icon and
        /// an empty command, so any URL not starting with "http" leaves both buttons inactive.
        /// </summary>
        protected override void UpdateToolbar()
        {
            // Toolbar needs to be updated
            ToolbarItems.Clear();
            
            // Create and add toolbar buttons
            if (_showNavigation)
            {
                ToolbarItem toolbarItem;
                if (_evletroWebView.CanGoBack && _url.StartsWith("http"))
                {
                    toolbarItem = new ToolbarItem(I18n.I18n.Get("AdditionalPage_WebPageNavigation_GoBack"), ImageHelper.GetIconPath("toolbar_web_back_active"), () =>
                    { _evletroWebView.GoBack();},ToolbarItemOrder.Primary,0);
                    ToolbarItems.Add(toolbarItem);
                }
                else
                {
                    toolbarItem = new ToolbarItem(I18n.I18n.Get("AdditionalPage_WebPageNavigation_GoBack"), ImageHelper.GetIconPath("toolbar_web_back_inactive"), () =>
                    {},ToolbarItemOrder.Primary,0);
                    ToolbarItems.Add(toolbarItem);
                }
                
                if (_evletroWebView.CanGoForward && _url.StartsWith("http"))
                {
                    toolbarItem = new ToolbarItem(I18n.I18n.Get("AdditionalPage_WebPageNavigation_GoForward"), ImageHelper.GetIconPath("toolbar_web_forward_active"), () =>
                    { _evletroWebView.GoForward();}, ToolbarItemOrder.Primary,0);
                    ToolbarItems.Add(toolbarItem);
                }
                else
                {
                    toolbarItem = new ToolbarItem(I18n.I18n.Get("AdditionalPage_WebPageNavigation_GoForward"), ImageHelper.GetIconPath("toolbar_web_forward_inactive"), () =>
                    {},ToolbarItemOrder.Primary,0);
                    ToolbarItems.Add(toolbarItem);
                }
            }
        }
    }
}
