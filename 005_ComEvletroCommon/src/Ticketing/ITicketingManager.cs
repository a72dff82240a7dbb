/*
 * Declares showing a ticket product, optionally for a trip, syncing products for a trip with
 * optional result handlers, and showing the product list.
 */
using Com.Evletro.Common.Efa.Basic;
using System;

namespace Com.Evletro.Common.Ticketing
{
    public interface ITicketingManager
    {
        public bool ShowProduct(Ticket ticket, Trip trip = null);
        public void SyncAvailableProducts(Trip trip, EventHandler OnProductsSynced = null, EventHandler OnProductsSyncFailed = null);
        public void ShowProductList();
    }
}
