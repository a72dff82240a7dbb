/*
 * Extends the base location manager for navigation. Incoming positions are snapped onto the
 * current route when their accuracy suits the current trip event. A background loop runs every
 * five seconds and estimates a position along the route during exit events when no unsnapped
 * position from the last minute exists. Update supplies the trip event and route that both paths
 * read. In tracking mode, tracking is not started and provider positions are not passed on.
 * Positions reach listeners through the base InvokePositionAquired after conversion from the event
 * map's coordinates to longitude and latitude.
 */
namespace Com.Evletro.Common.Navigation 
{
    using Com.Evletro.Common.Efa.Basic;
    using Com.Evletro.Common.Navigation.Observer;
    using Com.Evletro.Common.Util;
    using Com.Evletro.Common.Util.Basic;
    using Com.Evletro.Common.Util.Helpers;
    using Com.Evletro.Common.Util.Location;
    using Mdv.CoordTrafo;
    using System;
    using System.Threading;
    using System.Threading.Tasks;

    public class NavigationLocationManager : EvletroLocationManager
    {
        private Route _route;
        /// <summary>
        /// Set through Update and read by both the snapping path and the background loop.
        /// </summary>
        private TripEvent _currentTripEvent;
        /// <summary>
        /// Cancels the interpolation loop started in the constructor; see CancelInterpolateTimer.
        /// </summary>
        private CancellationTokenSource _cts;

        private bool _trackingMode;

