/*
 * Starts two kinds of mode-sharing HTTP requests for one vehicle, a rental start and a vehicle
 * state check, and turns their outcomes into EvletroCommands sent to ControllerListener. Each
 * Start method first reads the stored access-token parameters and stops if there are none. It then
 * builds the request and attaches finished and failed handlers, each of which hides the
 * please-wait view and dispatches one command. Next it shows the please-wait view with a cancel
 * hook that aborts the request, and finally starts it. The latest request of each kind is kept in
 * a field so the Abort methods can reach it.
 */
using System;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Http.ModeSharing;
using Com.Evletro.Common.Http;
using static Com.Evletro.Common.ModeSharing.ModeSharingUtils;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Evletro.Companion.Util;

namespace Com.Evletro.Companion.Controller.Page
{
    public class ModeSharingBookingPageController : PageController
    {
        // Class Variables
        // ==================================================================================================================
        public static Type TEMPLATE_TYPE = typeof(ModeSharingBookingPageController);


        // Instance Variables
        // ==================================================================================================================
        protected ModeSharingStartRentalRequest _rentRequest;
        /// <summary>
        /// Each Start call replaces its field, so an Abort method only reaches the most recently
        /// started request of that kind.
        /// </summary>
        protected ModeSharingStateRequest _bikeStateRequest;


        // Class Methods
        //=================================================================================================


        //=================================================================================================
        public static ModeSharingBookingPageController CreateInstance()
        {
            // Activator.CreateInstance with no extra arguments needs a parameterless constructor;
            // the cast throws InvalidCastException if TEMPLATE_TYPE is not assignable to this
            // class.
            return (ModeSharingBookingPageController)Activator.CreateInstance(ModeSharingBookingPageController.TEMPLATE_TYPE);
        }

        // Public Methods
        //=================================================================================================

        /**
         * This method starts http request for creating a new rental.
         *
         * @param operatorID
         * @param vehicleID
         */

       public void StartRentRequest(String operatorID, String vehicleID)
        {
            ModeSharingAccessTokenRequest.TokenParameters parameters = ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings();
            // Without stored token parameters the method returns before any please-wait view or
            // command, so the caller gets no callback at all.
            if (parameters == null)
            {
                return;
            }

            _rentRequest = new ModeSharingStartRentalRequest(operatorID, vehicleID, parameters);

            _rentRequest.OnRequestFinished += (s, e) =>
            {
                HidePleaseWait();
                var customReq = (ModeSharingStartRentalRequest)s;
                // A request that finishes but carries no Rental is still reported as a failure,
                // with the error built from the request's SystemMessage.
                if ((customReq.Rental) != null)
                {
                    var command = new EvletroCommand(EvletroCommandAction.MODESHARING_RENTAL_SUCCEEDED);
                    ControllerListener.OnCommandTriggered(this, command);
                }
                else
                {
                    var command = new EvletroCommand(EvletroCommandAction.MODESHARING_RENTAL_FAILED);
                    command.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, customReq.CreateModeSharingErrorFromSystemMessage(customReq.SystemMessage));
                    ControllerListener.OnCommandTriggered(this, command);
                }
            };

            // On a transport-level failure the event args e themselves become the
            // MODE_SHARING_ERROR parameter.
            _rentRequest.OnRequestFailed += (s, e) => {
                HidePleaseWait();
                var command = new EvletroCommand(EvletroCommandAction.MODESHARING_RENTAL_FAILED);
                command.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e);
                ControllerListener.OnCommandTriggered(this, command);
            };

            // Cancelling the please-wait view calls AbortRentRequest, which aborts whatever
            // request _rentRequest holds at that moment.
            ShowPleaseWait(new ProgressViewCancelledHandler(obj =>
            {
                AbortRentRequest();

            }));

            _rentRequest.Start();
        }

        public void AbortRentRequest()
        {
            // The null-conditional call makes an abort before any rental was started a no-op.
            _rentRequest?.Abort();
        }

        /// <summary>
        /// Virtual, so subclasses can replace the state check. A finished request yields
        /// STATE_SUCCEEDED or STATE_DENIED, while a failed request yields STATE_FAILED.
        /// </summary>
        public virtual void StartBikeStateRequest(String operatorID, String vehicleID)
        {
            ModeSharingAccessTokenRequest.TokenParameters parameters = ModeSharingBookingManager.GetAccessTokenParametersFromAppSettings();
            if (parameters == null)
            {
                return;
            }

            _bikeStateRequest = new ModeSharingStateRequest(operatorID, vehicleID, parameters);

            _bikeStateRequest.OnRequestFinished += (s, e) =>
            {
                HidePleaseWait();

                var customReq = (ModeSharingStateRequest) s;
                var state = customReq.State;
                // Only an Available vehicle can succeed, and it must also pass the booking
                // whitelist, where an empty list admits every type. For example, an empty
                // whitelist gives SUCCEEDED. A whitelist that lacks SharingState.Type gives DENIED
                // with a BikeTypeRestriction error.
                if (state.Equals(ModeSharingStateRequest.VehicleState.Available))
                {
                    // Allow for boooking
                    if (AppConfig.Instance.ModeSharing_VehicleType_BookingWhiteList.Count == 0 || AppConfig.Instance.ModeSharing_VehicleType_BookingWhiteList.Contains(customReq.SharingState.Type))
                    {
                        var command = new EvletroCommand(EvletroCommandAction.MODESHARING_STATE_SUCCEEDED);
                        command.SetParameter(EvletroCommandParameter.MODE_SHARING_STATE, state);
                        ControllerListener.OnCommandTriggered(this, command);
                    }
                    else
                    {
                        // This denial carries MODE_SHARING_ERROR, while the denial for a
                        // non-available vehicle below carries MODE_SHARING_STATE instead, so
                        // handlers of STATE_DENIED must check which parameter is set.
                        var command = new EvletroCommand(EvletroCommandAction.MODESHARING_STATE_DENIED);
                        command.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR,
                            new ModeSharingRentalPostRequest.ModeSharingErrorArgs(ModeSharingError.BikeTypeRestriction));
                        ControllerListener.OnCommandTriggered(this, command);
                    }
                }
                else
                {
                    var command = new EvletroCommand(EvletroCommandAction.MODESHARING_STATE_DENIED);
                    command.SetParameter(EvletroCommandParameter.MODE_SHARING_STATE, state);
                    ControllerListener.OnCommandTriggered(this, command);
                }
            };

            _bikeStateRequest.OnRequestFailed += (s, e) => {
                HidePleaseWait();
                // A failed request is reported as STATE_FAILED, separate from STATE_DENIED, which
                // only follows a finished request.
                var command = new EvletroCommand(EvletroCommandAction.MODESHARING_STATE_FAILED);
                command.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e);
                ControllerListener.OnCommandTriggered(this, command);
            };

            ShowPleaseWait(new ProgressViewCancelledHandler(obj =>
            {
                AbortBikeStateRequest();

            }));

            _bikeStateRequest.Start();
        }

        public void AbortBikeStateRequest()
        {
            // Like AbortRentRequest, this is a no-op when no state request has been started.
            _bikeStateRequest?.Abort();
        }


        /**
         * Methods
         */


        //==================================================================================================
        public override void Pause()
        {
        }

        /// <summary>
        /// The lifecycle hooks do nothing, so a pending rental or state request keeps running
        /// through Pause and TearDown.
        /// </summary>
        public override void Resume()
        {
        }

        public override void TearDown()
        {
        }
    }
}
