/*
 * Requests vehicle positions over HTTP GET and keeps the parsed result for callers. GenerateUrl
 * picks the configured VELOC base for the active planner key. It then adds either a LineID built
 * from one Line or optional delay, mot-code and bounding-box filters, followed by configured extra
 * parameters, a tick timestamp and the session app id and counter. HandleResponse reads the body
 * as a JSON array, maps each object to a Veloc, stores the results in _vehicles under _lock and
 * notifies the listener. Start aborts an active request before sending a new uncached one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Http.Veloc
{
    public class VelocRequest : HttpGetRequest
    {
        /// <summary>
        /// Guards _vehicles between HandleResponse and the two list properties.
        /// </summary>
        private object _lock = new object();
        public Line Line { get; private set; }
        public PartialTrip PartialTrip { get; private set; }
        private int _delaySeconds;
        /// <summary>
        /// Used only when Line is null; a null or empty set sends no ModCode.
        /// </summary>
        private HashSet<int> _filteringMotCodes;
        private readonly List<Efa.Basic.Veloc> _vehicles = new List<Efa.Basic.Veloc>();
        private PointInt _minPoint;
        private PointInt _maxPoint;
        public List<Efa.Basic.Veloc> Vehicles
        {
            get
            {
                lock (_lock)
                {
                    // Returns a copy taken under the lock, so callers do not iterate the live list.
                    return new List<Efa.Basic.Veloc>(_vehicles);
                }
            }
        }

        /// <summary>
        /// Builds a fresh list of only the vehicles whose RealtimeAvailable was 1.
        /// </summary>
        public List<Efa.Basic.Veloc> VehiclesWithRealtime
        {
            get
            {
                lock (_lock)
                {
                    var vehicles = new List<Efa.Basic.Veloc>();
                    foreach (var veloc in _vehicles)
                    {
                        if (veloc.IsRealtimeAvailable)
                        {
                            vehicles.Add(veloc);
                        }
                    }
                    return vehicles;
                }
            }
        }

        /// <summary>
        /// Line is taken from the partial trip, so the URL uses the LineID branch and the filter
        /// fields stay unset.
        /// </summary>
        public VelocRequest(PartialTrip pt, IHttpListener listener)
        {
            this.PartialTrip = pt;
            this.Line = pt.Line;
            this.HttpListener = listener;
        }

        public VelocRequest(Line line, IHttpListener listener)
        {
            this.Line = line;
            this.HttpListener = listener;
        }

        /// <summary>
        /// Line stays null here, so GenerateUrl takes the filter branch; a delay of 0 sends no
        /// MinDelaySeconds.
        /// </summary>
        public VelocRequest(int delaySeconds, HashSet<int> filteringMotCodes, IHttpListener listener)
        {
            this._delaySeconds = delaySeconds;
            this._filteringMotCodes = filteringMotCodes;
            this.HttpListener = listener;
        }

        public VelocRequest(int delaySeconds, HashSet<int> filteringMotCodes, PointInt minPoint, PointInt maxPoint, IHttpListener listener)
        {
            this._delaySeconds = delaySeconds;
            this._filteringMotCodes = filteringMotCodes;
            this.HttpListener = listener;
            this._minPoint = minPoint;
            this._maxPoint = maxPoint;
        }

        protected override string GenerateUrl()
        {
            // A dedicated VELOC base URL, when configured, is used instead of the general BaseUrl.
            var EFAKey = ProfileManager.Instance.GetActiveEfaKey();
            string url = null;
            if (AppConfig.Instance.EfaConfigs[EFAKey].VelocRequest_BaseUrl != null)
            {
                url = AppConfig.Instance.EfaConfigs[EFAKey].VelocRequest_BaseUrl;
            }
            else
            {
                url = AppConfig.Instance.EfaConfigs[EFAKey].BaseUrl;
            }
            var slashSeparator = true;
            // A base ending in "?" is used as it is; otherwise a "/" is ensured and "VELOC?"
            // appended, e.g. a base ending in "efa" becomes "efa/VELOC?".
            if (url.EndsWith("?")) slashSeparator = false;
            if (slashSeparator)
            {
                if (!url.EndsWith("/"))
                {
                    url += "/";
                }
                url += "VELOC?";
            }

            if (Line != null)
            {
                var net = Line.Net;
                var lineId = Line.Id;
                var direction = Line.Direction;
                var project = Line.Project;
                var branch = Line.Branch;
                // LineID=7--1923-H-31--  
                url += "LineID=" + project + "-" + net + "-" + branch + lineId + "-" + direction + "-";
                // The replace runs over the whole URL built so far, base included, turning each
                // space into %20.
                url = url.Replace(" ", "%20");
                url += "&";
            }
            else
            {
                if (_delaySeconds != 0)
                {
                    url += "MinDelaySeconds=" + _delaySeconds.ToString();
                    url += "&";
                }
                // The count check keeps Substring from running on an empty string. Codes {1, 4}
                // build "1,4," and the trim leaves "1,4", in the set's enumeration order.
                if (_filteringMotCodes != null && _filteringMotCodes.Count > 0)
                {
                    var modCodeParam = "";
                    foreach (var code in _filteringMotCodes)
                    {
                        modCodeParam += code.ToString();
                        modCodeParam += ",";
                    }
                    modCodeParam = modCodeParam.Substring(0, modCodeParam.Length - 1);
                    url += "ModCode=" + modCodeParam;
                    url += "&";
                }
                // The bounding box is sent only when both corners are set.
                if (_minPoint != null && _maxPoint != null)
                {
                    url += "MinX=" + _minPoint.X.ToString();
                    url += "&";
                    url += "MinY=" + _minPoint.Y.ToString();
                    url += "&";
                    url += "MaxX=" + _maxPoint.X.ToString();
                    url += "&";
                    url += "MaxY=" + _maxPoint.Y.ToString();
                    url += "&";
                }
            }
            var additionalParameters = AppConfig.Instance.EfaConfigs[EFAKey].VelocRequest_AdditionalParameters;
            if (additionalParameters != null)
            {
                url += additionalParameters;
            }
            // Extra parameters may lack a trailing "&", so one is ensured before the timestamp.
            if (!url.EndsWith("&"))
            {
                url += "&";
            }
            // DateTime.Now.Ticks changes between calls, so successive URLs differ.
            url += "itdLPxx_timestamp=" + DateTime.Now.Ticks.ToString();
            if (!url.EndsWith("&"))
            {
                url += "&";
            }
            url += GlobalDataManager.Instance.SessionAppIdAndCounter;
            return url;
        }

        protected override void HandleResponse()
        {
            var reader = new StreamReader(InputStream);
            var text = reader.ReadToEnd();
            reader.Dispose();

            // The en-US number format with "." as the decimal point, together with the comma
            // replacement below, accepts both "8.68" and "8,68".
            var culture = new CultureInfo("en-Us");
            lock (_lock)
            {
                _vehicles.Clear();
            }
            // JArray.Parse throws if the body is not a JSON array; _vehicles has then already been
            // cleared and the listener is not called.
            foreach (var v in JArray.Parse(text))
            {
                var veloc = new Efa.Basic.Veloc();
                var vObject = (JObject)v;
                if (vObject["CurrentStop"] != null)
                {
                    // Only the part before the first '#' is kept as the stop id.
                    var curStopArray = ((string)vObject["CurrentStop"]).Split('#');
                    var curStop = new Odv();
                    curStop.Id = curStopArray[0];
                    veloc.CurrentStop = curStop;
                }
                if (vObject["NextStop"] != null)
                {
                    var nextStopArray = ((string)vObject["NextStop"]).Split('#');
                    var nextStop = new Odv();
                    nextStop.Id = nextStopArray[0];
                    veloc.NextStop = nextStop;
                }
                var currentOdv = new Odv();
                // -1 remains only when a coordinate is missing or null; when text is present but
                // fails to parse, TryParse writes 0.
                double currentOdvLon = -1, currentOdvLat = -1;
                // X and Y take precedence, and Longitude and Latitude are read only when they are
                // absent.
                var x = vObject["X"] != null ? (string)vObject["X"] : (string)vObject["Longitude"];
                var y = vObject["Y"] != null ? (string)vObject["Y"] : (string)vObject["Latitude"];

                // Text equal to the name of JsonToken.Null is treated like a missing value.
                if (x != null && !x.Equals(JsonToken.Null.ToString()))
                {
                    // These styles accept "-8.5" but reject exponents and group separators, e.g.
                    // "1,234.5" becomes "1.234.5", fails and gives 0.
                    double.TryParse(x.Replace(",", "."), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, culture.NumberFormat,
                        out currentOdvLon);
                }
                if (y != null && !y.Equals(JsonToken.Null.ToString()))
                {

                    double.TryParse(y.Replace(",", "."), NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign, culture.NumberFormat,
                        out currentOdvLat);
                }

                currentOdv.CoordY = currentOdvLat;
                currentOdv.CoordX = currentOdvLon;
                veloc.CurrentLocation = currentOdv;

                string beforeVehicleY = vObject["YPrevious"] != null ? (string)vObject["YPrevious"] : (string)vObject["LatitudeBefore"];
                string beforeVehicleX = vObject["XPrevious"] != null ? (string)vObject["XPrevious"] : (string)vObject["LongitudeBefore"];
                // PreviousLocation is set only when both previous coordinates are present;
                // otherwise it is left unassigned.
                if (beforeVehicleY != null && !beforeVehicleY.Equals(JsonToken.Null.ToString()) && beforeVehicleX != null && !beforeVehicleX.Equals(JsonToken.Null.ToString()))
                {
                    var previousOdv = new Odv();
                    currentOdvLon = -1;
                    currentOdvLat = -1;
                    // Like the other coordinates, commas are replaced before parsing.
                    double.TryParse(beforeVehicleX.Replace(",", "."), NumberStyles.Any, culture.NumberFormat, out currentOdvLon);
                    double.TryParse(beforeVehicleY.Replace(",", "."), NumberStyles.Any, culture.NumberFormat, out currentOdvLat);

                    previousOdv.CoordY = currentOdvLat;
                    previousOdv.CoordX = currentOdvLon;
                    veloc.PreviousLocation = previousOdv;
                }
                if (vObject["IsAtStop"] != null)
                {
                    veloc.IsAtStop = (bool)vObject["IsAtStop"];
                }
                if (vObject["Operator"] != null)
                {
                    veloc.Operator = (string)vObject["Operator"];
                }
                if (vObject["RealtimeAvailable"] != null)
                {
                    // Only the value 1 counts as realtime; any other number gives false.
                    veloc.IsRealtimeAvailable = (((int)vObject["RealtimeAvailable"]) == 1);
                }
                if (vObject["ProductIdentifier"] != null)
                {
                    veloc.ProductIdentifier = (string)vObject["ProductIdentifier"];
                }
                if (vObject["Timestamp"] != null)
                {
                    // ParseExact throws if the text is not month/day/year with 24-hour time.
                    veloc.TimeStamp = DateTime.ParseExact((string)vObject["Timestamp"], "MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                }
                veloc.Id = (string)vObject["ID"];
                veloc.TripCode = (string)vObject["JourneyIdentifier"];
                if (vObject["DirectionText"] != null)
                {
                    veloc.Direction = (string)vObject["DirectionText"];
                }
                var line = (string)vObject["LineText"];
                if (line != null && !line.Equals(JsonToken.Null.ToString()))
                {
                    veloc.LineText = line;
                }
                // MOTCode is used when present, and ModCode only otherwise.
                veloc.Mot = vObject["MOTCode"] != null ? (int)vObject["MOTCode"] : (int)vObject["ModCode"];

                if (vObject["Delay"] != null)
                {
                    veloc.Delay = (int)vObject["Delay"];
                }
                lock (_lock)
                {
                    _vehicles.Add(veloc);
                }
            }
            // The listener is called only while IsActive is true and a listener is set.
            if (IsActive && HttpListener != null)
            {
                HttpListener.OnResponseReceived(this);
            }
        }

        public void Start()
        {
            if (IsActive)
            {
                Abort();
            }
            // Every start marks the request as uncached before sending it.
            IsNoCache = true;
            Request();
        }
    }
}
