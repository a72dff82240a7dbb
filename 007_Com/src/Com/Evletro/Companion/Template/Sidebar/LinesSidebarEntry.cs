/*
 * Sidebar menu entry opening LinesPage under the LINES key. It passes a function returning
 * AppConfig.Instance.Lines_Section_Enabled as the third base argument.
 */
using Com.Evletro.Common.Util;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class LinesSidebarEntry : SidebarMenuEntry
    {
        public LinesSidebarEntry() : base(SidebarMenuEntry.LINES, typeof(Com.Evletro.Companion.Template.Page.LinesPage), () =>
        {
            return AppConfig.Instance.Lines_Section_Enabled;
        }, null)
        {

        }
    }
}
