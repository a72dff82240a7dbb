/*
 * Sidebar entry that opens ServerSelectionPage, resolved from the Evletro.Companion.Template.Page
 * namespace.
 */
using Evletro.Companion.Template.Page;
using static Com.Evletro.Common.Util.AppConfig;

namespace Com.Evletro.Companion.Template.Sidebar
{
    public class ServerSelectionSidebarEntry : SidebarMenuEntry
    {
        public ServerSelectionSidebarEntry() : base(SidebarMenuEntry.SERVERSELECTION, typeof(ServerSelectionPage))
        {

        }
    }
}
