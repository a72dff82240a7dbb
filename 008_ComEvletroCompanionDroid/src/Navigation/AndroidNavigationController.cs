/*
 * Relays navigation commands from shared code to a background Android service, each sent from this
 * controller as a MessagingCenter message. Send either delivers a command at once or queues it and
 * starts the service. The service's started message then flips the state, announces its location
 * manager and runs the queue in order. Two flags track the state: starting while the service comes
 * up, and running once it has announced itself; Stop clears running and drops any queued work.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Navigation.Policies;
using Com.Evletro.Common.Navigation.Views;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;
using Xamarin.Forms;
using static Com.Evletro.Common.Util.Keys;

namespace Com.Evletro.Companion.Droid.Navigation
{
    /// <summary>
    /// The Android INavigationController: the navigation runs in AndroidNavigationService, so that it
    /// goes on in the background; this class starts the service and hands it each command through the
    /// MessagingCenter. Commands given before the service is up wait for it.
    /// </summary>
    public class AndroidNavigationController : INavigationController
    {
        /// <summary>
        /// Holds the commands queued while the service isn't running; they are executed first in,
        /// first out once it reports back.
        /// </summary>
        private readonly List<Action> _pendingCommands = new List<Action>();
        private bool _isStartingService;
        private bool _isServiceRunning;

        public event EventHandler<NavigationLocationManager> LocationManagerSet;

        public AndroidNavigationController()
        {
            MessagingCenter.Subscribe<AndroidNavigationService, NavigationLocationManager>(this, NavigationKeys.NavigationSeviceStarted, (sender, locationManager) =>
            {
                // A started message that arrives while no start is pending, such as after the
                // service has already reported once, is ignored.
                if (!_isStartingService)
                {
                    return;
                }
                _isStartingService = false;
                _isServiceRunning = true;
                LocationManagerSet?.Invoke(this, locationManager);
                // The queue is copied and cleared before the commands run, so the list isn't
                // iterated while it changes; any command sent during this loop goes straight to
                // the service, because running is already true.
                var commands = new List<Action>(_pendingCommands);
                _pendingCommands.Clear();
                commands.ForEach(command => command());
            });
        }

        /// <summary>
        /// A new intent is built on each read; StartService and StopService both target the same
        /// service component, so separate instances match.
        /// </summary>
        private Intent ServiceIntent => new Intent(Android.App.Application.Context, typeof(AndroidNavigationService));

        private void Send(Action command)
        {
            if (_isServiceRunning)
            {
                command();
                return;
            }
            _pendingCommands.Add(command);
            // Only the first queued command starts the service; later ones wait in the queue
            // alongside it.
            if (!_isStartingService)
            {
                _isStartingService = true;
                Android.App.Application.Context.StartService(ServiceIntent);
            }
        }

        public bool Start(Trip trip, Odv destination, NavigationStartType startType = NavigationStartType.DEFAULT)
        {
            var parameters = new NavigationStartDefaultParameters { Trip = trip, Destination = destination, StartType = startType };
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationStartDefault, parameters));
            // Returns true even when the start has only been queued.
            return true;
        }

        public bool Start(NavigationControllerState state)
        {
            var parameters = new NavigationStartStateParameters { InitialState = state };
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationStartWithState, parameters));
            return true;
        }

        public void StartPlayback(string filename)
        {
            var parameters = new NavigationStartPlaybackParameters { Filename = filename };
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationStartPlayback, parameters));
        }

        /// <summary>
        /// The service drops its subscriptions when it stops a navigation, so it is stopped too and
        /// the next start brings up a new one.
        /// </summary>
        public void Stop(bool shouldStopNavigationProcesses)
        {
            // Queued commands are dropped in every case; if the service is still coming up,
            // nothing else happens.
            _pendingCommands.Clear();
            if (!_isServiceRunning)
            {
                return;
            }
            // The stop message goes out before StopService is called, so the service receives it
            // while it is still subscribed.
            MessagingCenter.Send(this, NavigationKeys.NavigationStop, shouldStopNavigationProcesses);
            _isServiceRunning = false;
            Android.App.Application.Context.StopService(ServiceIntent);
        }

        public void SetOnNavigationActionDelegate(NavigationController.OnNavigationActionDelegate OnNavigationAction)
        {
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationSetActionDelegate, OnNavigationAction));
        }

        public void UpdateTrip(Trip trip, NavigationStartType? startType = default)
        {
            // The generic arguments are given explicitly so the payload is sent as the tuple type,
            // and a subscriber must subscribe with that same type to receive it.
            Send(() => MessagingCenter.Send<AndroidNavigationController, (Trip, NavigationStartType?)>(this, NavigationKeys.NavigationUpdateTrip, (trip, startType)));
        }

        public void SetUserKnowsBetterStatus(long forHowLong = 60000, ManualConfirmationReason reason = ManualConfirmationReason.UNKNOWN)
        {
            // The unchecked cast keeps the low 32 bits, so a forHowLong above int.MaxValue wraps
            // around; the default of 60000 fits.
            var parameters = new UserKnowsBetterParameters { Delay = (int)forHowLong, Reason = reason };
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationUserKnowsBetter, parameters));
        }

        public void ForceNextTripEvent()
        {
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationForceNextTripEvent));
        }

        public void ForcePreviousTripEvent()
        {
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationForcePreviousTripEvent));
        }

        public void ForceNextChildTripEvent()
        {
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationForceNextChildTripEvent));
        }

        public void ForcePreviousChildTripEvent()
        {
            Send(() => MessagingCenter.Send(this, NavigationKeys.NavigationForcePreviousChildTripEvent));
        }

        public void SaveNavigationControllerState()
        {
            Send(() => MessagingCenter.Send(this, NavigationKeys.SaveNavigationCurrentNavigationControllerState));
        }

        public void SetNavigationControllerState(NavigationControllerState state)
        {
            Send(() => MessagingCenter.Send(this, NavigationKeys.SetNavigationCurrentNavigationControllerState, state));
        }

        public void LogAvatarDialog(NavigationAvatarViewParameters parameters)
        {
            Send(() => MessagingCenter.Send(this, "LogAvatarDialog", parameters));
        }
    }
}
