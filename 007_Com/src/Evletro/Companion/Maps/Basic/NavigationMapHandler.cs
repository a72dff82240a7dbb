using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Maps.Velocs;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Navigation.Views;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Companion.Maps.Basic;
using System;
using System.Collections.Generic;
using System.Timers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Point = Com.Evletro.Common.Util.Basic.Point;
using Rectangle = Com.Evletro.Common.Util.Basic.Rectangle;

namespace Evletro.Companion.Maps.Basic
{
    public class NavigationMapHandler : EvletroMapHandler
    {
        public event EventHandler NavigationCentered;

        public enum TurnInstructionUpdateModus
        {
            System,
            User
        }

        private readonly double ANIMATION_DURATION = 8000;

        private Trip _currentTrip;
        private TripEvent _currentTripEvent;
        private EvletroSkiaTurnInstructionLayer _currentTurnInstructionLayer;
        private EvletroSkiaRouteLayer _currentTripLayer;
        private NavigationCenterView _centerView;
        private LastCenterPointParameters _lastCenterParameters;
        private Point _lastCurrentPosition;
        private Timer _recenterTimer;

        public NavigationMapHandler(IEvletroMapView mapView, EvletroAnchorPage anchorPage)
            : base(mapView, anchorPage, true)
        {
            MapView.OnUserChangedMapViewport += MapView_OnUserChangedMapViewport;

            AddCenterToNavigationButton();
        }

        /// <summary>
        /// event-handler to change the navView-centerBtn when the user moved the viewport independently 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MapView_OnUserChangedMapViewport(object sender, ViewportChangedEventArgs e)
        {
            // Any user pan turns auto-centring off, so RecenterView stops moving the camera for
            // system updates.
            _centerView.IsAutoCenterEnabled = false;
            StartResetViewportTimer();
        }

