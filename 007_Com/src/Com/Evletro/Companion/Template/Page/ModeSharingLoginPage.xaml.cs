/*
 * Runs the sharing-service sign-in inside a web view and shows the signed-in user once a stored
 * profile exists. SetState picks the content: with no stored profile it loads a login URL built
 * from AppConfig; otherwise it shows a logged-in view with logout. The Navigating handler watches
 * each redirect. When a callback URL carries a code and the expected state, it hands the code to
 * the page controller. The controller reports back through OnCommandTriggered: success re-runs
 * SetState, failure shows an alert and leaves the page. Several flags and the captured code are
 * shared between the two web view handlers.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Http.ModeSharing;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Web;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Views.ModeSharing;
using Evletro.Companion.Util;
using System;
using System.Web;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class ModeSharingLoginPage : EvletroAnchorPage, PageControllerListener
    {
        private ContentView _rootLayout;
        private EvletroWebView _webView;
        private Boolean _suppressHidePleaseWait = false;
        private Boolean _authComplete = false;

        private ModeSharingLoginPageController _pageController;

        /// <summary>
        /// These three values are read once, when the page is created, and become empty strings
        /// when either the booking config or its LoginConfig is absent.
        /// </summary>
        private string _callBack = AppConfig.Instance.ModeSharingBookingConfig?.LoginConfig != null ? AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginRedirectCallback : "";
        private string _loginSuccessfullBaseUrl = AppConfig.Instance.ModeSharingBookingConfig?.LoginConfig != null ? AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginSuccessfullBaseUrl : "";
        private string _loginRegisterUrl = AppConfig.Instance.ModeSharingBookingConfig?.LoginConfig != null ? AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginRegisterUrl : "";

        private string _authCode = "";

        public ModeSharingLoginPage() : base()
        {
            Title = I18n.Get("Title_ModeSharingLoginPage");
            _analyticsPageName = "ModeSharingLoginPage";
            InitializeComponent();

            // The page registers itself as the listener, so the token request's result comes back
            // through OnCommandTriggered.
            _pageController = new ModeSharingLoginPageController() { ControllerListener = this };
            SetState();
        }

        protected override View CreatePageLayout()
        {
            // Clears the platform's cookies before the layout is built, so the web login does not
            // reuse cookies from an earlier session.
            DependencyService.Get<IClearCookies>().Clear();
            _rootLayout = new ContentView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            return _rootLayout;
        }

        private void SetState()
        {
            var userProfile = ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings();
            if (userProfile == null)
            {
                // The callback given here pops the page. It is set before the web view starts
                // loading.
                _pageController?.ShowPleaseWait((obj) => { NavigationManager.Instance.PopAsync(); });

                if (_webView == null)
                {
                    InitWebView();
                }
                SetRootLayoutContent(_webView);
                SetWebViewSource(GetUrl());
            }
            else
            {
                SharingLoggedInView view = new SharingLoggedInView(userProfile.UserName);
                view.LogoutClicked += (s, e) =>
                {
                    // Logout removes the stored profile and then closes the page; it does not go
                    // back to the web login.
                    ModeSharingBookingManager.DeleteUserProfile();
                    ShowAlertAndPopAsync(I18n.Get("ModeSharing_Logout_Successfull"));
                };
                SetRootLayoutContent(view);
            }
        }

        private void SetRootLayoutContent(View content)
        {
            // Content is swapped on the main thread because SetState runs both from the
            // constructor and from the controller's command callback.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _rootLayout.Content = content;
            });
        }

        private void InitWebView()
        {
            _webView = new EvletroWebView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Runs on every navigation. It first re-arms the wait indicator with a callback that
            // aborts pending login requests and pops the page. The branches below are tested in
            // order, so a null URL or the register URL is handled before any code check.
            _webView.Navigating += (object sender, WebNavigatingEventArgs e) =>
            {
                _pageController?.ShowPleaseWait((obj) =>
                {
                    _pageController?.AbortLoginRequests();
                    NavigationManager.Instance.PopAsync();
                });

                if (e.Url == null)
                {
                    ShowAlertAndPopAsync(I18n.Get("ModeSharingLogin_Error_WebNavigation"));
                }
                else if (e.Url.Equals(_loginRegisterUrl))
                {
                    // The register page opens in the external browser, and the in-view navigation
                    // is cancelled.
                    Device.OpenUri(new Uri(e.Url, UriKind.Absolute));
                    e.Cancel = true;
                    _pageController?.HidePleaseWait();
                }
                else if (e.Url.Contains("?code=") && !_authComplete && IsLoginCallback(e.Url))
                {
                    // The callback navigation is not cancelled. _authComplete stops a repeated
                    // callback from sending a second token request. The suppress flag keeps
                    // Navigated from hiding the wait indicator.
                    _suppressHidePleaseWait = true;
                    Uri uri = new Uri(e.Url);
                    _authCode = HttpUtility.ParseQueryString(uri.Query).Get("code");
                    _pageController.RequestAccessToken(_authCode, _callBack);
                    _authComplete = true;
                }
                else if (e.Url.Contains("error=access_denied"))
                {
                    ShowAlertAndPopAsync(I18n.Get("ModeSharingLogin_Error_AccessDenied"));
                }
            };

            _webView.Navigated += _webView_Navigated;
        }

        private bool IsLoginCallback(string url)
        {
            // The URL must begin with the configured callback, by ordinal comparison; an empty
            // callback rejects every URL.
            if (string.IsNullOrEmpty(_callBack) || !url.StartsWith(_callBack, StringComparison.Ordinal))
            {
                return false;
            }
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            string expectedState = AppConfig.Instance.ModeSharingBookingConfig?.LoginConfig?.LoginState;
            if (string.IsNullOrEmpty(expectedState))
            {
                // With no LoginState configured, any state value is accepted. For example, with
                // LoginState "s1", a callback URL whose query has state=s1 passes and state=s2
                // fails.
                return true;
            }
            return string.Equals(HttpUtility.ParseQueryString(uri.Query).Get("state"), expectedState, StringComparison.Ordinal);
        }

        private void _webView_Navigated(object sender, WebNavigatedEventArgs e)
        {
            if (!_suppressHidePleaseWait)
            {
                _pageController.HidePleaseWait();
            }

            // A failed load hides the web view. For the callback URL this is expected, since that
            // address is only a redirect target.
            if (e.Result == WebNavigationResult.Failure)
            {
                if (_webView != null)
                {
                    _webView.IsVisible = false;
                }

                if (e.Url != null)
                {
                    // An empty _loginSuccessfullBaseUrl matches every URL here, so any failure
                    // with a URL then returns silently.
                    if (e.Url != null && e.Url.StartsWith(_callBack)) { return; }
                    else if (e.Url.StartsWith(_loginSuccessfullBaseUrl)) { return; }
                }
                // Once a code has been captured, a failure is left to the token request's outcome
                // instead of raising an alert.
                if (!string.IsNullOrEmpty(_authCode))
                {
                    return;
                }

                ShowAlertAndPopAsync(I18n.Get("ModeSharingLogin_Error_WebNavigation"));
            }
            else if (e.Url.Equals(_loginRegisterUrl))
            {
                // Coming back to the register URL in the view reloads the login URL, which shows
                // the sign-in form again.
                SetWebViewSource(GetUrl());
            }
        }

        private void SetWebViewSource(WebViewSource source)
        {
            // Each new source re-arms the wait indicator; Navigated hides it unless a code has
            // been captured.
            _pageController?.ShowPleaseWait((obj) => { NavigationManager.Instance.PopAsync(); });
            if (_webView != null)
            {
                _webView.Source = source;
            }
        }

        private void ShowAlertAndPopAsync(string message)
        {
            // The alert is awaited before popping, so the page stays until the user confirms.
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                await this.DisplayAlert(I18n.Get("Information"), message, I18n.Get("Ok"));
                NavigationManager.Instance.PopAsync();
            });
        }

        private string GetUrl()
        {
            if (AppConfig.Instance.ModeSharingBookingConfig == null || AppConfig.Instance.ModeSharingBookingConfig.LoginConfig == null)
            {
                return "";
            }

            // Every parameter is appended with "&" and is not URL-encoded. LoginBaseUrl must
            // therefore already contain the "?" and a first parameter. For example, base
            // "B?r=code" with client id "c" gives "B?r=code&client_id=c&scope=…".
            string url = AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginBaseUrl +
                        "&client_id=" + AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginClientID +
                        "&scope=" + AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginScope +
                        "&redirect_uri=" + this._callBack +
                        "&state=" + AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginState +
                        "&nonce=" + AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginNonce;

            return url;
        }

        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            // Only the failed and successful token actions are handled; any other command is
            // ignored.
            if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_TOKEN_ACCESS_FAILED))
            {
                HandleTokenAccessFailed(cmd);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_TOKEN_ACCESS_SUCCESSFULL))
            {
                // Success re-runs SetState, which shows the logged-in view once the manager
                // returns a stored profile.
                SetState();
            }
        }

        private void HandleTokenAccessFailed(EvletroCommand cmd)
        {
            if (cmd.HasParameter(EvletroCommandParameter.MODE_SHARING_ERROR))
            {
                var error = (ModeSharingRentalPostRequest.ModeSharingErrorArgs)cmd.GetParameter(EvletroCommandParameter.MODE_SHARING_ERROR);
                // Token_Invalid_Grant and User_Invalid share one template. Each template's
                // "-error-" placeholder is replaced with the get-access-token message.
                if (error.Error.Equals(ModeSharingUtils.ModeSharingError.Token_Invalid_Grant) ||
                    error.Error.Equals(ModeSharingUtils.ModeSharingError.User_Invalid))
                {
                    String errorTemplate = I18n.Get("ModeSharing_ErrorTemplate_InvalidGrant");
                    errorTemplate = errorTemplate.Replace("-error-", I18n.Get("ModeSharing_Error_GetAccessToken"));

                    ShowAlertAndPopAsync(errorTemplate);
                }
                else if (error.Error.Equals(ModeSharingUtils.ModeSharingError.NoNetwork))
                {
                    String errorTemplate = I18n.Get("ModeSharing_ErrorTemplate_NoNetwork");
                    errorTemplate = errorTemplate.Replace("-error-", I18n.Get("ModeSharing_Error_GetAccessToken"));

                    ShowAlertAndPopAsync(errorTemplate);
                }
                else if (error.Error.Equals(ModeSharingUtils.ModeSharingError.Server_Not_Available))
                {
                    String errorTemplate = I18n.Get("ModeSharing_ErrorTemplate_ServerNotAvailable");
                    errorTemplate = errorTemplate.Replace("-error-", I18n.Get("ModeSharing_Error_GetAccessToken"));

                    ShowAlertAndPopAsync(errorTemplate);
                }
                else
                {
                    String errorTemplate = I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                    errorTemplate = errorTemplate.Replace("-error-", I18n.Get("ModeSharing_Error_GetAccessToken"));

                    ShowAlertAndPopAsync(errorTemplate);
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_TOKEN_ACCESS_FAILED))
            {
                String errorTemplate = I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                errorTemplate = errorTemplate.Replace("-error-", I18n.Get("ModeSharing_Error_GetAccessToken"));

                ShowAlertAndPopAsync(errorTemplate);
            }
        }
    }
}
