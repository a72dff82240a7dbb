/*
 * Sidebar entry that opens TripPage, with only the key and page type given to the base.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Companion.Template.Page;

namespace Com.Evletro.Companion.Template.Sidebar
{
    public class TripsSidebarEntry : SidebarMenuEntry
    {
        public TripsSidebarEntry() : base(SidebarMenuEntry.TRIPS, typeof(TripPage))
        {

        }
    }
}
