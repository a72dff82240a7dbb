/*
 * Hands ticket purchase to another app through a deep link. SyncAvailableProducts must run first:
 * it builds one extension from the trip's tariff zones and first and last stops, marks tickets
 * purchasable by key against the optional whitelist, and attaches that shared extension.
 * ShowProduct then reads the extension back from the ticket, builds a purchaseticket URI with the
 * app scheme given to the constructor, and opens it with Device.OpenUri.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Ticketing.EOSUptradeApp2App
{
    /// <summary>
    /// Ticketing class for eos uptrade ticketing.
    /// </summary>
    public class EOSUptradeApp2AppTicketingManager : ITicketingManager
    {
        private string _appUriToCall;
        /// <summary>
        /// Null means no filtering, so every ticket of a synced trip becomes purchasable.
        /// </summary>
        private List<string> _ticketNameWhiteList;

        public EOSUptradeApp2AppTicketingManager(string appUriToCall, List<string> ticketNameWhiteList = null)
        {
            _appUriToCall = appUriToCall;
            _ticketNameWhiteList = ticketNameWhiteList;
        }

        public bool ShowProduct(Ticket ticket, Trip trip = null)
        {
            // A ticket without this extension fails here: a null extension gives null and then a
            // NullReferenceException on Zones below, any other extension type an
            // InvalidCastException.
            EOSUptradeApp2AppTicketExtension extension = (EOSUptradeApp2AppTicketExtension)ticket.TicketExtension;
            StringBuilder builder = new StringBuilder(_appUriToCall);
            builder.Append("://purchaseticket?");
            builder.Append("uniqueID=");
            builder.Append(ticket.Uid);
            

            if (ticket.Category != null && !"".Equals(ticket.Category))
            {
                builder.Append("&category=");
                builder.Append(ticket.Category);
            }

            if (extension.Zones != null)
            {
                builder.Append("&zones=");
                for (int i = 0; i < extension.Zones.Count; i++)
                {
                    if (i > 0)
                    {
                        builder.Append(":");
                    }
                    builder.Append(extension.Zones[i]);
                }
            }

            if (extension.Origin != null)
            {
                builder.Append("&origin=");
                // Stops are sent as id:name:place, with name and place passed through
                // URLEncoder.EncodeUTF_8 and the id appended as is.
                builder.Append(extension.Origin.Id);
                builder.Append(":");
                builder.Append(URLEncoder.EncodeUTF_8(extension.Origin.Name));
                builder.Append(":");
                builder.Append(URLEncoder.EncodeUTF_8(extension.Origin.PlaceName));
            }

            if (extension.Destination != null)
            {
                builder.Append("&destination=");
                builder.Append(extension.Destination.Id);
                builder.Append(":");
                builder.Append(URLEncoder.EncodeUTF_8(extension.Destination.Name));
                builder.Append(":");
                builder.Append(URLEncoder.EncodeUTF_8(extension.Destination.PlaceName));
            }

            EvletroLogger.v("Opening other app with uri: " + builder.ToString());

            Device.OpenUri(new System.Uri(builder.ToString()));

            // Returns true on every path that reaches this line.
            return true;
        }

        public void ShowProductList()
        {

        }

        public void SyncAvailableProducts(Trip trip, EventHandler OnProductsSynced = null, EventHandler OnProductsSyncFailed = null)
        {
            EOSUptradeApp2AppTicketExtension extension = new EOSUptradeApp2AppTicketExtension();

            // Zones stays null for a trip without tariff zones, so ShowProduct leaves out the
            // zones parameter.
            if (trip.TariffZones.Count > 0)
            {
                List<string> zones = new List<string>();
                foreach (string tariffZone in trip.TariffZones)
                {
                    string zone = tariffZone;
                    // Keeps only the part before the first slash, so "110/2" becomes "110".
                    if (zone.Contains("/"))
                    {
                        zone = tariffZone.Substring(0, tariffZone.IndexOf("/"));
                    }
                    zones.Add(zone);
                }
                extension.Zones = zones;
            }

            extension.Origin = trip.FirstPublicTransportStop;
            extension.Destination = trip.LastDestinationStop;

            foreach (Ticket ticket in trip.Tickets)
            {
                if (_ticketNameWhiteList == null || _ticketNameWhiteList.Contains(ticket.Key))
                {
                    ticket.Purchasable = true;
                    // All whitelisted tickets of the trip share this one extension instance.
                    ticket.TicketExtension = extension;
                }
                else
                {
                    // A ticket that is not whitelisted keeps whatever TicketExtension it had
                    // before.
                    ticket.Purchasable = false;
                }
            }

            OnProductsSynced?.Invoke(this, new EventArgs());
        }

        private class EOSUptradeApp2AppTicketExtension : TicketExtension
        {
            public List<string> Zones { get; set; }

            public Odv Origin { get; set; }

            public Odv Destination { get; set; }

            /// <summary>
            /// Copies references, so the copy shares the same Zones list with the original.
            /// </summary>
            public override TicketExtension Copy()
            {
                return new EOSUptradeApp2AppTicketExtension
                {
                    Zones = Zones,
                    Origin = Origin,
                    Destination = Destination
                };
            }
        }
    }
}
