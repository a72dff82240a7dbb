/*
 * Sidebar entry for the ticket shop page that passes no condition and forwards an optional bundle,
 * null by default.
 */
using Com.Evletro.Common.Page;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;

namespace Com.Evletro.Companion.Template.Sidebar
{
    public class TicketingExternalSidebarEntry : SidebarMenuEntry
    {
        public TicketingExternalSidebarEntry(EvletroBundle bundle=null) : base(SidebarMenuEntry.TICKETSHOP, typeof(TicketPage), null, bundle)
        {

        }
    }
}
