/*
 * Requests trips for a trip results page and turns the outcome into snackbars or an error
 * assistant. RequestTrips sends a REQUEST_TRIPS command and shows a cancellable wait overlay. On a
 * background task it works out the time and direction, asks each trip category controller to
 * request trips, and may store the search as the profile's last trip. TryToHandleTripError reads
 * the shared _tripCategoryControllerList and _tripCategoryRequestStates and compares how many
 * controllers calculate automatically with how many request states exist. From that it decides
 * whether to show progress, a "no trips" assistant or a status-specific error. All UI output goes
 * as EvletroCommand objects through ControllerListener and is dropped when no listener is set.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Template.Page;
using Xamarin.Forms;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Com.Evletro.Common.Efa.Content.TripHelper;

namespace ElbeZa.PageController
{
    /// <summary>
    /// Overrides the two TripPageController hooks, RequestTrips and TryToHandleTripError, and uses
    /// the base class's controller list, request states, current origin, destination and vias.
    /// </summary>
    public class TELVILIATripPageController : TripPageController
    {
         /// <summary>
         /// Works in three stages. First it handles progress, then the case where every request
         /// succeeded but no trips came back, then the case where no request succeeded. Each stage
         /// decides from the request-state counts and the recorded TripError values.
         /// </summary>
         protected override void TryToHandleTripError()
        {
            // When the counts differ, some automatically calculated category has no request state
            // yet, so calculation is treated as still running. For example, three automatic
            // controllers and two recorded states take this branch.
            if (_tripCategoryControllerList.Where(con => con.ShouldCalculateAutomatically).Count() != _tripCategoryRequestStates.Count)
            {
                // If some results already exist, the wait overlay is hidden so the user can see
                // them while other categories keep loading.
                if (AreTripResultsAvailable())
                {
                    HidePleaseWait();

                    // Normal case, show alternatives in progress if not already done so
                    if (_areAlternativesAutomaticallyCalculated && ProfileManager.Instance.GetSetting("useBikeSharing", "false").Equals("true"))
                    {
                        // The string setting must equal exactly "true"; when the setting is absent
                        // it defaults to "false", and then no snackbar is shown.
                        EvletroCommand command = new EvletroCommand(EvletroCommandAction.SHOW_SNACKBAR);
                        command.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("TripCalculation_StillCalculatingAlternatives", null));
                        command.SetParameter(EvletroCommandParameter.DURATION, EvletroSnackbar.SnackbarDuration.LONG);
                        // Without a listener the command is silently dropped, and the same holds
                        // for every command below.
                        if (ControllerListener != null)
                        {
                            ControllerListener.OnCommandTriggered(this, command);
                        }
                    }
                }
            }
            else
            {
                // The counts match, so every automatic category has reported: the wait overlay
                // goes and any progress snackbar is hidden.
                HidePleaseWait();

                // Hide all Progress View
                EvletroCommand hideProgressViews = new EvletroCommand(EvletroCommandAction.HIDE_SNACKBAR);
                if (ControllerListener != null)
                {
                    ControllerListener.OnCommandTriggered(this, hideProgressViews);
                }
            }

            // Check if requests have finished
            bool allTripRequestsFinishedSuccessfully = DidAllTripRequestsFinishSuccessfully();
            // Error case 1 -> no connections were found for some currently not loaded alternative
            if (allTripRequestsFinishedSuccessfully && !AreTripResultsAvailable())
            {
                // "No trips" is only shown once every automatic category has a state, so a pending
                // category that may still deliver results does not trigger it.
                if (_tripCategoryControllerList.Where(con => con.ShouldCalculateAutomatically).Count() == _tripCategoryRequestStates.Count)
                {
                    // The label and action lists start empty and are appended in pairs, so each
                    // label sits at the same index as the action it triggers.
                    ErrorAssistantParameters parameters = new ErrorAssistantParameters()
                    {
                        Header = I18n.Get("Error_NoTrips_Header", null),
                        Description = I18n.Get("Error_NoTrips_Description", null),
                        Actions = new List<Action>(),
                        ActionLabels = new List<string>()
                    };

                    // Default actions here - retry and go back to RoutePlanner
                    parameters.ActionLabels.Add(I18n.Get("Retry", null));
                    // ReRequestTrip is called here only to obtain the Action; the retry itself
                    // runs when the user picks it.
                    parameters.Actions.Add(ReRequestTrip());

                    // The length check guards the index 0 access, and only the first controller is
                    // consulted. The checks are tried in order (excluded MOTs, then mobility
                    // options, then a short walk duration), and only the first match adds a second
                    // action and replaces the description.
                    if(_tripCategoryControllerList.Count > 0)
                    {
                        if (_tripCategoryControllerList[0].AreMOTsExcluded())
                        {
                            parameters.ActionLabels.Add(I18n.Get("RetryWithAllMOTs", null));
                            // This alternative is offered only when the first controller reports
                            // excluded modes of transport.
                            parameters.Actions.Add(ReRequestTripWithAllMOTs());
                            parameters.Description = I18n.Get("Error_NoTrips_MOTsRestrictedDescription", null);
                        }
                        else if (_tripCategoryControllerList[0].AreMobilityOptionsEnabled())
                        {
                            // With error Trips because of handicap options

                            // Add here button to remove handicap settings
                            parameters.ActionLabels.Add(I18n.Get("RetryWithoutMobilityRestrictions", null));
                            // Added only when no MOTs are excluded but mobility options are
                            // enabled.
                            parameters.Actions.Add(ReRequestTripWithoutMobilityRestrictions());
                            parameters.Description = I18n.Get("Error_NoTrips_MobilityRestrictionsDescription", null);
                        }
                        else if (_tripCategoryControllerList[0].IsShortWalkDurationSet()) // Retry with longer walk
                        {
                            parameters.ActionLabels.Add(I18n.Get("RetryWithLongerWalk", null));
                            // Added only when neither of the earlier two conditions holds.
                            parameters.Actions.Add(ReRequestTripWithLongerWalks());
                            parameters.Description = I18n.Get("Error_NoTrips_ShortWalkDurationDescription", null);
                        }
                    }

                    // The assistant is built even without a listener, but it is only shown when
                    // one exists.
                    if (ControllerListener != null)
                    {
                        EvletroCommand showError = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                        showError.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, parameters);
                        ControllerListener.OnCommandTriggered(this, showError);
                    }
                    // Handling ends after the "no trips" assistant is sent.
                    return;
                }
            }
            // Error case 2 -> no successfull requests and thus no connections could be calculated
            if (!allTripRequestsFinishedSuccessfully)
            {
                // Search for first responsible trip category controller and react accordingly
                if (!IsAtLeastOneRequestSuccessful())
                {
                    // e ends up holding the last non-null error in the collection's enumeration
                    // order. For states A: null, B: err1, C: err2, e becomes err2.
                    TripHelper.TripError e = null;

                    foreach (KeyValuePair<TripCategoryController, TripHelper.TripError> state in _tripCategoryRequestStates)
                    {
                        if (state.Value != null)
                        {
                            e = state.Value;
                        }
                    }
                    
                    // If every state value is null, no error assistant is shown at all.
                    if (e != null) {
                        // These defaults are overwritten by every branch except
                        // ERROR_ASSISTANT_REQUESTED, which replaces the whole object with
                        // e.ErrorAssistantParameters. The final fallback branch sets no
                        // description, so the initial one stays.
                        ErrorAssistantParameters parameters = new ErrorAssistantParameters()
                        {
                            Header = "",
                            Description = "",
                            ActionLabels = new List<string>(),
                            Actions = new List<Action>()
                        };

                        if (e.EvletroHttpStatusCode == TripHelper.EvletroHttpStatusCode.NO_CONNECTION_ERROR)
                        {
                            parameters.ActionLabels = new List<string>();
                            parameters.Actions = new List<Action>();
                            parameters.Header = I18n.Get("Error_NoConnectionToServer_Header", null);
                            parameters.Description = I18n.Get("Error_NoConnectionToServer_Description", null);
                            parameters.ActionLabels.Add(I18n.Get("Retry", null));
                            parameters.Actions.Add(ReRequestTrip());
                            // This overload takes the whole controller list, unlike the 4xx and
                            // 5xx branches, which check a single controller.
                            if (IsLastResultStored(_tripCategoryControllerList))
                            {
                                parameters.ActionLabels.Add(GetLastResultText());
                                parameters.Actions.Add(ShowLastCalculatedTrip());
                            }
                        }
                        else if (e.EvletroHttpStatusCode == TripHelper.EvletroHttpStatusCode.REQUEST_ERROR || e.EvletroHttpStatusCode == TripHelper.EvletroHttpStatusCode.BAD_REQUEST)
                        {
                            parameters.ActionLabels = new List<string>();
                            parameters.Actions = new List<Action>();
                            parameters.Header = I18n.Get("Error_Http4xx_Header", null);
                            parameters.Description = I18n.Get("Error_Http4xx_Description", null);
                            parameters.ActionLabels.Add(I18n.Get("Retry", null));
                            parameters.Actions.Add(ReRequestTrip());
                            // The last stored result is offered only when exactly one category
                            // controller exists. With several controllers, only Retry is given.
                            if (_tripCategoryControllerList.Count == 1 /* means: RoutePlanner */ && IsLastResultStored(_tripCategoryControllerList[0]))
                            {
                                parameters.ActionLabels.Add(GetLastResultText());
                                parameters.Actions.Add(ShowLastCalculatedTrip());
                            }
                        }
                        else if (e.EvletroHttpStatusCode == TripHelper.EvletroHttpStatusCode.SERVER_ERROR)
                        {
                            parameters.ActionLabels = new List<string>();
                            parameters.Actions = new List<Action>();
                            parameters.Header = I18n.Get("Error_Http5xx_Header", null);
                            parameters.Description = I18n.Get("Error_Http5xx_Description", null);
                            parameters.ActionLabels.Add(I18n.Get("Retry", null));
                            parameters.Actions.Add(ReRequestTrip());
                            // The same single-controller rule as the 4xx branch applies to server
                            // errors.
                            if (_tripCategoryControllerList.Count == 1 /* means: RoutePlanner */ && IsLastResultStored(_tripCategoryControllerList[0]))
                            {
                                parameters.ActionLabels.Add(GetLastResultText());
                                parameters.Actions.Add(ShowLastCalculatedTrip());
                            }
                        }
                        else if (e.EvletroHttpStatusCode == TripHelper.EvletroHttpStatusCode.ERROR_ASSISTANT_REQUESTED)
                        {
                            // This error is produced by one of the underlying components, which want to state that we are suffering from a more specific error.
                            // The error message will therefore be located in the error input parameter.
                            parameters = e.ErrorAssistantParameters;
                        }
                        else if (e.EvletroHttpStatusCode == TripHelper.EvletroHttpStatusCode.INVALID_DATE_ERROR)
                        {
                            // The assistant stays open on click because its only action navigates
                            // to a date picker instead of retrying.
                            parameters.DontHideErrorAssistantOnClick = true;
                            parameters.Header = I18n.Get("Error_NoTrips_Header", null);
                            parameters.Description = I18n.Get("Error_InvalidDate_Description", null);
                            parameters.Actions = new List<Action>();
                            parameters.ActionLabels = new List<string>();
                            // An async lambda assigned to Action runs fire-and-forget: whoever
                            // invokes the action does not wait for the page push to finish.
                            Action goToDatePicker = async () =>
                            {
                                await NavigationManager.Instance.PushAsync(new DateTimePickerPage(DateTimePickerPage.Purpose.Trips), false);
                            };
                            parameters.Actions.Add(goToDatePicker);
                            parameters.ActionLabels.Add(I18n.Get("InvalidDate_GoToDatePicker", null));
                        }
                        else
                        {
                            // For any other status code, only a generic header and Retry are
                            // offered.
                            parameters.ActionLabels = new List<string>();
                            parameters.Actions = new List<Action>();
                            parameters.Header = I18n.Get("Error_NoTrips_Header", null);
                            parameters.ActionLabels.Add(I18n.Get("Retry", null));
                            parameters.Actions.Add(ReRequestTrip());
                        }
                        // One command carries whichever parameters the branches above produced.
                        if (ControllerListener != null)
                        {
                            EvletroCommand showError = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                            showError.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, parameters);
                            ControllerListener.OnCommandTriggered(this, showError);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Order matters here. The REQUEST_TRIPS command and the wait overlay come first, then
        /// validation, then the background requests, so the overlay is up before any category
        /// starts loading.
        /// </summary>
        public override void RequestTrips()
        {
            if (ControllerListener != null)
            {
                EvletroCommand showNetworkActivity = new EvletroCommand(EvletroCommandAction.REQUEST_TRIPS);
                ControllerListener.OnCommandTriggered(this, showNetworkActivity);
            }

            // The callback given to ShowPleaseWait aborts every category controller and then pops
            // the page without awaiting the pop.
            ShowPleaseWait(
                (obj) =>
                {
                    foreach (TripCategoryController tripCategoryController in _tripCategoryControllerList)
                    {
                        tripCategoryController.Abort();
                    }
                    _ = NavigationManager.Instance.PopAsync();
                }
            );

            // Origin and destination must both be set and differ when names are ignored; otherwise
            // no request is started.
            if (_currentOrigin != null && _currentDestination != null && !_currentOrigin.EqualsIgnoreName(_currentDestination))
            {
                if (TripHelper.IsOdvSelectionViable(_currentOrigin, _currentDestination, _currentVias))
                {
                    // Old results and request states are cleared before new requests, so
                    // TryToHandleTripError's count comparison starts from zero. The
                    // null-conditional call tolerates a missing state collection.
                    ClearTripResults();

                    _tripCategoryRequestStates?.Clear();

                    // The task is discarded, so its exceptions surface only through the catch
                    // block below.
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            // By default the search is for a departure and the time is -1. These
                            // defaults remain when there is no date-time setting or when either
                            // Date or Time is missing.
                            bool isArrival = false;
                            long time = -1;

                            if (CurrentDateTimeSetting == null)
                            {
                                // The setting is loaded lazily from global data; the as-cast
                                // yields null for a missing or different-typed value, leaving the
                                // defaults.
                                CurrentDateTimeSetting = GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting") as DateTimeSetting;
                            }

                            if (CurrentDateTimeSetting != null)
                            {
                                isArrival = !CurrentDateTimeSetting.IsDepart;
                                if (CurrentDateTimeSetting.Date.HasValue && CurrentDateTimeSetting.Time.HasValue)
                                {
                                    // Ticks are 100 ns units and TicksPerMillisecond is 10,000, so
                                    // the summed ticks become milliseconds. For example,
                                    // 36,000,000,000 ticks become 3,600,000.
                                    time = (CurrentDateTimeSetting.Date.Value.Ticks + CurrentDateTimeSetting.Time.Value.Ticks) / TimeSpan.TicksPerMillisecond;
                                }
                            }

                            // Non-multimodal controllers are requested only when
                            // ShouldCalculateAutomatically is set. Multimodal ones are requested
                            // only when bike sharing is "true", whatever their automatic flag. No
                            // controller can meet both conditions.
                            foreach (TripCategoryController tripCategoryController in _tripCategoryControllerList)
                            {
                                if (tripCategoryController.ShouldCalculateAutomatically && !tripCategoryController.Efa.IsMultimodal)
                                {
                                    tripCategoryController.RequestTrips(_currentOrigin, _currentDestination, _currentVias, time, isArrival, ExcludedLine);
                                }
                                //If the trip category controller is about multimodal trip requests (bike sharing), we have to check whether the bike sharing setting is true to proceed the request or not
                                if (tripCategoryController.Efa.IsMultimodal && ProfileManager.Instance.GetSetting("useBikeSharing", "false").Equals("true"))
                                {
                                    tripCategoryController.RequestTrips(_currentOrigin, _currentDestination, _currentVias, time, isArrival, ExcludedLine);
                                }
                            }

                            // A single via tagged TAG_DONT_SAVE_IN_PROFILE is enough to stop the
                            // search from being saved as the last trip.
                            bool allViasAllowTripsToBeSavedInProfile = true;
                            if (_currentVias != null)
                            {
                                foreach (ViaPoint viaPoint in _currentVias)
                                {
                                    if (viaPoint.Point.HasTag(Odv.TAG_DONT_SAVE_IN_PROFILE))
                                    {
                                        allViasAllowTripsToBeSavedInProfile = false;
                                        break;
                                    }
                                }
                            }

                            // The trip is saved only if no endpoint or via carries the don't-save
                            // tag and the connection is not already a favourite trip.
                            if (!_currentOrigin.EqualsIgnoreName(_currentDestination)
                                && !_currentOrigin.HasTag(Odv.TAG_DONT_SAVE_IN_PROFILE)
                                && !_currentDestination.HasTag(Odv.TAG_DONT_SAVE_IN_PROFILE)
                                && allViasAllowTripsToBeSavedInProfile
                                && !ProfileManager.Instance.IsFavouriteTrip(new FavouriteConnection(_currentOrigin, _currentDestination, _currentVias)))
                            {
                                Odv origin = _currentOrigin.Copy();
                                if (_currentOrigin.Type.Equals(Odv.TYPE_ODV_CURRENT_POSITION))
                                {
                                    // For a current-position origin, the coordinates of the value
                                    // returned by Copy are set to -1 before saving.
                                    origin.CoordX = -1;
                                    origin.CoordY = -1;
                                }

                                // We need to exclude free floater here from saving in the proflie
                                string TYPE_FREEFLOATER = "FREEFLOATER";
                                // A free-floater origin leaves the task early, so the requests are
                                // still sent but the last trip is not updated.
                                if (origin.CoordInfoDetail != null && TYPE_FREEFLOATER.Equals(origin.CoordInfoDetail.Type))
                                {
                                    return;
                                }

                                ProfileManager.Instance.UpdateLastTrip(origin, _currentDestination, _currentVias);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures inside the task are logged and not reported to the UI, so
                            // the wait overlay is not removed from here.
                            EvletroLogger.d("Error in Request Trip Task in TripPageController: " + ex.ToString());
                        }
                    });
                }
                else if (_currentOrigin != null && _currentDestination != null && _currentOrigin.EqualsIgnoreName(_currentDestination))
                {
                    EvletroLogger.d(I18n.Get("Error_OriginAndDestinationIdentical", null));
                }
                else if (_currentVias == null || _currentVias.Count == 0)
                {
                    // When the selection is not viable and there are no vias, the same
                    // identical-endpoints message is logged.
                    EvletroLogger.d(I18n.Get("Error_OriginAndDestinationIdentical", null));
                }
                else
                {
                    // With vias present, a non-viable selection logs the message about origin,
                    // destination and via being identical.
                    EvletroLogger.d(I18n.Get("Error_OriginAndDestinationAndViaIdentical", null));
                }
            }
        }
    }
}
