/*
 * Sidebar menu entry opening MapDetailPage under the INTERACTIVEMAP key. Its bundle carries
 * "isInteractiveMap" set to "true", and the third base argument is null.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
namespace Com.Evletro.Companion.Template.Sidebar
{
    public class InteractiveMapSidebarEntry : SidebarMenuEntry
    {
        public InteractiveMapSidebarEntry() : base(SidebarMenuEntry.INTERACTIVEMAP, typeof(Com.Evletro.Companion.Template.Page.MapDetailPage),
        null,
        new EvletroBundle("isInteractiveMap", "true"))
        {
        }
    }
}
