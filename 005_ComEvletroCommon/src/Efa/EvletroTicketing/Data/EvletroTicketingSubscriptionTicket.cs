/*
 * Mutable data holder for one subscription, with its ID, customer, product, ticket, device and
 * status strings and nullable timestamps that stay null when not set.
 */
using System;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
	public class EvletroTicketingSubscriptionTicket
	{
		public string AboId { get; set; }
		public DateTime? CreateDatetime { get; set; }
		public DateTime? UpdateDatetime { get; set; }
		public string CustomerId { get; set; }
		public string ProductSku { get; set; }
		public string ProductName { get; set; }
		public DateTime? AboFrom { get; set; }
		public DateTime? AboUntil { get; set; }
		public string TicketId { get; set; }
		public string DeviceId { get; set; }
		public string Status { get; set; }
	}
}
