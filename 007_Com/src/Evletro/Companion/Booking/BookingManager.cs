/*
 * Keeps the app's local list of on-demand booked trips and the saved booking user details, and
 * routes the result of every booking-related HTTP request back into that state. Public methods
 * start requests and pass this instance as their listener. OnResponseReceived and OnAborted then
 * update the in-memory list, persist it as JSON in the app settings through ProfileManager, and
 * forward the callback to AdditionalHttpListener. Counters for journey, transform,
 * personalization-save and recurring requests decide when a batch counts as finished. A separate
 * refresh counter, where -1 means idle, decides when the BookedTripsUpdateListener is handed the
 * refreshed list. When personalization is enabled, a newly saved trip is also pushed to the server
 * and the online list is then fetched again to replace the synced local copies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.BookingOnDemand;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.EvletroProfile;
using Newtonsoft.Json;

namespace Evletro.Companion.Booking
{
    /// <summary>
    /// Implements IHttpListener so that every request started here reports its outcome back to
    /// OnResponseReceived or OnAborted.
    /// </summary>
    class BookingManager : IHttpListener
    {
        /// <summary>
        /// Backing field for the lazily created singleton. It is public, so code can also read or
        /// replace it directly, bypassing Instance.
        /// </summary>
        public static BookingManager instance;

        /// <summary>
        /// Set from outside this class. It is decremented while above zero on each journey response
        /// and on each aborted refresh request, and it must be zero before
        /// AllBookingRequestsFinished returns true.
        /// </summary>
        public int RecurringTripsCount = 0;

        /// <summary>
        /// Error codes a journey request may report. A journey response whose BookingError is in
        /// this list is not saved locally, even when it carries a BookedTrip.
        /// </summary>
        public static List<String> BookingErrors = new List<string>() { "BOOKING_FAILED", "NOT_ENOUGH_CAPACITY", "NOT_ENOUGH_WHEELCHAIR_CAPACITY",
            "TRIP_NOT_FOUND", "DEPARTURE_TOO_CLOSE", "NO_VEHICLE_AVAILABLE", "DEPARTURE_TOO_FAR_IN_FUTURE", "TRIP_IN_USE", "MAX_ALLOWED_PASSENGERS",
            "REQUESTED_DEPARTURE_IN_PAST", "NO_VEHICLE_PLANNED", "BLOCKED_INTERVAL", "RECURRING_BOOKING", "BOOKING_FAILED" };

        /// <summary>
        /// App settings key under which the whole booked trip list is stored as one JSON string.
        /// </summary>
        public const string APP_SETTINGS_BOOKED_TRIPS_LIST = "APP_SETTINGS_BOOKED_TRIPS_LIST";

        /// <summary>
        /// App settings key under which the last used BookingUserInfo is stored as JSON.
        /// </summary>
        public const string APP_SETTINGS_BOOKING_USER_INFO = "APP_SETTINGS_BOOKING_USER_INFO";

        /// <summary>
        /// Null until first loaded from settings. Many methods iterate it directly and so need it
        /// loaded first through GetBookedTrips, SaveBookedTrip or ClearBookedTrips.
        /// </summary>
        private List<BookedTrip> _bookedTrips;

        /// <summary>
        /// Cache for GetBookingUserInfo. It is filled from settings on first read and replaced by
        /// SaveBookingUserInfo.
        /// </summary>
        private BookingUserInfo _bookingUserInfo;

        /// <summary>
        /// Holds only the latest availability request, so AbortAvailabilityCheck can stop it. A new
        /// check replaces the reference.
        /// </summary>
        private BookingOnDemandAvailabilityRequest _availabilityRequest;

        /// <summary>
        /// Each new save request overwrites this, so it refers only to the most recently started
        /// one.
        /// </summary>
        private BookingOnDemandSaveBookedTripRequest _saveBookedTripRequest;

        /// <summary>
        /// Holds only the most recently started journey request. Counting is done by
        /// _journeyRequestCount, not by this reference.
        /// </summary>
        private BookingOnDemandBookingJourneyRequest _bookingJourneyRequest;

        /// <summary>
        /// Assigned only by GetBookedTripsOnlineWithLimit in direct personalization mode, and used
        /// by AbortPersonalizationBookedTripsRequest.
        /// </summary>
        private PersonalizationBookedTripsRequest _personalizationBookedTripsRequest;

        /// <summary>
        /// Incremented when a journey request starts and decremented on its response or abort.
        /// </summary>
        private int _journeyRequestCount = 0;

        /// <summary>
        /// -1 means no refresh is running. A positive value is the number of refresh requests still
        /// outstanding, and the batch completes when it reaches 0.
        /// </summary>
        private int _bookingOnDemandRefreshRequestCount = -1;

        /// <summary>
        /// Incremented when a transform request starts and decremented on its response or abort.
        /// </summary>
        private int _transformRequestCount = 0;

        /// <summary>
        /// Incremented in SaveTransformedTrip and decremented on the response or abort of a
        /// PersonalizationSaveTripsRequest.
        /// </summary>
        private int _personalizationSaveTripsRequestCount = 0;

        /// <summary>
        /// Receives every forwarded callback. OnAborted clears it once all counted requests are
        /// finished or a PersonalizationBookedTripsRequest is aborted; OnResponseReceived never
        /// clears it.
        /// </summary>
        public IHttpListener AdditionalHttpListener { get; set; }

        /// <summary>
        /// Notified exactly once when a refresh batch completes, then set to null so a later batch
        /// needs a new listener.
        /// </summary>
        private BookedTripsUpdateListener _bookedTripsUpdateListener { get; set; }

        /// <summary>
        /// Private so instances are only obtained through Instance.
        /// </summary>
        private BookingManager()
        {

        }

        /// <summary>
        /// Gets a Singleton instance of the BookingManager.
        /// </summary>
        /// <value>The instance.</value>
        public static BookingManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BookingManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Cancels the reservation specified by the book trip parameter.
        /// For the given boookedTrip a BookingOnDemandCancellationRequest will be started.
        /// </summary>
        /// <param name="bt">BookedTrip object that the user wants to cancel.</param>
        public void CancelReservation(BookedTrip bt, bool deleteBookedTrip)
        {
            // The DeleteBookedTrip flag decides whether OnResponseReceived removes the local trip
            // after the server confirms the cancellation.
            BookingOnDemandCancellationRequest request = new BookingOnDemandCancellationRequest(bt, this)
            {
                DeleteBookedTrip = deleteBookedTrip
            };

            request.Start();
        }

        /// <summary>
        /// Performs a availability request using the BookingOnDemandAvailabilityRequest class to get an updated price for the given trip. 
        /// The given user info values and trips are saved through the BookingOnDemandAvailabilityRequest.
        /// </summary>
        /// <param name="bookingUserInfo">BookingUserInfo object containing the information entered by the user.</param>
        /// <param name="trip">Trip object containing the trip details for the booking.</param>
        /// <param name="line">Line object containing the details for the line of the booking.</param>
        public void CheckAvailability(BookingUserInfo bookingUserInfo, Trip trip, Line line)
        {
            // Kept in a field so the check can be aborted later; its result arrives through the
            // listener callbacks.
            this._availabilityRequest = new BookingOnDemandAvailabilityRequest(trip, line, bookingUserInfo, this);
            this._availabilityRequest.Start();
        }

        /// <summary>
        /// Performs booking request using the BookingOnDemandBookingJourneyRequest class to book the given trip. 
        /// The given user info values and trips are saved through the BookingOnDemandBookingJourneyRequest.
        /// </summary>
        /// <param name="bookingUserInfo">BookingUserInfo object containing the user information entered by the user.</param>
        /// <param name="trip">Trip object containing the trip details for the booking.</param>
        /// <param name="line">Line object containing the details for the line of the booking.</param>
        public void BookingJourneyRequest(BookingUserInfo bookingUserInfo, Trip trip, Line line)
        {
            _bookingJourneyRequest = new BookingOnDemandBookingJourneyRequest(trip, line, bookingUserInfo, this);
            // Counted so that AllBookingRequestsFinished stays false until this request's response
            // or abort brings the count back down.
            _journeyRequestCount++;
            _bookingJourneyRequest.Start();
        }

        /// <summary>
        /// Same as BookingJourneyRequest, but tags the request with a recurring booking id and
        /// title. A non-empty BookingTitle later makes DeleteBookedTripFromServer choose the
        /// recurring delete request.
        /// </summary>
        public void BookingJourneyRequestRecurring(BookingUserInfo bookingUserInfo, Trip trip, Line line, string recurringBookingId, string bookingTitle)
        {
            _bookingJourneyRequest = new BookingOnDemandBookingJourneyRequest(trip, line, bookingUserInfo, this);
            _bookingJourneyRequest.RecurringBookingId = recurringBookingId;
            _bookingJourneyRequest.BookingTitle = bookingTitle;
            _journeyRequestCount++;
            _bookingJourneyRequest.Start();
        }

        /// <summary>
        /// Aborts the current ongoing availability check. 
        /// Fires the OnAborted method in the listeners. Used if user dismisses the page while a availability check is ongoing.
        /// </summary>
        public void AbortAvailabilityCheck()
        {
            // Requires CheckAvailability to have been called before; otherwise the field is null
            // and this throws.
            this._availabilityRequest.Abort();
        }

        /// <summary>
        /// Aborts the current ongoing personalization booked trips request. 
        /// Fires the OnAborted method in the listeners.
        /// </summary>
        public void AbortPersonalizationBookedTripsRequest()
        {
            // Requires an earlier GetBookedTripsOnlineWithLimit call in direct personalization
            // mode, because only that call sets the field.
            this._personalizationBookedTripsRequest.Abort();
        }

        /// <summary>
        /// Gets the booked trip for a given Trip.
        /// </summary>
        /// <returns>The booked trip for trip.</returns>
        /// <param name="trip">Trip.</param>
        public BookedTrip GetBookedTripForTrip(Trip trip)
        {
            // Goes through GetBookedTrips, so the list is loaded, filtered of old trips and sorted
            // first. It returns the first trip whose OriginalTrip equals the given one, and skips
            // trips without an OriginalTrip.
            foreach (BookedTrip bookedTrip in GetBookedTrips())
            {
                if (bookedTrip.OriginalTrip != null && bookedTrip.OriginalTrip.Equals(trip))
                {
                    return bookedTrip;
                }
            }
            return null;
        }


        /// <summary>
        /// Loads lazily from settings, or creates an empty BookingUserInfo when nothing is stored.
        /// Later calls return the cached object without reading settings again.
        /// </summary>
        public BookingUserInfo GetBookingUserInfo()
        {
            if (_bookingUserInfo == null)
            {
                String bookingUserInfoJson = (String)ProfileManager.Instance.GetAppSetting(APP_SETTINGS_BOOKING_USER_INFO, null);
                if (String.IsNullOrEmpty(bookingUserInfoJson)) // If there is no json
                {
                    _bookingUserInfo = new BookingUserInfo();
                }
                else
                {
                    _bookingUserInfo = JsonConvert.DeserializeObject<BookingUserInfo>(bookingUserInfoJson);
                }
            }
            return _bookingUserInfo;
        }

        /// <summary>
        /// Creates a reservation that must be confirmed by the traveller.
        /// </summary>
        /// <param name="bookingUserInfo">BookingUserInfo object containing the user information entered by the user.</param>
        /// <param name="trip">Trip object containing the trip details for the booking.</param>
        /// <param name="line">Line object containing the details for the line of the booking.</param>
        public void ReservateTrip(BookingUserInfo bookingUserInfo, Trip trip, Line line)
        {
            // The response is handled in OnResponseReceived, which saves the trip only when the
            // request produced a BookedTrip. Reservations are not counted by any batch counter.
            BookingOnDemandReservationRequest reservationRequest = new BookingOnDemandReservationRequest(trip, line, bookingUserInfo, this);
            reservationRequest.Start();
        }

        /// <summary>
        /// Balances the same counters as OnResponseReceived, so an aborted request still lets its
        /// batch finish. Aborted refresh requests are not saved, but the list is still delivered to
        /// the listener.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            if (request is BookingOnDemandRefreshRequest)
            {
                _bookingOnDemandRefreshRequestCount--;
                if (_bookingOnDemandRefreshRequestCount == 0)
                {
                    // The last outstanding refresh was aborted, so the batch is closed here.
                    // Unlike the response path, the list is not serialized first.
                    _bookingOnDemandRefreshRequestCount = -1; // -1 means refresh is done

                    if (_bookedTripsUpdateListener != null)
                    {
                        _bookedTripsUpdateListener.OnBookedTripsUpdated(GetBookedTrips());
                        _bookedTripsUpdateListener = null;
                    }
                }

                // An aborted refresh also reduces the recurring count, mirroring what a journey
                // response does.
                if (RecurringTripsCount > 0)
                {
                    RecurringTripsCount--;
                }
            }
            else if (request is BookingOnDemandBookingJourneyRequest)
            {
                _journeyRequestCount--;
            }
            else if (request is BookingOnDemandTransformRequest)
            {
                _transformRequestCount--;
            }
            else if (request is PersonalizationSaveTripsRequest)
            {
                _personalizationSaveTripsRequestCount--;
            }
            else if (request is BookingOnDemandDeleteTripRequest)
            {
                // Aborted delete requests stop here, so AdditionalHttpListener is not told about
                // them.
                return; //Only for error handling, therefore nothing more will be redirected
            }

            if (AdditionalHttpListener != null)
            {
                AdditionalHttpListener.OnAborted(request);
                // Example: a single journey is running with all other counters at 0. Its abort
                // brings _journeyRequestCount to 0, so the listener is notified and then detached.
                if (AllBookingRequestsFinished() || request is PersonalizationBookedTripsRequest)
                {
                    AdditionalHttpListener = null;
                }
            }
        }

        /// <summary>
        /// Pure pass-through; no local state changes on partial content.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
            if (AdditionalHttpListener != null)
            {
                AdditionalHttpListener.OnContentUpdate(request, newParsedObject);
            }
        }

        /// <summary>
        /// Called by a BookingOnDemandRequest to signal that it has completed successfully.
        /// For a reservation or a booking adds the booked trip to the book trip list.
        /// For a refresh updates the matching booked trip and for sync requests updates the sync state of the booked trips.
        /// </summary>
        /// <param name="request">HttpRequest object containing the http response.</param>
        public void OnResponseReceived(HttpRequest request)
        {
            // Dispatches on the concrete request type. Unless a branch returns early, the request
            // is forwarded to AdditionalHttpListener at the end.
            if (request is BookingOnDemandReservationRequest)
            {
                if (((BookingOnDemandReservationRequest)request).BookedTrip != null)
                {
                    SaveBookedTrip(((BookingOnDemandReservationRequest)request).BookedTrip);
                }

            }
            else if (request is BookingOnDemandBookingJourneyRequest)
            {
                // The trip is saved only when one was returned and the reported error is not a
                // known failure code. The counter is decremented either way.
                if (((BookingOnDemandBookingJourneyRequest)request).BookedTrip != null && !BookingErrors.Contains(((BookingOnDemandBookingJourneyRequest)request).BookingError))
                {
                    SaveBookedTrip(((BookingOnDemandBookingJourneyRequest)request).BookedTrip);
                }
                _journeyRequestCount--;

                if (RecurringTripsCount > 0)
                {
                    RecurringTripsCount--;
                }

            }
            else if (request is BookingOnDemandCancellationRequest)
            {
                if (((BookingOnDemandCancellationRequest)request).IsBookedTripCanceled
                    && ((BookingOnDemandCancellationRequest)request).DeleteBookedTrip)
                {
                    // When personalization is on, deletion goes to the server. The listener is
                    // then informed later, through the delete request's own response, instead of
                    // now.
                    this.DeleteBookedTrip(((BookingOnDemandCancellationRequest)request).BookedTrip, AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation);
                    if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation)
                    {
                        return; //to skip OnResponseReceived(request) so that the given HttpListener isn't notified yet.
                    }
                }
            }
            else if (request is BookingOnDemandRefreshRequest)
            {
                // Only a successful refresh replaces the stored trip, but a failed one still
                // counts down the batch.
                if (((BookingOnDemandRefreshRequest)request).IsRefreshSuccessful)
                {
                    RefreshBookedTrips(((BookingOnDemandRefreshRequest)request).BookedTrip);
                }

                _bookingOnDemandRefreshRequestCount--;
                if (_bookingOnDemandRefreshRequestCount == 0)
                {
                    // Persisted once per batch rather than per response. Example: with three
                    // refreshes the counter goes 3, 2, 1, 0, and only at 0 is the list saved and
                    // the listener called.
                    SerializeAndSaveBookedTrips();

                    _bookingOnDemandRefreshRequestCount = -1; // -1 means refresh is done

                    if (_bookedTripsUpdateListener != null)
                    {
                        _bookedTripsUpdateListener.OnBookedTripsUpdated(GetBookedTrips());
                        _bookedTripsUpdateListener = null;
                    }

                }
            }
            else if (request is BookingOnDemandSaveBookedTripRequest)
            {
                // Marks every local trip with the same reservation code as synced, saves the list,
                // and then fetches the online list, which replaces the synced local entries.
                BookedTrip bookedTrip = ((BookingOnDemandSaveBookedTripRequest)request).BookedTrip;

                //Mark the trip as synced
                foreach (BookedTrip currentTrip in _bookedTrips)
                {
                    if (currentTrip.ReservationCode.Equals(bookedTrip.ReservationCode))
                    {
                        currentTrip.IsSynced = true;
                    }
                }
                SerializeAndSaveBookedTrips();

                // Re-sync with the online data
                GetBookedTripsOnline();
            }
            else if (request is BookingOnDemandBookedTripsRequest)
            {
                // The online list replaces every synced local trip; unsynced local trips are kept.
                List<BookedTrip> onlineBookedTrips = ((BookingOnDemandBookedTripsRequest)request).OnlineBookedTrips;
                Instance.UpdateBookedTripsFromOnline(onlineBookedTrips);
            }
            else if (request is BookingOnDemandDeleteTripRequest)
            {
                var bookedTrip = ((BookingOnDemandDeleteTripRequest)request).BookedTrip;
                // The trip leaves the local list only after the server confirms the delete. Until
                // then DeleteBookedTrip has only marked it canceled.
                _bookedTrips.Remove(bookedTrip);
            }
            else if (request is PersonalizationDeleteTripRequest)
            {
                // Same removal as above, for a delete done through the personalization service.
                var bookedTrip = ((PersonalizationDeleteTripRequest)request).BookedTrip;
                _bookedTrips.Remove(bookedTrip);
            }
            else if (request is BookingOnDemandTransformRequest)
            {
                // The transform count drops before SaveTransformedTrip raises the save count.
                // Between the two steps the transform counter can reach 0 while the save counter
                // has not yet been raised, so the order of these two steps matters.
                _transformRequestCount--;
                var transformedData = ((BookingOnDemandTransformRequest)request).TransformedData;
                var bookedTrip = ((BookingOnDemandTransformRequest)request).BookedTrip;
                Instance.SaveTransformedTrip(transformedData, bookedTrip);
                if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation)
                {
                    return; //to skip OnResponseReceived(request) so that the given HttpListener isn't notified yet.
                }
            }
            else if (request is PersonalizationSaveTripsRequest)
            {
                // Same sync marking as the save-booked-trip branch. The online fetch, however,
                // waits until every counted request has finished, so a batch of recurring bookings
                // triggers only one fetch.
                _personalizationSaveTripsRequestCount--;
                BookedTrip bookedTrip = ((PersonalizationSaveTripsRequest)request).BookedTrip;

                //Mark the trip as synced
                foreach (BookedTrip currentTrip in _bookedTrips)
                {
                    if (currentTrip.ReservationCode.Equals(bookedTrip.ReservationCode))
                    {
                        currentTrip.IsSynced = true;
                    }
                }
                SerializeAndSaveBookedTrips();

                // Re-sync with the online data if the journey was the last trip that needed to be saved
                if (AllBookingRequestsFinished())
                {
                    GetBookedTripsOnline();
                }
                // With personalization on, only the recurring booking page is notified of each
                // save; other listeners are not.
                if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation && !(AdditionalHttpListener is BookingOnDemandRecurringBookingPageController))
                {
                    return; //to skip OnResponseReceived(request) so that the given HttpListener isn't notified yet.
                }
            }
            else if (request is PersonalizationBookedTripsRequest)
            {
                // Same replacement of synced trips as for the booking-on-demand booked trips
                // response.
                List<BookedTrip> onlineBookedTrips = ((PersonalizationBookedTripsRequest)request).OnlineBookedTrips;
                Instance.UpdateBookedTripsFromOnline(onlineBookedTrips);
            }

            if (AdditionalHttpListener != null)
            {
                AdditionalHttpListener.OnResponseReceived(request);
            }
        }

        /// <summary>
        /// Refresh, reservation, availability and cancellation requests are not part of this check.
        /// </summary>
        private bool AllBookingRequestsFinished()
        {
            return _journeyRequestCount == 0 && _personalizationSaveTripsRequestCount == 0 && _transformRequestCount == 0 && this.RecurringTripsCount == 0;
        }

        /// <summary>
        /// Replaces the first entry with the same reservation code. If there is no match nothing
        /// changes, and the change is not persisted here.
        /// </summary>
        private void RefreshBookedTrips(BookedTrip refreshedBookedTrip)
        {
            for (int i = 0; i < _bookedTrips.Count; i++)
            {
                if (_bookedTrips[i].ReservationCode.Equals(refreshedBookedTrip.ReservationCode))
                {
                    _bookedTrips[i] = refreshedBookedTrip;
                    break;
                }
            }
        }

        /// <summary>
        /// Uses the profile's access token, so a profile with a token is required. The count is
        /// raised before Start, keeping AllBookingRequestsFinished false while the save is pending.
        /// </summary>
        public void SaveTransformedTrip(String transformedData, BookedTrip bookedTrip)
        {
            _personalizationSaveTripsRequestCount++;
            PersonalizationSaveTripsRequest request = new PersonalizationSaveTripsRequest(
                bookedTrip,
                transformedData,
                EvletroProfileManager.Instance.GetEvletroProfile().AccessToken.Token,
                this);
            request.Start();
        }

        /// <summary>
        /// Add the given booked trip object to the booked trip list and then serializes the list and saves it to the app settings.
        /// </summary>
        /// <param name="bookedTrip">BookedTrip bookedTrip to be saved.</param>
        public void SaveBookedTrip(BookedTrip bookedTrip)
        {
            // Loads the persisted list first so the new trip is added to it rather than replacing
            // it.
            if (_bookedTrips == null)
            {
                DeserializeBookedTrips();
            }
            // Inserted at the front; GetBookedTrips later sorts the list by planned departure.
            _bookedTrips.Insert(0, bookedTrip);
            SerializeAndSaveBookedTrips();
            // The user info from this booking becomes the stored default for the next one.
            SaveBookingUserInfo(bookedTrip.BookingUserInfo);

            // With personalization off, the trip stays unsynced locally and is never pushed.
            if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation)
            {
                SyncNewBookedTrip(bookedTrip);
            }
        }

        private void SyncNewBookedTrip(BookedTrip bookedTrip)
        {
            // Direct personalization uses a transform request followed by a personalization save;
            // otherwise a single save request is sent.
            if (Com.Evletro.Common.Util.AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_DirectPersonalization)
            {
                _transformRequestCount++;
                var transformRequest = new BookingOnDemandTransformRequest(bookedTrip, this);
                transformRequest.Start();
            }
            else
            {
                this._saveBookedTripRequest = new BookingOnDemandSaveBookedTripRequest(bookedTrip, EvletroProfileManager.Instance.GetEvletroProfile().AccessToken.Token, this);
                this._saveBookedTripRequest.Start();
            }
        }

        /// <summary>
        /// Starts one uncounted save request for each unsynced trip, and each response triggers an
        /// online fetch. Does nothing if the list has not been loaded yet.
        /// </summary>
        public void SyncBookedTrips()
        {
            if (this._bookedTrips != null)
            {
                foreach (BookedTrip bookedTrip in this._bookedTrips)
                {
                    if (!bookedTrip.IsSynced)
                    {
                        this._saveBookedTripRequest = new BookingOnDemandSaveBookedTripRequest(bookedTrip, EvletroProfileManager.Instance.GetEvletroProfile().AccessToken.Token, this);
                        this._saveBookedTripRequest.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Returns false when the list has not been loaded, even if the stored JSON contains
        /// unsynced trips.
        /// </summary>
        public bool TripsNotSynced()
        {
            if (this._bookedTrips != null)
            {
                foreach (BookedTrip bookedTrip in this._bookedTrips)
                {
                    if (!bookedTrip.IsSynced)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Serializes the given booking user info object and saves it to the app settings.
        /// </summary>
        /// <param name="bookingUserInfo">BookingUserInfo which is to be saved.</param>
        public void SaveBookingUserInfo(BookingUserInfo bookingUserInfo)
        {
            // Replaces the cache so GetBookingUserInfo returns this object without reading
            // settings.
            _bookingUserInfo = bookingUserInfo;
            String bookingUserInfoJson = JsonConvert.SerializeObject(bookingUserInfo);
            ProfileManager.Instance.AddAppSetting(APP_SETTINGS_BOOKING_USER_INFO, bookingUserInfoJson);
        }

        /// <summary>
        /// Marks the trip canceled and saves first. With server deletion the trip stays in the list
        /// until the delete response removes it. Without it, the trip is removed from memory only,
        /// so the stored JSON keeps it flagged canceled until the next save.
        /// </summary>
        public void DeleteBookedTrip(BookedTrip bookedTrip, bool deleteFromServer)
        {
            bookedTrip.IsCanceled = true;
            SerializeAndSaveBookedTrips();
            if (deleteFromServer)
            {
                DeleteBookedTripFromServer(bookedTrip);
            }
            else
            {
                _bookedTrips.Remove(bookedTrip);
            }
        }

        /// <summary>
        /// Chooses the delete request. In direct personalization mode, a non-empty BookingTitle
        /// means a recurring delete by RecurringBookingId, and an empty one a single-trip delete.
        /// Otherwise the booking-on-demand delete is used. A profile access token is required.
        /// </summary>
        private void DeleteBookedTripFromServer(BookedTrip bookedTrip)
        {
            var accessToken = EvletroProfileManager.Instance.GetEvletroProfile().AccessToken;
            if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_DirectPersonalization)
            {
                if (!String.IsNullOrEmpty(bookedTrip.BookingTitle))
                {
                    var bookingOnDemandDeleteRecurringTripRequest =
                        new PersonalizationDeleteRecurringTripRequest(bookedTrip.RecurringBookingId,
                            accessToken.Token, accessToken.TokenType, this);
                    bookingOnDemandDeleteRecurringTripRequest.Start();
                }
                else
                {
                    var bookingOnDemandDeleteTripRequest = new PersonalizationDeleteTripRequest(bookedTrip,
                        accessToken.Token, accessToken.TokenType, this);
                    bookingOnDemandDeleteTripRequest.Start();
                }
            }
            else
            {
                var bookingOnDemandDeleteTripRequest = new BookingOnDemandDeleteTripRequest(bookedTrip, accessToken.Token,
                    accessToken.TokenType, this);
                bookingOnDemandDeleteTripRequest.Start();
            }
        }

        /// <summary>
        /// Deletes all saved booked trips.
        /// </summary>
        public void ClearBookedTrips()
        {
            // Loads the list first so Clear has a list to act on. The setting is removed rather
            // than saved as empty, so a later load yields a new empty list.
            if (_bookedTrips == null)
            {
                DeserializeBookedTrips();
            }
            _bookedTrips.Clear();
            ProfileManager.Instance.RemoveAppSetting(APP_SETTINGS_BOOKED_TRIPS_LIST);
        }

        /// <summary>
        /// Iterates _bookedTrips directly, so the list must already be loaded, and reservationCode
        /// must not be null.
        /// </summary>
        internal BookedTrip GetBookedTripFromReservationCode(string reservationCode)
        {
            foreach (BookedTrip bookedTrip in _bookedTrips)
            {
                if (reservationCode.Equals(bookedTrip.ReservationCode))
                {
                    return bookedTrip;
                }
            }
            return null;
        }

        private void DeserializeBookedTrips()
        {
            // A missing or empty setting gives an empty list; otherwise the stored JSON array is
            // parsed.
            String bookTripJson = (String)ProfileManager.Instance.GetAppSetting(APP_SETTINGS_BOOKED_TRIPS_LIST, null);
            if (String.IsNullOrEmpty(bookTripJson)) // If there is no json
            {
                _bookedTrips = new List<BookedTrip>();
            }
            else
            {
                _bookedTrips = JsonConvert.DeserializeObject<List<BookedTrip>>(bookTripJson);
            }
        }

        private void SerializeAndSaveBookedTrips()
        {
            // Overwrites the stored JSON with the whole current list each time.
            String bookTripJson = JsonConvert.SerializeObject(_bookedTrips);
            ProfileManager.Instance.AddAppSetting(APP_SETTINGS_BOOKED_TRIPS_LIST, bookTripJson);
        }

        /// <summary>
        /// Returns the booked trip list.
        /// </summary>
        /// <returns>List of booked trips.</returns>
        public List<BookedTrip> GetBookedTrips()
        {
            // Every call loads if needed, drops old trips and re-sorts. The live list is returned,
            // so callers' changes affect the stored state.
            if (_bookedTrips == null)
            {
                DeserializeBookedTrips();
            }
            FilterOldBookedTrips();
            return _bookedTrips;
        }

        public void GetBookedTripsOnline()
        {
            // No request is sent without an access token. The result arrives in OnResponseReceived
            // and goes through UpdateBookedTripsFromOnline.
            var accessToken = EvletroProfileManager.Instance.GetEvletroProfile().AccessToken;
            if (accessToken != null)
            {
                if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_DirectPersonalization)
                {
                    var bookedTripsRequest = new PersonalizationBookedTripsRequest(accessToken.Token,
                        accessToken.TokenType, this);
                    bookedTripsRequest.Start();
                }
                else
                {
                    var bookedTripsRequest = new BookingOnDemandBookedTripsRequest(accessToken.Token,
                        accessToken.TokenType, this);
                    bookedTripsRequest.Start();
                }
            }
        }

        /// <summary>
        /// skipTrips is passed on only in direct personalization mode; the other mode fetches the
        /// same as GetBookedTripsOnline. Only the personalization request is kept for aborting.
        /// </summary>
        public void GetBookedTripsOnlineWithLimit(int skipTrips)
        {
            var accessToken = EvletroProfileManager.Instance.GetEvletroProfile().AccessToken;
            if (accessToken != null)
            {
                if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_DirectPersonalization)
                {
                    _personalizationBookedTripsRequest = new PersonalizationBookedTripsRequest(accessToken.Token,
                        accessToken.TokenType, this, skipTrips);
                    _personalizationBookedTripsRequest.Start();
                }
                else
                {
                    var bookedTripsRequest = new BookingOnDemandBookedTripsRequest(accessToken.Token,
                        accessToken.TokenType, this);
                    bookedTripsRequest.Start();
                }
            }
        }

        private void FilterOldBookedTrips()
        {
            // Removals happen on a copy so that the loop over _bookedTrips is not disturbed.
            List<BookedTrip> tempList = new List<BookedTrip>(_bookedTrips);
            bool removed = false;

            // remove all old trips from the list
            for (int i = 0; i < _bookedTrips.Count; i++)
            {
                BookedTrip bookedTrip = _bookedTrips[i];

                // 3600000 = 1 hour
                if ((DateTimeHelper.Now() - bookedTrip.OriginalTrip.PlannedArrivalStamp) > 3600000)
                {
                    tempList.Remove(bookedTrip);
                    removed = true;
                }
            }
            // The list is persisted only if something was actually removed.
            if (removed)
            {
                _bookedTrips = tempList;

                // save the changed list to persistence
                SerializeAndSaveBookedTrips();
            }

            // always sort regarding to the given start time
            _bookedTrips.Sort((x, y) => x.OriginalTrip.PlannedDepartureStamp.CompareTo(y.OriginalTrip.PlannedDepartureStamp));
        }

        /// <summary>
        /// Refreshs the booked trips. 
        /// If the refresh time frame is 0 or less the API gets called for every saved booked trip
        /// otherwise the API is only called if the scheduled departure time of a booked trip 
        /// is at most n minutes after the current time (n = BookingOnDemand_RefreshTimeFrameInMinutes)
        /// </summary>
        public void RefreshBookedTrips(BookedTripsUpdateListener listener)
        {
            // The listener is kept until the batch completes. Setting the counter to 0 marks the
            // refresh as in progress.
            _bookedTripsUpdateListener = listener;
            _bookingOnDemandRefreshRequestCount = 0;
            if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_RefreshTimeFrameInMinutes <= 0)
            {
                // Uses _bookedTrips directly, so the list must be loaded. Old trips are not
                // filtered out before refreshing.
                _bookingOnDemandRefreshRequestCount = _bookedTrips.Count;
                foreach (BookedTrip bookedTrip in _bookedTrips)
                {
                    BookingOnDemandRefreshRequest request = new BookingOnDemandRefreshRequest(bookedTrip, this);
                    request.Start();
                }
            }
            else
            {
                foreach (BookedTrip bookedTrip in _bookedTrips)
                {
                    // Example with a 30 minute frame: a departure 20 minutes away gives 20 <= 30
                    // and is refreshed; one 45 minutes away is skipped. Already departed trips
                    // give a negative value and are refreshed.
                    TimeSpan difference = DateTimeHelper.GetDateTime(bookedTrip.OriginalTrip.PlannedDepartureStamp) - DateTime.Now;
                    if (difference.TotalMinutes <=
                        AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_RefreshTimeFrameInMinutes)
                    {
                        _bookingOnDemandRefreshRequestCount++;
                        BookingOnDemandRefreshRequest request = new BookingOnDemandRefreshRequest(bookedTrip, this);
                        request.Start();
                    }
                }
            }
            // No trip qualified, so the listener gets the current list immediately instead of
            // waiting for responses.
            if (_bookingOnDemandRefreshRequestCount == 0)
            {
                _bookingOnDemandRefreshRequestCount = -1; // -1 means refresh is done

                if (_bookedTripsUpdateListener != null)
                {
                    _bookedTripsUpdateListener.OnBookedTripsUpdated(GetBookedTrips());
                    _bookedTripsUpdateListener = null;
                }
            }
        }

        /// <summary>
        /// The result is the unsynced local trips first, followed by all online trips. Synced local
        /// trips are dropped because their online copies replace them. onlineBookedTrips must not
        /// be null.
        /// </summary>
        public void UpdateBookedTripsFromOnline(List<BookedTrip> onlineBookedTrips)
        {
            List<BookedTrip> allBookedTrips = GetBookedTrips();
            List<BookedTrip> notSyncedTrips = new List<BookedTrip>();
            foreach (var bookedTrip in allBookedTrips)
            {
                if (!bookedTrip.IsSynced)
                {
                    notSyncedTrips.Add(bookedTrip);
                }
            }
            foreach (BookedTrip onlineTrip in onlineBookedTrips)
            {
                notSyncedTrips.Add(onlineTrip);
            }
            _bookedTrips = notSyncedTrips;
            this.SerializeAndSaveBookedTrips();
        }

        /// <summary>
        /// Copies the fields in place, so any code holding the original Odv objects sees the new
        /// values.
        /// </summary>
        protected void UpdateBookedOdv(Odv odvToBeUpdated, Odv odvWithNewData)
        {
            odvToBeUpdated.Name = odvWithNewData.Name;
            odvToBeUpdated.Id = odvWithNewData.Id;
            odvToBeUpdated.CoordX = odvWithNewData.CoordX;
            odvToBeUpdated.CoordY = odvWithNewData.CoordY;
            odvToBeUpdated.PlannedTime = odvWithNewData.PlannedTime;
            odvToBeUpdated.RealTime = odvWithNewData.RealTime;
        }

        /// <summary>
        /// Each received partial trip updates every non-walking leg of the trip with the same
        /// EfaLineID. A null or empty list leaves the trip unchanged.
        /// </summary>
        public void UpdateBookedTrip(Trip trip, List<PartialTrip> list)
        {
            if (list != null && list.Count > 0)
            {
                foreach (PartialTrip partialTrip in list)
                {
                    for (int pos = 0; pos < trip.PartialTripCount; pos++)
                    {
                        var currentTrip = trip.GetPartialTripAt(pos);
                        if (!currentTrip.IsIndividualTransport)
                        {
                            if (currentTrip != null && currentTrip.Line.EfaLineID.Equals(partialTrip.Line.EfaLineID))
                            {
                                // The old planned times are captured before overwriting, so the
                                // walk shift below can be measured against them.
                                var origPartTime = currentTrip.Origin.PlannedTime;
                                var destPartTime = currentTrip.Destination.PlannedTime;

                                UpdateBookedOdv(currentTrip.Origin, partialTrip.Origin);
                                UpdateBookedOdv(currentTrip.Destination, partialTrip.Destination);
                                if (partialTrip.Line != null && partialTrip.Line.Name != null)
                                {
                                    currentTrip.Line.Name = partialTrip.Line.Name;
                                };
                                // Leg 1 may follow an access walk at leg 0.
                                if (pos == 1)
                                {/* First is always no private transport */
                                    var previousTrip = trip.GetPartialTripAt(pos - 1);
                                    if (previousTrip.IsIndividualTransport && origPartTime != currentTrip.Origin.RealTime)
                                    {
                                        // Shift origin and destination for access walk calculated in millis
                                        long shift = currentTrip.Origin.RealTime - origPartTime;
                                        previousTrip.Origin.PlannedTime += shift;
                                        previousTrip.Origin.RealTime = previousTrip.Origin.PlannedTime;
                                        previousTrip.Destination.PlannedTime += shift;
                                        previousTrip.Destination.RealTime = previousTrip.Destination.PlannedTime;
                                    }
                                }

                                // The second-to-last leg may be followed by an egress walk.
                                if (pos == trip.PartialTripCount - 2)
                                {/* Last is always no private transport */
                                    var nextTrip = trip.GetPartialTripAt(pos + 1);
                                    if (nextTrip.IsIndividualTransport && destPartTime != currentTrip.Destination.RealTime)
                                    {
                                        // Shift origin and destination for egress walk calculated in millis
                                        long shift = currentTrip.Destination.RealTime - destPartTime;
                                        nextTrip.Origin.PlannedTime += shift;
                                        nextTrip.Origin.RealTime = nextTrip.Origin.PlannedTime;
                                        nextTrip.Destination.PlannedTime += shift;
                                        nextTrip.Destination.RealTime = nextTrip.Destination.PlannedTime;
                                    }
                                }

                                // Update BookedInformations 
                                foreach (System.Collections.Generic.KeyValuePair<string, string> entry in partialTrip.GenericAttributes)
                                {
                                    if (currentTrip.GenericAttributes.ContainsKey(entry.Key))
                                    {
                                        currentTrip.GenericAttributes.Remove(entry.Key);
                                    }
                                    currentTrip.GenericAttributes.Add(entry.Key, entry.Value);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
