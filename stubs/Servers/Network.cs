// Stand-in for the transport operator's network data: loads network.json (stops, lines with run
// times and headways, notes, parking, sharing, zones, products) and generates the timetable of a
// day from it. Every server answer is computed from this data and the request.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Evletro.Stubs.Servers
{
    public class Stop
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double Lon { get; set; }
        public double Lat { get; set; }
        public string Zone { get; set; }
    }

    public class LineData
    {
        public string Id { get; set; }
        public string Number { get; set; }
        public string Name { get; set; }
        public int Mot { get; set; }
        public int TripCodeBase { get; set; }
        public string Operator { get; set; }
        public string OperatorCode { get; set; }
        public string[] Stops { get; set; }
        public int[] Run { get; set; }
        public int Headway { get; set; }
        public string First { get; set; }
        public string Last { get; set; }

        /// <summary>The line id of one direction: the 4th field is H (0) or R (1).</summary>
        public string DirId(int dir)
        {
            var parts = Id.Split(':');
            parts[3] = dir == 0 ? "H" : "R";
            return string.Join(":", parts);
        }

        public string[] StopsOf(int dir) => dir == 0 ? Stops : Stops.Reverse().ToArray();

        public int[] RunOf(int dir) => dir == 0 ? Run : Run.Reverse().ToArray();
    }

    public class NoteData
    {
        public string Id { get; set; }
        public string Type { get; set; }
        public string Priority { get; set; }
        public int Days { get; set; }
        public string Header { get; set; }
        public string Subject { get; set; }
        public string Text { get; set; }
        public string[] Lines { get; set; }
        public string[] Stops { get; set; }
    }

    public class PointData
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public double Lon { get; set; }
        public double Lat { get; set; }
        public string Category { get; set; }
        public string Kind { get; set; }
        public int Places { get; set; }
        public string DayPrice { get; set; }
        public string Operator { get; set; }
        public int Slots { get; set; }
    }

    public class SharingOperator
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        public string VehicleType { get; set; }
        public string Url { get; set; }
    }

    public class SharingVehicle
    {
        public string Id { get; set; }
        public string Operator { get; set; }
        public string Station { get; set; }
        public string Type { get; set; }
        public string Model { get; set; }
        public string Plate { get; set; }
        public double Lon { get; set; }
        public double Lat { get; set; }
    }

    public class Zone
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Product
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Category { get; set; }
        public double[] Adult { get; set; }
        public double[] Child { get; set; }
    }

    public class PlaceData
    {
        public string Name { get; set; }
        public int Omc { get; set; }
        public int Pid { get; set; }
    }

    /// <summary>The operator's customer service (imprint links, feedback recipients).</summary>
    public class ContactData
    {
        public string Mail { get; set; }
        public string Phone { get; set; }
        public string Web { get; set; }
        public string AppLink { get; set; }
        public List<FeedbackCategory> Feedback { get; set; }
    }

    /// <summary>A feedback category; one without a mail goes to the customer service.</summary>
    public class FeedbackCategory
    {
        public string Label { get; set; }
        public string Mail { get; set; }
    }

    /// <summary>One run of a line on a service day: planned times at each stop of its direction.</summary>
    public class Run
    {
        public LineData Line;
        public int Dir;
        public int Index;
        public int Code;
        public DateTime Day;
        public Stop[] Stops;
        public DateTime[] Times;
        /// <summary>Minutes of delay; only runs of today carry realtime data.</summary>
        public int Delay;
        public bool Realtime;
        public string Destination => Stops[Stops.Length - 1].Name;
        public string Origin => Stops[0].Name;
    }

    /// <summary>A location a request names: a stop, or a coordinate (address, POI, GPS position).</summary>
    public class Location
    {
        public Stop Stop;
        public string Name;
        public string Type;
        public string Id;
        public double Lon;
        public double Lat;
        public int Quality;
    }

    public class Network
    {
        public PlaceData Place { get; set; }
        public ContactData Contact { get; set; }
        public string Net { get; set; }
        public int PeriodDaysBack { get; set; }
        public int PeriodDaysAhead { get; set; }
        public double WalkMetresPerMinute { get; set; }
        public int MaxWalkMinutes { get; set; }
        public int TransferMinutes { get; set; }
        public double FootpathMetres { get; set; }
        public List<Stop> Stops { get; set; }
        public List<LineData> Lines { get; set; }
        public List<NoteData> Notes { get; set; }
        public List<PointData> Pois { get; set; }
        public List<PointData> Parking { get; set; }
        public List<SharingOperator> SharingOperators { get; set; }
        public List<PointData> SharingStations { get; set; }
        public List<SharingVehicle> SharingVehicles { get; set; }
        public List<Zone> Zones { get; set; }
        public List<Product> Products { get; set; }

        readonly ConcurrentDictionary<DateTime, List<Run>> _runs = new ConcurrentDictionary<DateTime, List<Run>>();

        public static Network Load(string path = null)
        {
            path = path ?? Path.Combine(AppContext.BaseDirectory, "network.json");
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            return JsonSerializer.Deserialize<Network>(File.ReadAllText(path), options);
        }

        public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public Stop StopById(string id) => Stops.FirstOrDefault(s => s.Id == id);

        public bool InPeriod(DateTime day) => day.Date >= DateTime.Today.AddDays(-PeriodDaysBack) && day.Date <= DateTime.Today.AddDays(PeriodDaysAhead);

        public IEnumerable<LineData> LinesAt(Stop stop) => Lines.Where(l => l.Stops.Contains(stop.Id));

        public int MajorMot(Stop stop) => LinesAt(stop).Select(l => l.Mot).DefaultIfEmpty(-1).Min();

        public string Platform(LineData line, int dir) => (Lines.IndexOf(line) * 2 + dir + 1).ToString(Inv);

        #region Timetable
        /// <summary>The runs that start on the given service day, in both directions of each line.</summary>
        public List<Run> RunsOf(DateTime day) => _runs.GetOrAdd(day.Date, d =>
        {
            var runs = new List<Run>();
            foreach (var line in Lines)
            {
                var first = TimeSpan.Parse(line.First, Inv);
                var last = TimeSpan.Parse(line.Last, Inv);
                for (int dir = 0; dir < 2; dir++)
                {
                    var stops = line.StopsOf(dir).Select(StopById).ToArray();
                    var run = line.RunOf(dir);
                    int index = 0;
                    for (var start = first; start <= last; start += TimeSpan.FromMinutes(line.Headway), index++)
                    {
                        var times = new DateTime[stops.Length];
                        times[0] = d + start;
                        for (int i = 1; i < stops.Length; i++)
                            times[i] = times[i - 1].AddMinutes(run[i - 1]);
                        int code = line.TripCodeBase + dir * 500 + index;
                        bool today = d == DateTime.Today;
                        runs.Add(new Run
                        {
                            Line = line, Dir = dir, Index = index, Code = code, Day = d, Stops = stops, Times = times,
                            Realtime = today, Delay = today ? (code * 7 + d.Day) % 4 : 0
                        });
                    }
                }
            }
            return runs;
        });

        /// <summary>Runs of the day before, the day and the day after, so that runs past midnight are found.</summary>
        public IEnumerable<Run> RunsAround(DateTime time) => RunsOf(time.Date.AddDays(-1)).Concat(RunsOf(time.Date)).Concat(RunsOf(time.Date.AddDays(1)));

        public Run FindRun(string lineId, int code, DateTime day)
        {
            return RunsOf(day).FirstOrDefault(r => r.Code == code && (lineId == null || SameLine(r.Line, lineId)));
        }

        /// <summary>Compares line ids on net and branch+id, ignoring direction, extension and project.</summary>
        public static bool SameLine(LineData line, string lineId)
        {
            var a = line.Id.Split(':');
            var b = lineId.Split(':');
            if (b.Length < 2)
                return false;
            return a[0] == b[0] && a[1] == b[1];
        }

        public LineData LineById(string lineId) => lineId == null ? null : Lines.FirstOrDefault(l => SameLine(l, lineId));

        public int DirOf(string lineId)
        {
            var parts = lineId?.Split(':');
            return parts != null && parts.Length > 3 && parts[3] == "R" ? 1 : 0;
        }
        #endregion

        #region Geometry
        /// <summary>A non-negative number that a text always gives, in every run (string.GetHashCode differs from run to run).</summary>
        public static int Hash(string text) => (text ?? "").Aggregate(17, (h, c) => unchecked(h * 31 + c)) & 0x7fffffff;

        public static double Distance(double lon1, double lat1, double lon2, double lat2)
        {
            const double R = 6371000;
            double dLat = (lat2 - lat1) * Math.PI / 180, dLon = (lon2 - lon1) * Math.PI / 180;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * Math.PI / 180) * Math.Cos(lat2 * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * R * Math.Asin(Math.Sqrt(a));
        }

        public static double Distance(Stop a, Stop b) => Distance(a.Lon, a.Lat, b.Lon, b.Lat);

        /// <summary>Walking minutes for a straight-line distance (paths are a fifth longer than the line).</summary>
        public int WalkMinutes(double metres, double speed = 0) => (int)Math.Ceiling(metres * 1.2 / (speed > 0 ? speed : WalkMetresPerMinute));

        const double R = 6378137.0;

        /// <summary>
        /// The map system the answer being written gives its coordinates in (the request's
        /// coordOutputFormat): MRCV, else WGS84 degrees.
        /// </summary>
        [ThreadStatic]
        public static string OutputMap;

        static bool IsMrcv(string map) => map != null && map.StartsWith("MRCV", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// A coordinate of the given map system in WGS84 degrees: MRCV (spherical Mercator in
        /// metres, y to the south from the map's northern edge) is converted, anything else is
        /// taken as WGS84.
        /// </summary>
        public static (double lon, double lat) ToWgs84(string map, double x, double y)
        {
            if (!IsMrcv(map))
                return (x, y);
            return (x / R * 180 / Math.PI, (2 * Math.Atan(Math.Exp(Math.PI - y / R)) - Math.PI / 2) * 180 / Math.PI);
        }

        /// <summary>A WGS84 coordinate in the given map system (see ToWgs84).</summary>
        public static (double x, double y) FromWgs84(string map, double lon, double lat)
        {
            if (!IsMrcv(map))
                return (lon, lat);
            return (R * lon * Math.PI / 180, R * (Math.PI - Math.Log(Math.Tan(Math.PI / 4 + lat * Math.PI / 360))));
        }

        /// <summary>The name of the output map system as coordinate answers state it.</summary>
        public static string OutputMapName => IsMrcv(OutputMap) ? "MRCV" : "WGS84[DD.ddddd]";

        /// <summary>A WGS84 point as "x,y" in the output map system.</summary>
        public static string Coord(double lon, double lat)
        {
            var (x, y) = FromWgs84(OutputMap, lon, lat);
            var format = IsMrcv(OutputMap) ? "0.##" : "0.00000";
            return x.ToString(format, Inv) + "," + y.ToString(format, Inv);
        }

        public static string Polyline(IEnumerable<Stop> stops) => string.Join(" ", stops.Select(s => Coord(s.Lon, s.Lat)));

        public IEnumerable<(Stop stop, double metres)> StopsNear(double lon, double lat, double radius)
        {
            return Stops.Select(s => (s, Distance(lon, lat, s.Lon, s.Lat))).Where(t => t.Item2 <= radius).OrderBy(t => t.Item2);
        }
        #endregion

        #region Locations
        /// <summary>
        /// Free-text search over stops and POIs: every word of the text must occur in the name or
        /// the place; exact names score 1000, name prefixes 900, other matches 700 or less.
        /// </summary>
        public List<Location> Search(string text, bool stopsOnly = false)
        {
            var result = new List<Location>();
            if (string.IsNullOrWhiteSpace(text))
                return result;
            var words = text.ToLowerInvariant().Split(new[] { ' ', ',', '-' }, StringSplitOptions.RemoveEmptyEntries);
            var lowerText = text.Trim().ToLowerInvariant();
            void Match(string name, Func<int, Location> make)
            {
                var hay = (name + " " + Place.Name).ToLowerInvariant();
                if (!words.All(w => hay.Contains(w)))
                    return;
                var lowerName = name.ToLowerInvariant();
                int quality = lowerName == lowerText || hay == lowerText || (Place.Name + " " + name).ToLowerInvariant() == lowerText ? 1000
                    : lowerName.StartsWith(lowerText) ? 900 : 700 - Math.Min(200, lowerName.Length);
                result.Add(make(quality));
            }
            foreach (var stop in Stops)
                Match(stop.Name, q => StopLocation(stop, q));
            if (!stopsOnly)
                foreach (var poi in Pois)
                    Match(poi.Name, q => new Location { Name = poi.Name, Type = "poi", Id = poi.Id, Lon = poi.Lon, Lat = poi.Lat, Quality = q });
            return result.OrderByDescending(l => l.Quality).ThenBy(l => l.Name).ToList();
        }

        public static Location StopLocation(Stop stop, int quality = 1000) =>
            new Location { Stop = stop, Name = stop.Name, Type = "stop", Id = stop.Id, Lon = stop.Lon, Lat = stop.Lat, Quality = quality };

        /// <summary>
        /// Resolves the name_X/type_X pair of a request: a stop id, a POI id, a
        /// "coord:x:y:MAP[:label]" value, or free text that must match exactly one place.
        /// Returns null when nothing or more than one place matches.
        /// </summary>
        public Location Resolve(string name, string type)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            if (name.StartsWith("coord:", StringComparison.OrdinalIgnoreCase))
            {
                var parts = name.Split(':');
                if (parts.Length < 3 || !double.TryParse(parts[1], NumberStyles.Float, Inv, out var x) || !double.TryParse(parts[2], NumberStyles.Float, Inv, out var y))
                    return null;
                (x, y) = ToWgs84(parts.Length > 3 ? parts[3] : null, x, y);
                var label = parts.Length > 4 && parts[4].Length > 0 ? parts[4] : null;
                var nearest = StopsNear(x, y, 150).FirstOrDefault();
                return new Location
                {
                    Name = label ?? (nearest.stop != null ? nearest.stop.Name : Place.Name),
                    Type = "coord", Id = name, Lon = x, Lat = y, Quality = 1000
                };
            }
            var stop = StopById(name);
            if (stop != null)
                return StopLocation(stop);
            var poi = Pois.FirstOrDefault(p => p.Id == name);
            if (poi != null)
                return new Location { Name = poi.Name, Type = "poi", Id = poi.Id, Lon = poi.Lon, Lat = poi.Lat, Quality = 1000 };
            var matches = Search(name);
            if (matches.Count == 1 || (matches.Count > 1 && matches[0].Quality == 1000 && matches[1].Quality < 1000))
                return matches[0];
            return null;
        }

        /// <summary>Stops reachable on foot from a location, with the walking minutes (0 at the stop itself).</summary>
        public List<(Stop stop, int minutes)> Access(Location loc, int maxMinutes, double speed = 0)
        {
            // From a stop, the stops a short walk away count too.
            if (loc.Stop != null)
                return new[] { (loc.Stop, 0) }.Concat(Stops.Where(s => s != loc.Stop && Distance(s, loc.Stop) <= FootpathMetres)
                    .Select(s => (s, Math.Max(1, WalkMinutes(Distance(s, loc.Stop), speed))))).ToList();
            var result = StopsNear(loc.Lon, loc.Lat, maxMinutes * (speed > 0 ? speed : WalkMetresPerMinute) / 1.2)
                .Select(t => (t.stop, Math.Max(1, WalkMinutes(t.metres, speed)))).ToList();
            return result;
        }
        #endregion

        #region Fares
        public List<string> ZonesOf(IEnumerable<Stop> stops) => stops.Select(s => s.Zone).Distinct().OrderBy(z => z).ToList();

        public static double Price(double[] prices, int zoneCount) => prices[Math.Max(0, Math.Min(prices.Length, zoneCount) - 1)];

        /// <summary>The shop's product (sku, and the journey planner's fare id) of a product for that many zones.</summary>
        public static string Sku(Product product, int zoneCount) => product.Id + "-" + Math.Max(1, Math.Min(product.Adult.Length, zoneCount));
        #endregion
    }
}
