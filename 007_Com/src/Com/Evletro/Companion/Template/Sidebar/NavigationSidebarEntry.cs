/*
 * Sidebar menu entry opening NavigationStartPage under the NAVIGATION key, with null for both
 * remaining base constructor arguments.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class NavigationSidebarEntry : SidebarMenuEntry
    {
        public NavigationSidebarEntry() : base(SidebarMenuEntry.NAVIGATION, typeof(Com.Evletro.Companion.Template.Page.NavigationStartPage), null, null)
        {

        }
    }
}
