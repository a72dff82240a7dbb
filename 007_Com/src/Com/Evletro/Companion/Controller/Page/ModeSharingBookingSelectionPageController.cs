/*
 * Resolves a sharing reference id to a station through a CoordRequest that the constructor starts.
 * The result reaches the listener as UPDATE_VEHICLE_STATION or as a SHOW_ERROR_ASSISTANT command.
 * The controller is the IHttpListener of its own request: OnResponseReceived handles a completed
 * response, and OnAborted maps the request's HTTP status to an error key. Each error key is
 * expanded into I18n header and description keys, and every error assistant built here offers one
 * Retry action that runs StartCoordRequest again.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Coord;
using Com.Evletro.Common.Efa.Http.ModeSharing;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;

namespace Com.Evletro.Companion.Controller.Page
{
    public class ModeSharingBookingSelectionPageController : PageController, IHttpListener
    {
        // Class Variables
        // ==================================================================================================================
        public static Type TEMPLATE_TYPE = typeof(ModeSharingBookingSelectionPageController);


        // Instance Variables
        // ==================================================================================================================
        private readonly string _sharingRefId;
        protected CoordRequest _coordRequest;

        /// <summary>
        /// These strings are fragments of I18n keys; NO_NETWORK, for example, gives
        /// ModeSharing_Error_No_Network_Header and ModeSharing_Error_No_Network_Description, so
        /// translations must use the fragments exactly as written here.
        /// </summary>
        protected readonly string NO_STATION_FOUND = "No_Station_Found";
        private readonly string NO_NETWORK = "No_Network";
        private readonly string NO_SERVER_CONNECTION = "No_Server_Connetion";
        private readonly string UNKNOWN_PROBLEM = "Unknown_Problem";

        // Class Methods
        //=================================================================================================
        /**
         * Create a instance of derived class
         * @param SharingRefId
         * @return
         */
        public static ModeSharingBookingSelectionPageController CreateInstance(string sharingRefID, PageControllerListener listener)
        {
            return (ModeSharingBookingSelectionPageController)Activator.CreateInstance(ModeSharingBookingSelectionPageController.TEMPLATE_TYPE, sharingRefID, listener);
        }

        public ModeSharingBookingSelectionPageController(string sharingRefId, PageControllerListener listener)
        {
            // The listener is assigned before StartCoordRequest because the request's callbacks
            // send their commands through ControllerListener. Constructing the controller
            // therefore starts network traffic at once.
            ControllerListener = listener;
            _sharingRefId = sharingRefId;
            StartCoordRequest();
        }
        /// <summary>
        /// Retry calls this again, which replaces _coordRequest. The cancel hook aborts whatever
        /// request the field holds when the user cancels.
        /// </summary>
        protected void StartCoordRequest()
        {
            ShowPleaseWait(new ProgressViewCancelledHandler((obj) =>
            {
                _coordRequest?.Abort();
            }));
            // Passing this as the listener routes the request's completion to OnResponseReceived
            // and its abort to OnAborted.
            _coordRequest = new CoordRequest(_sharingRefId, this);
            // ModeSharingManager adds the parameters the request needs for this sharing id; this
            // has to happen before Start.
            ModeSharingManager.Instance.AddNeededParameters(_coordRequest, _sharingRefId);

            _coordRequest.Start();
        }

        /// <summary>
        /// NoNetworkAvailable maps to NO_NETWORK, and Timeout, InternalClientError and Http4xx map
        /// to NO_SERVER_CONNECTION. Any other status maps to UNKNOWN_PROBLEM. NO_STATION_FOUND is
        /// never returned from here.
        /// </summary>
        public string GetErrorMessageKey(EvletroHttpStatus evletroHttpStatus)
        {
            if (evletroHttpStatus == EvletroHttpStatus.NoNetworkAvailable)
            {
                return NO_NETWORK;
            }
            if (evletroHttpStatus == EvletroHttpStatus.Timeout ||
                evletroHttpStatus == EvletroHttpStatus.InternalClientError ||
                evletroHttpStatus == EvletroHttpStatus.Http4xx)
            {
                return NO_SERVER_CONNECTION;
            }
            return UNKNOWN_PROBLEM;
        }

        /// <summary>
        /// Virtual so subclasses can change the error content. With key No_Network the header key
        /// is ModeSharing_Error_No_Network_Header. Actions and ActionLabels are parallel lists
        /// matched by index.
        /// </summary>
        protected virtual ErrorAssistantParameters GetErrorAssistantParameters(string key)
        {
            ErrorAssistantParameters parameters = new ErrorAssistantParameters();

            parameters.Header = I18n.Get("ModeSharing_Error_" + key + "_Header");
            String description = I18n.Get("ModeSharing_Error_" + key + "_Description");
            parameters.Description = description;
            parameters.Actions = new List<Action>();
            parameters.ActionLabels = new List<String>();
            Action retryAction = () =>
            {
                // trigger coord request again
                StartCoordRequest();
            };
            // The retry action and its label are added in the same order, so index 0 pairs them.
            parameters.Actions.Add(retryAction);
            parameters.ActionLabels.Add(I18n.Get("Retry"));
            return parameters;
        }

        /// <summary>
        /// Builds the error assistant from the aborted request's own status, so a cancel from the
        /// please-wait view and a network abort both go down this path.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            HidePleaseWait();
            var command = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
            var evletroHttpStatusCode = request.EvletroHttpStatusCode;
            var key = GetErrorMessageKey(evletroHttpStatusCode);
            command.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, GetErrorAssistantParameters(key));
            ControllerListener.OnCommandTriggered(this, command);
        }
        /// <summary>
        /// Incremental content updates are ignored; only the final response is handled.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {

        }
        public virtual void OnResponseReceived(HttpRequest request)
        {
            // A response from any request other than the one in _coordRequest, such as one
            // replaced by Retry, is ignored, and the please-wait view is left untouched.
            if (request == _coordRequest)
            {
                HidePleaseWait();

                // Only the first match is used. An empty or null match list, or a first match
                // without CoordInfoDetail.Station, both end in NO_STATION_FOUND.
                if (_coordRequest.FoundMatches != null && _coordRequest.FoundMatches.Count > 0)
                {
                    var odv = _coordRequest.FoundMatches[0];
                    if (odv.CoordInfoDetail != null && odv.CoordInfoDetail.Station != null)
                    {
                        // The station's ForeignKey is set to the sharing id on the object in the
                        // request's match list itself before it is sent on.
                        odv.CoordInfoDetail.Station.ForeignKey = _sharingRefId;
                        var command = new EvletroCommand(EvletroCommandAction.UPDATE_VEHICLE_STATION);
                        command.SetParameter(EvletroCommandParameter.ODV, odv);
                        ControllerListener.OnCommandTriggered(this, command);
                    }
                    else
                    {
                        var errorCommand = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                        errorCommand.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, GetErrorAssistantParameters(NO_STATION_FOUND));
                        ControllerListener.OnCommandTriggered(this, errorCommand);
                    }
                }
                else
                {
                    var command = new EvletroCommand(EvletroCommandAction.SHOW_ERROR_ASSISTANT);
                    command.SetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER, GetErrorAssistantParameters(NO_STATION_FOUND));
                    ControllerListener.OnCommandTriggered(this, command);
                }
            }
        }
        
        // Methods
        //=================================================================================================
        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        /// <summary>
        /// TearDown does not abort _coordRequest, so a pending request can still call back after
        /// teardown.
        /// </summary>
        public override void TearDown()
        {
        }
    }
}
