/*
 * Keeps a bindable list of booked-trip view models built from the trips BookingManager stores, and
 * reloads it in response to HTTP callbacks. Public methods start requests for online booked trips,
 * paged fetches, token checks, profile loads and recurring-booking cancellations, first
 * registering this controller as AdditionalHttpListener on BookingManager or
 * EvletroProfileManager. OnResponseReceived and OnAborted then sync and rebuild the list through
 * InitBookedTrips, or fetch it again after a deletion or cancellation. Rebuilds and collection
 * changes go to ControllerListener as UPDATE_BOOKED_TRIPS, and profile and logout events go to it
 * as REFRESH. Most of these paths call ControllerListener without a null check, so it needs to be
 * assigned before requests start.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using System.Collections.ObjectModel;
using Evletro.Companion.ViewModels.Booking;
using Evletro.Companion.Booking;
using Xamarin.Forms;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Commands;
using Evletro.Companion.EvletroProfile;
using System.Collections.Specialized;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Efa.Http.BookingOnDemand;
using Evletro.Companion.EvletroProfile.Http;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Companion.Controller.Page
{

    /// <summary>
    /// Handles evletro connect booking on demand trip inventory management.
    /// </summary>
    public class BookingOnDemandPageController : PageController, ViewModelListener, BookedTripsUpdateListener, IHttpListener
    {
        /// <summary>
        /// Gets the booked trips.
        /// </summary>
        /// <value>The booked trips.</value>
        public ObservableCollection<BookedTripViewModel> BookedTrips { get; private set; }

        /// <summary>
        /// Command is fired whenever a booked trip is selected.
        /// Command passes the affected <see cref="BookedTripViewModel">BookedTripViewModel</see> to it's handler.
        /// </summary>
        /// <value>The booked trip click command.</value>
        public Command<BookedTripViewModel> BookedTripClickCommand { get; set; }

        private String _bookingdIdToCancel;

        /// <summary>
        /// Running count of trips asked for by GetSyncedBookedTripWithLimit, which adds the
        /// configured pagination count before each request. With a count of 10, three calls request
        /// 10, 20 and 30 trips. ResetTripCount sets it back to zero.
        /// </summary>
        public int TripLimit;

        //////////////////////////////////
        // Lifecylce methods below

        /// <summary>
        /// Creates a new instance of the controller.
        /// </summary>
        public BookingOnDemandPageController()
        {

            // instantiate collections
            BookedTrips = new ObservableCollection<BookedTripViewModel>();

            // instantiate the click command so the respective callback instance is cached
            BookedTripClickCommand = new Command<BookedTripViewModel>((BookedTripViewModel viewModel) =>
            {
                // The view model handles its own click, and the controller does nothing else here.
                viewModel.HandleViewClick();
            });
        }

        public override void Pause()
        {
            // not in use in connect
        }

        public override void Resume()
        {
          // not in use in connect
        }

        public override void TearDown()
        {
            // not in use in connect

        }

        /// <summary>
        /// Receives commands from the trip view models, which InitBookedTrips creates with this
        /// controller as their listener. The two checks are independent. ITEM_SELECTED is passed on
        /// only when a ControllerListener is set.
        /// </summary>
        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                if(ControllerListener != null)
                {
                    ControllerListener.OnCommandTriggered(this, cmd);
                }

            }

            if (cmd.CommandAction.Equals(EvletroCommandAction.CANCEL_RECURRING_BOOKING_BUTTON_CLICKED))
            {
                ShowPleaseWait();
                // The listener is registered before the id check, so it stays registered even when
                // the method returns early.
                BookingManager.Instance.AdditionalHttpListener = this;
                // start cancellation request
                BookedTrip trip = (BookedTrip) cmd.GetParameter(EvletroCommandParameter.BOOKED_TRIP);
                // A trip without a recurring booking id cannot be cancelled this way. The
                // indicator is hidden here so it does not stay on screen.
                if (string.IsNullOrEmpty(trip.RecurringBookingId))
                {
                    HidePleaseWait();
                    return;
                }
                // The outcome comes back through OnResponseReceived or OnAborted, and both reload
                // the list after a cancellation or deletion.
                StartCancelationRequest(trip);
            }
        }

        private void StartCancelationRequest(BookedTrip bookedTrip)
        {
            if (!string.IsNullOrEmpty(bookedTrip.RecurringBookingId))
            {
                BookingManager.Instance.AdditionalHttpListener = this;
                BookingManager.Instance.CancelReservation(bookedTrip, true);
            }
        }

        /// <summary>
        /// Matches incoming trips to existing view models by reservation code. Because of the
        /// break, only the first match is applied. View models with no match keep their old data,
        /// and trips with no view model are not added. InitBookedTrips passes this controller to
        /// RefreshBookedTrips as the update listener.
        /// </summary>
        public void OnBookedTripsUpdated(List<BookedTrip> bookedTrips)
        {
            // more recent data found, update local values
            foreach (BookedTripViewModel viewModel in BookedTrips)
            {

                foreach (BookedTrip bookedTrip in bookedTrips)
                {
                    // find trip info that matches the reservation code
                    if (bookedTrip.ReservationCode.Equals(viewModel.BookedTrip.ReservationCode))
                    {
                        viewModel.UpdateBookedTrip(bookedTrip);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Each request type is checked separately, and each branch hides the waiting indicator
        /// that the request start showed.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            if (request is EvletroProfilePersonalDataRequest)
            {
                HidePleaseWait();
                EvletroProfileManager.Instance.AdditionalHttpListener = null;
            }
            if (request is EvletroProfileTokenValidityRequest)
            {
                HidePleaseWait();
                // A 401 from the token check asks the page to refresh.
                if (request.HttpStatusCode == 401)
                {
                    EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.REFRESH);
                    ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            // Even when fetching booked trips fails, the list is synced and rebuilt from the trips
            // already stored.
            if (request is BookingOnDemandBookedTripsRequest)
            {
                HidePleaseWait();
                BookingManager.Instance.SyncBookedTrips();
                InitBookedTrips();
            }
            // After a failed deletion or cancellation, the list is reloaded online when
            // personalisation is enabled, and from the device otherwise.
            if (request is PersonalizationDeleteTripRequest || request is BookingOnDemandCancellationRequest || request is PersonalizationDeleteRecurringTripRequest)
            {
                HidePleaseWait();
                if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation)
                {
                    GetSyncedBookedTrips();
                }
                else
                {
                    GetBookedTripsOnDevice();
                }
            }
        }

        public void OnContentUpdate(HttpRequest request, Object newParsedObject)
        {

        }

        /// <summary>
        /// A successful token validity request has no branch here, so only an abort or 401 leads to
        /// action.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            if (request is EvletroProfilePersonalDataRequest)
            {
                // The profile listener is cleared so that later profile requests do not call back
                // into this controller.
                EvletroProfileManager.Instance.AdditionalHttpListener = null;
                ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.REFRESH));
                HidePleaseWait();
            }
            // The waiting indicator is hidden inside InitBookedTrips.
            if (request is BookingOnDemandBookedTripsRequest)
            {
                BookingManager.Instance.SyncBookedTrips();
                InitBookedTrips();
            }
            if (request is PersonalizationBookedTripsRequest)
            {
                BookingManager.Instance.SyncBookedTrips();
                InitBookedTrips();
            }
            // Personalization delete and booking cancellation responses reload the list here.
            if (request is PersonalizationDeleteTripRequest || request is BookingOnDemandCancellationRequest || request is PersonalizationDeleteRecurringTripRequest)
            {
                HidePleaseWait();
                if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation)
                {

                    GetSyncedBookedTrips();
                }
                else
                {
                    GetBookedTripsOnDevice();
                }
            }
        }

        /// <summary>
        /// Clears only the trips stored in BookingManager. The BookedTrips collection keeps its
        /// view models until the next InitBookedTrips.
        /// </summary>
        public void ClearBookedTripes()
        {
            BookingManager.Instance.ClearBookedTrips();
        }

        /// <summary>
        /// The waiting indicator appears only when an access token exists, but the request is sent
        /// either way.
        /// </summary>
        public void GetSyncedBookedTrips()
        {
            if (EvletroProfileManager.Instance.GetEvletroProfile().AccessToken != null)
            {
                ShowPleaseWait();
            }
            BookingManager.Instance.AdditionalHttpListener = this;
            BookingManager.Instance.GetBookedTripsOnline();
        }

        public void GetSyncedBookedTripWithLimit()
        {
            if (EvletroProfileManager.Instance.GetEvletroProfile().AccessToken != null)
            {
                // The delegate runs when the waiting indicator is cancelled. It aborts the pending
                // request only when single-step booking is configured.
                ShowPleaseWait(delegate (object sender)
                {
                    if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_SingleStepBooking)
                {
                    BookingManager.Instance.AbortPersonalizationBookedTripsRequest();
                }
                });
            }
            BookingManager.Instance.AdditionalHttpListener = this;
            // The limit grows before the request, so the first call after a reset already asks for
            // one page.
            TripLimit = TripLimit + AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_Pagination_Count;
            BookingManager.Instance.GetBookedTripsOnlineWithLimit(TripLimit);
        }

        /// <summary>
        /// Rebuilds the list from stored trips without any network request.
        /// </summary>
        public void GetBookedTripsOnDevice()
        {
            InitBookedTrips();
        }

        public bool TripsNotSynced()
        {
            return BookingManager.Instance.TripsNotSynced();
        }

        public void InitBookedTrips()
        {
            // Runs on the main thread because it touches the bound collection and the waiting
            // indicator.
            MainThreadHelper.InvokeOnMainThread(delegate
            {
                HidePleaseWait();
                BookedTrips.CollectionChanged -= BookedTrips_CollectionChanged;
                // The collection is replaced instead of cleared, and the handler moves to the new
                // instance so the old one stops reporting. An explicit UPDATE_BOOKED_TRIPS follows
                // for the empty list, then each Add raises another, so three trips give four
                // notifications.
                BookedTrips = new ObservableCollection<BookedTripViewModel>();
                BookedTrips.CollectionChanged += BookedTrips_CollectionChanged;
                ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.UPDATE_BOOKED_TRIPS));


                List<BookedTrip> trips = BookingManager.Instance.GetBookedTrips();
                foreach (BookedTrip bTrip in trips)
                {
                    BookedTrips.Add(BookedTripViewModel.CreateInstance(bTrip, this));
                }
                if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_UseRefreshRequest)
                {
                    // When enabled, newer data reaches OnBookedTripsUpdated through this
                    // controller.
                    BookingManager.Instance.RefreshBookedTrips(this);
                }
            });
        }

        private void BookedTrips_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.UPDATE_BOOKED_TRIPS));
        }

        /// <summary>
        /// Checks the validity of the stored access token.
        /// </summary>
        public void CheckValidity()
        {
            // Nothing is sent without a stored token. A 401 result is handled in OnAborted.
            if (EvletroProfileManager.Instance.GetEvletroProfile().AccessToken != null)
            {
                EvletroProfileManager.Instance.AdditionalHttpListener = this;
                EvletroProfileManager.Instance.CheckTokenValidity(EvletroProfileManager.Instance.GetEvletroProfile().AccessToken);
            }
        }

        public void GetProfile(AccessToken token)
        {
            EvletroProfileManager.Instance.AdditionalHttpListener = this;
            EvletroProfileManager.Instance.RequestUserData(token);
            // The handler is added after the request starts and is never removed. Once a profile
            // loads, it fetches booked trips on the main thread.
            EvletroProfileManager.Instance.OnProfileLoaded += (object sender, EventArgs e) =>
            {
                Device.BeginInvokeOnMainThread(()=>
                {
                    GetSyncedBookedTrips();
                });
            };
        }

        public void ResetTripCount()
        {
            // When pagination is disabled, TripLimit is left unchanged.
            if(AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_UsePagination)
            {
                TripLimit = 0;
            }
        }

        public void HandleLogoutButtonActions(string action)
        {
            // The chosen action is compared with the localized "Retry" label. Any other action
            // logs the user out.
            if (action.Equals(I18n.Get("Retry")))
            {
                BookingManager.Instance.SyncBookedTrips();
            }
            else
            {
                Logout();
            }
        }

        public void Logout()

        {
            // The local profile is removed, then stored trips are cleared, then the page is told
            // to refresh.
            EvletroProfileManager.Instance.DeleteProfileLocally();
            ClearBookedTripes();
            ControllerListener.OnCommandTriggered(this, new EvletroCommand(EvletroCommandAction.REFRESH));
        }
    }
}
