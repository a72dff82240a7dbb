/*
 * Deletes a stored trip from the profile service. It sends a POST with an empty JSON body, an
 * X-HTTP-Method header of DELETE and an authorization header built from the caller's token. Start
 * aborts any active run and sends. HandleResponse ignores the body and only notifies the listener.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    public class BookingOnDemandDeleteTripRequest : HttpPostRequest
    {
        public BookedTrip BookedTrip { get; private set; }
            
        /// <summary>
        /// Token type and value are kept until GenerateUrl builds the authorization header from
        /// them.
        /// </summary>
        private string _token = null;
        private string _tokenType = null;

        public BookingOnDemandDeleteTripRequest(BookedTrip bookedTrip, string token, string tokenType, IHttpListener listener)
        {
            BookedTrip = bookedTrip;
            _token = token;
            _tokenType = tokenType;
            HttpListener = listener;
        }

        protected override String GenerateUrl()
        {
            String baseUrl = AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_BaseUrl;
            if (!baseUrl.EndsWith("/")) baseUrl = baseUrl + "/";

            // Headers are set here rather than in the constructor, so they are applied again each
            // time the URL is generated.
            AddAuthorizationHeader(new AuthenticationHeaderValue(_tokenType, _token));
            AdditionalHeaderFields = new Dictionary<string, string>() {{"X-HTTP-Method", "DELETE"}};
            // A base ending in "/profile" and TripID 42 give
            // "/profile/Personalization/Odata/Trip(42)?" followed by the session app id and
            // counter.
            return baseUrl + "Personalization/Odata/Trip(" + BookedTrip.TripID + ")" + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        public void Start()
        {
            if (IsActive)
                Abort();
            IsNoCache = true;
            Request();
        }

        protected override HttpContent GeneratePostData()
        {
            // The body is an empty JSON string; the trip to delete is identified only by the URL.
            return new StringContent("", Encoding.UTF8, "application/json");
        }

        protected override void HandleResponse()
        {
            // The reply body is never read; reaching this point is the only signal passed on, and
            // only while the request is active.
            if (IsActive && HttpListener != null)
                HttpListener.OnResponseReceived(this);
        }
    }
}
