/*
 * Sends a reservation for a trip to the booking service and, on success, builds the BookedTrip.
 * GeneratePostData takes the reservation code that the parser stored on the trip's legs, wraps it
 * in {"bookingReservationRequest":{"reservationDetails":...}} and posts it to the same URL form
 * the refresh request uses. HandleResponse accepts the reply under bookingReservationResponse or
 * under bookingReservationRequest. Only when ErrorMessage equals BOOKING_OK does it create
 * BookedTrip from the returned code and timestamp, tag it with Line's EfaLineID and copy the
 * frozen timestamp of the matching leg. The listener is told in either case, and a refused booking
 * does not set BookedTrip.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;
    public class BookingOnDemandReservationRequest : HttpPostRequest
    {
        public Trip Trip
        {
            get;
            private set;
        }
        public Line Line
        {
            get;
            private set;
        }
        public BookedTrip BookedTrip
        {
            get;
            private set;
        }

        public BookingUserInfo BookingUserInfo { get; set; }

        /// <summary>
        /// this() runs the empty constructor first. Trip and Line must be supplied, because
        /// HandleResponse reads Trip.PartialTrips and Line.EfaLineID.
        /// </summary>
        public BookingOnDemandReservationRequest(Trip trip, Line line, BookingUserInfo bookingUserInfo, IHttpListener listener) :this()
        {
            Line = line;
            Trip = trip;
            HttpListener = listener;
            BookingUserInfo = bookingUserInfo;
        }

        public BookingOnDemandReservationRequest()
        {
        }

        protected override string GenerateUrl()
        {
            string url = AppConfig.Instance.BookingOnDemandConfig.BookingBaseUrl;
            if (!url.EndsWith("/"))
            {
                url += '/';
            }

            url = url + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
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
            JObject request = new JObject();
            JObject body = new JObject();
            body.Add("reservationDetails", GenerateReservationDetails(Trip));
            request.Add("bookingReservationRequest", body);
            return new StringContent(request.ToString(), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Scans all legs and keeps the last reservation code found. When there is none, or it is
        /// empty, the details object is sent without a reservationCode.
        /// </summary>
        private JToken GenerateReservationDetails(Trip trip)
        {
            JObject obj = new JObject();            

            String reservationCode = "";
            foreach (PartialTrip pt in trip.PartialTrips)
            {
                if (pt.GenericAttributes.ContainsKey(BookingOnDemandJsonParser.KEY_RESERVATION_CODE))
                    reservationCode = pt.GenericAttributes[BookingOnDemandJsonParser.KEY_RESERVATION_CODE];
            }
            if (!string.IsNullOrEmpty(reservationCode))
            {
                obj.Add("reservationCode", reservationCode);
            }

            return obj;
        }

        protected override void HandleResponse()
        {
            var reader = new StreamReader(InputStream);
            string replyStr = reader.ReadToEnd();
            reader.Dispose();
            JObject resObject = JObject.Parse(replyStr);

            string errorMessage = "";
            try
            {
                JObject resObj = (JObject)resObject["bookingReservationResponse"];
                if (resObj == null)
                    resObj = (JObject)resObject["bookingReservationRequest"];
                // If neither wrapper key is present, resObj is null here and this access throws;
                // the catch prints the error and rethrows it.
                if (resObj["ErrorMessage"] != null)
                {
                    errorMessage = resObj["ErrorMessage"].ToString();
                }
                if ("BOOKING_OK".Equals(errorMessage))
                {
                    string reservationCode = "";
                    string reservationTimestamp = "";

                    JObject bObj = (JObject)resObj["reservationDetails"];
                    reservationCode = (string)bObj["reservationCode"];
                    reservationTimestamp = (string)bObj["bookingTimestamp"];
                    BookedTrip = new BookedTrip(Trip, BookingUserInfo, reservationCode, reservationTimestamp);
                    // The booked leg is identified by its line id, and the save request later uses
                    // that id to find the leg index.
                    BookedTrip.BookedPartialTripLineId = Line.EfaLineID;

                    foreach (PartialTrip pt in Trip.PartialTrips)
                    {

                        // Legs are matched by line id. If several match, the last one's frozen
                        // timestamp is kept.
                        if (pt.GenericAttributes.ContainsKey(BookingOnDemandJsonParser.KEY_BOOKING_FROZEN_TIMESTAMP) && pt.Line.EfaLineID.Equals(Line.EfaLineID))
                        {
                            String reservationFrozenOnTimeStampStr = pt.GenericAttributes[BookingOnDemandJsonParser.KEY_BOOKING_FROZEN_TIMESTAMP];
                            // The stored string must follow the month-first pattern exactly. Any
                            // other form makes ParseExact throw, so the listener is not notified.
                            DateTime dt = DateTime.ParseExact(reservationFrozenOnTimeStampStr, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                            BookedTrip.ReservationFrozenOnTimeStamp = dt;
                        }
                    }                    
                }

                if (IsActive)
                {
                    if (HttpListener != null)
                        HttpListener.OnResponseReceived(this);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