        /// <summary>
        /// Decides whether a position is accurate enough to be snapped. Exit-vehicle events whose
        /// line has one of the listed codes accept anything under 800 m; everything else needs
        /// under 100 m. Example: 350 m passes on an exit-vehicle event with code 1 but fails on any
        /// other event. A null event never passes.
        /// </summary>
        public static bool IsAccuracySuitableForTripEvent(TripEvent tripEvent, double accuracy)
        {
            if (tripEvent == null)
            {
                return false;
            }
            else
            {
                // mot refers to Mobilitätskette products --> no routes underground, so rather high accuracy in meters needed
                if (tripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
                {
                    switch(tripEvent.Line.MotTypeOrCode)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 12:
                        case 14:
                        case 15:
                        case 16:
                            return accuracy < 800;
                    }
                }
            }

            // default - below 100 meters accuracy will result in a successfull snapping
            if(accuracy < 100)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Static, so shared across instances. It holds the last position handed to
        /// InvokePositionAquired before snapping, and its age decides whether interpolation runs.
        /// </summary>
        public static EvletroPosition LastUnsnappedDeterminedPosition { get; set; }

        /// <summary>
        /// Turning tracking mode on while running stops tracking; turning it off does not restart
        /// it.
        /// </summary>
        public bool TrackingMode
        {
            get { return _trackingMode; }
            set { _trackingMode = value;
                if(this.IsRunning && _trackingMode)
                {
                    this.StopLocationTracking();
                }
            }
        }

        /// <summary>
        /// The interpolation loop starts with the object and runs until CancelInterpolateTimer is
        /// called.
        /// </summary>
        public NavigationLocationManager(IEvletroLocationProvider provider) : base(provider)
        {
            StartInterpolateTimer();
        }

        /// <summary>
        /// Ignored in tracking mode.
        /// </summary>
        public override void StartLocationTracking(EvletroDesiredAccuracy accuracy)
        {
            if (!TrackingMode)
            {
                base.StartLocationTracking(accuracy);
            }
        }

        public override void StopLocationTracking()
        {
            base.StopLocationTracking();
        }

        private void StartInterpolateTimer() 
        {
            _cts = new CancellationTokenSource();

            CancellationToken token = _cts.Token;
            Task.Factory.StartNew(async () =>
            {
                // Each pass waits five seconds, stops on cancellation, and skips unless the
                // current event is an exit event with no recent unsnapped position; it then
                // publishes an interpolated position. Cancellation is seen only after the delay,
                // so stopping may take up to five seconds.
                while (true)
                {
                    try
                    {
                        await Task.Delay(5000);
                        // The throw lands in the OperationCanceledException handler, which ends
                        // the loop; any other exception is logged and the loop continues.
                        if (token.IsCancellationRequested) token.ThrowIfCancellationRequested();

                        if (!TripEvent.IsExitEvent(_currentTripEvent)) continue;

                        // Positionsinterpolation wird nur vorgenommen, wenn keine aktuelle Position verfügbar ist
                        if (!IsRecentUnsnappedPositionAvailable())
                        {
                            Odv interpolatedPositionOdv = null;

                            if (NavigationInterpolationManager.InterpolateTripEvent(_currentTripEvent, _route, out interpolatedPositionOdv))
                            {

                                double[] posOld = { interpolatedPositionOdv.CoordX, interpolatedPositionOdv.CoordY };
                                double[] posNew;

                                EvletroPosition interpolatedEvletroPosition = new EvletroPosition();
                                // The interpolated point is in the event map's coordinates and
                                // must be converted before it can be published as longitude and
                                // latitude.
                                if (CoordTrafo.Instance.Transform(_currentTripEvent.Location.MapName, posOld, out posNew))
                                {
                                    interpolatedEvletroPosition.Longitude = posNew[0];
                                    interpolatedEvletroPosition.Latitude = posNew[1];
                                    interpolatedEvletroPosition.IsInterpolated = true;
                                    SetLastDeterminedPosition(interpolatedEvletroPosition);
                                    // Calling the base method directly skips the override, so the
                                    // interpolated position does not refresh
                                    // LastUnsnappedDeterminedPosition. Interpolation therefore
                                    // keeps running until a real position arrives.
                                    base.InvokePositionAquired(interpolatedEvletroPosition);
                                    continue;
                                }
                                else
                                {
                                    EvletroLogger.i("Cant transform position " + interpolatedEvletroPosition.ToString() + "from " + _currentTripEvent.Location.MapName + " to WGS84[DD.ddddd]");
                                }
                            }
                        }
                    }
                    catch (OperationCanceledException e1)
                    {
                        EvletroLogger.e("Navigation Interpolation Timer canceled: " + e1);
                        break;
                    }
                    catch (Exception e)
                    {
                        EvletroLogger.e("Error in Interpolation Timer: " + e);
                    }
                }
            }, token);
        }

        public void CancelInterpolateTimer() 
        {
            _cts?.Cancel();
        }

        /// <summary>
        /// Recent means younger than 60,000 ms; for example, a timestamp 45 s old counts, while one
        /// 61 s old does not and allows interpolation.
        /// </summary>
        private bool IsRecentUnsnappedPositionAvailable()
        {
            return LastUnsnappedDeterminedPosition != null && DateTimeHelper.Now() - LastUnsnappedDeterminedPosition.TimeStamp < 60 * 1000;
        }

        /// <summary>
        /// In tracking mode, provider positions are dropped here and never reach listeners.
        /// </summary>
        protected override void Provider_OnPositionAquired(object sender, EvletroPosition position)
        {
            bool isCurrentEventExitEvent = TripEvent.IsExitEvent(_currentTripEvent);

            if (!TrackingMode)
            {
                base.Provider_OnPositionAquired(sender, position);
            }

        }

        public override void InvokePositionAquired(EvletroPosition position)
        {
            // Stored before any snapping so that the interpolation loop sees the raw fix.
            LastUnsnappedDeterminedPosition = position;
            // Positions pass through unchanged when there is no route, event or position, or when
            // the accuracy is too poor for the event.
            if (_route == null || _currentTripEvent == null || position == null || !IsAccuracySuitableForTripEvent(_currentTripEvent, position.AccuracyInMeters))
            {
                base.InvokePositionAquired(position);
            }
            else
            {
                Point snappedPoint;
                if(this.SnapPositionToRoute(position, out snappedPoint))
                {
                    //Can't just use snappedPoint as position.Longitude/position.Latitude
                    //snappedPoint is in IJK
                    //position is DD.ddddd
                    EvletroPosition snappedEvletroPosition = new EvletroPosition(position);

                    double[] posOld = { snappedPoint.X, snappedPoint.Y };
                    double[] posNew;

                    if (CoordTrafo.Instance.Transform(_currentTripEvent.Location.MapName, posOld, out posNew))
                    {
                        snappedEvletroPosition.Longitude = posNew[0];
                        snappedEvletroPosition.Latitude = posNew[1];
                        snappedEvletroPosition.IsSnapped = true;
                        SetLastDeterminedPosition(snappedEvletroPosition);
                        base.InvokePositionAquired(snappedEvletroPosition);
                    }
                    else
                    {
                        // If conversion fails, the unsnapped position is published instead.
                        base.InvokePositionAquired(position);
                        EvletroLogger.i("Can't transform position " + snappedEvletroPosition.ToString() + "from " + _currentTripEvent.Location.MapName + " to WGS84[DD.ddddd]");
                    }
                }
                else
                {
                    // With no snap within the radius, the raw position becomes the last determined
                    // position.
                    SetLastDeterminedPosition(position);
                    base.InvokePositionAquired(position);
                }
            }
        }

        /// <summary>
        /// Converts the position into the event map's coordinates and snaps it to the route within
        /// a radius, passing the position's level along. On failure, inputPoint stays NaN,NaN.
        /// </summary>
        private bool SnapPositionToRoute(EvletroPosition position, out Point inputPoint)
        {
            inputPoint = new Point(Double.NaN, Double.NaN);

            if (_route == null || _currentTripEvent == null)
            {
                return false;
            }

            Odv positionOdv = position.GetAsCoordinateType(_currentTripEvent.Location.MapName);
            Point point = new Point(positionOdv.CoordX, positionOdv.CoordY);

            // Default Snapping Radius is set to the corresponding RoutePointSnappingRadius.
            double snappingRadius = LocationObserver.SNAPPING_RADIUS_OF_TRIP_EVENT;
            // For exit-vehicle events with the listed line codes the radius is unlimited, so any
            // position snaps to the route.
            if (_currentTripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
            {
                //Exit shouldn't snap either?
                if(
                    _currentTripEvent.Line.MotTypeOrCode == 0 || //Train
                    _currentTripEvent.Line.MotTypeOrCode == 10 || //MotTypeTrolleyBus
                    _currentTripEvent.Line.MotTypeOrCode == 11 || //MotTypeSuburbanTrain
                    _currentTripEvent.Line.MotTypeOrCode == 12 || //MotTypeCableCar
                    _currentTripEvent.Line.MotTypeOrCode == 13 || //MotTypeCableCar 
                    _currentTripEvent.Line.MotTypeOrCode == 14 || //MotTypeFerry
                    _currentTripEvent.Line.MotTypeOrCode == 13 //MotTypeLift
                )
                {
                    snappingRadius = double.MaxValue;
                }
            }

            Point? snappedPoint;
            Point? inputPointOut;
            if(_route.SnapPointToRoute(point, snappingRadius, position.Level, out snappedPoint, out inputPointOut))
            {
                inputPoint = snappedPoint.Value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false only when both coordinates are NaN, as a failed SnapPositionToRoute leaves
        /// them.
        /// </summary>
        private bool IsPointValid(Point point)
        {
            if (Double.IsNaN(point.X) && Double.IsNaN(point.Y))
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Must be called when the current event or route changes; until both are set, no snapping
        /// or interpolation happens.
        /// </summary>
        public void Update(TripEvent tripEvent, Route route)
        {
            this._currentTripEvent = tripEvent;
            this._route = route;
        }
    }
}
