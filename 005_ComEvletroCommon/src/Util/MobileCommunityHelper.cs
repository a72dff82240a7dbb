/*
 * Checks that the user is close to a stop before a community report is created, and sends
 * occupancy reports for a trip event or a departure. StartLocationValidationForReport uses a
 * cached position if it is fresh enough. Otherwise TryToGetPositionWithinTimespan starts a
 * position request alongside a 20-second timeout task. Whichever finishes first (position, error
 * or timeout) unsubscribes the handlers, and the callbacks also cancel the timer.
 * HandlePositionAquired then measures the distance to the report stop and either passes a
 * CreateReportParameter to the listener or reports an error. SendOccupancyReport builds a Report
 * and starts a CreateReportRequest, which reports back to this object through its IHttpListener
 * methods.
 */
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Mdv.CoordTrafo;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Efa.MobileCommunity.Http;

namespace Com.Evletro.Common.Util
{
	public class MobileCommunityHelper : IHttpListener
	{

		/// <summary>
		/// Value is 1,200,000, matching the stated twenty minutes only when read as milliseconds.
		/// </summary>
		public static int MAX_TIME_DIFFERENCE = 20 * 60 * 1000; // 20 Minuten

		/// <summary>
		/// NoLocation follows a timeout or a location error, LowAccuracy follows an accuracy above
		/// 100 m, and NotNearby follows a distance of 500 m or more or a distance that cannot be
		/// computed.
		/// </summary>
		public enum MobileCommunityLocationError
		{
			NoLocation, NotNearby, LowAccuracy
		}

		/// <summary>
		/// Recreated on each position attempt; its token lets the callbacks and
		/// CancelPositionDetermination stop the pending timeout task.
		/// </summary>
		CancellationTokenSource _cancellationTokenSource;

		Task _timeoutTask;

		/// <summary>
		/// 20,000 ms for the timeout task, which is separate from the 11-second limit passed to
		/// GetLocationOnce.
		/// </summary>
		const double _locationManagerTimeout = 20 * 1000;

		private EvletroLocationManager _locationManager;

		/// <summary>
		/// _tripEvent or _departure selects which references GenerateOccupancyReport builds. The
		/// third constructor sets neither, so occupancy reports from that instance are never sent.
		/// </summary>
		private TripEvent _tripEvent;
        private Departure _departure;

        /// <summary>
        /// Used by HandlePositionAquired for the distance check and the report parameter when no
        /// trip event is set.
        /// </summary>
        private Line _departureLine;
        private Odv _departureOdv;

        private IMobileCommunityListener _listener;

		public MobileCommunityHelper(TripEvent tripEvent, IMobileCommunityListener listener)
		{
            _tripEvent = tripEvent;
            _listener = listener;

			Init();
		}

        public MobileCommunityHelper(Departure departure, IMobileCommunityListener listener)
        {
            _departure = departure;
            // A null departure leaves both line and stop null.
            _departureLine = departure?.Line;
            _departureOdv = departure?.DeparturePoint;
            _listener = listener;

            Init();
        }

        public MobileCommunityHelper(Odv departureOdv, Line departureLine, IMobileCommunityListener listener)
        {
            _departureLine = departureLine;
            _departureOdv = departureOdv;
            _listener = listener;

            Init();
        }

		void Init()
		{
            // Each helper owns its own manager, so event subscriptions here do not touch other
            // helpers.
            _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
        }

		public void StartLocationValidationForReport()
        {
            // A cached position is reused only when it exists and the difference between now and
            // its timestamp is under 60 * 1000; otherwise a fresh position is requested.
            if (EvletroLocationManager.LastDeterminedPosition != null && (DateTimeHelper.Now() - EvletroLocationManager.LastDeterminedPosition.TimeStamp) < 60 * 1000)
            {
                // Uses the same 100 m accuracy limit as OnPositionAquired.
                if (EvletroLocationManager.LastDeterminedPosition.AccuracyInMeters > 100)
                {
                    _listener?.HidePleaseWait();
                    _listener?.TriggerLocationError(MobileCommunityLocationError.LowAccuracy);
                }
                else
                {
                    // Longitude goes in as the x coordinate and latitude as y, the order
                    // CalculateDistanceToReportLocation expects for the current location.
                    Odv odv = new Odv(EvletroLocationManager.LastDeterminedPosition.Longitude, EvletroLocationManager.LastDeterminedPosition.Latitude);

                    HandlePositionAquired(odv);
                }
            }
            else
            {
                TryToGetPositionWithinTimespan();
            }
        }

