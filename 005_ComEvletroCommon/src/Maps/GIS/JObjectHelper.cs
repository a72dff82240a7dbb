/*
 * Reads one keyed value from a JSON token and converts it to a string, number, bool or point,
 * falling back to a default. Value is the shared first step and treats a JSON null like a missing
 * key.
 */
using System.Globalization;
using Com.Evletro.Common.Util.Basic;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Maps.GIS
{
    /// <summary>
    /// Reads single values of a JSON object; a missing, null or unreadable value gives the default.
    /// </summary>
    public static class JObjectHelper
    {
        private static JToken Value(JToken token, string key)
        {
            JToken value = token?[key];
            return value == null || value.Type == JTokenType.Null ? null : value;
        }

        public static string ParseString(JToken token, string key, string defaultValue = null)
        {
            JToken value = Value(token, key);
            return value == null ? defaultValue : value.ToString();
        }

        public static int ParseInt(JToken token, string key, int defaultValue = 0)
        {
            JToken value = Value(token, key);
            // Accepts a JSON integer or a digit string such as "42"; "4.2", or a value beyond the
            // int range, fails TryParse and gives the default.
            return value != null && int.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int result) ? result : defaultValue;
        }

        public static long ParseLong(JToken token, string key, long defaultValue = 0)
        {
            JToken value = Value(token, key);
            return value != null && long.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out long result) ? result : defaultValue;
        }

        public static float ParseFloat(JToken token, string key, float defaultValue = 0f)
        {
            JToken value = Value(token, key);
            // Numeric JSON tokens convert directly. Other tokens are parsed as text with the
            // invariant culture, so "1.5" reads but "1,5" gives the default.
            if (value != null && (value.Type == JTokenType.Float || value.Type == JTokenType.Integer))
            {
                return (float)value;
            }
            return value != null && float.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out float result) ? result : defaultValue;
        }

        public static bool ParseBool(JToken token, string key, bool defaultValue = false)
        {
            JToken value = Value(token, key);
            if (value == null)
            {
                return defaultValue;
            }
            if (value.Type == JTokenType.Boolean)
            {
                return (bool)value;
            }
            string text = value.ToString();
            // Apart from a JSON boolean, only "1" and "true" in any case give true; any other
            // present value, such as "0" or "yes", gives false rather than the default.
            return text == "1" || text.ToLower() == "true";
        }

        /// <summary>
        /// A point given as [x, y] or as "x,y"; Point.Zero when missing.
        /// </summary>
        public static Point ParsePoint(JToken token, string key)
        {
            JToken value = Value(token, key);
            // Only the first two items of an array are used; for example, [7.5, 3, 0] gives (7.5,
            // 3).
            if (value is JArray array && array.Count >= 2)
            {
                return new Point((double)array[0], (double)array[1]);
            }
            // The text form needs exactly two comma-separated parts, so "1.5,2" reads, while
            // "1,2,3" or an array with fewer than two items falls through to Point.Zero.
            string[] parts = value?.ToString().Split(',');
            if (parts != null && parts.Length == 2
                && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
                && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
            {
                return new Point(x, y);
            }
            return Point.Zero;
        }
    }
}