        /// <summary>
        /// This one-shot 10 s timer turns auto-centring back on after the user has panned. It only
        /// arms while auto-centring is off. Any earlier timer is stopped and replaced, so repeated
        /// pans restart the countdown.
        /// </summary>
        private void StartResetViewportTimer()
        {
            if (_centerView.IsAutoCenterEnabled) { return; }

            if (_recenterTimer != null)
            {
                _recenterTimer.Stop();
            }
            _recenterTimer = new Timer(10000);
            _recenterTimer.AutoReset = false;
            _recenterTimer.Elapsed += (elapsedSender, elapsedEventArgs) =>
            {
                // we have to invoke on the main-thread to de-/reactivate the timer - otherwise a exception is thrown
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _centerView.IsAutoCenterEnabled = true;

                    RecenterView();
                });
            };
            _recenterTimer.Start();
        }

        /// <summary>
        /// creates a new navView center button for manually recentering the viewport and adds it to the MapView
        /// </summary>
        private void AddCenterToNavigationButton()
        {
            _centerView = new NavigationCenterView();
            _centerView.CenterModusActivated += CenterView_CenterModusActivated;

            MapView.UpdateAdditionalElementsView(_centerView, MapAdditionalElementsView.AdditionalElementType.Center);
        }

        protected override void InitLocationManager()
        {
            // do nothing here, because we get the location manager from App in SetLocationManager
        }

        public void SetLocationManager(NavigationLocationManager lcm)
        {
            InitLocationManager(lcm);
        }

        protected override List<KeyValuePair<string, Action>> GetButtonList()
        {
            return null;
        }

        public override EvletroSkiaRouteLayer DisplayTripInOverview(Trip trip)
        {
            // remove current route
            if (_currentTripLayer != null)
            {
                MapView.RemoveLayer(_currentTripLayer);
            }

            _currentTripLayer = new EvletroSkiaRouteLayer(trip);

            MapView.AddLayer(_currentTripLayer);

            // The overview framing only applies before navigation has an event. Afterwards the
            // layer is swapped without moving the camera.
            if (_currentTripEvent == null)
            {
                CenterOnBoundingBox(trip.GetBoundingBox(), new Point() { X = trip.Origin.CoordX, Y = trip.Origin.CoordY });  // center onto beginning of trip
            }

            return _currentTripLayer;
        }

        /// <summary>
        /// central method to update the viewport based on the provided TripEvent and UserPosition
        /// </summary>
        /// <param name="overrideTripEvent">an overriding tripEvent will be used for reposition are just for the call, the current tripEvent will be changed</param>
        /// <param name="isNewPositionAvailable">indicates whether any new GPS positions are available</param>
        /// <param name="startAutoRecentering">activates the auto-recentering</param>
        public void RecenterView(TripEvent overrideTripEvent = null, bool isNewPositionAvailable = false, bool startAutoRecentering = false)
        {
            // An override event positions the camera for this call only. _currentTripEvent is not
            // changed.
            TripEvent tmpTripEvent = overrideTripEvent != null ? overrideTripEvent : _currentTripEvent;
            if (tmpTripEvent == null) { return; }

            EvletroLogger.v("NavigationCamera: Recentering...");

            if (tmpTripEvent.IsITEvent)
            {
                // center the current position to the 1st ITEvent,
                // but also rotate the map, so the current walking direction is up
                CenterAndRotateToITRoute(tmpTripEvent, isNewPositionAvailable);

                // Override calls count as user actions, so the arrow is redrawn even while
                // auto-centring is off.
                UpdateTurnInstructionArrow(tmpTripEvent,
                                           overrideTripEvent == null ? TurnInstructionUpdateModus.System : TurnInstructionUpdateModus.User);
            }
            // situation 02: enter the vehicle
            else if (tmpTripEvent.CurrentAction == TripEvent.Action.ENTER_VEHICLE)
            {
                CenterToEnterVehicle();
            }
            // situation 04: exiting a vehicle
            else if (tmpTripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE ||
                     tmpTripEvent.ParentEvent?.CurrentAction == TripEvent.Action.EXIT_VEHICLE)
            {
                // A negative index means the event belongs to no partial trip, so there is no
                // vehicle route to frame.
                if (tmpTripEvent.PartialTripIndex >= 0)
                {
                    // center onto whole vehicle route
                    if (_centerView.IsAutoCenterEnabled)
                    {
                        EvletroLogger.v("NavigationCamera: CenterOnExitVehicleEvent");
                        Rectangle routeBBox = _currentTrip.PartialTrips[tmpTripEvent.PartialTripIndex].Route.GetBoundingBox();
                        CenterOnBoundingBox(routeBBox);
                    }
                }
                else
                {
                    if (_centerView.IsAutoCenterEnabled)
                    {
                        EvletroLogger.v("NavigationCamera: Default: CenterOnCurrentPosition");
                        CenterToCurrentPosition(true);
                    }
                }
            }
            // default: simply center on the event location (do not play around with rotation)
            else
            {
                if (_centerView.IsAutoCenterEnabled)
                {
                    EvletroLogger.v("NavigationCamera: Default: CenterOnCurrentPosition");
                    CenterToCurrentPosition(true, 400);  // strange - with 0 s duration, rotation does not work!?!?
                }
            }

            // Auto-centring is switched on after positioning. StartResetViewportTimer returns at
            // once while it is on, so no timer is armed from here.
            if (startAutoRecentering)
            {
                // activate auto-center & create timer
                _centerView.IsAutoCenterEnabled = true;
                StartResetViewportTimer();
            }
        }

        protected override void LocationManager_OnPositionError(object sender, LocationManagerArgs e)
        {
        }

        protected override void LocationManager_OnPositionAquired(object sender, EvletroPosition e)
        {
            MapView.UpdateCurrentPosition(e, double.MaxValue);
        }

        /// <summary>
        /// show the default viewport when the user deactivated the center mode
        /// </summary>
        /// <param name="sender">NavigationCenterView</param>
        /// <param name="e"></param>
        private void CenterView_CenterModusActivated(object sender, EventArgs e)
        {
            // Without an event the whole trip is shown again. Exit and interchange events are left
            // as they are, because their framing comes from route or vehicle bounds, not the saved
            // viewport.
            if (_currentTripEvent == null)
            {
                DisplayTripInOverview(_currentTrip);
                return;
            }

            if (!TripEvent.IsExitEvent(_currentTripEvent) &&
                        _currentTripEvent.CurrentAction != TripEvent.Action.WALK_ARRIVE)
            {
                RestoreViewport(true);
            }
        }

        /// <summary>
        /// moves and centers the provided point in the middle of the MapView
        /// additionally, it saves all parameters to the MapHandler.LastCenterParameters and starts a animation when the current position changed
        /// </summary>
        /// <param name="center"></param>
        /// <param name="level"></param>
        /// <param name="zoomLevel"></param>
        /// <param name="rotation"></param>
        /// <param name="forceMoveToCenter"></param>
        /// <param name="moveCurrentPosition"></param>
        private void SetViewport(Point center, int? level, float? zoomLevel, float rotation = 0f, bool forceMoveToCenter = false, bool moveCurrentPosition = true)
        {
            // The viewport is saved before the move check, so RestoreViewport can replay it later
            // even when this call does not move the map.
            EvletroLogger.i("NavigationMapHandler SetViewport Triggered: Is center mode activated? -> " + _centerView.IsAutoCenterEnabled);
            EvletroLogger.i("NavigationMapHandler SetViewport Triggered: " + center);
            SaveViewport(center, level, zoomLevel, rotation);

            // Enter events and a missing trip event block the move unless forced. The saved
            // parameters above still change.
            if (!AllowMovePointToCenter(forceMoveToCenter)) { return; }
            
            if (level != null && level.HasValue)
                MapView.Level = level.Value;

            // if no zoomlevel is set (because maps area is too small)
            // then use default zoomlevel
            if (zoomLevel == null)
            {
                zoomLevel = MapView.Level == 0 ? CurrentMapConfig.ZoomlevelInterchange :
                                                 CurrentMapConfig.ZoomlevelInterchangeIndoor;
                // This reads _currentTripEvent, not the event the viewport was computed for, so a
                // null current event throws here whenever zoomLevel is null.
                if ((_currentTripEvent.CurrentAction == TripEvent.Action.EXIT_VEHICLE) ||
                    (_currentTripEvent.CurrentAction == TripEvent.Action.WALK_ARRIVE))
                    zoomLevel -= 3;

                if (zoomLevel < CurrentMapConfig.EvletroMapSettings.MinZoom)
                    zoomLevel = CurrentMapConfig.EvletroMapSettings.MinZoom;
            }

            MapView.MoveTo(center.X, center.Y, zoomLevel.Value, ANIMATION_DURATION);
            // The rotation animates from the map's present rotation over the same 8000 ms as the
            // move, so both end together.
            MapView.AnimationCoordinator.AddAnimation(new MapRotationAnimation(MapView.Rotation, rotation, ANIMATION_DURATION));
            
            // if the current position moved -> trigger the animation
            if (moveCurrentPosition)
            {
                if (_locationManager?.LastPosition != null)
                {
                    // On the first call _lastCurrentPosition is still zero, so the previous
                    // position equals the new one and the marker does not jump.
                    Point previousPosition = _lastCurrentPosition.IsZero
                        ? new Point(_locationManager.LastPosition.Longitude, _locationManager.LastPosition.Latitude)
                        : _lastCurrentPosition;
                    Point newPosition = new Point(_locationManager.LastPosition.Longitude, _locationManager.LastPosition.Latitude);

                    // A zero point means no usable position. Animating from or to it would slide
                    // the marker across the map.
                    if (!previousPosition.IsZero && 
                        !newPosition.IsZero)
                        MapView.AnimationCoordinator.AddAnimation(new CurrentPositionMoveAnimation(previousPosition, newPosition, ANIMATION_DURATION));

                    _lastCurrentPosition = newPosition;
                }
            }

            EvletroLogger.i("NavigationMapHandler SetViewport: " + center);
        }

        private Point ConvertoToWGS84(Point mapPoint)
        {
            Point transformedPoint = Point.Zero;

            var sourcePoint = new double[2] { mapPoint.X, mapPoint.Y };
            bool success = Mdv.CoordTrafo.CoordTrafo.Instance.Transform(MapView.MapSettings.Crs.Code, sourcePoint, out var targetPoint);
            if (success)
            {
                transformedPoint = new Point();
                transformedPoint.X = targetPoint[0];
                transformedPoint.Y = targetPoint[1];
            }

            return transformedPoint;
        }

        /// <summary>
        /// determines whether the map is allowed to move the current point to center
        /// this is always allowed when forced, otherwise not without a current trip event or for an enter event
        /// </summary>
        /// <param name="forceMoveToCenter"></param>
        /// <returns></returns>
        private bool AllowMovePointToCenter(bool forceMoveToCenter)
        {
            if (forceMoveToCenter)
            {
                return true;
            }
            else if (_currentTripEvent == null || TripEvent.IsEnterEvent(_currentTripEvent))
            {
                return false;
            }

            return true;
        }

        public override void CenterToCurrentPosition(bool animate, double animationDuration = 400)
        {
            // The requested duration is ignored. Navigation always uses the 8000 ms camera
            // duration.
            base.CenterToCurrentPosition(animate, ANIMATION_DURATION);
        }

        /// <summary>
        /// updates or draws a new turn instruction layer based on the provided trip event  
        /// </summary>
        /// <param name="tripEvent"></param>
        /// <param name="modus">User draws the turn instruction even if the user moved the viewport -> for the tap-action</param>
        private void UpdateTurnInstructionArrow(TripEvent tripEvent, TurnInstructionUpdateModus modus)
        {
            // System updates are skipped while the user controls the viewport. User updates, such
            // as taps, always draw.
            if (tripEvent == null || _currentTrip == null || (modus.Equals(TurnInstructionUpdateModus.System) && !_centerView.IsAutoCenterEnabled)) { return; }

            // remove current turn instruction
            if (_currentTurnInstructionLayer != null)
            {
                MapView.RemoveLayer(_currentTurnInstructionLayer);
                _currentTurnInstructionLayer = null;
            }

            _currentTurnInstructionLayer = new EvletroSkiaTurnInstructionLayer(tripEvent, _currentTrip);

            MapView.AddLayer(_currentTurnInstructionLayer);
        }

        private void CenterToEnterVehicle()
        {
            // center on the vehicle's stop if its coordinates are known
            if ((_currentTripEvent?.Location?.CoordX ?? -1) != -1 &&
                (_currentTripEvent?.Location?.CoordY ?? -1) != -1)
                SetViewport(new Point(_currentTripEvent.Location.CoordX, _currentTripEvent.Location.CoordY),
                             _currentTripEvent.Location.Level, null, 0f, true);

            UpdateVeloc();
        }

        /// <summary>
        /// Handles outdoor walking legs. It centres on the position snapped to the route and keeps
        /// the rotation from the previous viewport.
        /// </summary>
        private void CenterAndRotateToITRoute(TripEvent tripEvent, bool isNewPositionAvailable = false)
        {
            if (!IsWalkAction(tripEvent)) return;
            Route route = GetCurrenRoute(_currentTrip, tripEvent.PartialTripIndex);
            if (route == null) return;

            // we don't want to perform any rotation indoor
            if ((tripEvent.Predecessor != null && tripEvent.Predecessor.IsIndoor()) ||
                (tripEvent.Predecessor == null && tripEvent.IsIndoor()))
            {
                CenterAndRotateToIndoorWalk(tripEvent);
                return;
            }

            Point tripEventPosition = new Point(tripEvent.Location.CoordX, tripEvent.Location.CoordY);
            int levelToShow = tripEvent.Location.Level;

            // A changed event means the user or system moved to a new instruction. The GPS
            // position is then ignored for this call, so the camera shows the new event.
            bool isITEventChanged = tripEvent != _currentTripEvent;

            // current position available? -> we want to move our arrow in the right direction
            // and to rotate the map, in which the arrow is pointing the upper direction
            if (_locationManager == null) { return; }

            // The GPS position replaces the event position only if it is under 60000 ms (one
            // minute) old and the event is unchanged.
            if (_locationManager.LastPosition?.TimeStamp is long measurementDateTimeStamp
                && DateTimeHelper.Now() - measurementDateTimeStamp < 60000
                && !isITEventChanged)
            {
                Odv odv = _locationManager.LastPosition.GetAsCoordinateType(tripEvent.Location.MapName);

                tripEventPosition.X = odv.CoordX;
                tripEventPosition.Y = odv.CoordY;
                levelToShow = _locationManager.LastPosition.Level;
            }

            EvletroLogger.v("NavigationCamera: CenterAndRotateToITRoute (outdoor) level " + levelToShow);

            // Snapping tolerance is 1 map unit on the given level. On failure the raw position is
            // used below.
            if (route.SnapPointToRoute(tripEventPosition, 1d, levelToShow, out Point? snappedPoint, out Point? extendedPoint))
            {
                Point viewportCenter = snappedPoint.Value;

                Point eventPoint = new Point(tripEvent.Location.CoordX, tripEvent.Location.CoordY);

                // Within 20 units the snapped point is close enough to the event to centre on it
                // alone.
                if (viewportCenter.Distance(eventPoint) < 20)   // nearby
                {
                    SetViewport(snappedPoint.Value, levelToShow, null, _lastCenterParameters.Rotation); // center exactly at the snapped point if that is near to the odv
                }
                else if (viewportCenter.Distance(eventPoint) > 100) // far away
                {
                    eventPoint = extendedPoint.Value;   // use the extended point if the snapped one is far away

                    // move the point along the route if it is too near to the snapped point
                    if (viewportCenter.Distance(eventPoint) < 20)
                    {
                        var closestRoutePoint = route.GetClosestPointTo(viewportCenter.X, eventPoint.Y);
                        var movedOdv = route.GetRoutePointAfterMeters(closestRoutePoint, 20);
                        if (movedOdv != null)
                        {
                            eventPoint.X = movedOdv.CoordX;
                            eventPoint.Y = movedOdv.CoordY;
                        }
                    }

                    CenterBetweenPoints(viewportCenter, eventPoint, tripEvent.Location.Level);
                }
                else    // points have some distance (50m)
                {
                    // center between the snappedPoint
                    CenterBetweenPoints(viewportCenter, eventPoint, tripEvent.Location.Level);
                }
            }
            else {
                // snapping failed - fall back to the raw tripInfo
                SetViewport(tripEventPosition, levelToShow, null, _lastCenterParameters.Rotation);
            }
        }
        
        /// <summary>
        /// determines all TripEvents near the current odvStart and odvEnd and
        /// calculates the BoundingBox of these
        /// also, we involve the waiting position on the platform here for getting the correct rotation of the upcoming route
        /// </summary>
        /// <param name="tripEvent"></param>
        private void CenterAndRotateToIndoorWalk(TripEvent tripEvent)
        {
            int mapViewLevel = DetermineLevelToShow(tripEvent);

            EvletroLogger.v("NavigationCamera: CenterAndRotateToIndoorWalk level " + mapViewLevel);

            // Framing starts at the predecessor because DetermineLevelToShow also takes the level
            // from it.
            TripEvent levelStartEvent = tripEvent.Predecessor ?? tripEvent;

            // Walks back through consecutive indoor predecessors on the shown level, so the whole
            // stretch on that floor is framed.
            while (levelStartEvent.Predecessor != null && levelStartEvent.Predecessor.IsIndoor() && levelStartEvent.Predecessor.Location.Level == mapViewLevel)
                levelStartEvent = levelStartEvent.Predecessor;

            TripEvent levelEndEvent = tripEvent;

            // Walks forward the same way while events stay indoor and on the shown level.
            while (levelEndEvent.IsIndoor() && levelEndEvent.Successor != null && levelEndEvent.Successor.Location.Level == mapViewLevel)
                levelEndEvent = levelEndEvent.Successor;

            Point p1 = new Point(levelStartEvent.Location.CoordX, levelStartEvent.Location.CoordY);
            Point p2 = new Point(levelEndEvent.Location.CoordX, levelEndEvent.Location.CoordY);

            CenterBetweenPoints(p1, p2, mapViewLevel);
        }

        private void CenterBetweenPoints(Point p1, Point p2, int level)
        {
            // Each side is padded by 10 map units. For example, points (0,0) and (30,40) give a 50
            // × 60 box centred on (15,20).
            double minX = Math.Min(p1.X, p2.X) - 10;
            double minY = Math.Min(p1.Y, p2.Y) - 10;
            double maxX = Math.Max(p1.X, p2.X) + 10;
            double maxY = Math.Max(p1.Y, p2.Y) + 10;

            Rectangle walkBbox = Rectangle.Create(minX, minY, maxX - minX, maxY - minY);

            float newZoom = MapView.MapSettings.FittingZoomlevelForSize(walkBbox.Size, MapView.RenderSize, MapView.PointPixelRatio, out bool fittable);

            // The zoom cap depends on whether the current event is indoor, not on the two points
            // passed in.
            if (_currentTripEvent.IsIndoor() && newZoom > CurrentMapConfig.ZoomlevelInterchangeIndoor)
            {
                // Limit zoom level to sensible levels
                newZoom = CurrentMapConfig.ZoomlevelInterchangeIndoor;
            }
            else if (newZoom > CurrentMapConfig.ZoomlevelInterchange)
            {
                // Limit zoom level to sensible levels
                newZoom = CurrentMapConfig.ZoomlevelInterchange;
            }

            // If the box cannot fit at any zoom, fall back to the last viewport or the event
            // location rather than use an unusable zoom.
            if (fittable)
            {
                // The map rotates toward the direction from p1 to p2, so the walk from start to
                // end runs along the screen.
                SetViewport(new Point(walkBbox.MidX, walkBbox.MidY), level, newZoom, (float)GetBearing(p1.Y, p1.X, p2.Y, p2.X), true);
            }
            else
            {
                CenterToLastParametersOrTripEvent(_currentTripEvent, true);
            }
        }

        private void CenterToLastParametersOrTripEvent(TripEvent tripEvent, bool forceAllowMoveToCenter = false, float rotation = 0f)
        {
            // The saved viewport is reused only if it was stored within the last 20 seconds.
            // Otherwise the event location is used.
            if (_lastCenterParameters.SecondsSinceLastUpdate > 0 && _lastCenterParameters.SecondsSinceLastUpdate < 20)
            {
                RestoreViewport(forceAllowMoveToCenter);
            }
            else if (tripEvent?.Location?.CoordX != -1 &&
                     tripEvent?.Location?.CoordY != -1)
            {
                SetViewport(new Point(tripEvent.Location.CoordX, tripEvent.Location.CoordY), tripEvent.Location.Level, null, rotation);
            }
        }

        private void CenterToBoundingBox(Rectangle boundingBox, int level = 0)
        {
            float zoom = MapView.MapSettings.FittingZoomlevelForSize(boundingBox.Size, MapView.RenderSize, MapView.PointPixelRatio, out bool isFittable);
            if (isFittable)
            {
                SetViewport(new Point(boundingBox.MidX, boundingBox.MidY), level, zoom, 0f, true);
            }
            else
            {
                CenterToLastParametersOrTripEvent(_currentTripEvent, true);
            }
        }

        /// <summary>
        /// depending on the given tripEvent returns the corresponding level
        /// </summary>
        /// <param name="tripEvent"></param>
        /// <returns></returns>
        private int DetermineLevelToShow(TripEvent tripEvent)
        {
            // Indoors the level of the previous event is shown, where the user is still walking.
            if (tripEvent.Predecessor != null) {
                return tripEvent.Predecessor.Location.Level;
            }

            return tripEvent.Location.Level;
        }

        /// <summary>
        /// saves all parameters for the latest viewport
        /// </summary>
        /// <param name="center"></param>
        /// <param name="level"></param>
        /// <param name="zoomlevel"></param>
        /// <param name="rotation"></param>
        private void SaveViewport(Point center, int? level, float? zoomlevel, float rotation)
        {
            _lastCenterParameters.Center = center;
            _lastCenterParameters.Level = level;
            _lastCenterParameters.Zoomlevel = zoomlevel;
            _lastCenterParameters.IsUpdated = true;
            _lastCenterParameters.Rotation = rotation;
            _lastCenterParameters.Timestamp = DateTimeHelper.Now();
        }

        /// <summary>
        /// restores the last saved viewport
        /// </summary>
        /// <param name="forceMoveToCenter"></param>
        private void RestoreViewport(bool forceMoveToCenter = false)
        {
            // no viewport has been saved yet
            if (!_lastCenterParameters.IsUpdated) return;

            SetViewport(_lastCenterParameters.Center, _lastCenterParameters.Level, _lastCenterParameters.Zoomlevel, _lastCenterParameters.Rotation, forceMoveToCenter);
        }

        protected override void UpdateVeloc()
        {
            // An empty veloc base URL disables live vehicle positions entirely.
            if (string.IsNullOrEmpty(AppConfig.Instance.EfaConfigs["Efa1"].VelocRequest_BaseUrl)) return;

            // no veloc for not enter-event - stop old veloc
            if (_currentTripEvent == null ||
                !TripEvent.IsEnterEvent(_currentTripEvent))
                StopVeloc();
            // veloc for enter events
            else
            {
                InitVeloc();
                _velocManager?.UpdateState(MapView.Viewport, MapView.Zoomlevel);
            }
        }

        protected override void InitVeloc()
        {
            // veloc not activated
            if (string.IsNullOrEmpty(AppConfig.Instance.EfaConfigs["Efa1"].VelocRequest_BaseUrl)) return;

            // The manager is created once with the line of the event current at that time.
            if (_velocManager == null)
            {
                _velocManager = new NavigationVelocManager(_currentTripEvent.Line);
                _velocManager.VelocLayerChanged += VelocManager_OnVelocLayerChanged;
                _velocManager.NoVelocFound += VelocManager_NoVelocFound;
            }
        }

        /// <summary>
        /// With no vehicle found, the camera returns to the recent viewport or the event.
        /// </summary>
        private void VelocManager_NoVelocFound(object sender, EventArgs e)
        {
            CenterToLastParametersOrTripEvent(_currentTripEvent, true);
        }
        
        protected override void VelocManager_OnVelocLayerChanged(object sender, Dictionary<string, VelocSkiaImageLayer> newVelocImageLayers)
        {
            // no new veloc - cancel bounding box action
            if (newVelocImageLayers == null || newVelocImageLayers.Count == 0)
            {
                base.VelocManager_OnVelocLayerChanged(sender, newVelocImageLayers);
                return;
            }

            // we have to filter for the area nearest to the actual point - maybe we get more veloc-Areas 
            var filteredVelocLayers = FindNearestVeloc(newVelocImageLayers, _currentTripEvent);

            // only the nearest veloc is displayed
            if (filteredVelocLayers != null && _currentTripEvent != null)
            {
                Dictionary<string, VelocSkiaImageLayer> singleLayer = new Dictionary<string, VelocSkiaImageLayer>();
                singleLayer.AddOrReplace(filteredVelocLayers?.Key, filteredVelocLayers?.Value);

                base.VelocManager_OnVelocLayerChanged(sender, singleLayer);

                // calculate bounding box between actual position and veloc position

                Point mapViewPosition;
                // With a position from the last 10 seconds the last centre is used, because it
                // follows the GPS. Otherwise the event's stop is used.
                if (EvletroLocationManager.HasPositionNotOlderThanSeconds(10))
                {
                    mapViewPosition = _lastCenterParameters.Center;
                }
                else
                {
                    mapViewPosition = new Point(_currentTripEvent.Location.CoordX, _currentTripEvent.Location.CoordY);
                }

                Rectangle velocBbox = new Rectangle(mapViewPosition, filteredVelocLayers.Value.Value.Center);
                // Enlarging by 10 % keeps the position and the vehicle away from the screen edges.
                velocBbox.Scale(1.1);   // center to a little bit bigger rectangle

                CenterToBoundingBox(velocBbox);
            }
        }

        /// <summary>
        /// Returns null for empty input or a missing event location. On equal distances the first
        /// entry found wins.
        /// </summary>
        private KeyValuePair<string, VelocSkiaImageLayer>? FindNearestVeloc(Dictionary<string, VelocSkiaImageLayer> newVelocImageLayers, TripEvent tripEvent)
        {
            KeyValuePair<string, VelocSkiaImageLayer>? overallAreaNearest = null;
            if (newVelocImageLayers == null || newVelocImageLayers.Count == 0
                || tripEvent == null || tripEvent.Location == null) return overallAreaNearest;

            double dist = double.MaxValue;
            string velocAreaNearestKey = string.Empty;

            foreach (var item in newVelocImageLayers)
            {
                var currentDistance = tripEvent.Location.DistanceTo(item.Value.Veloc.CurrentLocation.CoordX, item.Value.Veloc.CurrentLocation.CoordY);
                if (currentDistance < dist)
                {
                    dist = currentDistance;
                    velocAreaNearestKey = item.Key;
                }
            }

            overallAreaNearest = new KeyValuePair<string, VelocSkiaImageLayer>(velocAreaNearestKey,
                                                                               newVelocImageLayers[velocAreaNearestKey]);
            return overallAreaNearest;
        }

        public void UpdateMapInstructionView(View view)
        {
            MainThreadHelper.InvokeOnMainThread(() => {
                MapView.UpdateAdditionalElementsView(view, MapAdditionalElementsView.AdditionalElementType.Instruction);
            });
        }

        public void RemoveTurnInstructionView()
        {
            // remove turn instruction
            if (_currentTurnInstructionLayer != null)
            {
                MapView.RemoveLayer(_currentTurnInstructionLayer);
                _currentTurnInstructionLayer = null;
            }

            // remove turn instruction inner view
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                MapView.RemoveAdditionalElementsView(MapAdditionalElementsView.AdditionalElementType.Instruction);
            });
        }

        private double CalculateMapRotationBasedOnTripEvent(TripEvent tripEvent, Trip trip)
        {
            // incorrect input/data
            if (tripEvent == null || trip == null) { return 0; }
            // A -1 index or one past the partial trip count has no route, so 0 (no rotation) is
            // returned.
            if (tripEvent.PartialTripIndex == -1 || (tripEvent.PartialTripIndex != -1 && trip.PartialTripCount <= tripEvent.PartialTripIndex)) { return 0; }

            Odv tripEventPoint = tripEvent.Location;
            Route partialTripRoute = trip.PartialTrips[tripEvent.PartialTripIndex].Route;

            for (int i = 0; i < partialTripRoute.NumRoutePoints - 1; i++)
            {
                RoutePoint startPoint = partialTripRoute.Points[i];

                // Route point within 0.1 of the event. The bearing comes from the previous point
                // toward it, or for the first point toward the next one.
                if (tripEventPoint.DistanceTo((float)startPoint.X, (float)startPoint.Y) < 0.1f)
                {
                    if (i > 0)
                    {
                        RoutePoint endPoint = partialTripRoute.Points[i - 1];
                        return GetBearing(endPoint.Y, endPoint.X, startPoint.Y, startPoint.X);
                    }
                    else if (i == 0 && partialTripRoute.NumRoutePoints > 1)
                    {
                        RoutePoint endPoint = partialTripRoute.Points[i + 1];
                        return GetBearing(startPoint.Y, startPoint.X, endPoint.Y, endPoint.X);
                    }

                }
            }

            return 0;
        }

        /// <summary>
        /// Atan2 gives an angle counter-clockwise from the x axis. "-atan2 + π/2" turns it into a
        /// clockwise angle from the y axis, and the branches below then shift it by half a turn.
        /// For example, a step due east (dY 0, dX 1) gives π/2, then π/2 + π = 3π/2.
        /// </summary>
        private double GetBearing(double yFrom, double xFrom, double yTo, double xTo)
        {
            double dY = yTo - yFrom;
            double dX = xTo - xFrom;
            double u = Math.Atan2(dY, dX) * -1 + (Math.PI / 2);

            // Brings u into [0, 2π) before the half-turn shift. An exact 0 is in neither branch
            // and stays unshifted.
            if (u < 0)
            {
                u = u + 2 * Math.PI;
            }

            if (u > 0 && u <= Math.PI)
            {
                u += Math.PI;
            }
            else if (u > Math.PI && u <= 2 * Math.PI)
            {
                u -= Math.PI;
            }

            return EvletroMapGeometryHelper.NormalizeRad(u);
        }

        private bool IsWalkAction(TripEvent tripEvent)
        {
            if (tripEvent == null) return false;
            if (TripEvent.Action.WALK.Equals(tripEvent?.ParentEvent?.CurrentAction)
                || TripEvent.Action.WALK.Equals(tripEvent?.CurrentAction)) return true;

            return false;
        }

        private Route GetCurrenRoute(Trip trip, int ptIndex)
        {
            // Out-of-range indices, including -1, give null instead of throwing.
            if (ptIndex < 0 || ptIndex > trip.PartialTripCount - 1) return null;

            return trip.PartialTrips[ptIndex].Route;
        }

        protected override void MapView_OnClickEvent(object sender, ClickEventArgs e)
        {
        }

        protected override void MapView_OnLongPressEvent(object sender, LongPressEventArgs e)
        {
        }

        public override void OnMapViewPause(bool unregister = true, bool keepBottomView = false)
        {
            StopVeloc();

            if (unregister)
                UnSubscribeToLifecyleEvents();
        }

        public void UpdateTripEvent(TripEvent tripEvent, int childIndex)
        {
            // veloc stoppen, falls wir in keinem enter mehr sind
            if (tripEvent == null || !TripEvent.IsEnterEvent(tripEvent))
                StopVeloc();

            // A child event is used only for non-enter events with an index inside ChildEvents.
            // Enter events always stay whole.
            if (childIndex != -1 &&
                tripEvent?.ChildEvents?.Count > childIndex &&
                !TripEvent.IsEnterEvent(tripEvent))
                _currentTripEvent = tripEvent.ChildEvents[childIndex];
            else
                _currentTripEvent = tripEvent;
        }

        public void UpdateTrip(Trip trip)
        {
            _currentTrip = trip;
            // Invalidates the saved viewport so RestoreViewport cannot jump to a place on the old
            // trip.
            _lastCenterParameters.IsUpdated = false;
        }

        /// <summary>
        /// Detaches every handler this class registered, so a torn-down handler no longer moves the
        /// map.
        /// </summary>
        public void TearDown()
        {
            if (_velocManager != null)
            {
                _velocManager.VelocLayerChanged -= VelocManager_OnVelocLayerChanged;
                _velocManager.NoVelocFound -= VelocManager_NoVelocFound;
            }

            if (MapView != null)
            {
                MapView.OnUserChangedMapViewport -= MapView_OnUserChangedMapViewport;
            }

            if (_centerView != null)
            {
                _centerView.CenterModusActivated -= CenterView_CenterModusActivated;
            }

            _recenterTimer?.Stop();
            StopVeloc();
        }

    }
}
