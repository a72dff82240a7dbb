/*
 * Declares a map filter identified by a key, with a default value, its own view, a copy operation
 * and an event carrying the key and an active flag.
 */
using Xamarin.Forms;

namespace Com.Evletro.Common.Maps.Filter
{
    public interface IMapFilter
    {
        string Key { get; set; }

        string DefaultValue { get; set; }

        View GetView();

        void SetToDefault();

        event System.EventHandler<(string key, bool isActive)> MapFilterStateChanged;

        IMapFilter Copy();

        void NotifyMapFilterChanged(bool isActive);
    }
}
