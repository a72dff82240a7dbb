/*
 * Completes a mode-sharing login by exchanging an authorization code for access-token parameters
 * and then fetching user info, storing the parameters once a user name is known. The two requests
 * are chained: the user-info request is created and started only inside the token request's
 * finished handler. The same parameters object receives the UserName before it is saved. The
 * outcome is reported as MODESHARING_TOKEN_ACCESS_SUCCESSFULL or MODESHARING_TOKEN_ACCESS_FAILED.
 * Each ending branch hides the please-wait view, although this class never shows it.
 */
using System;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Http.ModeSharing;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Evletro.Companion.Util;

namespace Com.Evletro.Companion.Controller.Page
{
    public class ModeSharingLoginPageController : PageController
    {
        // Instance Variables
        // ==================================================================================================================
        ModeSharingAccessTokenRequest _tokenRequest;
        /// <summary>
        /// Both fields hold the latest requests for AbortLoginRequests; _userInfoRequest stays null
        /// until a token request finishes with complete parameters.
        /// </summary>
        ModeSharingUserInfoRequest _userInfoRequest;


        // Methods
        //=================================================================================================
        public void RequestAccessToken(String code, String redirectUri)
        {
            // The client id and secret come from AppConfig, while the code and redirect URI come
            // from the caller.
            ModeSharingAccessTokenRequest.AccessTokenReuqestFormData reqFormData = new ModeSharingAccessTokenRequest.AccessTokenReuqestFormData()
            {
                ClientId = AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginClientID,
                ClientSecret = AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginClientSecret,
                RedirectUri = redirectUri,
                Code = code
            };

            _tokenRequest = new ModeSharingAccessTokenRequest(reqFormData);

            _tokenRequest.OnRequestFinished += (s1, e1) =>
            {
                // Reads the parameters from the field rather than from the sender s1, so it sees
                // whichever token request the field holds when the handler runs.
                ModeSharingAccessTokenRequest.TokenParameters parameters = _tokenRequest.AccessTokenParameters;
                // The user name is not required at this point because it is filled in from the
                // user-info response.
                if (parameters != null && ModeSharingBookingManager.AreTokenParametersCompleteWithoutName(parameters))
                {
                    _userInfoRequest = new ModeSharingUserInfoRequest(parameters);
                    _userInfoRequest.OnRequestFinished += (s2, e2) =>
                    {
                        HidePleaseWait();
                        ModeSharingUserInfoRequest.ModeSharingUserInfo userInfo = _userInfoRequest.UserInfo;
                        // A null or empty user name is replaced with DUMMY, so the check below
                        // fails only when userInfo itself is null; for example, UserName ""
                        // becomes DUMMY and the login succeeds.
                        if (userInfo != null && String.IsNullOrEmpty(userInfo.UserName))
                        {
                            userInfo.UserName = "DUMMY";
                        }

                        if (userInfo != null && !String.IsNullOrEmpty(userInfo.UserName))
                        {
                            // UserName is set before saving so that the stored parameters include
                            // it.
                            parameters.UserName = userInfo.UserName;
                            SaveTokenParameters(parameters);
                            TriggerLoginSuccessfull();
                        }
                        else
                        {
                            // A missing userInfo is reported without a MODE_SHARING_ERROR
                            // parameter, unlike the failure handlers, which pass their event args.
                            var command = new EvletroCommand(EvletroCommandAction.MODESHARING_TOKEN_ACCESS_FAILED);
                            ControllerListener.OnCommandTriggered(this, command);
                        }

                    };

                    _userInfoRequest.OnRequestFailed += (s2, e2) =>
                    {
                        HidePleaseWait();
                        var command = new EvletroCommand(EvletroCommandAction.MODESHARING_TOKEN_ACCESS_FAILED);
                        command.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e2);
                        ControllerListener.OnCommandTriggered(this, command);
                    };

                    _userInfoRequest.Start();

                }
                else
                {
                    HidePleaseWait();
                    var command = new EvletroCommand(EvletroCommandAction.MODESHARING_TOKEN_ACCESS_FAILED);
                    // Incomplete token parameters are reported with the incomplete-token-information
                    // error code.
                    command.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, new ModeSharingRentalPostRequest.ModeSharingErrorArgs(ModeSharingUtils.ModeSharingError.Token_Information_Not_Complete));
                    ControllerListener.OnCommandTriggered(this, command);
                }

            };

            _tokenRequest.OnRequestFailed += (s1, e1) =>
            {
                HidePleaseWait();
                var command = new EvletroCommand(EvletroCommandAction.MODESHARING_TOKEN_ACCESS_FAILED);
                command.SetParameter(EvletroCommandParameter.MODE_SHARING_ERROR, e1);
                ControllerListener.OnCommandTriggered(this, command);
            };

            _tokenRequest.Start();
        }

        public void AbortLoginRequests()
        {
            // Either request may still be null; the null-conditional calls make aborting at any
            // stage a no-op for requests not yet created.
            _tokenRequest?.Abort();
            _userInfoRequest?.Abort();
        }

        //==================================================================================================
        private void TriggerLoginSuccessfull()
        {
            EvletroCommand command = new EvletroCommand(EvletroCommandAction.MODESHARING_TOKEN_ACCESS_SUCCESSFULL);
            ControllerListener.OnCommandTriggered(this, command);
        }

        //==================================================================================================
        private void SaveTokenParameters(ModeSharingAccessTokenRequest.TokenParameters parameters)
        {
            // Parameters are stored through ModeSharingBookingManager, the same class the booking
            // controller asks for token parameters before it starts its requests.
            ModeSharingBookingManager.SaveAccessTokenToAppSettings(parameters);
        }


        /**
         * Methods
         */


        //==================================================================================================
        public override void Pause()
        {

        }

        public override void Resume()
        {

        }

        public override void TearDown()
        {

        }
    }
}
