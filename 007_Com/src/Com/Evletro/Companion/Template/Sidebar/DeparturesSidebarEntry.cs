/*
 * Sidebar menu entry opening DeparturePage under the DEPARTURES key, with null for both remaining
 * base constructor arguments.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class DeparturesSidebarEntry : SidebarMenuEntry
    {
        public DeparturesSidebarEntry() : base(SidebarMenuEntry.DEPARTURES, typeof(Com.Evletro.Companion.Template.Page.DeparturePage), null, null)
        {

        }
    }
}
