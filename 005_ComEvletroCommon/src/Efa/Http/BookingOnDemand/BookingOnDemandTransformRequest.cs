/*
 * Asks the booking service to transform one booked trip. The trip is serialized as JSON and posted
 * to the RJSON_TRANSFORM_REQUEST endpoint, and the response body is kept as text in
 * TransformedData for the listener to read after OnResponseReceived. The journey JSON comes from
 * BookingOnDemandJsonGenerator, restricted to the leg named by BookedPartialTripLineId.
 * GenerateCustomerDetail and GenerateUserInfo turn a BookingUserInfo into the service's customer
 * and passenger JSON shapes.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    public class BookingOnDemandTransformRequest : HttpPostRequest
    {
        public string TransformedData { get; set; }
        public BookedTrip BookedTrip { get; private set; }

        public BookingOnDemandTransformRequest(BookedTrip trip, IHttpListener listener)
        {
            BookedTrip = trip;
            HttpListener = listener;
        }
        protected override HttpContent GeneratePostData()
        {
            // The body has the shape {"transformRequest":{"journeys":[journey]}}, with exactly one
            // journey.
            JObject jsonContent = new JObject();
            JObject transformRequest = new JObject();
            transformRequest.Add("journeys", GenerateJsonArrayFromTrip());
            jsonContent.Add("transformRequest", transformRequest);

            return new StringContent(jsonContent.ToString(), Encoding.UTF8, "application/json");
        }

        private JToken GenerateJsonArrayFromTrip()
        {
            JArray journeys = new JArray();
            // The line id tells the generator which leg of the trip is the booked one.
            JToken journey = BookingOnDemandJsonGenerator.GenerateJsonFromTrip(BookedTrip, BookedTrip.BookedPartialTripLineId);
            journeys.Add(journey);
            return journeys;
        }

        protected override string GenerateUrl()
        {
            String bookingBaseUrl = AppConfig.Instance.BookingOnDemandConfig.BookingBaseUrl;
            if (!bookingBaseUrl.EndsWith("/"))
            {
                bookingBaseUrl += "/";
            }
            // The session app id and counter make up the whole query string.
            return bookingBaseUrl + "RJSON_TRANSFORM_REQUEST?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        /// <summary>
        /// Only non-empty fields are written, so a user with no name, phone or e-mail yields an
        /// empty object.
        /// </summary>
        private JToken GenerateCustomerDetail(BookingUserInfo bookingUserInfo)
        {
            JObject jsonObject = new JObject();
            if (!String.IsNullOrEmpty(bookingUserInfo.Name))
            {
                jsonObject.Add("name", bookingUserInfo.Name);
            }
            if (!String.IsNullOrEmpty(bookingUserInfo.Telephone))
            {
                jsonObject.Add("mobilePhone", bookingUserInfo.Telephone);
            }
            if (!String.IsNullOrEmpty(bookingUserInfo.EMailAdress))
            {
                jsonObject.Add("emailAddress", bookingUserInfo.EMailAdress);
            }
            return jsonObject;
        }

        private JToken GenerateUserInfo(BookingUserInfo bookingUserInfo)
        {
            // More than one passenger yields an array with one object per passenger. One
            // passenger, or a count of zero or less, yields a single object.
            if (bookingUserInfo.PassengerCount > 1)
            {
                JArray userInfos = new JArray();
                int wheelchairCount = bookingUserInfo.WheelchairCount;

                for (int i = 0; i < bookingUserInfo.PassengerCount; i++)
                {
                    JObject userInfo = new JObject();
                    // wheelchairCount drops by one per passenger, so the first WheelchairCount
                    // entries are flagged. With 3 passengers and 1 wheelchair, the flags are true,
                    // false, false.
                    userInfo.Add("wheelchair", (wheelchairCount > 0));
                    // Every aid flag other than wheelchair is sent as false.
                    userInfo.Add("walkingFrame", false);
                    userInfo.Add("walkingStick", false);
                    userInfo.Add("walkingImpaired", false);
                    userInfo.Add("pram", false);
                    userInfo.Add("visuallyImpaired", false);
                    userInfo.Add("hearingImpaired", false);
                    userInfo.Add("bikeTransport", false);
                    userInfo.Add("readingImpaired", false);
                    userInfo.Add("boardingAssistance", false);
                    userInfo.Add("alightingAssistance", false);
                    userInfos.Add(userInfo);
                    wheelchairCount--;
                }
                return userInfos;
            }
            else
            {
                JObject userInfo = new JObject();
                // Any positive wheelchair count flags the single passenger.
                userInfo.Add("wheelchair", (bookingUserInfo.WheelchairCount > 0));
                userInfo.Add("walkingFrame", false);
                userInfo.Add("walkingStick", false);
                userInfo.Add("walkingImpaired", false);
                userInfo.Add("pram", false);
                userInfo.Add("visuallyImpaired", false);
                userInfo.Add("hearingImpaired", false);
                userInfo.Add("bikeTransport", false);
                userInfo.Add("readingImpaired", false);
                userInfo.Add("boardingAssistance", false);
                userInfo.Add("alightingAssistance", false);
                return userInfo;
            }
        }

        public void Start()
        {
            if (IsActive)
            {
                Abort();
            }
            // Aborting a running call first means a restart replaces it rather than running
            // alongside it.
            IsNoCache = true;
            Request();
        }

        protected override void HandleResponse()
        {
            // The body is read in full even when the request is no longer active, so
            // TransformedData is always set; only the notification depends on IsActive.
            StreamReader reader = new StreamReader(InputStream);
            TransformedData = reader.ReadToEnd();
            reader.Dispose();

            if (IsActive && HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }
    }
}
