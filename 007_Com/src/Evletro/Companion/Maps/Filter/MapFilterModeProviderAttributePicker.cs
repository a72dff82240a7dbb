/*
 * A picker filter that inverts its option dictionary before use, so each value becomes a key and
 * each key becomes its value.
 */
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Companion.Maps.Filter;
using System.Collections.Generic;
using Xamarin.Forms;


namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterModeProviderAttributePicker : MapFilterPicker
    {
        public MapFilterModeProviderAttributePicker(string key, Dictionary<string, string> availableOptions, string defaultValue) : base(key, availableOptions, defaultValue)
        {
        }

        protected override Dictionary<string, string> getAvailableOptionsDic()
        {
            Dictionary<string, string> reversed = new Dictionary<string, string>();
            if (AvailableOptions != null)
            {
                foreach (KeyValuePair<string, string> entry in AvailableOptions)
                {
                    // E.g. {"a":"Label A"} becomes {"Label A":"a"}. If two keys share a value, Add
                    // throws ArgumentException.
                    reversed.Add(entry.Value, entry.Key);
                }
            }
            return reversed;
        }
    }
}
