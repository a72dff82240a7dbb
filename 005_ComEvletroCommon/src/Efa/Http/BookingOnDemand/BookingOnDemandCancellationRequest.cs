/*
 * Sends a cancellation for one booked trip to the booking-on-demand service and records whether
 * the service accepted it. Start aborts any active run, resets the result and sends the request.
 * The overridden GenerateUrl and GeneratePostData supply the address and the JSON body.
 * HandleResponse parses the reply, sets IsBookedTripCanceled and notifies the listener.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    public class BookingOnDemandCancellationRequest : HttpPostRequest
    {
        public BookedTrip BookedTrip { get; private set; }
        /// <summary>
        /// Stays false until HandleResponse sees one of the two accepted ErrorMessage values; Start
        /// resets it so a repeated request never reports an earlier result.
        /// </summary>
        public bool IsBookedTripCanceled { get; private set; }
        public bool DeleteBookedTrip { get; set; } = false;
            
        public BookingOnDemandCancellationRequest(BookedTrip bookedTrip, IHttpListener listener)
        {
            BookedTrip = bookedTrip;
            HttpListener = listener;
        }

        protected override String GenerateUrl()
        {
            String baseUrl = AppConfig.Instance.BookingOnDemandConfig.BookingBaseUrl;
            // Ensures exactly one separator before the query, so a base ending in "/booking" and
            // one ending in "/booking/" both give "/booking/?" followed by the session counter.
            if (!baseUrl.EndsWith("/")) baseUrl = baseUrl + "/";
            return baseUrl + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
        }

        public void Start()
        {
            // A still-running earlier request is aborted before the flag is reset and a new one is
            // sent.
            if (IsActive)
                Abort();

            IsBookedTripCanceled = false;

            IsNoCache = true;
            Request();
        }

        protected override HttpContent GeneratePostData()
        {
            JObject postDataJsonObject = new JObject();
            JObject subObject = new JObject();

            // The body has the shape
            // {"cancelationRequest":{"reservationDetails":{"reservationCode":...}}}, with the code
            // taken from the booked trip.
            subObject.Add("reservationDetails", GenerateCancellationDetails(BookedTrip));
            postDataJsonObject.Add("cancelationRequest", subObject);
            return new StringContent(postDataJsonObject.ToString(), Encoding.UTF8, "application/json");
        }

        private JToken GenerateCancellationDetails(BookedTrip bookedTrip)
        {
            JObject jObject = new JObject();
            jObject.Add("reservationCode", bookedTrip.ReservationCode);
            return jObject;
        }

        protected override void HandleResponse()
        {
            StreamReader reader = new StreamReader(InputStream);
            string jsonString = reader.ReadToEnd();
            reader.Dispose();

            // Parsing happens outside the try, so malformed JSON propagates without being logged
            // here.
            JObject jObject = JObject.Parse(jsonString);

            string errorMessage = "";
            try
            {
               
                JObject cancelationResponse = (JObject)jObject["cancelationResponse"];
                // Without ErrorMessage, errorMessage stays empty, matches neither value and the
                // flag stays false. A reply lacking cancelationResponse makes this lookup throw,
                // and the exception is logged and rethrown below.
                if (cancelationResponse["ErrorMessage"] != null)
                {
                    errorMessage = cancelationResponse["ErrorMessage"].ToString();
                }

                // Either of these two codes marks the trip canceled; any other text leaves the
                // flag false.
                if ("CANCELLATION_OK".Equals(errorMessage) || "CANCELLATION_FAILED".Equals(errorMessage))
                {
                    IsBookedTripCanceled = true;
                }

                // The listener is told only while the request is still active, so an aborted
                // request reports nothing.
                if (IsActive && HttpListener != null)
                    HttpListener.OnResponseReceived(this);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
