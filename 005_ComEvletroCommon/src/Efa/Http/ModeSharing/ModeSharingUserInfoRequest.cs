/*
 * Gets the signed-in mode sharing user's profile and exposes its screen name. Start aborts any
 * running call and sends a fresh uncached request. GenerateUrl sets the Authorization header from
 * the token type and access token passed in, then builds the address from the login config and the
 * session counter. HandleResponse parses the JSON body and raises OnRequestFinished on success, or
 * OnRequestFailed with a parser error when the body is not valid JSON.
 */
using Com.Evletro.Common.Http;
using Com.Evletro.Common.ModeSharing;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http.Headers;

namespace Com.Evletro.Common.Efa.Http.ModeSharing
{
    public class ModeSharingUserInfoRequest : HttpGetRequest
    {
        public class ModeSharingUserInfo
        {
            /// <summary>
            /// Defaults to empty, so a response without "screen_name" still gives a usable, empty
            /// name.
            /// </summary>
            public string UserName { set; get; } = string.Empty;
        }

        private ModeSharingAccessTokenRequest.TokenParameters _tokenParameters;

        public ModeSharingUserInfo UserInfo { get; set; }

        public ModeSharingUserInfoRequest(ModeSharingAccessTokenRequest.TokenParameters tokenParameters)
        {
            _tokenParameters = tokenParameters;
        }

        public event EventHandler OnRequestFinished;

        protected void RequestFinished()
        {
            OnRequestFinished?.Invoke(this, new EventArgs());
        }

        public event EventHandler<ModeSharingRentalPostRequest.ModeSharingErrorArgs> OnRequestFailed;

        protected void RequestFailed(ModeSharingUtils.ModeSharingError error)
        {
            OnRequestFailed?.Invoke(this, new ModeSharingRentalPostRequest.ModeSharingErrorArgs(error));
        }

        public void Start()
        {
            if (IsActive) Abort();
            IsNoCache = true;
            Request();
        }

        protected override String GenerateUrl()
        {
            // The header is set while the URL is built, so every request sent carries the current
            // token.
            AddAuthorizationHeader();

            if (AppConfig.Instance.ModeSharingBookingConfig == null)
            {
                // Without a booking config the URL is only the query part with the session
                // counter.
                return "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            }
            return AppConfig.Instance.ModeSharingBookingConfig.LoginConfig.LoginUserInfoBaseUrl + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        private void AddAuthorizationHeader()
        {
            AddAuthorizationHeader(new AuthenticationHeaderValue(_tokenParameters.TokenType, _tokenParameters.AccessToken));
        }

        protected override void HandleResponse()
        {
            long time = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            System.IO.StreamReader sr = new System.IO.StreamReader(InputStream);
            String s = sr.ReadToEnd();
            sr.Dispose();
            try
            {
                JObject root = JObject.Parse(s);
                JToken errorNode = root["error"];
                if (errorNode != null)
                {
                    String error = (String)root["error"];
                }

                // A new object is created on each successful parse, replacing any earlier
                // UserInfo.
                UserInfo = new ModeSharingUserInfo();

                if (root["screen_name"] != null)
                {
                    UserInfo.UserName = (String)root["screen_name"];
                }
            }
            catch (Exception e)
            {
                EvletroLogger.e("ModeSharingUserInfoRequest: " + e);
                // A parse failure raises only OnRequestFailed, and OnRequestFinished is not
                // raised.
                RequestFailed(ModeSharingUtils.ModeSharingError.Parser);
                return;
            }

            // The logged time covers reading and parsing the body, measured in milliseconds from
            // the start of this method.
            EvletroLogger.v("ModeSharingUserInfoRequest parsing took " + (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - time).ToString() + "ms");
            RequestFinished();
        }
    }
}