        public void SendOccupancyReport(Occupancy occupancy)
        {
            // Passes no cancel callback, unlike the location path, so the wait view offers nothing
            // to abort here.
            _listener.ShowPleaseWait(null);

            Report report = this.GenerateOccupancyReport(occupancy);

            // Null means neither a trip event nor a departure was given, so only the wait view is
            // closed.
            if (report != null)
            {
                CreateReportRequest request = new CreateReportRequest(report, this);
                request.Start();
            }
            else
            {
                _listener.HidePleaseWait();
            }
        }

        private Report GenerateOccupancyReport(Occupancy occupancy)
        {
            if(_tripEvent == null && _departure == null)
            {
                return null;
            }

            Report report = new Report();
            report.Type = ReportType.OCCUPANCY;

            // Any other occupancy value leaves Content unset.
            switch (occupancy)
            {
                case Occupancy.LOW:
                    report.Content = "0";
                    break;
                case Occupancy.MEDIUM:
                    report.Content = "50";
                    break;
                case Occupancy.HIGH:
                    report.Content = "100";
                    break;
                default:
                    break;
            }

            if (_tripEvent != null)
            {
                // An exception anywhere in this block leaves ReferencesList unassigned, but the
                // report is still returned and sent.
                try
                {
                    var stop = _tripEvent.Location;

                    List<Reference> list = new List<Reference>();

                    JObject idSt = new JObject();
                    idSt.Add("Name", stop.Name);
                    if (stop.PlaceName != null)
                    {
                        idSt.Add("PlaceName", stop.PlaceName);
                    }
                    idSt.Add("ID", stop.Id);
                    // Coordinates are joined with a colon, e.g. CoordX 3500000 and CoordY 5400000
                    // give "3500000:5400000".
                    idSt.Add("Coords", stop.CoordX + ":" + stop.CoordY);

                    Reference refStop = new Reference("Stop", idSt.ToString());

                    JObject idLine = new JObject();
                    // The line number is preferred, and the line name is used when the number is
                    // null or empty.
                    if (!string.IsNullOrEmpty(_tripEvent.Line.Number))
                    {
                        idLine.Add("Name", _tripEvent.Line.Number);
                    }
                    else
                    {
                        idLine.Add("Name", _tripEvent.Line.Name);
                    }
                    idLine.Add("MOT", _tripEvent.Line.MotTypeOrCode);
                    idLine.Add("ID", _tripEvent.Line.EfaLineID);
                    idLine.Add("Towards", _tripEvent.Line.DestinationText);

                    Reference refLine = new Reference("Line", idLine.ToString());

                    JObject infoFavoriteTrip = new JObject();
                    // The trip code comes from the partial trip at the event's PartialTripIndex.
                    infoFavoriteTrip.Add("TripCode", _tripEvent.Trip.GetPartialTripAt(_tripEvent.PartialTripIndex).TripCode);

                    Reference refTripInfo = new Reference("TripInfo", infoFavoriteTrip.ToString());

                    // References are added in the order Line, Stop, TripInfo.
                    list.Add(refLine);
                    list.Add(refStop);
                    list.Add(refTripInfo);

                    report.ReferencesList = list;
                }
                catch (Exception)
                {
                }
            }
            else if (_departure != null)
            {
                // Mirrors the trip-event branch, but takes the stop from DeparturePoint and the
                // trip code directly from the departure.
                try
                {
                    List<Reference> list = new List<Reference>();

                    JObject idSt = new JObject();
                    Odv stop = _departure.DeparturePoint;
                    idSt.Add("Name", stop.Name);
                    if (stop.PlaceName != null)
                    {
                        idSt.Add("PlaceName", stop.PlaceName);
                    }
                    idSt.Add("ID", stop.Id);
                    idSt.Add("Coords", stop.CoordX + ":" + stop.CoordY);

                    Reference refStop = new Reference("Stop", idSt.ToString());

                    JObject idLine = new JObject();
                    if (!string.IsNullOrEmpty(_departure.Line.Number))
                    {
                        idLine.Add("Name", _departure.Line.Number);
                    }
                    else
                    {
                        idLine.Add("Name", _departure.Line.Name);
                    }
                    idLine.Add("MOT", _departure.Line.MotTypeOrCode);
                    idLine.Add("ID", _departure.Line.EfaLineID);
                    idLine.Add("Towards", _departure.Line.DestinationText);

                    Reference refLine = new Reference("Line", idLine.ToString());

                    JObject infoFavoriteTrip = new JObject();
                    infoFavoriteTrip.Add("TripCode", _departure.TripCode);

                    Reference refTripInfo = new Reference("TripInfo", infoFavoriteTrip.ToString());

                    list.Add(refLine);
                    list.Add(refStop);
                    list.Add(refTripInfo);

                    report.ReferencesList = list;
                }
                catch (Exception)
                {
                }
            }

            return report;
        }

