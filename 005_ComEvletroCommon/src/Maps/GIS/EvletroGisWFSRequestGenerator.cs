/*
 * Builds WFS GetFeature request URLs for map servers and parses their GeoJSON responses into area,
 * line and point GIS objects. The constructors fill the request parameters from a bounding box and
 * zoom level, a tile coordinate, or a single object id. GetURL writes the non-null parameters as a
 * query on MapUrl. ParseGisObjects walks the response features, reads their shared properties and
 * builds an object per feature class. It attaches the tile coordinate given to the constructor, or
 * a default one. Any parse error is logged and yields null.
 */
using System;
using System.Text;
using System.Globalization;
using System.Collections.Generic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Newtonsoft.Json.Linq;
using Com.Evletro.Common.Maps.Basic;

namespace Com.Evletro.Common.Maps.GIS {
    /// <summary>
    /// Creates WFS request URLs for Evletro map servers.
    /// </summary>
    public class EvletroGisWFSRequestGenerator {

        /// <summary>
        /// When null, no bbox parameter is written.
        /// </summary>
        public Rectangle? BoundingBox { get; set; }
        /// <summary>
        /// Set only by the tile constructor; ParseGisObjects passes its value, or the default when
        /// unset, into the result.
        /// </summary>
        private MapTileCoord? _mapTileCoord = null;
        public double Scale { get; set; }
        public String MapUrl { get; set; }
        public String ID { get; set; }
        public String Request { get; set; }
        public String Service { get; set; }
        public String OutputFormat { get; set; }
        public String TypeName { get; set; }
        public String SRSName { get; set; }
        public String TextMode { get; set; }
        public String ColorCode { get; set; }
        public String ClipRange { get; set; } // "true"/"false"
        public String Purpose { get; set; }
        public String Version { get; set; }

        /// <summary>
        /// The zl zoom level only feeds the PURPOSE parameter, so zl 15 gives "MapApplet.15".
        /// </summary>
        public EvletroGisWFSRequestGenerator(Rectangle? boundingBox, uint zl, double scale, String mapName, String mapUrl) {
            BoundingBox = boundingBox;
            Scale = scale;
            MapUrl = mapUrl;
            // These defaults are shared by all three constructors, and any property can still be
            // changed before GetURL.
            Request = "GetFeature";
            Service = "wfs";
            Version = "1.0.0";
            OutputFormat = "GeoJSON";
            TypeName = "GisAll";
            Purpose = "MapApplet." + zl.ToString();
            TextMode = null;
        }

        /// <summary>
        /// Uses the same defaults as the first constructor, but the zoom comes from the tile's Z,
        /// and the tile is kept for ParseGisObjects.
        /// </summary>
        public EvletroGisWFSRequestGenerator(Rectangle bb, MapTileCoord coord, double scale, String mapUrl) {
            BoundingBox = bb;
            Scale = scale;
            MapUrl = mapUrl;
            Request = "GetFeature";
            Service = "wfs";
            Version = "1.0.0";
            OutputFormat = "GeoJSON";
            TypeName = "GisAll";
            Purpose = "MapApplet." + coord.Z.ToString();
            TextMode = null;
            _mapTileCoord = coord;
        }

        /// <summary> Creates a request for the particular GIS object with the given id
        /// </summary>
        public EvletroGisWFSRequestGenerator(String id, String mapUrl) {
            // No bounding box, scale or purpose is set here. Scale stays 0, so the query carries
            // only the fixed parameters and the ID.
            MapUrl = mapUrl;
            Request = "GetFeature";
            Service = "wfs";
            Version = "1.0.0";
            OutputFormat = "GeoJSON";
            TypeName = "GisAll";
            TextMode = null;
            ID = id;
        }

        public String GetURL() {
            // UriBuilder replaces any query already in MapUrl with the generated one.
            var builder = new UriBuilder(MapUrl) {
                Query = Query()
            };
            return builder.Uri.ToString();
        }

