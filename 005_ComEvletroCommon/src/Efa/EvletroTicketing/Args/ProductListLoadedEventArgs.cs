using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Args
{
    /// <summary>
    /// EventArgs for the product list loaded event.
    /// It only contains the products grouped by category.
    /// </summary>
    public class ProductListLoadedEventArgs : EventArgs
    {
        /// <summary>
        /// SortedDictionary needs a comparer or keys that implement IComparable. Without one, the
        /// first insert throws.
        /// </summary>
        public SortedDictionary<EvletroTicketingProductCategory, List<EvletroTicketingParentProduct>> ProductsByCategory { get; set; }
    }
}
