/*
 * Coordinates one navigation session. A start method turns a trip into a flat list of trip events,
 * creates the observers and a policy, and can also start a recording. Observers report to
 * OnNavigationEvent, which records each event and hands it to the policy. The policy answers
 * through HandlePolicyAction, which moves the current event index, pushes it to every observer and
 * forwards the action to OnNavigationAction subscribers. UpdateTrip and Stop change the trip,
 * event list, indexes and last policy action together, and UpdateTrip relies on the tracking
 * observer that a start creates.
 */
namespace Com.Evletro.Common.Navigation 
{
    using Com.Evletro.Common.Efa.Basic;
    using Com.Evletro.Common.Navigation.Events;
    using Com.Evletro.Common.Navigation.Observer;
    using Com.Evletro.Common.Navigation.Policies;
    using Com.Evletro.Common.Navigation.Recording;
    using Com.Evletro.Common.Navigation.Views;
    using Com.Evletro.Common.Util;
    using Com.Evletro.Common.Util.Location;
    using System;
    using System.Collections.Generic;
    using static Com.Evletro.Common.Util.Keys;

    /// <summary>
    /// The constructor does no work; nothing runs until one of the start methods or StartPlayback
    /// is called.
    /// </summary>
    public class NavigationController
    {
        private NavigationPolicy _currentPolicy = null;
        private Trip _currentTrip = null;
        /// <summary>
        /// Position of the current event in _currentTripEvents. It starts at 0, is set from the
        /// policy's NewTripEvent actions, and is -1 after Stop.
        /// </summary>
        private int _currentTripEventIndex;
        /// <summary>
        /// Index of the active child event inside the current event, with -1 meaning none; it is
        /// reset to -1 whenever navigation starts at the first event.
        /// </summary>
        private int _currentTripChildEventIndex = -1;
        private Odv _destination = null;
        /// <summary>
        /// Generated from _currentTrip and regenerated on every start and in UpdateTrip, so the
        /// indexes always refer to the latest generated list.
        /// </summary>
        private List<TripEvent> _currentTripEvents = null;
        private LocationObserver _locationObserver = null;
        private DynamicRealtimeObserver _realtimeObserver = null;
        /// <summary>
        /// Set only when auto recording is enabled or during playback. Stop does not null it, so
        /// the state-based Start reuses it.
        /// </summary>
        private NavigationRecording recording = null;
        private TimeObserver _timeObserver = null;
        private TrackingObserver _trackingObserver = null;
        private UserInputObserver _userInputObserver = null;

        /// <summary>
        /// Last NewTripEvent action from the policy, null until the first one arrives. UpdateTrip
        /// uses its event to find the matching position in a regenerated list, then re-raises it to
        /// subscribers.
        /// </summary>
        private NewTripEventActionArgs _lastTripEventAction = null;

        /// <summary>
        /// Holds every observer added through AddObserver; Stop stops them all and clears the list.
        /// </summary>
        private List<NavigationObserver> _observers = new List<NavigationObserver>();

        /// <summary>
        /// Snapshot of the navigation position, used to save it and later pass it to the
        /// state-based Start. The setter only overwrites fields and neither restarts observers nor
        /// updates the policy.
        /// </summary>
        public NavigationControllerState CurrentState {
            get {
                return new NavigationControllerState() {
                    currentTrip = _currentTrip,
                    currentTripEventChildIndex = _currentTripChildEventIndex,
                    currentTripEventIndex = _currentTripEventIndex,
                    currentTripEvents = _currentTripEvents,
                    destination = _destination,
                    lastTripEventAction = _lastTripEventAction
                };
            }

            set {
                _currentTrip = value.currentTrip;
                _currentTripEvents = value.currentTripEvents;
                _currentTripEventIndex = value.currentTripEventIndex;
                _currentTripChildEventIndex = value.currentTripEventChildIndex;
                _destination = value.destination;
                _lastTripEventAction = value.lastTripEventAction;
            }
        }

        public UserInputObserver UserInput {
            get { return _userInputObserver; }
        }

        public NavigationController()
        {

        }

        public delegate void OnNavigationActionDelegate(NavigationPolicyActionArgs args);

        /// <summary>
        /// Receives every action the policy raises, after the controller has applied it, plus the
        /// last action re-raised by UpdateTrip; null means no subscriber.
        /// </summary>
        public OnNavigationActionDelegate OnNavigationAction { get; set; }

