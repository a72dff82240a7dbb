/*
 * Sidebar menu entry opening DisruptionPage under the DISRUPTIONS key. It passes a function
 * returning AppConfig.Instance.Disruptions_Enabled as the third base argument and null as the
 * last.
 */
using Com.Evletro.Common.Util;
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class DisruptionsSidebarEntry : SidebarMenuEntry
    {
        public DisruptionsSidebarEntry() : base(SidebarMenuEntry.DISRUPTIONS, typeof(Com.Evletro.Companion.Template.Page.DisruptionPage),
        () =>
        {
            return AppConfig.Instance.Disruptions_Enabled;
        }, 
        null)
        {

        }
    }
}
