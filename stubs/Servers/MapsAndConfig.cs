// Stand-in for the map servers (map settings, blank tiles, GIS features, styles
// and icons, under /maps/), the remote app config and operator lists (under
// /config/) and the plain downloads (imprint, pages, message of the day, network plan, under
// /static/). URLs inside the answers point back at this server.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;

namespace Evletro.Stubs.Servers
{
    public class MapsAndConfig
    {
        readonly StandInServer _server;
        readonly DateTime _started = DateTime.Now;

        public MapsAndConfig(StandInServer server)
        {
            _server = server;
        }

        Network N => _server.Network;

        #region Maps
        public Reply HandleMaps(Request r)
        {
            var what = r.Segments.Length > 1 ? r.Segments[1].ToLowerInvariant() : "";
            if (what.StartsWith("settings"))
                return Reply.Json(Settings(r.BaseUrl));
            if (what == "tiles")
            {
                // Each tile here is one flat colour whatever its x and y, unlike a real tile
                // server, which sends the map drawn for that tile; zoom 3 gives shade 227, and any
                // zoom of 26 or more stays at 250.
                int.TryParse(r.Segments.Length > 2 ? r.Segments[2] : "0", out var z);
                // Lighter with each zoom level, so that tiles of different levels can be told apart.
                byte shade = (byte)Math.Min(250, 224 + z);
                return Reply.Bytes(Png(256, 256, (x, y) => (shade, shade, (byte)(shade - 8))), "image/png");
            }
            if (what != "gis")
                return null;
            switch ((r.Query["request"] ?? "").ToLowerInvariant())
            {
                case "getfeature":
                {
                    var ids = (r.Query["ID"] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                    var features = new JsonArray();
                    foreach (var zone in N.Zones.Where(z => ids.Contains(z.Id)))
                        features.Add(ZoneFeature(zone));
                    return Reply.Json(new JsonObject { ["mapObjects"] = new JsonObject { ["features"] = features } });
                }
                case "mapconfig":
                    return Reply.Json(new JsonObject { ["areaStyles"] = new JsonObject(), ["lineStyles"] = new JsonObject(), ["pointStyles"] = new JsonObject() });
                case "image":
                    // Every icon request gets the same 32×32 striped pattern, whatever icon it
                    // names, unlike a real GIS server, which sends the icon asked for.
                    return Reply.Bytes(Png(32, 32, (x, y) => (x + y) % 8 < 4 ? ((byte)30, (byte)90, (byte)160) : ((byte)255, (byte)255, (byte)255)), "image/png");
            }
            return null;
        }

        /// <summary>
        /// Map settings in MRCV (metres, y to the south, as the app's map layers and vehicle
        /// positions take them): one base layer of blank tiles served by /maps/tiles, in the
        /// usual grid of 256-pixel tiles from the map's north-west corner.
        /// </summary>
        JsonNode Settings(string baseUrl)
        {
            const double half = 20037508.342789244;
            var scales = new JsonArray(Enumerable.Range(0, 19).Select(z => (JsonNode)(2 * half / 256 / Math.Pow(2, z))).ToArray());
            return new JsonObject
            {
                ["caption"] = N.Place.Name,
                ["crs"] = new JsonObject
                {
                    ["code"] = "MRCV", ["transform"] = new JsonArray(1, 0, 0, 1),
                    ["baseCrs"] = new JsonObject { ["code"] = "WGS84[DD.ddddd]", ["transform"] = new JsonArray(1, 0, 0, 1), ["projDef"] = "+proj=longlat +datum=WGS84 +no_defs", ["calcLenType"] = "sphere" },
                    ["scales"] = scales,
                },
                ["layers"] = new JsonArray(new JsonObject
                {
                    ["id"] = "base", ["caption"] = "Karte", ["attribution"] = N.Place.Name, ["requires"] = new JsonArray(),
                    ["subLayer"] = new JsonArray(new JsonObject
                    {
                        ["url"] = new JsonArray(baseUrl + "maps/tiles/{z}/{x}/{y}.png"), ["subdomains"] = new JsonArray(),
                        ["tileSize"] = new JsonArray(256, 256), ["tilingOrigin"] = new JsonArray(new JsonArray(0, -half)),
                        ["minZoom"] = 0, ["maxZoom"] = 18, ["bounds"] = new JsonArray(new JsonArray(new JsonArray(0, -half), new JsonArray(2 * half, half))),
                    }),
                }),
            };
        }

        /// <summary>A tariff zone as the box around its stops.</summary>
        JsonNode ZoneFeature(Zone zone)
        {
            // A zone is sent as a rectangle around its stops, widened by 0.005 degrees on each
            // side, unlike a real GIS server, which sends the drawn outline of the zone.
            var stops = N.Stops.Where(s => s.Zone == zone.Id).ToList();
            // In the map system of the settings (MRCV): b is the southern edge, the larger y.
            var (l, b) = Network.FromWgs84("MRCV", stops.Min(s => s.Lon) - 0.005, stops.Min(s => s.Lat) - 0.005);
            var (r, t) = Network.FromWgs84("MRCV", stops.Max(s => s.Lon) + 0.005, stops.Max(s => s.Lat) + 0.005);
            (l, b, r, t) = (Math.Round(l), Math.Round(b), Math.Round(r), Math.Round(t));
            return new JsonObject
            {
                ["geometry"] = new JsonObject { ["type"] = "Polygon", ["coordinates"] = new JsonArray(new JsonArray(
                    new JsonArray(l, b), new JsonArray(r, b), new JsonArray(r, t), new JsonArray(l, t), new JsonArray(l, b))) },
                ["properties"] = new JsonObject
                {
                    ["class"] = "area", ["gisId"] = zone.Id, ["drawClass"] = 1, ["sortKey"] = 0, ["name"] = new JsonArray(zone.Name),
                    ["niveau"] = 0, ["zIndex"] = 0, ["center"] = new JsonArray((l + r) / 2, (b + t) / 2),
                },
            };
        }

        /// <summary>An RGB PNG, each pixel from the function.</summary>
        public static byte[] Png(int width, int height, Func<int, int, (byte r, byte g, byte b)> pixel)
        {
            var raw = new MemoryStream();
            for (int y = 0; y < height; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    var (r, g, b) = pixel(x, y);
                    raw.WriteByte(r);
                    raw.WriteByte(g);
                    raw.WriteByte(b);
                }
            }
            var packed = new MemoryStream();
            using (var z = new ZLibStream(packed, CompressionLevel.Fastest, true))
                raw.WriteTo(z);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            void Chunk(string type, byte[] data)
            {
                var head = Encoding.ASCII.GetBytes(type);
                png.Write(BigEndian(data.Length));
                png.Write(head);
                png.Write(data);
                png.Write(BigEndian((int)Crc(head.Concat(data))));
            }
            Chunk("IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk("IDAT", packed.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        static uint Crc(IEnumerable<byte> data)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in data)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc ^ 0xFFFFFFFF;
        }
        #endregion

        #region Remote config and operator lists
        public Reply HandleConfig(Request r)
        {
            var b = r.BaseUrl;
            switch (r.Last.ToLowerInvariant())
            {
                case "remote.xml":
                    return Reply.Xml(RemoteConfig(b));
                case "lineoperators.xml":
                {
                    var sb = new StringBuilder("<?xml version=\"1.0\" encoding=\"UTF-8\"?><operators>");
                    foreach (var op in N.Lines.GroupBy(l => l.OperatorCode))
                        sb.Append("<operator code=\"").Append(op.Key).Append("\" net=\"").Append(N.Net).Append("\" url=\"").Append(b).Append("static/operator-").Append(op.Key).Append(".html\"/>");
                    return Reply.Xml(sb.Append("</operators>").ToString());
                }
                case "tariffoperators.xml":
                    return Reply.Xml("<?xml version=\"1.0\" encoding=\"UTF-8\"?><operators><itdTariffLink name=\"" + WebUtility.HtmlEncode(N.Place.Name) + "\" net=\"" + N.Net
                        + "\" url=\"" + b + "static/tariff.html\"/></operators>");
                case "netplanpoints.json":
                {
                    // Pixel boxes on the 1000×1000 network plan drawn by /static/netplan.png.
                    var stations = new JsonArray();
                    foreach (var s in N.Stops)
                    {
                        var (x, y) = PlanPixel(s);
                        stations.Add(new JsonArray(s.Id, s.Name, new JsonArray(x - 12, y - 12, x + 12, y - 12, x + 12, y + 12, x - 12, y + 12)));
                    }
                    return Reply.Json(new JsonObject { ["stations"] = stations });
                }
            }
            return null;
        }

        (int x, int y) PlanPixel(Stop s)
        {
            double minLon = N.Stops.Min(t => t.Lon), maxLon = N.Stops.Max(t => t.Lon), minLat = N.Stops.Min(t => t.Lat), maxLat = N.Stops.Max(t => t.Lat);
            return ((int)(50 + 900 * (s.Lon - minLon) / (maxLon - minLon)), (int)(950 - 900 * (s.Lat - minLat) / (maxLat - minLat)));
        }

        /// <summary>The remote config, all URLs under this server (its streamed reader needs no self-closing tags).</summary>
        string RemoteConfig(string b)
        {
            var stamp = _started.ToString("yyyyMMdd-HHmm", CultureInfo.InvariantCulture);
            var x = new Xml().O("config")
                .O("efaConfig").L("key", "Efa1").L("label", N.Place.Name).L("isPublic", "true").L("baseURL", b + "efa/").L("tripRequestBaseUrl", b + "efa/")
                .L("departureRequestBaseUrl", b + "efa/").L("addInfoBaseUrl", b + "efa/").L("pushNotificationBaseUrl", b + "push/")
                .L("stopSurroundingMapURL", b + "static/").L("tariffRegionGIS_BaseUrl", b + "maps/gis").L("encodingURL", "UTF-8").L("encodingXML", "UTF-8").C()
                .O("mapGisConfig").L("key", "base").L("mapURL", b + "maps/gis").L("mapName", "WGS84[DD.ddddd]").C()
                .O("networkPlans").O("networkPlan").L("key", "netplan").L("label", "Liniennetz " + N.Place.Name).L("description", string.Join(", ", N.Lines.Select(l => l.Name)))
                .L("url", b + "static/netplan.pdf").L("modificationTimestamp", stamp).L("officialModificationTimestamp", stamp).L("thumbnailUrl", b + "static/netplan.png")
                .L("download", b + "static/netplan.pdf").C().C()
                .O("imprintList").O("imprint").L("key", "imprint").L("url", b + "static/imprint.html").L("modificationTimestamp", stamp).O("i18n").L("language", "de").C().C()
                .O("imprint").L("key", "imprint").L("url", b + "static/imprint.html").L("modificationTimestamp", stamp).O("i18n").L("language", "en").C().C().C()
                .O("features").O("messageOfTheDayList").O("messageOfTheDaySidebar").L("key", "").L("platform", "Android").O("i18n").L("language", "de").C()
                .L("url", b + "static/motd.html").C()
                .O("messageOfTheDaySidebar").L("key", "").L("platform", "Android").O("i18n").L("language", "en").C()
                .L("url", b + "static/motd.html").C().C()
                .L("enableOnlineBooking", "true")
                .O("rating").L("title", "AppRating_Title").L("message", "AppRating_Message").O("titles").L("now", "AppRating_Now").L("later", "AppRating_Later")
                .L("never", "AppRating_Never").C().L("waitStarts", "2").L("enabled", "true").C()
                .O("testUrls").O("bookingOnDemand").L("bookingBaseUrl", b + "bod/").L("bookingAccountAdministrationUrl", b + "login/register")
                .L("booking_Profile_BaseUrl", b + "profile/").L("loginBaseUrl", b + "login/authorize?").L("loginRegisterUrl", b + "login/register")
                .L("loginRequestTokenBaseUrl", b + "login/token").L("loginSuccessfullBaseUrl", b + "login/success").L("loginUserInfoBaseUrl", b + "login/userinfo").C().C()
                .C()
                .O("versionRequirements").L("minAllowedVersion", "0").L("remindToUpdateVersion", "0").L("hintToUpdateVersion", "0").C();
            // Feedback goes to the customer service, or to the address of a category that has one.
            x.O("features").O("feedbackConfig").L("officialModificationTimestamp", stamp).O("defaultRecipients").L("email", N.Contact.Mail).C().O("categories");
            foreach (var category in N.Contact.Feedback)
                x.O("categorie").L("label", category.Label).L("email", category.Mail).C();
            x.C().C().C();
            return x.ToString();
        }
        #endregion

        #region Static downloads
        public Reply HandleStatic(Request r)
        {
            var name = r.Last.ToLowerInvariant();
            if (name.EndsWith(".pdf"))
            {
                var lines = new List<string> { "Liniennetz " + N.Place.Name };
                lines.AddRange(N.Lines.Select(l => l.Name + ": " + string.Join(" - ", l.Stops.Select(id => N.StopById(id).Name))));
                return Reply.Bytes(Efa.Pdf(lines), "application/pdf");
            }
            if (name.EndsWith(".png"))
            {
                var pixels = N.Stops.Select(PlanPixel).ToList();
                int size = r.Query.Int("size", 200);
                return Reply.Bytes(Png(size, size, (x, y) => pixels.Any(p => Math.Abs(p.x * size / 1000 - x) <= 2 && Math.Abs(p.y * size / 1000 - y) <= 2)
                    ? ((byte)200, (byte)30, (byte)40) : ((byte)255, (byte)255, (byte)255)), "image/png");
            }
            var title = name == "imprint.html" ? "Impressum" : name.StartsWith("motd") ? "Hinweis des Tages" : Path.GetFileNameWithoutExtension(name);
            var body = name == "imprint.html" ? string.Join(", ", N.Lines.Select(l => l.Operator).Distinct()) + ", " + N.Place.Name
                : name.StartsWith("motd") ? N.Notes.OrderByDescending(n => n.Priority == "high").First().Header : N.Place.Name;
            // The imprint links the customer service: mail, phone, web site, and the lines in the app.
            var c = N.Contact;
            var links = name == "imprint.html" ? "<p><a href=\"mailto:" + c.Mail + "\">" + c.Mail + "</a> <a href=\"tel:" + c.Phone + "\">" + c.Phone
                + "</a> <a href=\"" + c.Web + "\">" + c.Web + "</a> <a href=\"" + c.AppLink + "\">Linien in der App</a></p>" : "";
            var reply = Reply.Text("<html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>"
                + WebUtility.HtmlEncode(title) + "</h1><p>" + WebUtility.HtmlEncode(body) + "</p>" + links + "</body></html>", "text/html; charset=utf-8");
            // The message of the day shows the top service notice, changed when the notices were
            // made (yesterday, as the service notices date them).
            reply.Headers["Last-Modified"] = (name.StartsWith("motd") ? DateTime.Today.AddDays(-1) : _started).ToUniversalTime().ToString("R");
            return reply;
        }
        #endregion
    }
}