        private String Query() {
            // Each non-null parameter is appended as name=value&, so the query ends with an
            // ampersand; values are inserted as given.
            StringBuilder query = new StringBuilder();
            if (Request != null) {
                query.AppendFormat("request={0}&", Request);
            }
            if (Service != null) {
                query.AppendFormat("service={0}&", Service);
            }
            if (Version != null) {
                query.AppendFormat("version={0}&", Version);
            }
            if (OutputFormat != null) {
                query.AppendFormat("OUTPUTFORMAT={0}&", OutputFormat);
            }
            if (TypeName != null) {
                query.AppendFormat("typename={0}&", TypeName);
            }
            if (Purpose != null) {
                query.AppendFormat("PURPOSE={0}&", Purpose);
            }
            if (BoundingBox != null) {
                if (BoundingBox != null) {
                    // The box is widened to whole numbers by flooring left and top and ceiling
                    // right and bottom. For example, left 10.7 and right 20.2 become 10 and 21.
                    query.AppendFormat("bbox={0},{1},{2},{3}&", (long)Math.Floor(BoundingBox.Value.Left),
                        (long)Math.Floor(BoundingBox.Value.Top), (long)Math.Ceiling(BoundingBox.Value.Right),
                        (long)Math.Ceiling(BoundingBox.Value.Bottom));
                }
            }
            // A zero or negative scale is left out. The invariant culture keeps a dot as the
            // decimal separator, so 0.5 is written "0.5".
            if (Scale > 0) {
                query.AppendFormat(CultureInfo.InvariantCulture, "scale={0}&", Scale);
            }
            if (SRSName != null) {
                query.AppendFormat("srsname={0}&", SRSName);
            }
            if (ID != null) {
                query.AppendFormat("ID={0}&", ID);
            }
            if (TextMode != null) {
                query.AppendFormat("textmode={0}&", TextMode);
            }
            if (ColorCode != null) {
                query.AppendFormat("colorcode={0}&", ColorCode);
            }
            if (ClipRange != null) {
                query.AppendFormat("ClipRange={0}&", ClipRange);
            }

            return query.ToString();
        }

        public EvletroGisObjects ParseGisObjects(String jsonString) {
            try {
                // Features are expected under mapObjects.features. A missing key or a non-array
                // value makes the loop throw, which the catch turns into a null result.
                var obj = JObject.Parse(jsonString);
                var areas = new List<EvletroGisArea>();
                var lines = new List<EvletroGisLine>();
                var points = new List<EvletroGisPoint>();

                foreach (var feature in obj["mapObjects"]["features"] as JArray) {
                    var prop = feature["properties"];
                    var type = EvletroGisTypeParser.Parse(JObjectHelper.ParseString(prop, "class"));
                    // Features whose class parses as Generic are skipped before any other property
                    // is read.
                    if (type == EvletroGisType.Generic) {
                        continue;
                    }

                    var gisId = JObjectHelper.ParseLong(prop, "gisId");
                    var drawClass = JObjectHelper.ParseInt(prop, "drawClass");
                    var sortKey = JObjectHelper.ParseLong(prop, "sortKey");
                    // The name is the first entry of the name array, or null when name is absent
                    // or not an array.
                    var name = (string)(prop["name"] as JArray)?[0];
                    var startNiveau = JObjectHelper.ParseInt(prop, "startNiveau");
                    // A start level of 0 falls back to the niveau property.
                    if (startNiveau == 0) {
                        startNiveau = JObjectHelper.ParseInt(prop, "niveau");
                    }

                    Point snappedCenter = JObjectHelper.ParsePoint(prop, "center");
                    int zIndex = JObjectHelper.ParseInt(prop, "zIndex"); // priority index in overlapping areas 

                    switch (type) {
                        case EvletroGisType.Generic:
                            break;
                        case EvletroGisType.Area: {
                            var geo = ParseGeometryFromFeature(feature);
                            var area = new EvletroGisArea(gisId, drawClass, type, sortKey, snappedCenter, startNiveau, zIndex, name, geo);
                            areas.Add(area);
                            break;
                        }
                        case EvletroGisType.Line: {
                            // int.MaxValue is passed as the fallback value for endNiveau.
                            var endNiveau = JObjectHelper.ParseInt(prop, "endNiveau", int.MaxValue);
                            var line = new EvletroGisLine(gisId, drawClass, type, sortKey, snappedCenter, startNiveau,
                                zIndex, name, ParseGeometryFromFeature(feature), startNiveau, endNiveau);
                                                        
                            // Access values are copied only when the key is present; otherwise the
                            // line keeps its own values.
                            if (prop["allowed"] != null) {
                                line.Allowed = (int)prop["allowed"];
                            }
                            if (prop["allowedForward"] != null) {
                                line.AllowedForward = (int)prop["allowedForward"];
                            }
                            if (prop["allowedBackward"] != null) {
                                line.AllowedBackward = (int)prop["allowedBackward"];
                            }
                            lines.Add(line);
                            break;
                        }
                        case EvletroGisType.Point: {
                            // A point without a center takes the coordinate of its GeoJSON Point
                            // geometry. A non-Point geometry makes the cast null and throws, and
                            // the catch logs it.
                            if (snappedCenter.IsZero) {
                                snappedCenter =
                                    (ParseGeometryFromFeature(feature) as GisPoint).Point;
                            }

                            string iconUrl = null;
                            // An explicit styles.icon.url wins. Otherwise the icon name comes from
                            // drawClass 9 or one of the entrance keys, checked in that order, and
                            // stays null if none match.
                            if (prop["styles"] != null && prop["styles"]["icon"] != null) {
                                iconUrl = JObjectHelper.ParseString(prop["styles"]["icon"], "url");
                            }
                            // icon is not always delivered, so keep track from drawClass
                            else if (drawClass == 9) {
                                iconUrl = "trafficlight";
                            }
                            else if (prop["entrance_subway"] != null) {
                                iconUrl = "entrance_subway";
                            }
                            else if (prop["entrance_light"] != null) {
                                iconUrl = "entrance_lightrail";
                            }
                            else if (prop["entrance_tram"] != null) {
                                iconUrl = "entrance_tram";
                            }

                            var point = new EvletroGisPoint(gisId, drawClass, type, sortKey, snappedCenter, startNiveau,
                                zIndex, name, iconUrl);
                            points.Add(point);
                            break;
                        }
                    }
                }

                // GetValueOrDefault yields a default tile coordinate for generators built without
                // one.
                return new EvletroGisObjects(areas, lines, points, _mapTileCoord.GetValueOrDefault());
            }
            catch (Exception e) {
                // Any exception, from malformed JSON to a missing property, is logged and returned
                // as null, so callers must check the result.
                EvletroLogger.e("Error parsing GIS object: " + e.ToString());
                return null;
            }
        }

