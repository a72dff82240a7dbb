/*
 * Builds the JSON pieces a booking-on-demand request carries: a trip with its legs, stops, line
 * and reservation details, passenger entries, customer contact fields and a time window around the
 * bookable legs. All members are static and keep no state apart from the shared TimeFormat, and
 * callers assemble the returned JTokens themselves. Millisecond stamps are turned into DateTime
 * ticks and written in TimeFormat. Reservation data is read from each leg's GenericAttributes
 * dictionary.
 */
using System;
using System.Globalization;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.Http.BookingOnDemand
{
    using Trip = Com.Evletro.Common.Efa.Basic.Trip;
    using Newtonsoft.Json.Linq;
    public class BookingOnDemandJsonGenerator
    {
        /// <summary>
        /// Quoting T makes it a literal separator between date and time, with no fractions or zone.
        /// The field is public and not readonly, so changing it changes every timestamp written
        /// below.
        /// </summary>
        public static string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss";

        public BookingOnDemandJsonGenerator()
        {
            
        }

        /// <summary>
        /// Rating and isAdditional are fixed values; lineId selects which legs receive reservation
        /// details.
        /// </summary>
        public static JToken GenerateJsonFromTrip(BookedTrip bookedTrip, string lineId)
        {
            JObject tripJsonObject = new JObject();
            
            tripJsonObject.Add("rating", 0);
            tripJsonObject.Add("isAdditional", false);

            InitLegs(tripJsonObject, bookedTrip, lineId);

            return tripJsonObject;
        }

        private static void InitLegs(JObject tripJsonObject, BookedTrip bookedTrip, string lineId)
        {
            JArray legsArray = new JArray();
            // Leg indexes are 1-based and follow the order of OriginalTrip.PartialTrips.
            int index = 1;
            foreach (PartialTrip pt in bookedTrip.OriginalTrip.PartialTrips)
            {
                JObject partialTripObject = new JObject();
                
                partialTripObject.Add("index",index++);
                // Duration is in seconds: 1,800,000 ms between planned departure and arrival gives
                // 1800. Convert.ToInt64 rounds a fractional second to the nearest whole number,
                // with halves going to the even one.
                partialTripObject.Add("duration",Convert.ToInt64(TimeSpan.FromMilliseconds(pt.PlannedArrivalStamp - pt.PlannedDepartureStamp).TotalSeconds));
                partialTripObject.Add("origin",GenereateJsonFromOdv(pt.Origin,"origin"));
                partialTripObject.Add("destination",GenereateJsonFromOdv(pt.Destination, "destination"));
                partialTripObject.Add("transportation", generateJsonFromLineInformation(pt));
                partialTripObject.Add("stopSequence", generatePassedStopsFromPartialTrip(pt));
                partialTripObject.Add("coords", GenerateCoordinatesFromPartialTrip(pt));
                // Only legs whose EfaLineID matches lineId carry reservationDetails; the other
                // legs are sent without it.
                if (pt.Line.EfaLineID.Equals(lineId))
                {
                    partialTripObject.Add("reservationDetails", GenerateReservationDetails(bookedTrip, pt));
                }

                legsArray.Add(partialTripObject);
            }
            tripJsonObject.Add("legs",legsArray);
        }
        /// <summary>
        /// Each field is added only when its source exists, so a leg with no reservation attributes
        /// and no booking time yields an empty object.
        /// </summary>
        private static JToken GenerateReservationDetails(BookedTrip bookedTrip, PartialTrip pt)
        {
            JObject jObject = new JObject();
            string resCode;
            pt.GenericAttributes.TryGetValue("KEY_RESERVATION_CODE", out resCode);
            if (resCode != null)
            {
                jObject.Add("reservationCode", resCode);
            }

            string expiresAfter;
            pt.GenericAttributes.TryGetValue("KEY_EXPIRES_AFTER",out expiresAfter);
            if (expiresAfter != null)
            {
                // The attribute must be in MM/dd/yyyy HH:mm:ss form; any other form makes
                // ParseExact throw FormatException, which ends the whole trip generation.
                DateTime dtExpiresAfter = DateTime.ParseExact(expiresAfter, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                jObject.Add("expiresAfter", dtExpiresAfter.ToString(TimeFormat));
            }

            if (!string.IsNullOrEmpty(bookedTrip.BookingTimeStamp))
            {
                // Same conversion for the trip-level booking time, but a null or empty value skips
                // the field instead of failing.
                DateTime dtReservationTimestamp = DateTime.ParseExact(bookedTrip.BookingTimeStamp, "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                jObject.Add("reservationTimestamp", dtReservationTimestamp.ToString(TimeFormat));
            }

            string frozenAfter;
            pt.GenericAttributes.TryGetValue("KEY_BOOKING_FROZEN_TIMESTAMP",out frozenAfter);
            if (frozenAfter != null)
            {
                // Copied as stored, without the date reformatting applied to the fields above.
                jObject.Add("frozenAfter", frozenAfter);
            }

            string recurringBookingId = null;
            pt.GenericAttributes.TryGetValue("KEY_RECURRING_BOOKING_ID",out recurringBookingId);
            // The id is sent only when recurring booking is enabled in the config, while the title
            // below is sent whenever it is present.
            if (recurringBookingId != null && (AppConfig.Instance.Enable_RecurringBooking))
            {
                jObject.Add("recurringBookingId", recurringBookingId);
            }

            string recurringBookingTitle = null;
            pt.GenericAttributes.TryGetValue("KEY_BOOKING_TITLE",out recurringBookingTitle);
            if (recurringBookingTitle != null)
            {
                jObject.Add("recurringBookingTitle", recurringBookingTitle);
            }

            return jObject;
        }

        private static JToken GenerateCoordinatesFromPartialTrip(PartialTrip pt)
        {
            JArray jArray = new JArray();
            // A leg without a route gives an empty array rather than null.
            if (pt.Route == null)
                return jArray;
            foreach (RoutePoint rp in pt.Route.Points)
            {
                JArray coordinate = new JArray();
                // Each route point becomes a two-element [X, Y] array.
                coordinate.Add(rp.X);
                coordinate.Add(rp.Y);
                jArray.Add(coordinate);
            }
            return jArray;
        }

        private static JToken generatePassedStopsFromPartialTrip(PartialTrip pt)
        {
            JArray jsonPassedStops = new JArray();
            for (int i = 0; i < pt.PassedStops.Count; i++)
            {
                Odv passedStop = pt.PassedStops[i];

                // The first stop is tagged origin and the last destination, so they get departure
                // or arrival times; a single-stop list is tagged origin only, because the first
                // branch wins.
                if (i == 0)
                {
                    jsonPassedStops.Add(GenereateJsonFromOdv(passedStop, "origin"));
                }
                else if (i == pt.PassedStops.Count - 1)
                {
                    jsonPassedStops.Add(GenereateJsonFromOdv(passedStop, "destination"));
                }
                else
                {
                    jsonPassedStops.Add(GenereateJsonFromOdv(passedStop, "passedStop"));
                }
            }
            return jsonPassedStops;
        }


        private static JToken generateJsonFromLineInformation(PartialTrip pt)
        {
            JObject lineInfo = new JObject();

            // Individual transport legs get no line fields, but product below is still filled from
            // pt.Line.
            if (!pt.IsIndividualTransport) {
                Line line = pt.Line;
                lineInfo.Add("id", line.EfaLineID);
                lineInfo.Add("name", line.Name);
                // disassembledName and number both carry line.Number.
                lineInfo.Add("disassembledName", line.Number);
                lineInfo.Add("number", line.Number);
                if (line.Description != null)
                    lineInfo.Add("description", line.Description);
            }
            JObject productInfo = new JObject();
            productInfo.Add("class", pt.Line.MotCode);
            productInfo.Add("iconId", pt.Line.MotCode);
            lineInfo.Add("product", productInfo);

            return lineInfo;
        }

        private static JToken GenereateJsonFromOdv(Odv odv, string type)
        {
            JObject stopInfo = new JObject();

            //isGlobalId true, if odv.Id String contains hole globalid
            // e.g. id="de:08335:40160:3:A"
            stopInfo.Add("isGlobalId", false);
            // StatelessID is used when set, otherwise Id.
            if (odv.StatelessID != null)
            {
                stopInfo.Add("id", odv.StatelessID);
            }
            else
            {
                stopInfo.Add("id", odv.Id);
            }
            stopInfo.Add("name", odv.Name);
            if (odv.PlatformString != null)
                stopInfo.Add("disassembledName", odv.PlatformString); 
            stopInfo.Add("type", "stop");

            // both values not "not defined" / -1
            if (odv.CoordX != -1 && odv.CoordY != -1)
            {
                JArray coordinate = new JArray();
                coordinate.Add(odv.CoordX);
                coordinate.Add(odv.CoordY);
                stopInfo.Add("coord", coordinate);
            }

            // Origin gets departure times and destination gets arrival times, each only when both
            // planned and real times are known. Passed stops need all four stop-level times. Any
            // other type, or a missing time, leaves the times out. Stamps are multiplied into
            // ticks, so they count milliseconds from 0001-01-01.
            if ("origin".Equals(type) && odv.PlannedTime != -1 && odv.RealTime != -1)
            {
                stopInfo.Add("departureTimePlanned", new DateTime(odv.PlannedTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                stopInfo.Add("departureTimeEstimated", new DateTime(odv.RealTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
            }
            else if ("destination".Equals(type) && odv.PlannedTime != -1 && odv.RealTime != -1)
            {
                stopInfo.Add("arrivalTimePlanned", new DateTime(odv.PlannedTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                stopInfo.Add("arrivalTimeEstimated", new DateTime(odv.RealTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
            }
            else if ("passedStop".Equals(type) && 
                odv.AdditionalStopInfo.ArrivalPlannedTime != -1 &&
                odv.AdditionalStopInfo.DeparturePlannedTime != -1 &&
                odv.AdditionalStopInfo.ArrivalRealTime  != -1 &&
                odv.AdditionalStopInfo.DepartureRealTime != -1)
            {
                stopInfo.Add("arrivalTimePlanned", new DateTime(odv.AdditionalStopInfo.ArrivalPlannedTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                // These departure times use TimeFormat, like the arrival times beside them.
                stopInfo.Add("departureTimePlanned", new DateTime(odv.AdditionalStopInfo.DeparturePlannedTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                stopInfo.Add("arrivalTimeEstimated", new DateTime(odv.AdditionalStopInfo.ArrivalRealTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                stopInfo.Add("departureTimeEstimated", new DateTime(odv.AdditionalStopInfo.DepartureRealTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
            }

            return stopInfo;
        }

        /// <summary>
        /// Builds one entry per passenger, and the first WheelchairCount entries get wheelchair
        /// true. With 3 passengers and 1 wheelchair the flags are true, false, false; a count above
        /// the passenger count marks everyone; zero passengers give an empty array. All other needs
        /// are always false.
        /// </summary>
        public static JToken GenerateUserInfo(BookingUserInfo bookingUserInfo)
        {
            JArray jArray = new JArray();
            int numWheelchairs = bookingUserInfo.WheelchairCount;
            for (int i = 0; i < bookingUserInfo.PassengerCount; i++)
            {
                JObject jObject = new JObject();
                
                jObject.Add("wheelchair", numWheelchairs > 0);
                jObject.Add("walkingFrame", false);
                jObject.Add("walkingStick", false);
                jObject.Add("walkingImpaired", false);
                jObject.Add("pram", false);
                jObject.Add("visuallyImpaired", false);
                jObject.Add("hearingImpaired",false);
                jObject.Add("bikeTransport", false);
                jObject.Add("readingImpaired", false);
                jObject.Add("boardingAssistance",false);
                jObject.Add("alightingAssistance", false);

                jArray.Add(jObject);
                numWheelchairs--;
            }
            return jArray;
        }

        /// <summary>
        /// Only non-empty name, phone and e-mail are included; with none set, the result is an
        /// empty object.
        /// </summary>
        public static JToken GenerateCustomerDetail(BookingUserInfo bookingUserInfo)
        {
            JObject jObject = new JObject();

            if (!String.IsNullOrEmpty(bookingUserInfo.Name))
            {
                jObject.Add("name", bookingUserInfo.Name);
            }

            if (!String.IsNullOrEmpty(bookingUserInfo.Telephone))
            {
                jObject.Add("mobilePhone", bookingUserInfo.Telephone);
            }

            if (!String.IsNullOrEmpty(bookingUserInfo.EMailAdress))
            {
                jObject.Add("emailAddress", bookingUserInfo.EMailAdress);
            }
            return jObject;
        }

        /// <summary>
        /// The window runs from the first bookable leg's departure to the last bookable leg's
        /// arrival, widened by 5 minutes on each side that has no public transport leg beyond it.
        /// </summary>
        public static JToken GenerateMinMaxBandGroup(Trip trip)
        {
            JObject jObject = new JObject();
            jObject.Add("earliestDepartureTime", GenerateEarliestDepartureTime(trip));
            jObject.Add("latestArrivalTime", GenerateLatestArrivalTime(trip));
            return jObject;
        }

        private static string GenerateLatestArrivalTime(Trip trip)
        {
            // Scans all legs and keeps the last one the config's bookable test accepts. The flag
            // is set by any non-bookable public transport leg after some bookable leg and is never
            // cleared, so bookable, bus, bookable still counts as public transport after.
            int i;
            String latestArrivalTime = null;
            PartialTrip lastBookablePartialTrip = null;
            int lastBookablePartiadTripIndex = -1;
            bool isTherePublicTransportAfterLastBookableTrip = false;

            for(i = 0; i < trip.PartialTripCount; i++)
                {
                PartialTrip pt = trip.PartialTrips[i];

                if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function(pt.Line))
                    {
                    lastBookablePartiadTripIndex = i;
                    lastBookablePartialTrip = pt;
                    }
                else if (lastBookablePartiadTripIndex != -1 && pt.IsIndividualTransport == false)
                    {
                    isTherePublicTransportAfterLastBookableTrip = true;
                    }

                }

            // With public transport after the last bookable leg, its planned arrival is used
            // exactly. Otherwise 5 minutes are added, so a planned 10:00 arrival gives 10:05:00.
            if (isTherePublicTransportAfterLastBookableTrip)
                {
                latestArrivalTime = new DateTime(lastBookablePartialTrip.PlannedArrivalStamp * TimeSpan.TicksPerMillisecond).ToString(TimeFormat);
                }
            else
                {
                DateTime latestArrivalDate = new DateTime(lastBookablePartialTrip.PlannedArrivalStamp * TimeSpan.TicksPerMillisecond).AddMinutes(5);
                latestArrivalTime = latestArrivalDate.ToString(TimeFormat);
                }
            return latestArrivalTime;
            }
            private static string GenerateEarliestDepartureTime(Trip trip)
            {
                int i;
                String earliestDepartureTime = null;
                PartialTrip firstBookablePartialTrip = null;
                Int32 firstBookablePartiadTripIndex = -1;
                // Only public transport legs before the first bookable one set this flag;
                // individual transport legs there do not.
                bool isTherePublicTransportBeforeFirstBookableTrip = false;
            // The index is set only on the first match, so it stays at the first bookable leg,
            // and the departure below is taken from that leg.
            for(i = 0; i < trip.PartialTripCount; i++)
                {
                PartialTrip pt = trip.PartialTrips[i];
                if (firstBookablePartiadTripIndex == -1 && AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_IsLineBookable_Function(pt.Line))
                    {
                    firstBookablePartiadTripIndex = i;
                    firstBookablePartialTrip = pt;
                    }
                else if (firstBookablePartiadTripIndex == -1 && pt.IsIndividualTransport == false)
                    {
                    isTherePublicTransportBeforeFirstBookableTrip = true;
                    }
                }

            // With public transport before it, the first bookable leg's planned departure is used
            // exactly. Otherwise it moves 5 minutes earlier, so a 10:00 departure gives 09:55:00.
            if (isTherePublicTransportBeforeFirstBookableTrip)
                {
                earliestDepartureTime = new DateTime(firstBookablePartialTrip.PlannedDepartureStamp * TimeSpan.TicksPerMillisecond).ToString(TimeFormat);
                }
            else
                {
                DateTime earliestDepartureDate = new DateTime(firstBookablePartialTrip.PlannedDepartureStamp * TimeSpan.TicksPerMillisecond).AddMinutes(-5);
                earliestDepartureTime = earliestDepartureDate.ToString(TimeFormat);
                }
            return earliestDepartureTime;
            }

    }
}
