/*
 * Drives the place search page: it turns typed text into place suggestions, lists favourite and
 * recent places, resolves the device position into a place, and passes the chosen place on
 * according to UsageType. Suggestions arrive from OdvSuggestHelper through the IOdvSuggestListener
 * callbacks. They are sorted into a private staging list and copied into OdvSuggestResults once
 * the helper reports it has finished. Selections come from the list view models through
 * OnCommandTriggered, or from the location manager through
 * ResolveCurrentPostion_OnPositionResolved; both store the place under the UsageType key in
 * GlobalDataManager or in SelectedOdv, update the recent places and forward ITEM_SELECTED to
 * ControllerListener. UsageType must be set before searching or building the history, since it
 * picks the filters, and Pause releases the location manager that Resume or the next position
 * request creates again.
 */
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Contact;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.Point;
using Evletro.Companion.Widget;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Controller.Page
{
    /// <summary>
    /// Controls the business logic of stopfinder page
    /// </summary>
    public class StopFinderPageController : PageController, OdvSuggestHelper.IOdvSuggestListener, ViewModelListener
    {
        /// <summary>
        /// Values for UsageType. Besides choosing the search and history filters, the UsageType
        /// string itself is the GlobalDataManager key under which a selected place is stored, for
        /// every value except USAGETYPE_DEBUG, USAGETYPE_PERSONALAREA and USAGETYPE_DRAGGABLEPOINT.
        /// </summary>
        public static readonly string USAGETYPE_CIBO_CHECKIN_POINT = "CiBo_CheckIn_Point";
        public static readonly string USAGETYPE_CIBO_CHECKOUT_POINT = "CiBo_CheckOut_Point";
        public static readonly string USAGETYPE_ORIGIN = "Origin";
        public static readonly string USAGETYPE_ORIGIN_OR_DESTINATION = "OriginOrDestination";
        public static readonly string USAGETYPE_ORIGIN_MENTZTICKETING = "Origin_EvletroTicketing";
        public static readonly string USAGETYPE_DESTINATION = "Destination";
        public static readonly string USAGETYPE_DESTINATION_MENTZTICKETING = "Destination_EvletroTicketing";
        public static readonly string USAGETYPE_POINT_EOSTICKETING = "Point_EOSTicketing";
        public static readonly string USAGETYPE_POINT_WIDGET = "Point_Widget";
        public static readonly string USAGETYPE_VIA = "ViaPoint";
        public static readonly string USAGETYPE_DEPARTUREPOINT = "DeparturePoint";
        public static readonly string USAGETYPE_NOTIFICATION = "NotificationPoint";
        public static readonly string USAGETYPE_NOTIFICATION_ORIGIN = "NotificationPointOrigin";
        public static readonly string USAGETYPE_NOTIFICATION_DESTINATION = "NotificationPointDestination";
        public static readonly string USAGETYPE_DEPARTUREPOINT_BACKUP = "DeparturePointBackup";
        public static readonly string USAGETYPE_DEBUG = "Debug";
        public static readonly string USAGETYPE_PERSONALAREA = "PersonalAreaEdit";
        public static readonly string USAGETYPE_DRAGGABLEPOINT = "DraggablePoint";
        public static readonly string USAGETYPE_DRAGGABLEPOINT_EDIT = "DraggablePointEdit";
        public static readonly string USAGETYPE_NAVIGATION = "NavigationPoint";

        /// <summary>
        /// Write-only; passes the value straight to the suggest helper, replacing any contact
        /// manager the constructor set.
        /// </summary>
        public IContactManager ContactManager
        {
            set
            {
                _odvSuggestHelper.ContactManager = value;
            }
        }

        /// <summary>
        /// When true, a selection leaves the recent places in the profile unchanged.
        /// </summary>
        public bool DoNotUpdateHistory { get; set; }
        /// <summary>
        /// Used as the InterchangeDuration of a via point, both when one is selected and in
        /// UpdateViaPoint.
        /// </summary>
        public int DwellTime { get; set; }
        public bool StopsOnly { get; set; }
        /// <summary>
        /// Passed to every suggest request; the constructor sets it to true.
        /// </summary>
        public bool RestrictMaxNumberOfResultsForSmallText { get; set; }
        /// <summary>
        /// Staging list for incoming suggestions, sorted and de-duplicated in OnOdvSuggestNewMatch
        /// and copied into OdvSuggestResults only in OnOdvSuggestFinished; it is only touched on
        /// the main thread under the lock on OdvSuggestResults.
        /// </summary>
        private List<OdvViewModel> _interalOdvResult = new List<OdvViewModel>();
        public ObservableCollection<OdvViewModel> OdvSuggestResults { get; private set; }
        /// <summary>
        /// When true, the history lists each place once: of favourites and recent places that are
        /// equal for EFA, only the first is shown.
        /// </summary>
        public bool IgnoreLineAndPlatformFilter { get; set; } = true;

        /// <summary>
        /// Favourites first, then recent places; every change to it posts UPDATEHISTORY to
        /// ControllerListener.
        /// </summary>
        public ObservableCollection<FavouriteOdvViewModel> OdvHistory { get; private set; }
        /// <summary>
        /// Place chosen in the personal area and draggable point modes; SelectedOdvOld holds the
        /// entry it replaces when the personal area is saved.
        /// </summary>
        public FavouriteOdv SelectedOdv { get; set; }
        public FavouriteOdv SelectedOdvOld { get; set; }
        /// <summary>
        /// Icon copied onto SelectedOdv for draggable points when not null.
        /// </summary>
        public string SelectedOdvIconName { get; set; }
        public string SelectedOdvLabel { get; set; }
        public string UsageType { get; set; }
        /// <summary>
        /// Position of the draggable point handed to the profile; -1 until a caller sets it.
        /// </summary>
        public int DraggablePointIndex { get; set; } = -1;

        /// <summary>
        /// Set while a one-shot position request is pending, so the first fix triggers the address
        /// resolution.
        /// </summary>
        private bool _isWaitingForAutoResolve;
        /// <summary>
        /// Set just before a one-shot request so the first error that follows is swallowed.
        /// </summary>
        private bool _ignoreNextError;
        private EvletroLocationManager _locationManager;
        private OdvSuggestHelper _odvSuggestHelper;
        private bool _prefetchCurrentPosition;

        /// <summary>
        /// Contacts join the suggestions only when AppConfig enables them. The history handler is
        /// attached here, and the DELETE path moves it to each replacement collection.
        /// </summary>
        public StopFinderPageController(bool prefetchCurrentPosition)
        {
            _prefetchCurrentPosition = prefetchCurrentPosition;
            _odvSuggestHelper = new OdvSuggestHelper(this);
            if (AppConfig.Instance.OdvSuggest_UseContacts)
            {
                _odvSuggestHelper.ContactManager = DependencyService.Get<IContactManager>(DependencyFetchTarget.NewInstance);
            }
            RestrictMaxNumberOfResultsForSmallText = true;
            OdvSuggestResults = new ObservableCollection<OdvViewModel>();
            OdvHistory = new ObservableCollection<FavouriteOdvViewModel>();
            OdvHistory.CollectionChanged += OdvHistory_CollectionChanged;
            SelectedOdvLabel = "";
        }

        /// <summary>
        /// Raised for every Clear, Add, Move or Remove on OdvHistory, so a rebuild in UpdateHistory
        /// that adds n entries posts n+1 UPDATEHISTORY commands.
        /// </summary>
        private void OdvHistory_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.UPDATEHISTORY));
        }

        /// <summary>
        /// Only aborts the request; unlike RequestOdvSuggest and Pause it leaves the existing
        /// results in place.
        /// </summary>
        public void CancelRequest()
        {
            _odvSuggestHelper.Abort();
        }

        private void LocationManager_OnPositionError(object sender, LocationManagerArgs args)
        {
            // Consumes exactly one error after GetLocationOnce. A later error is shown normally,
            // and so is the timeout, which only the manager reports, once.
            if (_ignoreNextError && args.LocationErrorType != LocationErrorType.Timeout)
            {
                _ignoreNextError = false;
                return;
            }
            // Every error that is not swallowed hides the wait indicator before a message is
            // chosen.
            EvletroLogger.w("Position error: " + args);

            HidePleaseWait();
            if (args.LocationErrorType == LocationErrorType.OdvResolvingError)
            {
                // For OdvResolvingError, a NotDefined status means the request went through but
                // found no place; any other status is an HTTP failure that the suggest helper
                // turns into text.
                if (args.EvletroHttpStatus == EvletroHttpStatus.NotDefined)
                {
                    //ok & odvs empty
                    if (ControllerListener != null)
                    {
                        EvletroCommand sendCmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                        sendCmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("Error_CurrentPosition_NoOdvsFound"));
                        ControllerListener.OnCommandTriggered(this, sendCmd);
                    }
                }
                else if (ControllerListener != null)
                {
                    //http error
                    EvletroCommand sendCmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                    sendCmd.SetParameter(EvletroCommandParameter.MESSAGE, _odvSuggestHelper.GetErrorMessage(args.EvletroHttpStatus));
                    ControllerListener.OnCommandTriggered(this, sendCmd);
                }
            }
            else if (args.LocationErrorType == LocationErrorType.ProviderError)
            {
                if (ControllerListener != null)
                {
                    EvletroCommand sendCmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                    sendCmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("Error_CurrentPosition"));
                    ControllerListener.OnCommandTriggered(this, sendCmd);
                }
            }
            else if (args.LocationErrorType == LocationErrorType.LocationDisabledInApp || args.LocationErrorType == LocationErrorType.LocationDisabledInSystem)
            {
                // Both disabled cases bypass ControllerListener and show a dialog directly.
                HandleGPSDisabled(args.LocationErrorType);
            }
            else if(ControllerListener != null)
            {
                // Any other error type gets the same generic message as ProviderError.
                EvletroCommand msg = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                msg.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("Error_CurrentPosition"));
                ControllerListener.OnCommandTriggered(this, msg);
            }
        }

        private void HandleGPSDisabled(LocationErrorType locationErrorType)
        {
            // Records under a global key, as "1", that the disabled message has been shown, before
            // the dialog appears.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.LocationManager_DisabledError_Shown, "1");

            // On Android the dialog offers a jump to settings: DisplayAlert yields true for the
            // accept button, and the error type picks app permission settings or system location
            // settings.
            if (Device.RuntimePlatform == "Android")
            {
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    if (await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                    I18n.Get(locationErrorType == LocationErrorType.LocationDisabledInApp ? "Error_CurrentPosition_AppPermission" : "Error_CurrentPosition_Disabled"),
                    I18n.Get("SwitchToGPSSettings"),
                    I18n.Get("SwitchToGPSSettingsConfirm")))
                    {
                        if (locationErrorType == LocationErrorType.LocationDisabledInApp)
                        {
                            DependencyService.Get<IPermissionManager>(DependencyFetchTarget.GlobalInstance).OpenPermissionSettings();
                        }
                        else
                        {
                            DependencyService.Get<IOpenGPSSettings>(DependencyFetchTarget.GlobalInstance).OpenGPSSettings();
                        }
                    }
                });
            }
            else
            {
                // Other platforms show a single OK dialog with the location-disabled text,
                // whatever the error type.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                    I18n.Get("Error_CurrentPosition_Disabled"),
                    I18n.Get("Ok"));
                });
            }
        }

        /// <summary>
        /// Aborts any running request and posts a clear of both result lists. Then it picks the
        /// filters from UsageType and starts a new request, whose matches arrive through
        /// OnOdvSuggestNewMatch.
        /// </summary>
        public void RequestOdvSuggest(string searchText)
        {
            _odvSuggestHelper.Abort();
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                lock (OdvSuggestResults)
                {
                    OdvSuggestResults.Clear();
                    _interalOdvResult.Clear();
                }
            });
            // Starts from the StopsOnly property; the two chains below can only turn it on, never
            // off.
            bool stopsOnly = StopsOnly;
            string typeFilter = null;
            bool searchPOIs = false;
            if (USAGETYPE_ORIGIN_MENTZTICKETING.Equals(UsageType) || USAGETYPE_DESTINATION_MENTZTICKETING.Equals(UsageType))
            {
                stopsOnly = true;
                typeFilter = "EvletroTicketing";
                searchPOIs = true;
            }
            else if (USAGETYPE_POINT_EOSTICKETING.Equals(UsageType))
            {
                stopsOnly = true;
                typeFilter = "EOSTicketing";
                searchPOIs = true;
            }
            else if (USAGETYPE_POINT_WIDGET.Equals(UsageType))
            {
                stopsOnly = true;
                searchPOIs = true;
            }

            // This chain runs independently of the first, so ticketing and widget types pass
            // through it too. CiBo points force stops plus points of interest; otherwise the
            // app-wide stops-only setting or a notification usage type forces stops only.
            if (USAGETYPE_CIBO_CHECKIN_POINT.Equals(UsageType) || USAGETYPE_CIBO_CHECKOUT_POINT.Equals(UsageType))
            {
                stopsOnly = true;
                searchPOIs = true;
            }
            else if (AppConfig.Instance.OdvSuggest_RequestOnlyStops)
            {
                stopsOnly = true;
            }
            else if (UsageType.Equals(USAGETYPE_NOTIFICATION) || UsageType.Equals(USAGETYPE_NOTIFICATION_DESTINATION) || UsageType.Equals(USAGETYPE_NOTIFICATION_ORIGIN))
            {
                stopsOnly = true;
            }

            // Example: for USAGETYPE_POINT_EOSTICKETING the request gets stopsOnly true,
            // searchPOIs true and typeFilter "EOSTicketing". For USAGETYPE_ORIGIN, with the
            // stops-only setting off, it gets StopsOnly, false and null.
            _odvSuggestHelper.RequestMatches(searchText, stopsOnly, RestrictMaxNumberOfResultsForSmallText, searchPOIs, typeFilter);
        }

        /// <summary>
        /// Same abort as CancelRequest, but null-conditional.
        /// </summary>
        public void AbortOdvSuggestHelper()
        {
            _odvSuggestHelper?.Abort();
        }

        /// <summary>
        /// Shows the wait indicator and creates the location manager lazily. A cached position that
        /// is recent and accurate enough is resolved to an address; without a recent position a
        /// one-shot fix is requested.
        /// </summary>
        public void ResolveCurrentEvletroPosition()
        {
            // Cleared first so that the re-entry from LocationManager_OnPositionAquired does not
            // trigger yet another resolve; the else branch sets it again only when a new one-shot
            // request starts.
            _isWaitingForAutoResolve = false;
            // The cancel callback passed here does nothing.
            base.ShowPleaseWait(I18n.Get("PleaseWait_CurrentPosition"), (sender) =>
            {
            });
            // Same setup as in Resume; the handlers are attached once per manager instance, and
            // Pause detaches them before disposing it.
            if (_locationManager == null)
            {
                _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
                _locationManager.StartLocationTracking(EvletroDesiredAccuracy.COARSE);
                _locationManager.OnPositionAquired += LocationManager_OnPositionAquired;
                _locationManager.OnPositionError += LocationManager_OnPositionError;
                _locationManager.OnPositionResolved += ResolveCurrentPostion_OnPositionResolved;
            }

            // A fix up to 60 s old is reused. Example: a fix 30 s old with 150 m accuracy gives
            // the snackbar and no address; with 40 m accuracy it is resolved, and the result
            // arrives in ResolveCurrentPostion_OnPositionResolved.
            if (EvletroLocationManager.HasPositionNotOlderThanSeconds(60))
            {
                if (EvletroLocationManager.LastDeterminedPosition.AccuracyInMeters > 100)
                {
                    //position found, but lowly accurate --> ignore
                    base.HidePleaseWait();
                    var snackbarCmd = new EvletroCommand(EvletroCommandAction.SHOW_SNACKBAR);
                    snackbarCmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("Error_CurrentPosition_Unprecise"));
                    snackbarCmd.SetParameter(EvletroCommandParameter.DURATION, EvletroSnackbar.SnackbarDuration.Long);
                    ControllerListener?.OnCommandTriggered(this, snackbarCmd);
                }
                else
                {
                    _locationManager.ResolvePositionToAddress(EvletroLocationManager.LastDeterminedPosition);
                }
            }
            else
            {
                // If tracking is already running, no new request is made here and the wait
                // indicator is left shown.
                if (!_locationManager.IsRunning)
                {
                    // When the one-shot fix arrives, LocationManager_OnPositionAquired sees this
                    // flag and calls ResolveCurrentEvletroPosition again. That second call finds a
                    // fresh position and resolves it to an address.
                    _isWaitingForAutoResolve = true;
                    _ignoreNextError = true;
                    // COARSE accuracy with a 30 s limit; a timeout comes back as an error that
                    // passes the swallow check in LocationManager_OnPositionError.
                    _locationManager.GetLocationOnce(accuracy: EvletroDesiredAccuracy.COARSE, timeout: TimeSpan.FromSeconds(30));
                }
            }

        }

        private void LocationManager_OnPositionAquired(object sender, EvletroPosition e)
        {
            // Any fix clears the pending error swallow, whether or not an auto-resolve is waiting.
            _ignoreNextError = false;
            if (_isWaitingForAutoResolve)
            {
                ResolveCurrentEvletroPosition();
            }
        }

        /// <summary>
        /// Handles the place resolved from the device position and stores it as ITEM_SELECTED in
        /// OnCommandTriggered does for a tapped item, but without the ticketing tags and the
        /// analytics.
        /// </summary>
        private void ResolveCurrentPostion_OnPositionResolved(object sender, Odv odv)
        {
            base.HidePleaseWait();
            // In widget mode the place is marked with the current position type and handed to the
            // widget service if one is registered.
            if (USAGETYPE_POINT_WIDGET.Equals(UsageType))
            {
                var widget = DependencyService.Get<IWidgetCurrentPosition>();
                odv.Type = Odv.TYPE_ODV_CURRENT_POSITION;
                if (widget != null && odv != null)
                {
                    widget.Currentposition(odv);
                }
            }

            // Personal area mode saves at once: the resolved place replaces SelectedOdv under
            // SelectedOdvLabel, and a false return is reported as a duplicate.
            if (USAGETYPE_PERSONALAREA.Equals(UsageType))
            {
                bool saveSucceeded = ProfileManager.Instance.UpdateFavouriteOdvPersonalArea(odv, SelectedOdvLabel, SelectedOdv);
                if (!saveSucceeded)
                {
                    Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Stopfinder_DuplicateOdvs"),
                        I18n.Get("Confirm"));
                }
            }

            // A via point is stored as a one-element list carrying DwellTime, replacing any
            // earlier via point; this is the same shape OnCommandTriggered and UpdateViaPoint use.
            if (USAGETYPE_VIA.Equals(UsageType))
            {
                List<ViaPoint> newViaPoints = new List<ViaPoint> { new ViaPoint { Point = odv, InterchangeDuration = DwellTime } };
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(UsageType, newViaPoints);
            }
            else if (!USAGETYPE_DEBUG.Equals(UsageType) && !USAGETYPE_PERSONALAREA.Equals(UsageType)
                && !USAGETYPE_DRAGGABLEPOINT.Equals(UsageType))
            {
                // Every usage type except Debug, personal area and draggable point is stored under
                // its UsageType key; USAGETYPE_DRAGGABLEPOINT_EDIT lands here too.
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(UsageType, odv);
            }
            else
            {
                // Draggable point mode only keeps the place in SelectedOdv for
                // UpdateDraggableFavouriteOdv, with the preset icon if one was given.
                if (USAGETYPE_DRAGGABLEPOINT.Equals(UsageType))
                {
                    SelectedOdv = new FavouriteOdv(odv);
                    if (SelectedOdvIconName != null)
                    {
                        SelectedOdv.IconName = SelectedOdvIconName;
                    }
                }
            }

            if (ControllerListener != null)
            {
                // Recent places are updated only inside the listener check, and only when neither
                // DoNotUpdateHistory nor the DONT_SAVE_IN_PROFILE tag rules it out.
                if (!DoNotUpdateHistory && !odv.HasTag("DONT_SAVE_IN_PROFILE"))
                {
                    //Update last known Odv
                    ProfileManager.Instance.UpdateLastOdv(odv);
                }

                //Inform GUI: item has been selected (for prepop etc)
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                cmd.SetParameter(EvletroCommandParameter.ODV, odv);
                cmd.SetParameter(EvletroCommandParameter.TYPE, UsageType);
                // The FROMCURRENTLOCATION key is set with a null value; the selection path in
                // OnCommandTriggered does not add this key.
                cmd.SetParameter(EvletroCommandParameter.FROMCURRENTLOCATION, null);
                // Posted to the main thread, whereas OnCommandTriggered forwards its selection
                // synchronously.
                MainThreadHelper.InvokeOnMainThread(() => ControllerListener.OnCommandTriggered(this, cmd));
            }
            // Reset so that a later fix does not start another resolution.
            _isWaitingForAutoResolve = false;

        }

        /// <summary>
        /// Rebuilds OdvHistory from scratch on the main thread: first the favourites, then the
        /// recent places that are not favourites, both passed through IsShownForUsageType.
        /// </summary>
        public void UpdateHistory()
        {
            MainThreadHelper.CheckedInvokeOnMainThread(() =>
            {
                OdvHistory.Clear();

                //collect favourite odvs
                foreach (FavouriteOdv favOdv in ProfileManager.Instance.GetFavouriteOdvs())
                {
                    if (!IsShownForUsageType(favOdv))
                    {
                        continue;
                    }

                    EvletroLogger.v("FavODV: " + favOdv);
                    // When IgnoreLineAndPlatformFilter is false, every shown favourite is added,
                    // even one that is equal for EFA to an earlier entry; when true, only the
                    // first of such entries is added.
                    if (!IgnoreLineAndPlatformFilter || (IgnoreLineAndPlatformFilter && !IsAlreadyInOdvHistory(favOdv)))
                    {
                        // Favourite view models get the filter flag; the recent ones built below
                        // keep their default.
                        FavouriteOdvViewModel historyOdv = FavouriteOdvViewModel.CreateInstance();
                        historyOdv.FavouriteOdv = favOdv;
                        historyOdv.IgnoreLineAndPlatformFilter = IgnoreLineAndPlatformFilter;
                        historyOdv.ViewModelListener = this;
                        OdvHistory.Add(historyOdv);
                    }
                }

                //collect history odvs
                foreach (FavouriteOdv histOdv in ProfileManager.Instance.GetLastOdvs())
                {
                    if (!IsShownForUsageType(histOdv))
                    {
                        continue;
                    }

                    // Recent entries that are favourites are skipped, since the loop above already
                    // listed them.
                    if (ProfileManager.Instance.IsFavouriteOdv(histOdv))
                    {
                        continue;
                    }

                    EvletroLogger.v("HistoryODV: " + histOdv);
                    // AddLastOdv decides on duplicates. Example with IgnoreLineAndPlatformFilter
                    // false: two recent entries for the same stop are both shown, while a second
                    // recent entry for the same address is not.
                    if (AddLastOdv(histOdv))
                    {
                        FavouriteOdvViewModel historyOdv = FavouriteOdvViewModel.CreateInstance();
                        historyOdv.FavouriteOdv = histOdv;
                        historyOdv.ViewModelListener = this;
                        OdvHistory.Add(historyOdv);
                    }
                }
            });
        }

        // The usage type's filter, the same for favourites and recent places: ticketing, widget,
        // CiBo and notification points keep only stops, Mentz ticketing only approved places.
        private bool IsShownForUsageType(FavouriteOdv odv)
        {
            // The type must be exactly "stop"; "any_stop", which IsStop accepts, is filtered out
            // here.
            if ((USAGETYPE_POINT_EOSTICKETING.Equals(UsageType) || USAGETYPE_POINT_WIDGET.Equals(UsageType)) && !odv.Type.Equals("stop"))
            {
                return false;
            }
            // OnCommandTriggered adds TAG_MENTZTICKETING_APPROVED when a place is selected in a
            // ticketing mode, so only places chosen there before pass this check.
            if ((USAGETYPE_ORIGIN_MENTZTICKETING.Equals(UsageType) || USAGETYPE_DESTINATION_MENTZTICKETING.Equals(UsageType)) && !odv.HasTag("TAG_MENTZTICKETING_APPROVED"))
            {
                return false;
            }
            if ((USAGETYPE_CIBO_CHECKIN_POINT.Equals(UsageType) || USAGETYPE_CIBO_CHECKOUT_POINT.Equals(UsageType)) && !odv.Type.Equals("stop"))
            {
                return false;
            }
            if ((UsageType.Equals(USAGETYPE_NOTIFICATION) || UsageType.Equals(USAGETYPE_NOTIFICATION_DESTINATION) || UsageType.Equals(USAGETYPE_NOTIFICATION_ORIGIN)) && !odv.Type.Equals("stop"))
            {
                return false;
            }
            return true;
        }

        //Based on app config, adds history odv to OdvHistory if condition fullfilled
        private bool AddLastOdv(FavouriteOdv favOdv)
        {
            // Returns true when the entry should be added. With the filter ignored, any entry not
            // yet listed is added. Otherwise stops are added even when already listed, so one stop
            // can appear several times, and other types are added only once.
            if (IgnoreLineAndPlatformFilter)
            {
                // Odv already in profile history
                if (!IsAlreadyInOdvHistory(favOdv))
                {
                    // add
                    return true;
                }
            }
            else
            {
                if (IsStop(favOdv))
                {
                    // If it is a stop
                    return true;
                }
                if (!IsAlreadyInOdvHistory(favOdv))
                {
                    // Only add if not duplicate 
                    return true;
                }
            }

            return false;
        }

        // Returns true if Odv is a stop
        private bool IsStop(Odv odv)
        {
            // Counts both "stop" and "any_stop" as stops.
            if (odv.Type.Equals("stop") || odv.Type.Equals("any_stop"))
            {
                return true;
            }
            return false;
        }

        private bool IsAlreadyInOdvHistory(FavouriteOdv odvToCheck)
        {
            // A null collection or a null argument counts as not present; otherwise it scans the
            // entries added so far and compares them with EqualsForEFA.
            if (OdvHistory == null || odvToCheck == null)
            {
                return false;
            }
            foreach (FavouriteOdvViewModel odvInHistory in OdvHistory)
            {
                if (odvInHistory.FavouriteOdv.EqualsForEFA(odvToCheck))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Moves a single entry to its new position after it is favourited or unfavourited, instead
        /// of rebuilding the whole list.
        /// </summary>
        private void UpdateHistoryViewModelListPosition(FavouriteOdvViewModel viewModel)
        {
            // The usage type filter is the one of UpdateHistory, so the computed index is the one
            // of the list UpdateHistory built.
            List<FavouriteOdv> newFavs = new List<FavouriteOdv>();
            foreach (FavouriteOdv favOdv in ProfileManager.Instance.GetFavouriteOdvs())
            {
                if (!IsShownForUsageType(favOdv))
                {
                    continue;
                }

                newFavs.Add(favOdv);

                EvletroLogger.v("FavODV: " + favOdv);
            }
            List<FavouriteOdv> newLast = new List<FavouriteOdv>();
            foreach (FavouriteOdv histOdv in ProfileManager.Instance.GetLastOdvs())
            {
                if (!IsShownForUsageType(histOdv))
                {
                    continue;
                }
                newLast.Add(histOdv);

                EvletroLogger.v("HistoryODV: " + histOdv);
            }

            // Favourites come first; a recent entry is appended only if no entry already in the
            // list matches it under OdvForEfaEqualityComparer.
            LinkedList<FavouriteOdv> newEntries = new LinkedList<FavouriteOdv>(newFavs);
            foreach (FavouriteOdv histEntry in newLast)
            {
                if (!newEntries.Contains(histEntry, new OdvForEfaEqualityComparer()))
                {
                    newEntries.AddLast(histEntry);
                }
            }

            // Example: favourites [A, B] and recent [C, A] give [A, B, C]. If the view model holds
            // C and sits at index 0, newIndex is 2 and the entry moves to index 2.
            int newIndex = -1;
            int i = 0;
            foreach (FavouriteOdv newFavLink in newEntries)
            {
                if (viewModel.FavouriteOdv.EqualsForEFA(newFavLink))
                {
                    newIndex = i;
                    break;
                }
                i++;
            }
            // Read before the move is posted; both the move and the removal run on the main
            // thread.
            int currentIndex = OdvHistory.IndexOf(viewModel);

            if (newIndex != -1 && newIndex != currentIndex)
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    OdvHistory.Move(currentIndex, newIndex);
                });
            }
            else if (newIndex == -1)
            {
                // An entry missing from the rebuilt order is removed from the list.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    OdvHistory.RemoveAt(currentIndex);
                });
            }
        }

        /// <summary>
        /// Required for PersonalArea usage
        /// </summary>
        public override void Resume()
        {
            // Pause disposes the location manager, so Resume recreates it and subscribes the
            // handlers again. ResolveCurrentEvletroPosition also creates one lazily when none
            // exists.
            if (_locationManager == null)
            {
                _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
                _locationManager.StartLocationTracking(EvletroDesiredAccuracy.COARSE);
                _locationManager.OnPositionAquired += LocationManager_OnPositionAquired;
                _locationManager.OnPositionError += LocationManager_OnPositionError;
                _locationManager.OnPositionResolved += ResolveCurrentPostion_OnPositionResolved;
            }
        }

        /// <summary>
        /// Clears the results, aborts the request and releases the location manager. The handlers
        /// are detached before tracking stops and the manager is disposed; Resume recreates it.
        /// </summary>
        public override void Pause()
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                lock (OdvSuggestResults)
                {
                    OdvSuggestResults.Clear();
                    _interalOdvResult.Clear();
                }
            });
            _odvSuggestHelper.Abort();

            if (_locationManager != null)
            {
                _locationManager.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
                _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;
                _locationManager.OnPositionError -= LocationManager_OnPositionError;
                _locationManager.StopLocationTracking();
                _locationManager.Dispose();
                _locationManager = null;
            }
        }

        /// <summary>
        /// Nothing to release here; the location manager is released in Pause.
        /// </summary>
        public override void TearDown()
        {
        }

        public override void HidePleaseWait()
        {
            // Besides the base behaviour, this tells the UI through a HIDE_PLEASEWAIT command.
            base.HidePleaseWait();

            // inform UI
            if (ControllerListener != null)
            {
                EvletroCommand sendCmd = new EvletroCommand(EvletroCommandAction.HIDE_PLEASEWAIT);
                ControllerListener.OnCommandTriggered(this, sendCmd);
            }
        }

        /// <summary>
        /// Left empty on purpose, so callers of the parameterless overload show no wait indicator.
        /// ResolveCurrentEvletroPosition calls the base version directly.
        /// </summary>
        public override void ShowPleaseWait(ProgressViewCancelledHandler onCancel = null)
        {
        }

        /// Called when the odv-helper encountered an error.
        /// @param searchString the string, which was called for
        /// @param evletroHttpStatusCode the actual http status code
        public void OnOdvSuggestError(string searchString, string errorMessage, EvletroHttpStatus evletroHttpStatusCode, int errorCode)
        {
            // A helper error hides the wait indicator and puts its message in the error assistant,
            // not in a plain message.
            HidePleaseWait();
            if (ControllerListener != null)
            {
                EvletroCommand sendCmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                sendCmd.SetParameter(EvletroCommandParameter.MESSAGE, errorMessage);
                ControllerListener.OnCommandTriggered(this, sendCmd);
            }
        }

        /// <summary>
        /// Called when the helper finished
        /// </summary>
        public void OnOdvSuggestFinished()
        {
            // Copies the staging list into the bound collection in one posted step;
            // RequestOdvSuggest cleared both lists before the request.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                lock (OdvSuggestResults)
                {
                    foreach (var item in _interalOdvResult)
                    {
                        OdvSuggestResults.Add(item);
                    }
                }
            });

            HidePleaseWait();

            // The helper's NumberOfMatches, not the staging list, decides between the no-results
            // message and ODV_SUGGEST_FOUND.
            if (_odvSuggestHelper.NumberOfMatches == 0)
            {
                if (ControllerListener != null)
                {
                    EvletroCommand sendCmd = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                    sendCmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("Error_NoOdvsFound"));
                    ControllerListener.OnCommandTriggered(this, sendCmd);
                }
            }
            else if (ControllerListener != null)
            {
                EvletroCommand sendCmd = new EvletroCommand(EvletroCommandAction.HIDE_ERROR_ASSISTANT);
                ControllerListener.OnCommandTriggered(this, sendCmd);

                sendCmd = new EvletroCommand(EvletroCommandAction.ODV_SUGGEST_FOUND);
                ControllerListener.OnCommandTriggered(this, sendCmd);
            }
        }

        public void OnOdvSuggestNewMatch(string searchString, Odv odv)
        {
            // Each match is posted to the main thread and inserted into the staging list under the
            // lock; nothing reaches OdvSuggestResults until OnOdvSuggestFinished.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                lock (OdvSuggestResults)
                {
                    OdvViewModel odvViewModel = OdvViewModel.CreateInstance();
                    odvViewModel.Odv = odv;
                    odvViewModel.ViewModelListener = this;
                    // Matches for an empty or blank search text are dropped.
                    if (!string.IsNullOrEmpty(searchString.Trim()))
                    {
                        try
                        {
                            bool addOdvToSuggestResults = true;
                            // Unless the config says SERVER_ORDER, a match equal to a listed one
                            // under EqualsIgnoreName is dropped; with SERVER_ORDER every match is
                            // appended in arrival order.
                            if (!AppConfig.Instance.OdvSuggest_SortedBy.Equals("SERVER_ORDER"))
                            {
                                foreach (OdvViewModel tmpViewModel in _interalOdvResult)
                                {
                                    if (odvViewModel.Odv.EqualsIgnoreName(tmpViewModel.Odv))
                                    {
                                        addOdvToSuggestResults = false;
                                    }
                                }
                            }

                            if (addOdvToSuggestResults)
                            {
                                bool added = false;
                                if (!AppConfig.Instance.OdvSuggest_SortedBy.Equals("SERVER_ORDER"))
                                {
                                    // CUSTOM sorting raises MatchQuality by the weight of the
                                    // place type times 1000, changing the Odv object itself.
                                    // Example: a weight of 2 turns 800 into 2800, ahead of an
                                    // unweighted 900.
                                    if (AppConfig.Instance.OdvSuggest_SortedBy.Equals("CUSTOM") &&
                                        AppConfig.Instance.OdvSuggest_CustomSortWeights != null)
                                    {
                                        var weights = AppConfig.Instance.OdvSuggest_CustomSortWeights;
                                        if (weights.ContainsKey(odv.Type))
                                        {
                                            odv.MatchQuality += weights[odv.Type] * 1000;
                                        }
                                    }

                                    // Insertion keeps the list sorted by MatchQuality, highest
                                    // first, and a match with equal quality goes after the
                                    // existing ones. Example: [900, 500] plus 700 gives [900, 700,
                                    // 500], and a new 500 goes to the end.
                                    for (int i = 0; i < _interalOdvResult.Count; i++)
                                    {
                                        OdvViewModel oldViewModel = _interalOdvResult[i];
                                        if (oldViewModel != null && odvViewModel.Odv.MatchQuality > oldViewModel.Odv.MatchQuality)
                                        {
                                            _interalOdvResult.Insert(i, odvViewModel);
                                            added = true;
                                            break;
                                        }
                                    }
                                }

                                if (!added)
                                {
                                    _interalOdvResult.Add(odvViewModel);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Exceptions while sorting are logged and not rethrown.
                            EvletroLogger.e(e);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Gets called when one of the page's viewmodels triggers a command
        /// </summary>
        /// <param name="source">The viewmodel that triggered the command</param>
        /// <param name="cmd">The command</param>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            // ITEM_SELECTED stores the place according to UsageType and forwards the command.
            // DELETE, RENAME and FAVOURITE update or forward history changes, and any other
            // command is passed on unchanged.
            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                var odv = (Odv)cmd.GetParameter(EvletroCommandParameter.ODV);

                // In personal area mode, a place already in the personal area is rejected with a
                // dialog, and nothing is stored or forwarded.
                if (USAGETYPE_PERSONALAREA.Equals(UsageType))
                {
                    if (ProfileManager.Instance.IsPersonalAreaOdv(odv))
                    {
                        Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Stopfinder_DuplicateOdvs"),
                            I18n.Get("Confirm"));
                        return;
                    }

                    SelectedOdv = new FavouriteOdv(odv);
                }
                else if (USAGETYPE_DRAGGABLEPOINT.Equals(UsageType) || USAGETYPE_DRAGGABLEPOINT_EDIT.Equals(UsageType))
                {
                    // Both draggable point modes keep the place in SelectedOdv with the preset
                    // icon.
                    SelectedOdv = new FavouriteOdv(odv);
                    if (SelectedOdvIconName != null)
                    {
                        SelectedOdv.IconName = SelectedOdvIconName;
                    }
                }

                if (!DoNotUpdateHistory && !odv.HasTag("DONT_SAVE_IN_PROFILE"))
                {
                    // In ticketing modes the place is tagged as approved, so IsShownForUsageType
                    // keeps it later; an equal favourite is tagged as well.
                    if (USAGETYPE_ORIGIN_MENTZTICKETING.Equals(UsageType) || USAGETYPE_DESTINATION_MENTZTICKETING.Equals(UsageType))
                    {
                        //Mark stop as tagged for tagging
                        if (!odv.HasTag("TAG_MENTZTICKETING_APPROVED"))
                        {
                            odv.AddTag("TAG_MENTZTICKETING_APPROVED");
                        }

                        //also mark it in existing Odv history (for determining, if the next odv has to be tagged)
                        Odv existingOdv = ProfileManager.Instance.GetFavouriteOdvs().FirstOrDefault(o => o.EqualsForEFA(odv));
                        if (existingOdv != null && !existingOdv.HasTag("TAG_MENTZTICKETING_APPROVED"))
                        {
                            existingOdv.AddTag("TAG_MENTZTICKETING_APPROVED");
                        }
                    }
                    //Update last known Odv
                    ProfileManager.Instance.UpdateLastOdv(odv);
                }

                // Same one-element via point list as for a resolved position.
                if (USAGETYPE_VIA.Equals(UsageType))
                {
                    List<ViaPoint> newViaPoints = new List<ViaPoint> { new ViaPoint { Point = odv, InterchangeDuration = DwellTime } };
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(UsageType, newViaPoints);
                }
                else if (!USAGETYPE_DEBUG.Equals(UsageType) && !USAGETYPE_PERSONALAREA.Equals(UsageType) && !USAGETYPE_DRAGGABLEPOINT.Equals(UsageType))
                {
                    // Every usage type except Debug, personal area and draggable point is stored
                    // under the UsageType key, so USAGETYPE_DRAGGABLEPOINT_EDIT both sets
                    // SelectedOdv and is stored here.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(UsageType, odv);
                    // Analytics fire only for a pinned selection, and only for origin, destination
                    // and departure point.
                    if (cmd.HasParameter(EvletroCommandParameter.PINNED))
                    {
                        if (USAGETYPE_ORIGIN.Equals(UsageType))
                        {
                            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.STOPFINDERPAGE_ORIGIN_FAVORITE);
                        }
                        else if (USAGETYPE_DESTINATION.Equals(UsageType))
                        {
                            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.STOPFINDERPAGE_DESTINATION_FAVORITE);
                        }
                        else if (USAGETYPE_DEPARTUREPOINT.Equals(UsageType))
                        {
                            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.STOPFINDERPAGE_DEPARTURE_FAVORITE);
                        }
                    }
                }

                //tell controller that we are done
                if (ControllerListener != null)
                {
                    // The original command is forwarded with the usage type added.
                    cmd.SetParameter(EvletroCommandParameter.TYPE, UsageType);
                    ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.DELETE))
            {
                if (source is FavouriteOdvViewModel)
                {
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        // When the last entry is deleted, the collection is replaced rather than
                        // emptied. The history handler moves to the new instance, and the swap
                        // itself raises no CollectionChanged.
                        if (OdvHistory.Count == 1)
                        {
                            OdvHistory.CollectionChanged -= OdvHistory_CollectionChanged;
                            OdvHistory = new ObservableCollection<FavouriteOdvViewModel>();
                            OdvHistory.CollectionChanged += OdvHistory_CollectionChanged;
                        }
                        else
                        {
                            // Otherwise the entry is removed, which posts UPDATEHISTORY through
                            // the handler; the DELETE command is forwarded in both cases.
                            OdvHistory.Remove((FavouriteOdvViewModel)source);
                        }
                        ControllerListener.OnCommandTriggered(this, cmd);
                    });
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.RENAME))
            {
                if (source is FavouriteOdvViewModel && ControllerListener != null)
                {
                    MainThreadHelper.InvokeOnMainThread(() => ControllerListener.OnCommandTriggered(this, cmd));
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.FAVOURITE))
            {
                if (source is FavouriteOdvViewModel)
                {
                    // With line or platform filters enabled, the whole history is rebuilt;
                    // otherwise only the changed entry is moved and the UI is asked to scroll up.
                    if (AppConfig.Instance.Departures_EnableLineFilter || AppConfig.Instance.Departures_EnablePlatformFilter)
                    {
                        UpdateHistory();
                    }
                    else
                    {
                        UpdateHistoryViewModelListPosition((FavouriteOdvViewModel)source);
                        if (ControllerListener != null)
                        {
                            EvletroCommand scrollCmd = new EvletroCommand(EvletroCommandAction.SCROLL_UP);
                            ControllerListener.OnCommandTriggered(this, scrollCmd);
                        }
                    }
                }
            }
            else if (ControllerListener != null)
            {
                // Commands not handled above are forwarded as they are.
                ControllerListener.OnCommandTriggered(this, cmd);
            }
        }

        public void UpdatePersonalAreaOdv()
        {
            // Saves SelectedOdv to the personal area with SelectedOdvLabel, or the place name when
            // the label is empty, replacing SelectedOdvOld. SelectedOdv then becomes the old
            // value, so the next save replaces this one.
            if (SelectedOdv != null)
            {
                string label = string.IsNullOrEmpty(SelectedOdvLabel) ? SelectedOdv.Name : SelectedOdvLabel;
                ProfileManager.Instance.UpdateFavouriteOdvPersonalArea(SelectedOdv, label, SelectedOdvOld);
                SelectedOdvOld = SelectedOdv;
            }
        }

        public void UpdateDraggableFavouriteOdv()
        {
            // Saves SelectedOdv as the draggable favourite at DraggablePointIndex with
            // SelectedOdvLabel; does nothing when no place is selected.
            if (SelectedOdv != null)
            {
                ProfileManager.Instance.UpdateDraggableFavouriteOdv(SelectedOdv, SelectedOdvLabel, DraggablePointIndex);
            }
        }

        public void UpdateViaPoint()
        {
            // Applies a changed DwellTime to the stored via point, keeping its point and Mot, and
            // stores a new one-element list. The cast matches what this class stores under
            // USAGETYPE_VIA.
            if (GlobalDataManager.Instance.HasGlobalValue(USAGETYPE_VIA))
            {
                List<ViaPoint> newViaPoints = (List<ViaPoint>)GlobalDataManager.Instance.GetGlobalValue(USAGETYPE_VIA);
                ViaPoint updatedViaPoint = newViaPoints[0];
                newViaPoints = new List<ViaPoint> { new ViaPoint { Point = updatedViaPoint.Point,
                    InterchangeDuration = DwellTime, Mot = updatedViaPoint.Mot } };
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(USAGETYPE_VIA, newViaPoints);
            }
        }
    }
}