        /// <summary>Produces a EvletroGisGeometry out of its GeoJson structure in the Feature.geometry
        /// </summary>
        private static EvletroGisGeometry ParseGeometryFromFeature(JToken feature) {
            var geometry = feature["geometry"];
            var geometryType = JObjectHelper.ParseString(geometry, "type");
            var floatsArray = geometry["coordinates"] as JArray;
            // Polygon coordinates are rings of [lon, lat] pairs, and each ring becomes a Point
            // array; [[[1,2],[3,4]]] gives one ring of two points.
            if (geometryType.Equals("Polygon")) {
                Point[][] coordinates = new Point[floatsArray.Count][];
                var i = 0;
                foreach (var ring in floatsArray) {
                    var ring1 = ring as JArray;
                    var route = ParseRoute(ring1);
                    if (route != null) {
                        coordinates[i++] = route;
                    }
                }

                return new Polygon(coordinates);
            }

            if (geometryType.Equals("LineString")) {
                return new LineString(ParseRoute(floatsArray));
            }

            if (geometryType.Equals("MultiPolygon")) {
                // A MultiPolygon nests one level deeper (polygons, then rings, then pairs), and
                // each array is sized to its JSON count.
                var outerLength = floatsArray.Count;
                Point[][][] polygons = new Point[outerLength][][];
                for (var outer = 0; outer < outerLength; ++outer) {
                    var coordinates = floatsArray[outer] as JArray;
                    Point[][] routes = new Point[coordinates.Count][];
                    for (var inner = 0; inner < coordinates.Count; ++inner) {
                        var route = ParseRoute(coordinates[inner] as JArray);
                        if (route != null) {
                            routes[inner] = route;
                        }
                    }

                    polygons[outer] = routes;
                }

                return new MultiPolygon(polygons);
            }

            if (geometryType.Equals("Point")) {
                // A Point's coordinates are a single [lon, lat] pair, read as X and Y.
                return new GisPoint(new Point((double)floatsArray[0], (double)floatsArray[1]));
            }

            // Unrecognized geometry types give null, which the Area and Line cases pass into the
            // objects they create.
            return null;
        }

        public static Point[] ParseRoute(JArray coords) {
            // Converts [lon, lat] pairs into Points with X as longitude and Y as latitude.
            // Elements after the second are ignored, and an empty array gives an empty route.
            Point[] route = new Point[coords.Count];
            var j = 0;
            foreach (var pair in coords) {
                var pair1 = pair as JArray;
                double lon = (double)pair1[0];
                double lat = (double)pair1[1];
                route[j++] = new Point(lon, lat);
            }

            return route;
        }
    }
}
