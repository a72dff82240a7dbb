// Stand-in for Mdv.CoordTrafo.CoordTrafo, the coordinate transformation library (own code from its
// callers and the standard Mercator definition). Map systems, coordinates given as { x, y }:
// - "WGS84" and "WGS84[DD.ddddd]": decimal degrees, x = longitude, y = latitude;
// - "MRCV": spherical Mercator in metres on a sphere of radius 6378137 m, x to the east and y to the
//   south from the map's northern edge (y = R (pi - ln tan(pi/4 + lat/2))), as the map layers draw
//   y downwards and vehicle positions take no minus sign.
// Transform(map, in, out) converts from the map system to WGS84, Transform(in, map, out) from WGS84
// to the map system.
using System;
using System.Text;

namespace Mdv.CoordTrafo
{
    public class CoordTrafo
    {
        private const string WGS84 = "WGS84";
        private const string WGS84_DD = "WGS84[DD.ddddd]";
        private const string MRCV = "MRCV";
        private const double EarthRadius = 6378137.0;

        private string _lastError = string.Empty;

        public static CoordTrafo Instance { get; } = new CoordTrafo();

        public string[] GetAllAvailableMaps()
        {
            return new[] { WGS84, WGS84_DD, MRCV };
        }

        public string GetLastError()
        {
            return _lastError;
        }

        public bool Transform(string fromMap, double[] input, string toMap, out double[] output)
        {
            output = null;
            if (input == null || input.Length < 2)
            {
                return Fail("two coordinates are needed");
            }
            if (!ToWgs84(fromMap, input[0], input[1], out double lon, out double lat)
                || !FromWgs84(toMap, lon, lat, out double x, out double y))
            {
                return false;
            }
            if (double.IsNaN(x) || double.IsInfinity(x) || double.IsNaN(y) || double.IsInfinity(y))
            {
                return Fail("coordinate " + input[0] + "," + input[1] + " lies outside of " + toMap);
            }
            output = new[] { x, y };
            _lastError = string.Empty;
            return true;
        }

        public bool Transform(string mapName, double[] input, out double[] output)
        {
            return Transform(mapName, input, WGS84, out output);
        }

        public bool Transform(double[] input, string mapName, out double[] output)
        {
            return Transform(WGS84, input, mapName, out output);
        }

        /// <summary>As Transform(input, mapName, output); an error is also written to the first message buffer given.</summary>
        public bool Transform(double[] input, string mapName, out double[] output, StringBuilder[] messages)
        {
            bool done = Transform(WGS84, input, mapName, out output);
            if (!done && messages != null && messages.Length > 0 && messages[0] != null)
            {
                messages[0].Append(_lastError);
            }
            return done;
        }

        private bool ToWgs84(string map, double x, double y, out double lon, out double lat)
        {
            lon = x;
            lat = y;
            switch (map)
            {
                case WGS84:
                case WGS84_DD:
                    return true;
                case MRCV:
                    lon = x / EarthRadius * 180.0 / Math.PI;
                    lat = (2.0 * Math.Atan(Math.Exp(Math.PI - y / EarthRadius)) - Math.PI / 2.0) * 180.0 / Math.PI;
                    return true;
                default:
                    return Fail("unknown map " + (map ?? "(null)"));
            }
        }

        private bool FromWgs84(string map, double lon, double lat, out double x, out double y)
        {
            x = lon;
            y = lat;
            switch (map)
            {
                case WGS84:
                case WGS84_DD:
                    return true;
                case MRCV:
                    x = EarthRadius * lon * Math.PI / 180.0;
                    y = EarthRadius * (Math.PI - Math.Log(Math.Tan(Math.PI / 4.0 + lat * Math.PI / 360.0)));
                    return true;
                default:
                    return Fail("unknown map " + (map ?? "(null)"));
            }
        }

        private bool Fail(string error)
        {
            _lastError = error;
            return false;
        }
    }
}
