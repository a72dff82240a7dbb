/*
 * Runs the web-based ticketing flows (registration, account edit, password reset, payment method
 * change and PSD2 authorization) inside a single page that hosts an EvletroTicketingWebView. The
 * constructor's action string picks the start URL or HTML when the page is first pushed, and it
 * also decides how the web view's ActionFinished strings are answered. Handlers for the web view
 * and the ticketing manager are attached in OnNavigatedTo and detached in OnNavigatedFrom. After a
 * completed PSD2 purchase, the page looks the order up, retrieves its ticket and rewinds the
 * navigation stack to the order list.
 */
using Com.Evletro.Common.Efa.EvletroTicketing;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Requests;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
    /// <summary>
    /// One page class serves every flow; _action is compared against the ACTION_ constants both
    /// when loading and when handling results.
    /// </summary>
    public class EvletroTicketingWebViewPage : AbstractEvletroTicketingPage
    {
        /// <summary>
        /// These values double as suffixes of the localized title keys built in OnNavigatedTo.
        /// </summary>
        public const string ACTION_REGISTER = "Register";
        public const string ACTION_EDITACCOUNT = "EditAccount";
        public const string ACTION_FORGOTPASSWORD = "ForgotPassword";
        public const string ACTION_CHANGEPAYMENTMETHOD = "ChangePaymentMethod";
        public const string ACTION_PSD2AUTHORIZATION = "PSD2Authorization";
        public const string ACTION_PSD2AUTHORIZATION_CREDIT = "PSD2AuthorizationCredit";

        /// <summary>
        /// Guards the check-and-set of _isPSD2Running so that two orderId callbacks cannot both
        /// start an order lookup.
        /// </summary>
        private readonly object _lockObject = new object();
        private string _action;
        /// <summary>
        /// Once true, ShowDialogAsync shows nothing more, so a page already closing gets no second
        /// alert or pop.
        /// </summary>
        private bool _isClosing;
        private EvletroTicketingWebView _webView;
        private bool _isPSD2Running;

        public EvletroTicketingWebViewPage(string action)
        {
            _action = action;

            // Each page instance owns its ticketing manager, so the events subscribed below fire
            // only for calls made by this page.
            _ticketingManager = new EvletroTicketingManager();
        }

        /// <summary>
        /// Only read for ACTION_CHANGEPAYMENTMETHOD and must be set before the page is first shown.
        /// </summary>
        public string Url { get; set; }
        public EvletroTicketingPSD2Data PSD2Data { get; set; }

        protected override View CreatePageLayout()
        {
            _webView = new EvletroTicketingWebView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            return _webView;
        }

        /// <summary>
        /// Cancellation pops straight away without a dialog, an orderId result starts the purchase
        /// lookup, and other strings listed in AcceptedActions end in an information dialog; any
        /// remaining string is ignored.
        /// </summary>
        private async void WebView_ActionFinished(object sender, string action)
        {
            if (action.Equals("step=editPaymentCancel") || action.Equals("message=cancelledByUser"))
            {
                await Navigation.PopAsync(Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
            }
            else if (action.StartsWith("orderId=", StringComparison.OrdinalIgnoreCase))
            {
                // The web view is hidden before any further steps so the user cannot keep
                // interacting with the payment page.
                _webView.IsVisible = false;

                // A credit authorization only confirms the charge, so no order lookup follows.
                if (_action == ACTION_PSD2AUTHORIZATION_CREDIT)
                {
                    ShowDialogAsync(I18n.Get("EvletroTicketing_Hint_CreditsCharged"));
                    _isClosing = true;
                    return;
                }

				// For "orderId=ABC123" the split yields "ABC123", which is matched against
				// TransactionID below.
				HandlePSD2Purchase(action.Split('=')[1]);
			}
            else if (_webView.AcceptedActions.Contains(action))
            {
                // An accepted action not matched below still shows the dialog and closes the page,
                // but with an empty message.
                string hint = String.Empty;

                if (action.Equals("step=verifyemail"))
                {
                    hint = I18n.Get("EvletroTicketing_Hint_VerifyEmail");
                }
                else if (action.Equals("message=paymentConfirmFailedMismatch") || action.Equals("message=paymentConfirmCallAborted") || action.Equals("message=paymentConfirmCallFailed"))
                {
                    hint = I18n.Get("EvletroTicketing_Error_InternalServerError");
                }
                else if (action.Equals("message=paymentConfirmCallNotPossible"))
                {
                    hint = I18n.Get("Error_Http4xx_Description");
                }
                else if (action.Equals("message=paymentConfirmCallRejected"))
                {
                    hint = I18n.Get("EvletroTicketing_Error_PaymentConfirmCallRejected");
                }
                else if (action.Equals("step=finished") && ACTION_EDITACCOUNT.Equals(_action))
                {
                    _ticketingManager.ResetUserData();
                    hint = I18n.Get("EvletroTicketing_Hint_EditAccountDone");
                }
                else if (action.Equals("step=finished") && ACTION_FORGOTPASSWORD.Equals(_action))
                {
                    hint = I18n.Get("EvletroTicketing_Hint_ForgotPasswordDone");
                }
                else if (action.Equals("step=editPaymentSuccess") && ACTION_CHANGEPAYMENTMETHOD.Equals(_action))
                {
                    _ticketingManager.ResetUserData();
                    hint = I18n.Get("EvletroTicketing_Hint_ChangePaymentMethodDone");
                }
                _webView.IsVisible = false;
                ShowDialogAsync(hint);

                // Set after ShowDialogAsync so that this dialog is still shown while later actions
                // are suppressed.
                _isClosing = true;
            }
        }

        /// <summary>
        /// Loads the order list, retrieves the ticket whose TransactionID equals orderID, and lets
        /// the OnTicketRetrieved handler navigate away; a missing order or a failed load returns to
        /// the order list at once.
        /// </summary>
        private void HandlePSD2Purchase(string orderID)
        {
			lock (_lockObject)
			{
				if (_isPSD2Running)
				{
					return;
				}

				_isPSD2Running = true;
				// The progress dialog stays open until PopToOrderList hides it after navigation.
				ShowProgressDialog();

				_ticketingManager.LoadOrderList(2, (obj, e) =>
				{
					if (obj is EvletroTicketingListOrdersRequest response)
					{
						EvletroTicketingPurchasedTicket pendingOrder = null;

						// Returns the first order with a matching transaction ID; comparison is
						// exact and case-sensitive.
						foreach (EvletroTicketingPurchasedTicket order in response.Orders)
						{
							if (order.TransactionID.Equals(orderID))
							{
								pendingOrder = order;
								break;
							}
						}

						if (pendingOrder != null)
						{
                            _ticketingManager.RetrieveTicket(pendingOrder);
						}
						else
						{
							PopToOrderList();
						}
					}

				}, delegate
				{
					// The failure callback of the list load also ends on the order list, so the
					// progress dialog is not left open.
					PopToOrderList();
				});
			}
		}

		/// <summary>
		/// Fires once RetrieveTicket has finished for the pending order.
		/// </summary>
		private void TicketingManager_OnTicketRetrieved(object sender, EvletroTicketingPurchasedTicket e)
        {
            PopToOrderList();
		}

        private void PopToOrderList()
        {
            // Ticketing callbacks may arrive off the UI thread, so navigation and dialog changes
            // are marshalled to the main thread.
            Device.InvokeOnMainThreadAsync(async() =>
            {
                // Make sure, our OrderList is selected when we pop
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("SelectedTab", "OrderTab");

                await PopToTicketList();
                HideProgressDialog();
            });
        }

        /// <summary>
        /// A ticketing error during the order lookup returns to the order list, closing the
        /// progress dialog.
        /// </summary>
        private void TicketingManager_OnTicketingError(object sender, EvletroTicketingError e)
        {
            if (_isPSD2Running)
            {
                PopToOrderList();
            }
        }

        /// <summary>
        /// Strips the purchase pages from the stack and then leaves this page so that the user
        /// lands on an EvletroTicketingPage, pushing a new one if none was on the stack.
        /// </summary>
        private async Task PopToTicketList()
        {
            EvletroLogger.d("PopToTicketList method started");
            bool containsTicketingPage = false;

            // Walks from top to bottom; removing the page at index i does not shift the pages
            // still to be visited at lower indices.
            for (int i = Navigation.NavigationStack.Count - 1; i >= 0; i--)
            {
                Xamarin.Forms.Page page = Navigation.NavigationStack[i];

                // These pages are removed without animation, so the later single pop skips
                // straight past them.
                if (page is EvletroTicketingProductPage || page is EvletroTicketingDetailPage || page is EvletroTicketingConfirmationPage)
                {
                    EvletroLogger.d("Remove page from Stack: " + page.GetType().Name);

                    Navigation.RemovePage(page);
                    continue;
                }

                if (page is EvletroTicketingPage)
                {
                    EvletroLogger.d("EvletroTicketingPage found on stack");
                    containsTicketingPage = true;
                }
            }

            if (containsTicketingPage)
            {
                // Pop current page (Die vorangegangen Ticketing Seiten wurden vorher entfernt)
                EvletroLogger.d("Popping Current page");
                // Page transitions are animated only on iOS, here and in every other pop and push
                // of this class.
                await Navigation.PopAsync(Xamarin.Forms.Device.RuntimePlatform == Device.iOS);


            }
            else
            {
                // Pop current page (Die vorangegangen Ticketing Seiten werden nicht entfernt
                EvletroLogger.d("Popping Current page");
                await Navigation.PopAsync(Xamarin.Forms.Device.RuntimePlatform == Device.iOS);

                // dealy Push action
                EvletroLogger.d("Delay");
                // A short pause between the pop and the push, so the push starts after the pop has
                // completed.
                await Task.Delay(200);

                //Push EvletroTicketingPage
                EvletroLogger.d("Push EvletroTicketingPage");
                await NavigationManager.Instance.PushAsync(new EvletroTicketingPage(), Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
            }
        }

        /// <summary>
        /// Shows the hint in an alert and pops this page once the user dismisses it; it does
        /// nothing while _isClosing is set.
        /// </summary>
        private void ShowDialogAsync(string hint)
        {
            if (!_isClosing)
            {
                Task.Run(() =>
                {
                    MainThreadHelper.InvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(I18n.Get("Information"), hint, I18n.Get("Ok"));
                        await Navigation.PopAsync(Xamarin.Forms.Device.RuntimePlatform == Device.iOS);
                    });
                });
            }
        }

        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);

            // Mirrors the subscriptions in OnNavigatedTo so the handlers are not attached twice
            // when the page is shown again.
            _webView.ActionFinished -= WebView_ActionFinished;

            _ticketingManager.OnTicketRetrieved -= TicketingManager_OnTicketRetrieved;
            _ticketingManager.OnTicketingError -= TicketingManager_OnTicketingError;
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            _webView.ActionFinished += WebView_ActionFinished;

			_ticketingManager.OnTicketRetrieved += TicketingManager_OnTicketRetrieved;
			_ticketingManager.OnTicketingError += TicketingManager_OnTicketingError;

			// The cache is cleared on every appearance, including when navigating back to this
			// page.
			_webView.ClearCache();

            // The title key is built from the action, e.g. "EvletroTicketing_PageTitle_Register";
            // each action constant needs a matching key.
            Title = I18n.Get("EvletroTicketing_PageTitle_" + _action);

            // Content is loaded only on the first push, so returning to the page keeps the current
            // web content.
            if (mode == NavigationMode.New)
            {
                if (ACTION_REGISTER.Equals(_action))
                {
                    _webView.Navigate(Com.Evletro.Common.Util.AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl + "/customer/account/create/");
                }
                else if (ACTION_EDITACCOUNT.Equals(_action))
                {
                    _webView.Navigate(Com.Evletro.Common.Util.AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl + "/customer/account/edit/");
                }
                else if (ACTION_FORGOTPASSWORD.Equals(_action))
                {
                    _webView.Navigate(Com.Evletro.Common.Util.AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl + "/customer/account/forgotpassword/");
                }
                else if (ACTION_CHANGEPAYMENTMETHOD.Equals(_action))
                {
                    // ChangePaymentMethod loads the externally supplied Url, whereas the other
                    // account flows build their URL from the configured base URL.
                    _webView.Navigate(Url);
                }
                else if (ACTION_PSD2AUTHORIZATION.Equals(_action) || ACTION_PSD2AUTHORIZATION_CREDIT.Equals(_action))
                {
                    // Without PSD2Data nothing is loaded; an empty PSPUrl falls back to HTML
                    // generated from the PSP data.
                    if (PSD2Data != null)
                    {
                        if (!string.IsNullOrEmpty(PSD2Data.PSPUrl))
                        {
                            _webView.Navigate(PSD2Data.PSPUrl);
                        }
                        else
                        {
                            _webView.NavigateFromString(PSD2Data.GetHTMLStringFromPSPData());
                        }
                    }
                }
            }
        }
    }
}
