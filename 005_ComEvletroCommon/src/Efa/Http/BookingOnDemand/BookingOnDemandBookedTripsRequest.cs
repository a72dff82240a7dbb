/*
 * Fetches the user's online bookings using a token and token type, and turns them into a list of
 * BookedTrip entries. Start sends a GET to the profile service's TripSupplement endpoint, and the
 * authorization header is added while the URL is built. HandleResponse parses each stored trip and
 * keeps every non-individual leg that carries a reservation code and timestamp under the
 * BookingOnDemandAvailabilityRequest keys. It then reports to the listener. A 401, a missing list
 * or an exception thrown while walking the entries is reported through OnAborted instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http.Headers;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;

    /// <summary>
    /// OnlineBookedTrips is rebuilt on each handled response and is null until the first one.
    /// </summary>
    public class BookingOnDemandBookedTripsRequest : HttpGetRequest{
        private string _token;
        private string _tokenType;
        public List<BookedTrip> OnlineBookedTrips;

        public BookingOnDemandBookedTripsRequest(string token, string tokenType, IHttpListener listener){
            _token = token;
            _tokenType = tokenType;
            HttpListener = listener;
        }

        protected override string GenerateUrl(){
            string url = AppConfig.Instance.BookingOnDemandConfig.Booking_Profile_BaseUrl;
            if (!url.EndsWith("/"))
                url += "/";
            // The header is added inside GenerateUrl, so it is set whenever the URL is built, with
            // the token type as the scheme and the token as the parameter.
            AddAuthorizationHeader(new AuthenticationHeaderValue(_tokenType, _token));
            url += "Personalization/Odata/TripSupplement" + "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
        }

        public void Start(){
            if (IsActive)
                Abort();
            IsNoCache = true;
            Request();
        }

        protected override void HandleError(){
            // A 401 goes to the listener's OnAborted instead of the base error handling. Every
            // other error status uses the base path.
            if (HttpStatusCode == (int) System.Net.HttpStatusCode.Unauthorized){
                if (HttpListener != null)
                    HttpListener.OnAborted(this);
            }
            else{
                base.HandleError();
            }
        }

        protected override void HandleResponse(){
            // A response that arrives after Abort is dropped before its body is read.
            if (!IsActive)
                return;
            StreamReader streamReader = new StreamReader(InputStream);
            string responseString = streamReader.ReadToEnd();
            streamReader.Dispose();
            // JSON that fails to parse throws here, outside the try block, so it does not lead to
            // OnAborted.
            JObject responseJson = JObject.Parse(responseString);
            OnlineBookedTrips = new List<BookedTrip>();
            try{
                JArray tripDetails = (JArray) responseJson["value"];
                if (tripDetails == null){
                    if (IsActive && HttpListener != null)
                        HttpListener.OnAborted(this);
                    return;
                }

                foreach (JObject tripDetail in tripDetails){
                    // Entries whose Name contains "XML" are skipped, and a missing Name throws and
                    // aborts the whole response. Data is itself a JSON string, so it is parsed a
                    // second time, and only its first journey is used.
                    if (!tripDetail["Name"].ToString().Contains("XML")){
                        long tripID = (long) tripDetail["TripID"];
                        JObject detailData = JObject.Parse(tripDetail["Data"].ToString());
                        JArray journeys = (JArray) detailData["journeys"];
                        if (journeys != null){
                            JObject journey = (JObject) journeys[0];
                            JArray userInfo = (JArray) detailData["userInfo"];
                            if (userInfo != null){
                                BookingUserInfo bookingUserInfo =
                                    BookingOnDemandJsonParser.ParseBookingUserInfo(userInfo);
                                if (journey != null){
                                    Trip trip = BookingOnDemandJsonParser.ParseTripJson(journey);
                                    // One BookedTrip is made per non-individual leg that has both
                                    // a reservation code and a reservation timestamp. These
                                    // entries share the same parsed Trip and are told apart by
                                    // BookedPartialTripLineId.
                                    foreach (PartialTrip ptrip in trip.PartialTrips){
                                        if (!ptrip.IsIndividualTransport){
                                            String reservationCode;
                                            ptrip.GenericAttributes.TryGetValue(
                                                BookingOnDemandAvailabilityRequest.KEY_RESERVATION_CODE,
                                                out reservationCode);
                                            String reservationTimeStamp;
                                            ptrip.GenericAttributes.TryGetValue(
                                                BookingOnDemandAvailabilityRequest.KEY_RESERVATION_TIME_STAMP,
                                                out reservationTimeStamp);
                                            if (reservationCode != null && reservationTimeStamp != null){
                                                BookedTrip bookedTrip = new BookedTrip(trip, bookingUserInfo,
                                                    reservationCode,
                                                    reservationTimeStamp);
                                                bookedTrip.BookedPartialTripLineId = ptrip.Line.EfaLineID;
                                                bookedTrip.IsSynced = true;
                                                bookedTrip.TripID = tripID;
                                                String bookingFrozenTimeStamp;
                                                ptrip.GenericAttributes.TryGetValue(
                                                    BookingOnDemandAvailabilityRequest.KEY_BOOKING_FROZEN_TIMESTAMP,
                                                    out bookingFrozenTimeStamp);
                                                if (bookingFrozenTimeStamp != null){
                                                    // The frozen timestamp must be month-first. Any
                                                    // other text throws, and the outer catch then aborts
                                                    // the whole response, not just this entry.
                                                    DateTime result = DateTime.ParseExact(bookingFrozenTimeStamp,
                                                        "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                                    bookedTrip.ReservationFrozenOnTimeStamp = result;
                                                }

                                                // Entries are unique by reservation code: a later
                                                // entry whose code is already listed replaces the
                                                // earlier one in place, keeping its position.
                                                int existingBookingIndex = -1;
                                                for (int i = 0; i < OnlineBookedTrips.Count; i++){
                                                    if (OnlineBookedTrips[i].ReservationCode.Equals(bookedTrip
                                                        .ReservationCode))
                                                        existingBookingIndex = i;
                                                }

                                                if (existingBookingIndex != -1)
                                                    OnlineBookedTrips[existingBookingIndex] = bookedTrip;
                                                else
                                                    OnlineBookedTrips.Add(bookedTrip);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (IsActive && HttpListener != null)
                    HttpListener.OnResponseReceived(this);
            }
            catch (Exception e){
                // Any exception during parsing ends in OnAborted, and OnlineBookedTrips keeps
                // whatever was added before it.
                if (IsActive && HttpListener != null)
                    HttpListener.OnAborted(this);
            }
        }
    }
}
