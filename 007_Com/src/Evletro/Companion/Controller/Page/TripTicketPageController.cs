/*
 * Works out which of a trip's tickets to show and keeps the trip's products in sync with the
 * ticketing manager. Template arrays of ticket identifiers pick tickets from the trip by Uid or
 * Key, either as a flat list or grouped under section headers written as "<name>".
 * TryToSyncTripTickets shows a wait dialog and the sync callbacks hide it, with an alert when
 * nothing can be bought. Filtered fare requests and HTTP callbacks are left empty for subclasses,
 * which are created through TEMPLATE_TYPE with a Trip constructor argument.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Views;

namespace Evletro.Companion.Controller.Page
{
    public class TripTicketPageController : PageController, IHttpListener
    {
        public static Type TEMPLATE_TYPE = typeof(TripTicketPageController);

        protected Trip _trip;
        protected List<Ticket> _connectionTickets;
       

        public static TripTicketPageController CreateInstance(Trip trip)
        {
            // Activator passes the trip as the only constructor argument, so any type placed in
            // TEMPLATE_TYPE needs a constructor taking a Trip.
            return (TripTicketPageController) Activator.CreateInstance(TEMPLATE_TYPE, new object[1] { trip });
        }

        public TripTicketPageController(Trip trip)
        {
            _trip = trip;
        }

        public List<Ticket> ConnectionTickets
        {
            get
            {
                // Created lazily, so the getter returns an empty list rather than null, even after
                // null has been set.
                if (_connectionTickets == null)
                {
                    _connectionTickets = new List<Ticket>();
                }

                return _connectionTickets;
            }
            set
            {
                _connectionTickets = value;
            }
        }

        public List<Ticket> GetFilteredTickets(String[] template, List<Ticket> tickets)
        {
            List<Ticket> ticketList = new List<Ticket>();
            // Keeps template order; identifiers with no match are skipped, and a repeated
            // identifier adds the same ticket again.
            foreach (String ticketIdentifier in template)
            {
                Ticket filteredTicket = GetTicketFromWhiteList(ticketIdentifier);
                if (filteredTicket != null)
                {
                    ticketList.Add(filteredTicket);
                }
            }
            return ticketList;
        }

        public virtual Dictionary<string, List<Ticket>> GetSectionizedTickets(String[] template, List<Ticket> tickets)
        {
            
            Dictionary<string, List<Ticket>> map = new Dictionary<string, List<Ticket>>();
            string currentSection = "";
            foreach (String ticketIdentifier in template)
            {

                // A header like "<Bus>" loses its first and last character, giving section "Bus";
                // AddOrReplace means a repeated header starts that section over with an empty
                // list.
                if (ticketIdentifier.StartsWith("<")) 
                {
                    currentSection = ticketIdentifier.Substring(1, ticketIdentifier.Length - 2);
                    map.AddOrReplace(currentSection, new List<Ticket>());
                    continue;
                }
                 
 

                // Following identifiers go into the most recent section, e.g. "<A>", "x", "<B>",
                // "y" gives A holding x and B holding y when both match.
                Ticket filteredTicket = GetTicketFromWhiteList(ticketIdentifier);
                if (filteredTicket != null)
                {
                    map[currentSection].Add(filteredTicket);
                }
            }
            return map;
        }

        public Ticket GetTicketFromWhiteList(string ticketIdentifier)
        {
            // Matching uses the trimmed identifier against Uid or Key, and the first ticket in
            // _trip.Tickets that matches is returned.
            ticketIdentifier = ticketIdentifier.Trim();
            foreach (Ticket ticket in _trip.Tickets)
            {
                if (ticketIdentifier.Equals(ticket.Uid) || ticketIdentifier.Equals(ticket.Key))
                {
                    return ticket;
                }
            }
            return null;
        }


        public void TryToSyncTripTickets()
        {
            // Without a TicketingManager no sync happens and no wait dialog is shown.
            if (AppConfig.Instance.TicketingManager != null)
            {
                // Empty cancel callback: dismissing the dialog does not abort the sync;
                // OnProductsSynced or OnProductsSyncFailed hides it.
                ShowPleaseWait((sender) => {});
                AppConfig.Instance.TicketingManager.SyncAvailableProducts(_trip, OnProductsSynced, OnProductsSyncFailed);
            }
        }

        protected virtual void OnFilteredFaresRequestFinished(EventArgs e)
        {
            FilteredFaresRequestFinished?.Invoke(this, e);
        }

        public event EventHandler FilteredFaresRequestFinished;

        internal PartialTripTickets GetPartialTripTickets(Trip trip)
        {
            PartialTripTicketsBuilder builder = new PartialTripTicketsBuilder();
            // Top-level tickets with the artificial single ticket key are left out, while every
            // partial trip's tickets are added.
            builder.AddTickets(trip.Tickets.Where(t => !t.Key.Equals(TicketingCustomizer.ARTIFICIAL_SINGEL_TICKET_KEY)));
            foreach (PartialTrip partialTrip in trip.PartialTrips)
            {
                builder.AddTickets(partialTrip.Tickets);
            }
            return builder.Build();
        }

        public virtual void SendFilteredFaresRequest(Trip trip)
        {}

        private void OnProductsSynced(object sender, EventArgs e)
        {
            HidePleaseWait();

            // With no purchasable ticket, which includes an empty ticket list, the alert appears
            // only when the configuration hides non-purchasable tickets.
            if (!_trip.Tickets.Any(t => t.Purchasable))
            {
                if (!AppConfig.Instance.TicketListView_ShowNonPurchasableTickets)
                {
                    EvletroCommand showAlertDialog = new EvletroCommand(EvletroCommandAction.SHOW_ALERTDIALOG);
                    showAlertDialog.SetParameter(EvletroCommandParameter.MESSAGE, I18n.Get("NoPurchasableTickets"));

                    ControllerListener?.OnCommandTriggered(this, showAlertDialog);
                }
            }
        }

        private void OnProductsSyncFailed(object sender, EventArgs e)
        {
            HidePleaseWait();
        }

        public override void Pause()
        {}
        public override void Resume()
        {}
        public override void TearDown()
        {}
        public void OnAborted(HttpRequest request)
        {}
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {}
        public virtual void OnResponseReceived(HttpRequest request)
        {}
    }
}
