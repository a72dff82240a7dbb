/*
 * Builds and sends a JSON POST that books the on-demand leg of a trip, then turns the service's
 * reply into parsed legs and a BookedTrip. The constructor takes the trip, the line of the leg to
 * book and the passenger data, and Start sends the request through the HttpPostRequest base, whose
 * overrides here supply the URL, the body and the reply handling. The body carries every
 * public-transport leg, a time band around the bookable leg, user and customer details and, when
 * enabled and set, recurring-booking data. The reply's reservation code, timestamps and recurring
 * data are copied onto the matching partial trips of Trip and onto BookedTrip. Times move between
 * JSON strings and millisecond counts built from DateTime ticks, with -1 standing for "no time".
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using System.Net.Http;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using System.Globalization;
using System.Text;
using Newtonsoft.Json.Linq;
using System;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;
    public class BookingOnDemandBookingJourneyRequest : HttpPostRequest
    {
        /// <summary>
        /// Keys into PartialTrip.GenericAttributes. HandleResponse first stores the reply's
        /// reservation values under them on the parsed legs, then copies them under the same keys
        /// onto the matching legs of Trip.
        /// </summary>
        public const string KEY_RESERVATION_CODE = "KEY_RESERVATION_CODE";
        public const string KEY_RECURRING_BOOKING_ID = "KEY_RECURRING_BOOKING_ID";
        public const string KEY_BOOKING_TITLE = "KEY_BOOKING_TITLE";
        public const string KEY_EXPIRES_AFTER =  "KEY_EXPIRES_AFTER";
        public const string KEY_BOOKING_FROZEN_TIMESTAMP = "KEY_BOOKING_FROZEN_TIMESTAMP";
        public const string KEY_RESERVATION_TIME_STAMP = "KEY_RESERVATION_TIME_STAMP";

        public Line Line { get; private set; }
        public Trip Trip { get; private set; }
        public Basic.BookingUserInfo BookingUserInfo { get; private set; }
        /// <summary>
        /// Null until a reply arrives. After that it holds one entry per leg in the reply's trip,
        /// or is empty when the reply has no trip.
        /// </summary>
        private List<PartialTrip> _updatedPartialTrips;
        /// <summary>
        /// Set once from trip.Copy() in the constructor. HandleResponse writes reservation data
        /// into Trip, not into this copy.
        /// </summary>
        public Trip TripWithAvailableBookings { get; private set; }
        public string BookingError { get; set; }
        /// <summary>
        /// Read by GeneratePostData, so set these before Start. RecurringBookingId is sent only
        /// while Enable_RecurringBooking is on.
        /// </summary>
        public string RecurringBookingId { get; set; }
        public string BookingTitle { get; set; }
        /// <summary>
        /// Stays null until a reply containing a trip has been handled.
        /// </summary>
        public BookedTrip BookedTrip { get; private set; }

        public List<PartialTrip> UpdatedPartialTrips { get { return _updatedPartialTrips; } }
        /// <summary>
        /// Local time with no zone or offset. It is used both to parse reply times (third pattern
        /// in SetTime) and to write every request time.
        /// </summary>
        private string _timeFormat = "yyyy-MM-dd'T'HH:mm:ss";

        public BookingOnDemandBookingJourneyRequest(Trip trip, Line line, Basic.BookingUserInfo bookingUserInfo, IHttpListener listener)
        {
            Line = line;
            Trip = trip;
            // Trip itself keeps the reference the caller passed, so reservation data written in
            // HandleResponse is visible to the caller through that trip.
            TripWithAvailableBookings = trip.Copy();
            BookingUserInfo = bookingUserInfo;
            HttpListener = listener;
        }

        protected override string GenerateUrl()
        {
            string url = AppConfig.Instance.BookingOnDemandConfig.BookingBaseUrl;
            // Ensures a slash before the query. A base ending in "book" becomes "book/?" followed
            // by the session string, and one already ending in "/" is left as is.
            if(!url.EndsWith("/"))
            {
                url += "/";
            }

            // The session string is appended as-is after "?", with no encoding applied here.
            url += "?" + GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
        }

        /// <summary>
        /// Starts the query (asynchronously).
        /// </summary>
        public void Start()
        {
            // An earlier request still running on this instance is aborted first, so two requests
            // never share the response state below.
            if (IsActive)
            {
                this.Abort();
            }

            this.IsNoCache = true;

            this.Request();
        }

        protected override void HandleResponse()
        {
            // The whole body is read into memory before parsing. A body that is not JSON throws
            // from JObject.Parse outside the try, so the catch below does not log it.
            System.IO.StreamReader sr = new System.IO.StreamReader(InputStream);
            string response = sr.ReadToEnd();
            sr.Dispose();

            JObject jsonObject = JObject.Parse(response);
            // Reset before parsing, so a reply without a trip leaves an empty list rather than the
            // legs of an earlier reply.
            _updatedPartialTrips = new List<PartialTrip>();

            try
            {
                // The reply's root may be named either way. If neither is present, root is null
                // and the next access throws; the catch logs and rethrows that.
                JObject root = (JObject)jsonObject["bookingJourneyResponse"];
                if(root == null)
                {
                    root = (JObject)jsonObject["bookingJourneyRequest"];
                }

                if (root["errorMessage"] != null)
                {
                    BookingError = root["errorMessage"].ToString();
                }
                // Both spellings are checked. When a reply has both, the capitalised one is read
                // last and wins.
                if (root["ErrorMessage"] != null)
                {
                    BookingError = root["ErrorMessage"].ToString();
                }

                // Without a trip, only BookingError can be set. Neither the leg list nor
                // BookedTrip is built, but the listener is still notified below.
                if(root["trip"] != null)
                {
                    JArray legs = (JArray)((JObject)root["trip"])["legs"];
                    foreach(JObject leg in legs)
                    {
                        PartialTrip partial = new PartialTrip();

                        JObject legOrigin = (JObject)leg["origin"];
                        Odv origin = ParseOdv(legOrigin);
                        JObject legDestination = (JObject)leg["destination"];
                        Odv destination = ParseOdv(legDestination);
                        
                        partial.Origin = origin;
                        partial.Destination = destination;

                        // The stop sequence is optional, and each stop goes through the same
                        // ParseOdv as origin and destination.
                        if(leg["stopSequence"] != null)
                        {
                            JArray stops = (JArray)leg["stopSequence"];
                            foreach(JObject stopObject in stops)
                            {
                                partial.PassedStops.Add(ParseOdv(stopObject));
                            }
                        }

                        //parse transportation
                        if (leg["transportation"] != null)
                        {
                            JObject transportationObject = (JObject)leg["transportation"];

                            Line line = new Line();

                            if(transportationObject["id"] != null)
                            {
                                line.SetFromEfaID(((string)transportationObject["id"]));
                            }

                            if(transportationObject["name"] != null)
                            {
                                line.Name = (string)transportationObject["name"];
                            }
                            if(transportationObject["disassembledName"] != null)
                            {
                                line.Number = (string)transportationObject["disassembledName"];
                            }
                            // When both fields are present, "number" overwrites the value taken
                            // from "disassembledName".
                            if (transportationObject["number"] != null)
                            {
                                line.Number = (string)transportationObject["number"];
                            }

                            partial.Line = line;
                        }

                        // Reservation values are stored as raw strings here. Only the frozen
                        // timestamp is parsed later, in the copy loop.
                        if (leg["reservationDetails"] != null)
                        {
                            JObject reservationDetails = (JObject) leg["reservationDetails"];
                            if (reservationDetails["reservationCode"] != null)
                            {
                                string reservationCode = (string) reservationDetails["reservationCode"];
                                partial.GenericAttributes.AddOrReplace(KEY_RESERVATION_CODE, reservationCode);
                            }

                            if (reservationDetails["reservationTimestamp"] != null)
                            {
                                string reservationTimeStamp = (string) reservationDetails["reservationTimestamp"];
                                partial.GenericAttributes.AddOrReplace(KEY_RESERVATION_TIME_STAMP, reservationTimeStamp);
                            }

                            if (reservationDetails["frozenAfter"] != null)
                            {
                                string frozenTimeStamp = (string) reservationDetails["frozenAfter"];
                                partial.GenericAttributes.AddOrReplace(KEY_BOOKING_FROZEN_TIMESTAMP, frozenTimeStamp);
                            }

                            // With recurring booking disabled, the id and title are dropped here,
                            // so the copy loop never puts them on BookedTrip or on Trip.
                            if (reservationDetails["recurringBookingId"] != null && AppConfig.Instance.Enable_RecurringBooking)
                            {                                
                                string recurringBookingId = (string) reservationDetails["recurringBookingId"];               
                                partial.GenericAttributes.AddOrReplace(KEY_RECURRING_BOOKING_ID, recurringBookingId);
                            }

                            if(reservationDetails["recurringBookingTitle"] != null && AppConfig.Instance.Enable_RecurringBooking)
                            {
                                string recurringBookingTitle = (string) reservationDetails["recurringBookingTitle"];
                                partial.GenericAttributes.AddOrReplace(KEY_BOOKING_TITLE, recurringBookingTitle);
                            }                            
                        }

                        _updatedPartialTrips.Add(partial);
                    }

                    // Built from the original Trip and tied to the constructor's line through
                    // BookedPartialTripLineId. Its reservation fields are filled by the loop
                    // below.
                    BookedTrip = new BookedTrip(Trip, BookingUserInfo, "", "")
                    {
                        BookedPartialTripLineId = Line.EfaLineID
                    };

                    // A caller-set title goes in first, and a title found in the reply overwrites
                    // it in the loop below.
                    if (!string.IsNullOrEmpty(BookingTitle) && AppConfig.Instance.Enable_RecurringBooking)
                    {
                        BookedTrip.BookingTitle = BookingTitle;
                    }

                    // Compares every partial trip of Trip with every parsed leg, so 3 partials and
                    // 3 reply legs make 9 checks. A pair matches only when the lines agree per
                    // EqualsForEfa and the reply leg's line ID is the booked line's ID. If several
                    // pairs match, the last match sets BookedTrip's fields.
                    foreach (var partialTrip in Trip.PartialTrips)
                    {
                        foreach (var updatePartial in _updatedPartialTrips)
                        {
                            if (partialTrip.Line.EqualsForEfa(updatePartial.Line)&& updatePartial.Line.EfaLineID.Equals(Line.EfaLineID))
                            {

                                // The code and the reservation timestamp are copied only as a
                                // pair. A leg carrying only one of them copies neither.
                                if (updatePartial.GenericAttributes.ContainsKey(KEY_RESERVATION_TIME_STAMP) &&
                                    updatePartial.GenericAttributes.ContainsKey(KEY_RESERVATION_CODE))
                                {

                                    var reservationCode = updatePartial.GenericAttributes[KEY_RESERVATION_CODE];
                                    BookedTrip.ReservationCode = reservationCode;
                                    partialTrip.GenericAttributes.AddOrReplace(KEY_RESERVATION_CODE, reservationCode);

                                    var reservationTimeStamp = updatePartial.GenericAttributes[KEY_RESERVATION_TIME_STAMP];
                                    BookedTrip.BookingTimeStamp = reservationTimeStamp;
                                    partialTrip.GenericAttributes.AddOrReplace(KEY_RESERVATION_TIME_STAMP, reservationTimeStamp);
                                }

                                if(updatePartial.GenericAttributes.ContainsKey(KEY_BOOKING_FROZEN_TIMESTAMP))
                                {
                                    var frozenTimeStampString = updatePartial.GenericAttributes[KEY_BOOKING_FROZEN_TIMESTAMP];
                                    // The frozen timestamp must match this month-first pattern
                                    // exactly. Otherwise FormatException leaves through the catch,
                                    // the listener call below is skipped, and Trip keeps whatever
                                    // was copied before the failure.
                                    DateTime frozenTimeStamp = DateTime.ParseExact(frozenTimeStampString, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                                    BookedTrip.ReservationFrozenOnTimeStamp = frozenTimeStamp;
                                    partialTrip.GenericAttributes.AddOrReplace(KEY_BOOKING_FROZEN_TIMESTAMP, frozenTimeStampString);
                                }

                                if(updatePartial.GenericAttributes.ContainsKey(KEY_RECURRING_BOOKING_ID))
                                {
                                    var recurringBookingId = updatePartial.GenericAttributes[KEY_RECURRING_BOOKING_ID];
                                    BookedTrip.RecurringBookingId = recurringBookingId;
                                    partialTrip.GenericAttributes.AddOrReplace(KEY_RECURRING_BOOKING_ID, recurringBookingId);
                                }

                                if(updatePartial.GenericAttributes.ContainsKey(KEY_BOOKING_TITLE))
                                {
                                    var bookingTitle = updatePartial.GenericAttributes[KEY_BOOKING_TITLE];
                                    BookedTrip.BookingTitle = bookingTitle;
                                    partialTrip.GenericAttributes.AddOrReplace(KEY_BOOKING_TITLE, bookingTitle);
                                }
                            }
                        }
                    }
                }

                // The listener is called only while IsActive is still true, so an aborted request
                // gets no callback.
                if (IsActive && this.HttpListener != null)
                {
                    HttpListener.OnResponseReceived(this);
                }

            } catch (Exception e)
            {
                // Logged to the console, then rethrown with "throw;" so the original stack trace
                // is kept.
                System.Console.WriteLine(e);
                throw;
            }     
        }

        /// <summary>
        /// Turns a reply stop into an Odv. The timed branch depends on which planned times the stop
        /// has: both (a stop passed along the way), only departure, or only arrival.
        /// </summary>
        private Odv ParseOdv(JObject odvObject)
        {
            // May be null. It is only read in the global-id branch, which checks it before use.
            JObject parent = (JObject) odvObject["parent"];

            Odv odv = new Odv();
            odv.Name = (string) odvObject["name"];

            // When both planned times exist, PlannedTime takes the arrival time.
            if (odvObject["departureTimePlanned"] != null && odvObject["arrivalTimePlanned"] != null)
            {
                odv.AdditionalStopInfo.DeparturePlannedTime = SetTime((string)odvObject["departureTimePlanned"]);
                odv.AdditionalStopInfo.ArrivalPlannedTime = SetTime((string)odvObject["arrivalTimePlanned"]);
                odv.PlannedTime = odv.AdditionalStopInfo.ArrivalPlannedTime;

                odv.RealTime = odv.AdditionalStopInfo.ArrivalRealTime;
            } else if(odvObject["departureTimePlanned"] != null)
            {
                odv.PlannedTime = SetTime((string)odvObject["departureTimePlanned"]);
                odv.RealTime = SetTime((string)odvObject["departureTimeEstimated"]);
            } else if(odvObject["arrivalTimePlanned"] != null)
            {
                odv.PlannedTime = SetTime((string)odvObject["arrivalTimePlanned"]);
                odv.RealTime = SetTime((string)odvObject["arrivalTimeEstimated"]);
            }


            // The string compare ignores case. A JSON boolean true cast to string gives "True",
            // and that matches as well as the text "true". In this branch, the stop's own id
            // becomes GlobalId while Id and Type come from the parent.
            if (odvObject["isGlobalId"] != null && "true".Equals((string)odvObject["isGlobalId"], StringComparison.OrdinalIgnoreCase) && parent != null)
            {
                odv.AdditionalStopInfo.GlobalId = (string)odvObject["id"];
                odv.Id = (string)parent["id"];
                odv.Type = (string)parent["type"];
            } else
            {
                odv.Id = (string)odvObject["id"];
            }

            if(odvObject["coord"] != null)
            {
                // Coordinates are parsed with the invariant culture, so a decimal point is read
                // the same way whatever the device culture is.
                odv.CoordX = Convert.ToDouble((string)odvObject["coord"][0], CultureInfo.InvariantCulture);
                // coord[0] goes to CoordX and coord[1] to CoordY. GenereateJsonFromOdv writes them
                // back in the same order.
                odv.CoordY = Convert.ToDouble((string)odvObject["coord"][1], CultureInfo.InvariantCulture);
            }

            if(odvObject["disassembledName"] != null)
            {
                // Stored as the platform and echoed back under the same name in
                // GenereateJsonFromOdv.
                odv.PlatformString = (string) odvObject["disassembledName"];
            }

            return odv;
        }

        /// <summary>
        /// Tries four patterns in turn: month-first, day-first, _timeFormat, and _timeFormat with a
        /// literal Z. The first match wins. A string whose first two fields are both 12 or less is
        /// always read month-first, and day-first is reached only when that fails, for example when
        /// the first field is 13. The literal Z applies no UTC conversion. The result is ticks
        /// divided by 10,000, so one second becomes 1000. Null or unmatched input gives -1.
        /// </summary>
        private long SetTime(string s)
        {
            long time = -1;

            try
            {
                DateTime parsed = DateTime.ParseExact(s, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                time = parsed.Ticks / TimeSpan.TicksPerMillisecond;
            }
            catch (Exception)
            {
                try
                {
                    DateTime parsed = DateTime.ParseExact(s, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    time = parsed.Ticks / TimeSpan.TicksPerMillisecond;
                }
                catch (Exception)
                {
                    try
                    {
                        DateTime parsed = DateTime.ParseExact(s, _timeFormat, CultureInfo.InvariantCulture);
                        time = parsed.Ticks / TimeSpan.TicksPerMillisecond;
                    }
                    catch (Exception)
                    {
                        try
                        {
                            DateTime parsedDate = DateTime.ParseExact(s, "yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                            time = parsedDate.Ticks / TimeSpan.TicksPerMillisecond;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            return time;
        }

        protected override HttpContent GeneratePostData()
        {
            // The body has the shape {"bookingJourneyRequest": {...}}, which is one of the two
            // root names HandleResponse accepts.
            JObject bookingJourneyRequest = new JObject();

            JObject bookingRequest = new JObject();
            // Messages, userInfo and customerDetail are sent only when passenger data was given.
            if (BookingUserInfo != null)
            {                
                bookingRequest.Add("messages", GenerateMessages(BookingUserInfo));
                bookingRequest.Add("userInfo", GenerateUserInfo(BookingUserInfo));
                bookingRequest.Add("customerDetail", GenerateCustomerDetail(BookingUserInfo));
            }

            // This call needs at least one leg that the configured bookable-line function accepts;
            // see the time band methods below.
            bookingRequest.Add("minMaxTimeBandGroup", GenerateMinMaxBandGroup(Trip));
            bookingRequest.Add("trip", GenerateJsonFromTrip(Trip));

            //add recurringBooking id and title, if set
            if(!String.IsNullOrEmpty(RecurringBookingId) && AppConfig.Instance.Enable_RecurringBooking)
            {
                bookingRequest.Add("recurringBooking", GenerateRecurringBookingInfo());
            }
            
            bookingJourneyRequest.Add("bookingJourneyRequest", bookingRequest);

            return new StringContent(bookingJourneyRequest.ToString(), Encoding.UTF8, "application/json");
        }

        private JToken GenerateCustomerDetail(Basic.BookingUserInfo bookingUserInfo)
        {
            JObject customerDetail = new JObject();
            // Empty fields are left out. The name is sent both as name and as identificationText.
            if (!string.IsNullOrEmpty(bookingUserInfo.Name))
            {
                customerDetail.Add("name", bookingUserInfo.Name);
                customerDetail.Add("identificationText", bookingUserInfo.Name);
            }

            if (!string.IsNullOrEmpty(bookingUserInfo.Telephone))
            {
                customerDetail.Add("mobilePhone", bookingUserInfo.Telephone);
            }

            if (!string.IsNullOrEmpty(bookingUserInfo.EMailAdress))
            {
                customerDetail.Add("emailAddress", bookingUserInfo.EMailAdress);
            }

            // Source and systemRef are always the fixed value "App".
            customerDetail.Add("source", "App");
            customerDetail.Add("systemRef", "App");

            return customerDetail;
        }

        private JToken GenerateUserInfo(Basic.BookingUserInfo bookingUserInfo)
        {
            // With more than one passenger the result is an array, and the first WheelchairCount
            // entries get wheelchair true. Three passengers with one wheelchair give true, false,
            // false. A count of 1, 0 or less sends a single object instead of an array.
            if (bookingUserInfo.PassengerCount > 1)
            {
                JArray passengersArray = new JArray();

                int wheelchairs = bookingUserInfo.WheelchairCount;
                
                for (int i = 0; i < bookingUserInfo.PassengerCount; i++)
                {
                    JObject passenger = new JObject();
                    passenger.Add("wheelchair", (wheelchairs > 0));
                    // Every other need is sent as false for every passenger.
                    passenger.Add("walkingFrame", false);
                    passenger.Add("walkingStick", false);
                    passenger.Add("walkingImpaired", false);
                    passenger.Add("pram", false);
                    passenger.Add("visuallyImpaired", false);
                    passenger.Add("hearingImpaired", false);
                    passenger.Add("bikeTransport", false);
                    passenger.Add("readingImpaired", false);
                    passenger.Add("boardingAssistance", false);
                    passenger.Add("alightingAssistance", false);
                    passengersArray.Add(passenger);
                    wheelchairs--;
                }

                return passengersArray;
            }
            else
            {
                JObject passenger = new JObject();
                passenger.Add("wheelchair", (bookingUserInfo.WheelchairCount > 0));
                passenger.Add("walkingFrame", false);
                passenger.Add("walkingStick", false);
                passenger.Add("walkingImpaired", false);
                passenger.Add("pram", false);
                passenger.Add("visuallyImpaired", false);
                passenger.Add("hearingImpaired", false);
                passenger.Add("bikeTransport", false);
                passenger.Add("readingImpaired", false);
                passenger.Add("boardingAssistance", false);
                passenger.Add("alightingAssistance", false);

                return passenger;
            }            
        }

        private JArray GenerateMessages(Basic.BookingUserInfo bookingUserInfo)
        {
            // Child seats and driver info are added in this fixed order, skipping nulls. With all
            // three null an empty array is sent.
            JArray messages = new JArray();

            if(BookingUserInfo.FirstChildSeat != null)
            {
                messages.Add(bookingUserInfo.FirstChildSeat);
            }
            if(BookingUserInfo.SecondChildSeat != null)
            {
                messages.Add(bookingUserInfo.SecondChildSeat);
            }
            if(BookingUserInfo.DriverInfo != null)
            {
                messages.Add(bookingUserInfo.DriverInfo);
            }

            return messages;
        }

        private JObject GenerateRecurringBookingInfo()
        {
            JObject recBooking = new JObject();
            recBooking.Add("id", RecurringBookingId);
            if (!string.IsNullOrEmpty(BookingTitle))
            {
                recBooking.Add("title", BookingTitle);
            }
            // The trip's planned departure in milliseconds is turned back into ticks (×10,000) and
            // formatted with _timeFormat.
            recBooking.Add("date", new DateTime(Trip.PlannedDepartureStamp*TimeSpan.TicksPerMillisecond).ToString(_timeFormat));
            return recBooking;
        }

        private JToken GenerateJsonFromTrip(Trip trip)
        {
            JObject tripJsonObject = new JObject();
            // The rating and isAdditional values are fixed.
            tripJsonObject.Add("rating", 0);
            tripJsonObject.Add("isAdditional", false);

            InitLegs(tripJsonObject, trip);

            return tripJsonObject;
        }

        private void InitLegs(JObject tripJsonObject, Trip trip)
        {
            JArray legs = new JArray();

            // Index starts at 1 and counts only the legs actually sent. For walk, bus, walk, bus
            // the two bus legs get 1 and 2.
            int index = 1;
            foreach (PartialTrip partial in trip.PartialTrips)
            {
                // Individual-transport legs are left out of the request.
                if(partial.IsIndividualTransport)
                {
                    continue;
                }
                JObject partialObject = new JObject();
                partialObject.Add("index", index++);
                // Planned arrival minus departure in milliseconds, sent as whole seconds:
                // 1,800,000 ms becomes 1800.
                partialObject.Add("duration", Convert.ToInt64(TimeSpan.FromMilliseconds(partial.PlannedArrivalStamp - partial.PlannedDepartureStamp).TotalSeconds));
                
                partialObject.Add("origin", GenereateJsonFromOdv(partial.Origin, "origin"));
                partialObject.Add("destination", GenereateJsonFromOdv(partial.Destination, "destination"));
                partialObject.Add("transportation", generateJsonFromLineInformation(partial.Line));
                partialObject.Add("stopSequence", generatePassedStopsFromPartialTrip(partial));

                partialObject.Add("coords", GenerateCoordinatesFromPartialTrip(partial));

                // Each leg whose line ID equals the constructor's line is flagged as the one to
                // book.
                if(partial.Line.EfaLineID.Equals(this.Line.EfaLineID))
                {
                    partialObject.Add("TripLegToBook", true);
                }

                legs.Add(partialObject);
            }
            tripJsonObject.Add("legs", legs);
        }

        private JToken GenerateCoordinatesFromPartialTrip(PartialTrip pt)
        {
            JArray coordArray = new JArray();
            // A leg without a route sends an empty coords array. Otherwise each route point
            // becomes an [X, Y] pair.
            if(pt.Route == null)
            {
                return coordArray;
            }
            foreach (RoutePoint p in pt.Route.Points)
            {
                JArray coords = new JArray();
                coords.Add(p.X);
                coords.Add(p.Y);
                coordArray.Add(coords);
            }

            return coordArray;
        }

        private JToken generatePassedStopsFromPartialTrip(PartialTrip pt)
        {
            JArray pStops = new JArray();
            for (int i = 0; i < pt.PassedStops.Count; i++)
            {
                Odv stop = pt.PassedStops[i];

                // The first stop is tagged origin, the last destination, and the rest passedStop.
                // A single stop is tagged origin because i == 0 is checked first. The tag decides
                // which times GenereateJsonFromOdv writes.
                if(i == 0)
                {
                    pStops.Add(GenereateJsonFromOdv(stop, "origin"));
                }else if (i == pt.PassedStops.Count - 1)
                {
                    pStops.Add(GenereateJsonFromOdv(stop, "destination"));
                }
                else
                {
                    pStops.Add(GenereateJsonFromOdv(stop, "passedStop"));
                }
            }

            return pStops;
        }

        private JToken generateJsonFromLineInformation(Line line)
        {
            JObject lineObject = new JObject();
            lineObject.Add("id", line.EfaLineID);
            lineObject.Add("name", line.Name);
            // Number goes out under both names. On parsing, "number" overrides "disassembledName",
            // so both read back to the same value.
            lineObject.Add("disassembledName", line.Number);
            lineObject.Add("number", line.Number);
            if(line.Description != null)
            {
                lineObject.Add("description", line.Description);
            }
            return lineObject;
        }

        private JToken GenereateJsonFromOdv(Odv odv, string type)
        {
            JObject odvObject = new JObject();
            // The id is chosen by precedence: PointGlobalId, then StatelessID, then Id, with
            // isGlobalId true only for the first.
            if (odv.AdditionalStopInfo.PointGlobalId != null)
            {
                odvObject.Add("isGlobalId", true);
                odvObject.Add("id", odv.AdditionalStopInfo.PointGlobalId);
            }
            else
            {
                odvObject.Add("isGlobalId", false);
                if (odv.StatelessID != null)
                {
                    odvObject.Add("id", odv.StatelessID);
                }
                else
                {
                    odvObject.Add("id", odv.Id);
                }
            }

            odvObject.Add("name", odv.Name);

            if (odv.PlatformString != null)
            {
                odvObject.Add("disassembledName", odv.PlatformString);
            }                        

            // Every point is sent with type "stop", whatever its own Type is.
            odvObject.Add("type", "stop");

            // -1 marks a missing coordinate. A real coordinate of exactly -1 would also be left
            // out.
            if (odv.CoordX != -1 && odv.CoordY != -1)
            {
                JArray coordinates = new JArray();
                coordinates.Add(odv.CoordX);
                coordinates.Add(odv.CoordY);
                odvObject.Add("coord", coordinates);
            }

            // Origin points send departure times and destination points send arrival times, and
            // only when both planned and real are set (not -1). Otherwise the point goes out with
            // no times.
            if (type.Equals("origin") && odv.PlannedTime != -1 && odv.RealTime != -1)
            {
                odvObject.Add("departureTimePlanned", new DateTime(odv.PlannedTime * TimeSpan.TicksPerMillisecond).ToString(_timeFormat));
                odvObject.Add("departureTimeEstimated", new DateTime(odv.RealTime * TimeSpan.TicksPerMillisecond).ToString(_timeFormat));
            }
            else if (type.Equals("destination") && odv.PlannedTime != -1 && odv.RealTime != -1)
            {
                odvObject.Add("arrivalTimePlanned", new DateTime(odv.PlannedTime * TimeSpan.TicksPerMillisecond).ToString(_timeFormat));
                odvObject.Add("arrivalTimeEstimated", new DateTime(odv.RealTime * TimeSpan.TicksPerMillisecond).ToString(_timeFormat));
            }
            else if (type.Equals("passedStop") && odv.AdditionalStopInfo.ArrivalPlannedTime != -1 && odv.AdditionalStopInfo.DeparturePlannedTime != -1 && odv.AdditionalStopInfo.ArrivalRealTime != -1 && odv.AdditionalStopInfo.DepartureRealTime != -1)
            {
                odvObject.Add("arrivalTimePlanned", new DateTime(odv.AdditionalStopInfo.ArrivalPlannedTime * TimeSpan.TicksPerMillisecond).ToString(_timeFormat));
                odvObject.Add("departureTimePlanned", new DateTime(odv.AdditionalStopInfo.DeparturePlannedTime * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd'T'HH:mm:ssZ"));
                odvObject.Add("arrivalTimeEstimated", new DateTime(odv.AdditionalStopInfo.ArrivalRealTime * TimeSpan.TicksPerMillisecond).ToString(_timeFormat));
                odvObject.Add("departureTimeEstimated", new DateTime(odv.AdditionalStopInfo.DepartureRealTime * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd'T'HH:mm:ssZ"));
            }

            return odvObject;
        }

        private JToken GenerateMinMaxBandGroup(Trip trip)
        {
            // The band runs from the first bookable leg's departure to the last bookable leg's
            // arrival. Each end is widened by five minutes only when no other public-transport leg
            // lies on its outer side.
            JObject minMaxTimebandGroup = new JObject();

            minMaxTimebandGroup.Add("earliestDepartureTime", GenerateEarliestDepartureTime(trip));
            minMaxTimebandGroup.Add("latestArrivalTime", GenerateLatestArrivalTime(trip));

            return minMaxTimebandGroup;
        }

        private string GenerateLatestArrivalTime(Trip trip)
        {
            // Keeps the last leg the configured function calls bookable. If no leg is bookable,
            // reservablePartialTrip stays null and the arrival lookup below throws.
            PartialTrip reservablePartialTrip = null;
            int reservableTripIndex = -1;
            bool nonReservableTripsStillPresent = false;
            for (int i = 0; i < trip.PartialTripCount; i++)
            {
                PartialTrip partial = trip.PartialTrips[i];
                if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function.Invoke(partial.Line))
                {
                    reservableTripIndex = i;
                    reservablePartialTrip = partial;
                }
                else if (reservableTripIndex != -1 && !partial.IsIndividualTransport)
                {
                    nonReservableTripsStillPresent = true;
                }
            }

            // With public transport after the bookable leg, its exact arrival is sent. Otherwise
            // five minutes are added, so a planned arrival of 14:00 gives 14:05.
            if (nonReservableTripsStillPresent)
            {
                var bufferDateTime = new DateTime(reservablePartialTrip.PlannedArrivalStamp * TimeSpan.TicksPerMillisecond);
                return bufferDateTime.ToString(_timeFormat);
            }
            else
            {
                var bufferDateTime = new DateTime(reservablePartialTrip.PlannedArrivalStamp * TimeSpan.TicksPerMillisecond);
                bufferDateTime = bufferDateTime.AddMinutes(5);
                return bufferDateTime.ToString(_timeFormat);
            }
        }

        /// <summary>
        /// Chooses the first bookable leg, where the latest-arrival method takes the last. The flag
        /// here only records non-individual legs seen before the first bookable leg, so the extra
        /// five minutes are kept back only when such a leg comes first.
        /// </summary>
        private string GenerateEarliestDepartureTime(Trip trip)
        {
            // Like the arrival method, this needs at least one bookable leg, or the departure
            // lookup below dereferences null.
            PartialTrip reservablePartialTrip = null;
            int reservableTripIndex = -1;
            bool nonReservableTripsStillPresent = false;
            for (int i = 0; i < trip.PartialTripCount; i++)
            {
                PartialTrip partial = trip.PartialTrips[i];
                // Both branches test reservableTripIndex == -1, so once the first bookable leg is
                // found the loop changes nothing more.
                if (reservableTripIndex == -1 && AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function.Invoke(partial.Line))
                {
                    reservableTripIndex = i;
                    reservablePartialTrip = partial;
                }
                else if (reservableTripIndex == -1 && !partial.IsIndividualTransport)
                {
                    nonReservableTripsStillPresent = true;
                }
            }

            if (nonReservableTripsStillPresent)
            {
                var bufferDateTime = new DateTime(reservablePartialTrip.PlannedDepartureStamp * TimeSpan.TicksPerMillisecond);
                return bufferDateTime.ToString(_timeFormat);
            }
            else
            {              
                var bufferDateTime = new DateTime(reservablePartialTrip.PlannedDepartureStamp * TimeSpan.TicksPerMillisecond);                
                // Only individual legs, or none, come before the bookable leg, so the band opens
                // five minutes early: a planned departure of 09:30 gives 09:25.
                bufferDateTime = bufferDateTime.AddMinutes(-5);
                return bufferDateTime.ToString(_timeFormat);
            }
        }
    }
}
