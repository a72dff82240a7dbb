// Stand-in for the journey planner's secondary services: fares for a trip, stop
// zones, tariff scope, product instances, sharing operating areas and live vehicle positions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;

namespace Evletro.Stubs.Servers
{
    public partial class Efa
    {
        #region Fares, zones, tariff scope, product instances
        /// <summary>Tickets for the legs the app posts (pr1OID, pr1DID, pr1sS1ID, …), priced by the zones they touch.</summary>
        string Fares(Query q)
        {
            var x = Envelope();
            var zones = q.All("zone").Where(z => z.Length > 0).ToList();
            int legs = 0;
            for (int k = 1; q["pr" + k + "OID"] != null; k++)
            {
                legs++;
                var ids = new[] { q["pr" + k + "OID"], q["pr" + k + "DID"] }.Concat(q.Pairs.Where(p => p.Key.StartsWith("pr" + k + "sS") && p.Key.EndsWith("ID")).Select(p => p.Value));
                zones.AddRange(ids.Select(N.StopById).Where(s => s != null).Select(s => s.Zone));
            }
            zones = zones.Distinct().OrderBy(z => z).ToList();
            x.O("ts").O("tp");
            if (zones.Count > 0)
            {
                x.O("tcs");
                foreach (var p in N.Products)
                    Ticket(x, p, zones.Count, 0, Math.Max(0, legs - 1));
                x.C().O("zs");
                foreach (var z in zones)
                    x.L("z", z);
                x.C();
            }
            return x.ToString();
        }

        string StopZones(Query q)
        {
            var x = Envelope();
            var loc = ResolveUsage(q, "szi");
            if (loc?.Stop == null)
                return Error(x, -8011, "szi").ToString();
            x.O("stopZones").O("stopZone").O("zoneInfos").O("zoneInfo").O("zones").L("zone", loc.Stop.Zone).C()
                .O("addZoneInfo").L("pricelevel", q["pricelevel"] ?? "1").L("areaNumber", loc.Stop.Zone).L("tariffAuthority", N.Net).C();
            return x.ToString();
        }

        /// <summary>The zones a ticket is valid in: from the start to the destination zone, or the relation's zone.</summary>
        string TariffScope(Query q)
        {
            var x = Envelope();
            var ids = N.Zones.Select(z => z.Id).ToList();
            var start = q["startRegion"] ?? q["relationID"];
            var dest = q["destRegion"] ?? start;
            int a = start != null ? ids.IndexOf(start) : 0, b = dest != null ? ids.IndexOf(dest) : ids.Count - 1;
            x.O("tariffScope").O("tariffRegions");
            if (a >= 0 && b >= 0)
                foreach (var zone in N.Zones.Skip(Math.Min(a, b)).Take(Math.Abs(b - a) + 1))
                    x.O("tariffRegion").L("type", "zone").L("id", zone.Id).L("key", zone.Name).L("layer", "tariff").C();
            return x.ToString();
        }

        string ProductInstances(Query q)
        {
            var x = Envelope();
            var product = N.Products.FirstOrDefault(p => p.Id == q["productId"]);
            int level = q.Int("pricelevel", 1);
            x.O("productInstances");
            if (product != null)
                foreach (var zone in N.Zones.Take(Math.Max(1, level)))
                    x.O("productInstance").L("name", product.Name + " " + zone.Name).L("areaNumber", zone.Id).L("pricelevel", level).L("id", zone.Id).C();
            return x.ToString();
        }
        #endregion

        #region Sharing operating areas
        JsonNode OperatingAreas(Query q)
        {
            var sf = (q["vehSF"] ?? "ALL").ToUpperInvariant();
            double minLon = Math.Round(N.Stops.Min(s => s.Lon) - 0.01, 5), maxLon = Math.Round(N.Stops.Max(s => s.Lon) + 0.01, 5);
            double minLat = Math.Round(N.Stops.Min(s => s.Lat) - 0.01, 5), maxLat = Math.Round(N.Stops.Max(s => s.Lat) + 0.01, 5);
            JsonNode Corner(double lon, double lat)
            {
                var (x, y) = Network.FromWgs84(Network.OutputMap, lon, lat);
                return new JsonArray(Math.Round(x, 5), Math.Round(y, 5));
            }
            JsonNode Box() => new JsonObject
            {
                ["type"] = "Polygon",
                ["coordinates"] = new JsonArray(new JsonArray(
                    Corner(minLon, minLat), Corner(maxLon, minLat), Corner(maxLon, maxLat), Corner(minLon, maxLat), Corner(minLon, minLat)))
            };
            var areas = new JsonArray();
            foreach (var op in N.SharingOperators.Where(o => sf == "ALL" || o.VehicleType == sf))
                areas.Add(new JsonObject
                {
                    ["id"] = op.Id + "-1", ["type"] = op.Type,
                    ["operator"] = new JsonObject { ["id"] = op.Id, ["name"] = op.Name },
                    ["properties"] = new JsonObject { ["url"] = op.Url, ["androidApp"] = op.Url + "android", ["iosApp"] = op.Url + "ios", ["windows"] = op.Url },
                    ["vehicleTypes"] = new JsonArray(op.VehicleType),
                    ["sharingTypes"] = new JsonArray(op.Type),
                    ["name"] = new JsonObject { ["languageStrings"] = new JsonArray(new JsonObject { ["langIso639"] = "de", ["string"] = op.Name + " " + N.Place.Name }) },
                    ["coverageArea"] = Box(), ["operatingZone"] = Box(),
                });
            return new JsonObject { ["operatingAreas"] = areas };
        }
        #endregion

