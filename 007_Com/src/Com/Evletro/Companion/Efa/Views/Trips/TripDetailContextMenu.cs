/*
 * Builds an action sheet for one trip event, shows it and maps the chosen text back to an action.
 * Which entries appear depends on the event's kind, line, notes, tickets, location and time, and
 * on app configuration and the accessibility setting. InitializeContextMenu builds the title,
 * fills _availableActions and shows the sheet, in that order. A choice either navigates directly
 * or fills the shared _evletroEventArgs field, which InvokeContextMenueEventTriggered hands to
 * ContextMenuEventTriggered subscribers. Report creation runs through a MobileCommunityHelper that
 * calls back into the listener methods here, and those raise please-wait, page-disappearing and
 * report events through the same field and event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.EvletroEventArgs;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Tickets;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.Util;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    /// <summary>
    /// Builds and shows the action sheet for one trip event and turns the chosen entry into a
    /// EvletroEventArgs for the host page; it is also the mobile community listener that receives
    /// the outcome of the location check behind passenger reports.
    /// </summary>
    public class TripDetailContextMenu : IMobileCommunityListener
    {

        /// <summary>
        /// Type that CreateInstance builds. Assigning a subclass here changes every later
        /// CreateInstance result, and that type needs a constructor taking (TripEvent,
        /// TripEventType, bool), or Activator.CreateInstance throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripDetailContextMenu);

        /// <summary>
        /// Carries the prepared _evletroEventArgs to the host page. Without subscribers, direct
        /// navigation actions still run but nothing is raised.
        /// </summary>
        public event EventHandler<EvletroEventArgs> ContextMenuEventTriggered;

        /// <summary>
        /// Arguments are passed positionally to whatever matching constructor TEMPLATE_TYPE
        /// provides.
        /// </summary>
        public static TripDetailContextMenu CreateInstance(TripEvent tripEvent, TripEventVisualizer.TripEventType tripEventType = TripEventVisualizer.TripEventType.Unknown, bool enableTripPageFeatures = true)
        {
            return (TripDetailContextMenu)Activator.CreateInstance(TEMPLATE_TYPE, tripEvent, tripEventType, enableTripPageFeatures);
        }


        /// <summary>
        /// Holds the text of the picked entry, the cancel text or null. HandleContextMenuResponse
        /// compares it against I18n texts.
        /// </summary>
        protected string _action;
        protected TripEvent _tripEvent;
        protected TripEventVisualizer.TripEventType _tripEventType;
        /// <summary>
        /// Built by CreateContextMenuTitle; it stays null when none of the title parts are present.
        /// </summary>
        protected string _titleDisplayAction;
        /// <summary>
        /// Set by AddAvailableActions from the first link labelled "SM" and read by the
        /// SurroundingMap branch.
        /// </summary>
        protected string _surroundingMapUrl;
        /// <summary>
        /// Arguments for the next ContextMenuEventTriggered. Each action or callback overwrites it,
        /// and it is never reset to null.
        /// </summary>
        protected EvletroEventArgs _evletroEventArgs;
        /// <summary>
        /// Delegate sent to the host with REGISTRATEFORPAGEDISAPPEARING so that leaving the page
        /// runs OnPageDisappearing.
        /// </summary>
        private MapDetailPage.PageDisappearingHandler _pageDisappearingHandler;
        /// <summary>
        /// Created on the first report request and reused afterwards, so
        /// CancelPositionDetermination reaches the same helper that started the position request.
        /// </summary>
        private MobileCommunityHelper _mobileCommunityHelper;
        /// <summary>
        /// When false, the TripWithoutLine entry and both shift entries are never offered.
        /// </summary>
        protected bool _enableTripPageFeatures;
        /// <summary>
        /// Taken from the DependencyService in the constructor. While accessibility is activated,
        /// the map and surrounding-map entries are left out.
        /// </summary>
        protected IAccessibilityUtils accessibilityUtils;

        public TripDetailContextMenu(TripEvent tripEvent, TripEventVisualizer.TripEventType tripEventType = TripEventVisualizer.TripEventType.Unknown, bool enableTripPageFeatures = true)
        {
            _tripEvent = tripEvent;
            _tripEventType = tripEventType;
            _enableTripPageFeatures = enableTripPageFeatures;
            accessibilityUtils = DependencyService.Get<IAccessibilityUtils>();
        }

        /// <summary>
        /// Entries in display order. The list is only appended to, so a second AddAvailableActions
        /// call on the same instance adds the same entries again.
        /// </summary>
        protected List<string> _availableActions = new List<string>();
        /// <summary>
        /// ShowContextMenu reads both the title and the list, so they must be built before it runs.
        /// </summary>
        public virtual void InitializeContextMenu()
        {
            CreateContextMenuTitle();
            AddAvailableActions();
            ShowContextMenu();
        }

        /// <summary>
        /// With no qualifying entry, nothing is shown, HandleContextMenuResponse is not called and
        /// no event is raised. Being async void, the caller cannot await it or catch its
        /// exceptions.
        /// </summary>
        public virtual async void ShowContextMenu()
        {
            string[] activeActions = _availableActions.ToArray();

            if(activeActions.Length > 0)
            {
                // Needs Application.Current.MainPage. The sheet gets the title, a Cancel button,
                // no destructive button and the entries in list order.
                _action = await Application.Current.MainPage.DisplayActionSheet(_titleDisplayAction, I18n.Get("Cancel"), null, activeActions);
                // Cancel and tapping outside the sheet both come back from DisplayActionSheet as
                // the cancel text or null; null returns early in the handler, and the cancel text
                // matches no entry and raises only a previous _evletroEventArgs, if one exists.
                HandleContextMenuResponse();
            }

        }

        /// <summary>
        /// Matches _action against the same localized strings AddAvailableActions added, so an
        /// entry and its branch stay paired only while both use the same I18n key.
        /// </summary>
        public virtual void HandleContextMenuResponse()
        {
            if (_action == null) { return; }

            if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_TripWithoutLine")))
            {
                // The line is stored as a global value under CALCULATETRIPWITHOUTLINE, then the
                // current page is popped without awaiting.
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE, _tripEvent.Line);
                NavigationManager.Instance.PopAsync();
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_CreateReport")))
            {
                // Returns early because the report flow raises its own events asynchronously
                // through the listener callbacks; falling through would re-raise whatever
                // _evletroEventArgs held before.
                HandleCreateReportClicked();
                return;
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_ShowLineStopSequence")))
            {
                // Builds a new Line rather than passing _tripEvent.Line. The destination prefers
                // the event's TowardsText and falls back to the line's DestinationText when that
                // is null or empty.
                Line line = new Line()
                {
                    MotType = _tripEvent.Line.MotType,
                    MotCode = _tripEvent.Line.MotCode,
                    Number = _tripEvent.Line.Number,
                    Name = _tripEvent.Line.Name,
                    DestinationText = (!String.IsNullOrEmpty(_tripEvent.TowardsText)) ? _tripEvent.TowardsText : _tripEvent.Line.DestinationText,
                    EfaLineID = _tripEvent.Line.EfaLineID
                };
                line.Tags.Add(Line.TAG_DONT_SAVE_IN_PROFILE);
                // Time is read as milliseconds and multiplied by TicksPerMillisecond (10,000),
                // counting from DateTime's zero tick. For example, Time 1,000 gives 10,000,000
                // ticks, one second after that start.
                NavigationManager.Instance.PushAsync(
                    new LinesStopSequencePage(line, AppConfig.Instance.Lines_GeoObject_LineReqTypeFromEfa, new DateTime(_tripEvent.Time * TimeSpan.TicksPerMillisecond)), false, false);
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_ShowHints")))
            {
                Line line = new Line();
                // For StartWalk, the line, notes and reports come from the successor, matching the
                // StartWalk check in AddAvailableActions.
                if (_tripEventType.Equals(TripEventVisualizer.TripEventType.StartWalk))
                {
                    line.MotType = _tripEvent.Successor.Line.MotType;
                    line.MotCode = _tripEvent.Successor.Line.MotCode;
                    line.Name = (_tripEvent.Successor.Line.Name);
                    // An empty Number is replaced by Name: Number "" and Name "X1" give Number
                    // "X1". A null Number is kept, because string.Empty.Equals(null) is false.
                    line.Number = (string.Empty.Equals(_tripEvent.Successor.Line.Number)) ? _tripEvent.Successor.Line.Name : _tripEvent.Successor.Line.Number;
                    line.DestinationText = _tripEvent.Successor.TowardsText;

                    NavigationManager.Instance.PushAsync(
                        new DisruptionLineDetailPage(_tripEvent.Successor.Notes, line, _tripEvent.Successor.Reports), false, false);
                }
                else
                {
                    line.MotType = _tripEvent.Line.MotType;
                    line.MotCode = _tripEvent.Line.MotCode;
                    line.Name = (_tripEvent.Line.Name);
                    line.Number = (string.Empty.Equals(_tripEvent.Line.Number)) ? _tripEvent.Line.Name : _tripEvent.Line.Number;
                    line.DestinationText = _tripEvent.TowardsText;
                   
                    NavigationManager.Instance.PushAsync(
                        new DisruptionLineDetailPage(_tripEvent.Notes, line, _tripEvent.Reports), false, false);
                }
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_SurroundingMap")))
            {
                // The URL was assembled in AddAvailableActions; this entry is only offered when
                // that URL was set.
                _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SURROUNDINGMAP);
                _evletroEventArgs.SetParameter(EvletroEventArgsAction.SURROUNDINGMAP, _surroundingMapUrl);
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_TimeTableDownload")))
            {
                _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SHOWTIMETABLE);
                _evletroEventArgs.SetParameter(EvletroEventArgsAction.LINE, _tripEvent.Line);
                _evletroEventArgs.SetParameter(EvletroEventArgsAction.ODV, _tripEvent.Location);
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_ShowTickets")))
            {
                ShowFare();
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_ShowOnMap")))
            {
                _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SHOWONMAP);
                // For STOP_LOCATION_SPECIFIED, the predecessor's location is used, the same one
                // AddAvailableActions checked before offering this entry.
                var mapLocation = _tripEvent.CurrentAction.Equals(TripEvent.Action.STOP_LOCATION_SPECIFIED) ? _tripEvent.Predecessor.Location : _tripEvent.Location;
                // ParkingInfo, when present, is sent in place of the location, but the highlight
                // flag below is still derived from mapLocation.
                if (_tripEvent.ParkingInfo != null)
                {
                    _evletroEventArgs.SetParameter(EvletroEventArgsAction.ODV, _tripEvent.ParkingInfo);
                }
                else {
                    _evletroEventArgs.SetParameter(EvletroEventArgsAction.ODV, mapLocation);
                }
                // Layer highlighting is switched off for locations tagged
                // TAG_ODV_OF_TURNINSTRUCTION.
                _evletroEventArgs.SetParameter(EvletroEventArgsAction.HIGHLIGHTLAYER, !mapLocation.Tags.Contains("TAG_ODV_OF_TURNINSTRUCTION"));
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_ShiftTripEarlier")))
            {
                _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SHIFTEARLIER);
                // For STOP_LOCATION_SPECIFIED events the index comes from the predecessor, as with
                // the map location; the ShiftTripLater branch uses the same choice.
                if (_tripEvent.CurrentAction.Equals(TripEvent.Action.STOP_LOCATION_SPECIFIED))
                {
                    _evletroEventArgs.SetParameter(EvletroEventArgsAction.SHIFTEARLIER, _tripEvent.Predecessor.PartialTripIndex);
                }
                else
                {
                    _evletroEventArgs.SetParameter(EvletroEventArgsAction.SHIFTEARLIER, _tripEvent.PartialTripIndex);
                }
            }
            else if (_action.Equals(I18n.Get("TripDetail_ActionSheetEntry_ShiftTripLater")))
            {
                _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SHIFTLATER);
                if (_tripEvent.CurrentAction.Equals(TripEvent.Action.STOP_LOCATION_SPECIFIED))
                {
                    _evletroEventArgs.SetParameter(EvletroEventArgsAction.SHIFTLATER, _tripEvent.Predecessor.PartialTripIndex);
                }
                else
                {
                    _evletroEventArgs.SetParameter(EvletroEventArgsAction.SHIFTLATER, _tripEvent.PartialTripIndex);
                }
            }

            // Branches that only navigate leave _evletroEventArgs unchanged, so this call also
            // raises whatever it held from an earlier action or callback, if anything.
            InvokeContextMenueEventTriggered();
        }
          
        /// <summary>
        /// Adds entries in a fixed order that becomes the sheet order. Each check reads only this
        /// event, its neighbours, app configuration and the accessibility setting.
        /// </summary>
        public virtual void AddAvailableActions() {
            // An EXIT_VEHICLE directly followed by ENTER_VEHICLE offers at most Show on map and
            // skips every other check.
            if (IsInterchangeWithFakeFootwalk())
            {
                if (_tripEvent.Location != null && _tripEvent.Location.HasValidCoordinates() && !accessibilityUtils.IsActivated())
                {
                    _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShowOnMap"));
                }
                return;
            }

            if (ShowCreateReportOption())
            {
                _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_CreateReport"));
            }

            // Show tickets appears only if at least one ticket has a fare above zero. An empty
            // list or all-zero fares add nothing.
            bool hasFare = false;
            foreach (Ticket ticket in _tripEvent.Tickets)
            {
                if (ticket.Fare > 0.0)
                {
                    hasFare = true;
                    break;
                }
            }
            if (hasFare)
            {
                _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShowTickets"));
            }

            // Hints need a non-empty Notes or Reports list, taken from the successor for StartWalk
            // to match the ShowHints branch.
            if (_tripEventType.Equals(TripEventVisualizer.TripEventType.StartWalk))
            {
                if ((_tripEvent.Successor.Notes != null && _tripEvent.Successor.Notes.Count > 0) ||
                    (_tripEvent.Successor.Reports != null && _tripEvent.Successor.Reports.Count > 0))
                {
                    _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShowHints"));
                }
            }
            else {
                if ((_tripEvent.Notes != null && _tripEvent.Notes.Count > 0) ||
                    (_tripEvent.Reports != null && _tripEvent.Reports.Count > 0))
                {
                    _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShowHints"));
                }
            }
                      

            // The map entry needs valid coordinates and accessibility switched off.
            // STOP_LOCATION_SPECIFIED checks the predecessor's location, and a missing predecessor
            // is tolerated.
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.STOP_LOCATION_SPECIFIED))
            {
                if(_tripEvent.Predecessor?.Location != null && _tripEvent.Predecessor.Location.HasValidCoordinates() && !accessibilityUtils.IsActivated())
                {
                    _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShowOnMap"));
                }
            }
            else {
                if (_tripEvent.Location != null && _tripEvent.Location.HasValidCoordinates() && !accessibilityUtils.IsActivated())
                {
                    _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShowOnMap"));
                }
            }

            // Trip without line requires page features, a non-null EfaLineID, a MotTypeOrCode not
            // on the blacklist and a non-IT event. A null blacklist blocks nothing.
            if (_enableTripPageFeatures)
            {
                if (_tripEvent.Line.EfaLineID != null)
                {
                    if (CompanionAppConfig.Instance.TripDetails_MotBlackList_CalculateWithoutLine == null ||
                        !CompanionAppConfig.Instance.TripDetails_MotBlackList_CalculateWithoutLine.Contains(_tripEvent.Line.MotTypeOrCode))
                    {
                        if (!_tripEvent.IsITEvent)
                        {
                            _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_TripWithoutLine"));
                        }
                    }
                }
            }

            // Stop sequence is offered only with the lines section enabled, line information
            // present and MotTypeOrCode below 97.
            if (AppConfig.Instance.Lines_Section_Enabled && _tripEvent.HasLineInformation() && _tripEvent.Line.MotTypeOrCode < 97)
            {
                _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShowLineStopSequence"));
            }

            // Shift entries need both page features and the app-level switch; ShowShiftEarlier and
            // ShowShiftLater then apply event-specific rules.
            if (_enableTripPageFeatures && AppConfig.Instance.TripEvents_ShiftTripEnabled)
            {
                if (ShowShiftEarlier())
                {
                    _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShiftTripEarlier"));
                }
                if (ShowShiftLater())
                {
                    _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_ShiftTripLater"));
                }
            }

            // Only the first link labelled "SM" is used, with its Url appended to the active
            // profile's SurroundingMaps_BaseUrl.
            if (_tripEvent.Location?.Links != null && _tripEvent.Location.Links.Count > 0)
            {
                string activeProfile = ProfileManager.Instance.GetActiveEfaKey();
                string surroundingMapsBaseUrl = AppConfig.Instance.EfaConfigs[activeProfile].SurroundingMaps_BaseUrl;
                if (surroundingMapsBaseUrl != null)
                {
                    foreach (Odv.Link link in _tripEvent.Location.Links)
                    {
                        if ("SM".Equals(link.Label))
                        {
                            _surroundingMapUrl = surroundingMapsBaseUrl + link.Url;
                            // The URL is still stored while accessibility is activated, but the
                            // entry is not added.
                            if (accessibilityUtils.IsActivated())
                            {
                                break;
                            }
                            _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_SurroundingMap"));
                            break;
                        }
                    }
                }
            }

            // && binds tighter than ||, so a non-empty TimetableOverrideUrl adds the entry on its
            // own. Otherwise download must be enabled, the MOT must not be suppressed (a null list
            // suppresses nothing) and LineIDFields must be non-empty; a null array counts as
            // empty.
            if (AppConfig.Instance.TimetableRequest_EnableDownload && 
                ((AppConfig.Instance.TimetableRequest_SuppressDownloadForMots == null || !AppConfig.Instance.TimetableRequest_SuppressDownloadForMots.Contains(_tripEvent.Line.MotTypeOrCode)) && _tripEvent.LineIDFields?.Length > 0) || !string.IsNullOrEmpty(AppConfig.Instance.TimetableOverrideUrl))
            {
                _availableActions.Add(I18n.Get("TripDetail_ActionSheetEntry_TimeTableDownload"));
            }
        }

        /// <summary>
        /// True only for a VALIDATE_TICKET event, for a user with a mobile community ID, outside IT
        /// events, with line and location data and inside the report time window.
        /// </summary>
        protected bool ShowCreateReportOption()
        {
            string mobileCommunityId = ProfileManager.Instance.GetMobileCommunityID();
            if (
                (TripEvent.Action.VALIDATE_TICKET).Equals(_tripEvent.CurrentAction) &&
                mobileCommunityId != null &&
                !_tripEvent.IsITEvent &&
                _tripEvent.HasLineInformation() &&
                _tripEvent.HasLocationInformation() &&
                IsTimeValidForCreateReport()
            )
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Accepts now only strictly between Time - Duration - MAX_TIME_DIFFERENCE and Time +
        /// MAX_TIME_DIFFERENCE. For example, Time 10,000, Duration 2,000 and a difference of 500
        /// give the open range 7,500 to 10,500, all in the unit of DateTimeHelper.Now().
        /// </summary>
        protected bool IsTimeValidForCreateReport()
        {
            long now = DateTimeHelper.Now();
            long allowedDiffTime = MobileCommunityHelper.MAX_TIME_DIFFERENCE;
            if (_tripEvent.Time - _tripEvent.Duration - allowedDiffTime < now && _tripEvent.Time + allowedDiffTime > now)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when an EXIT_VEHICLE event is immediately followed by an ENTER_VEHICLE event.
        /// </summary>
        protected bool IsInterchangeWithFakeFootwalk()
        {
            if (_tripEvent.ActionName.Equals("EXIT_VEHICLE") && _tripEvent.Successor != null && _tripEvent.Successor.ActionName.Equals("ENTER_VEHICLE"))
            {
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Only an EXIT_VEHICLE event qualifies. The loop walks the whole Successor chain without
        /// stopping early, needs some later ENTER_VEHICLE, and also needs a PartialTripIndex other
        /// than -1.
        /// </summary>
        protected bool ShowShiftEarlier() {
            bool existsEnterVehicle = false;
            if (!_tripEvent.ActionName.Equals("EXIT_VEHICLE"))
            {
                return false;
            }
            TripEvent tripEvent = _tripEvent;
            while ((tripEvent = tripEvent.Successor) != null)
            {
                if (tripEvent.ActionName.Equals("ENTER_VEHICLE"))
                {
                    existsEnterVehicle = true;
                }
            }
            if (existsEnterVehicle && _tripEvent.PartialTripIndex != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only an ENTER_VEHICLE event qualifies. The loop walks the whole Predecessor chain for an
        /// earlier event whose ActionName is ENTER_VEHICLE, and also needs a PartialTripIndex other
        /// than -1.
        /// </summary>
        protected bool ShowShiftLater()
        {
            bool existsExitVehicle = false;
            if (!_tripEvent.ActionName.Equals("ENTER_VEHICLE"))
            {
                return false;
            }
            TripEvent tripEvent = _tripEvent;
            while ((tripEvent = tripEvent.Predecessor) != null)
            {
                if (tripEvent.ActionName.Equals("ENTER_VEHICLE"))
                {
                    existsExitVehicle = true;
                }
            }
            if (existsExitVehicle && _tripEvent.PartialTripIndex != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Parts are concatenated with trailing spaces, and appending null leaves the string
        /// unchanged. For ENTER_VEHICLE with Line.Name "S1", LocationText "Central" and
        /// PlatformString "2", the title is "S1 ", the At text, then " Central 2".
        /// </summary>
        public virtual void CreateContextMenuTitle()
        {
            // MotTypeOrCode -1 adds only the location text with a trailing space, and += keeps any
            // title already in the field.
            if (_tripEvent.Line.MotTypeOrCode == -1)
            {
                _titleDisplayAction += (!String.IsNullOrEmpty(_tripEvent.LocationText)) ? _tripEvent.LocationText + " " : null;
            }
            else
            {
                if (_tripEvent.ActionName.Equals("ENTER_DRIVING") || _tripEvent.ActionName.Equals("ENTER_VEHICLE"))
                {
                    _titleDisplayAction = (!String.IsNullOrEmpty(_tripEvent.Line.Name)) ? _tripEvent.Line.Name + " " : null;
                    _titleDisplayAction += (!String.IsNullOrEmpty(_tripEvent.Line.Name)) ? I18n.Get("TripDetail_Title_DisplayActionSheet_At") + " " : null;
                }
                _titleDisplayAction += (!String.IsNullOrEmpty(_tripEvent.LocationText)) ? _tripEvent.LocationText + " " : null;
                _titleDisplayAction += (!String.IsNullOrEmpty(_tripEvent.Location?.PlatformString)) ? _tripEvent.Location.PlatformString : null;
            }            
        }

        /// <summary>
        /// Passes this instance as the listener, so the helper's callbacks arrive in the listener
        /// methods of this class.
        /// </summary>
        protected void HandleCreateReportClicked()
        {
            if (_mobileCommunityHelper == null)
            {
                _mobileCommunityHelper = new MobileCommunityHelper(_tripEvent, this);
            }
            _mobileCommunityHelper.StartLocationValidationForReport();
        }

        /// <summary>
        /// The cancel handler travels under the literal key "ProgressViewCancelledHandler", which
        /// the receiver must read with the same string.
        /// </summary>
        private void TriggerShowPleaseWait(ProgressViewCancelledHandler cancelledHandler)
        {
            _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.SHOWPLEASEWAIT);
            _evletroEventArgs.SetParameter(EvletroEventArgsAction.SHOWPLEASEWAIT, I18n.Get("PleaseWait_CurrentPosition"));
            _evletroEventArgs.SetParameter("ProgressViewCancelledHandler", cancelledHandler);
            InvokeContextMenueEventTriggered();
        }
        private void TriggerHidePleaseWait()
        {
            _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.HIDEPLEASEWAIT);
            InvokeContextMenueEventTriggered();
        }

        protected virtual void ShowFare()
        {
            EvletroContentPage ticketPage = new EvletroContentPage
            {
                Content = TicketListView.CreateInstance(_tripEvent.Tickets),
                Title = I18n.Get("Sidebar_TicketShop"),
            };
            NavigationManager.Instance.PushAsync(ticketPage, false, false);
        }

        /// <summary>
        /// Hides the please-wait view and stops any running position request when the host page
        /// disappears. The helper may not exist yet, hence the null check.
        /// </summary>
        private void OnPageDisappearing(object sender)
        {
            TriggerHidePleaseWait();
            _mobileCommunityHelper?.CancelPositionDetermination();
        }

        protected void InvokeContextMenueEventTriggered()
        {
            // Nothing is raised without a subscriber or prepared arguments; _evletroEventArgs keeps
            // its last value between calls.
            if (ContextMenuEventTriggered != null && _evletroEventArgs != null)
            {
                ContextMenuEventTriggered(this, _evletroEventArgs);
            }
        }

        /// <summary>
        /// Forwards the helper's report parameter to the host as a CREATEREPORT event.
        /// </summary>
        public void CreateReport(CreateReportParameter createReportAction)
        {
            _evletroEventArgs = new EvletroEventArgs(EvletroEventArgsAction.CREATEREPORT);
            _evletroEventArgs.SetParameter(EvletroEventArgsAction.CREATEREPORT, createReportAction);
            InvokeContextMenueEventTriggered();
        }

        /// <summary>
        /// Registers the page-disappearing handler before showing please-wait, so leaving the page
        /// during the position request hides the view and cancels the request. Both events go out
        /// one after the other through the shared field.
        /// </summary>
        public void ShowPleaseWait(ProgressViewCancelledHandler cancelledHandler)
        {
            _pageDisappearingHandler = OnPageDisappearing;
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
        /// Each alert or snackbar is dispatched to the main thread because it touches the UI.
        /// Values other than the three handled show nothing.
        /// </summary>
        public void TriggerLocationError(MobileCommunityHelper.MobileCommunityLocationError locationError)
        {
            if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.NoLocation))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                { // on main thread
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                                      I18n.Get("MobileCommunity_NoLocation"),
                                  I18n.Get("Confirm"));
                });
            }
            else if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.NotNearby))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                { // on main thread
                    Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                                  I18n.Get("MobileCommunity_NotNearbyLocation"),
                                  I18n.Get("Confirm"));
                });
            }
            else if (locationError.Equals(MobileCommunityHelper.MobileCommunityLocationError.LowAccuracy))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                { // on main thread
                    NavigationManager.Instance.CurrentPage.SetSnackbar(I18n.Get("Error_CurrentPosition_Unprecise"), EvletroSnackbar.SnackbarDuration.LONG);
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