        /// <summary>
        /// Wires the observer's events into OnNavigationEvent and seeds it with the current
        /// indexes, so callers must set the indexes before adding. With startImmediately false the
        /// observer is only registered, which StartPlayback needs before the recording is loaded.
        /// </summary>
        protected void AddObserver(NavigationObserver obs, bool startImmediately = true)
        {
            obs.OnNavigationEvent += this.OnNavigationEvent;
            obs.SetCurrentTripEventIndex(_currentTripEventIndex, _currentTripChildEventIndex);
            _observers.Add(obs);
            if (startImmediately)
            {
                obs.Start(true);
            }
        }

        /// <summary>
        /// Creates a new PublicTransportPolicy on every call, subscribes HandlePolicyAction to it
        /// and copies in the current trip, events and indexes, so those fields must be set first.
        /// </summary>
        protected void DetermineActivePolicy()
        {
            _currentPolicy = new PublicTransportPolicy();
            _currentPolicy.OnPolicyActionTriggered += this.HandlePolicyAction;

            _currentPolicy.CurrentTrip = _currentTrip;
            _currentPolicy.CurrentTripEvents = _currentTripEvents;
            _currentPolicy.CurrentTripEventIndex = _currentTripEventIndex;
            _currentPolicy.CurrentTripEventChildIndex = _currentTripChildEventIndex;
        }

        /// <summary>
        /// Applies a policy action to the controller's state before passing it on to
        /// OnNavigationAction subscribers.
        /// </summary>
        protected void HandlePolicyAction(NavigationPolicyActionArgs action)
        {
            EvletroLogger.d("Navigation: Action triggered: " + action.ToString());

            if(action is NewTripEventActionArgs) {
                // The previous event is kept so that a change notice is logged only when the
                // policy moves to a different event.
                TripEvent lastEvent = _lastTripEventAction?.NewTripEvent;
                _lastTripEventAction = (NewTripEventActionArgs) action;

                // The index is looked up rather than taken from the action, so it refers to this
                // controller's list; for example, an action naming the third event gives index 2.
                int index = _currentTripEvents.IndexOf(((NewTripEventActionArgs)action).NewTripEvent);
                _currentTripEventIndex = index;
                _currentTripChildEventIndex = ((NewTripEventActionArgs)action).ChildEventIndex;

                // Every observer gets the new position so that its checks follow the same event as
                // the policy.
                foreach(NavigationObserver obs in _observers) {
                    obs.SetCurrentTripEventIndex(index, ((NewTripEventActionArgs)action).ChildEventIndex);
                }

                TripEvent currentTripEvent = _currentTripEvents[_currentTripEventIndex];
                // Repeated actions for the same event, such as a change of child index only, are
                // not logged again.
                if (lastEvent == null || lastEvent != ((NewTripEventActionArgs)action).NewTripEvent)
                {
                    _trackingObserver.LogNotification($"Changing to: {currentTripEvent.Description()}");
                }
            }

            if(action is RealtimeStatusActionArgs)
            {
                // Logs the realtime availability the policy reports.
                _trackingObserver.LogNotification($"Server is now: {(((RealtimeStatusActionArgs)action).RealtimeAvailable?"avalable":"not available")}");
            }

            
            // Every action, of any type, reaches subscribers after the state above has been
            // updated.
            OnNavigationAction?.Invoke(action);
        }

        /// <summary>
        /// Creates the observers in a fixed order, each built from the current destination, trip
        /// and event list and registered through AddObserver.
        /// </summary>
        private void InitObservers(EvletroLocationManager locMgr, bool startImmediately)
        {
            _realtimeObserver = new DynamicRealtimeObserver(_destination, _currentTrip, _currentTripEvents);
            AddObserver(_realtimeObserver, startImmediately);

            _timeObserver = new TimeObserver(_destination, _currentTrip, _currentTripEvents);
            AddObserver(_timeObserver, startImmediately);

            _trackingObserver = TrackingObserver.CreateInstance(_destination, _currentTrip, _currentTripEvents, locMgr);
            AddObserver(_trackingObserver, startImmediately);

            // A LocationObserver is added only when the tracking factory returned the empty
            // variant; otherwise _locationObserver stays null, which the recording setup checks.
            if (_trackingObserver.GetType() == typeof(EmptyTrackingObserver))
            {
                _locationObserver = new LocationObserver(_destination, _currentTrip, _currentTripEvents, locMgr);
                AddObserver(_locationObserver, startImmediately);
            }
            

            _userInputObserver = new UserInputObserver(_destination, _currentTrip, _currentTripEvents);
            AddObserver(_userInputObserver, startImmediately);
        }

