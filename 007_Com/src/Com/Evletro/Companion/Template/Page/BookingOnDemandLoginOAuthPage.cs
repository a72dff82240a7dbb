/*
 * Runs a booking-on-demand OAuth login inside a web view and watches every navigation to decide
 * what to do next. A redirect carrying an authorization code starts a token exchange through
 * ProfileAccessTokenRequest. A redirect carrying an access token stores it directly. A callback or
 * denial URL just closes the page. Stored tokens go into two global values, and the _authComplete
 * and _tokenRequest fields keep a token from being handled twice.
 */
using System;
using System.Threading.Tasks;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Web;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Efa.Http.Profile;
using Com.Evletro.Common.Booking;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class BookingOnDemandLoginOAuthPage : EvletroAnchorPage
    {
        private Common.Efa.Http.ModeSharing.ModeSharingUserInfoRequest _userInfoRequest;
        /// <summary>
        /// Assigned only in RequestAccessToken; once non-null it blocks any further code exchange
        /// for this page, even if the first request failed.
        /// </summary>
        private Common.Efa.Http.Profile.ProfileAccessTokenRequest _tokenRequest;

        private ContentView _rootLayout;

        private EvletroWebView _webView;

        /// <summary>
        /// Becomes true once a token has been stored, so later redirects that carry a code or token
        /// are ignored.
        /// </summary>
        private bool _authComplete;

        /// <summary>
        /// Redirect URI sent with the code exchange; it falls back to an empty string when the
        /// booking or login config is missing.
        /// </summary>
        private string _callBack = AppConfig.Instance.BookingOnDemandConfig?.LoginConfig != null ? AppConfig.Instance.BookingOnDemandConfig.LoginConfig.LoginRedirectCallback : "";
        
        public BookingOnDemandLoginOAuthPage()
        {
            _analyticsPageName = "BookingOnDemandLoginOAuthPage";
            InitializeComponent();

            Title = I18n.Get("Sidebar_BookingOnDemand");
        }

        protected override View CreatePageLayout()
        {
            // Clear OAuth start page cookies to get an empty login field
            DependencyService.Get<IClearCookies>().Clear();

            _rootLayout = new ContentView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            // Unlike _callBack, this reads the login config without a null check.
            _webView = new EvletroWebView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Source = AppConfig.Instance.BookingOnDemandConfig.LoginConfig.LoginURLWithParameter };
            _webView.Navigating += async (sender, e) =>
            {
                if (e.Url != null)
                {
                    if (e.Url.Equals("flexibus://authCallback"))
                    {
                        await NavigationManager.Instance.PopAsync();
                    }
                    //Code
                    else if (e.Url.Contains("?code=") && !_authComplete && _tokenRequest == null)
                    {
                        var uri = new Uri(e.Url);
                        var code = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("code");
                        // Hides the redirect page while the token request runs; every outcome of
                        // that request pops this page.
                        _webView.IsVisible = false;
                        RequestAccessToken(code, _callBack);
                    }
                    //Access token
                    else if (e.Url.Contains("?access_token=") && !_authComplete)
                    {
                        var uri = new Uri(e.Url);
                        var accessToken = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("access_token");
                        var tokenType = "Bearer";

                        // The token may arrive as "Bearer abc", which splits into type "Bearer"
                        // and token "abc". A single part keeps the default type "Bearer".
                        var tokenParts = accessToken.Split(' ');
                        if (tokenParts.Length > 1)
                        {
                            accessToken = tokenParts[1];
                            tokenType = tokenParts[0];
                        }
                        // Set before storing and popping so a repeated navigation to the same URL
                        // does nothing more.
                        _authComplete = true;
                        SetAccessToken(accessToken, tokenType);
                        await NavigationManager.Instance.PopAsync();
                    }
                    //cancel login
                    else if (e.Url.Contains("error=access_denied"))
                    {
                        await NavigationManager.Instance.PopAsync();
                    }
                }
            };
            _rootLayout.Content = _webView;

            // When offline, the web view is hidden and the alert-then-pop sequence starts without
            // being awaited, so the layout is still returned.
            if (!DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance).HasInternetAccess())
            {
                _webView.IsVisible = false;
                ShowNetworkError();
            }

            return _rootLayout;

        }

        private async Task ShowNetworkError()
        {
            await this.DisplayAlert(I18n.Get("Information"), I18n.Get("Error_NoConnectionToServer_Description"), I18n.Get("Ok"));
            await NavigationManager.Instance.PopAsync();
        }

        private void SetAccessToken(string accessToken, string tokenType)
        {
            // Both values are overwritten on each successful login, replacing any earlier token.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("bookingondemand_access_token", accessToken);
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("bookingondemand_token_type", tokenType);
        }

        /// <summary>
        /// Builds the form from the configured client id and secret, the redirect URI and the code,
        /// then posts it to the configured token URL. A progress view is shown before the request
        /// starts. Finished and failed results both pop the page, but a token is stored only when
        /// the returned parameters pass AreTokenParametersCompleteWithoutName.
        /// </summary>
        public void RequestAccessToken(string code, string redirectUri)
        {
            var formData = new ProfileAccessTokenRequest.AccessTokenRequestFormData
            {
                ClientId = AppConfig.Instance.BookingOnDemandConfig.LoginConfig.LoginClientID,
                ClientSecret = AppConfig.Instance.BookingOnDemandConfig.LoginConfig.LoginClientSecret,
                RedirectUri = redirectUri,
                Code = code
            };

            var loginTokenUrl = AppConfig.Instance.BookingOnDemandConfig.LoginConfig.LoginRequestTokenBaseUrl;

            _tokenRequest = new ProfileAccessTokenRequest(formData, loginTokenUrl);

            _tokenRequest.OnRequestFinished += (s1, e1) =>
            {
                var tokenParameters = _tokenRequest.AccessTokenParameters;

                if (tokenParameters != null && AreTokenParametersCompleteWithoutName(tokenParameters))
                {
                    _authComplete = true;
                    SetAccessToken(tokenParameters.AccessToken, tokenParameters.TokenType);
                    // The pop is dispatched through Device.BeginInvokeOnMainThread because it is a
                    // navigation change.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                         await NavigationManager.Instance.PopAsync();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                         await NavigationManager.Instance.PopAsync();
                    });
                }
            };


            _tokenRequest.OnRequestFailed += (s1, e1) =>
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationManager.Instance.PopAsync();
                });
            };

            MessagingCenter.Send<object>(this, "ShowProgressView");

            _tokenRequest.Start();
        }

        /// <summary>
        /// Parameters count as complete when the token and type are non-empty and ExpiresTimestamp
        /// is not -1; no name field is checked. For example, a token with ExpiresTimestamp -1
        /// returns false, so nothing is stored.
        /// </summary>
        public static bool AreTokenParametersCompleteWithoutName(ProfileAccessTokenRequest.TokenParameters parameters)
        {
            if (parameters == null)
                return false;

            return !string.IsNullOrEmpty(parameters.AccessToken)
                   && !string.IsNullOrEmpty(parameters.TokenType) && parameters.ExpiresTimestamp != -1;
        }
    }
}
