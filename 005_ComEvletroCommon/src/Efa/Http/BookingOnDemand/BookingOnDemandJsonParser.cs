/*
 * Turns a trip JSON object from the on-demand booking service into a Trip. ParseTripJson walks the
 * "legs" array and builds one PartialTrip per leg: ParseOdv reads its origin, destination and
 * passed stops, its Line comes from "transportation", and reservation details go into
 * GenericAttributes as strings under the KEY_ constants. ParseOdv turns each time field into a
 * millisecond count by passing GetRawDateTime's text to SetTime, which tries several formats in
 * turn and yields -1 when none fits. The KEY_ constants are public because the reservation request
 * reads some of these attributes back from the parsed legs. ParseBookingUserInfo separately counts
 * passengers and wheelchair users from a user array.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Globalization;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;
    public class BookingOnDemandJsonParser
    {
        /// <summary>
        /// Third pattern SetTime tries. The quoted T is a literal separator, so a value with a
        /// trailing zone letter, an offset or fractional seconds does not match it.
        /// </summary>
        private static string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss";

        /// <summary>
        /// Keys under which ParseTripJson stores reservation values in
        /// PartialTrip.GenericAttributes. The reservation request looks up KEY_RESERVATION_CODE and
        /// KEY_BOOKING_FROZEN_TIMESTAMP with these same constants, so a changed value affects both
        /// sides.
        /// </summary>
        public const string KEY_RESERVATION_CODE = "KEY_RESERVATION_CODE";
        public const string KEY_RECURRING_BOOKING_ID = "KEY_RECURRING_BOOKING_ID";
        public const string KEY_BOOKING_TITLE = "KEY_BOOKING_TITLE";
        public const string KEY_EXPIRES_AFTER = "KEY_EXPIRES_AFTER";
        public const string KEY_RESERVATION_TIME_STAMP = "KEY_RESERVATION_TIME_STAMP";
        public const string KEY_BOOKING_FROZEN_TIMESTAMP = "KEY_BOOKING_FROZEN_TIMESTAMP";       

        /// <summary>
        /// Produces the text that SetTime parses. The token is serialized back to JSON and every
        /// double quote is removed, so a string value loses its surrounding quotes. A missing key
        /// gives a null token, which serializes as the word null, and SetTime then returns -1 for
        /// it.
        /// </summary>
        private static String GetRawDateTime(JObject obj, String key)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                DateParseHandling = DateParseHandling.DateTime
            };
            JToken time = obj[key];
            return JsonConvert.SerializeObject(time, settings).Replace("\"", "");
        }

        /// <summary>
        /// Converts a timestamp string to milliseconds since DateTime.MinValue. Ticks count
        /// 100-nanosecond units, so dividing by 10000 gives milliseconds: one second is 10,000,000
        /// ticks and becomes 1000. Patterns are tried in order and the first that parses wins. The
        /// result is -1 when none does, including for null input, and callers test for that value.
        /// </summary>
        private static long SetTime(string s)
        {
            long t = -1;
            try
            {
                // Month-first is tried before day-first, so a string starting 03/04/ is read as
                // month 3, day 4. The day-first pattern below is reached only when the first field
                // cannot be a month, for example 13 or more.
                DateTime dateTime = DateTime.ParseExact(s, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                t = dateTime.Ticks / 10000;
            }
            catch (Exception)
            {
                try
                {
                    DateTime dateTime = DateTime.ParseExact(s, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                    t = dateTime.Ticks / 10000;
                }
                catch (Exception)
                {
                    try
                    {
                        DateTime dateTime = DateTime.ParseExact(s, TimeFormat, CultureInfo.InvariantCulture);
                        t = dateTime.Ticks / 10000;
                    }
                    catch
                    {
                        try
                        {
                            // Last resort is the general parser followed by ToLocalTime. A result
                            // without zone information is treated as UTC by ToLocalTime and
                            // shifted to local time, so this branch can give a different clock
                            // time than the exact patterns above.
                            DateTime dateTime = DateTime.Parse(s).ToLocalTime();
                            t = dateTime.Ticks / 10000;
                        }
                        catch (FormatException) { }
                        catch (Exception) { }
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// Builds an Odv from one origin, destination or stopSequence entry. odvObject must not be
        /// null. If "parent" is present, it must be a JSON object or the cast throws.
        /// </summary>
        private static Odv ParseOdv(JObject odvObject)
        {
            JObject parentObj = (JObject)odvObject["parent"];
            Odv odv = new Odv();
            odv.Name = (string)odvObject["name"];
            // When both times exist, delays are estimated minus planned. A missing estimate gives
            // SetTime -1, and the delay is then left unset.
            if (odvObject["departureTimePlanned"] != null && odvObject["arrivalTimePlanned"] != null)
            {
                odv.AdditionalStopInfo.DeparturePlannedTime = SetTime(GetRawDateTime(odvObject, "departureTimePlanned"));
                long departureEstimated = SetTime(GetRawDateTime(odvObject, "departureTimeEstimated"));
                if (departureEstimated != -1)
                    odv.AdditionalStopInfo.DepartureDelay = departureEstimated - odv.AdditionalStopInfo.DeparturePlannedTime;
                odv.AdditionalStopInfo.ArrivalPlannedTime = SetTime(GetRawDateTime(odvObject, "arrivalTimePlanned"));
                long arrivalEstimated = SetTime(GetRawDateTime(odvObject, "arrivalTimeEstimated"));
                if (arrivalEstimated != -1)
                    odv.AdditionalStopInfo.ArrivalDelay = arrivalEstimated - odv.AdditionalStopInfo.ArrivalPlannedTime;
                // When both directions are present, the general PlannedTime follows the arrival
                // side, not the departure side.
                odv.PlannedTime = odv.AdditionalStopInfo.ArrivalPlannedTime;
                odv.RealTime = odv.AdditionalStopInfo.ArrivalRealTime;
            }
            else if (odvObject["departureTimePlanned"] != null)
            {
                // When only departure times are present, PlannedTime and RealTime come straight
                // from them. A missing estimate leaves RealTime at -1.
                odv.PlannedTime = SetTime(GetRawDateTime(odvObject, "departureTimePlanned"));
                odv.RealTime = SetTime(GetRawDateTime(odvObject, "departureTimeEstimated"));
            }
            else if (odvObject["arrivalTimePlanned"] != null)
            {
                odv.PlannedTime = SetTime(GetRawDateTime(odvObject, "arrivalTimePlanned"));
                odv.RealTime = SetTime(GetRawDateTime(odvObject, "arrivalTimeEstimated"));
            }
            // If isGlobalId equals "true" (case-insensitive) and a parent object exists, the
            // entry's own id goes into GlobalId, and Id and Type come from the parent. Otherwise
            // the entry's id is used directly and Type is not set.
            if (odvObject["isGlobalId"] != null && "true".Equals((string)odvObject["isGlobalId"], StringComparison.OrdinalIgnoreCase) && parentObj != null)
            {                
                odv.AdditionalStopInfo.GlobalId = (string)odvObject["id"];
                odv.Id = (string)parentObj["id"];
                odv.Type = (string)parentObj["type"];
            }            
            else
            {
                odv.Id = (string)odvObject["id"];
            }            

            if (odvObject["coord"] != null)
            {
                // coord is read as a two-element array, with index 0 going to CoordX and index 1
                // to CoordY. It is parsed with the invariant culture, so the decimal separator is
                // always a point.
                odv.CoordX = Convert.ToDouble((string)odvObject["coord"][0], CultureInfo.InvariantCulture);
                odv.CoordY = Convert.ToDouble((string)odvObject["coord"][1], CultureInfo.InvariantCulture);
            }

            if (odvObject["disassembledName"] != null)
            {
                odv.PlatformString = (string)odvObject["disassembledName"];
            }
            return odv;
        }

        /// <summary>
        /// Each element of the array counts as one passenger, so an empty array gives zero
        /// passengers and zero wheelchairs. Each element must be an object. It adds to
        /// WheelchairCount only when its wheelchair field is present and true. Example: three
        /// entries, one with wheelchair true, give PassengerCount 3 and WheelchairCount 1.
        /// </summary>
        public static BookingUserInfo ParseBookingUserInfo(JArray userInfoArray)
        {
            BookingUserInfo userInfo = new BookingUserInfo();
            userInfo.PassengerCount = userInfoArray.Count;
            foreach (JObject userInfoObj in userInfoArray)
            {
                if (userInfoObj["wheelchair"] != null && (bool)userInfoObj["wheelchair"])
                    userInfo.WheelchairCount++;
            }
            return userInfo;
        }

        /// <summary>
        /// Builds one PartialTrip per element of "legs", in array order, and appends each to a new
        /// Trip. "legs" is required, and so are each leg's origin and destination: a missing one
        /// leaves a null that the loop or ParseOdv then dereferences.
        /// </summary>
        public static Trip ParseTripJson(JObject tripObject)
        {
            Trip trip = new Trip();
            JArray journeyArray = (JArray)tripObject["legs"];
            foreach (JToken partialTripToken in journeyArray)
            {
                PartialTrip partialTrip = new PartialTrip();
                JObject partialTripObject = (JObject)partialTripToken;
                JObject originObject = (JObject)partialTripObject["origin"];
                JObject destinationObject = (JObject)partialTripObject["destination"];

                Odv origin = ParseOdv(originObject);
                Odv destination = ParseOdv(destinationObject);
                partialTrip.Origin = origin;
                partialTrip.Destination = destination;                

                if (partialTripObject["stopSequence"] != null)
                {
                    // Intermediate stops are appended to PassedStops in the order the array gives
                    // them.
                    foreach (JToken stopSequenceToken in (JArray)partialTripObject["stopSequence"])
                    {
                        partialTrip.PassedStops.Add(ParseOdv((JObject)stopSequenceToken));
                    }
                }

                if (partialTripObject["transportation"] != null)
                {
                    JObject lineObject = (JObject)partialTripObject["transportation"];
                    Line line = new Line();                    
                    if (lineObject["id"] != null)
                    {
                        line.SetFromEfaID((string)lineObject["id"]);
                    }                    
                    if (lineObject["name"] != null)
                    {
                        line.Name = (string)lineObject["name"];
                    }
                    if (lineObject["disassembledName"] != null)
                    {
                        line.Number = (string)lineObject["disassembledName"];
                    }
                    // This is assigned after disassembledName, so when both are present, number
                    // decides Line.Number.
                    if (lineObject["number"] != null)
                    {
                        line.Number = (string)lineObject["number"];
                    }
                    if (lineObject["product"] != null)
                    {
                        JObject productObject = (JObject)lineObject["product"];
                        // Whenever product exists, its class must be present and convertible to
                        // int. It becomes the Line's MotCode.
                        line.MotCode = (int)productObject["class"];
                    }
                    partialTrip.Line = line;
                }

                if (partialTripObject["properties"] != null)
                {
                    JObject propertiesObj = (JObject)partialTripObject["properties"];

                    // Reservation details may sit under properties or directly on the leg. Both
                    // blocks are read in this order, and because of AddOrReplace, a value from the
                    // direct block further down overwrites the one taken here.
                    if (propertiesObj["reservationDetails"] != null)
                    {
                        JObject reservationDetailObj = (JObject)propertiesObj["reservationDetails"];
                        if (reservationDetailObj["reservationCode"] != null)
                        {
                            partialTrip.GenericAttributes.AddOrReplace(KEY_RESERVATION_CODE, (string)reservationDetailObj["reservationCode"]);
                        }
                        if (reservationDetailObj["expiresAfter"] != null)
                        {
                            String expirationTime = (String)reservationDetailObj["expiresAfter"];
                            partialTrip.GenericAttributes.AddOrReplace(KEY_EXPIRES_AFTER, expirationTime);
                        }
                        if (reservationDetailObj["reservationTimestamp"] != null)
                        {
                            String reservationTimestamp = (String)reservationDetailObj["reservationTimestamp"];
                            partialTrip.GenericAttributes.AddOrReplace(KEY_RESERVATION_TIME_STAMP, reservationTimestamp);
                        }
                        if (reservationDetailObj["frozenAfter"] != null)
                        {
                            // Timestamps are stored as the raw strings. The reservation request
                            // later parses the frozen timestamp with the month-first pattern only.
                            String frozenTimestamp = (String)reservationDetailObj["frozenAfter"];
                            partialTrip.GenericAttributes.AddOrReplace(KEY_BOOKING_FROZEN_TIMESTAMP, frozenTimestamp);
                        }
                        // In this block the recurring id and title are stored without the
                        // Enable_RecurringBooking check that the direct block applies.
                        if (reservationDetailObj["recurringBoookingId"] != null)
                        {
                            partialTrip.GenericAttributes.AddOrReplace(KEY_RECURRING_BOOKING_ID, (string)reservationDetailObj["recurringBoookingId"]);
                        }
                        if (reservationDetailObj["recurringBookingTitle"] != null)
                        {
                            partialTrip.GenericAttributes.AddOrReplace(KEY_BOOKING_TITLE, (string)reservationDetailObj["recurringBookingTitle"]);
                        }
                    }
                }

                if (partialTripObject["reservationDetails"] != null)
                {
                    JObject reservationDetailObj = (JObject)partialTripObject["reservationDetails"];
                    if (reservationDetailObj["reservationCode"] != null)
                    {
                        partialTrip.GenericAttributes.AddOrReplace(KEY_RESERVATION_CODE, (string)reservationDetailObj["reservationCode"]);
                    }
                    if (reservationDetailObj["expiresAfter"] != null)
                    {
                        String expirationTime = (String)reservationDetailObj["expiresAfter"];
                        partialTrip.GenericAttributes.AddOrReplace(KEY_EXPIRES_AFTER, expirationTime);
                    }
                    if (reservationDetailObj["reservationTimestamp"] != null)
                    {
                        String reservationTimestamp = (String)reservationDetailObj["reservationTimestamp"];
                        partialTrip.GenericAttributes.AddOrReplace(KEY_RESERVATION_TIME_STAMP, reservationTimestamp);
                    }
                    if (reservationDetailObj["frozenAfter"] != null)
                    {
                        String frozenTimestamp = (String)reservationDetailObj["frozenAfter"];
                        partialTrip.GenericAttributes.AddOrReplace(KEY_BOOKING_FROZEN_TIMESTAMP, frozenTimestamp);
                    }
                    // Here the recurring id and title are taken only when AppConfig enables
                    // recurring booking. With the flag off, any values taken from the properties
                    // block above stay in place.
                    if (reservationDetailObj["recurringBookingId"] != null && AppConfig.Instance.Enable_RecurringBooking)
                    {
                        partialTrip.GenericAttributes.AddOrReplace(KEY_RECURRING_BOOKING_ID, (string)reservationDetailObj["recurringBookingId"]);
                    }
                    if (reservationDetailObj["recurringBookingTitle"] != null && AppConfig.Instance.Enable_RecurringBooking)
                    {
                        partialTrip.GenericAttributes.AddOrReplace(KEY_BOOKING_TITLE, (string)reservationDetailObj["recurringBookingTitle"]);
                    }
                }                

                trip.AddPartialTrip(partialTrip);
            }
            return trip;
        }       
    }
}
