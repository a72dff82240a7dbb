/*
 * Builds and sends a booking-on-demand availability check for one trip and reads the answer back
 * into partial trips. GeneratePostData turns the trip's public-transport legs, the user's
 * passenger and contact details, and a departure/arrival time band into one JSON body, which Start
 * sends to the configured booking URL. HandleResponse parses the returned legs into PartialTrip
 * objects, stores reservation details in GenericAttributes under the KEY_ constants, and then
 * notifies the listener. Times are held as millisecond counts (DateTime ticks divided by 10000).
 * SetTime and GenereateJsonFromOdv convert them to and from text in several formats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;
    /// <summary>
    /// Line marks which leg the user wants to book. BookingError and UpdatedPartialTrips are filled
    /// only by HandleResponse.
    /// </summary>
    public class BookingOnDemandAvailabilityRequest : HttpPostRequest{
        public Line Line{ get; private set; }
        public Trip Trip{ get; private set; }
        public BookingUserInfo BookingUserInfo{ get; private set; }
        public Trip TripWithAvailableBookings{ get; private set; }
        public string BookingError{ get; set; }
        /// <summary>
        /// These are keys for PartialTrip.GenericAttributes. BookingOnDemandBookedTripsRequest
        /// reads the reservation code, reservation timestamp and frozen timestamp back under these
        /// same names, so renaming one breaks that lookup.
        /// </summary>
        public const string KEY_RESERVATION_CODE = "KEY_RESERVATION_CODE";
        public const string KEY_RECURRING_BOOKING_ID = "KEY_RECURRING_BOOKING_ID";
        public const string KEY_BOOKING_TITLE = "KEY_BOOKING_TITLE";
        public const string KEY_EXPIRES_AFTER = "KEY_EXPIRES_AFTER";
        public const string KEY_BOOKING_FROZEN_TIMESTAMP = "KEY_BOOKING_FROZEN_TIMESTAMP";
        public const string KEY_RESERVATION_TIME_STAMP = "KEY_RESERVATION_TIME_STAMP";

        public List<PartialTrip> UpdatedPartialTrips => _updatedPartialTrips;

        /// <summary>
        /// This timestamp pattern has no zone. It is the third attempt in SetTime and the format of
        /// most times written into the request body.
        /// </summary>
        private string _timeFormat = "yyyy-MM-dd'T'HH:mm:ss";
        /// <summary>
        /// HandleResponse replaces it with a new empty list each time, so it holds only the legs of
        /// the latest response. It is null before the first response.
        /// </summary>
        private List<PartialTrip> _updatedPartialTrips;

        public BookingOnDemandAvailabilityRequest(Trip trip, Line line, BookingUserInfo bookingUserInfo, IHttpListener listener){
            Line = line;
            Trip = trip;
            // TripWithAvailableBookings holds the result of trip.Copy() taken here, while Trip is
            // what GeneratePostData serializes.
            TripWithAvailableBookings = trip.Copy();
            BookingUserInfo = bookingUserInfo;
            HttpListener = listener;
        }

        protected override string GenerateUrl(){
            string url = AppConfig.Instance.BookingOnDemandConfig.BookingBaseUrl;
            // A trailing slash is ensured before the query, so a base of "host/book" becomes
            // "host/book/?" followed by the session app id and counter.
            if (!url.EndsWith("/"))
                url += "/";
            url += "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
        }

        public void Start(){
            // A request still in flight is aborted first, so only the latest call can report back,
            // and caching is switched off before sending.
            if (IsActive)
                Abort();
            IsNoCache = true;
            Request();
        }

        protected override void HandleResponse(){
            // The whole body is read as text and parsed as one JSON object. Malformed JSON throws
            // here, before the try block, so it is not logged by the catch below.
            StreamReader streamReader = new StreamReader(InputStream);
            string responseString = streamReader.ReadToEnd();
            streamReader.Dispose();
            JObject responseJson = JObject.Parse(responseString);
            _updatedPartialTrips = new List<PartialTrip>();
            try{
                // The payload may sit under either "availabilityResponse" or
                // "availabilityRequest". If both are missing, the cast yields null and the next
                // line throws, and the catch logs and rethrows that exception.
                JObject availabilityResponse =
                    (JObject) (responseJson["availabilityResponse"] ?? responseJson["availabilityRequest"]);
                // Both spellings of the error key are checked, and when both exist the
                // "ErrorMessage" value, read second, wins. An error does not stop the legs below
                // from being parsed.
                if (availabilityResponse["errorMessage"] != null)
                    BookingError = availabilityResponse["errorMessage"].ToString();
                if (availabilityResponse["ErrorMessage"] != null)
                    BookingError = availabilityResponse["ErrorMessage"].ToString();
                if (availabilityResponse["trip"] != null){
                    // Each leg becomes one PartialTrip in response order, and its origin,
                    // destination and stopSequence entries all go through ParseOdv.
                    foreach (JObject leg in (JArray) ((JObject) availabilityResponse["trip"])["legs"]){
                        PartialTrip pt = new PartialTrip();
                        JObject origin = (JObject) leg["origin"];
                        Odv originOdv = ParseOdv(origin);
                        JObject destination = (JObject) leg["destination"];
                        Odv destinationOdv = ParseOdv(destination);
                        pt.Origin = originOdv;
                        pt.Destination = destinationOdv;
                        if (leg["stopSequence"] != null){
                            foreach (JObject passedStopObject in (JArray) leg["stopSequence"])
                                pt.PassedStops.Add(ParseOdv(passedStopObject));
                        }

                        if (leg["transportation"] != null){
                            JObject transportationObject = (JObject) leg["transportation"];
                            Line line = new Line();
                            if (transportationObject["id"] != null)
                                line.SetFromEfaID((string) transportationObject["id"]);
                            if (transportationObject["name"] != null)
                                line.Name = (string) transportationObject["name"];
                            if (transportationObject["disassembledName"] != null)
                                line.Number = (string) transportationObject["disassembledName"];
                            // "number" is read after "disassembledName", so when both are present
                            // Line.Number ends up holding "number".
                            if (transportationObject["number"] != null)
                                line.Number = (string) transportationObject["number"];
                            pt.Line = line;
                        }

                        if (leg["properties"] != null){
                            JObject properties = (JObject) leg["properties"];
                            if (properties["reservationDetails"] != null){
                                JObject reservationDetails = (JObject) properties["reservationDetails"];
                                // Reservation details are stored as raw strings under the KEY_
                                // constants. Expiry and frozen times are not parsed here.
                                if (reservationDetails["reservationCode"] != null)
                                    pt.GenericAttributes.AddOrReplace(KEY_RESERVATION_CODE,
                                        (string) reservationDetails["reservationCode"]);
                                if (reservationDetails["expiresAfter"] != null){
                                    string expiresAfter = (string) reservationDetails["expiresAfter"];
                                    pt.GenericAttributes.AddOrReplace(KEY_EXPIRES_AFTER, expiresAfter);
                                }

                                if (reservationDetails["frozenAfter"] != null){
                                    string timeStamp = (string) reservationDetails["frozenAfter"];
                                    pt.GenericAttributes.AddOrReplace(KEY_BOOKING_FROZEN_TIMESTAMP, timeStamp);
                                }

                                // The recurring booking id and title are kept only when AppConfig
                                // enables recurring bookings. Otherwise they are dropped even if
                                // the server sends them.
                                if (reservationDetails["recurringBookingId"] != null &&
                                    AppConfig.Instance.Enable_RecurringBooking)
                                    pt.GenericAttributes.AddOrReplace(KEY_RECURRING_BOOKING_ID,
                                        (string) reservationDetails["recurringBookingId"]);
                                if (reservationDetails["recurringBookingTitle"] != null &&
                                    AppConfig.Instance.Enable_RecurringBooking)
                                    pt.GenericAttributes.AddOrReplace(KEY_BOOKING_TITLE,
                                        (string) reservationDetails["recurringBookingTitle"]);
                            }
                        }

                        _updatedPartialTrips.Add(pt);
                    }
                }

                // The listener is called only if the request is still active, so a response that
                // arrives after Abort is parsed but not reported.
                if (IsActive && HttpListener != null)
                    HttpListener.OnResponseReceived(this);
            }
            catch (Exception e){
                // The exception is printed and rethrown, and UpdatedPartialTrips keeps the legs
                // parsed before the failure.
                System.Console.WriteLine(e);
                throw;
            }
        }

        /// <summary>
        /// Reads one stop object: name, times, id, coordinates and platform. When both planned
        /// departure and planned arrival exist, they go into AdditionalStopInfo and each delay is
        /// estimated minus planned in milliseconds; for example, planned 10:00:00 and estimated
        /// 10:02:00 give 120000. PlannedTime then takes the planned arrival. With only one planned
        /// time, PlannedTime and RealTime come straight from that side.
        /// </summary>
        private Odv ParseOdv(JObject odvObject){
            JObject parent = (JObject) odvObject["parent"];
            Odv odv = new Odv();
            odv.Name = (string) odvObject["name"];
            if (odvObject["departureTimePlanned"] != null && odvObject["arrivalTimePlanned"] != null){
                odv.AdditionalStopInfo.DeparturePlannedTime = SetTime((string) odvObject["departureTimePlanned"]);
                odv.AdditionalStopInfo.DepartureDelay =
                    SetTime((string) odvObject["departureTimeEstimated"]) - odv.AdditionalStopInfo.DeparturePlannedTime;
                odv.AdditionalStopInfo.ArrivalPlannedTime = SetTime((string) odvObject["arrivalTimePlanned"]);
                odv.AdditionalStopInfo.ArrivalDelay =
                    SetTime((string) odvObject["arrivalTimeEstimated"]) - odv.AdditionalStopInfo.ArrivalPlannedTime;
                odv.PlannedTime = odv.AdditionalStopInfo.ArrivalPlannedTime;
                odv.RealTime = odv.AdditionalStopInfo.ArrivalRealTime;
            }
            else if (odvObject["departureTimePlanned"] != null){
                odv.PlannedTime = SetTime((string) odvObject["departureTimePlanned"]);
                odv.RealTime = SetTime((string) odvObject["departureTimeEstimated"]);
            }
            else if (odvObject["arrivalTimePlanned"] != null){
                odv.PlannedTime = SetTime((string) odvObject["arrivalTimePlanned"]);
                odv.RealTime = SetTime((string) odvObject["arrivalTimeEstimated"]);
            }

            // For a global id ("true" in any letter case, plus a parent object), the stop's own id
            // goes to GlobalId and the Odv takes Id and Type from the parent. Otherwise the stop's
            // id is used and Type is not set here.
            if (odvObject["isGlobalId"] != null && "true".Equals(((string) (odvObject["isGlobalId"])), StringComparison.OrdinalIgnoreCase) && parent != null){
                odv.AdditionalStopInfo.GlobalId = (string) odvObject["id"];
                odv.Id = (string) parent["id"];
                odv.Type = (string) parent["type"];
            }
            else{
                odv.Id = (string) odvObject["id"];
            }

            if (odvObject["coord"] != null){
                // Coordinates are read as strings and converted with the invariant culture, so a
                // decimal point is expected whatever the device locale.
                odv.CoordX = Convert.ToDouble((string) odvObject["coord"][0], CultureInfo.InvariantCulture);
                odv.CoordY = Convert.ToDouble((string) odvObject["coord"][1], CultureInfo.InvariantCulture);
            }

            if (odvObject["disassembledName"] != null)
                odv.PlatformString = (string) odvObject["disassembledName"];
            return odv;
        }

        /// <summary>
        /// Tries four exact formats in turn: month-first with slashes, day-first with slashes, ISO
        /// without a zone, and ISO with a literal Z. The first match wins, so a value where day and
        /// month are both 12 or less is read month-first. The quoted Z is matched as text and does
        /// not make the time UTC. The result is milliseconds since DateTime.MinValue, or -1 if
        /// nothing parses, including for null input.
        /// </summary>
        private long SetTime(string s){
            long epochTimeMillis = -1;
            try{
                DateTime time = DateTime.ParseExact(s, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                epochTimeMillis = (time.Ticks / 10000);
            }
            catch (Exception e){
                try{
                    DateTime time = DateTime.ParseExact(s, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    epochTimeMillis = (time.Ticks / 10000);
                }
                catch (Exception exception){
                    try{
                        DateTime time = DateTime.ParseExact(s, _timeFormat, CultureInfo.InvariantCulture);
                        epochTimeMillis = (time.Ticks / 10000);
                    }
                    catch (Exception exception1){
                        try{
                            DateTime time = DateTime.ParseExact(s, "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                            epochTimeMillis = (time.Ticks / 10000);
                        }
                        catch (Exception exception2){}
                    }
                }
            }

            return epochTimeMillis;
        }

        /// <summary>
        /// The body has the shape {availabilityRequest: {userInfo, customerDetail,
        /// minMaxTimeBandGroup, trip}} and is sent as UTF-8 JSON. The two user sections are omitted
        /// when BookingUserInfo is null.
        /// </summary>
        protected override HttpContent GeneratePostData(){
            JObject availabilityRequestObject = new JObject();
            JObject root = new JObject();
            if (BookingUserInfo != null){
                availabilityRequestObject.Add("userInfo", GenerateUserInfo(BookingUserInfo));
                availabilityRequestObject.Add("customerDetail", GenerateCustomerDetail(BookingUserInfo));
            }

            availabilityRequestObject.Add("minMaxTimeBandGroup", GenerateMinMaxBandGroup(Trip));
            availabilityRequestObject.Add("trip", GenerateJsonFromTrip(Trip));
            root.Add("availabilityRequest", availabilityRequestObject);
            return new StringContent(root.ToString(), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Only a non-empty name, phone number or e-mail is added, so a user with none of them
        /// yields an empty object.
        /// </summary>
        private JToken GenerateCustomerDetail(BookingUserInfo bookingUserInfo){
            JObject customerDetail = new JObject();
            if (!string.IsNullOrEmpty(bookingUserInfo.Name))
                customerDetail.Add("name", bookingUserInfo.Name);
            if (!string.IsNullOrEmpty(bookingUserInfo.Telephone))
                customerDetail.Add("mobilePhone", bookingUserInfo.Telephone);
            if (!string.IsNullOrEmpty(bookingUserInfo.EMailAdress))
                customerDetail.Add("emailAddress", bookingUserInfo.EMailAdress);
            return customerDetail;
        }

        private JToken GenerateUserInfo(BookingUserInfo bookingUserInfo){
            // With more than one passenger, the result is an array with one object per passenger,
            // and the first WheelchairCount entries get wheelchair true; for example, 3 passengers
            // with 1 wheelchair give true, false, false. One passenger or fewer gives a single
            // object instead. Every other need is sent as false.
            if (bookingUserInfo.PassengerCount > 1){
                JArray passengerList = new JArray();
                int wheelChairCount = bookingUserInfo.WheelchairCount;
                for (int i = 0; i < bookingUserInfo.PassengerCount; i++){
                    JObject passengerInfo = new JObject();
                    passengerInfo.Add("wheelchair", wheelChairCount > 0);
                    passengerInfo.Add("walkingFrame", false);
                    passengerInfo.Add("walkingStick", false);
                    passengerInfo.Add("walkingImpaired", false);
                    passengerInfo.Add("pram", false);
                    passengerInfo.Add("visuallyImpaired", false);
                    passengerInfo.Add("hearingImpaired", false);
                    passengerInfo.Add("bikeTransport", false);
                    passengerInfo.Add("readingImpaired", false);
                    passengerInfo.Add("boardingAssistance", false);
                    passengerInfo.Add("alightingAssistance", false);
                    passengerList.Add(passengerInfo);
                    wheelChairCount--;
                }

                return passengerList;
            }
            else{
                JObject passengerInfo = new JObject();
                passengerInfo.Add("wheelchair", bookingUserInfo.WheelchairCount > 0);
                passengerInfo.Add("walkingFrame", false);
                passengerInfo.Add("walkingStick", false);
                passengerInfo.Add("walkingImpaired", false);
                passengerInfo.Add("pram", false);
                passengerInfo.Add("visuallyImpaired", false);
                passengerInfo.Add("hearingImpaired", false);
                passengerInfo.Add("bikeTransport", false);
                passengerInfo.Add("readingImpaired", false);
                passengerInfo.Add("boardingAssistance", false);
                passengerInfo.Add("alightingAssistance", false);
                return passengerInfo;
            }
        }

        private JToken GenerateJsonFromTrip(Trip trip){
            JObject tripJsonObject = new JObject();
            tripJsonObject.Add("rating", 0);
            tripJsonObject.Add("isAdditional", false);
            InitLegs(tripJsonObject, trip);
            return tripJsonObject;
        }

        /// <summary>
        /// Only legs that are not individual transport are sent, numbered from 1 in the order kept,
        /// so skipped legs leave no gap in the index. Duration is planned arrival minus planned
        /// departure in whole seconds; for example, 900000 ms becomes 900.
        /// </summary>
        private void InitLegs(JObject tripJsonObject, Trip trip){
            JArray legs = new JArray();
            int index = 1;
            foreach (PartialTrip pt in trip.PartialTrips){
                if (!pt.IsIndividualTransport){
                    JObject ptJsonObject = new JObject();
                    ptJsonObject.Add("index", index);
                    index++;
                    ptJsonObject.Add("duration",
                        Convert.ToInt64(TimeSpan.FromMilliseconds(pt.PlannedArrivalStamp - pt.PlannedDepartureStamp)
                            .TotalSeconds));
                    ptJsonObject.Add("origin", GenereateJsonFromOdv(pt.Origin, "origin"));
                    ptJsonObject.Add("destination", GenereateJsonFromOdv(pt.Destination, "destination"));
                    ptJsonObject.Add("transportation", generateJsonFromLineInformation(pt.Line));
                    ptJsonObject.Add("stopSequence", generatePassedStopsFromPartialTrip(pt));
                    ptJsonObject.Add("coords", GenerateCoordinatesFromPartialTrip(pt));
                    // Each leg whose line id equals the requested Line's id is flagged
                    // TripLegToBook. pt.Line and its EfaLineID must be non-null here.
                    if (pt.Line.EfaLineID.Equals(Line.EfaLineID))
                        ptJsonObject.Add("TripLegToBook", true);
                    legs.Add(ptJsonObject);
                }
            }

            tripJsonObject.Add("legs", legs);
        }

        /// <summary>
        /// Route points become [X, Y] pairs, and a leg without a route sends an empty array.
        /// </summary>
        private JToken GenerateCoordinatesFromPartialTrip(PartialTrip pt){
            JArray coordinates = new JArray();
            if (pt.Route == null)
                return coordinates;
            foreach (RoutePoint routePoint in pt.Route.Points){
                JArray coordinate = new JArray();
                coordinate.Add(routePoint.X);
                coordinate.Add(routePoint.Y);
                coordinates.Add(coordinate);
            }

            return coordinates;
        }

        /// <summary>
        /// The first passed stop is written as origin, the last as destination and the rest as
        /// passedStop, which decides the time fields GenereateJsonFromOdv emits. A single stop is
        /// written as origin only.
        /// </summary>
        private JToken generatePassedStopsFromPartialTrip(PartialTrip pt){
            JArray passedStops = new JArray();
            for (int i = 0; i < pt.PassedStops.Count; i++){
                Odv stop = pt.PassedStops[i];
                if (i == 0)
                    passedStops.Add(GenereateJsonFromOdv(stop, "origin"));
                else if ((i) == pt.PassedStops.Count - 1)
                    passedStops.Add(GenereateJsonFromOdv(stop, "destination"));
                else
                    passedStops.Add(GenereateJsonFromOdv(stop, "passedStop"));
            }

            return passedStops;
        }

        /// <summary>
        /// Line.Number is sent both as disassembledName and as number, the two fields
        /// HandleResponse reads it from.
        /// </summary>
        private JToken generateJsonFromLineInformation(Line line){
            JObject lineInformationObject = new JObject();
            lineInformationObject.Add("id", line.EfaLineID);
            lineInformationObject.Add("name", line.Name);
            lineInformationObject.Add("disassembledName", line.Number);
            lineInformationObject.Add("number", line.Number);
            if (line.Description != null)
                lineInformationObject.Add("description", line.Description);
            return lineInformationObject;
        }

        /// <summary>
        /// Serializes a stop, using StatelessID when set and Id otherwise. -1 marks a missing
        /// value: coordinates are sent only when neither is -1, and times only when none of the
        /// values for the given type is -1. Origins get departure times, destinations arrival
        /// times, and passed stops both. Milliseconds are turned back into DateTime through ticks
        /// (ms * 10000).
        /// </summary>
        private JToken GenereateJsonFromOdv(Odv odv, string type){
            JObject odvObject = new JObject();
            odvObject.Add("isGlobalId", false);
            if (odv.StatelessID != null)
                odvObject.Add("id", odv.StatelessID);
            else
                odvObject.Add("id", odv.Id);
            odvObject.Add("name", odv.Name);
            if (odv.PlatformString != null)
                odvObject.Add("disassembledName", odv.PlatformString);
            odvObject.Add("type", "stop");
            if (odv.CoordX != -1 && odv.CoordY != -1){
                JArray coord = new JArray();
                coord.Add(odv.CoordX);
                coord.Add(odv.CoordY);
                odvObject.Add("coord", coord);
            }

            if ("origin".Equals(type) && odv.PlannedTime != -1 && odv.RealTime != -1){
                odvObject.Add("departureTimePlanned", new DateTime(odv.PlannedTime * 10000).ToString(_timeFormat));
                odvObject.Add("departureTimeEstimated", new DateTime(odv.RealTime * 10000).ToString(_timeFormat));
            }
            else if ("destination".Equals(type) && odv.PlannedTime != -1 && odv.RealTime != -1){
                odvObject.Add("arrivalTimePlanned", new DateTime(odv.PlannedTime * 10000).ToString(_timeFormat));
                odvObject.Add("arrivalTimeEstimated", new DateTime(odv.RealTime * 10000).ToString(_timeFormat));
            }
            else if ("passedStop".Equals(type) && odv.AdditionalStopInfo.ArrivalPlannedTime != -1 &&
                     odv.AdditionalStopInfo.DeparturePlannedTime != -1 && odv.AdditionalStopInfo.ArrivalRealTime != -1 &&
                     odv.AdditionalStopInfo.DepartureRealTime != -1){
                odvObject.Add("arrivalTimePlanned",
                    new DateTime(odv.AdditionalStopInfo.ArrivalPlannedTime * 10000).ToString(_timeFormat));
                odvObject.Add("departureTimePlanned",
                    new DateTime(odv.AdditionalStopInfo.DeparturePlannedTime * 10000).ToString("yyyy-MM-dd'T'HH:mm:ssZ"));
                odvObject.Add("arrivalTimeEstimated",
                    new DateTime(odv.AdditionalStopInfo.ArrivalRealTime * 10000).ToString(_timeFormat));
                odvObject.Add("departureTimeEstimated",
                    new DateTime(odv.AdditionalStopInfo.DepartureRealTime * 10000).ToString("yyyy-MM-dd'T'HH:mm:ssZ"));
            }

            return odvObject;
        }

        /// <summary>
        /// The band runs from a margin before the first bookable leg to a margin after the last
        /// one, as worked out by the two helpers below.
        /// </summary>
        private JToken GenerateMinMaxBandGroup(Trip trip){
            JObject minMaxObject = new JObject();
            minMaxObject.Add("earliestDepartureTime", GenerateEarliestDepartureTime(trip));
            minMaxObject.Add("latestArrivalTime", GenerateLatestArrivalTime(trip));
            return minMaxObject;
        }

        /// <summary>
        /// Finds the last leg whose line the configured bookable function accepts. If a
        /// non-bookable public-transport leg comes after any bookable leg, the planned arrival is
        /// sent unchanged; otherwise 5 minutes are added, so 09:10:00 becomes 09:15:00. At least
        /// one bookable leg is required, or lastReservablePartialTrip stays null and the
        /// dereference below throws.
        /// </summary>
        private string GenerateLatestArrivalTime(Trip trip){
            PartialTrip lastReservablePartialTrip = null;
            int lastReservable = -1;
            bool nonBookablePartInBetween = false;
            for (int i = 0; i < trip.PartialTripCount; i++){
                PartialTrip pt = trip.PartialTrips[i];
                if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function.Invoke(pt.Line)){
                    lastReservable = i;
                    lastReservablePartialTrip = pt;
                }
                else if (lastReservable != -1 && !pt.IsIndividualTransport){
                    nonBookablePartInBetween = true;
                }
            }

            if (nonBookablePartInBetween){
                DateTime dateTime = new DateTime(lastReservablePartialTrip.PlannedArrivalStamp * 10000);
                return dateTime.ToString(_timeFormat);
            }
            else{
                DateTime dateTime = new DateTime(lastReservablePartialTrip.PlannedArrivalStamp * 10000);
                dateTime = dateTime.AddMinutes(5);
                return dateTime.ToString(_timeFormat);
            }
        }

        /// <summary>
        /// Takes the first bookable leg and subtracts 5 minutes from its planned departure, so
        /// 08:30:00 becomes 08:25:00. When a non-bookable public-transport leg comes before it, the
        /// departure is sent unchanged instead. Individual-transport legs never cancel the margin,
        /// and at least one bookable leg is required.
        /// </summary>
        private string GenerateEarliestDepartureTime(Trip trip){
            PartialTrip firstReservablePartialTrip = null;
            int firstReservable = -1;
            bool nonBookablePartInBetween = false;
            for (int i = 0; i < trip.PartialTripCount; i++){
                PartialTrip pt = trip.PartialTrips[i];
                if (firstReservable == -1 && AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function.Invoke(pt.Line)){
                    firstReservable = i;
                    firstReservablePartialTrip = pt;
                }
                else if (firstReservable == -1 && !pt.IsIndividualTransport){
                    nonBookablePartInBetween = true;
                }
            }

            if (nonBookablePartInBetween){
                DateTime dateTime = new DateTime(firstReservablePartialTrip.PlannedDepartureStamp * 10000);
                return dateTime.ToString(_timeFormat);
            }
            else{
                DateTime dateTime = new DateTime(firstReservablePartialTrip.PlannedDepartureStamp * 10000);
                dateTime = dateTime.AddMinutes(-5);
                return dateTime.ToString(_timeFormat);
            }
        }
    }
}
