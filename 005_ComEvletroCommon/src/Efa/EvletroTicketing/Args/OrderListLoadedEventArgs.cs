using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Args
{
    /// <summary>
    /// Eventargs for the order list loaded event.
    /// It contains the loaded orders (tickets) and the deleted orders.
    /// </summary>
    public class OrderListLoadedEventArgs : EventArgs
    {
        /// <summary>
        /// Both lists may be null when the event does not set them.
        /// </summary>
        public List<EvletroTicketingPurchasedTicket> Orders { get; set; }
        public List<EvletroTicketingPurchasedTicket> DeletedPurchasedTickets { get; set; }
    }
}
