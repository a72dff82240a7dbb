/*
 * Registers a sidebar menu entry under the DRAGANDDROP key that opens DragAndDropPage. It passes
 * the base a lambda that reads AppConfig.Instance.Lines_Section_Enabled each time it is called,
 * and null as the last argument.
 */
using Com.Evletro.Common.Util;
using Evletro.Companion.Template.Page;

namespace Evletro.Companion.Template.Sidebar
{
    public class DragAndDropSidebarEntry : AppConfig.SidebarMenuEntry
    {
        public DragAndDropSidebarEntry() : base(
            AppConfig.SidebarMenuEntry.DRAGANDDROP,
            typeof(DragAndDropPage),
            () => { return AppConfig.Instance.Lines_Section_Enabled; },
            null)
        {

        }
    }
}
