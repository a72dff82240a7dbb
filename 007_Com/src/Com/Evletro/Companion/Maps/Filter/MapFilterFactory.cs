using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Util;

using System.Collections.Generic;

namespace Com.Evletro.Companion.Maps.Filter
{
    /// <summary>
    /// Class which handles preparation of MapFilter objects.
    /// </summary>
    public class MapFilterFactory
    {
        /// <summary>
        /// Return a list containing copies of registered filter instances.
        /// </summary>
        /// <returns>List of filters.</returns>
        public static List<IMapFilter> GetMapFilters()
        {
            // Copies are returned so that each caller gets its own views and handlers, while the
            // registered prototypes in AppConfig stay unchanged.
            List<IMapFilter> filterList = new List<IMapFilter>();
            foreach (IMapFilter filter in AppConfig.Instance.Map_FilterList)
            {
                filterList.Add(filter.Copy());
            }
            return filterList;
        }
    }
}
