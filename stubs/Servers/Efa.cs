// Stand-in for the journey planner (EFA XML interface): stop finder, departure
// monitor, trips, coordinate search, service notices, serving lines, line stops, line finder, line
// geometry and stop sequences, timetable. Answers are computed from Network and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Evletro.Stubs.Servers
{
    public partial class Efa
    {
        readonly StandInServer _server;
        int _session;
        Network N => _server.Network;

        public Efa(StandInServer server)
        {
            _server = server;
        }

        public Reply Handle(Request r)
        {
            var name = r.Segments.FirstOrDefault(s => s.StartsWith("XML_", StringComparison.Ordinal) || s == "VELOC" || s == "RJSON_TRANSFORM_REQUEST");
            var q = r.Query;
            Network.OutputMap = q["coordOutputFormat"];
            switch (name)
            {
                case "XML_STOPFINDER_REQUEST": return Reply.Xml(StopFinder(q));
                case "XML_DM_REQUEST": return Reply.Xml(Departures(q));
                case "XML_TRIP_REQUEST2": return Reply.Xml(Trips(q));
                case "XML_TRIPREFRESH_REQUEST": return Reply.Xml(RefreshTrip(r));
                case "XML_COORD_REQUEST": return Reply.Xml(Coord(q, false));
                case "XML_PARKOBJ_REQUEST": return Reply.Xml(Coord(q, true));
                case "XML_ADDINFO_REQUEST": return Reply.Xml(AddInfo(q));
                case "XML_SERVINGLINES_REQUEST":
                    return "rapidjson".Equals(q["outputFormat"], StringComparison.OrdinalIgnoreCase) ? Reply.Json(ServingLinesJson(q)) : Reply.Xml(ServingLines(q));
                case "XML_LINESTOP_REQUEST": return Reply.Xml(LineStop(q));
                case "XML_LINEFINDER_REQUEST": return Reply.Xml(LineFinder(q));
                case "XML_GEOOBJECT_REQUEST": return Reply.Xml(Geometry(q, false));
                case "XML_STOPSEQCOORD_REQUEST": return Reply.Xml(Geometry(q, true));
                case "XML_ROP_REQUEST": return Reply.Xml(LineSearch(q));
                case "XML_TTB_REQUEST": return Reply.Xml(Timetable(r));
                case "XML_ADDFARES2TRIP_REQUEST": return Reply.Xml(Fares(q));
                case "XML_STOPZONE_REQUEST": return Reply.Xml(StopZones(q));
                case "XML_TARIFFSCOPE_REQUEST": return Reply.Xml(TariffScope(q));
                case "XML_PRODUCTINSTANCE_REQUEST": return Reply.Xml(ProductInstances(q));
                case "XML_OPAREA_REQUEST": return Reply.Json(OperatingAreas(q));
                case "VELOC": return Reply.Json(Vehicles(q));
                case "RJSON_TRANSFORM_REQUEST": return _server.Accounts.Transform(r);
                case "XML_STAT_REQUEST": return Reply.Xml(Envelope().ToString());
            }
            if (name == null && r.After("ttb") != null)
                return Reply.Bytes(TimetablePdf(r), "application/pdf");
            return Reply.NotFound();
        }

        #region Envelope and blocks
        Xml Envelope()
        {
            return new Xml().O("efa").L("now", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", Network.Inv));
        }

        static Xml Error(Xml x, int code, string usage)
        {
            return x.O("ers").O("err").L("mod", "BROKER").L("co", code).L("u", usage).C().C();
        }

        static string Da(DateTime t) => t.ToString("yyyyMMdd", Network.Inv);
        static string Ti(DateTime t) => t.ToString("HHmm", Network.Inv);

        /// <summary>st (or dep) block: planned date/time, and the real ones when the run is monitored.</summary>
        static Xml Times(Xml x, string element, DateTime planned, int? delay)
        {
            x.O(element).L("da", Da(planned)).L("t", Ti(planned));
            if (delay != null)
                x.L("rda", Da(planned.AddMinutes(delay.Value))).L("rt", Ti(planned.AddMinutes(delay.Value)));
            return x.C();
        }

        /// <summary>A point in the stop-finder vocabulary (/efa/sf/p): n, ty, qal, ms, r/{id, stateless, omc, pid, pc, c}.</summary>
        Xml Point(Xml x, Location loc, bool withQuality = true)
        {
            x.O("p").L("n", loc.Name).L("ty", loc.Type);
            if (withQuality)
                x.L("qal", loc.Quality);
            if (loc.Stop != null)
                x.L("ms", N.MajorMot(loc.Stop));
            x.O("r");
            if (loc.Stop != null || loc.Type == "poi")
                x.L("id", loc.Id).L("stateless", loc.Id);
            x.L("omc", N.Place.Omc).L("pid", N.Place.Pid).L("pc", N.Place.Name).L("c", Network.Coord(loc.Lon, loc.Lat)).C();
            return x.C();
        }

        /// <summary>A point of a trip leg: n, pc, ty, u, r/{id, stateless, omc, pid, pl, c}, st.</summary>
        void LegPoint(Xml x, Location loc, string usage, string platform, DateTime time, int? delay)
        {
            x.O("p").L("n", loc.Name).L("pc", N.Place.Name).L("ty", loc.Type).L("u", usage).O("r");
            // A stop or POI carries its place as in the stop finder and departure monitor, so it is
            // the same point there.
            if (loc.Stop != null || loc.Type == "poi")
                x.L("id", loc.Id).L("stateless", loc.Id).L("omc", N.Place.Omc).L("pid", N.Place.Pid);
            x.L("pl", platform).L("c", Network.Coord(loc.Lon, loc.Lat)).C();
            Times(x, "st", time, delay);
            x.C();
        }

        /// <summary>The line block m: n, nu, ty, co, des, de, dv/{li, su, pr, dct, ne, stateless}, tc, op.</summary>
        void LineBlock(Xml x, LineData line, int dir, int? tripCode)
        {
            var id = line.DirId(dir);
            var p = id.Split(':');
            var stops = line.StopsOf(dir);
            x.O("m").L("n", line.Name).L("nu", line.Number).L("ty", line.Mot).L("co", line.Mot)
                .L("des", N.StopById(stops[stops.Length - 1]).Name)
                .L("de", N.StopById(stops[0]).Name + " - " + N.StopById(stops[stops.Length - 1]).Name)
                .O("dv").L("li", p[1]).L("su", p[2]).L("pr", p[4]).L("dct", p[3]).L("ne", p[0]).L("stateless", id).C()
                .L("tc", tripCode)
                .O("op").L("n", line.Operator).L("co", line.OperatorCode).C()
                .C();
        }

        void WalkBlock(Xml x)
        {
            x.O("m").L("n", "Fußweg").L("ty", 100).L("co", 100).C();
        }

        IEnumerable<NoteData> NotesOf(LineData line, Stop stop) =>
            N.Notes.Where(n => (line != null && n.Lines.Any(l => Network.SameLine(line, l))) || (stop != null && n.Stops.Contains(stop.Id)));

        void NotesBlock(Xml x, IEnumerable<NoteData> notes)
        {
            var list = notes.ToList();
            if (list.Count == 0)
                return;
            x.O("ns");
            foreach (var note in list)
                x.O("n").L("id", note.Id).L("he", note.Header).L("tx", note.Text).L("pri", note.Priority).C();
            x.C();
        }
        #endregion

        #region Request values
        /// <summary>
        /// The requested date and time: itdDate/itdTime or the itdDateDay/Month/Year and
        /// itdTimeHour/Minute form; now when neither is given.
        /// </summary>
        static DateTime RequestTime(Query q)
        {
            var now = DateTime.Now;
            var date = now.Date;
            if (DateTime.TryParseExact(q["itdDate"] ?? "", "yyyyMMdd", Network.Inv, DateTimeStyles.None, out var d))
                date = d;
            else if (q["itdDateDay"] != null && q["itdDateMonth"] != null && q["itdDateYear"] != null)
            {
                int year = q.Int("itdDateYear", now.Year);
                date = new DateTime(year < 100 ? 2000 + year : year, q.Int("itdDateMonth", now.Month), q.Int("itdDateDay", now.Day));
            }
            else if (q["itdTime"] == null && q["itdTimeHour"] == null)
                return new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            var time = q["itdTime"];
            if (time != null && time.Length >= 3 && int.TryParse(time.Replace(":", ""), out var hhmm))
                return date.AddHours(hhmm / 100).AddMinutes(hhmm % 100);
            if (q["itdTimeHour"] != null)
                return date.AddHours(q.Int("itdTimeHour", 0)).AddMinutes(q.Int("itdTimeMinute", 0));
            return date.AddHours(now.Hour).AddMinutes(now.Minute);
        }

        static bool IsArrival(Query q) => "arr".Equals(q["itdTripDateTimeDepArr"] ?? q["itdDateTimeDepArr"], StringComparison.OrdinalIgnoreCase);

        static HashSet<int> Excluded(Query q) => new HashSet<int>(q.StartingWith("exclMOT_").Where(p => p.Value == "1" || p.Value == "true")
            .Select(p => int.TryParse(p.Key.Substring(8), out var m) ? m : -1));

        Location ResolveUsage(Query q, string usage) => N.Resolve(q["name_" + usage], q["type_" + usage]);

        static bool UseRealtime(Query q) => q["useRealtime"] != "0";

        static int? DelayOf(Run run, bool realtime) => realtime && run.Realtime ? run.Delay : (int?)null;
        #endregion

        #region Stop finder
        string StopFinder(Query q)
        {
            var x = Envelope();
            var name = q["name_sf"] ?? "";
            var type = q["type_sf"];
            var matches = new List<Location>();
            if (name.StartsWith("coord:", StringComparison.OrdinalIgnoreCase))
            {
                var loc = N.Resolve(name, "coord");
                if (loc != null)
                {
                    // type_sf=coord asks for the point itself (an address), "any" for a stop right there.
                    var near = type == "coord" ? default : N.StopsNear(loc.Lon, loc.Lat, 100).FirstOrDefault();
                    var nearest = N.StopsNear(loc.Lon, loc.Lat, double.MaxValue).First();
                    matches.Add(near.stop != null ? Network.StopLocation(near.stop)
                        : new Location { Name = "Nähe " + nearest.stop.Name, Type = "singlehouse", Lon = loc.Lon, Lat = loc.Lat, Quality = 1000 });
                }
            }
            else
            {
                var stop = N.StopById(name);
                matches = stop != null ? new List<Location> { Network.StopLocation(stop) } : N.Search(name, q["anyObjFilter_sf"] == "2" || type == "stop");
            }
            int limit = q.Int("anyMaxSizeHitList", q.Int("limit", 50));
            matches = matches.Take(limit).ToList();
            if (matches.Count == 0)
                Error(x, -8011, "sf");
            x.O("sf");
            foreach (var m in matches)
                Point(x, m);
            return x.C().ToString();
        }
        #endregion

        #region Departure monitor
        string Departures(Query q)
        {
            var x = Envelope();
            var loc = ResolveUsage(q, "dm");
            var stop = loc?.Stop ?? (loc != null ? N.StopsNear(loc.Lon, loc.Lat, 1000).Select(t => t.stop).FirstOrDefault() : null);
            var time = RequestTime(q);
            if (stop == null)
                return Error(x, -8011, "dm").ToString();
            if (!N.InPeriod(time))
                return Error(x, -4001, "dm").ToString();
            bool arrival = IsArrival(q), realtime = UseRealtime(q);
            var stops = new List<Stop> { stop };
            if (q.Flag("useProxFootSearch") && !q.Flag("deleteAssignedStops_dm") && !q.Flag("doNotSearchForStops"))
                stops.AddRange(N.StopsNear(stop.Lon, stop.Lat, 300).Select(t => t.stop).Where(s => s != stop));
            var excluded = Excluded(q);
            // line=<id> (repeated) keeps only those lines, each in its direction.
            var lines = new HashSet<string>(q.All("line"));
            int limit = q.Int("limit", 40);
            var events = new List<(Run run, int i, DateTime real)>();
            foreach (var run in N.RunsAround(time).Where(r => !excluded.Contains(r.Line.Mot) && (lines.Count == 0 || lines.Contains(r.Line.DirId(r.Dir)))))
                for (int i = 0; i < run.Stops.Length; i++)
                {
                    if (!stops.Contains(run.Stops[i]) || (arrival ? i == 0 : i == run.Stops.Length - 1))
                        continue;
                    var real = run.Times[i].AddMinutes(DelayOf(run, realtime) ?? 0);
                    if (real >= time && real < time.AddDays(1))
                        events.Add((run, i, real));
                }
            x.O("dm");
            Point(x, Network.StopLocation(stop));
            x.C().O("dps");
            foreach (var (run, i, real) in events.OrderBy(e => e.real).ThenBy(e => e.run.Line.Number).Take(limit))
            {
                var at = run.Stops[i];
                var delay = DelayOf(run, realtime);
                x.O("dp").L("n", at.Name).L("u", arrival ? "arrival" : "departure").L("realtime", delay != null ? 1 : 0)
                    .O("r").L("id", at.Id).L("pl", N.Platform(run.Line, run.Dir)).L("c", Network.Coord(at.Lon, at.Lat)).C();
                Times(x, "st", run.Times[i], delay);
                LineBlock(x, run.Line, run.Dir, run.Code);
                if (arrival)
                    x.L("from", run.Origin);
                NotesBlock(x, NotesOf(run.Line, at));
                x.O("pss");
                for (int k = arrival ? 0 : i; k <= (arrival ? i : run.Stops.Length - 1); k++)
                {
                    var s = run.Stops[k];
                    x.O("p").L("n", s.Name).L("ty", "stop").O("r").L("id", s.Id).L("stateless", s.Id).L("pl", N.Platform(run.Line, run.Dir)).L("c", Network.Coord(s.Lon, s.Lat)).C();
                    Times(x, "st", run.Times[k], delay);
                    x.C();
                }
                x.C().C();
            }
            return x.C().ToString();
        }
        #endregion

        #region Trips
        PlanOptions Options(Query q)
        {
            var o = new PlanOptions
            {
                ExcludedMots = Excluded(q),
                MaxLegs = q["maxChanges"] != null ? Math.Max(1, q.Int("maxChanges", 5) + 1) : 6,
                MaxWalkMinutes = q.Int("trITMOTvalue100", N.MaxWalkMinutes),
                TransferMinutes = N.TransferMinutes,
                WalkSpeed = N.WalkMetresPerMinute,
            };
            if ("checkbox".Equals(q["includedMeans"]))
                o.IncludedMots = new HashSet<int>(q.StartingWith("inclMOT_").Where(p => p.Value == "1" || p.Value == "true")
                    .Select(p => int.TryParse(p.Key.Substring(8), out var m) ? m : -1));
            if (q.Flag("mustExcl"))
                o.ExcludedLine = q["mustExclLine"];
            switch (q["changeSpeed"])
            {
                case "slow": o.TransferMinutes *= 2; o.WalkSpeed *= 0.75; break;
                case "fast": o.TransferMinutes = Math.Max(1, o.TransferMinutes / 2); o.WalkSpeed *= 1.25; break;
            }
            return o;
        }

        string Trips(Query q)
        {
            var x = Envelope();
            var session = Interlocked.Increment(ref _session);
            x.O("pas").O("pa").L("n", "sessionID").L("v", "EBZ" + session).C().O("pa").L("n", "requestID").L("v", 1).C().C();
            var origin = ResolveUsage(q, "origin");
            var destination = ResolveUsage(q, "destination");
            var vias = new List<(Location, int)>();
            bool viaMissing = false;
            if (q["name_via"] != null)
            {
                var via = ResolveUsage(q, "via");
                viaMissing |= via == null;
                vias.Add((via, q.Int("dwellTimeMinutes", 0)));
            }
            for (int i = 1; q["name_via" + i] != null; i++)
            {
                var via = ResolveUsage(q, "via" + i);
                viaMissing |= via == null;
                vias.Add((via, q.Int("dwellTime_via" + i, 0)));
            }
            var time = RequestTime(q);
            if (origin == null || destination == null || viaMissing)
            {
                x.O("ers");
                foreach (var (loc, usage) in new[] { (origin, "origin"), (destination, "destination") })
                    if (loc == null)
                        x.O("err").L("mod", "BROKER").L("co", -8011).L("u", usage).C();
                if (viaMissing)
                    x.O("err").L("mod", "BROKER").L("co", -8011).L("u", "via").C();
                return x.C().ToString();
            }
            if (!N.InPeriod(time))
                return Error(x, -4001, "origin").ToString();
            var planner = new Planner(N, Options(q), time);
            var journeys = planner.Plan(origin, destination, vias, time, IsArrival(q), q.Flag("calcOneDirection"), q.Int("calcNumberOfTrips", 4));
            x.O("ts");
            foreach (var j in journeys)
                WriteTrip(x, j, UseRealtime(q));
            return x.C().ToString();
        }

        void WriteTrip(Xml x, Journey j, bool realtime)
        {
            var duration = j.Arr - j.Dep;
            x.O("tp").L("d", ((int)duration.TotalHours).ToString("00") + ":" + duration.Minutes.ToString("00")).L("ic", j.Changes).O("ls");
            foreach (var leg in j.Legs)
            {
                x.O("l").O("ps");
                if (leg.IsWalk)
                {
                    LegPoint(x, leg.Origin, "departure", null, leg.Dep, null);
                    LegPoint(x, leg.Destination, "arrival", null, leg.Arr, null);
                    x.C();
                    WalkBlock(x);
                    x.L("pt", Network.Coord(leg.Origin.Lon, leg.Origin.Lat) + " " + Network.Coord(leg.Destination.Lon, leg.Destination.Lat));
                    x.L("realtime", 0).C();
                    continue;
                }
                var run = leg.Run;
                var delay = DelayOf(run, realtime);
                var pl = N.Platform(run.Line, run.Dir);
                LegPoint(x, leg.Origin, "departure", pl, leg.Dep, delay);
                LegPoint(x, leg.Destination, "arrival", pl, leg.Arr, delay);
                x.C();
                LineBlock(x, run.Line, run.Dir, run.Code);
                x.O("pss");
                for (int i = leg.From; i <= leg.To; i++)
                {
                    var s = run.Stops[i];
                    x.O("p").L("n", s.Name).L("ty", "stop").O("r").L("id", s.Id).L("stateless", s.Id).L("pl", pl).L("c", Network.Coord(s.Lon, s.Lat)).C();
                    Times(x, "st", run.Times[i], delay);
                    Times(x, "dep", run.Times[i], delay);
                    x.C();
                }
                x.C().L("pt", Network.Polyline(run.Stops.Skip(leg.From).Take(leg.To - leg.From + 1))).L("realtime", delay != null ? 1 : 0);
                NotesBlock(x, NotesOf(run.Line, null));
                x.C();
            }
            x.C();
            var vehicleLegs = j.Legs.Where(l => !l.IsWalk).ToList();
            if (vehicleLegs.Count > 0)
            {
                var zones = N.ZonesOf(vehicleLegs.SelectMany(l => l.Run.Stops.Skip(l.From).Take(l.To - l.From + 1)));
                int first = j.Legs.IndexOf(vehicleLegs[0]), last = j.Legs.IndexOf(vehicleLegs[vehicleLegs.Count - 1]);
                x.O("tcs");
                foreach (var p in N.Products)
                    Ticket(x, p, zones.Count, first, last);
                x.C().O("zs");
                foreach (var z in zones)
                    x.L("z", z);
                x.C();
            }
            x.C();
        }

        /// <summary>A fare; its adult id is the shop's product (sku and efaId) for that many zones.</summary>
        void Ticket(Xml x, Product p, int zoneCount, int fromLeg, int toLeg)
        {
            x.O("tc").L("n", p.Name).L("fa", Network.Price(p.Adult, zoneCount).ToString("0.00", Network.Inv))
                .L("fc", Network.Price(p.Child, zoneCount).ToString("0.00", Network.Inv)).L("net", N.Net).L("pe", "ADULT")
                .L("ua", zoneCount).L("uc", zoneCount).L("un", "Zonen").L("id", p.Id).L("ida", Network.Sku(p, zoneCount)).L("idc", p.Id + "-C")
                .L("cat", p.Category).L("fromPR", fromLeg).L("toPR", toLeg).C();
        }

        /// <summary>
        /// Trip realtime refresh: the body is the app's rapidJSON trip; each leg is found
        /// again in the timetable by line id, trip code and stops, and answered in the trip format.
        /// </summary>
        string RefreshTrip(Request r)
        {
            JsonNode trip;
            try { trip = JsonNode.Parse(r.Body.Length > 0 ? r.Body : r.Query["trip"] ?? ""); } catch (Exception) { trip = null; }
            return TripXml(new List<JsonNode> { trip });
        }

        /// <summary>rapidJSON trips (legs with origin, destination, transportation) as trip XML.</summary>
        public string TripXml(List<JsonNode> trips)
        {
            var x = Envelope().O("ts");
            foreach (var trip in trips)
            {
                var j = new Journey();
                foreach (var leg in trip?["legs"]?.AsArray() ?? new JsonArray())
                {
                    var o = JsonPoint(leg?["origin"]);
                    var d = JsonPoint(leg?["destination"]);
                    var t = leg?["transportation"];
                    var dep = JsonTime(leg?["origin"]?["departureTimePlanned"]) ?? DateTime.Now;
                    int code = int.TryParse(t?["properties"]?["tripCode"]?.ToString(), out var c) ? c : -1;
                    var lineId = t?["id"]?.ToString();
                    bool Fits(Run x) => o?.Stop != null && Array.IndexOf(x.Stops, o.Stop) is int k && k >= 0 && x.Times[k] == dep;
                    // The trip code names the run; failing that, the run of the line that leaves the stop at the planned time.
                    var run = new[] { N.FindRun(lineId, code, dep.Date), N.FindRun(lineId, code, dep.Date.AddDays(-1)) }.FirstOrDefault(x => x != null && Fits(x))
                        ?? (lineId != null ? N.RunsAround(dep).FirstOrDefault(x => Network.SameLine(x.Line, lineId) && Fits(x)) : null);
                    int from = run != null && o?.Stop != null ? Array.IndexOf(run.Stops, o.Stop) : -1;
                    int to = run != null && d?.Stop != null ? Array.IndexOf(run.Stops, d.Stop) : -1;
                    if (run != null && from >= 0 && to > from)
                        j.Legs.Add(new Leg { Run = run, From = from, To = to, Origin = o, Destination = d, Dep = run.Times[from], Arr = run.Times[to] });
                    else if (o != null && d != null)
                        j.Legs.Add(new Leg { Origin = o, Destination = d, Dep = dep, Arr = JsonTime(leg?["destination"]?["arrivalTimePlanned"]) ?? dep });
                }
                if (j.Legs.Count > 0)
                    WriteTrip(x, j, true);
            }
            return x.ToString();
        }

        Location JsonPoint(JsonNode p)
        {
            if (p == null)
                return null;
            var stop = N.StopById(p["id"]?.ToString() ?? "") ?? N.StopById(p["parent"]?["id"]?.ToString() ?? "");
            if (stop != null)
                return Network.StopLocation(stop);
            var coord = p["coord"]?.AsArray();
            if (coord == null || coord.Count < 2)
                return null;
            double.TryParse(coord[0]?.ToString(), NumberStyles.Float, Network.Inv, out var lon);
            double.TryParse(coord[1]?.ToString(), NumberStyles.Float, Network.Inv, out var lat);
            // Beyond degrees the app's coordinates are in its map system (MRCV).
            (lon, lat) = Network.ToWgs84(Math.Abs(lon) > 180 || Math.Abs(lat) > 90 ? "MRCV" : null, lon, lat);
            return new Location { Name = p["name"]?.ToString(), Type = "coord", Lon = lon, Lat = lat };
        }

        static DateTime? JsonTime(JsonNode n)
        {
            var s = n?.ToString();
            if (s == null)
                return null;
            var formats = new[] { "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ssZ", "MM/dd/yyyy HH:mm:ss" };
            return DateTime.TryParseExact(s, formats, Network.Inv, DateTimeStyles.None, out var t) ? t : (DateTime?)null;
        }
        #endregion

        #region Coordinate search and park objects
        /// <summary>A point as "x:y:MAP", in WGS84.</summary>
        static bool XY(string value, out double x, out double y)
        {
            x = y = 0;
            var p = value?.Split(':');
            if (p == null || p.Length < 2 || !double.TryParse(p[0], NumberStyles.Float, Network.Inv, out x) || !double.TryParse(p[1], NumberStyles.Float, Network.Inv, out y))
                return false;
            (x, y) = Network.ToWgs84(p.Length > 2 ? p[2] : null, x, y);
            return true;
        }

        string Coord(Query q, bool parkingOnly)
        {
            var x = Envelope();
            bool hasCentre = XY(q["coord"], out var cx, out var cy);
            bool hasBox = XY(q["boundingBoxLU"] ?? q["vehBBLU"], out var left, out var top) & XY(q["boundingBoxRL"] ?? q["vehBBRL"], out var right, out var bottom);
            var types = q.StartingWith("type_").Where(p => int.TryParse(p.Key.Substring(5), out _)).ToDictionary(p => p.Key.Substring(5), p => p.Value.ToUpperInvariant());
            var items = new List<(double lon, double lat, Action<Xml> write)>();
            bool Inside(double lon, double lat, double radius) =>
                (!hasCentre || Network.Distance(cx, cy, lon, lat) <= radius)
                && (!hasBox || (lon >= Math.Min(left, right) && lon <= Math.Max(left, right) && lat >= Math.Min(top, bottom) && lat <= Math.Max(top, bottom)));
            var refId = q["SharingRefId"] ?? q["foreignKey"] ?? q["ForeignKey"] ?? q["foreignKey_po"];
            // A park object is named by its id, or by a point (stop, coordinate) it lies beside.
            var namePo = q["name_po"];
            if (namePo != null && N.Parking.Any(p => p.Id == namePo))
                refId = refId ?? namePo;
            else if (namePo != null && N.Resolve(namePo, q["type_po"]) is Location po && !hasCentre)
                (hasCentre, cx, cy) = (true, po.Lon, po.Lat);
            if (parkingOnly || q.Flag("parkingMacro") || q.Flag("parkingCoordMacro") || types.ContainsValue("GIS_POINT"))
                foreach (var p in N.Parking.Where(p => refId == null || p.Id == refId))
                    if (Inside(p.Lon, p.Lat, namePo != null && refId == null ? 500 : 5000))
                        items.Add((p.Lon, p.Lat, w => ParkingItem(w, p)));
            foreach (var (key, type) in types)
            {
                double radius = q.Int("radius_" + key, 1000);
                if (type == "STOP")
                    foreach (var s in N.Stops.Where(s => Inside(s.Lon, s.Lat, radius)))
                        items.Add((s.Lon, s.Lat, w => StopItem(w, s, hasCentre ? Network.Distance(cx, cy, s.Lon, s.Lat) : 0)));
                else if (type == "BUS_POINT")
                    foreach (var s in N.Stops.Where(s => Inside(s.Lon, s.Lat, radius)))
                        foreach (var line in N.LinesAt(s))
                            for (int dir = 0; dir < 2; dir++)
                            {
                                var pl = N.Platform(line, dir);
                                double lon = s.Lon + 0.00005 * (int.Parse(pl) % 4), lat = s.Lat;
                                items.Add((lon, lat, w => w.O("pi").L("de", s.Name + " " + pl).L("ty", "BUS_POINT").L("id", s.Id + ":" + pl).L("stateless", s.Id)
                                    .L("omc", N.Place.Omc).L("locality", N.Place.Name).L("c", Network.Coord(lon, lat))
                                    .O("attrs").O("attr").L("n", "STOP_POINT_REFERED_NAME").L("v", s.Name + ", Steig " + pl).C().C().C()));
                            }
                else if (type.StartsWith("POI"))
                    foreach (var p in N.Pois.Where(p => Inside(p.Lon, p.Lat, radius)))
                        items.Add((p.Lon, p.Lat, w => w.O("pi").L("de", p.Name).L("ty", "POI_POINT").L("id", p.Id).L("stateless", p.Id).L("omc", N.Place.Omc)
                            .L("locality", N.Place.Name).L("c", Network.Coord(p.Lon, p.Lat)).O("attrs")
                            .O("attr").L("n", "POI_HIERARCHY_0").L("v", p.Category).C().O("attr").L("n", "POI_DRAW_CLASS").L("v", p.Category).C()
                            .O("attr").L("n", "POI_ADDRESS").L("v", N.Place.Name).C().C().C()));
            }
            if (q["vehSM"] != null || (refId != null && !parkingOnly))
                SharingItems(q, refId, Inside, items);
            int max = q.Int("max", q.Int("maxObjectNum", 100));
            var ordered = hasCentre ? items.OrderBy(i => Network.Distance(cx, cy, i.lon, i.lat)).ToList() : items;
            x.O("ci").O("request").O("c").L("mapName", Network.OutputMapName).C().C().O("pis");
            foreach (var item in ordered.Take(max))
                item.write(x);
            return x.C().C().ToString();
        }

        void StopItem(Xml w, Stop s, double distance)
        {
            w.O("pi").L("de", s.Name).L("ty", "STOP").L("id", s.Id).L("stateless", s.Id).L("omc", N.Place.Omc).L("pid", N.Place.Pid)
                .L("locality", N.Place.Name).L("ds", (int)distance).L("c", Network.Coord(s.Lon, s.Lat)).O("attrs")
                .O("attr").L("n", "STOP_MAJOR_MEANS").L("v", N.MajorMot(s)).C()
                .O("attr").L("n", "STOP_MEANS_LIST").L("v", string.Join(",", N.LinesAt(s).Select(l => l.Mot).Distinct())).C()
                .C().C();
        }

        /// <summary>Free places of a car park vary over the day: fullest at noon.</summary>
        int FreePlaces(PointData p)
        {
            var now = DateTime.Now;
            // Free places are worked out from the clock alone, not from counted cars as a live
            // car-park feed reports them. The share taken is 0.2 plus up to 0.7, peaking at noon
            // and falling to 0.2 at 02:00 and 22:00. For example, 100 places at 09:00 give 100 ×
            // (1 − 0.69), which is 31 free.
            double load = 0.2 + 0.7 * Math.Max(0, 1 - Math.Abs(now.Hour + now.Minute / 60.0 - 12) / 10);
            return (int)(p.Places * (1 - load));
        }

        void ParkingItem(Xml w, PointData p)
        {
            int free = FreePlaces(p);
            // The trend sent here (occTrend) is always 0, so it never shows a rising or falling
            // occupancy. The occupancy percentage and the level are both derived from the computed
            // free places.
            w.O("pi").L("de", p.Name).L("ty", "GIS_POINT").L("id", p.Id).L("omc", N.Place.Omc).L("locality", N.Place.Name).L("c", Network.Coord(p.Lon, p.Lat))
                .O("attrs").O("attr").L("n", p.Kind == "BR" ? "BR" : "ParkObject").L("v", p.Kind == "BR" ? "1" : p.Kind).C()
                .O("attr").L("n", "NumberOfParkingPlaces").L("v", p.Places).C()
                .O("attr").L("n", "CAR").L("v", p.Places).C()
                .O("attr").L("n", "FREE_CAR").L("v", free).C()
                .O("attr").L("n", "TagesPreis").L("v", p.DayPrice).C().C()
                .O("coordInfoDetails").L("type", "PARKING").O("realtimeInfo").L("freePlaces", free).L("occ", (p.Places - free) * 100 / Math.Max(1, p.Places))
                .L("occTrend", 0).L("occLOS", free * 4 / Math.Max(1, p.Places)).C().C().C();
        }

        void SharingItems(Query q, string refId, Func<double, double, double, bool> inside, List<(double, double, Action<Xml>)> items)
        {
            var providers = q.StartingWith("vehPId").Select(p => p.Value).SelectMany(v => v.Split(',')).Where(v => v != "-1").ToList();
            bool Wanted(string op) => providers.Count == 0 || providers.Contains(op);
            foreach (var st in N.SharingStations.Where(s => Wanted(s.Operator) && (refId == null ? inside(s.Lon, s.Lat, 5000) : s.Id == refId)))
            {
                var vehicles = N.SharingVehicles.Where(v => v.Station == st.Id && !_server.Accounts.IsRented(v.Id)).ToList();
                items.Add((st.Lon, st.Lat, w =>
                {
                    w.O("pi").L("de", st.Name).L("ty", "sharing").L("id", st.Id).L("locality", N.Place.Name).L("c", Network.Coord(st.Lon, st.Lat))
                        .O("attrs").O("attr").L("n", "SharingRefId").L("v", st.Id).C().C()
                        .O("coordInfoDetails").L("type", "STATION").L("providerID", st.Operator).L("operatingAreaID", st.Operator + "-1")
                        .O("station").L("addr", st.Name).L("city", N.Place.Name).L("stNum", st.Id).L("stationType", "BIKE")
                        .O("bikeSlots").O("slots").L("totalSlots", st.Slots).L("emptySlots", st.Slots - vehicles.Count).L("freeVehicles", vehicles.Count).C().C()
                        .O("vehDetails");
                    foreach (var v in vehicles)
                        w.O("veh").L("id", v.Id).L("vehType", v.Type).L("vehModel", v.Model).L("plate", v.Plate).C();
                    w.C().C().C().C();
                }));
            }
            foreach (var v in N.SharingVehicles.Where(v => v.Station == null && Wanted(v.Operator) && !_server.Accounts.IsRented(v.Id)
                && (refId == null ? inside(v.Lon, v.Lat, 5000) : v.Id == refId)))
                items.Add((v.Lon, v.Lat, w => w.O("pi").L("de", v.Model + " " + v.Plate).L("ty", "sharing").L("id", v.Id).L("locality", N.Place.Name)
                    .L("c", Network.Coord(v.Lon, v.Lat)).O("attrs").O("attr").L("n", "SharingRefId").L("v", v.Id).C().C()
                    .O("coordInfoDetails").L("type", "FREEFLOATER").L("providerID", v.Operator).L("operatingAreaID", v.Operator + "-1")
                    .O("vehDetail").L("id", v.Id).L("vehType", v.Type).L("vehModel", v.Model).L("plate", v.Plate)
                    .L("fuelLevel", 40 + Network.Hash(v.Id) % 60).L("rangeKm", "120").C().C().C()));
        }
        #endregion

        #region Service notices
        string AddInfo(Query q)
        {
            var x = Envelope();
            var ids = q.All("filterInfoID").SelectMany(v => v.Split(',')).Where(v => v.Length > 0).ToList();
            var now = DateTime.Now;
            DateTime? Dmy(string key) => DateTime.TryParseExact(q[key] ?? "", "dd-MM-yyyy", Network.Inv, DateTimeStyles.None, out var d) ? d : (DateTime?)null;
            var start = Dmy("filterValidIntervalStart");
            var end = Dmy("filterValidIntervalEnd");
            x.O("addInfo").O("ns");
            int seq = 0;
            foreach (var note in N.Notes)
            {
                var from = DateTime.Today.AddDays(-1);
                var until = DateTime.Today.AddDays(note.Days).AddMinutes(-1);
                if (ids.Count > 0 && !ids.Contains(note.Id))
                    continue;
                if (ids.Count == 0 && "current".Equals(q["filterPublicationStatus"]) && (now < from || now > until))
                    continue;
                if ((start != null && until < start) || (end != null && from > end.Value.AddDays(1)))
                    continue;
                x.O("n").L("id", note.Id).L("seqId", ++seq).L("ty", note.Type).L("he", note.Header).L("sj", note.Subject).L("tx", note.Text)
                    .L("pri", note.Priority).L("apc", "normal").L("sid", "EVB").L("pv", N.Net)
                    .O("created").L("da", Da(from)).L("t", Ti(from)).C()
                    .O("validities").O("v").O("from").L("da", Da(from)).L("t", Ti(from)).C().O("until").L("da", Da(until)).L("t", Ti(until)).C().C().C()
                    .O("lns");
                foreach (var line in note.Lines.Select(N.LineById).Where(l => l != null))
                    x.O("l").L("nu", line.Number).L("n", line.Name).L("des", N.StopById(line.Stops.Last()).Name).L("net", N.Net)
                        .L("co", line.Mot).L("ty", line.Mot).L("dv", line.Id).C();
                x.C().O("stops");
                foreach (var stop in note.Stops.Select(N.StopById).Where(s => s != null))
                    x.O("s").L("n", stop.Name).L("id", stop.Id).L("omc", N.Place.Omc).C();
                x.C().C();
            }
            return x.ToString();
        }
        #endregion

        #region Lines
        IEnumerable<LineData> MatchLines(string text) => string.IsNullOrWhiteSpace(text) ? N.Lines
            : N.Lines.Where(l => l.Number.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase) || l.Name.Contains(text.Trim(), StringComparison.OrdinalIgnoreCase));

        JsonNode ServingLinesJson(Query q)
        {
            var lines = new JsonArray();
            foreach (var line in MatchLines(q["lineName"]))
                for (int dir = 0; dir < (q.Flag("mergeDir") ? 1 : 2); dir++)
                {
                    var stops = line.StopsOf(dir).Select(N.StopById).ToList();
                    lines.Add(new JsonObject
                    {
                        ["id"] = line.DirId(dir), ["name"] = line.Name, ["disassembledName"] = line.Number, ["number"] = line.Number,
                        ["description"] = stops[0].Name + " - " + stops.Last().Name,
                        ["destination"] = new JsonObject { ["name"] = stops.Last().Name },
                        ["properties"] = new JsonObject { ["validity"] = new JsonObject {
                            ["from"] = DateTime.Today.AddDays(-N.PeriodDaysBack).ToString("yyyy-MM-dd"), ["to"] = DateTime.Today.AddDays(N.PeriodDaysAhead).ToString("yyyy-MM-dd") } },
                        ["product"] = new JsonObject { ["class"] = line.Mot, ["iconId"] = line.Mot },
                    });
                }
            return new JsonObject { ["lines"] = lines };
        }

        /// <summary>Lines serving a stop (XML, /efa/services/sv/m), one per direction.</summary>
        string ServingLines(Query q)
        {
            var x = Envelope();
            var loc = ResolveUsage(q, "sl") ?? ResolveUsage(q, "dm");
            IEnumerable<LineData> lines = loc?.Stop != null ? N.LinesAt(loc.Stop) : MatchLines(q["lineName"]);
            if (loc == null && q["name_sl"] != null)
                Error(x, -8011, "sl");
            x.O("services");
            foreach (var line in lines)
                for (int dir = 0; dir < 2; dir++)
                {
                    if (loc?.Stop != null && line.StopsOf(dir).Last() == loc.Stop.Id)
                        continue;
                    x.O("sv");
                    LineBlock(x, line, dir, null);
                    x.C();
                }
            return x.ToString();
        }

        string LineStop(Query q)
        {
            var x = Envelope();
            var id = q["line"];
            var line = N.LineById(id);
            x.O("services");
            if (line != null)
            {
                int dir = N.DirOf(id);
                x.O("sv").L("n", line.Name).L("nu", line.Number).L("ty", line.Mot).L("des", N.StopById(line.StopsOf(dir).Last()).Name)
                    .O("dv").L("stateless", line.DirId(dir)).C().C();
            }
            return x.ToString();
        }

        string LineFinder(Query q)
        {
            var x = Envelope();
            var subnet = q["lineListSubnetwork"];
            x.O("ms");
            foreach (var line in N.Lines.Where(l => subnet == null || l.Id.StartsWith(subnet + ":")))
                for (int dir = 0; dir < (q.Flag("mergeDir") ? 1 : 2); dir++)
                {
                    var id = line.DirId(dir).Split(':');
                    var stops = line.StopsOf(dir);
                    x.O("m").L("n", line.Name).L("nu", line.Number).L("ty", line.Mot).L("co", line.Mot).L("des", N.StopById(stops.Last()).Name)
                        .L("de", N.StopById(stops[0]).Name + " - " + N.StopById(stops.Last()).Name)
                        .L("li", id[1]).L("su", id[2]).L("pr", id[4]).L("dct", id[3]).L("ne", id[0])
                        .O("dv").L("li", id[1]).L("su", id[2]).L("pr", id[4]).L("dct", id[3]).L("ne", id[0]).C().C();
                }
            return x.ToString();
        }

        /// <summary>
        /// Line geometry (/efa/lines/line per direction: m, seq/p with st, pt). With
        /// oneRun set (stop sequence of one departure) the run is found by trip code and date.
        /// </summary>
        string Geometry(Query q, bool oneRun)
        {
            var x = Envelope();
            var id = q["line"] ?? q["lineID"] ?? q["LineID"];
            var line = N.LineById(id);
            if (line == null)
                return Error(x, -8011, "line").ToString();
            var time = RequestTime(q);
            var runs = new List<Run>();
            if (oneRun)
            {
                int code = q.Int("tripCode", q.Int("tc", -1));
                var run = N.FindRun(id, code, time.Date) ?? N.FindRun(id, code, time.Date.AddDays(-1));
                if (run == null)
                    run = N.RunsAround(time).Where(r => r.Line == line && r.Dir == N.DirOf(id) && r.Times[0] >= time.AddHours(-1)).OrderBy(r => r.Times[0]).FirstOrDefault();
                if (run != null)
                    runs.Add(run);
            }
            else
            {
                var dirs = q.Flag("oneDirection") || q.Flag("calcOneDirection") ? new[] { N.DirOf(id) } : new[] { 0, 1 };
                foreach (var dir in dirs)
                {
                    var next = N.RunsAround(time).Where(r => r.Line == line && r.Dir == dir && r.Times[0] >= time).OrderBy(r => r.Times[0]).FirstOrDefault();
                    if (next != null)
                        runs.Add(next);
                }
            }
            x.O("lines");
            foreach (var run in runs)
            {
                x.O("line");
                LineBlock(x, line, run.Dir, run.Code);
                x.O("seq");
                for (int i = 0; i < run.Stops.Length; i++)
                {
                    var s = run.Stops[i];
                    x.O("p").L("n", s.Name).L("pc", N.Place.Name).L("ty", "stop").O("r").L("id", s.Id).L("stateless", s.Id)
                        .L("pl", N.Platform(line, run.Dir)).L("c", Network.Coord(s.Lon, s.Lat)).C();
                    Times(x, "st", run.Times[i], DelayOf(run, true));
                    x.C();
                }
                x.C().L("pt", Network.Polyline(run.Stops)).C();
            }
            return x.ToString();
        }

        /// <summary>Line search by text (ROP): /efa/lines/line/m for each matching line.</summary>
        string LineSearch(Query q)
        {
            var x = Envelope();
            var text = q["lineName"] ?? q["searchText"] ?? q["name"] ?? q["line"];
            x.O("lines");
            foreach (var line in MatchLines(text))
                for (int dir = 0; dir < (q.Flag("mergeDir") ? 1 : 2); dir++)
                {
                    x.O("line");
                    LineBlock(x, line, dir, null);
                    x.C();
                }
            return x.ToString();
        }
        #endregion

        #region Timetable
        string Timetable(Request r)
        {
            var q = r.Query;
            var x = Envelope();
            var line = N.LineById(q["line"] ?? q["lineID"]);
            var stop = N.StopById(q["stopID"] ?? q["name_ttb"] ?? q["stop"] ?? "");
            if (line == null || stop == null)
                return Error(x, -8011, "ttb").ToString();
            var url = r.BaseUrl + "efa/ttb/" + Uri.EscapeDataString(line.DirId(N.DirOf(q["line"] ?? q["lineID"]))) + "/" + stop.Id + ".pdf?date=" + Da(RequestTime(q));
            return x.O("ttb").O("dl").L("ur", url).ToString();
        }

        /// <summary>A one-page PDF listing the day's departures of the line at the stop.</summary>
        byte[] TimetablePdf(Request r)
        {
            var lineId = r.After("ttb");
            var line = N.LineById(lineId);
            var stop = N.StopById(r.After("ttb", 2)?.Replace(".pdf", "") ?? "");
            var day = DateTime.TryParseExact(r.Query["date"] ?? "", "yyyyMMdd", Network.Inv, DateTimeStyles.None, out var d) ? d : DateTime.Today;
            var lines = new List<string>();
            if (line != null && stop != null)
            {
                lines.Add(line.Name + " - " + stop.Name + " - " + day.ToString("dd.MM.yyyy"));
                var times = N.RunsOf(day).Where(run => run.Line == line && run.Dir == N.DirOf(lineId))
                    .Select(run => (run, i: Array.IndexOf(run.Stops, stop))).Where(t => t.i >= 0 && t.i < t.run.Stops.Length - 1)
                    .Select(t => t.run.Times[t.i]).ToList();
                foreach (var hour in times.GroupBy(t => t.Hour))
                    lines.Add(hour.Key.ToString("00") + ":  " + string.Join("  ", hour.Select(t => t.Minute.ToString("00"))));
            }
            return Pdf(lines);
        }

        public static byte[] Pdf(List<string> lines)
        {
            var text = new StringBuilder("BT /F1 10 Tf 40 800 Td 14 TL\n");
            foreach (var l in lines)
                text.Append('(').Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") '\n");
            text.Append("ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
                "<< /Length " + Encoding.Latin1.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(Encoding.Latin1.GetByteCount(pdf.ToString()));
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets)
                pdf.Append(o.ToString("0000000000")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }
        #endregion
    }
}
