/*
 * Drives a page that shows the user's active and past mode-sharing rentals and lets them pause,
 * resume or open an active rental. The constructor builds day-grouped history summaries from the
 * rentals stored in the profile and starts a one-second ticker that refreshes the elapsed time on
 * active-rental view models. Each refresh or rental action checks for access-token parameters from
 * app settings and fires one HTTP request. Its finished or failed handler reports the outcome to
 * ControllerListener as an EvletroCommand with a FINISHED or FAILED action. Active-rental view
 * models send user actions back through OnCommandTriggered, which routes them to these methods,
 * and TearDown stops the one-second ticker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

using Com.Evletro.Common;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Http.ModeSharing;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Views;
using Evletro.Companion.Util;
using Com.Evletro.Companion.ViewModels.ModeSharing;

namespace Evletro.Companion.Controller.Page
{
    public class ModeSharingOverviewPageController : PageController, ViewModelListener
    {
        /// <summary>
        /// Read once per controller instance, when the field is initialised; falls back to an empty
        /// string when no booking config exists, and every request below is built with this value.
        /// </summary>
        private readonly string OPERATOR_ID = AppConfig.Instance.ModeSharingBookingConfig != null ? AppConfig.Instance.ModeSharingBookingConfig.OperatorID : "";

        /// <summary>
        /// The latest request of each kind is kept so that IsActive can be checked before a refresh
        /// and the please-wait cancel callbacks can abort whichever request is current.
        /// </summary>
        private ModeSharingActiveRentalsRequest _activeRentalRequest;
        private ModeSharingHistoricRentalsRequest _historicRentalRequest;
        private ModeSharingPauseRentalRequest _pauseRentalRequest;
        private ModeSharingUnpauseRentalRequest _unpauseRentalRequest;
        private ModeSharingOpenRentalRequest _openRentalRequest;
        private SharingTimer _timer;
        /// <summary>
        /// Cleared only by TearDown; the one-second ticker reads it on each tick to decide whether
        /// to keep running.
        /// </summary>
        private bool _timeSinceRentalTimerRunning;

        /// <summary>
        /// Both lists are replaced as a whole, never edited in place, so the ticker and the view
        /// always iterate a complete list.
        /// </summary>
        public List<SharingActiveRentalViewModel> ActiveRentals { get; private set; } = new List<SharingActiveRentalViewModel>();
        public List<SharingHistoricRentalSummaryViewModel> HistoricRentalSummary { get; private set; } = new List<SharingHistoricRentalSummaryViewModel>();

        /// <summary>
        /// Raised with null event args when an active-rental view model triggers a command while no
        /// access-token parameters are available.
        /// </summary>
        public event EventHandler RequestShowLoginRequiredDialog;

        public ModeSharingOverviewPageController()
        {
            // The history saved in the profile gives the page content before any network request;
            // the constructor starts no request.
            List<SharingRental> historicRentalsList = Com.Evletro.Common.Profile.ProfileManager.Instance.GetHistoricModeSharingRentals();
            if (historicRentalsList != null)
            {
                // GetHistoricRentalViewModels sorts the list it is given in place, so this
                // reorders the profile's returned list as well.
                HistoricRentalSummary = GetHistoricRentalViewModels(historicRentalsList);
            }

            StartTimeSinceRentalTimer();
        }


        private void StartTimeSinceRentalTimer()
        {
            // Ticks once per second until TearDown, because returning true keeps the Device
            // timer repeating until the running flag is cleared. It only updates the
            // elapsed time shown by the current view models and does no network work.
            _timeSinceRentalTimerRunning = true;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                if (!_timeSinceRentalTimerRunning)
                {
                    return false;
                }
                if (ActiveRentals == null)
                {
                    return true;
                }
                foreach (SharingActiveRentalViewModel viewModel in ActiveRentals)
                {
                    viewModel.UpdateTimeSinceRental();
                }
                return true;
            });
        }

        /// <summary>
        /// Cancels any existing SharingTimer before creating a new one, so repeated calls leave a
        /// single timer driving UpdateActiveRentals with a 20-second span.
        /// </summary>
        public void StartActiveRentalTimer()
        {
            if(_timer != null)
            {
                _timer.Cancel();
            }
            _timer = new SharingTimer(TimeSpan.FromSeconds(20), UpdateActiveRentals);
        }

        /// <summary>
        /// The timer object is kept after Cancel; StartActiveRentalTimer cancels it again
        /// harmlessly before replacing it.
        /// </summary>
        public void StopActiveRentalTimer()
        {
            if(_timer != null)
            {
                _timer.Cancel();
            }
        }
        

        #region Update ActiveRentals

        /// <summary>
        /// Returns silently when no token parameters are available or when the previous
        /// active-rentals request is still running, so overlapping refreshes are never started.
        /// </summary>
        public void UpdateActiveRentals()
        {
            ModeSharingAccessTokenRequest.TokenParameters tokenParams = ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings();
            if (tokenParams == null)
            {
                return;
            }
            
            if (_activeRentalRequest != null && _activeRentalRequest.IsActive)
            {
                return;
            }

            _activeRentalRequest = new ModeSharingActiveRentalsRequest(OPERATOR_ID, tokenParams);

            _activeRentalRequest.OnRequestFinished += (s, e) =>
            {
                // The sender is cast back to the concrete request type to read SystemMessage and
                // ActiveRentals.
                ModeSharingActiveRentalsRequest req = (ModeSharingActiveRentalsRequest)s;

                // if something went wrong, delete all active rentals
                if (req.SystemMessage != null)
                {
                    ActiveRentals = new List<SharingActiveRentalViewModel>();

                    var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_REFRESH_ACTIVERENTAL_FAILED);
                    cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, req.CreateModeSharingErrorFromSystemMessage(req.SystemMessage));
                    ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
                }
                else
                {
                    List<SharingRental> retrievedRentals = req.ActiveRentals;

                    // The new view models get this controller as listener, which is how their
                    // pause, resume and open actions reach OnCommandTriggered.
                    ActiveRentals = GetActiveRentalViewModels(retrievedRentals);

                    var cmdReportSuccess = new EvletroCommand(EvletroCommandAction.MODESHARING_REFRESH_ACTIVERENTAL_FINISHED);
                    ControllerListener?.OnCommandTriggered(this, cmdReportSuccess);
                }
            };

            _activeRentalRequest.OnRequestFailed += (s, e) =>
            {
                // A transport failure clears the list the same way a system message does, and the
                // failure event args are passed on unchanged as the error parameter.
                ActiveRentals = new List<SharingActiveRentalViewModel>();

                var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_REFRESH_ACTIVERENTAL_FAILED);
                cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e);
                ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
            };

            _activeRentalRequest.Start();
        }

        /// <summary>
        /// A null or empty input yields an empty list rather than null, so ActiveRentals is never
        /// set to null by a refresh.
        /// </summary>
        private List<SharingActiveRentalViewModel> GetActiveRentalViewModels(List<SharingRental> activeRentals)
        {
            List<SharingActiveRentalViewModel> modelList = new List<SharingActiveRentalViewModel>();

            if (activeRentals == null || activeRentals.Count == 0)
            {
                return modelList;
            }

            foreach (SharingRental rental in activeRentals)
            {
                SharingActiveRentalViewModel viewModel = SharingActiveRentalViewModel.CreateInstance(rental);
                viewModel.ViewModelListener = this;
                modelList.Add(viewModel);
            }

            return modelList;
        }

        #endregion


        #region Update HistoricModeSharingRental

        /// <summary>
        /// Follows the same guards as UpdateActiveRentals, but failures keep the current
        /// HistoricRentalSummary instead of clearing it.
        /// </summary>
        public void UpdateHistoricRentals()
        {
            ModeSharingAccessTokenRequest.TokenParameters tokenParams = ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings();
            if (tokenParams == null)
            {
                return;
            }

            if (_historicRentalRequest != null && _historicRentalRequest.IsActive)
            {
                return;
            }

            _historicRentalRequest = new ModeSharingHistoricRentalsRequest(OPERATOR_ID, tokenParams);

            _historicRentalRequest.OnRequestFinished += (s, e) =>
            {
                ModeSharingHistoricRentalsRequest req = (ModeSharingHistoricRentalsRequest)s;

                if (req.SystemMessage != null)
                {
                    var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_REFRESH_HISTORICRENTAL_FAILED);
                    cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, req.CreateModeSharingErrorFromSystemMessage(req.SystemMessage));
                    ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
                }
                else
                {
                    List<SharingRental> retrievedRentals = req.HistoricRentals;

                    // The summary is rebuilt before the profile is updated, and because the helper
                    // sorts in place, the profile receives the list ordered newest first.
                    HistoricRentalSummary = GetHistoricRentalViewModels(retrievedRentals);

                    var cmdReportSuccess = new EvletroCommand(EvletroCommandAction.MODESHARING_REFRESH_HISTORICRENTAL_FINISHED);
                    ControllerListener?.OnCommandTriggered(this, cmdReportSuccess);

                    Com.Evletro.Common.Profile.ProfileManager.Instance.UpdateHistoricModeSharingRentals(retrievedRentals);
                    return;
                }
            };

            _historicRentalRequest.OnRequestFailed += (s, e) =>
            {
                var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_REFRESH_HISTORICRENTAL_FAILED);
                cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e);
                ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
            };

            _historicRentalRequest.Start();
        }


        /// <summary>
        /// Groups rentals into one summary per calendar day, with days ordered newest first and
        /// rentals within a day ordered oldest first. For example, starts of A 14:00, A 09:00 and B
        /// 08:00, where day B precedes day A, become summary A [09:00, 14:00] followed by summary B
        /// [08:00].
        /// </summary>
        private List<SharingHistoricRentalSummaryViewModel> GetHistoricRentalViewModels(List<SharingRental> historicRentals)
        {
            List<SharingHistoricRentalSummaryViewModel> modelList = new List<SharingHistoricRentalSummaryViewModel>();

            if (historicRentals == null || historicRentals.Count == 0)
            {
                return modelList;
            }

            // Descending sort by StartingTime, so rentals from the same day sit next to each other
            // and the newest day comes first.
            historicRentals.Sort(delegate (SharingRental x, SharingRental y)
            {
                return y.StartingTime.CompareTo(x.StartingTime);
            });

            // Starting value before any rental is seen; whatever date it maps to, the group list
            // is empty at the first rental, so no summary is flushed there.
            long currentDate = Int64.MinValue;
            List<SharingRental> rentalListForOneDay = new List<SharingRental>();
            foreach (SharingRental rental in historicRentals)
            {
                // A change of date closes the current group. Tracing the example: A 14:00 starts
                // the group, A 09:00 joins it, and B 08:00 flushes [A 14:00, A 09:00] as day A
                // before it starts a new group.
                if(DateTimeHelper.GetDateAsInt(currentDate) != (DateTimeHelper.GetDateAsInt(rental.StartingTime)))
                {
                    currentDate = rental.StartingTime;
                    if (rentalListForOneDay.Count > 0)
                    {
                        // Within a day the order is switched to ascending, so the first entry is
                        // the day's earliest rental and becomes DayOfRental.
                        rentalListForOneDay.Sort((SharingRental x, SharingRental y) => x.StartingTime.CompareTo(y.StartingTime));
                        modelList.Add(SharingHistoricRentalSummaryViewModel.CreateInstance(GetSummaryViewModel(rentalListForOneDay)));
                        // The list is reused for the next day, which is why GetSummaryViewModel
                        // copies it before this Clear.
                        rentalListForOneDay.Clear();
                    }
                }
                rentalListForOneDay.Add(rental);

                // After the loop, nothing flushes the group being built, so the final group is
                // emitted here when the last element of the sorted list is reached; in the example
                // this emits [B 08:00].
                if (rental.Equals(historicRentals.Last()))
                {
                    rentalListForOneDay.Sort((SharingRental x, SharingRental y) => x.StartingTime.CompareTo(y.StartingTime));
                    modelList.Add(SharingHistoricRentalSummaryViewModel.CreateInstance(GetSummaryViewModel(rentalListForOneDay)));
                }
            }

            return modelList;
        }


        /// <summary>
        /// Expects a non-empty list that is already sorted ascending. The copy keeps the summary's
        /// rentals intact when the caller clears and refills its working list.
        /// </summary>
        private SharingHistoricRentalSummary GetSummaryViewModel(List<SharingRental> rentalList)
        {
            List<SharingRental> rentalListCopy = new List<SharingRental>(rentalList);

            SharingHistoricRentalSummary summary = new SharingHistoricRentalSummary
            {
                DayOfRental = rentalListCopy[0].StartingTime,
                Rentals = rentalListCopy
            };

            return summary;
        }


        #endregion


        #region Pause Rental

        /// <summary>
        /// Unlike the refresh methods, there is no IsActive check here; each call creates a new
        /// request and replaces the field.
        /// </summary>
        public void PauseRental(SharingRental sharingRental)
        {
            ModeSharingAccessTokenRequest.TokenParameters tokenParams = ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings();
            if (tokenParams == null)
            {
                return;
            }

            // The cancel callback reads the field when it runs, so it aborts the request that is
            // current at that moment.
            ShowPleaseWait((obj) =>
            {
                _pauseRentalRequest?.Abort();
            });

            _pauseRentalRequest = new ModeSharingPauseRentalRequest(OPERATOR_ID, sharingRental.Code, tokenParams);

            _pauseRentalRequest.OnRequestFinished += (s, e) =>
            {
                // The please-wait overlay is hidden first in both handlers, so it closes whatever
                // the outcome.
                HidePleaseWait();

                ModeSharingPauseRentalRequest req = (ModeSharingPauseRentalRequest)s;

                if (req.SystemMessage != null)
                {
                    var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_PAUSE_RENTAL_FAILED);
                    cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, req.CreateModeSharingErrorFromSystemMessage(req.SystemMessage));
                    ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
                    return;
                }

                // Three outcomes are possible: a system message reports the server's error, a
                // successful pause reports FINISHED with the rental, and anything else reports
                // FAILED with an Unknown error.
                if (req.IsRentalPausedSuccessfully)
                {
                    var cmdReportSuccess = new EvletroCommand(EvletroCommandAction.MODESHARING_PAUSE_RENTAL_FINISHED);
                    cmdReportSuccess.SetParameter(EvletroCommandParameter.SHARINGRENTAL, sharingRental);
                    ControllerListener?.OnCommandTriggered(this, cmdReportSuccess);
                    return;
                }

                var cmdReportFailed = new EvletroCommand(EvletroCommandAction.MODESHARING_PAUSE_RENTAL_FAILED);
                cmdReportFailed.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, new ModeSharingPauseRentalRequest.ModeSharingErrorArgs(ModeSharingUtils.ModeSharingError.Unknown));
                ControllerListener?.OnCommandTriggered(this, cmdReportFailed);
            };

            _pauseRentalRequest.OnRequestFailed += (s, e) =>
            {
                HidePleaseWait();

                var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_PAUSE_RENTAL_FAILED);
                cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e);
                ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
            };

            _pauseRentalRequest.Start();
        }

        #endregion


        #region Resume Rental

        /// <summary>
        /// Mirrors PauseRental with the unpause request and UNPAUSE command actions, including the
        /// three-way outcome in the finished handler.
        /// </summary>
        public void UnpauseRental(SharingRental sharingRental)
        {
            ModeSharingAccessTokenRequest.TokenParameters tokenParams = ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings();
            if (tokenParams == null)
            {
                return;
            }

            ShowPleaseWait((obj) =>
            {
                _unpauseRentalRequest?.Abort();
            });

            _unpauseRentalRequest = new ModeSharingUnpauseRentalRequest(OPERATOR_ID, sharingRental.Code, tokenParams);

            _unpauseRentalRequest.OnRequestFinished += (s, e) =>
            {
                HidePleaseWait();

                ModeSharingUnpauseRentalRequest req = (ModeSharingUnpauseRentalRequest)s;

                if (req.SystemMessage != null)
                {
                    var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_UNPAUSE_RENTAL_FAILED);
                    cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, req.CreateModeSharingErrorFromSystemMessage(req.SystemMessage));
                    ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
                    return;
                }

                // A finished request without a system message that still did not unpause falls
                // through to the Unknown error below.
                if (req.IsRentalUnpausedSuccessfully)
                {
                    var cmdReportSuccess = new EvletroCommand(EvletroCommandAction.MODESHARING_UNPAUSE_RENTAL_FINISHED);
                    cmdReportSuccess.SetParameter(EvletroCommandParameter.SHARINGRENTAL, sharingRental);
                    ControllerListener?.OnCommandTriggered(this, cmdReportSuccess);
                    return;
                }

                var cmdReportFailed = new EvletroCommand(EvletroCommandAction.MODESHARING_UNPAUSE_RENTAL_FAILED);
                cmdReportFailed.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, new ModeSharingUnpauseRentalRequest.ModeSharingErrorArgs(ModeSharingUtils.ModeSharingError.Unknown));
                ControllerListener?.OnCommandTriggered(this, cmdReportFailed);
            };

            _unpauseRentalRequest.OnRequestFailed += (s, e) =>
            {
                HidePleaseWait();

                var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_UNPAUSE_RENTAL_FAILED);
                cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e);
                ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
            };

            _unpauseRentalRequest.Start();
        }

        #endregion


        #region Open Rental

        /// <summary>
        /// Mirrors PauseRental, but the request also needs the vehicle id, so sharingRental.Vehicle
        /// must be set.
        /// </summary>
        public void OpenRental(SharingRental sharingRental)
        {
            ModeSharingAccessTokenRequest.TokenParameters tokenParams = ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings();
            if (tokenParams == null)
            {
                return;
            }

            ShowPleaseWait((obj) =>
            {
                _openRentalRequest?.Abort();
            });

            _openRentalRequest = new ModeSharingOpenRentalRequest(OPERATOR_ID, sharingRental.Vehicle.Id, sharingRental.Code, tokenParams);

            _openRentalRequest.OnRequestFinished += (s, e) =>
            {
                HidePleaseWait();

                ModeSharingOpenRentalRequest req = (ModeSharingOpenRentalRequest)s;

                if (req.SystemMessage != null)
                {
                    var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_OPEN_RENTAL_FAILED);
                    cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, req.CreateModeSharingErrorFromSystemMessage(req.SystemMessage));
                    ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
                    return;
                }

                // Only an explicit success flag produces OPEN_RENTAL_FINISHED; every other
                // finished result is reported as a failure.
                if (req.IsRentalOpenedSuccessfully)
                {
                    var cmdReportSuccess = new EvletroCommand(EvletroCommandAction.MODESHARING_OPEN_RENTAL_FINISHED);
                    cmdReportSuccess.SetParameter(EvletroCommandParameter.SHARINGRENTAL, sharingRental);
                    ControllerListener?.OnCommandTriggered(this, cmdReportSuccess);
                    return;
                }

                var cmdReportFailed = new EvletroCommand(EvletroCommandAction.MODESHARING_OPEN_RENTAL_FAILED);
                cmdReportFailed.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, new ModeSharingOpenRentalRequest.ModeSharingErrorArgs(ModeSharingUtils.ModeSharingError.Unknown));
                ControllerListener?.OnCommandTriggered(this, cmdReportFailed);
            };

            _openRentalRequest.OnRequestFailed += (s, e) =>
            {
                HidePleaseWait();

                var cmdReportFailure = new EvletroCommand(EvletroCommandAction.MODESHARING_OPEN_RENTAL_FAILED);
                cmdReportFailure.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e);
                ControllerListener?.OnCommandTriggered(this, cmdReportFailure);
            };

            _openRentalRequest.Start();
        }

        #endregion


        #region ViewModelListener

        /// <summary>
        /// Only commands from active-rental view models are handled; commands from any other source
        /// and unknown actions are ignored.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (source is SharingActiveRentalViewModel)
            {
                // Dispatch continues after the login dialog is requested; PauseRental,
                // UnpauseRental and OpenRental then return early on their own null-token check.
                if (ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings() == null)
                {
                    RequestShowLoginRequiredDialog?.Invoke(this, null);
                }

                if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_PAUSE_RENTAL))
                {
                    SharingRental rental = (SharingRental)cmd.GetParameter(EvletroCommandParameter.SHARINGRENTAL);
                    PauseRental(rental);
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_UNPAUSE_RENTAL))
                {
                    SharingRental rental = (SharingRental)cmd.GetParameter(EvletroCommandParameter.SHARINGRENTAL);
                    UnpauseRental(rental);
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_REPORT_DAMAGE))
                {
                    // Damage reports open the configured URL in the system browser and do nothing
                    // when no URL is configured.
                    if (AppConfig.Instance.ModeSharingBookingConfig?.ReportDamageUrl != null)
                    {
                        Device.OpenUri(new Uri(AppConfig.Instance.ModeSharingBookingConfig.ReportDamageUrl));
                    }
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_REPORT_OPEN))
                {
                    SharingRental rental = (SharingRental)cmd.GetParameter(EvletroCommandParameter.SHARINGRENTAL);
                    OpenRental(rental);
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.MODESHARING_STOP_RENTAL))
                {
                    // Stopping a rental sends no request; it only shows an informational alert,
                    // and it is marshalled to the main thread because it touches the main page.
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("ModeSharing_StopRentalHintText"), I18n.Get("Confirm"));
                    });
                }
            }
        }
        #endregion


        /// <summary>
        /// Nothing is done on pause or resume; both timers keep running until they are stopped
        /// explicitly.
        /// </summary>
        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        /// <summary>
        /// Clearing the flag makes the next one-second tick return false, which ends the Device
        /// timer. The 20-second active-rental timer is controlled only through
        /// StopActiveRentalTimer.
        /// </summary>
        public override void TearDown()
        {
            _timeSinceRentalTimerRunning = false;
        }
    }
}
