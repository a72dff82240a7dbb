using System.Collections.Generic;
using System.Linq;

namespace Com.Evletro.Common.Profile
{
    /// <summary>
    /// A DTO which contains all things the user can filter.
    /// </summary>
    public class DepartureFilterSetting
    {
        public Dictionary<string, string> LineFilter { get; set; }
        public Dictionary<string, string> PlatformFilter { get; set; }

        /// <summary>
        /// Creates a copy of the passed filter settings.
        /// </summary>
        /// <param name="filterSetting"></param>
        /// <returns></returns>
        public static DepartureFilterSetting Copy(DepartureFilterSetting filterSetting)
        {
            if (filterSetting == null)
            {
                return null;
            }
            return new DepartureFilterSetting
            {
                LineFilter = CopyDictionary(filterSetting.LineFilter),
                PlatformFilter = CopyDictionary(filterSetting.PlatformFilter)
            };
        }

        /// <summary>
        /// Creates a copy of the passed dictionary.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static Dictionary<string, string> CopyDictionary(Dictionary<string, string> input)
        {
            // This allocation is thrown away when the input is null.
            Dictionary<string, string> copy = new Dictionary<string, string>();
            if (input == null)
            {
                return null;
            }

            foreach (KeyValuePair<string, string> entry in input)
            {
                copy.Add(entry.Key, entry.Value);
            }
            return copy;
        }

        /// <summary>
        /// Only the distinct values are compared, in enumeration order. Keys are ignored, and a
        /// null filter equals an empty one. For example {a:"1", b:"1"} equals {c:"1"}.
        /// </summary>
        public bool IsLineFilterEqual(Dictionary<string, string> otherLineFilter)
        {
            if (LineFilter == null && otherLineFilter == null) { return true; }
            // Compares the joined strings, so a value that itself contains ", " can match a
            // different set of values.
            if (LineFilterToString(LineFilter).Equals(LineFilterToString(otherLineFilter))) { return true; }
            return false;
        }

        public bool IsPlatformFilterEqual(Dictionary<string, string> otherPlatformFilter)
        {
            if (PlatformFilter == null && otherPlatformFilter == null) { return true; }
            if (PlatformFilterToString(PlatformFilter).Equals(PlatformFilterToString(otherPlatformFilter))) { return true; }
            return false;
        }

        /// <summary>
        /// Creates a distinct string, seperated with comma, of all line filter options.
        /// </summary>
        /// <returns></returns>
        public static string LineFilterToString(Dictionary<string, string> lineFilter)
        {
            if (lineFilter == null || lineFilter.Count == 0)
            {
                return string.Empty;
            }

            // Distinct keeps the first occurrence. Values "S1", "S2", "S1" give "S1, S2".
            return string.Join(", ", lineFilter.Values.Distinct().ToArray());
        }


        /// <summary>
        /// Creates a distinct string, seperated with comma, of all platform filter options.
        /// </summary>
        /// <returns></returns>
        public static string PlatformFilterToString(Dictionary<string, string> platformFilter)
        {
            if (platformFilter == null || platformFilter.Count == 0)
            {
                return string.Empty;
            }

            return string.Join(", ", platformFilter.Values.Distinct().ToArray());
        }
    }
}
