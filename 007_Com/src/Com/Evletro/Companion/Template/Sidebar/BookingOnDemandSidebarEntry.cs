/*
 * Sidebar menu entry that opens BookingOnDemandPage under the AST_BOOKING key, with null for both
 * remaining base arguments.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class BookingOnDemandSidebarEntry : SidebarMenuEntry
    {
        public BookingOnDemandSidebarEntry() : base(SidebarMenuEntry.AST_BOOKING, typeof(Com.Evletro.Companion.Template.Page.BookingOnDemandPage), null, null)
        {

        }
        
    }
}