        #region Vehicle positions
        /// <summary>Each run under way now, placed between its last and next stop by its real times.</summary>
        JsonNode Vehicles(Query q)
        {
            var now = DateTime.Now;
            var result = new JsonArray();
            var lineFilter = q["LineID"]?.Split('-');
            var mots = q["ModCode"]?.Split(',').Select(m => int.TryParse(m, out var v) ? v : -1).ToList();
            int minDelay = q.Int("MinDelaySeconds", int.MinValue);
            double Coordinate(string key, double fallback) => double.TryParse(q[key] ?? "", NumberStyles.Float, Network.Inv, out var v) ? v : fallback;
            double minX = Coordinate("MinX", -180), maxX = Coordinate("MaxX", 180), minY = Coordinate("MinY", -90), maxY = Coordinate("MaxY", 90);
            // Values beyond degrees are map coordinates in metres (MRCV, y to the south), and so
            // are the positions answered.
            string map = null;
            if (new[] { minX, maxX, minY, maxY }.Any(v => Math.Abs(v) > 180))
            {
                map = "MRCV";
                var (ax, ay) = Network.ToWgs84("MRCV", minX, minY);
                var (bx, by) = Network.ToWgs84("MRCV", maxX, maxY);
                (minX, maxX, minY, maxY) = (Math.Min(ax, bx), Math.Max(ax, bx), Math.Min(ay, by), Math.Max(ay, by));
            }
            foreach (var run in N.RunsOf(now.Date.AddDays(-1)).Concat(N.RunsOf(now.Date)))
            {
                int delay = run.Realtime ? run.Delay : 0;
                var times = run.Times.Select(t => t.AddMinutes(delay)).ToArray();
                if (now < times[0] || now > times[times.Length - 1])
                    continue;
                var id = run.Line.DirId(run.Dir).Split(':');
                if (lineFilter != null && lineFilter.Length >= 3 && (lineFilter[1] != id[0] || lineFilter[2] != id[1] || (lineFilter.Length > 3 && lineFilter[3].Length > 0 && lineFilter[3] != id[3])))
                    continue;
                if ((mots != null && !mots.Contains(run.Line.Mot)) || delay * 60 < minDelay)
                    continue;
                (double lon, double lat, int i) At(DateTime t)
                {
                    int i = Math.Max(0, Array.FindLastIndex(times, s => s <= t));
                    if (i >= times.Length - 1)
                        return (run.Stops[i].Lon, run.Stops[i].Lat, i);
                    double f = (t - times[i]).TotalSeconds / Math.Max(1, (times[i + 1] - times[i]).TotalSeconds);
                    return (run.Stops[i].Lon + f * (run.Stops[i + 1].Lon - run.Stops[i].Lon), run.Stops[i].Lat + f * (run.Stops[i + 1].Lat - run.Stops[i].Lat), i);
                }
                var (lon, lat, cur) = At(now);
                var (plon, plat, _) = At(now.AddSeconds(-30));
                if (lon < minX || lon > maxX || lat < minY || lat > maxY)
                    continue;
                var next = run.Stops[Math.Min(cur + 1, run.Stops.Length - 1)];
                (lon, lat) = Network.FromWgs84(map, lon, lat);
                (plon, plat) = Network.FromWgs84(map, plon, plat);
                result.Add(new JsonObject
                {
                    ["ID"] = run.Line.Number + "-" + run.Code, ["JourneyIdentifier"] = run.Code.ToString(Network.Inv),
                    ["X"] = lon.ToString("0.000000", Network.Inv), ["Y"] = lat.ToString("0.000000", Network.Inv),
                    ["XPrevious"] = plon.ToString("0.000000", Network.Inv), ["YPrevious"] = plat.ToString("0.000000", Network.Inv),
                    ["CurrentStop"] = run.Stops[cur].Id + "#" + run.Stops[cur].Name, ["NextStop"] = next.Id + "#" + next.Name,
                    ["IsAtStop"] = times.Any(t => Math.Abs((t - now).TotalSeconds) < 30), ["Operator"] = run.Line.OperatorCode,
                    ["RealtimeAvailable"] = run.Realtime ? 1 : 0, ["ProductIdentifier"] = run.Line.Name,
                    ["Timestamp"] = now.ToString("MM/dd/yyyy HH:mm:ss", Network.Inv), ["DirectionText"] = run.Destination,
                    ["LineText"] = run.Line.Number, ["MOTCode"] = run.Line.Mot, ["Delay"] = delay,
                });
            }
            return result;
        }
        #endregion
    }
}