        /// <summary>
        /// Starts a fresh navigation at the first event and returns false only if no policy was
        /// created. startType can then move the policy straight to the first real event or into the
        /// first vehicle.
        /// </summary>
        public bool Start(Trip trip, Odv destination, EvletroLocationManager locMgr = null, NavigationStartType startType = NavigationStartType.DEFAULT)
        {
            EvletroLogger.i("Navigation: Starting navigation to destination: " + destination);
            // trip must not be null, because its ToDetailedString is called before anything else.
            EvletroLogger.i("Navigation: Starting with trip: \n" + trip.ToDetailedString());
            _currentTrip = trip;
            _destination = destination;
            _currentTripEvents = TripEvent.GenerateFromTrip(_currentTrip, true);
            _currentTripEventIndex = 0;
            _currentTripChildEventIndex = -1;

            // The indexes are set before this call so that AddObserver seeds every observer with
            // event 0 and no child.
            InitObservers(locMgr, true);

            // The tracking observer exists only after InitObservers, so this log must follow it.
            _trackingObserver.LogNotification("New trip: " + _currentTrip.ToDetailedString());

            DetermineActivePolicy();

            if (_currentPolicy == null)
            {
                return false;
            }

            // The recording gets the controller and every observer before StartRecording;
            // _locationObserver may be null here and then gets no link back to the recording.
            if (AppConfig.Instance.Navigation_EnableAutoRecording)
            {
                recording = new NavigationRecording(_destination, _currentTrip);
                recording.Controller = this;
                recording.LocationObserver = _locationObserver;
                recording.RealtimeObserver = _realtimeObserver;
                recording.TimeObserver = _timeObserver;
                recording.UserInputObserver = _userInputObserver;
                if (_locationObserver != null)
                {
                    _locationObserver.Recording = recording;
                }
                recording.StartRecording();
            }

            // With DEFAULT the policy stays at event 0 with no child; the other two values hand
            // the choice of starting event to the policy.
            if (startType == NavigationStartType.AT_FIRST_EVENT)
            {
                _currentPolicy.ForceFirstRealTripEvent();
            }
            else if (startType == NavigationStartType.INSIDE_FIRST_VEHICLE)
            {
                _currentPolicy.ForceStartInsideVehicle();
            }

            // Logger recording is switched on for the whole session and switched off in Stop only
            // when the last assigned trip is cleared.
            EvletroLogger.IsRecording = true;
            return true;
        }

        /// <summary>
        /// Resumes a navigation from a saved state. The event list is regenerated from the saved
        /// trip while the saved indexes are reused, so they match only if generation yields the
        /// same order. No start type is applied here.
        /// </summary>
        public bool Start(NavigationControllerState state, EvletroLocationManager locMgr = null)
        {
            EvletroLogger.i("Navigation: Starting navigation to destination: " + state.destination?.ToString());
            EvletroLogger.i("Navigation: Starting with trip: \n" + state.currentTrip.ToDetailedString());
            _currentTrip = state.currentTrip;
            _destination = state.destination;
            _currentTripEvents = TripEvent.GenerateFromTrip(_currentTrip, true);
            _currentTripEventIndex = state.currentTripEventIndex;
            _currentTripChildEventIndex = state.currentTripEventChildIndex;

            InitObservers(locMgr, true);

            _trackingObserver.LogNotification("New trip: " + _currentTrip.ToDetailedString());

            DetermineActivePolicy();

            if (_currentPolicy == null)
            {
                return false;
            }

            if (AppConfig.Instance.Navigation_EnableAutoRecording)
            {
                // An existing recording from an earlier session is reused and restarted rather
                // than replaced.
                if (recording == null)
                {
                    recording = new NavigationRecording(_destination, _currentTrip);
                }
                recording.Controller = this;
                recording.LocationObserver = _locationObserver;
                recording.RealtimeObserver = _realtimeObserver;
                recording.TimeObserver = _timeObserver;
                recording.UserInputObserver = _userInputObserver;
                if (_locationObserver != null)
                {
                    _locationObserver.Recording = recording;
                }
                recording.StartRecording();
            }

            EvletroLogger.IsRecording = true;
            return true;
        }

        public bool Start(Odv destination, Efa.Content.TripHelper tripHelper)
        {
            return false;
        }

