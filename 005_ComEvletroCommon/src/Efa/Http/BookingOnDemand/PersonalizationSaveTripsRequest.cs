/*
 * Saves a booked on-demand trip to the personalization OData trip endpoint and stores the
 * server-assigned ID back into BookedTrip.TripID. GeneratePostData assembles a JSON object keyed
 * by the reservation code, with two trip properties: the journey as RJSON text and the given
 * transform data as XML text. Each property key is itself a serialized JSON object holding
 * passenger counts, type, booking code and the index of the booked leg. Both dates are sent as UTC
 * with a trailing "Z".
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    public class PersonalizationSaveTripsRequest : HttpPostRequest
    {
        public BookedTrip BookedTrip { get; private set; }
        /// <summary>
        /// Text stored unchanged as the Value of the XML trip property.
        /// </summary>
        private String XmlTransformData { get; set; }       
        private String _token;
        /// <summary>
        /// The quoted T is a literal, so times render as yyyy-MM-ddTHH:mm:ss; the trailing Z is
        /// appended by the callers.
        /// </summary>
        private String _timeFormat = "yyyy-MM-dd\'T\'HH:mm:ss";

        public PersonalizationSaveTripsRequest(BookedTrip trip, String xmlTransformData, String token, IHttpListener listener)
        {

            BookedTrip = trip;
            XmlTransformData = xmlTransformData;
            _token = token;
            HttpListener = listener;
        }

        protected override HttpContent GeneratePostData()
        {
            JObject postData = new JObject();
            postData.Add("Key", BookedTrip.ReservationCode);
            postData.Add("Name", BookedTrip.ReservationCode);
            postData.Add("Usage", 7);

            postData.Add("TripProperty", GenerateTripProperties());
            postData.Add("BookingDate", GetBookingDate());
            postData.Add("TripDate", GetTripDate());

            return new StringContent(postData.ToString(), System.Text.Encoding.UTF8, "application/json");
        }
        private String GetBookingDate()
        {
            DateTime nowAsDate;
            // With pagination on, the booking date is taken from the planned departure. Otherwise
            // the stored booking timestamp is parsed, and it must match the invariant format
            // exactly or this throws.
            if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_UsePagination)
            {
                nowAsDate = DateTimeHelper.GetDateTime(BookedTrip.OriginalTrip.PlannedDepartureStamp);
            }
            else
            {
                nowAsDate = DateTime.ParseExact(BookedTrip.BookingTimeStamp, "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            }
            return nowAsDate.ToUniversalTime().ToString(_timeFormat) + "Z";            
        }
        private String GetTripDate()
        {
            long timeStamp = BookedTrip.OriginalTrip.PlannedDepartureStamp;
            // The stamp is read as milliseconds and turned into ticks by multiplying by 10,000.
            // The result has Kind Unspecified, so ToUniversalTime treats it as local time and
            // shifts it by the local offset.
            DateTime nowAsDate = new DateTime(timeStamp * TimeSpan.TicksPerMillisecond);
            
            return nowAsDate.ToUniversalTime().ToString(_timeFormat) + "Z";
        }

        private JToken GenerateTripProperties()
        {
            JArray trip_properties = new JArray();

            JObject trip_property_1 = new JObject();
            trip_property_1.Add("Key", GeneratePropertyKey("RJSON"));
            JObject tripPropertyValue = new JObject();
            tripPropertyValue.Add("journeys", GenerateJsonArrayFromTrip());
            // The Value is the journeys object serialized to a string, not a nested JSON object;
            // PersonalizationBookedTripsRequest parses it back with JObject.Parse.
            trip_property_1.Add("Value", tripPropertyValue.ToString());

            JObject trip_property_2 = new JObject();
            trip_property_2.Add("Key", GeneratePropertyKey("XML"));
            // The XML property carries the same key fields, differing only in type, which is how
            // the booked-trips request tells the two apart.
            trip_property_2.Add("Value", XmlTransformData);

            trip_properties.Add(trip_property_1);
            trip_properties.Add(trip_property_2);

            return trip_properties;
        }

        private String GeneratePropertyKey(String type)
        {

            JObject property_key = new JObject();
            property_key.Add("source", "APP");
            property_key.Add("adults_number", BookedTrip.BookingUserInfo.PassengerCount);
            property_key.Add("wheelchair_number", BookedTrip.BookingUserInfo.WheelchairCount);
            property_key.Add("message", "");
            property_key.Add("type", type);
            property_key.Add("booking_code", BookedTrip.ReservationCode);
            property_key.Add("ast_leg_idx", GetBookingLegIndex());

            return property_key.ToString();
        }

        private int GetBookingLegIndex()
        {
            // Returns the position, counted over all partial trips including individual-transport
            // ones, of the first public-transport leg whose line id matches the booked one. For
            // legs walk, bus, walk with the bus booked, the result is 1. With no match, it also
            // returns 1.
            for (int i = 0; i < BookedTrip.OriginalTrip.PartialTripCount; i++)
            {
                PartialTrip partialTrip = BookedTrip.OriginalTrip.PartialTrips[i];
                if (!partialTrip.IsIndividualTransport)
                {
                    if (partialTrip.Line.EfaLineID.Equals(BookedTrip.BookedPartialTripLineId))
                    {
                        return i;
                    }
                }

            }
            return 1; //fallback
        }

        private JToken GenerateJsonArrayFromTrip()
        {
            JArray journeys = new JArray();
            JToken journey = BookingOnDemandJsonGenerator.GenerateJsonFromTrip(BookedTrip, BookedTrip.BookedPartialTripLineId); 
            journeys.Add(journey);
            return journeys;
        }

        protected override string GenerateUrl()
        {
            String baseUrl = AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_BaseUrl;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            // The authorization header always uses the Bearer scheme.
            this.AddAuthorizationHeader(new AuthenticationHeaderValue("Bearer", _token));
            return baseUrl + "Personalization/Odata/Trip?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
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
            StreamReader reader = new StreamReader(InputStream);
            string data = reader.ReadToEnd();
            reader.Dispose();
            // There is no error handling here: a body that is not a JSON object, or one without a
            // numeric ID, throws out of this method. TripID is set before the IsActive check, so
            // it is stored even when the listener is not notified.
            JObject result = JObject.Parse(data);
            BookedTrip.TripID = (long)result["ID"];

            if (IsActive && HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }
    }
}
