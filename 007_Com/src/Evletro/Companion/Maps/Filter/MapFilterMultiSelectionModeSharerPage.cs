/*
 * A multi-selection page that only swaps in the mode-sharing controller. The base constructor
 * calls InitPageController before it builds the layout and adds entries.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Filter;

namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterMultiSelectionModeSharerPage : MapFilterMultiSelectionPage
    {
        public MapFilterMultiSelectionModeSharerPage(string key, Dictionary<string, string> entries) : base(key, entries)
        {
        }

        protected override void InitPageController()
        {
            _mapFilterMultiSelectionPageController = new MapFilterMultiSelectionModeSharingPageController(_key);
        }
    }
}
