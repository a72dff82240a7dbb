/*
 * Holds an MCReportOccupancyViewModel for reporting occupancy on either a trip event or a
 * departure. The constructor used decides which one, sets that property and leaves the other null.
 * The lifecycle overrides do nothing.
 */
using Com.Evletro.Common.Page;
using Evletro.Companion.ViewModels.MobileCommunity;
using Com.Evletro.Common.Efa.Basic;

namespace Evletro.Companion.Controller.Page
{
    public class MCReportOccupancyPageController : PageController
    {
        public MCReportOccupancyViewModel ReportOccupancyViewModel { get; set; }

        public TripEvent TripEvent { get; set; }

        public Departure Departure { get; set; }


        public MCReportOccupancyPageController(TripEvent tripEvent)
        {
            TripEvent = tripEvent;
            ReportOccupancyViewModel = new MCReportOccupancyViewModel(TripEvent);
        }

        public MCReportOccupancyPageController(Departure departure)
        {
            Departure = departure;
            ReportOccupancyViewModel = new MCReportOccupancyViewModel(Departure);
        }

        public override void Resume() { }

        public override void Pause() { }

        public override void TearDown() { }
    }
}
