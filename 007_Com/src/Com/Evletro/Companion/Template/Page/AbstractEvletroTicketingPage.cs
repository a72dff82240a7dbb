/*
 * Gives ticketing pages a shared ticketing manager and a modal login page that opens only when the
 * user is not signed in. It also shows and hides a shared progress view by publishing
 * MessagingCenter messages, and a flag recorded alongside those messages blocks the back button
 * while progress shows.
 */
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Common.Page;
using static Com.Evletro.Common.Util.Keys;
using Com.Evletro.Common.Views;
using Evletro.Companion.Template.Page;
using System;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
    public abstract class AbstractEvletroTicketingPage : EvletroAnchorPage
    {
        public const string ACTION_LOGIN = "Login";

        protected LoginPage _loginPage;
        protected EvletroTicketingManager _ticketingManager;

        /// <summary>
        /// Set true by ShowProgressDialog and false by HideProgressDialog, so each show must be
        /// paired with a hide or the back button stays blocked.
        /// </summary>
        private Boolean _isShowingProgress;

        public AbstractEvletroTicketingPage() : base()
        {
            _ticketingManager = new EvletroTicketingManager();
        }

        /// <summary>
        /// Returning true marks the press as handled, so the page cannot be popped while the
        /// progress view is up.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if(_isShowingProgress)
                return true;
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Builds a new LoginPage on every call. Login passes the entered credentials to SignIn,
        /// and register and forgot-password push web view pages over the modal.
        /// </summary>
        protected async void ShowLoginDialog()
        {
            if (!_ticketingManager.IsSignedIn())
            {
                _loginPage = new LoginPage()
                {
                    RememberLoginEnabled = false,
                    RegisterEnabled = true,
                    ForgotPasswordEnabled = true,
                };

                _loginPage.OnLoginButtonClicked += delegate (object sender, LoginPage.LoginEventArgs e)
                {
                    _ticketingManager.SignIn(e.Username, e.Password);
                };

                _loginPage.OnRegisterButtonClicked += delegate (object sender, EventArgs e)
                {
                    NavigationManager.Instance.PushAsync(new EvletroTicketingWebViewPage("Register"));
                };

                _loginPage.OnForgotPasswordClicked += delegate (object sender, EventArgs e)
                {
                    NavigationManager.Instance.PushAsync(new EvletroTicketingWebViewPage("ForgotPassword"));
                };

                await NavigationManager.Instance.PushModalAsync(_loginPage);
            }
        }

        protected void HideProgressDialog()
        {
            MessagingCenter.Send<object>(new DefaultPageController(), Messaging.HideProgressView);
            _isShowingProgress = false;
        }

        /// <summary>
        /// The cancel handler is published before the show message so it is already registered when
        /// the view appears; when none is given, null is sent.
        /// </summary>
        protected void ShowProgressDialog(ProgressViewCancelledHandler cancelledHandler = null)
        {
            _isShowingProgress = true;
            MessagingCenter.Send<object, ProgressViewCancelledHandler>(new DefaultPageController(), Messaging.SetProgressViewOnCancel, cancelledHandler);
            MessagingCenter.Send<object>(new DefaultPageController(), Messaging.ShowProgressView);
        }        
    }
}