        /// <summary>
        /// Replays a saved recording. Observers are created unstarted, the recording supplies trip
        /// and destination, and the observers are then updated with them before playback drives
        /// them.
        /// </summary>
        public void StartPlayback(string filename, EvletroLocationManager locMgr = null)
        {
            // early init observers, but don't start yet
            InitObservers(locMgr, false);

            // load recording
            recording = new NavigationRecording();
            recording.LocationObserver = _locationObserver;
            recording.RealtimeObserver = _realtimeObserver;
            recording.TimeObserver = _timeObserver;
            recording.UserInputObserver = _userInputObserver;
            if (_locationObserver != null)
            {
                _locationObserver.Recording = recording;
            }
            recording.Controller = this;
            recording.Load("last_recording.json");

            // Trip and destination are known only after Load, so the observers were built with the
            // values present before loading and are updated below.
            _currentTrip = recording.InitialTrip;
            _destination = recording.Destination;
            _currentTripEvents = TripEvent.GenerateFromTrip(_currentTrip, true);
            _currentTripEventIndex = 0;
            _currentTripChildEventIndex = -1;

            // update and start observers
            foreach (NavigationObserver obs in _observers)
            {
                // Update passes the loaded trip, events and starting indexes to each observer,
                // since each was built before these existed.
                obs.Update(_destination, _currentTrip, _currentTripEvents, _currentTripEventIndex, _currentTripChildEventIndex);
            }

            EvletroLogger.i("Navigation: Starting playback navigation to destination: " + _destination);
            EvletroLogger.i("Navigation: Starting with trip: \n" + _currentTrip.ToDetailedString());

            foreach (var e in _currentTripEvents)
            {
                EvletroLogger.d($"{Com.Evletro.Common.Util.Helpers.DateTimeHelper.GetTimeString(e.Time, true)} {e.ActionName}");
            }

            DetermineActivePolicy();

            if (_currentPolicy == null)
            {
                EvletroLogger.e("Navigation: Playback could not be started - no matching policy found.");
                return;
            }

            // play
            recording.Play(() => {
                Stop(true);
            });
        }

        /// <summary>
        /// Ends the session: stops and drops every observer, clears the policy and trip state and
        /// stops any recording. Afterwards OnNavigationEvent ignores events because no policy is
        /// set.
        /// </summary>
        public void Stop(bool shouldStopNavigationProcesses)
        {
            EvletroLogger.i("Navigation: Stopped navigation.");

            bool shouldClearLastAssignedTrip = true;
            if (GlobalDataManager.Instance.HasGlobalValue(NavigationKeys.NavigationCurrentParameters))
            {
                // if a navigation is running or was running, don't clear the last trip assigned. Otherwise, remove it. 
                shouldClearLastAssignedTrip = false;
            }

            foreach (NavigationObserver obs in _observers)
            {
                // Each observer is stopped in its own try block so that one failing observer does
                // not keep the rest from stopping.
                try
                {
                    obs.Stop(shouldStopNavigationProcesses, shouldClearLastAssignedTrip);
                }
                catch(Exception e)
                {
                    EvletroLogger.e("Exception:",e);
                }
            }
            _observers.Clear();

            _currentPolicy = null;
            _currentTrip = null;
            _currentTripEvents = null;
            // -1 marks that no event is active until a new start sets the index.
            _currentTripEventIndex = -1;
            _currentTripChildEventIndex = -1;

            if(recording != null)
            {
                recording.StopRecording();
            }

            // Logger recording stays on while a navigation parameter value is still stored
            // globally.
            if(shouldClearLastAssignedTrip)
                EvletroLogger.IsRecording = false;
        }

