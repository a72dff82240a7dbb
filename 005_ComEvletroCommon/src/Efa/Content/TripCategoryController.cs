/*
 * Wraps one TripHelper and turns its listener callbacks into two events for one trip category.
 * Each new request first clears _tripsOfRequest. The helper then calls OnNewTrip for each trip it
 * finds, which tags the trip with Key and collects it. It ends with either OnTripRequestFinished,
 * which publishes a copy of the collected trips as a TripResult, or OnTripError, which passes the
 * error on. Paging and the first and last trip of the day are requested only when CanPage finds a
 * ready helper that already holds trips; otherwise CanPage reports an empty result itself or stays
 * silent.
 */
namespace Com.Evletro.Common.Efa.Content
{
    using System;
    using System.Collections.Generic;
    using Com.Evletro.Common.Efa.Basic;
    using Com.Evletro.Common.Efa.Http;
    using Com.Evletro.Common.Util;

    /// <summary>
    /// One category of trip results (public transport, multimodal, ...): requests trips with its
    /// own <see cref="TripHelper" /> on its own journey planner and reports each finished request
    /// through <see cref="OnTripRequestSuccess" /> or <see cref="OnTripRequestError" />.
    /// </summary>
    public class TripCategoryController : TripHelper.TripHelperListener
    {
        /// <summary>
        /// When the former day ends for the first and the following day for the last trip.
        /// </summary>
        public const int END_OF_THE_DAY_HOUR = 3;
        public const int END_OF_THE_DAY_MINUTE = 0;

        private readonly TripHelper _tripHelper;

        /// <summary>
        /// Collects the trips of the running request only; it is cleared when a request starts and
        /// copied when the result is reported.
        /// </summary>
        private readonly List<Trip> _tripsOfRequest = new List<Trip>();

        public string Key { get; }

        public AppConfig.EfaConfig Efa { get; }

        public bool ShouldCalculateAutomatically { get; set; } = true;

        public event EventHandler<TripResult> OnTripRequestSuccess;

        public event EventHandler<TripHelper.TripError> OnTripRequestError;

        public TripCategoryController(string key, AppConfig.EfaConfig efa)
        {
            Key = key;
            // The controller passes itself as the listener, so the helper's callbacks arrive in
            // the TripHelperListener region below.
            _tripHelper = new TripHelper(this, efa);
            _tripHelper.TripCategoryControllerKey = key;
            // Efa mirrors the helper's configuration rather than the raw argument.
            Efa = _tripHelper.EfaConfig;
        }

        #region Requests
        public void RequestTrips(Odv origin, Odv destination, List<ViaPoint> vias, long dateTime, bool isArrival, Line excludedLine)
        {
            _tripsOfRequest.Clear();
            // The number of trips asked for comes from the app configuration, not from the caller.
            _tripHelper.RequestTrips(origin, destination, dateTime, isArrival, vias, AppConfig.Instance.TripCalculation_NumberOfTrips, excludedLine);
        }

        public void RequestTripsMultiModal(Odv origin, Odv destination, List<ViaPoint> vias, long dateTime, bool isArrival, Line excludedLine)
        {
            _tripsOfRequest.Clear();
            _tripHelper.RequestTrips(origin, destination, dateTime, isArrival, vias, AppConfig.Instance.TripCalculation_NumberOfTrips, excludedLine, multimodal: true);
        }

        public void RequestEarlierTrips(int numberOfTrips, Line excludedLine, string tripCategoryKey)
        {
            // CanPage has already cleared the list, and it may already have sent an empty result.
            if (CanPage())
            {
                _tripHelper.RequestEarlierTrips(numberOfTrips, excludedLine, tripCategoryKey);
            }
        }

        public void RequestLaterTrips(int numberOfTrips, Line excludedLine, string tripCategoryKey)
        {
            if (CanPage())
            {
                _tripHelper.RequestLaterTrips(numberOfTrips, excludedLine, tripCategoryKey);
            }
        }

        public void RequestFirstTrip(Line excludedLine)
        {
            if (CanPage())
            {
                // The boundary is 3:00, so a trip shortly after midnight still counts as part of
                // the former day.
                _tripHelper.RequestFirstTrip(END_OF_THE_DAY_HOUR, END_OF_THE_DAY_MINUTE, excludedLine);
            }
        }

        public void RequestLastTrip(Line excludedLine)
        {
            if (CanPage())
            {
                _tripHelper.RequestLastTrip(END_OF_THE_DAY_HOUR, END_OF_THE_DAY_MINUTE, excludedLine);
            }
        }

