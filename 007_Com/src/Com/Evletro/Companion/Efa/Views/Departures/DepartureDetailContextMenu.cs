/*
 * Builds and shows an action sheet of follow-up actions for one stop of a departure, then carries
 * out the chosen entry. The constructor gathers the allowed labels into _availableActions and
 * shows the sheet at once. The picked label is compared against the same localized strings to pick
 * a branch. Most branches store the stop as a global value and switch app sections. "Show on map"
 * raises ContextMenuEventTriggered. "Create report" starts location checks in
 * MobileCommunityHelper, which is given this object as its listener and reports back through the
 * public callback methods. Those callbacks reach the hosting page as further
 * ContextMenuEventTriggered events.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.EvletroEventArgs;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Template.Page;
using Xamarin.Forms;
using Com.Evletro.Common.Views;

namespace Com.Evletro.Companion.Efa.Views.Departures
{
    /// <summary>
    /// The menu lives only as long as someone holds it; the helper it creates keeps a reference
    /// back to it.
    /// </summary>
    public class DepartureDetailContextMenu : IMobileCommunityListener
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here, so a replacement type must expose a
        /// public (Odv, Departure) constructor, or Activator throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureDetailContextMenu);
        public static DepartureDetailContextMenu CreateInstance(Odv odv, Departure departure)
        {
            return (DepartureDetailContextMenu)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { odv, departure });
        }

        //Variables
        public event EventHandler<EvletroEventArgs> ContextMenuEventTriggered;
        /// <summary>
        /// Holds localized labels, not keys, so HandleContextMenuResponse must compare against the
        /// same I18n lookups.
        /// </summary>
        protected List<string> _availableActions = new List<string>();

        private Odv _departureOdv;
        private Line _departureLine;
        private Departure _departure;
        /// <summary>
        /// Kept in a field so the handler passed to the page stays referenced after ShowPleaseWait
        /// returns.
        /// </summary>
        private MapDetailPage.PageDisappearingHandler _pageDisappearingHandler;
        /// <summary>
        /// Created lazily on the first report request and reused for later ones.
        /// </summary>
        private MobileCommunityHelper _mobileCommunityHelper;
        /// <summary>
        /// Shared slot that each Trigger or callback method fills just before
        /// InvokeContextMenueEventTriggered raises it.
        /// </summary>
        private EvletroEventArgs _evletroEventArgs = null;

        protected IAccessibilityUtils accessibilityUtils;

        /// <summary>
        /// Reads departure.Line right away, so departure must not be null; the menu is shown before
        /// the constructor returns.
        /// </summary>
        public DepartureDetailContextMenu(Odv odv, Departure departure)
        {
            _departure = departure;
            _departureOdv = odv;
            _departureLine = departure.Line;
            accessibilityUtils = DependencyService.Get<IAccessibilityUtils>();
            // Because this virtual call runs inside the constructor, an override in a subclass
            // runs before that subclass's own constructor body.
            InitializeContextMenu();
        }

        public virtual void InitializeContextMenu()
        {
            AddAvailableActions();
            ShowContextMenu();
        }

        /// <summary>
        /// The order of additions is the order the entries appear in the sheet; report first when
        /// allowed, then "As departure", the trip entries and the map entry.
        /// </summary>
        protected virtual void AddAvailableActions()
        {
            //The action "Create report" is optional

            //"As departure" no matter if there is a MobileCommunityID or a line (thus mot-type) or not
            ProfileManager profileManager = ProfileManager.Instance;
            String mobileCommunityId = profileManager.GetMobileCommunityID();
            // Report needs a mobile community ID, valid stop coordinates and a current time inside
            // the departure's report window.
            if (ShowCreateReportOption())
            {
                _availableActions.Add(I18n.I18n.Get("TripDetail_ActionSheetEntry_CreateReport"));
            }
            _availableActions.Add(I18n.I18n.Get("ActionSheetEntry_AsDeparture"));
            // Trip entries are added only if the sidebar contains the TRIPS section; the loop
            // stops at the first match so they are never added twice.
            foreach (AppConfig.SidebarMenuEntry entry in AppConfig.Instance.SidebarMenu_Entries)
            {
                if (entry.Key.Equals(AppConfig.SidebarMenuEntry.TRIPS))
                {
                    //"From here" is always shown
                    _availableActions.Add(I18n.I18n.Get("ActionSheetEntry_FromHere"));
                    //"To here" is always shown
                    _availableActions.Add(I18n.I18n.Get("ActionSheetEntry_ToHere"));
                    //"Via point" is only shown when there is at least one allowed via point
                    if (AppConfig.Instance.TripCalculation_NumberOfAllowedViaPoints > 0)
                    {
                        _availableActions.Add(I18n.I18n.Get("ActionSheetEntry_Via"));
                    }
                    break;
                }
            }
            //Only show option when accessibility is not activated
            if(!accessibilityUtils.IsActivated()) {
                _availableActions.Add(I18n.I18n.Get("ActionSheetEntry_ShownOnMap"));
            }
        }

        /// <summary>
        /// Returns true only when all three conditions hold; a null community ID fails before the
        /// other checks run.
        /// </summary>
        private bool ShowCreateReportOption()
        {
            //in case there is no MobileCommunityID there can't be a report
            //in case the odv doesn't have valid coordinates there can't be a report
            if (ProfileManager.Instance.GetMobileCommunityID() != null && _departureOdv.HasValidCoordinates() && IsTimeValidForCreateReport())
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the window MAX_TIME_DIFFERENCE before the realtime departure and closes it
        /// MAX_TIME_DIFFERENCE after the planned time of the last next stop. With a difference D, a
        /// 10:00 departure whose last stop is planned for 10:40 allows reports after 10:00 − D and
        /// before 10:40 + D, with both ends excluded.
        /// </summary>
        private bool IsTimeValidForCreateReport()
        {
            // Without next stops there is no end time for the window, so no report is offered.
            if (_departure.NextStops == null || _departure.NextStops.Count == 0)
            {
                return false;
            }
            long epochDateTimeNow = DateTimeHelper.Now();
            long timeDifference = MobileCommunityHelper.MAX_TIME_DIFFERENCE;
            if (_departure.RealtimeDepartureTime - timeDifference < epochDateTimeNow && _departure.NextStops[_departure.NextStops.Count - 1].PlannedTime + timeDifference > epochDateTimeNow)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// async void: the caller is not awaiting it, so the constructor returns while the sheet is
        /// still open.
        /// </summary>
        public virtual async void ShowContextMenu()
        {
            string[] actions = _availableActions.ToArray();
            // An empty list shows nothing, and no response handling happens.
            if (actions.Length != 0)
            {
                Xamarin.Forms.Page topPage = Application.Current.MainPage;

                // The stop's full name is the title; no destructive button is passed.
                var action = await topPage.DisplayActionSheet(_departureOdv.FullName, I18n.I18n.Get("Cancel"), null, actions);
                HandleContextMenuResponse(action);
            }
        }

        /// <summary>
        /// Each branch is picked by comparing the returned text with a fresh localized lookup. If
        /// two labels translated to the same text, only the first matching branch would run.
        /// </summary>
        private void HandleContextMenuResponse(String action)
        {
            // A dismissed sheet yields an empty result and does nothing. A tapped Cancel returns
            // its label, which matches no branch.
            if (string.IsNullOrEmpty(action))
            {
                return;
            }

            // Each navigation branch stores the stop first, then clears the stack and switches
            // section, so the target section can read the stored value.
            if (action.Equals(I18n.I18n.Get("ActionSheetEntry_AsDeparture")))
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, _departureOdv);
                NavigationManager.Instance.ClearNavigationStack();
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.DEPARTURES);
            }
            else if (action.Equals(I18n.I18n.Get("ActionSheetEntry_FromHere")))
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, _departureOdv);
                NavigationManager.Instance.ClearNavigationStack();
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
            }
            else if (action.Equals(I18n.I18n.Get("ActionSheetEntry_ToHere")))
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, _departureOdv);
                NavigationManager.Instance.ClearNavigationStack();
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
            }
            else if (action.Equals(I18n.I18n.Get("ActionSheetEntry_Via")))
            {
                // The via value is stored as a one-element list of ViaPoint rather than as the
                // bare Odv, unlike the other usage types.
                List<ViaPoint> viaPoints = new List<ViaPoint>();
                viaPoints.Add(new ViaPoint { Point = _departureOdv });
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_VIA, viaPoints);
                NavigationManager.Instance.ClearNavigationStack();
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
            }
            else if (action.Equals(I18n.I18n.Get("ActionSheetEntry_ShownOnMap")))
            {
                // Writes the line's transport mode onto the shared Odv object itself, so anyone
                // else holding the same Odv sees these values too.
                _departureOdv.CorrespondingLineMotCode = _departureLine.MotCode;
                _departureOdv.CorrespondingLineMotType = _departureLine.MotType;
                EvletroEventArgs evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SHOWONMAP);
                evletroEventArgs.SetParameter(EvletroEventArgsAction.ODV, _departureOdv);
                // Nothing is raised if no page subscribed to the event.
                if (ContextMenuEventTriggered != null && evletroEventArgs != null)
                {
                    ContextMenuEventTriggered(this, evletroEventArgs);
                }
            }
            else if (action.Equals(I18n.I18n.Get("TripDetail_ActionSheetEntry_CreateReport")))
            {
                HandleCreateReportClicked();
            }
        }

        /// <summary>
        /// Also passes the cancel handler through to the page under a string key, alongside the
        /// wait text.
        /// </summary>
        private void TriggerShowPleaseWait(ProgressViewCancelledHandler cancelledHandler)
        {
            this._evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SHOWPLEASEWAIT);
            this._evletroEventArgs.SetParameter(EvletroEventArgsAction.SHOWPLEASEWAIT, I18n.I18n.Get("PleaseWait_CurrentPosition"));
            this._evletroEventArgs.SetParameter("ProgressViewCancelledHandler", cancelledHandler);
            InvokeContextMenueEventTriggered();
        }

        private void TriggerHidePleaseWait()
        {
            this._evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.HIDEPLEASEWAIT);
            InvokeContextMenueEventTriggered();
        }

        /// <summary>
        /// Raises whatever args were last assigned to _evletroEventArgs, so each caller must assign
        /// them right before calling.
        /// </summary>
        private void InvokeContextMenueEventTriggered()
        {
            if (ContextMenuEventTriggered != null && this._evletroEventArgs != null)
            {
                ContextMenuEventTriggered(this, this._evletroEventArgs);
            }
        }

        /// <summary>
        /// The helper starts location checks; its result comes back later through CreateReport, the
        /// please-wait methods or TriggerLocationError.
        /// </summary>
        private void HandleCreateReportClicked()
        {
            if (_mobileCommunityHelper == null)
            {
                _mobileCommunityHelper = new MobileCommunityHelper(_departureOdv, _departureLine, this);
            }
            _mobileCommunityHelper.StartLocationValidationForReport();
        }

        /// <summary>
        /// Forwards the helper's report parameters to the page as a CREATEREPORT event.
        /// </summary>
        public void CreateReport(CreateReportParameter createReportAction)
        {
            _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.CREATEREPORT);
            _evletroEventArgs.SetParameter(EvletroEventArgsAction.CREATEREPORT, createReportAction);
            InvokeContextMenueEventTriggered();
        }

        /// <summary>
        /// Registers the disappearing handler before showing the wait view, so that leaving the
        /// page both hides the wait view and stops position lookup.
        /// </summary>
        public void ShowPleaseWait(ProgressViewCancelledHandler cancelledHandler)
        {
            _pageDisappearingHandler = new MapDetailPage.PageDisappearingHandler((sender) => {
                TriggerHidePleaseWait();
                // The helper may be null here, so the call is skipped then.
                _mobileCommunityHelper?.CancelPositionDetermination();
            });

            _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.REGISTRATEFORPAGEDISAPPEARING);
            _evletroEventArgs.SetParameter(EvletroEventArgsAction.REGISTRATEFORPAGEDISAPPEARING, _pageDisappearingHandler);
            InvokeContextMenueEventTriggered();

            TriggerShowPleaseWait(cancelledHandler);
        }

        public void HidePleaseWait()
        {
            TriggerHidePleaseWait();
        }

        /// <summary>
        /// Alerts and snackbars are posted to the main thread because this callback may arrive from
        /// elsewhere; error values not listed are ignored.
        /// </summary>
        public void TriggerLocationError(MobileCommunityHelper.MobileCommunityLocationError locationError)
        {
            if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.NoLocation))
            {
                MainThreadHelper.InvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("MobileCommunity_NoLocation"), I18n.I18n.Get("Confirm"));
                });
            }
            else if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.NotNearby))
            {
                MainThreadHelper.InvokeOnMainThread(() => {
                    Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("MobileCommunity_NotNearbyLocation"), I18n.I18n.Get("Confirm"));
                });
            }
            else if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.LowAccuracy))
            {
                // Low accuracy uses a long snackbar on whatever page is current instead of a modal
                // alert.
                MainThreadHelper.InvokeOnMainThread(() => {
                    NavigationManager.Instance.CurrentPage.SetSnackbar(I18n.I18n.Get("Error_CurrentPosition_Unprecise"), EvletroSnackbar.SnackbarDuration.Long, null, null);
                });
            }
        }

        public void ReportSentSuccessfull()
        {
        }

        public void ReportSentFailed(string errorMessage)
        {
        }
    }
}
