/*
 * Shows a booking screen for one shared vehicle and runs the rental through a page controller that
 * reports outcomes back through OnCommandTriggered. On each navigation to the page it looks for
 * stored access token parameters. Without them it shows a login prompt; with them it either asks
 * the controller for the vehicle state first or shows the booking view directly, depending on the
 * constructor flag. A successful state check shows the booking view, whose rent button starts a
 * rental request. State failures, denials and rental results become localized alerts, snackbars or
 * navigation. All view changes are dispatched to the main thread and write into _contentView,
 * which only CreatePageLayout assigns.
 */
using System;
using Com.Evletro.Common.Page;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Controller.Page;
using Xamarin.Forms;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Efa.Http.ModeSharing;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Companion.Views.ModeSharing;
using Evletro.Companion.Util;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// Mode sharing booking page.
    /// </summary>
    public partial class ModeSharingBookingPage : EvletroAnchorPage, PageControllerListener
    {
        /// <summary>
        /// Created in the constructor with this page as its listener; it is used for both the
        /// vehicle state request and the rental request.
        /// </summary>
        private ModeSharingBookingPageController _pageController;
        private Common.Efa.Basic.Odv.Vehicle _vehicle;
        /// <summary>
        /// Optional stop the vehicle belongs to; it is only used as a fallback source for the
        /// operator ID and to build the booking view.
        /// </summary>
        private Common.Efa.Basic.Odv _odv;
        private ContentView _contentView;
        /// <summary>
        /// When true, OnNavigatedTo requests the vehicle state before showing the booking view;
        /// when false, the booking view is shown at once.
        /// </summary>
        private bool _isVehicleCheckNecessary;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:Com.Evletro.Companion.Template.Page.ModeSharingBookingPage"/> class.
        /// </summary>
        public ModeSharingBookingPage(Common.Efa.Basic.Odv.Vehicle vehicle, Common.Efa.Basic.Odv odv = null, bool isVehicleCheckNecessary = true)
        {
            _analyticsPageName = "ModeSharingBookingPage";
            Title = I18n.I18n.Get("Title_ModeSharingBookingPage");
            _vehicle = vehicle;
            _odv = odv;
            _isVehicleCheckNecessary = isVehicleCheckNecessary;
            _pageController = ModeSharingBookingPageController.CreateInstance();
            // Registers this page as the receiver of the controller's commands, which are
            // dispatched in OnCommandTriggered.
            _pageController.ControllerListener = this;
            InitializeComponent();
        }

        protected override View CreatePageLayout()
        {
            _contentView = new ContentView();
            return _contentView;
        }

        /// <summary>
        /// Sets the not logged in view.
        /// </summary>
        private void SetNotLoggedInView()
        {
            // Replaces the page content with a login prompt; its button pushes the login page
            // without animation.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                SharingNotLoggedInView notLoggedInView = SharingNotLoggedInView.CreateInstance(I18n.I18n.Get("ModeSharing_Login_To_Proceed_Booking"));
                notLoggedInView.LoginClicked += (object s, EventArgs e) =>
                {
                    NavigationManager.Instance.PushAsync(new ModeSharingLoginPage(), false);
                };
                _contentView.Content = notLoggedInView;
            });
        }

        /// <summary>
        /// Sets the sharing booking view.
        /// </summary>
        /// <param name="odv">Odv.</param>
        /// <param name="vehicle">Vehicle.</param>
        private void SetSharingBookingView(Common.Efa.Basic.Odv odv, Common.Efa.Basic.Odv.Vehicle vehicle)
        {
            // The rent handler reads the _vehicle and _odv fields rather than this method's
            // parameters, and every call site shown passes those same fields.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                SharingBookingView bookingView = SharingBookingView.CreateInstance(odv, vehicle);
                bookingView.RentButtonClicked += (object s, EventArgs e) =>
                {
                    // The operator ID is the vehicle's own OperatorId if present, otherwise the
                    // stop's provider ID, otherwise an empty string. For example, an empty
                    // OperatorId and a provider ID "P" send "P" with the vehicle Id.
                    string operatorID = string.Empty;
                    if (!string.IsNullOrEmpty(_vehicle.OperatorId))
                    {
                        operatorID = _vehicle.OperatorId;
                    }
                    else if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.ProviderID))
                    {
                        operatorID = _odv.CoordInfoDetail.ProviderID;
                    }
                    _pageController.StartRentRequest(operatorID, _vehicle.Id);
                };
                _contentView.Content = bookingView;
            });
        }

        /// <summary>
        /// OnCommandTriggered is called to indicate that a command has been triggered by the user
        /// via the user interface or by the system itself.
        /// </summary>
        /// <param name="source">The page controller that triggered the command</param>
        /// <param name="cmd">The command that has been triggered</param>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            // Routes each controller result by its action. Rental results go to the rental
            // handlers; state success shows the booking view; state failure and denial go to their
            // alert handlers; any other action is ignored.
            if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_RENTAL_FAILED))
            {
                HandleModeSharingRentalFailed(cmd);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_RENTAL_SUCCEEDED))
            {
                HandleModeSharingRentalSucceeded();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_STATE_FAILED))
            {
                HandleStateFailed(cmd);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_STATE_DENIED))
            {
                HandleBikeStateDenied(cmd);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_STATE_SUCCEEDED))
            {
                SetSharingBookingView(_odv, _vehicle);
            }
        }

        /// <summary>
        /// Handles the mode sharing rental succeeded.
        /// </summary>
        private void HandleModeSharingRentalSucceeded()
        {
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                var message = I18n.I18n.Get("ModeSharing_StartRental_Succeeded");
                // The localized success text carries a "-id-" placeholder that is replaced with
                // the vehicle Id.
                message = message.Replace("-id-", _vehicle.Id);
                await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), message, I18n.I18n.Get("Confirm"));

                // After the alert is confirmed, the app switches to the mode sharing overview and
                // pops this section back to its root; the pop is not awaited.
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.MODE_SHARING_OVERVIEW);
                Navigation.PopToRootAsync();
            });
        }

        /// <summary>
        /// Handles the mode sharing rental failed.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        private void HandleModeSharingRentalFailed(EvletroCommand cmd)
        {
            // Every branch fills the template's "-error-" placeholder with the start-rental text.
            // No network, server unavailable and unknown errors only show a long snackbar and
            // leave the page in place. An invalid user gets different handling.
            if (cmd.HasParameter(EvletroCommandParameter.MODE_SHARING_ERROR))
            {
                var error = (ModeSharingRentalPostRequest.ModeSharingErrorArgs)cmd.GetParameter(EvletroCommandParameter.MODE_SHARING_ERROR);
                if (error.Error.Equals(ModeSharingUtils.ModeSharingError.NoNetwork))
                {
                    var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_NoNetwork");
                    message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_StartRental"));
                    SetSnackbar(message, EvletroSnackbar.SnackbarDuration.LENGTH_LONG);
                }
                else if (error.Error.Equals(ModeSharingUtils.ModeSharingError.Server_Not_Available))
                {
                    var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_ServerNotAvailable");
                    message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_StartRental"));
                    SetSnackbar(message, EvletroSnackbar.SnackbarDuration.LENGTH_LONG);
                }
                else if (error.Error.Equals(ModeSharingUtils.ModeSharingError.User_Invalid))
                {
                    var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_User_Invalid");
                    message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_StartRental"));
                    // For an invalid user, the stored profile is deleted first; the login page is
                    // pushed only after the alert is dismissed. The return skips the snackbar
                    // path.
                    ModeSharingBookingManager.DeleteUserProfile();
                    MainThreadHelper.InvokeOnMainThread(async () =>
                    {
                        await DisplayAlert(I18n.I18n.Get("Information"), message, I18n.I18n.Get("Ok"));
                        NavigationManager.Instance.PushAsync(new ModeSharingLoginPage(), false);
                    });
                    return;
                }
                else
                {
                    var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                    message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_StartRental"));
                    SetSnackbar(message, EvletroSnackbar.SnackbarDuration.LENGTH_LONG);
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_RENTAL_FAILED))
            {
                // Called from OnCommandTriggered only for this action, so a failure without an
                // error parameter always ends here with the unknown-error snackbar.
                var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_StartRental"));
                SetSnackbar(message, EvletroSnackbar.SnackbarDuration.LENGTH_LONG);
            }
        }

        /// <summary>
        /// Handles the state failed.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        private void HandleStateFailed(EvletroCommand cmd)
        {
            // Mirrors the rental error mapping but fills in the get-state text. Every outcome,
            // including a missing error parameter, shows an alert and then leaves the page.
            if (cmd.HasParameter(EvletroCommandParameter.MODE_SHARING_ERROR))
            {
                var error = (ModeSharingRentalPostRequest.ModeSharingErrorArgs)cmd.GetParameter(EvletroCommandParameter.MODE_SHARING_ERROR);
                if (error.Error.Equals(ModeSharingUtils.ModeSharingError.NoNetwork))
                {
                    var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_NoNetwork");
                    message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_GetState"));
                    ShowAlertAndPopAsync(message);
                }
                else if (error.Error.Equals(ModeSharingUtils.ModeSharingError.Server_Not_Available))
                {
                    var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_ServerNotAvailable");
                    message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_GetState"));
                    ShowAlertAndPopAsync(message);
                }
                else
                {
                    var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                    message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_GetState"));
                    ShowAlertAndPopAsync(message);
                }
            }
            else
            {
                var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_GetState"));
                ShowAlertAndPopAsync(message);
            }
        }

        /// <summary>
        /// Handles the state denied.
        /// </summary>
        /// <param name="cmd">Cmd.</param>
        private void HandleBikeStateDenied(EvletroCommand cmd)
        {
            // A vehicle state parameter takes precedence over an error parameter. Its enum name is
            // appended to "ModeSharing_VehicleState_" to build the localization key.
            if (cmd.HasParameter(EvletroCommandParameter.MODE_SHARING_STATE))
            {
                var state = (ModeSharingStateRequest.VehicleState)cmd.GetParameter(EvletroCommandParameter.MODE_SHARING_STATE);
                var locas = "ModeSharing_VehicleState_" + state.ToString();
                ShowAlertAndPopAsync(I18n.I18n.Get(locas));
            }
            else if (cmd.HasParameter(EvletroCommandParameter.MODE_SHARING_ERROR))
            {
                var error = (ModeSharingRentalPostRequest.ModeSharingErrorArgs)cmd.GetParameter(EvletroCommandParameter.MODE_SHARING_ERROR);
                // A bike type restriction has its own message; any other error falls back to the
                // unknown get-state template.
                if (error.Error.Equals(ModeSharingUtils.ModeSharingError.BikeTypeRestriction))
                {
                    ShowAlertAndPopAsync(I18n.I18n.Get("ModeSharing_VehicleState_BikeTypeRestriction"));
                }
                else
                {
                    var message = I18n.I18n.Get("ModeSharing_ErrorTemplate_Unknown");
                    message = message.Replace("-error-", I18n.I18n.Get("ModeSharing_Error_GetState"));
                    ShowAlertAndPopAsync(message);
                }
            }
            else
            {
                // With neither parameter, the key is built from the Unknown state, giving
                // "ModeSharing_VehicleState_Unknown".
                var locas = "ModeSharing_VehicleState_" + ModeSharingStateRequest.VehicleState.Unknown.ToString();
                ShowAlertAndPopAsync(I18n.I18n.Get(locas));
            }
        }

        /// <summary>
        /// Shows the alert and pop async.
        /// </summary>
        /// <param name="message">Message.</param>
        private void ShowAlertAndPopAsync(string message)
        {
            // Pops through NavigationManager only after the alert has been dismissed; the pop
            // itself is not awaited.
            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                await DisplayAlert(I18n.I18n.Get("Information"), message, I18n.I18n.Get("Ok"));
                NavigationManager.Instance.PopAsync();
            });
        }

        public override void OnNavigatedTo(NavigationMode mode, System.Type previousPageType)
        {
            // The presence of stored access token parameters decides between the login prompt and
            // the booking flow. The check runs on every navigation to the page, not only the
            // first.
            if (ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings() != null)
            {
                if (_isVehicleCheckNecessary)
                {
                    CheckBikeValidity();
                }
                else
                {
                    SetSharingBookingView(_odv, _vehicle);
                }
            }
            else
            {
                SetNotLoggedInView();
            }
        }

        /// <summary>
        /// Checks the bike validity.
        /// </summary>
        private void CheckBikeValidity()
        {
            // The state request uses only the vehicle's OperatorId, unlike the rent handler, which
            // falls back to the stop's provider ID.
            _pageController?.StartBikeStateRequest(_vehicle.OperatorId, _vehicle.Id);
        }
    }
}
