/*
 * Cancels a recurring on-demand booking by posting its id, wrapped in a one-element JSON array, to
 * the personalization BookingCancellation endpoint. The authorization header uses the token type
 * passed in as its scheme. The response body is not read; the listener only gets
 * OnResponseReceived while the request is active.
 */
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Net.Http;
using System.Net.Http.Headers;



namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    public class PersonalizationDeleteRecurringTripRequest : HttpPostRequest
    {
        private String _token;
        private String _tokenType;

        private String _recurringBookingId;


        public PersonalizationDeleteRecurringTripRequest(String recurringBookingId, String token, String tokenType, IHttpListener listener)
        {
            this._recurringBookingId = recurringBookingId;
            _token = token;
            _tokenType = tokenType;
            HttpListener = listener;
        }

        protected override HttpContent GeneratePostData()
        {
            // NOTE: Hack as api expects recurringBookingId in jsonArray
            JArray jsonArray = new JArray();
            jsonArray.Add(_recurringBookingId);

            // The body is the serialized array, for example ["abc"] for the id abc.
            return new StringContent(jsonArray.ToString(), System.Text.Encoding.UTF8, "application/json");
        }
        public override void Abort()
        {
            base.Abort();
        }
        protected override string GenerateUrl()
        {
            String baseUrl = AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_BaseUrl;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            // Unlike the booked-trips and save requests, this one takes the scheme from _tokenType
            // rather than a fixed "Bearer".
            this.AddAuthorizationHeader(new AuthenticationHeaderValue(_tokenType, _token));
            return baseUrl + "Personalization/BookingCancellation?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }


        protected override void HandleResponse()
        {
            if (IsActive && HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }

        public void Start()
        {
            // Aborts a running call first, then starts an uncached request.
            if (IsActive)
            {
                Abort();
            }

            IsNoCache = true;
            Request();
        }
    }
}
