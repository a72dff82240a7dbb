/*
 * Adds ticketing product data to a ticket extension, and its copy hands the same product data to a
 * new instance.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;

namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    public class EvletroTicketExtension: TicketExtension
    {

        public EvletroTicketingProductData ProductData { get; set; }

        public override TicketExtension Copy()
        {
            return new EvletroTicketExtension{ ProductData=this.ProductData };
        }
    }
}