        void TryToGetPositionWithinTimespan()
        {
            // The wait view gets a cancel callback that unsubscribes the handlers and stops the
            // timer.
            _listener?.ShowPleaseWait(OnProgressViewCancelled);

            _cancellationTokenSource = new CancellationTokenSource();

            // Cancelling the token makes Task.Delay throw, which ends the task before the
            // unsubscribe and NoLocation steps run. Those steps run only when the full 20 s pass
            // without a callback.
            _timeoutTask = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromMilliseconds(_locationManagerTimeout), _cancellationTokenSource.Token);

                _locationManager.OnPositionAquired -= OnPositionAquired;
                _locationManager.OnPositionError -= OnPositionError;

                _listener?.HidePleaseWait();
                _listener?.TriggerLocationError(MobileCommunityLocationError.NoLocation);

                return;
            });

            _locationManager.OnPositionAquired += OnPositionAquired;
            _locationManager.OnPositionError += OnPositionError;

            // If the manager is already running, no new request is made, and the handlers wait for
            // that run's events.
            if (!_locationManager.IsRunning)
            {
                _locationManager.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(11));
            }
        }

        /// <summary>
        /// Called with a cached position or from OnPositionAquired. The report location is the trip
        /// event's stop coordinates or a copy of the departure stop. If neither exists it stays
        /// null, which yields distance -1 and then NotNearby.
        /// </summary>
        public void HandlePositionAquired(Odv currentLocation)
        {
            _listener?.HidePleaseWait();

            Odv reportLocation = null;

            if (_tripEvent != null)
            {
                reportLocation = new Odv(_tripEvent.Location.CoordX, _tripEvent.Location.CoordY);
            }
            else if (_departureOdv != null)
            {
                reportLocation = _departureOdv.Copy();
            }


            int distance = CalculateDistanceToReportLocation(currentLocation, reportLocation);

            // Accepts 0 to 499 m. A value of -1 means the distance could not be computed.
            if (distance < 500 && distance > -1)
            {
                // For a trip event, a new Line is filled from selected fields, with the event's
                // TowardsText as destination. For a departure, copies are used. When neither
                // applies, an empty Line and Odv are sent.
                Line line = new Line();
                Odv odv = new Odv();
                if (_tripEvent != null)
                {
                    line.MotType = _tripEvent.Line.MotType;
                    line.MotCode = _tripEvent.Line.MotCode;
                    line.Number = _tripEvent.Line.Number;
                    line.DestinationText = _tripEvent.TowardsText;
                    line.EfaLineID = _tripEvent.Line.EfaLineID;
                    odv = _tripEvent.Location;
                }
                else if (_departureLine != null && _departureOdv != null)
                {
                    line = _departureLine.Copy();
                    odv = _departureOdv.Copy();
                }

                CreateReportParameter parameter = new CreateReportParameter();
                parameter.CurrentLine = line;
                parameter.CurrentPosition = odv;

                _listener?.CreateReport(parameter);
            }
            else
            {
                _listener?.TriggerLocationError(MobileCommunityLocationError.NotNearby);
            }
        }

        /// <summary>
        /// Returns the distance in whole metres, or -1 if either location is null. The result of
        /// DistanceBetween is multiplied by 1000 and truncated, so 0.4236 becomes 423.
        /// </summary>
        public static int CalculateDistanceToReportLocation(Odv currentLocation, Odv reportLocation)
        {
            int distance = -1;

            if (currentLocation != null && reportLocation != null)
            {
                double x = reportLocation.CoordX;
                double y = reportLocation.CoordY;

                // transform coordinates if necessary
                if (!reportLocation.MapName.Equals("WGS84[DD.ddddd]"))
                {
                    double[] input = { reportLocation.CoordX, reportLocation.CoordY };
                    double[] results;
                    CoordTrafo.Instance.Transform(reportLocation.MapName, input, out results);
                    x = results[0];
                    y = results[1];
                }

                // calculate distance
                distance = (int)(GeoHelper.DistanceBetween(currentLocation.CoordX, currentLocation.CoordY, x, y) * 1000);
            }

            return distance;
        }

        /// <summary>
        /// Stops the timer if it is still pending and removes both handlers so no later event
        /// reaches this helper. It then closes the wait view and reports NoLocation.
        /// </summary>
        private void OnPositionError(object sender, LocationManagerArgs e)
        {
            // Cancel timer
            if (!_timeoutTask.IsCompleted)
            {
                _cancellationTokenSource.Cancel();
            }

            _locationManager.OnPositionAquired -= OnPositionAquired;
            _locationManager.OnPositionError -= OnPositionError;

            _listener?.HidePleaseWait();
            _listener?.TriggerLocationError(MobileCommunityLocationError.NoLocation);
        }

        /// <summary>
        /// The timer is cancelled and the handlers are removed before the accuracy check, so one
        /// position event ends the attempt whether or not it is accepted.
        /// </summary>
        private void OnPositionAquired(object sender, EvletroPosition e)
        {
            Odv odv = new Odv(e.Longitude, e.Latitude);

            // Cancel timer
            if (!_timeoutTask.IsCompleted)
            {
                _cancellationTokenSource.Cancel();
            }

            _locationManager.OnPositionAquired -= OnPositionAquired;
            _locationManager.OnPositionError -= OnPositionError;

            if (e.AccuracyInMeters > 100)
            {
                _listener?.HidePleaseWait();
                _listener?.TriggerLocationError(MobileCommunityLocationError.LowAccuracy);

                return;
            }

            HandlePositionAquired(odv);
        }
        
        private void OnProgressViewCancelled(object sender)
        {
            CancelPositionDetermination();
        }

        /// <summary>
        /// The null check covers a call made before any position attempt has started. This method
        /// neither closes the wait view nor stops the location manager.
        /// </summary>
        public void CancelPositionDetermination()
        {
            _locationManager.OnPositionAquired -= OnPositionAquired;
            _locationManager.OnPositionError -= OnPositionError;

            // Cancel timer
            if (_timeoutTask != null && !_timeoutTask.IsCompleted)
            {
                _cancellationTokenSource.Cancel();
            }
        }

        /// <summary>
        /// Reports the request's EFA errors as text when present, and an empty string otherwise.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            if(request != null && request.EFAErrors != null)
            {
                _listener.ReportSentFailed(request.EFAErrors.ToString());
            }
            else
            {
                _listener.ReportSentFailed("");
            }

            _listener.HidePleaseWait();
        }

        /// <summary>
        /// Only closes the wait view. The parsed content is not used.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
            _listener.HidePleaseWait();
        }

        /// <summary>
        /// Only CreateReportRequest responses are handled, and an empty or null ErrorMessage counts
        /// as success. Other request types leave the wait view open.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            if (request.GetType() == typeof(CreateReportRequest))
            {
                CreateReportRequest tReportRequest = (CreateReportRequest)request;
                if (string.IsNullOrEmpty(tReportRequest.Response.ErrorMessage))
                {
                    _listener.ReportSentSuccessfull();
                }
                else
                {
                    _listener.ReportSentFailed(tReportRequest.Response.ErrorMessage);
                }
                _listener.HidePleaseWait();
            }
        }
    }

    /// <summary>
    /// Passed to the listener's CreateReport once the user is within 500 m of the report stop.
    /// </summary>
    public class CreateReportParameter
    {
        public Line CurrentLine { get; set; }
        public Odv CurrentPosition { get; set; }
    }
}
