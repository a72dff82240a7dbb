/*
 * Shows rentals on two tabs, active and historic, and swaps the content area between an
 * active-rental view, a historic-rental view and a not-logged-in view. The page builds its
 * controller, registers itself as the controller's listener and asks it to reload data. Results
 * come back through OnCommandTriggered as finished or failed commands, which update the tab views
 * or show alerts and snackbars. The user counts as logged in when access token parameters exist in
 * app settings; otherwise a tab switch shows a login dialog or the not-logged-in view. Navigating
 * to the page starts the controller's active-rental timer and subscribes to app sleep and resume
 * messages, and navigating away undoes both.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Helpers;
using System.Collections.Generic;
using System;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Views.ModeSharing;
using System.ComponentModel;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Http.ModeSharing;
using Com.Evletro.Common.ModeSharing;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.Util;
using static Com.Evletro.Common.ModeSharing.ModeSharingUtils;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class ModeSharingOverviewPage : EvletroAnchorPage, PageControllerListener
    {
        /// <summary>
        /// Host whose Content is swapped between the tab views. It is created in CreatePageLayout,
        /// so SetPageContent needs the layout to exist before it runs.
        /// </summary>
        private Xamarin.Forms.ContentView _pageContent;
        private SharingHistoricRentalTabView _historicRentalTabView;
        private SharingActiveRentalTabView _activeRentalTabView;
        private global::Evletro.Companion.Controller.Page.ModeSharingOverviewPageController _pageController;
        /// <summary>
        /// Created on the first switch to the not-logged-in state and reused after that.
        /// </summary>
        private SharingNotLoggedInView _notLoggedInView;

        /// <summary>
        /// Selected tab: 0 is active rentals and 1 is historic rentals. The toolbar refresh,
        /// navigation and app-resume handlers read it to restore or reload the same tab.
        /// </summary>
        private int _currentSelectedIndex;

        public ModeSharingOverviewPage()
        {
            InitializeComponent();
            _analyticsPageName = "ModeSharingOverviewPage";
            Title = I18n.Get("Title_ModeSharingOverviewPage");
            // The controller must exist before the tab views are built, because both views are
            // first filled from controller data.
            Init();
        }

        private void Init()
        {
            // Setting the listener here routes the controller's finished and failed commands to
            // OnCommandTriggered.
            _pageController = new ModeSharingOverviewPageController()
            {
                ControllerListener = this
            };
            // The controller can ask for the login dialog on its own. This handler passes no
            // index, so the dialog falls back to tab 0.
            _pageController.RequestShowLoginRequiredDialog += OnShowLoginRequiredDialogRequested;

            InitCurrentRentalTabView();
            InitHistoricalTabView();
            // Starts on the active tab, matching the initial index 0 given to TabSelectionView.
            _currentSelectedIndex = 0;
        }

        private void InitCurrentRentalTabView()
        {
            _activeRentalTabView = SharingActiveRentalTabView.CreateInstance();
            // Filled with whatever the controller holds now. A fresh load comes when SetState runs
            // on navigation.
            _activeRentalTabView.Update(_pageController.ActiveRentals);
            // A reload request from the view only asks the controller. The finished or failed
            // command later clears the refreshing indicator through UpdateActiveRentalTabView.
            _activeRentalTabView.Refreshing += (s, e) =>
            {
                _pageController.UpdateActiveRentals();
                return;
            };
        }

        private void InitHistoricalTabView()
        {
            _historicRentalTabView = SharingHistoricRentalTabView.CreateInstance();
            _historicRentalTabView.Update(_pageController.HistoricRentalSummary);
            // Both the finished and the failed historic command call UpdateHistoricRentalTabView,
            // so the indicator started here is cleared either way.
            _historicRentalTabView.Refreshing += (s, e) =>
            {
                _pageController.UpdateHistoricRentals();
                return;
            };
        }

        protected override Xamarin.Forms.View CreatePageLayout()
        {
            // Stays empty until SetState places a view in it.
            _pageContent = new Xamarin.Forms.ContentView 
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                VerticalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };

            Xamarin.Forms.StackLayout layout = new Xamarin.Forms.StackLayout();

            layout.Children.Add(GetTabSelectionView());
            layout.Children.Add(_pageContent);

            return layout;
        }

        private Xamarin.Forms.View GetTabSelectionView()
        {
            List<string> tabs = new List<string>();

            // The order of these entries fixes the indices: the first is 0 (active) and the second
            // is 1 (historic), which SetState and the refresh button rely on.
            tabs.Add("ModeSharing_ActiveRentals");
            tabs.Add("ModeSharing_HistoricRentals");

            TabSelectionView view = new TabSelectionView(tabs, 0);

            view.SelectedIndexChanged += (s, e) =>
            {
                // Without a token, the dialog decides what happens and still applies the tapped
                // index on either button. SetState then shows the not-logged-in view, because the
                // token is still missing.
                if(ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings() == null)
                {
                    ShowLoginRequiredDialog(e);
                }
                else
                {
                    SetState(e);
                }
                return;
            };

            return view;
        }

        protected void OnShowLoginRequiredDialogRequested(object sender, EventArgs e)
        {
            ShowLoginRequiredDialog();
        }

        /// <summary>
        /// An e of -1 means no tab was given, and the dialog then uses tab 0. Both buttons apply
        /// the state; only Login also pushes the login page afterwards. The alert runs inside
        /// InvokeOnMainThread because it is UI work.
        /// </summary>
        protected void ShowLoginRequiredDialog(int e = -1)
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                bool loginClicked = await DisplayAlert(I18n.Get("Information"), I18n.Get("ModeSharing_Login_Expired"), I18n.Get("ModeSharing_Login"), I18n.Get("Cancel"));

                if (loginClicked)
                {
                    if(e == -1)
                    {
                        SetState(0);
                    }
                    else
                    {
                        SetState(e);
                    }
                    // Runs after SetState, so the not-logged-in view is already in place when the
                    // login page opens.
                    NavigationManager.Instance.PushAsync(new ModeSharingLoginPage(), false, false);
                }
                else
                {
                    if (e == -1)
                    {
                        SetState(0);
                    }
                    else
                    {
                        SetState(e);
                    }
                }
            });
        }

        /// <summary>
        /// The index is stored before the login check, so a later resume or refresh returns to the
        /// same tab even while logged out.
        /// </summary>
        private void SetState(int index)
        {
            _currentSelectedIndex = index;

            // Any index other than 0 or 1 stores the value and then shows nothing new.
            if(ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings() == null)
            {
                SwitchToNotLoggedInState();
                return;
            }

            if (index == 0)
            {
                SwitchToActiveRentalState();
                // The indicator is set before the request and cleared when the controller reports
                // FINISHED or FAILED for active rentals.
                _activeRentalTabView.SetIsRefreshing(true);
                _pageController.UpdateActiveRentals();
            }
            else if (index == 1)
            {
                SwitchToHistoryState();
                _historicRentalTabView.SetIsRefreshing(true);
                _pageController.UpdateHistoricRentals();
            }
            return;
        }

        private void SwitchToHistoryState()
        {
            SetPageContent(_historicRentalTabView);
        }

        private void SwitchToActiveRentalState()
        {
            SetPageContent(_activeRentalTabView);
        }

        private void SwitchToNotLoggedInState()
        {
            // The null check keeps the LoginClicked handler from being attached more than once.
            if(_notLoggedInView == null)
            {
                _notLoggedInView = SharingNotLoggedInView.CreateInstance(I18n.Get("ModeSharing_Login_To_See_Details"));

                _notLoggedInView.LoginClicked += (s, e) =>
                {
                    NavigationManager.Instance.PushAsync(new ModeSharingLoginPage(), false, false);
                    return;
                };
            }

            SetPageContent(_notLoggedInView);
        }

        /// <summary>
        /// The assignment is queued on the main thread, so callers on any thread can use this.
        /// </summary>
        private void SetPageContent(Xamarin.Forms.View view)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _pageContent.Content = view;
            });
        }

        protected override void UpdateToolbar()
        { 
            // Cleared first so repeated calls rebuild the toolbar without adding duplicate items.
            base.ToolbarItems.Clear();

            var refreshButton = new Xamarin.Forms.ToolbarItem("Refresh",
                                                             ImageHelper.GetIconPath("toolbar_reload"),
                                                             () => {
                                                                 // The refresh button follows _currentSelectedIndex
                                                                 // rather than the visible view. A value other than 0
                                                                 // or 1 does nothing.
                                                                 if (_currentSelectedIndex == 0)
                                                                 {
                                                                     // The dialog is queued asynchronously, and the
                                                                     // update request below is still made right away.
                                                                     if(ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings() == null)
                                                                     {
                                                                         ShowLoginRequiredDialog(0);
                                                                     }
                                                                     _pageController.UpdateActiveRentals();
                                                                     _activeRentalTabView.SetIsRefreshing(true);
                                                                     return;
                                                                 }
                                                                 if (_currentSelectedIndex == 1)
                                                                 {
                                                                     if(ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings() == null)
                                                                     {
                                                                         ShowLoginRequiredDialog(1);
                                                                     }
                                                                     _pageController.UpdateHistoricRentals();
                                                                     _historicRentalTabView.SetIsRefreshing(true);
                                                                 }
                                                                 return;
                                                             },
                                                             Xamarin.Forms.ToolbarItemOrder.Primary,
                                                             0);
            // Automation identifiers give the toolbar items stable names for UI automation.
            refreshButton.SetAutomationProperties("ModeSharingOverviewPage.Toolbar.Refresh");
            var loginButton = new Xamarin.Forms.ToolbarItem("Login",
                                                             ImageHelper.GetIconPath("toolbar_login"),
                                                             () => {
                                                                 NavigationManager.Instance.PushAsync(new ModeSharingLoginPage(), false, false);
                                                                 return;
                                                             },
                                                             Xamarin.Forms.ToolbarItemOrder.Primary,
                                                             0);

            loginButton.SetAutomationProperties("ModeSharingOverviewPage.Toolbar.LogIn");
            base.ToolbarItems.Add(refreshButton);
            base.ToolbarItems.Add(loginButton);
        }


        /// <summary>
        /// Dispatches controller results by action, and ignores any other action. A historic
        /// failure repaints the tab and shows a snackbar. An active failure instead places an error
        /// assistant with a Retry action in the active tab.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_REFRESH_HISTORICRENTAL_FINISHED))
            {
                UpdateHistoricRentalTabView();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_REFRESH_HISTORICRENTAL_FAILED))
            {
                UpdateHistoricRentalTabView();
                HandleFailed(cmd, I18n.Get("ModeSharing_Error_RefreshHistoricalRental"));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_REFRESH_ACTIVERENTAL_FINISHED))
            {
                UpdateActiveRentalTabView();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_REFRESH_ACTIVERENTAL_FAILED))
            {
                // The error parameters are built first so that UpdateActiveRentalTabView can show
                // them inside the tab instead of in a snackbar.
                ErrorAssistantParameters param = GetActiveRentalFailedErrorParameters(cmd);
                UpdateActiveRentalTabView(param);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_PAUSE_RENTAL_FINISHED))
            {
                HandlePauseRentalSucceeded(cmd);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_PAUSE_RENTAL_FAILED))
            {
                HandleFailed(cmd, I18n.Get("ModeSharing_Error_PauseRental"));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_UNPAUSE_RENTAL_FINISHED))
            {
                HandleUnpauseRentalSucceeded(cmd);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_UNPAUSE_RENTAL_FAILED))
            {
                HandleFailed(cmd, I18n.Get("ModeSharing_Error_UnpauseRental"));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_OPEN_RENTAL_FINISHED))
            {
                HandleOpenRentalSucceeded(cmd);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_OPEN_RENTAL_FAILED))
            {
                HandleFailed(cmd, I18n.Get("ModeSharing_Error_OpenRental"));
            }
            return;
        }

        private void HandlePauseRentalSucceeded(EvletroCommand cmd)
        {
            // Does nothing unless the command carries a SHARINGRENTAL parameter.
            if (cmd.HasParameter(EvletroCommandParameter.SHARINGRENTAL))
            {
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    SharingRental rental = (SharingRental)cmd.GetParameter(EvletroCommandParameter.SHARINGRENTAL);
                    string title = I18n.Get("ModeSharing_PauseRental_Succeeded");
                    // Replaces the -id- placeholder with the vehicle id. For example, "Rental -id-
                    // paused" with id V12 becomes "Rental V12 paused".
                    title = title.Replace("-id-", rental.Vehicle.Id);
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), title, I18n.Get("Confirm"));

                    // Runs only after the alert is dismissed, because DisplayAlert is awaited. The
                    // reload then shows the paused state.
                    _activeRentalTabView.SetIsRefreshing(true);
                    _pageController.UpdateActiveRentals();
                }); 
            }
        }

        private void HandleUnpauseRentalSucceeded(EvletroCommand cmd)
        {
            if (cmd.HasParameter(EvletroCommandParameter.SHARINGRENTAL))
            {
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    SharingRental rental = (SharingRental)cmd.GetParameter(EvletroCommandParameter.SHARINGRENTAL);
                    string title = I18n.Get("ModeSharing_UnpauseRental_Succeeded");
                    title = title.Replace("-id-", rental.Vehicle.Id);
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), title, I18n.Get("Confirm"));

                    // As with pausing, the active list reloads once the user confirms the alert.
                    _activeRentalTabView.SetIsRefreshing(true);
                    _pageController.UpdateActiveRentals();
                });
            }
        }

        private void HandleOpenRentalSucceeded(EvletroCommand cmd)
        {
            if (cmd.HasParameter(EvletroCommandParameter.SHARINGRENTAL))
            { 
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    SharingRental rental = (SharingRental)cmd.GetParameter(EvletroCommandParameter.SHARINGRENTAL);
                    string title = I18n.Get("ModeSharing_OpenRental_Succeeded");
                    title = title.Replace("-id-", rental.Vehicle.Id);
                    // Unlike pause and unpause, opening a rental shows the alert without reloading
                    // the active rentals.
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), title, I18n.Get("Confirm"));
                });
            }
        }

        /// <summary>
        /// Chooses a description template by error kind: NoNetwork, Server_Not_Available, or
        /// anything else. A command without an error parameter also gets the unknown template. The
        /// -error- placeholder always receives the refresh-active-rental message.
        /// </summary>
        private ErrorAssistantParameters GetActiveRentalFailedErrorParameters(EvletroCommand cmd)
        {
            var param = new ErrorAssistantParameters();
            param.Header = I18n.Get("Information");
            string description = "";
            if (cmd.HasParameter(EvletroCommandParameter.MODE_SHARING_ERROR))
            {
                ModeSharingRentalPostRequest.ModeSharingErrorArgs error = (ModeSharingRentalPostRequest.ModeSharingErrorArgs)cmd.GetParameter(EvletroCommandParameter.MODE_SHARING_ERROR);
                if (error.Error.Equals(ModeSharingError.NoNetwork))
                {
                    description = I18n.Get("ModeSharing_ErrorTemplate_NoNetwork").Replace("-error-", I18n.Get("ModeSharing_Error_RefreshActiveRental")); 
                }
                else if (error.Error.Equals(ModeSharingError.Server_Not_Available))
                {
                    description = I18n.Get("ModeSharing_ErrorTemplate_ServerNotAvailable").Replace("-error-", I18n.Get("ModeSharing_Error_RefreshActiveRental"));
                }
                else
                {
                    description = I18n.Get("ModeSharing_ErrorTemplate_Unknown").Replace("-error-", I18n.Get("ModeSharing_Error_RefreshActiveRental"));
                }
            }
            else
            {
                description = I18n.Get("ModeSharing_ErrorTemplate_Unknown").Replace("-error-", I18n.Get("ModeSharing_Error_RefreshActiveRental"));
            }

            param.Description = description;
            // Actions and ActionLabels are paired by index, so the Retry label at index 0 belongs
            // to the action at index 0.
            param.Actions = new List<Action>();
            param.ActionLabels = new List<string>();

            // Retry reloads the active rentals and turns the indicator back on. The next finished
            // or failed command clears it again.
            Action action = () =>
            {
                _pageController.UpdateActiveRentals();
                _activeRentalTabView.SetIsRefreshing(true);
                return;
            };
            param.Actions.Add(action);
            param.ActionLabels.Add(I18n.Get("Retry"));

            return param;
        }

        /// <summary>
        /// Uses the same template selection as GetActiveRentalFailedErrorParameters, with the
        /// caller's action text in place of -error-. The result is shown as a long snackbar.
        /// </summary>
        private void HandleFailed(EvletroCommand cmd, string error)
        {
            if (cmd.HasParameter(EvletroCommandParameter.MODE_SHARING_ERROR))
            {
                ModeSharingRentalPostRequest.ModeSharingErrorArgs e = (ModeSharingRentalPostRequest.ModeSharingErrorArgs)cmd.GetParameter(EvletroCommandParameter.MODE_SHARING_ERROR);
                if (e.Error.Equals(ModeSharingError.NoNetwork))
                {
                    string message = I18n.Get("ModeSharing_ErrorTemplate_NoNetwork");
                    message = message.Replace("-error-", error);
                    SetSnackbar(message, EvletroSnackbar.SnackbarDuration.Long, null, null);
                }
                else if (e.Error.Equals(ModeSharingError.Server_Not_Available))
                {
                    string message = I18n.Get("ModeSharing_ErrorTemplate_ServerNotAvailable");
                    message = message.Replace("-error-", error); 
                    SetSnackbar(message, EvletroSnackbar.SnackbarDuration.Long, null, null);
                }
                else
                {
                    string message = I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                    message = message.Replace("-error-", error);
                    SetSnackbar(message, EvletroSnackbar.SnackbarDuration.Long, null, null);
                }
            }
            else
            {
                string message = I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                message = message.Replace("-error-", error);
                SetSnackbar(message, EvletroSnackbar.SnackbarDuration.Long, null, null);
            }
        }

        /// <summary>
        /// Used for both success and failure, so after a failure the tab repaints with whatever
        /// summary the controller still holds.
        /// </summary>
        private void UpdateHistoricRentalTabView()
        {
            _historicRentalTabView.SetIsRefreshing(false);
            _historicRentalTabView.Update(_pageController.HistoricRentalSummary);
        }

        /// <summary>
        /// errorParameters stays null on success, and the view receives it together with the
        /// current active rentals.
        /// </summary>
        private void UpdateActiveRentalTabView(ErrorAssistantParameters? errorParameters = null)
        {
            _activeRentalTabView.SetIsRefreshing(false);
            _activeRentalTabView.Update(_pageController.ActiveRentals, errorParameters);
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            // Running SetState on every arrival rechecks the login. Returning from the login page
            // therefore loads the selected tab's data.
            SetState(_currentSelectedIndex);
            _pageController?.StartActiveRentalTimer();

            // The page subscribes as itself, and OnNavigatedFrom unsubscribes the same messages,
            // so they are handled only while the page is shown.
            Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppSleep", (sender) => 
            {
                _pageController.StopActiveRentalTimer();
                return;
            });
            Xamarin.Forms.MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppResume", (sender) =>
            {
                // On resume, the login state and data are refreshed before the timer is restarted.
                SetState(_currentSelectedIndex);
                _pageController.StartActiveRentalTimer();
                return;
            });
        }

        public override void OnNavigatedFrom(NavigationMode mode)
        {
            _pageController?.StopActiveRentalTimer();
            Xamarin.Forms.MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppSleep");
            Xamarin.Forms.MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppResume");
        }
    }
}
