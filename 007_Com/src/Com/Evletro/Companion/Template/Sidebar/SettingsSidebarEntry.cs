/*
 * Sidebar entry that opens SettingsPage, with only the key and page type given to the base.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Companion.Template.Page;

namespace Com.Evletro.Companion.Template.Sidebar
{
    public class SettingsSidebarEntry : SidebarMenuEntry
    {
        public SettingsSidebarEntry() : base(SidebarMenuEntry.SETTINGS, typeof(SettingsPage))
        {

        }
    }
}
