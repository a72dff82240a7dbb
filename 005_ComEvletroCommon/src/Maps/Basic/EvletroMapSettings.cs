/*
 * Holds the description of a tiled map and converts between world coordinates and layer pixel
 * coordinates with it. The description covers its layers, their sublayers with tile URLs, tile
 * origins and per-zoom bounds, and a coordinate reference system with one scale per zoom level.
 * FromJson is the entry point: the nested Parser reads the JSON into Layer, Sublayer, SwitchGroup,
 * CRS and BaseCRS objects and hands them to the constructor, which derives the overall zoom range.
 * The map-math methods take their tile origin and bounds from the first sublayer of the first
 * layer and their scale from Crs.Scales. A zoom level therefore doubles as an index into those
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Maps.Basic
{
    public class EvletroMapSettings
    {
        public List<Layer> Layers { get; private set; }
        public CRS Crs { get; private set; }
        public string Caption { get; private set; }
        public int MinZoom { get; private set; }
        public int MaxZoom { get; private set; }

        /// <summary>
        /// layers must hold at least one layer, because Min over an empty sequence throws
        /// InvalidOperationException.
        /// </summary>
        public EvletroMapSettings(List<Layer> layers, CRS crs, string caption)
        {
            Layers = layers;
            Crs = crs;
            Caption = caption;

            MinZoom = Layers.Min(arg => arg.MinZoom);
            // The lambda ignores each layer, so MaxZoom equals the index of the last scale; with
            // five scales it is 4.
            MaxZoom = Layers.Max(arg => crs.Scales.Count - 1);
        }

        public static EvletroMapSettings FromJson(string json)
        {
            // Any exception from parsing, such as malformed JSON, a missing required key or a
            // failed cast, is logged and turned into a null result.
            try
            {
                return Parser.FromJson(json);
            }
            catch (Exception e)
            {
                EvletroLogger.e("Error while loading json for EvletroMapSetting: " + e);
            }
            return null;
        }

        #region MapMath

        /// <summary>
        /// Subtracts the zoom level's tile origin and divides by its scale; with origin (1000,
        /// 2000), scale 2 and world point (1010, 2020) the result is (5, 10).
        /// </summary>
        public Point ConvertWorldPointToLayerPoint(double x, double y, int zoomlevel)
        {
            var sublayer = Layers[0].Sublayers[0];

            double mapScale = MapScaleForZoomlevel(zoomlevel);
            Point tileOrigin = TileOrigin(zoomlevel);

            var x2 = (x - tileOrigin.X) / mapScale;
            var y2 = (y - tileOrigin.Y) / mapScale;

            return new Point(x2, y2);
        }

        /// <summary>
        /// Inverse of ConvertWorldPointToLayerPoint: layer point (5, 10) at scale 2 and origin
        /// (1000, 2000) maps back to (1010, 2020).
        /// </summary>
        public Point ConvertLayerPointToWorldPoint(double x, double y, int zoomlevel)
        {
            var sublayer = Layers[0].Sublayers[0];

            double mapScale = MapScaleForZoomlevel(zoomlevel);
            Point tileOrigin = TileOrigin(zoomlevel);

            var x2 = (double)(x * mapScale + tileOrigin.X);
            var y2 = (double)(y * mapScale + tileOrigin.Y);

            return new Point(x2, y2);
        }

        public Point TileOrigin(int zoomlevel)
        {
            var sublayer = Layers[0].Sublayers[0];
            // The zoom level is clamped to the origins that exist, so with three origins zoom 7
            // uses the last one and a negative zoom uses the first.
            var zl = MathHelper.Clamp(zoomlevel, 0, sublayer.TileOrigin.Count - 1);
            return sublayer.TileOrigin[zl];
        }

        /// <summary>
        /// The sublayer's position in the layer selects both the bounds entry and the scale, so
        /// sublayer i is sized at zoom level i. A sublayer without bounds has no size: Size.Empty.
        /// </summary>
        public Size PixelSizeForSublayer(Layer layer, Sublayer sublayer)
        {
            if (sublayer.Bounds == null || sublayer.Bounds.Count == 0)
            {
                return Size.Empty;
            }
            // The sublayer must belong to layer, because its position there is the index used
            // below.
            var zl = layer.Sublayers.IndexOf(sublayer);
            // When there are fewer bounds entries than the index, the first entry is used; a
            // sublayer at index 2 with one bounds entry uses Bounds[0] with Crs.Scales[2].
            var bounds = sublayer.Bounds.Count > zl ? sublayer.Bounds[zl] : sublayer.Bounds[0];
            var mapScale = Crs.Scales[zl];

            // World extent divided by scale gives pixels; 1000 world units at scale 2.5 round to
            // 400.
            var width = (int)Math.Round(bounds.Width / mapScale);
            var height = (int)Math.Round(bounds.Height / mapScale);

            return new Size(width, height);
        }

        public int FittingZoomlevelForSize(Size worldSize, Size renderSize, float deviceScale, out bool isFitting)
        {
            // Scans from the last scale index down to MinZoom and returns the first level at which
            // the world size, converted to device pixels, fits inside renderSize in both
            // dimensions.
            for (var zl = Crs.Scales.Count - 1; zl >= MinZoom; zl--)
            {
                var mapScale = MapScaleForZoomlevel(zl);
                // Example: a 2000 by 1000 world at scale 4 with device scale 2 becomes 1000 by
                // 500, which fits a 1000 by 600 render size.
                var width = worldSize.Width / mapScale * deviceScale;
                var height = worldSize.Height / mapScale * deviceScale;
                if (width <= renderSize.Width && height <= renderSize.Height)
                {
                    isFitting = true;
                    return zl;
                }
            }
            // When no level fits, MinZoom is returned with isFitting false, so callers can tell
            // that the result does not fit.
            isFitting = false;
            return MinZoom;
        }

        public double MapScaleForZoomlevel(int zoomlevel)
        {
            // There is no clamping here: a zoom level outside Crs.Scales throws
            // ArgumentOutOfRangeException.
            return Crs.Scales[zoomlevel];
        }

        internal bool ContainsPoint(double x, double y, int z)
        {
            // Only the first sublayer of the first layer defines the containment area.
            var sub = Layers[0].Sublayers[0];
            var bounds = sub.Bounds;

            if (bounds == null || bounds.Count == 0) //if no bounds is provided assume that point is contained
            {
                return true;
            }

            if (bounds.Count <= z)
            {
                z = bounds.Count - 1; //use min zoom area instead
            }

            // Bounds are kept per zoom level, so the same point may be inside at one zoom and
            // outside at another.
            if (!bounds[z].Contains(x, y))
            {
                return false;
            }

            return true;
        }

        #endregion

        public class Layer
        {
            /// <summary>
            /// The sublayers' MinZoom and MaxZoom give the layer its own range, so this list must
            /// not be empty when the constructor runs Min and Max over it.
            /// </summary>
            public List<Sublayer> Sublayers { get; private set; }
            public string Id { get; private set; }
            public string Caption { get; private set; }
            public string Attribution { get; private set; }
            public List<string> Requires { get; private set; }
            public SwitchGroup SwitchGroup { get; private set; }
            public int MinZoom { get; private set; }
            public int MaxZoom { get; private set; }
            /// <summary>
            /// The only mutable member; the constructor sets it to true.
            /// </summary>
            public bool Enabled { get; set; }
            /// <summary>
            /// Position of the layer in the JSON "layers" array, counted from 0.
            /// </summary>
            public int Index { get; private set; }

            public Layer(List<Sublayer> sublayers, string id, string caption, string attribution,
                List<string> requires, SwitchGroup switchGroup, int index = 0)
            {
                Enabled = true;

                Sublayers = sublayers;
                Id = id;
                Caption = caption;
                Attribution = attribution;
                Requires = requires;
                SwitchGroup = switchGroup;
                Index = index;

                MinZoom = Sublayers.Min(arg => arg.MinZoom);
                MaxZoom = Sublayers.Max(arg => arg.MaxZoom);
            }
        }
        public class Sublayer
        {
            public List<string> Urls { get; private set; }
            public List<string> Subdomains { get; private set; }
            public List<int> TileSize { get; private set; }
            /// <summary>
            /// One origin per zoom level, read by EvletroMapSettings.TileOrigin with clamping.
            /// </summary>
            public List<Point> TileOrigin { get; private set; }
            public int MinZoom { get; private set; }
            public int MaxZoom { get; private set; }
            /// <summary>
            /// One rectangle per zoom level, or null when the JSON has no bounds, which
            /// ContainsPoint treats as containing every point.
            /// </summary>
            public List<Rectangle> Bounds { get; private set; }
            public bool Enabled { get; set; }
            /// <summary>
            /// A running position across all layers' sublayers, not a position within one layer.
            /// </summary>
            public int Index { get; private set; }

            public Sublayer(List<string> urls, List<string> subdomains, List<int> tileSize,
                List<Point> tileOrigin, int minZoom, int maxZoom, List<Rectangle> bounds, int index = 0)
            {
                Enabled = true;

                Urls = urls;
                Subdomains = subdomains;
                TileSize = tileSize;
                TileOrigin = tileOrigin;
                MinZoom = minZoom;
                MaxZoom = maxZoom;
                Bounds = bounds;
                Index = index;
            }
        }
        public class SwitchGroup
        {
            public string Id { get; private set; }
            public bool Mandatory { get; private set; }

            public SwitchGroup(string id, bool mandatory)
            {
                Id = id;
                Mandatory = mandatory;
            }
        }
        public class CRS
        {
            public string Code { get; private set; }
            public List<int> Transform { get; private set; }
            public BaseCRS BaseCRS { get; private set; }
            /// <summary>
            /// One scale per zoom level, in world units per layer pixel; its count sets the
            /// settings' MaxZoom.
            /// </summary>
            public List<double> Scales { get; private set; }

            public CRS(string code, List<int> transform, BaseCRS baseCRS, List<double> scales)
            {
                Code = code;
                Transform = transform;
                BaseCRS = baseCRS;
                Scales = scales;
            }
        }
        public class BaseCRS
        {
            public string Code { get; private set; }
            public List<int> Transform { get; private set; }
            public string ProjDef { get; private set; }
            public string CalcLenType { get; private set; }

            public BaseCRS(string code, List<int> transform, string projDef, string calcLenType)
            {
                Code = code;
                Transform = transform;
                ProjDef = projDef;
                CalcLenType = calcLenType;
            }
        }

        private static class Parser
        {
            public static EvletroMapSettings FromJson(string json)
            {                
                // "layers" must be an array of layer objects and "crs" an object, while a missing
                // "caption" just leaves Caption null.
                var jsObject = JObject.Parse(json);

                var jLayers = jsObject["layers"] as JArray;
                var jCRS = jsObject["crs"];

                var layers = ParseLayers(jLayers);
                var crs = ParseCRS(jCRS);
                var caption = (string)jsObject["caption"];

                return new EvletroMapSettings(layers, crs, caption);
            }

            private static CRS ParseCRS(JToken jCRS)
            {
                var code = (string)jCRS["code"];
                var transform = ParseInts((JArray)jCRS["transform"]);
                var baseCRS = ParseBaseCRS(jCRS["baseCrs"]);
                var scales = ParseDoubles((JArray)jCRS["scales"]);

                return new CRS(code, transform, baseCRS, scales);
            }

            private static BaseCRS ParseBaseCRS(JToken jBaseCRS)
            {
                var code = (string)jBaseCRS["code"];
                var transform = ParseInts((JArray)jBaseCRS["transform"]);
                var projDef = (string)jBaseCRS["projDef"];
                var calcLenType = (string)jBaseCRS["calcLenType"];

                return new BaseCRS(code, transform, projDef, calcLenType);
            }

            private static List<Layer> ParseLayers(JArray jsObject)
            {
                var layers = new List<Layer>();

                var index = 0;
                // sIndex is passed by ref, so sublayer indexes keep counting across layers: layers
                // with two and three sublayers get 0 and 1, then 2, 3 and 4.
                var sIndex = 0;
                foreach (var jLayer in jsObject.AsJEnumerable())
                {
                    var id = (string)jLayer["id"];
                    var caption = (string)jLayer["caption"];
                    var attribution = (string)jLayer["attribution"];
                    var sublayers = ParseSublayers(jLayer["subLayer"] as JArray, ref sIndex);
                    var requires = ParseStrings(jLayer["requires"] as JArray);
                    // A layer without "switchGroup" gets a null SwitchGroup, and "requires"
                    // likewise becomes null when it is absent.
                    var switchgroup = ParseSwitchGroup(jLayer["switchGroup"]);

                    layers.Add(new Layer(sublayers, id, caption, attribution, requires, 
                        switchgroup, index++));
                }

                return layers;
            }

            private static SwitchGroup ParseSwitchGroup(JToken token)
            {
                if (token == null)
                {
                    return null;
                }
                var id = (string)token["id"];
                // When a switch group is present it must carry "mandatory", because casting a
                // missing token to bool throws.
                var mandatory = (bool)token["mandatory"];

                return new SwitchGroup(id, mandatory);
            }

            private static List<Sublayer> ParseSublayers(JArray array, ref int index)
            {
                var sublayers = new List<Sublayer>();

                foreach (var jSubLayer in array.AsJEnumerable())
                {
                    var urls = ParseStrings(jSubLayer["url"] as JArray);
                    var subdomains = ParseStrings(jSubLayer["subdomains"] as JArray);
                    var tileSize = ParseInts(jSubLayer["tileSize"] as JArray);
                    var tileOrigin = ParsePoints(jSubLayer["tilingOrigin"] as JArray);
                    // minZoom and maxZoom are required for every sublayer, while the list fields
                    // become null when their keys are absent.
                    var minZoom = (int)jSubLayer["minZoom"];
                    var maxZoom = (int)jSubLayer["maxZoom"];
                    var bounds = ParseBounds(jSubLayer["bounds"] as JArray);
                    
                    sublayers.Add(new Sublayer(urls, subdomains, tileSize, tileOrigin, minZoom, maxZoom, bounds, index++));
                }

                return sublayers;
            }

            private static List<Rectangle> ParseBounds(JArray array)
            {
                if (array == null) { 
                    return null;
                }
                var ret = new List<Rectangle>(array.Count);

                foreach (var jPointPair in array)
                {
                    // Each bounds entry is a pair of points: the first is taken as the minimum
                    // corner and the second as the maximum, and Standardize is applied to the
                    // rectangle built from them.
                    var jPoints = ParsePoints((JArray)jPointPair);
                    var min = jPoints[0];
                    var max = jPoints[1];

                    var rect = new Rectangle(min.X, max.Y, max.X, min.Y);
                    rect = rect.Standardize();

                    ret.Add(rect);
                }
                return ret;
            }

            private static List<Point> ParsePoints(JArray array)
            {
                if (array == null)
                {
                    return null;
                }
                var ret = new List<Point>(array.Count);
                foreach (var jPt in array.AsJEnumerable())
                {
                    // Coordinates are swapped: a JSON pair [a, b] becomes a Point with X = b and Y
                    // = a.
                    ret.Add(new Point((int)jPt.Last, (int)jPt.First));
                }
                return ret;
            }

            private static List<string> ParseStrings(JArray array)
            {
                // A missing array gives null rather than an empty list, so callers can tell
                // absence from emptiness; the same holds for the int and double variants.
                if (array == null)
                {
                    return null;
                }
                var ret = new List<string>(array.Count);
                foreach (var jVal in array.AsJEnumerable())
                {
                    ret.Add((string)jVal);
                }
                return ret;
            }

            private static List<int> ParseInts(JArray array)
            {
                if (array == null)
                {
                    return null;
                }
                var ret = new List<int>(array.Count);
                foreach (var jVal in array.AsJEnumerable())
                {
                    ret.Add((int)jVal);
                }
                return ret;
            }

            private static List<double> ParseDoubles(JArray array)
            {
                if (array == null)
                {
                    return null;
                }
                var ret = new List<double>(array.Count);
                foreach (var jVal in array.AsJEnumerable())
                {
                    ret.Add((double)jVal);
                }
                return ret;
            }
        }
    }
}
