/*
 * Loads the user's booked on-demand trips from the personalization OData trip endpoint with a
 * bearer token and turns them into BookedTrip objects in OnlineBookedTrips. GenerateUrl builds the
 * query and attaches the authorization header, and HandleResponse parses the JSON. The listener
 * learns the outcome through OnResponseReceived or OnAborted. A 401 status and any parse failure
 * both end in OnAborted instead of the base error handling. Each stored trip property holds JSON
 * text in its Key and Value fields, the same layout that PersonalizationSaveTripsRequest writes,
 * and properties of type XML are skipped.
 */
using System;
using Com.Evletro.Common.Http;
using System.Net.Http.Headers;
using Com.Evletro.Common.Util;
using System.IO;
using Com.Evletro.Common.Efa.Basic;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Net.Http;
using Com.Evletro.Common.Util.Helpers;
using System.Globalization;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;

    public class PersonalizationBookedTripsRequest : HttpGetRequest
    {
        /// <summary>
        /// Replaced with a fresh list at each response; it holds at most one entry per reservation
        /// code.
        /// </summary>
        public List<BookedTrip> OnlineBookedTrips;
        private String _token;
        private String _tokenType;
        /// <summary>
        /// Page size sent as the $top value when the pagination filter applies.
        /// </summary>
        private int _tripAmount = AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_Pagination_Count;
        private bool _ignoreTripLimit;

        public PersonalizationBookedTripsRequest(String token, String tokenType, IHttpListener listener)
        {
            _token = token;
            _tokenType = tokenType;
            HttpListener = listener;
            // This constructor disables the trip limit, so the pagination filter is never added
            // and all trips are requested.
            _ignoreTripLimit = true;
        }

        public PersonalizationBookedTripsRequest(String token, String tokenType, IHttpListener listener, int tripAmount)
        {
            _token = token;
            _tokenType = tokenType;
            HttpListener = listener;
            // When pagination is enabled in the configuration, at most tripAmount future trips are
            // requested.
            _tripAmount = tripAmount;
            _ignoreTripLimit = false;
        }

        protected override string GenerateUrl()
        {
            String baseUrl = AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_BaseUrl;
            if (!baseUrl.EndsWith("/"))
            {
                baseUrl += "/";
            }
            // The header is attached while the URL is built, and it always uses the Bearer scheme.
            this.AddAuthorizationHeader(new AuthenticationHeaderValue("Bearer", this._token));
            // %24 is the URL-encoded "$" of the OData system query options, so this asks for each
            // trip with its TripProperty entries expanded.
            baseUrl += "Personalization/Odata/Trip?&%24expand=TripProperty";
            if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_UsePagination && !_ignoreTripLimit)
            {
                int tripCount = AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_Pagination_Count;
                String today = System.DateTime.Now.ToString("s");
                // Requests trips dated after now, oldest booking first, starting at offset 0. With
                // _tripAmount 10, this part ends "&%24top=10". The "s" format gives local time
                // without an offset, and a "z" is appended to it.
                baseUrl += "&%24filter=TripDate%20gt%20" + today + "z&%24orderby=BookingDate%20asc&asAdmin=true&%24skip=0&%24top=" + this._tripAmount.ToString();
              
            }
            if (!baseUrl.EndsWith("&"))
            {
                baseUrl += "&";
            }
            // The session app id and counter always end the URL, after a "&".
            baseUrl += GlobalDataManager.Instance.SessionAppIdAndCounter;
            return baseUrl;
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

        protected override void HandleError()
        {
            // A 401 is reported to the listener as OnAborted and skips the base error handling.
            if (HttpStatusCode == 401)
            {
                if (HttpListener != null)
                {
                    HttpListener.OnAborted(this);
                }               
            }
            else
            { 
                base.HandleError();
            }
        }

        protected override void HandleResponse()
        {
            if (!IsActive) return;
            StreamReader reader = new StreamReader(InputStream);
            String data = reader.ReadToEnd();
            reader.Dispose();

            // The list is reset before parsing, so after a failure it holds whatever was parsed up
            // to that point.
            OnlineBookedTrips = new List<BookedTrip>();
            try
            {
                // An empty body leaves the list empty and still counts as success.
                if (!String.IsNullOrEmpty(data))
                {
                    // A missing "value" member casts to null and aborts. A "value" that is not an
                    // array throws, and the catch below turns that into an abort.
                    JArray value = (JArray)(JObject.Parse(data)["value"]);
                    if (value == null)
                    {
                        if (IsActive && HttpListener != null)
                        {
                            HttpListener.OnAborted(this);
                        }
                        return;
                    }
                    foreach (JObject result in value)
                    {
                        String key = result["Key"].ToString();
                        long result_id = (long)result["ID"];
                        foreach (JToken property in (JArray)result["TripProperty"])
                        {
                            // The property's Key is a JSON string that must be parsed again to
                            // read its type and passenger counts.
                            JObject property_key = JObject.Parse(property["Key"].ToString());
                            if (!"XML".Equals(property_key["type"].ToString()))
                            {
                                BookingUserInfo bookingUserInfo = new BookingUserInfo();
                                bookingUserInfo.PassengerCount = (int)property_key["adults_number"];
                                bookingUserInfo.WheelchairCount = (int)property_key["wheelchair_number"];
                                // The Value is also JSON text. Only its first journey is used, and
                                // an empty journeys array throws, which aborts the whole response.
                                JArray journeys = (JArray)JObject.Parse(property["Value"].ToString())["journeys"];
                                if (journeys != null)
                                {
                                    JObject journey = (JObject)journeys[0];
                                    if (journey != null)
                                    {
                                        Trip trip = BookingOnDemandJsonParser.ParseTripJson(journey);
                                        // One stored trip can yield several BookedTrip entries,
                                        // one per public-transport leg that carries both a
                                        // reservation code and a timestamp. Legs that lack either
                                        // are skipped.
                                        foreach (PartialTrip partialTrip in trip.PartialTrips)
                                        {
                                            if (partialTrip.IsIndividualTransport)
                                            {
                                                continue;
                                            }
                                            String reservationCode;
                                            partialTrip.GenericAttributes.TryGetValue("KEY_RESERVATION_CODE", out reservationCode);
                                            String reservationTimestamp;
                                            partialTrip.GenericAttributes.TryGetValue("KEY_RESERVATION_TIME_STAMP", out reservationTimestamp);
                                            if (reservationCode != null && reservationTimestamp != null)
                                            {
                                                BookedTrip bookedTrip = new BookedTrip(trip, bookingUserInfo, reservationCode, reservationTimestamp);
                                                bookedTrip.BookedPartialTripLineId = partialTrip.Line.EfaLineID;
                                                bookedTrip.IsSynced = true;
                                                bookedTrip.TripID = result_id;
                                                String reservationFrozenOnTimeStamp;
                                                partialTrip.GenericAttributes.TryGetValue("KEY_BOOKING_FROZEN_TIMESTAMP", out reservationFrozenOnTimeStamp);
                                                if (reservationFrozenOnTimeStamp != null)
                                                {
                                                    // The frozen timestamp must match this exact
                                                    // invariant format; any other form throws and aborts
                                                    // the whole response.
                                                    DateTime frozenTime = DateTime.ParseExact(reservationFrozenOnTimeStamp, "MM/dd/yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                                    bookedTrip.ReservationFrozenOnTimeStamp = frozenTime;
                                                }

                                                String reservationRecurringbooking;
                                                partialTrip.GenericAttributes.TryGetValue("KEY_RECURRING_BOOKING_ID", out reservationRecurringbooking);
                                                // The recurring booking id and the title are kept
                                                // only when recurring booking is enabled in the
                                                // configuration.
                                                if ((reservationRecurringbooking != null) && AppConfig.Instance.Enable_RecurringBooking)
                                                {
                                                    bookedTrip.RecurringBookingId = reservationRecurringbooking;
                                                }

                                                String bookingTitle;
                                                partialTrip.GenericAttributes.TryGetValue("KEY_BOOKING_TITLE", out bookingTitle);
                                                if ((bookingTitle != null) && AppConfig.Instance.Enable_RecurringBooking)
                                                {
                                                    bookedTrip.BookingTitle = bookingTitle;
                                                }

                                                int updateIndex = -1;
                                                // The list never holds two entries with one
                                                // reservation code, so at most one index matches. A
                                                // match is replaced in place, keeping its position.
                                                for (int i = 0; i < OnlineBookedTrips.Count; i++)
                                                {
                                                    if (OnlineBookedTrips[i].ReservationCode.Equals(bookedTrip.ReservationCode))
                                                    {
                                                        updateIndex = i;
                                                    }
                                                }

                                                if (updateIndex != -1)
                                                {
                                                    OnlineBookedTrips[updateIndex] = bookedTrip;
                                                }
                                                else
                                                {
                                                    OnlineBookedTrips.Add(bookedTrip);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // This call sits inside the try, so an exception thrown by the listener's
                // OnResponseReceived is also caught and turns into OnAborted.
                if (IsActive && HttpListener != null)
                {
                    HttpListener.OnResponseReceived(this);
                }
            }
            catch (Exception)
            {
                // Any parsing failure, including a missing key or a token of the wrong type, is
                // reported as an abort, and the exception itself is discarded.
                if (IsActive && HttpListener != null)
                {
                    HttpListener.OnAborted(this);
                }
            }


        }
    }
}
