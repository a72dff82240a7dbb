/*
 * Sidebar entry for the network plans page that passes the base a condition that always returns
 * true.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Companion.Template.Page;

namespace Com.Evletro.Companion.Template.Sidebar
{
    public class NetworkplansSidebarEntry : SidebarMenuEntry
    {
        public NetworkplansSidebarEntry() : base(SidebarMenuEntry.NETWORKPLANS, typeof(NetworkplansPage), () => { return true; })
        {

        }
    }
}
