/*
 * Sidebar menu entry opening EvletroTicketingPage under the TICKETSHOP key, with null for both
 * remaining base constructor arguments.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class EvletroTicketingSidebarEntry : SidebarMenuEntry
    {
        public EvletroTicketingSidebarEntry() : base(SidebarMenuEntry.TICKETSHOP, typeof(Com.Evletro.Companion.Template.Page.EvletroTicketingPage), null, null)
        {

        }
    }
}