        /// <summary>
        /// Updates the current trip with the given trip. The _currentTripEventIndex will be updated 
        /// to the new trip event that equals the current trip event.
        /// 
        /// Use this method to update navigation while in running status. 
        /// </summary>
        /// <param name="trip"></param>
        public void UpdateTrip(Trip trip, NavigationStartType? startType = null)
        {
            // If no policy action has arrived yet, the indexes are kept; otherwise the previous
            // event is looked up in the new list. Example: old list A,B,C at index 1 and a new
            // list X,B,C where B matches gives index 1 with the child index kept; if B is absent,
            // the position resets to event 0 with no child.
            EvletroLogger.i("Navigation: Updated navigation to trip: \n" + trip.ToDetailedString());

            _currentTrip = trip;
            _currentTripEvents = TripEvent.GenerateFromTrip(_currentTrip, true);

            // _trackingObserver must exist here, so UpdateTrip needs a prior start.
            _trackingObserver.LogNotification("New trip: " + _currentTrip.ToDetailedString());

            // recalc index
            if (_lastTripEventAction == null)
            {
                // Before any policy action, only the trip and event list are replaced; the policy
                // and observers keep the existing indexes.
                if (_currentPolicy != null)
                {
                    _currentPolicy.CurrentTrip = trip;
                    _currentPolicy.CurrentTripEvents = _currentTripEvents;
                }
                foreach (NavigationObserver obs in _observers)
                {
                    obs.Update(_destination, _currentTrip, _currentTripEvents, _currentTripEventIndex, _currentTripChildEventIndex);
                }
                return;
            }

            int index = -1;
            if(_currentTripEvents != null && _lastTripEventAction != null)
            {
                // IndexOf uses TripEvent equality, so a regenerated event that equals the previous
                // one is found even though the list is new.
                index = _currentTripEvents.IndexOf(_lastTripEventAction.NewTripEvent);
            }

            if(index != -1)
            {
                // The stored action now holds the instance from the new list, so later lookups
                // match it.
                _lastTripEventAction.NewTripEvent = _currentTripEvents[index];
                _currentTripEventIndex = index;
            }
            else
            {
                // Fallback when the previous event is gone: restart at the first event. This needs
                // a non-empty event list.
                _lastTripEventAction.NewTripEvent = _currentTripEvents[0];
                _currentTripEventIndex = 0;
                _currentTripChildEventIndex = -1;
            }

            // With no policy, a new one is created from the updated fields; otherwise the existing
            // policy receives them.
            if(_currentPolicy == null)
            {
                DetermineActivePolicy();
            }
            else
            {
                _currentPolicy.CurrentTrip = trip;
                _currentPolicy.CurrentTripEvents = _currentTripEvents;
                _currentPolicy.CurrentTripEventIndex = _currentTripEventIndex;
                _currentPolicy.CurrentTripEventChildIndex = _currentTripChildEventIndex;
            }

            // An explicit start type lets the policy pick indexes in the new trip. A first index
            // of -1, which is also the value for any other start type, leaves the recalculated
            // position unchanged.
            if (startType != null) {
                (int, int) indexes = (-1, -1);
                switch (startType) {
                    case NavigationStartType.AT_FIRST_EVENT:
                        indexes = _currentPolicy.FirstRealTripEventIndex();
                        break;
                    case NavigationStartType.INSIDE_FIRST_VEHICLE:
                        indexes = _currentPolicy.StartInsideVehicleIndex();
                        break;
                }
                if (indexes.Item1 != -1) {
                    _currentTripEventIndex = indexes.Item1;
                    _currentTripChildEventIndex = indexes.Item2;

                    // The stored action is rewritten to match, because it is re-raised below and
                    // used by the next UpdateTrip.
                    _lastTripEventAction.NewTripEvent = _currentTripEvents[_currentTripEventIndex];
                    _lastTripEventAction.ChildEventIndex = _currentTripChildEventIndex;

                    _currentPolicy.CurrentTripEventIndex = _currentTripEventIndex;
                    _currentPolicy.CurrentTripEventChildIndex = _currentTripChildEventIndex;
                }
            }

            foreach (NavigationObserver obs in _observers)
            {
                obs.Update(_destination, _currentTrip, _currentTripEvents, _currentTripEventIndex, _currentTripChildEventIndex);
            }

            // Subscribers get the last action carrying the event from the new list, even though
            // the policy raised no new action.
            OnNavigationAction?.Invoke(_lastTripEventAction);
        }

        /// <summary>
        /// Entry point for every observer event. While no policy is set, before a start or after
        /// Stop, events are dropped.
        /// </summary>
        public void OnNavigationEvent(NavigationEventArgs args)
        {
            if (_currentPolicy == null)
            {
                // navigation isn't running
                return;
            }

            // Empty update events are still passed on but are not logged.
            if (!(args is EmptyUpdateEventArgs))
            {
                EvletroLogger.d("Navigation: Event triggered: " + args.ToString());
            }

            // Events are recorded only while a recording exists and is not playing, so replayed
            // events are not recorded again, and only when their source is known.
            if (recording != null && !recording.IsPlaying && args.SourceType != NavigationEventSource.Unknown)
            {
                // dispatch event to recording - observer types NONE are either ignored or not recorded
                NavigationRecordingEvent recEvent = new NavigationRecordingEvent(recording, args);

                recording.AddEvent(recEvent, true);
            }

            // The policy may respond by raising an action, which HandlePolicyAction handles.
            _currentPolicy.HandleNavigationEvent(args);
        }

        public Trip GetCurrentTrip()
        {
            return _currentTrip;
        }

        /// <summary>
        /// Does nothing when no tracking observer exists, such as before the first start.
        /// </summary>
        public void LogAvatarDialog(NavigationAvatarViewParameters parameters)
        {
            if(_trackingObserver != null)
            {
                _trackingObserver.LogAvatarDialog(parameters);
            }
        }
    }
}
