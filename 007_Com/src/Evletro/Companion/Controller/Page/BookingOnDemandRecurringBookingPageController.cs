/*
 * Books a series of copies of an already booked trip, one for each selected weekday between
 * FromDate and UntilDate, by sending booking requests one after another. Callers add days with
 * AddDayToBook and set FromDate and UntilDate before calling BookRecurringTrips. That method shows
 * a wait dialog, registers this controller as BookingManager's additional HTTP listener and builds
 * the copies, each with every stop time moved by a per-date offset. In single-step mode with at
 * least one copy, it starts the run at index 0. A PersonalizationSaveTripsRequest response or a
 * TRIP_NOT_FOUND booking error sends the next copy, and running past the list sends
 * RECURRINGBOOKING_FINSHED to the controller listener.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.BookingOnDemand;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Util;
using Evletro.Companion.Booking;
using Evletro.Companion.ViewModels.Booking;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Util.Helpers;

namespace Evletro.Companion.Controller.Page
{
    public class BookingOnDemandRecurringBookingPageController : PageController, ViewModelListener, IHttpListener
    {
        public BookedTripViewModel BookedTripViewModel;
        private List<int> _selectedDays;

        public DateTime FromDate;
        public DateTime UntilDate;
        List<Trip> _recurringTripsToBook;

        /// <summary>
        /// Is -1 while no run is active; otherwise it is the index of the next copy to send,
        /// advanced right after each request goes out.
        /// </summary>
        private int _tripsToBookIndex = -1;
        string _bookingTitle;

        public BookingOnDemandRecurringBookingPageController(BookedTrip bookedTrip) 
        {
            this.BookedTripViewModel = new BookedTripViewModel(bookedTrip, this);
        }

        public void OnAborted(HttpRequest request)
        {
            // An aborted booking step continues with the trip the index already points at; if it
            // was -1 (no run active) it stays -1 and only hides the wait dialog.
            if (request is BookingOnDemandBookingJourneyRequest ||
                request is PersonalizationSaveTripsRequest ||
                request is BookingOnDemandTransformRequest ||
                request is PersonalizationBookedTripsRequest)
            {
                if (_tripsToBookIndex > 0)
                {
                    // The index was already advanced when the aborted request was sent, so the
                    // aborted copy itself is not resent.
                    StartNextBookingRequest();
                }
                else
                {
                    HidePleaseWait();
                    _tripsToBookIndex = -1;
                }
            }
        }

        public void OnCommandTriggered(ViewModel source, EvletroCommand cmd)
        {
        }

        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
        }

        public void OnResponseReceived(HttpRequest request)
        {
            if (request is BookingOnDemandBookingJourneyRequest)
            {
                // Other booking-journey outcomes do not move the run on from here; the run
                // continues when the PersonalizationSaveTripsRequest response arrives.
                if (((BookingOnDemandBookingJourneyRequest)request).BookingError == "TRIP_NOT_FOUND")
                {
                    StartNextBookingRequest();
                }
            } else if (request is PersonalizationSaveTripsRequest)
            {
                StartNextBookingRequest();
            }
        }

        /// <summary>
        /// Sends the copy at the current index, or ends the run once the index is past the end of
        /// the list or meets a null entry. A null entry ends the run even if later copies follow
        /// it.
        /// </summary>
        private void StartNextBookingRequest()
        {
            // With no run active, responses from other BookingManager traffic that reach this
            // listener are ignored.
            if (_tripsToBookIndex < 0)
            {
                return;
            }
            if (_recurringTripsToBook != null && _recurringTripsToBook.Count > _tripsToBookIndex && _recurringTripsToBook[_tripsToBookIndex] != null)
            {
                Trip nextTripToBook = _recurringTripsToBook[_tripsToBookIndex];
                BookingManager.Instance.BookingJourneyRequestRecurring(this.BookedTripViewModel.BookedTrip.BookingUserInfo,
                                                                       nextTripToBook,
                                                                       this.BookedTripViewModel.FirstPTLine,
                                                                       this.BookedTripViewModel.RecurringBookingId,
                                                                       _bookingTitle);
                // Example with 3 copies: the sends leave the index at 1, 2 and 3. The next call
                // finds that Count 3 is not greater than 3 and finishes the run.
                _tripsToBookIndex++;
            } else
            {
                HidePleaseWait();
                // Resetting to -1 makes late responses or aborts do nothing.
                _tripsToBookIndex = -1;
                if (this.ControllerListener != null)
                {
                    EvletroCommand planFinishedCmd = new EvletroCommand(EvletroCommandAction.RECURRINGBOOKING_FINSHED);
                    this.ControllerListener.OnCommandTriggered(this, planFinishedCmd);
                }
            }
        }


        public override void Pause()
        {}

        public override void Resume()
        {}

        public override void TearDown()
        {}

        /// <summary>
        /// Outside single-step mode the copies are computed but no booking request is sent. In that
        /// mode only, cancelling the wait dialog aborts the availability check.
        /// </summary>
        public void BookRecurringTrips(string title) {
            this.ShowPleaseWait(delegate (object sender) {
                if (!AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_SingleStepBooking)
                {
                    BookingManager.Instance.AbortAvailabilityCheck();
                }
            });

            BookingManager.Instance.AdditionalHttpListener = this;
            // The list is recreated so that a repeated call does not append to the copies from an
            // earlier run.
            _recurringTripsToBook = new List<Trip>();
            CalcuateTripsToBook();
            if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_SingleStepBooking && _recurringTripsToBook.Count > 0)
            {
                _tripsToBookIndex = 0;
                _bookingTitle = title;
                BookingManager.Instance.RecurringTripsCount = _recurringTripsToBook.Count;
                StartNextBookingRequest();
            }
        }

        /// <summary>
        /// Days use 1 for Monday up to 7 for Sunday, as CalcuateDatesToBook checks them. The list
        /// stays null until the first add, which AreDateSettingsValid reports as no days selected.
        /// Duplicates are kept.
        /// </summary>
        public void AddDayToBook(int day) {
            if (_selectedDays == null)
            {
                _selectedDays = new List<int>();
            }

            _selectedDays.Add(day);
        }

        public void RemoveDayToBook(int day)
        {
            // List.Remove drops only one occurrence, so a day added twice stays selected after one
            // removal.
            _selectedDays.Remove(day);
        }

        /// <summary>
        /// For each millisecond offset, copies the original trip and rebuilds its partial-trip list
        /// from copies of the original partial trips. The planned and real origin and destination
        /// times of each copy are shifted by that offset.
        /// </summary>
        private void CalcuateTripsToBook() {
            List<long> datesToBook = CalcuateDatesToBook();
            foreach(long newTimeStamp in datesToBook)
            {
                if (_recurringTripsToBook == null)
                {
                    _recurringTripsToBook = new List<Trip>();
                }

                Trip newTrip = this.BookedTripViewModel.BookedTrip.OriginalTrip.Copy();
                newTrip.PartialTrips = new List<PartialTrip>();
                foreach (PartialTrip partialTrip in this.BookedTripViewModel.BookedTrip.OriginalTrip.PartialTrips)
                {
                    PartialTrip newPartialTrip = partialTrip.Copy();
                    newPartialTrip.Origin.PlannedTime = newPartialTrip.Origin.PlannedTime + newTimeStamp;
                    newPartialTrip.Origin.RealTime = newPartialTrip.Origin.RealTime + newTimeStamp;
                    newPartialTrip.Destination.PlannedTime = newPartialTrip.Destination.PlannedTime + newTimeStamp;
                    newPartialTrip.Destination.RealTime = newPartialTrip.Destination.RealTime + newTimeStamp;
                    newTrip.PartialTrips.Add(newPartialTrip);
                }

                _recurringTripsToBook.Add(newTrip);
            }
        }

        private List<long> CalcuateDatesToBook() {
            List<long> returnValue = new List<long>();

            // The stamp is read as milliseconds and multiplied by 10,000 to give DateTime ticks.
            // First() throws if the original trip has no partial trips.
            DateTime plannedDateTime = new DateTime(this.BookedTripViewModel.BookedTrip.OriginalTrip.PartialTrips.First().PlannedDepartureStamp * 10000);
            if (AreDateSettingsValid(plannedDateTime))
            {
                // The loop includes UntilDate, but the check below skips the day whose date equals
                // UntilDate. Example: from one Monday to the next at the same time, with all days
                // selected, gives 8 iterations and 7 offsets.
                for (DateTime currentDate = this.FromDate; currentDate <= this.UntilDate; currentDate = currentDate.AddDays(1))
                {
                    // The days are numbered from Monday (1) to Sunday (7).
                    if (_selectedDays.Contains(currentDate.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)currentDate.DayOfWeek))
                    {
                        if (!currentDate.Date.Equals(this.UntilDate.Date))
                        {
                            // Validation guarantees FromDate is not before the planned departure,
                            // so the tick difference is never negative. The difference goes
                            // through DateTimeHelper.RoundUp with a one-day span, then is divided
                            // by 10,000 to give milliseconds.
                            DateTime newTime = DateTimeHelper.RoundUp((new DateTime(currentDate.Ticks - plannedDateTime.Ticks)), new TimeSpan(1, 0, 0, 0));
                            returnValue.Add(newTime.Ticks / 10000);
                        }
                    }
                }
            }

            // This also runs after a failed validation, so the listener then receives the
            // validation command followed by RECURRINGBOOKING_NO_TRIPS_AVAILABLE.
            if (returnValue.Count <= 0)
            {
                if (this.ControllerListener != null)
                {
                    HidePleaseWait();
                    EvletroCommand recurringBookingResultCmd = new EvletroCommand(EvletroCommandAction.RECURRINGBOOKING_NO_TRIPS_AVAILABLE);
                    this.ControllerListener.OnCommandTriggered(this, recurringBookingResultCmd);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// The checks run in order, and only the first failing one is reported, after the wait
        /// dialog is hidden. A non-null but empty day list passes here and then yields no dates.
        /// </summary>
        private bool AreDateSettingsValid(DateTime plannedDateTime)
        {
            bool returnValue = true;
            EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.RECURRINGBOOKING_FINSHED);
            if (_selectedDays == null)
            {
                returnValue = false;
                cmd = new EvletroCommand(EvletroCommandAction.RECURRINGBOOKING_NO_DAYS_SELECTED);
            } else if (FromDate > UntilDate)
            {
                returnValue = false;
                cmd = new EvletroCommand(EvletroCommandAction.RECURRINGBOOKING_FROM_DATE_AFTER_UNTIL_DATE);
            } else if (FromDate < plannedDateTime)
            {
                returnValue = false;
                cmd = new EvletroCommand(EvletroCommandAction.RECURRINGBOOKING_FROM_DATE_BEFORE_PLANNED_TIME);
            }
            if (!returnValue)
            {
                HidePleaseWait();
                if (this.ControllerListener != null)
                {
                    this.ControllerListener.OnCommandTriggered(this, cmd);
                }
            }
            return returnValue;
        }
    }
}
