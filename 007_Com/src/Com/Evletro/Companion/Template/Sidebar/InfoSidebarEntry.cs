/*
 * Sidebar menu entry opening InfoPage under the INFO key, with null passed for both remaining base
 * constructor arguments.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class InfoSidebarEntry : SidebarMenuEntry
    {
        public InfoSidebarEntry() : base(SidebarMenuEntry.INFO, typeof(Com.Evletro.Companion.Template.Page.InfoPage),
        null,
        
        null)
        {

        }
    }
}