        public void RequestShiftedTripEarlier(Trip trip, PartialTrip partialTrip, Line excludedLine)
        {
            // Shifting a trip starts a fresh result, so the trips collected before are dropped.
            _tripsOfRequest.Clear();
            _tripHelper.RequestShiftedTripEarlier(trip, partialTrip, excludedLine);
        }

        public void RequestShiftedTripLater(Trip trip, PartialTrip partialTrip, Line excludedLine)
        {
            _tripsOfRequest.Clear();
            _tripHelper.RequestShiftedTripLater(trip, partialTrip, excludedLine);
        }

        public void RequestTripWithoutPROptions()
        {
            _tripsOfRequest.Clear();
            _tripHelper.RequestTripWithoutPROptions();
        }

        public void RequestTripWithoutBROptions()
        {
            _tripsOfRequest.Clear();
            _tripHelper.RequestTripWithoutBROptions();
        }

        public void RequestTripWithAllMOTs()
        {
            _tripsOfRequest.Clear();
            _tripHelper.RequestTripWithAllMOTs();
        }

        public void RequestTripWithoutMobilityOptions()
        {
            _tripsOfRequest.Clear();
            _tripHelper.RequestTripWithoutMobilityOptions();
        }

        public void RequestTripWithLongerWalks()
        {
            _tripsOfRequest.Clear();
            _tripHelper.RequestTripWithLongerWalks();
        }

        /// <summary>
        /// Paging needs trips of an earlier request. A category that never requested stays
        /// silent; one whose request found nothing reports an empty result at once.
        /// </summary>
        private bool CanPage()
        {
            // The list is cleared even when the method returns false, so the result sent below is
            // always empty. For example, when the helper holds 0 trips, the list is cleared,
            // OnTripRequestFinished(null) runs and subscribers get a TripResult with an empty
            // list.
            _tripsOfRequest.Clear();
            // When the helper is not ready, no event is raised at all.
            if (!_tripHelper.IsReadyToUse())
            {
                return false;
            }
            if (_tripHelper.Trips.Count == 0)
            {
                OnTripRequestFinished(null);
                return false;
            }
            return true;
        }

        public void Abort()
        {
            _tripHelper.Abort();
        }
        #endregion

        #region Last results
        public bool IsLastResultStored(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            // A null via list selects the overload that takes only origin and destination.
            return vias == null ? _tripHelper.IsLastResultStored(origin, destination) : _tripHelper.IsLastResultStored(origin, destination, vias);
        }

        public long GetLastTripResultStamp(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            return _tripHelper.GetLastTripResultStamp(origin, destination, vias);
        }

        public void LoadLastTripResults(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            _tripsOfRequest.Clear();
            _tripHelper.LoadLastTripResults(origin, destination, vias);
        }

        public void CancelLoadLastTripResults()
        {
            _tripHelper.CancelLoadLastTrips();
        }
        #endregion

        #region Settings of the last request
        public bool AreMOTsExcluded()
        {
            return _tripHelper.AreMOTsExcluded();
        }

        public bool ArePROptionsEnabled()
        {
            return _tripHelper.ArePROptionsEnabled();
        }

        public bool AreBROptionsEnabled()
        {
            return _tripHelper.AreBROptionsEnabled();
        }

        public bool AreMobilityOptionsEnabled()
        {
            return _tripHelper.AreMobilityOptionsEnabled();
        }

        public bool IsShortWalkDurationSet()
        {
            return _tripHelper.IsShortWalkDurationSet();
        }
        #endregion

        #region TripHelperListener
        public void OnNewTrip(Trip trip)
        {
            // The tag lets a trip name its category after results from several controllers are
            // combined.
            trip.TripCategoryKey = Key;
            _tripsOfRequest.Add(trip);
        }

        public void OnTripError(TripHelper.TripError tripError)
        {
            // When no handler is attached, the error is dropped.
            OnTripRequestError?.Invoke(this, tripError);
        }

        public void OnTripRequestFinished(MessageContainer efaMessages)
        {
            // efaMessages is not used. The list is copied so that a later Clear does not empty a
            // list that subscribers still hold.
            OnTripRequestSuccess?.Invoke(this, new TripResult(new List<Trip>(_tripsOfRequest)));
        }
        #endregion

        /// <summary>
        /// The trips one request of a category found.
        /// </summary>
        public class TripResult : EventArgs
        {
            public List<Trip> Trips { get; }

            public TripResult(List<Trip> trips)
            {
                // The list is kept as given, without a copy; OnTripRequestFinished always passes a
                // fresh one.
                Trips = trips;
            }
        }
    }
}
