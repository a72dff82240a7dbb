/*
 * Sidebar entry pairing the PARKING key with ParkingPage; the last two base arguments are null.
 */
using static Com.Evletro.Common.Util.AppConfig;
using Com.Evletro.Common.Util.Basic;
using Evletro.Companion.Template.Page;

namespace Evletro.Companion.Template.Sidebar {
  public class ParkingSidebarEntry: SidebarMenuEntry {

    public ParkingSidebarEntry(): base(SidebarMenuEntry.PARKING, typeof (ParkingPage), null, null) {
      // The instance is not stored, so only what its constructor does has any effect.
      new EvletroBundle();
    }

  }
}
