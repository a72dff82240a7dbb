/*
 * Deletes one synced booked trip by sending an HTTP DELETE to the personalization OData trip
 * entity addressed by its TripID, authorized with the given token type and token. The listener
 * hears only of success, through OnResponseReceived while the request is active.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using System;
using System.Net.Http.Headers;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    public class PersonalizationDeleteTripRequest : HttpDeleteRequest
    {
        public BookedTrip BookedTrip { get; private set; }
        private String _token;
        private String _tokenType;

        public PersonalizationDeleteTripRequest(BookedTrip bookedTrip, String token, String tokenType, IHttpListener listener)
        {
            BookedTrip = bookedTrip;
            _token = token;
            _tokenType = tokenType;
            HttpListener = listener;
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

        protected override string GenerateUrl()
        {
            String baseUrl = AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_BaseUrl;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            this.AddAuthorizationHeader(new AuthenticationHeaderValue(_tokenType, _token));
            // TripID is the server id set by PersonalizationSaveTripsRequest or read back by
            // PersonalizationBookedTripsRequest. An id of 42 gives
            // ".../Personalization/Odata/Trip(42)?" followed by the session parameters.
            return baseUrl + "Personalization/Odata/Trip(" + BookedTrip.TripID.ToString() + ")?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        protected override void HandleResponse()
        {
            if (IsActive && HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }
    }
}
