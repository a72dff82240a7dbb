/*
 * Converts a Trip into a JSON object built from Newtonsoft JObjects. GenerateJsonFromTrip writes
 * fixed rating and isAdditional fields and hands over to InitLegs, which emits one leg per partial
 * trip. Each leg combines a duration, origin and destination stop objects from
 * GenereateJsonFromOdv, transportation data from the line, the passed stops with their roles, and
 * the route coordinates. A stop's role decides which time fields it gets, and -1 in a coordinate
 * or time marks it as absent, so that field is left out.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.Trip
{
    public class TripRefreshRealtimeJsonGenerator
    {
        /// <summary>
        /// Public and static, so assigning it changes every later output; the pattern has no zone
        /// designator.
        /// </summary>
        public static string TimeFormat = "yyyy-MM-dd'T'HH:mm:ss";

        public TripRefreshRealtimeJsonGenerator()
        {
        }

        public static JToken GenerateJsonFromTrip(Efa.Basic.Trip trip)
        {

            var tripJsonObject = new JObject();
            tripJsonObject.Add("rating", 0);
            tripJsonObject.Add("isAdditional", false);

            InitLegs(tripJsonObject, trip);


            return tripJsonObject;
        }

        private static void InitLegs(JObject tripJsonObject, Efa.Basic.Trip trip)
        {
            var legsJsonArray = new JArray();
            // Leg indexes start at 1.
            var index = 1;
            foreach (var pt in trip.PartialTrips)
            {
                var partialTrip = new JObject();
                partialTrip.Add("index", index++);
                // The stamps are milliseconds, and their difference becomes whole seconds through
                // Convert.ToInt64, which rounds to nearest, e.g. 90600 ms gives 90.6 s and then
                // 91.
                partialTrip.Add("duration", Convert.ToInt64(TimeSpan.FromMilliseconds((pt.PlannedArrivalStamp - pt.PlannedDepartureStamp)).TotalSeconds));
                partialTrip.Add("origin", GenereateJsonFromOdv(pt.Origin, "origin"));
                partialTrip.Add("destination", GenereateJsonFromOdv(pt.Destination, "destination"));
                partialTrip.Add("transportation", generateJsonFromLineInformation(pt));
                partialTrip.Add("stopSequence", generatePassedStopsFromPartialTrip(pt));
                partialTrip.Add("coords", GenerateCoordinatesFromPartialTrip(pt));

                legsJsonArray.Add(partialTrip);
            }
            tripJsonObject.Add("legs", legsJsonArray);
        }

        private static JToken GenerateCoordinatesFromPartialTrip(PartialTrip pt)
        {
            var coords = new JArray();
            // A partial trip without a route gets an empty coords array rather than no field.
            if (pt.Route == null)
            {
                return coords;
            }
            foreach (var routePoint in pt.Route.Points)
            {
                var routePointData = new JArray();
                // Each route point becomes a two-element [X, Y] array.
                routePointData.Add(routePoint.X);
                routePointData.Add(routePoint.Y);

                coords.Add(routePointData);
            }
            return coords;
        }

        private static JToken generatePassedStopsFromPartialTrip(PartialTrip pt)
        {
            var ps = new JArray();
            for (var i = 0; i < pt.PassedStops.Count; i++)
            {
                var st = pt.PassedStops[i];
                // The first stop gets the origin role and the last the destination role, and these
                // roles pick the time fields in GenereateJsonFromOdv; a list with a single stop
                // yields only an origin entry.
                if (i == 0)
                {
                    ps.Add(GenereateJsonFromOdv(st, "origin"));
                }
                else if (i == pt.PassedStops.Count - 1)
                {
                    ps.Add(GenereateJsonFromOdv(st, "destination"));


                }
                else
                {
                    ps.Add(GenereateJsonFromOdv(st, "passedStop"));

                }
            }
            return ps;
        }

        private static JToken generateJsonFromLineInformation(PartialTrip pt)
        {
            var transportation = new JObject();

            // Individual transport skips the line details and gets only the product object.
            if (!pt.IsIndividualTransport)
            {
                var line = pt.Line;
                transportation.Add("id", line.EfaLineID);
                transportation.Add("name", line.Name);
                transportation.Add("disassembledName", line.Number);
                transportation.Add("number", line.Number);
                try
                {
                    var properties = new JObject();
                    // If int.Parse rejects the trip code, including null, the catch drops the
                    // whole properties object, e.g. "12a" gives no properties while "12" gives
                    // {"tripCode":12}.
                    properties.Add("tripCode", int.Parse(pt.TripCode));
                    transportation.Add("properties", properties);

                }
                catch (Exception)
                {
                    //do nothing
                }

                if (line.Description != null)
                {
                    transportation.Add("description", line.Description);
                }

            }

            var product = new JObject();
            // This runs for every leg, so pt.Line is read even for individual transport.
            product.Add("class", pt.Line.MotCode);
            product.Add("iconId", pt.Line.MotCode);
            transportation.Add("product", product);
            return transportation;
        }

        private static JToken GenereateJsonFromOdv(Odv odv, string type)
        {
            var stop = new JObject();
            stop.Add("isGlobalId", false);
            // StatelessID takes precedence, and Id is used only when it is null.
            if (odv.StatelessID != null)
            {
                stop.Add("id", odv.StatelessID);
            }
            else
            {
                stop.Add("id", odv.Id);
            }
            stop.Add("name", odv.Name);
            if (odv.PlatformString != null)
            {
                stop.Add("disassembledName", odv.PlatformString);
            }
            stop.Add("type", "stop");
            // -1 in either coordinate means no position, so no coord is written.
            if (odv.CoordX != -1 && odv.CoordY != -1)
            {
                //  "coord" : [8.6818239020565624, 50.119964872875937]

                var coord = new JArray();
                coord.Add(odv.CoordX);
                coord.Add(odv.CoordY);
                stop.Add("coord", coord);
            }

            // Origin and destination stops need both planned and real times, or no time fields are
            // written.
            if ("origin".Equals(type) && (odv.PlannedTime != -1) && (odv.RealTime != -1))
            {
                // plannedDepartureTime = 2022-05-27T09:22:00Z
                stop.Add("departureTimePlanned", new DateTime(odv.PlannedTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                stop.Add("departureTimeEstimated", new DateTime(odv.RealTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
            }
            else if ("destination".Equals(type) && (odv.PlannedTime != -1) && (odv.RealTime != -1))
            {
                stop.Add("arrivalTimePlanned", new DateTime(odv.PlannedTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                stop.Add("arrivalTimeEstimated", new DateTime(odv.RealTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
            }
            else if ("passedStop".Equals(type) && (odv.AdditionalStopInfo.ArrivalPlannedTime != -1) && (odv.AdditionalStopInfo.DeparturePlannedTime != -1) && (odv.AdditionalStopInfo.ArrivalRealTime != -1) && (odv.AdditionalStopInfo.DepartureRealTime != -1))
            {
                stop.Add("arrivalTimePlanned", new DateTime(odv.AdditionalStopInfo.ArrivalPlannedTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                stop.Add("departureTimePlanned", new DateTime(odv.AdditionalStopInfo.DeparturePlannedTime * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd'T'HH:mm:ssZ"));
                stop.Add("arrivalTimeEstimated", new DateTime(odv.AdditionalStopInfo.ArrivalRealTime * TimeSpan.TicksPerMillisecond).ToString(TimeFormat));
                stop.Add("departureTimeEstimated", new DateTime(odv.AdditionalStopInfo.DepartureRealTime * TimeSpan.TicksPerMillisecond).ToString("yyyy-MM-dd'T'HH:mm:ssZ"));

            }
            return stop;

        }
    }
}
