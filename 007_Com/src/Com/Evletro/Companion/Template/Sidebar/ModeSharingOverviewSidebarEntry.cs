/*
 * Sidebar menu entry opening ModeSharingOverviewPage under the MODE_SHARING_OVERVIEW key, with
 * null for both remaining base constructor arguments.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class ModeSharingOverviewSidebarEntry : SidebarMenuEntry
    {
        public ModeSharingOverviewSidebarEntry() : base(SidebarMenuEntry.MODE_SHARING_OVERVIEW, typeof(Com.Evletro.Companion.Template.Page.ModeSharingOverviewPage), null, null)
        {

        }
    }
}
