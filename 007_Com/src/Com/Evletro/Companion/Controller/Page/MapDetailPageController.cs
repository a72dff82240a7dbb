/*
 * Backs a trip detail page shown over a map. It loads extra data for trip events, downloads
 * timetable PDFs, refreshes realtime times, handles the results of booking-on-demand and profile
 * requests, and merges a shifted leg back into its trip. Each HTTP request is started with this
 * controller as its listener, and every result returns through OnResponseReceived or OnAborted.
 * Those two methods branch on the request type and report to the page as commands sent through
 * ControllerListener.OnCommandTriggered. LoadDynamicContent must run before RefreshTrip, because
 * it stores the view that later responses write into. The shift methods store the trip, the leg
 * and the mode, which OnTripRequestSuccess or OnNewTrip later use to merge.
 */
using Com.Evletro.Common;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Http.BookingOnDemand;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Efa.Http.ParkingObject;
using Com.Evletro.Common.Efa.Http.Timetable;
using Com.Evletro.Common.Efa.Http.Trip;
using Com.Evletro.Common.Http;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Companion.Efa.Views.Trips;
using Com.Evletro.Companion.ViewModels.Departures;
using Evletro.Companion.Booking;
using Evletro.Companion.EvletroProfile;
using Evletro.Companion.EvletroProfile.Http;
using Evletro.Companion.Template.Page;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Controller.Page
{
    /// <summary>
    /// Implements IHttpListener so that started requests report back here. It is also a main-loop
    /// heartbeat listener, which keeps the departure view model's relative time current, and it is
    /// the listener for that view model.
    /// </summary>
    public class MapDetailPageController : PageController, IHttpListener, MainLoop.HeartbeatListener, ViewModelListener
    {
        /// <summary>
        /// Holds TRIP_CALCMODE_SHIFTEARLIER or TRIP_CALCMODE_SHIFTLATER and picks the merge
        /// direction. It is compared with Equals on the instance, so a shift method must set it
        /// before OnTripRequestSuccess or OnNewTrip runs.
        /// </summary>
        public string TripCalculationMode { get; set; }


        /// <summary>
        /// Filled once per controller from the factory. The shift methods use only the entry whose
        /// Key equals the trip's TripCategoryKey.
        /// </summary>
        private readonly List<TripCategoryController> _tripCategoryControllerList = AppConfig.Instance.TripCategoryControllerFactory.GetTripCategoryControllerList();
        /// <summary>
        /// The pending timetable request. It is aborted when a new one starts or when the user
        /// cancels the wait dialog.
        /// </summary>
        private TimetableRequest _timetableRequest;
        /// <summary>
        /// The client for the second, PDF-download step of a timetable request. The cancel handler
        /// disposes it and sets it to null. The catch block in OnResponseReceived reads that null
        /// as "cancelled by the user" and then shows no error.
        /// </summary>
        private HttpClient _timetableWebClient;
        /// <summary>
        /// Trip and leg remembered between a shift request and its result; both are passed to
        /// MergeAndReplaceTrip.
        /// </summary>
        private Trip _shiftedTrip;
        private PartialTrip _shiftedPartialTrip;


        public const string TRIP_CALCMODE_SHIFTEARLIER = "shiftearlier";
        public const string TRIP_CALCMODE_SHIFTLATER = "shiftlater";
        /// <summary>
        /// Created by AddMainLoopListener and read on every heartbeat.
        /// </summary>
        public DepartureViewModelSimple departureViewModel;

        /// <summary>
        /// Set by a BookingOnDemandBookingJourneyRequest response. FinishBooking reads it, and
        /// HandleBookingFinishedActions hands it to the recurring booking page.
        /// </summary>
        private BookedTrip bookedTrip;

        /// <summary>
        /// The view passed to LoadDynamicContent. Coordinate and parking responses write their
        /// results into its VehicleInfo and ParkingInfo dictionaries and then redraw it.
        /// </summary>
        private TripDetailContentView _tripDetailContentView;

        /// <summary>
        /// The subscription to the singleton AddInfoManager event is removed only in TearDown.
        /// </summary>
        public MapDetailPageController(PageControllerListener pageControllerListener)
        {
            base.ControllerListener = pageControllerListener;

            AddInfoManager.Instance.OnMobileCommunityReportsRefreshed += OnMobileCommunityReportsRefreshed;
        }

        /// <summary>
        /// Redraws the current trip when community reports change. Because the view is a UI
        /// element, the redraw is marshalled to the main thread. Nothing happens before
        /// LoadDynamicContent has supplied a view.
        /// </summary>
        private void OnMobileCommunityReportsRefreshed(object sender, EventArgs e)
        {
            if (_tripDetailContentView != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    _tripDetailContentView.RefreshView(_tripDetailContentView.Trip);
                });
            }
        }

        /// <summary>
        /// Must run before any heartbeat arrives, because OnHeartbeat uses departureViewModel
        /// without a check. Registration with the main loop happens here after the view model is
        /// assigned, so that order is kept.
        /// </summary>
        public void AddMainLoopListener(Common.Efa.Basic.Departure dep)
        {
            departureViewModel = DepartureViewModelSimple.CreateInstance(DepartureViewType.DepartureView, dep);
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureView_IsOnMap, true);
            departureViewModel.ViewModelListener = this;
            MainLoop.Instance.AddListener(this);
        }

        /// <summary>
        /// Registers as the profile manager's additional listener so that the token check answers
        /// here. A valid token leads to BOOKING_BUTTON_CLICKED. A 401 abort leads to
        /// SHOW_BOOKING_LOGIN_PAGE. Any other abort only hides the wait dialog.
        /// </summary>
        public void CheckAccessToken()
        {
            ShowPleaseWait();
            EvletroProfileManager.Instance.AdditionalHttpListener = this;
            EvletroProfileManager.Instance.CheckTokenValidity(EvletroProfileManager.Instance.GetEvletroProfile().AccessToken);
        }

        /// <summary>
        /// Sends the booking command straight away, without checking a token.
        /// </summary>
        public void BookingButtonClickedForNoPersonalization()
        {
            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.BOOKING_BUTTON_CLICKED);
            base.ControllerListener.OnCommandTriggered(this, cmd);
        }

        /// <summary>
        /// The EvletroProfilePersonalDataRequest result arrives in OnResponseReceived. That branch
        /// clears the additional listener again and then sends BOOKING_BUTTON_CLICKED.
        /// </summary>
        internal void GetProfile(AccessToken token)
        {
            EvletroProfileManager.Instance.AdditionalHttpListener = this;
            EvletroProfileManager.Instance.RequestUserData(token);
        }
        
        /// <summary>
        /// Hides the base method with an empty body, so commands from view models are ignored by
        /// this controller.
        /// </summary>
        public new void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {

        }

        /// <summary>
        /// Works in two steps. This request only yields TimetableLink and Cookie;
        /// OnResponseReceived then downloads the PDF from that link. Aborting first keeps at most
        /// one timetable request in flight.
        /// </summary>
        public void FireTimeTableRequest(Common.Efa.Basic.Line line, string stopId)
        {
            if (_timetableRequest != null)
            {
                _timetableRequest.Abort();
            }

            // The cancel handler aborts the request, then disposes the download client and sets
            // both fields to null. The null client tells the catch block in OnResponseReceived not
            // to show an error.
            ShowPleaseWait((sender) =>
            {
                if (_timetableRequest != null)
                {
                    _timetableRequest.Abort();
                }

                if (_timetableWebClient != null)
                {
                    _timetableWebClient.CancelPendingRequests();
                    _timetableWebClient.Dispose();
                    _timetableWebClient = null;
                    _timetableRequest = null;
                }
            });

            _timetableRequest = new TimetableRequest(this)
            {
                Line = line,
                StopID = stopId
            };
            _timetableRequest.Start();
        }

        /// <summary>
        /// Chooses at most one request per displayed event, checking the branches in order. A mode
        /// change whose foreign key is not yet in VehicleInfo gets a CoordRequest. Otherwise a mode
        /// change with MotTypeOrCode 101 gets a bike-ride ParkObjectRequest by global id. Otherwise
        /// an event with code 104 whose key is not yet in ParkingInfo gets a ParkObjectRequest by
        /// foreign key. Only answered requests fill the dictionaries, so a second call made before
        /// the responses arrive starts the same requests again.
        /// </summary>
        public void LoadDynamicContent(TripDetailContentView tdcv)
        {
            _tripDetailContentView = tdcv;

            foreach (Common.Efa.Basic.TripEvent te in tdcv.DisplayedTripEvents)
            {
                // This branch comes first, so a 101 mode change with an uncached foreign key gets
                // a coordinate request rather than a parking request.
                if(te.CurrentAction == Common.Efa.Basic.TripEvent.Action.MODE_CHANGE && !string.IsNullOrEmpty(te.Location.ForeignKey) && !_tripDetailContentView.VehicleInfo.ContainsKey(te.Location.ForeignKey))
                {
                    new CoordRequest(te.Location.ForeignKey, this).Start();
                }
                else if(te.Line.MotTypeOrCode == 101 && te.CurrentAction == Common.Efa.Basic.TripEvent.Action.MODE_CHANGE && AppConfig.Instance.TripDetails_ShowParkAndRideInfo)
                {
                    // For the first displayed event the successor's location is searched; for
                    // every other event its own location is. Either way the request gets the
                    // result of Copy(), not the location object itself.
                    if(tdcv.DisplayedTripEvents.IndexOf(te) == 0)
                    {
                        new ParkObjectRequest(te.Successor.Location.Copy(), this) { UseGlobalID = true, BikeRideSearchMode = true }.Start();
                    }
                    else
                    {
                        new ParkObjectRequest(te.Location.Copy(), this) { UseGlobalID = true, BikeRideSearchMode = true }.Start();
                    }  
                }
                else if (te.Line.MotTypeOrCode == 104 && AppConfig.Instance.TripDetails_ShowParkAndRideInfo && !string.IsNullOrEmpty(te.Location.ForeignKey) && !_tripDetailContentView.ParkingInfo.ContainsKey(te.Location.ForeignKey))
                {
                    new ParkObjectRequest(te.Location.Copy(), this) { UseForeignKey = true }.Start();
                }
            }

            // Events the view does not display still need vehicle info for mode sharers. Here the
            // only check is against the cache; the key is not tested for null or empty.
            foreach (Common.Efa.Basic.TripEvent te in tdcv.NotDisplayedTripEventsForModeSharers)
            {
                if(!_tripDetailContentView.VehicleInfo.ContainsKey(te.Location.ForeignKey))
                {
                    new CoordRequest(te.Location.ForeignKey, this).Start();
                }
            }
        }

        /// <summary>
        /// Every aborted request hides the wait dialog first. The request type then decides which
        /// message, if any, is shown. Coordinate, parking and realtime-refresh requests get no
        /// further handling.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            HidePleaseWait();

            if (request is TimetableRequest)
            {
                if (base.ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                    cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("Error_TimetableRequest"));
                    base.ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            else if (request is BookingOnDemandAvailabilityRequest)
            {
                if (base.ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                    cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("BookingOnDemand_Error_BookingFailed"));
                    base.ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            else if (request is BookingOnDemandReservationRequest || request is BookingOnDemandBookingJourneyRequest)
            {
                if (base.ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                    cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("BookingOnDemand_Error_BookingFailed"));
                    base.ControllerListener.OnCommandTriggered(this, cmd);
                }
                // CURRENT_USER_INFO is removed here on failure and also in OnResponseReceived on
                // success, so it is gone after every reservation or journey attempt.
                GlobalDataManager.Instance.RemoveGlobalValue("CURRENT_USER_INFO");
            }
            else if (request is BookingOnDemandCancellationRequest)
            {
                if (base.ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                    cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("Error_Http0_Description"));
                    base.ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            else if(request is BookingOnDemandDeleteTripRequest)
            {
                if (base.ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.BOOKING_DELETE_TRIP_ERROR);
                    cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("BookingOnDemand_Error_Trip_Delete"));
                    base.ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            else if (request is EvletroProfileTokenValidityRequest && request.HttpStatusCode == 401)
            {
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_BOOKING_LOGIN_PAGE);
                base.ControllerListener.OnCommandTriggered(this, cmd);
            }
        }

        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {

        }

        public virtual void OnResponseReceived(HttpRequest request)
        {
            // Second step of the timetable flow: a GET on the link from the first response.
            // GetAwaiter().GetResult() blocks this thread until the response arrives, and
            // ConfigureAwait(false) keeps the continuation off the captured context while it
            // waits.
            if (request is TimetableRequest tttr)
            {
                HttpResponseMessage httpResponse = null;
                try
                {
                    // Any earlier client is cancelled and disposed before a new one replaces it.
                    // Keeping the live client in the field lets the cancel handler reach it.
                    if (_timetableWebClient != null)
                    {
                        _timetableWebClient.CancelPendingRequests();
                        _timetableWebClient.Dispose();
                    }
                    _timetableWebClient = new HttpClient();
                    // Replaces the default User-Agent with the single product token "app".
                    _timetableWebClient.DefaultRequestHeaders.UserAgent.Clear();
                    _timetableWebClient.DefaultRequestHeaders.UserAgent.Add(
                        new System.Net.Http.Headers.ProductInfoHeaderValue(
                            new System.Net.Http.Headers.ProductHeaderValue("app")));

                    HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, tttr.TimetableLink);
                    // The cookie returned by the first request is copied onto the download.
                    if (tttr.Cookie != null)
                    {
                        req.Headers.Add("Cookie", tttr.Cookie);
                    }
                    httpResponse = _timetableWebClient.SendAsync(req).ConfigureAwait(false).GetAwaiter().GetResult();
                    // A non-success status ends the flow with an error message, and no file is
                    // written.
                    if (!httpResponse.IsSuccessStatusCode)
                    {
                        HidePleaseWait();
                        if (base.ControllerListener != null)
                        {
                            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                            cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("Error_TimetableRequest"));
                            base.ControllerListener.OnCommandTriggered(this, cmd);
                        }
                        return;
                    }
                }
                catch (Exception ex)
                {
                    // A failed download hides the wait dialog and shows an error message, unless
                    // the user cancelled it (the cancel handler clears the client).
                    HidePleaseWait();
                    if (_timetableWebClient != null && base.ControllerListener != null)
                    {
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                        cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("Error_TimetableRequest"));
                        base.ControllerListener.OnCommandTriggered(this, cmd);
                    }
                    return;
                }

                if (httpResponse != null)
                {
                    // Builds the file name from the line id, with ':' and ' ' turned into '_',
                    // followed by the stop id. For example, line id "a:b c" and stop "123" give
                    // "a_b_c123.pdf". The same line and stop always give the same name.
                    string filename = tttr.Line.EfaLineID.Replace(':', '_').Replace(' ', '_') + tttr.StopID + ".pdf";
                    IFile file = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
                    // Both the folder and the file must be created. If either fails, the user gets
                    // the timetable error instead of the PDF.
                    if (file.CreateFolders("temp/ttb") && file.CreateFile("temp/ttb", filename, true))
                    {
                        using (Stream outputStream = file.OpenFileForWrite("temp/ttb", filename))
                        {
                            // The whole response body is read into memory and then written in one
                            // call.
                            byte[] resultBuffer = httpResponse.Content.ReadAsByteArrayAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                            outputStream.Write(resultBuffer, 0, resultBuffer.Length);
                        }

                        HidePleaseWait();

                        if (base.ControllerListener != null)
                        {
                            // The page receives the relative path "temp/ttb/<name>" and a
                            // localized title for the PDF viewer.
                            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_PDF);
                            cmd.SetParameter(EvletroCommandParameter.URI, "temp/ttb/" + filename);
                            cmd.SetParameter(EvletroCommandParameter.VALUE, I18n.I18n.Get("Timetable"));
                            base.ControllerListener.OnCommandTriggered(this, cmd);
                        }
                    }
                    else
                    {
                        HidePleaseWait();
                        if (base.ControllerListener != null)
                        {
                            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                            cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("Error_TimetableRequest"));
                            base.ControllerListener.OnCommandTriggered(this, cmd);
                        }
                    }
                }
            }
            else if (request is TripRefreshRealtimeRequest trRTReq)
            {
                HidePleaseWait();

                // Only TripImpossible and the origin and destination RealTime values are copied
                // into the trip already shown. The full new trip is sent with REFRESH_TRIP.
                Trip newTrip = trRTReq.Trip;

                // update status of trip impossible
                _tripDetailContentView.Trip.TripImpossible = newTrip.TripImpossible;

                int i = 0;
                // Legs are matched by position. This relies on newTrip listing its partial trips
                // in the same order and having at least as many as the displayed trip.
                foreach (PartialTrip pt in _tripDetailContentView.Trip.PartialTrips)
                {
                    pt.Origin.RealTime = newTrip.PartialTrips[i].Origin.RealTime;
                    pt.Destination.RealTime = newTrip.PartialTrips[i].Destination.RealTime;
                    i++;
                }
                if (base.ControllerListener != null)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REFRESH_TRIP);
                    cmd.SetParameter(EvletroCommandParameter.TRIP, newTrip);

                    // When the refreshed trip is impossible or has a missed change, a snackbar
                    // text is attached to the same command.
                    if (CheckForUnreachableConnection(newTrip))
                    {
                        cmd.SetParameter(EvletroCommandAction.SHOW_SNACKBAR, I18n.I18n.Get("TripDetail_UnreachableConnection"));
                    }

                    base.ControllerListener.OnCommandTriggered(this, cmd);
                }

            }
            else if (request is BookingOnDemandAvailabilityRequest)
            {
                var bkreq = (BookingOnDemandAvailabilityRequest)request;

                // Success needs a non-empty list of updated partial trips and no BookingError. The
                // page then receives those legs together with the line.
                if (bkreq.UpdatedPartialTrips != null && bkreq.UpdatedPartialTrips.Count > 0 && (bkreq.BookingError == null))
                {
                    if (base.ControllerListener != null)
                    {
                        var line = bkreq.Line;
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.UPDATE_TRIP_FOR_BOOKING_ON_DEMAND);
                        cmd.SetParameter(EvletroCommandParameter.PARTIALTRIPS, ((BookingOnDemandAvailabilityRequest)request).UpdatedPartialTrips);
                        cmd.SetParameter(EvletroCommandParameter.LINE, line);
                        base.ControllerListener.OnCommandTriggered(this, cmd);
                    }
                    HidePleaseWait();
                }
                else
                {
                    if (base.ControllerListener != null)
                    {
                        HidePleaseWait();
                        EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                        // The error code selects a localized text, falling back to the generic
                        // booking failure when no such text exists. For example, code "X" looks up
                        // "BookingOnDemand_Error_X". A null code gives "BookingOnDemand_Error_",
                        // which falls back unless that key itself is defined.
                        String message = "BookingOnDemand_Error_" + bkreq.BookingError;
                        if (!I18n.I18n.Has(message))
                        {
                            message = "BookingOnDemand_Error_BookingFailed";
                        }
                        cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get(message));
                        base.ControllerListener.OnCommandTriggered(this, cmd);
                    }
                }
            }
            else if (request is BookingOnDemandReservationRequest)
            {
                GlobalDataManager.Instance.RemoveGlobalValue("CURRENT_USER_INFO");
                if (base.ControllerListener != null)
                {
                    HidePleaseWait();
                    // The trip details are shown before the outcome is known. On success they are
                    // shown a second time, followed by the alert dialog.
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_TRIP_DETAILS);
                    base.ControllerListener.OnCommandTriggered(this, cmd);
                    if (((BookingOnDemandReservationRequest)request).BookedTrip == null)
                    {
                        cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                        cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("BookingOnDemand_Error_BookingFailed"));
                        base.ControllerListener.OnCommandTriggered(this, cmd);
                        return;
                    }
                    else
                    {
                        var req = (BookingOnDemandReservationRequest)request;
                        cmd = new EvletroCommand(EvletroCommandAction.SHOW_TRIP_DETAILS);
                        base.ControllerListener.OnCommandTriggered(this, cmd);
                        cmd = new EvletroCommand(EvletroCommandAction.SHOW_ALERTDIALOG);
                        // The labels in this dialog are compared with the same localized strings
                        // in HandleBookingFinishedActions, so the two places must use the same
                        // keys.
                        string[] actions = new string[] { I18n.I18n.Get("BookingOnDemand_GotoBookedTrips"), I18n.I18n.Get("Ok") };
                        cmd.SetParameter(EvletroCommandParameter.ACTIONS, actions);

                        string title = I18n.I18n.Get("TripDetail_Booking_Succeeded");
                        cmd.SetParameter(EvletroCommandParameter.TITLE, title);

                        string message;
                        // A zero Ticks value is the default DateTime and means no freeze time,
                        // which selects the generic hint. Otherwise Ticks, counted in 100 ns units
                        // since year 1, are divided by 10000 into milliseconds. For example, one
                        // second is 10,000,000 ticks and becomes 1000. The formatted date and time
                        // replace "-date-" in the hint.
                        if (req.BookedTrip.ReservationFrozenOnTimeStamp.Ticks != 0)
                        {
                            message = I18n.I18n.Get("BookingOnDemand_CheckChangedTimesHint");
                            long timestamp = req.BookedTrip.ReservationFrozenOnTimeStamp.Ticks / 10000;
                            string dateString = DateTimeHelper.GetDateString(timestamp) + " " + DateTimeHelper.GetTimeString(timestamp, true);
                            message = message.Replace("-date-", dateString);
                        }
                        else
                        {
                            message = I18n.I18n.Get("BookingOnDemand_TimesCanChangeHint");
                        }
                        if (!String.IsNullOrEmpty(message))
                        {
                            cmd.SetParameter(EvletroCommandParameter.MESSAGE, message);
                        }

                        EvletroContentPage.ActionSelectedHandler bookingFinishedHandler = new EvletroContentPage.ActionSelectedHandler(HandleBookingFinishedActions);
                        cmd.SetParameter(EvletroCommandParameter.DELEGATE, bookingFinishedHandler);

                        base.ControllerListener.OnCommandTriggered(this, cmd);
                    }
                }
            }
            else if (request is BookingOnDemandBookingJourneyRequest)
            {
                GlobalDataManager.Instance.RemoveGlobalValue("CURRENT_USER_INFO");
                if (base.ControllerListener != null)
                {
                    // The booked trip is only kept when the error is not one of the known booking
                    // errors. Otherwise the field is cleared.
                    if (!BookingManager.BookingErrors.Contains(((BookingOnDemandBookingJourneyRequest)request).BookingError))
                    {
                        this.bookedTrip = ((BookingOnDemandBookingJourneyRequest)request).BookedTrip;
                    }
                    else
                    {
                        this.bookedTrip = null;
                    }
                    // When personalisation is on and a trip was booked, this branch does nothing
                    // further. The dialog then comes from FinishBooking in the
                    // PersonalizationBookedTripsRequest branch, which uses the bookedTrip stored
                    // here.
                    if (!AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation || this.bookedTrip == null)
                    {
                        FinishBooking();
                        return;
                    }
                }
            }
            else if (request is PersonalizationBookedTripsRequest)
            {
                // Finishes the booking with the bookedTrip stored by the earlier journey response.
                if (base.ControllerListener != null)
                {
                    FinishBooking();
                    return;
                }
            }
            else if (request is BookingOnDemandCancellationRequest || request is BookingOnDemandDeleteTripRequest || request is PersonalizationDeleteTripRequest)
            {
                if (base.ControllerListener != null)
                {
                    HidePleaseWait();

                    // A cancellation the server did not carry out shows the generic HTTP error.
                    // Deletions have no such check, so they always end with the "canceled"
                    // snackbar.
                    if (request is BookingOnDemandCancellationRequest && !((BookingOnDemandCancellationRequest)request).IsBookedTripCanceled)
                    {
                        EvletroCommand cmdError = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                        cmdError.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("Error_Http0_Description"));
                        base.ControllerListener.OnCommandTriggered(this, cmdError);
                        return;
                    }
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_TRIP_DETAILS);
                    base.ControllerListener.OnCommandTriggered(this, cmd);
                    cmd = new EvletroCommand(EvletroCommandAction.SHOW_SNACKBAR);
                    cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("BookingOnDemand_Booking_Canceled"));

                    base.ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            else if (request is EvletroProfilePersonalDataRequest)
            {
                // Clears the additional listener so later profile responses no longer reach this
                // controller. No null check on ControllerListener is made before the command is
                // sent.
                EvletroProfileManager.Instance.AdditionalHttpListener = null;
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.BOOKING_BUTTON_CLICKED);
                base.ControllerListener.OnCommandTriggered(this, cmd);
            }
            else if (request is EvletroProfileTokenValidityRequest)
            {
                if (base.ControllerListener != null)
                {
                    HidePleaseWait();

                    EvletroProfileManager.Instance.AdditionalHttpListener = null;
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.BOOKING_BUTTON_CLICKED);
                    base.ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            else if (request is CoordRequest coord)
            {
                // Only the first match is stored, under the request's ForeignKey, and the view is
                // redrawn on the main thread. With no match nothing is cached, so the next
                // LoadDynamicContent asks again.
                if (_tripDetailContentView != null && coord.FoundMatches.Count > 0)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        _tripDetailContentView.VehicleInfo[coord.ForeignKey] = coord.FoundMatches[0];
                        _tripDetailContentView.RefreshView(_tripDetailContentView.Trip);
                    });
                }
            }
            else if (request is ParkObjectRequest parkObjectRequest)
            {
                if (_tripDetailContentView != null && parkObjectRequest.Odv != null)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // The result is keyed by foreign key, or by global id when there is none.
                        // If both are null it is not stored, but the view is still redrawn.
                        if (parkObjectRequest.Odv.ForeignKey != null)
                            _tripDetailContentView.ParkingInfo[parkObjectRequest.Odv.ForeignKey] = parkObjectRequest.Odv;
                        else if (parkObjectRequest.Odv.AdditionalStopInfo.GlobalId != null)
                            _tripDetailContentView.ParkingInfo[parkObjectRequest.Odv.AdditionalStopInfo.GlobalId] = parkObjectRequest.Odv;
                        _tripDetailContentView.RefreshView(_tripDetailContentView.Trip);

                    });
                }
            }
        }

        /// <summary>
        /// Returns true if the trip is already marked impossible. Otherwise it walks each
        /// public-transport leg that has a following leg. When the following leg is individual
        /// transport, its duration is taken off the departure of the leg after it. The connection
        /// is missed when the public leg arrives later than that adjusted departure.
        /// </summary>
        private bool CheckForUnreachableConnection(Trip trip)
        {
            if (trip.TripImpossible)
            {
                return trip.TripImpossible;
            }

            bool result = false;
            foreach (PartialTrip pt in trip.PartialTrips)
            {
                // IndexOf finds the position of the current leg; adding 1 makes curIndex point at
                // the following leg.
                int curIndex = trip.PartialTrips.IndexOf(pt) + 1;

                if (pt.IsPublicTransport && curIndex < trip.PartialTrips.Count)
                {
                    PartialTrip nextPt = trip.PartialTrips[curIndex];
                    long delta = 0;

                    // Umstieg am Bahnhof von Einzelverkehrsmittel auf ÖPNV
                    if (nextPt.IsIndividualTransport)
                    {
                        // Duration of the individual leg, in the same units as the stamps. For
                        // example: bus arrives 10:00, walk 10:00–10:05 (5 min), train departs
                        // 10:03. Then 10:03 minus 5 min is 09:58, and 10:00 > 09:58 gives true.
                        delta = nextPt.ArrivalStamp - nextPt.DepartureStamp;
                        if (curIndex + 1 >= trip.PartialTrips.Count)
                        {
                            // An individual leg at the end of the trip stops the scan. The result
                            // stays whatever earlier legs produced.
                            break;
                        }
                        else
                        {
                            nextPt = trip.PartialTrips[curIndex + 1];
                            if (nextPt.IsIndividualTransport)
                            {
                                // Two individual legs in a row skip the check for this public leg.
                                continue;
                            }
                        }
                    }

                    if (pt.ArrivalStamp > (nextPt.DepartureStamp - delta))
                    {
                        result = true;
                        break;
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Sends the same success alert as the booking flows but with no hint text. It does not
        /// check ControllerListener for null.
        /// </summary>
        public void PrepareBookingFinishedDialog()
        {
            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_ALERTDIALOG);
            string[] actions = new string[] { I18n.I18n.Get("BookingOnDemand_GotoBookedTrips"), I18n.I18n.Get("Ok") };
            cmd.SetParameter(EvletroCommandParameter.ACTIONS, actions);

            string title = I18n.I18n.Get("TripDetail_Booking_Succeeded");
            cmd.SetParameter(EvletroCommandParameter.TITLE, title);

            EvletroContentPage.ActionSelectedHandler bookingFinishedHandler = new EvletroContentPage.ActionSelectedHandler(HandleBookingFinishedActions);
            cmd.SetParameter(EvletroCommandParameter.DELEGATE, bookingFinishedHandler);

            base.ControllerListener.OnCommandTriggered(this, cmd);
        }

        /// <summary>
        /// Callers in OnResponseReceived check ControllerListener first, because this method uses
        /// it without a check. The trip details are shown before the wait dialog is hidden. A null
        /// bookedTrip ends in the failure message.
        /// </summary>
        private void FinishBooking()
        {
            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHOW_TRIP_DETAILS);
            base.ControllerListener.OnCommandTriggered(this, cmd);
            HidePleaseWait();
            if (this.bookedTrip == null)
            {
                cmd = new EvletroCommand(EvletroCommandAction.SHOW_MESSAGE);
                cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("BookingOnDemand_Error_BookingFailed"));
                base.ControllerListener.OnCommandTriggered(this, cmd);
                return;
            }
            else
            {
                cmd = new EvletroCommand(EvletroCommandAction.SHOW_TRIP_DETAILS);
                base.ControllerListener.OnCommandTriggered(this, cmd);

                string message;
                if (this.bookedTrip.ReservationFrozenOnTimeStamp.Ticks != 0)
                {
                    message = I18n.I18n.Get("BookingOnDemand_CheckChangedTimesHint");
                    long timestamp = this.bookedTrip.ReservationFrozenOnTimeStamp.Ticks / 10000;
                    string dateString = DateTimeHelper.GetDateString(timestamp) + " " + DateTimeHelper.GetTimeString(timestamp, true);
                    message = message.Replace("-date-", dateString);
                }
                else
                {
                    message = I18n.I18n.Get("BookingOnDemand_TimesCanChangeHint");
                }

                // The recurring option appears only when the booked trip has a recurring id and
                // the feature is enabled. The action sheet has no title parameter, so the title
                // and the hint are joined with a newline into its message.
                if (!string.IsNullOrEmpty(bookedTrip.RecurringBookingId) && AppConfig.Instance.Enable_RecurringBooking)
                {
                    cmd = new EvletroCommand(EvletroCommandAction.SHOW_ACTION_SHEET);
                    string[] actions = new string[] { I18n.I18n.Get("BookingOnDemand_GotoBookedTrips"), I18n.I18n.Get("BookingOnDemand_RecurringBooking") };
                    cmd.SetParameter(EvletroCommandParameter.MESSAGE, I18n.I18n.Get("TripDetail_Booking_Succeeded") + "\n" + message);
                    cmd.SetParameter(EvletroCommandParameter.ACTIONS, actions);
                }
                else
                {
                    cmd = new EvletroCommand(EvletroCommandAction.SHOW_ALERTDIALOG);
                    string[] actions = new string[] { I18n.I18n.Get("BookingOnDemand_GotoBookedTrips"), I18n.I18n.Get("Ok") };
                    if (!String.IsNullOrEmpty(message))
                    {
                        cmd.SetParameter(EvletroCommandParameter.MESSAGE, message);
                    }
                    cmd.SetParameter(EvletroCommandParameter.ACTIONS, actions);

                    string title = I18n.I18n.Get("TripDetail_Booking_Succeeded");
                    cmd.SetParameter(EvletroCommandParameter.TITLE, title);
                }

                // Both dialog variants send their chosen label to the same handler.
                EvletroContentPage.ActionSelectedHandler bookingFinishedHandler = new EvletroContentPage.ActionSelectedHandler(HandleBookingFinishedActions);
                cmd.SetParameter(EvletroCommandParameter.DELEGATE, bookingFinishedHandler);

                base.ControllerListener.OnCommandTriggered(this, cmd);
            }

        }

        /// <summary>
        /// Matches the chosen label against the localized strings used in the dialogs. "Ok" matches
        /// neither and does nothing. Going to booked trips clears the navigation stack before
        /// switching section. The recurring choice opens a page for the stored bookedTrip.
        /// </summary>
        private void HandleBookingFinishedActions(String action)
        {
            if (action.Equals(I18n.I18n.Get("BookingOnDemand_GotoBookedTrips")))
            {
                NavigationManager.Instance.ClearNavigationStack();
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.AST_BOOKING);
            }
            else if (action.Equals(I18n.I18n.Get("BookingOnDemand_RecurringBooking")))
            {
                NavigationManager.Instance.PushAsync(new BookingOnDemandRecurringBookingPage(bookedTrip), false, false);
            }
        }

        public void ShiftPartialTripEarlier(Trip trip, PartialTrip partialTrip, Common.Efa.Basic.Line excludedLine = null)
        {
            // Cancelling unsubscribes from and aborts every category controller, not just the one
            // that was asked.
            ShowPleaseWait((obj) =>
            {
                foreach (TripCategoryController tcc in _tripCategoryControllerList)
                {
                    tcc.OnTripRequestSuccess -= OnTripRequestSuccess;
                    tcc.OnTripRequestError -= OnTripRequestError;
                    tcc.Abort();
                }
            });

            // State read by OnTripRequestSuccess when the result comes in.
            _shiftedTrip = trip;
            _shiftedPartialTrip = partialTrip;
            TripCalculationMode = TRIP_CALCMODE_SHIFTEARLIER;

            foreach (TripCategoryController tcc in _tripCategoryControllerList)
            {
                // Only the first controller whose Key matches is subscribed and asked. If none
                // matches, no request is made.
                if (tcc.Key.Equals(trip.TripCategoryKey))
                {
                    tcc.OnTripRequestSuccess += OnTripRequestSuccess;
                    tcc.OnTripRequestError += OnTripRequestError;
                    tcc.RequestShiftedTripEarlier(trip, partialTrip, excludedLine);
                    break;
                }
            }
        }

        /// <summary>
        /// Mirror of ShiftPartialTripEarlier, except that it sets the later mode and asks for a
        /// later replacement.
        /// </summary>
        public void ShiftPartialTripLater(Trip trip, PartialTrip partialTrip, Common.Efa.Basic.Line excludedLine = null)
        {
            ShowPleaseWait((obj) =>
            {
                foreach (TripCategoryController tcc in _tripCategoryControllerList)
                {
                    tcc.OnTripRequestSuccess -= OnTripRequestSuccess;
                    tcc.OnTripRequestError -= OnTripRequestError;
                    tcc.Abort();
                }
            });

            _shiftedTrip = trip;
            _shiftedPartialTrip = partialTrip;
            TripCalculationMode = TRIP_CALCMODE_SHIFTLATER;

            foreach (TripCategoryController tcc in _tripCategoryControllerList)
            {
                if (tcc.Key.Equals(trip.TripCategoryKey))
                {
                    tcc.OnTripRequestSuccess += OnTripRequestSuccess;
                    tcc.OnTripRequestError += OnTripRequestError;
                    tcc.RequestShiftedTripLater(trip, partialTrip, excludedLine);
                    break;
                }
            }
        }


        /// <summary>
        /// Errors from a shift request are ignored here.
        /// </summary>
        private void OnTripRequestError(object sender, TripHelper.TripError e)
        {

        }

        private void OnTripRequestSuccess(object sender, TripCategoryController.TripResult tripResult)
        {
            // Only a result with exactly one trip is merged; any other count leaves the shown trip
            // unchanged.
            if (tripResult.Trips == null || tripResult.Trips.Count != 1)
            {
                return;
            }

            Trip firstTripPart = tripResult.Trips[0];

            // Shifting earlier puts the new trip first and the original second; shifting later
            // does the reverse. In both cases MergeAndReplaceTrip writes into the original object.
            if (TripCalculationMode.Equals(TRIP_CALCMODE_SHIFTEARLIER))
            {
                MergeAndReplaceTrip(firstTripPart, _shiftedTrip, _shiftedPartialTrip, false);
                _shiftedTrip = null;
            }
            else if (TripCalculationMode.Equals(TRIP_CALCMODE_SHIFTLATER))
            {
                MergeAndReplaceTrip(_shiftedTrip, firstTripPart, _shiftedPartialTrip, true);
                _shiftedTrip = null;
            }
        }

        /// <summary>
        /// Joins the first part's legs up to the shifted leg with the second part's legs from it
        /// onward. Shifting later matches on the shifted leg's Origin. Shifting earlier matches on
        /// its Destination, and the matched leg is taken from the first part. For example, later:
        /// original A,B,C with B shifted and new trip B',C' give A,B',C'. Earlier: new A',B' and
        /// original A,B,C give A',B',C. The result replaces the PartialTrips of the original trip
        /// object and is sent with SHIFT_TRIP.
        /// </summary>
        protected void MergeAndReplaceTrip(Trip firstTripPart, Trip secondTripPart, PartialTrip shiftedPT, bool shiftLater)
        {
            if (firstTripPart == null || secondTripPart == null || shiftedPT == null)
            {
                return;
            }

            List<PartialTrip> mergedTrip = new List<PartialTrip>();
            bool shiftedPTFound = false;

            for (int i = 0; i < firstTripPart.PartialTripCount; i++)
            {
                PartialTrip curPt = firstTripPart.GetPartialTripAt(i);

                if ((shiftLater && IsEqualForMerge(curPt.Origin, shiftedPT.Origin)) || (!shiftLater && IsEqualForMerge(curPt.Destination, shiftedPT.Destination)))
                {
                    shiftedPTFound = true;
                    // Shifting later copies the legs before the match; shifting earlier also
                    // includes the matched leg.
                    int noPTsToAdd = shiftLater ? i : i + 1;

                    for (int j = 0; j < noPTsToAdd; j++)
                    {
                        mergedTrip.Add(firstTripPart.GetPartialTripAt(j));
                    }
                    break;
                }
            }

            // Without a match the whole first part is kept.
            if (!shiftedPTFound)
            {
                mergedTrip.AddRange(firstTripPart.PartialTrips);
            }

            shiftedPTFound = false;

            for (int i = 0; i < secondTripPart.PartialTripCount; i++)
            {
                PartialTrip curPt = secondTripPart.GetPartialTripAt(i);

                if ((shiftLater && IsEqualForMerge(curPt.Origin, shiftedPT.Origin)) || (!shiftLater && IsEqualForMerge(curPt.Destination, shiftedPT.Destination)))
                {
                    shiftedPTFound = true;
                    // Shifting later starts at the matched leg; shifting earlier starts just after
                    // it.
                    int startIndex = shiftLater ? i : i + 1;

                    for (int j = startIndex; j < secondTripPart.PartialTripCount; j++)
                    {
                        mergedTrip.Add(secondTripPart.GetPartialTripAt(j));
                    }
                    break;
                }
            }

            // Without a match, the whole second part is appended only when shifting later. When
            // shifting earlier it contributes nothing.
            if (!shiftedPTFound && shiftLater)
            {
                mergedTrip.AddRange(secondTripPart.PartialTrips);
            }

            Trip tripToModify = shiftLater ? firstTripPart : secondTripPart;
            tripToModify.PartialTrips = mergedTrip;

            if (base.ControllerListener != null)
            {
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.SHIFT_TRIP);
                cmd.SetParameter(EvletroCommandParameter.TRIP, tripToModify);
                base.ControllerListener.OnCommandTriggered(this, cmd);
            }
        }

        /// <summary>
        /// Two locations are equal for merging when EqualsForEFA holds and their DIVAPlatform
        /// strings are equal. string.Equals treats two nulls as equal.
        /// </summary>
        private bool IsEqualForMerge(Common.Efa.Basic.Odv o1, Common.Efa.Basic.Odv o2)
        {
            if (o1.EqualsForEFA(o2) && string.Equals(o1.DIVAPlatform, o2.DIVAPlatform))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Like OnTripRequestSuccess, but it reads the shifted leg from the global value
        /// "ShiftedPartialTrip" instead of the field. If _shiftedTrip or that value is null,
        /// MergeAndReplaceTrip returns without changing anything.
        /// </summary>
        public void OnNewTrip(Trip trip)
        {
            if (TripCalculationMode.Equals(TRIP_CALCMODE_SHIFTEARLIER))
            {
                PartialTrip selectedPT = (PartialTrip)GlobalDataManager.Instance.GetGlobalValue("ShiftedPartialTrip");

                MergeAndReplaceTrip(trip, _shiftedTrip, selectedPT, false);
                _shiftedTrip = null;
            }
            else if (TripCalculationMode.Equals(TRIP_CALCMODE_SHIFTLATER))
            {
                PartialTrip selectedPT = (PartialTrip)GlobalDataManager.Instance.GetGlobalValue("ShiftedPartialTrip");

                MergeAndReplaceTrip(_shiftedTrip, trip, selectedPT, true);
                _shiftedTrip = null;
            }
        }

        public override void Pause()
        {

        }

        public override void Resume()
        {

        }

        /// <summary>
        /// Undoes the event subscription made in the constructor and the main-loop registration
        /// made in AddMainLoopListener.
        /// </summary>
        public override void TearDown()
        {
            AddInfoManager.Instance.OnMobileCommunityReportsRefreshed -= OnMobileCommunityReportsRefreshed;
            MainLoop.Instance.RemoveListener(this);
        }

        /// <summary>
        /// Destination becomes the new origin. It must be read before ResetDestination clears it.
        /// Vias are removed, and the date and time setting is left as it is.
        /// </summary>
        public void ContinueJourney()
        {
            // delete origin
            ResetOrigin();

            // delete via points
            ResetVias();

            // make destination to origin
            Common.Efa.Basic.Odv destination = (Common.Efa.Basic.Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION);
            ResetDestination();
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, destination);


        }

        public void ResetOrigin()
        {
            // delete origin
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, null);
        }

        /// <summary>
        /// Replaces the stored setting with a fresh DateTimeSetting. NewTrip and ContinueJourney do
        /// not call this.
        /// </summary>
        public void ResetDateTimeSetting()
        {
            // reset date_time setting
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DateTimeSetting", new DateTimeSetting());
        }

        public void ResetDestination()
        {
            // delete destination
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, null);
        }

        /// <summary>
        /// Removes the via key, whereas origin and destination are overwritten with null.
        /// </summary>
        public void ResetVias()
        {
            GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_VIA);
        }

        /// <summary>
        /// Clears origin, destination and vias, but not the date and time setting.
        /// </summary>
        public void NewTrip()
        {
            ResetOrigin();
            ResetDestination();        // delete destination
            ResetVias();
        }

        /// <summary>
        /// Requires LoadDynamicContent to have run, since it uses the trip of the stored view. The
        /// TripRefreshRealtimeRequest branch hides the wait dialog again.
        /// </summary>
        public void RefreshTrip()
        {
            ShowPleaseWait();
            new TripRefreshRealtimeRequest(_tripDetailContentView.Trip, this).Start();
        }

        /// <summary>
        /// Hides the base method. It runs on each main-loop heartbeat after AddMainLoopListener has
        /// registered this controller, and stops after TearDown removes it.
        /// </summary>
        public new void OnHeartbeat(long sinceLastHeartbeat)
        {
            departureViewModel.UpdateRelativeDepartureTime();
        }
    }
}
