using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Evletro.Companion.Template.Page;

namespace Com.Evletro.Companion.Template.Sidebar
{
    public class ParkingSidebarEntry : SidebarMenuEntry
    {
        /// <summary>
        /// ParkingPage resolves from the Evletro.Companion.Template.Page namespace, not the
        /// Com.Evletro one.
        /// </summary>
        public ParkingSidebarEntry() : base(SidebarMenuEntry.PARKING, typeof(ParkingPage))
        {
            var EvletroBundle = new EvletroBundle();
        }
    }
}
