/*
 * Checks whether a token is still accepted by sending the same authenticated, uncached GET as the
 * personal-data request. Any reply that reaches HandleResponse while the request is active is
 * passed on as a response. EvletroProfileManager deletes the stored profile only when this request
 * is aborted with status 401.
 */
using System;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evletro.Companion.EvletroProfile.Http
{
    public class EvletroProfileTokenValidityRequest : HttpGetRequest
    {
        private AccessToken _token;


        public EvletroProfile Profile { get; private set; }

        public EvletroProfileTokenValidityRequest(AccessToken token, IHttpListener listener) : base()
        {
            _token = token;
            HttpListener = listener;
        }

        protected override String GenerateUrl()
        {

            String url = AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_BaseUrl;
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            AddAuthorizationHeader(new System.Net.Http.Headers.AuthenticationHeaderValue(_token.TokenType, _token.Token));

            url += AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_PersonalData_Resource;

            url += "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;

            return url;
        }

        public void Start()
        {
            if (IsActive)
            {
                Abort();
            }
            IsNoCache = true;
            Request();
        }

        protected override void HandleResponse()
        {


            if (!IsActive)
            {
                return;
            }
          

            // The body is left unread; the listener learns only that a response arrived.
            if (IsActive && HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }
    }
}
