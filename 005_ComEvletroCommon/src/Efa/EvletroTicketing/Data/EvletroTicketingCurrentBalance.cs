using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    /// <summary>
    /// The user's credit balance, shown as the first row of the order list.
    /// </summary>
    public class EvletroTicketingCurrentBalance : EvletroTicketingPurchasedTicket
    {
        /// <summary>
        /// Credit key to amount.
        /// </summary>
        public Dictionary<string, int> Credits { get; private set; }

        public EvletroTicketingCurrentBalance(Dictionary<string, int> credits)
        {
            Credits = credits ?? new Dictionary<string, int>();
        }
    }
}
