/*
 * Tracks the device position for the drag-and-drop page through an EvletroLocationManager backed
 * by an OfficialAndLEBeaconLocationProvider. A one-shot fix arrives in OnPositionAquired, which
 * sends the page listener a PASS_MESSAGE command carrying LOCATION_ACTIVE and asks the manager to
 * resolve the position to an address. OnPositionResolved then stores the resulting Odv in
 * CurrentOdv. Pause disposes and drops the manager, and Resume or ResolveCurrentEvletroPosition
 * build a new one on demand.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using System;

namespace Evletro.Companion.Controller.Page
{
    public class DragAndDropPageController : PageController
    {
        /// <summary>
        /// Message values passed to ControllerListener as the MESSAGE parameter of a PASS_MESSAGE
        /// command.
        /// </summary>
        public static readonly string LOCATION_ACTIVE = "LOCATION_ACTIVE";
        public static readonly string LOCATION_DISABLED_APP = "LOCATION_DISABLED_APP";
        public static readonly string LOCATION_DISABLED_SYSTEM = "LOCATION_DISABLED_SYSTEM";

        private EvletroLocationManager _locationManager;
        /// <summary>
        /// The last address-resolved position, which only OnPositionResolved sets.
        /// </summary>
        public Odv CurrentOdv;
        public DragAndDropPageController()
        {
            // No handlers are attached here; ResolveCurrentEvletroPosition and RequestNewPosition
            // attach them.
            _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
        }

        public override void Pause()
        {
            if (_locationManager != null)
            {
                // The manager is disposed before its handlers are detached and then set to null.
                // ResolveCurrentEvletroPosition and RequestNewPosition create a new one when
                // needed.
                _locationManager.Dispose();

                _locationManager.OnPositionResolved -= OnPositionResolved;
                _locationManager.OnPositionError -= OnPositionError;
                _locationManager = null;
            }
        }

        public override void Resume()
        {
            // This request attaches handlers only when it creates a new manager; otherwise its
            // result is seen only if ResolveCurrentEvletroPosition subscribed earlier on the same manager.
            RequestNewPosition();
        }

        public override void TearDown() { }

        public void ResolveCurrentEvletroPosition()
        {
            if (_locationManager == null)
            {
                _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
            }

            // Each call attaches all three handlers to the current manager, whether it is new or
            // reused.
            _locationManager.OnPositionAquired += OnPositionAquired;
            _locationManager.OnPositionError += OnPositionError;
            _locationManager.OnPositionResolved += OnPositionResolved;
            // A lookup that is already running is left to finish rather than started again; this
            // path allows up to 30 seconds.
            if (!_locationManager.IsRunning)
            {
                _locationManager.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(30));
            }
        }

        private void RequestNewPosition()
        {
            if (_locationManager == null)
            {
                _locationManager = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
                _locationManager.OnPositionAquired += OnPositionAquired;
                _locationManager.OnPositionError += OnPositionError;
                _locationManager.OnPositionResolved += OnPositionResolved;
            }

            // Unlike ResolveCurrentEvletroPosition, this starts a lookup without checking
            // IsRunning, with a 20 second limit.
            _locationManager.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(20));
        }


        private void OnPositionAquired(object sender, EvletroPosition e)
        {
            if (ControllerListener != null)
            {
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.PASS_MESSAGE);
                cmd.SetParameter(EvletroCommandParameter.MESSAGE, LOCATION_ACTIVE);
                ControllerListener.OnCommandTriggered(this, cmd);
            }

            // The resolved address comes back through OnPositionResolved when that handler is
            // attached.
            _locationManager.ResolvePositionToAddress(e);
        }

        private void OnPositionError(object sender, LocationManagerArgs args)
        {
        }

        private void OnPositionResolved(object sender, Odv e)
        {
            CurrentOdv = e;
        }

        /// <summary>
        /// LocationDisabledInApp maps to LOCATION_DISABLED_APP, and every other error type maps to
        /// LOCATION_DISABLED_SYSTEM.
        /// </summary>
        private void HandleGPSDisabled(LocationErrorType locationErrorType)
        {
            if (ControllerListener != null)
            {
                EvletroCommand cmd = new EvletroCommand(EvletroCommandAction.PASS_MESSAGE);
                cmd.SetParameter(EvletroCommandParameter.MESSAGE, locationErrorType == LocationErrorType.LocationDisabledInApp ? LOCATION_DISABLED_APP : LOCATION_DISABLED_SYSTEM);
                ControllerListener.OnCommandTriggered(this, cmd);
            }
        }
    }
}
