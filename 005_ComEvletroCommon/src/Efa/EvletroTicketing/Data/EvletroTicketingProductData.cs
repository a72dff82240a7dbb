using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    /// <summary>
    /// A product with values already chosen, e.g. from a trip or an earlier order, to open the
    /// product view with.
    /// </summary>
    public class EvletroTicketingProductData
    {
        public EvletroTicketingChildProduct ChildProduct { get; set; }

        public Dictionary<EvletroTicketingCustomOption, string> CustomOptions { get; set; } = new Dictionary<EvletroTicketingCustomOption, string>();

        public Dictionary<string, string> AdditionalData { get; set; } = new Dictionary<string, string>();

        public Odv OriginStop { get; set; }

        public PurchasedFromValues? PurchaseSource { get; set; }

        /// <summary>
        /// False keeps the chosen values fixed.
        /// </summary>
        public bool ValueChangeAllowed { get; set; } = true;
    }
}
