using System;
using System.Collections.Generic;
using System.Timers;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Navigation.Recording;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Xamarin.Forms;

namespace Com.Evletro.Common.Navigation.Observer
{
    /// <summary>
    /// Watches the device position during a navigation. Each new fix is recorded and reported, so
    /// the policy can compare it with the trip; when no fix arrives for LOCATION_TIMEOUT or the
    /// location fails, the location counts as unavailable until the next fix.
    /// </summary>
    public class LocationObserver : NavigationObserver
    {
        /// <summary>Milliseconds without a fix after which the location counts as lost.</summary>
        public static long LOCATION_TIMEOUT = 30000;

        /// <summary>Metres within which a position counts as at a stop of the trip.</summary>
        public static int SNAPPING_RADIUS_OF_TRIP_EVENT = 30;

        /// <summary>Metres within which a position counts as on a train's route.</summary>
        public static double SNAPPING_RADIUS_OF_TRAIN_TRIP_EVENT = 100;

        /// <summary>Metres within which a position counts as on a walking route.</summary>
        public static double SNAPPING_RADIUS_OF_WALK_EVENT = 50;

        private readonly EvletroLocationManager _locationManager;
        private Timer _timeoutTimer;
        private long _lastPositionTime;

        public NavigationRecording Recording { get; set; }

        public LocationObserver(Odv destination, Trip trip, List<TripEvent> tripEvents, EvletroLocationManager locationManager)
            : base(destination, trip, tripEvents)
        {
            _locationManager = locationManager;
        }

        public override void Start(bool isNewNavigation = true)
        {
            if (_locationManager != null)
            {
                _locationManager.OnPositionUpdate += LocationManager_OnPosition;
                _locationManager.OnPositionAquired += LocationManager_OnPosition;
                _locationManager.OnPositionError += LocationManager_OnPositionError;
            }
            _lastPositionTime = DateTimeHelper.Now();
            _timeoutTimer = new Timer(1000);
            _timeoutTimer.Elapsed += (sender, e) => Device.BeginInvokeOnMainThread(CheckTimeout);
            _timeoutTimer.Start();
        }

        public override void Stop(bool navigationEnded, bool resetTracking)
        {
            if (_locationManager != null)
            {
                _locationManager.OnPositionUpdate -= LocationManager_OnPosition;
                _locationManager.OnPositionAquired -= LocationManager_OnPosition;
                _locationManager.OnPositionError -= LocationManager_OnPositionError;
            }
            _timeoutTimer?.Stop();
        }

        /// <summary>
        /// Handles a position as if the device had delivered it, e.g. while a recording plays.
        /// </summary>
        public void FakeNewPosition(EvletroPosition position)
        {
            HandleNewPosition(position, false);
        }

        private void LocationManager_OnPosition(object sender, EvletroPosition position)
        {
            HandleNewPosition(position, true);
        }

        private void LocationManager_OnPositionError(object sender, LocationManagerArgs e)
        {
            SetLocationAvailable(false);
        }

        private void HandleNewPosition(EvletroPosition position, bool record)
        {
            _lastPositionTime = DateTimeHelper.Now();
            if (record && Recording != null && !Recording.IsPlaying)
            {
                Recording.AddEvent(new NavigationRecordingEvent(Recording, position));
            }
            SetLocationAvailable(true);
            OnNavigationEvent?.Invoke(new EmptyUpdateEventArgs(this));
        }

        private void CheckTimeout()
        {
            if (_isLocationAvailable && DateTimeHelper.Now() - _lastPositionTime > LOCATION_TIMEOUT)
            {
                SetLocationAvailable(false);
            }
        }
    }
}
