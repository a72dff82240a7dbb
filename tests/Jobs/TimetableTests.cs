using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// The timetable PDF on the started app: the RB 30's at Hauptbahnhof from a departure's
    /// details and the 62's at Klinikum from a trip's stop menu are each downloaded and handed on
    /// as a PDF.
    /// </summary>
    public class TimetableTests
    {
        [Fact]
        public void TimetablesOfADepartureAndOfATripsLineOpenAsPdf()
        {
            string screen = RunHost("tap DeparturePoint_Input_Hint", "type 1 Hauptbahnhof", "", "tap row: Hauptbahnhof", "", "",
                "tap | RB 30 |", "", "tap OdvDetailOption_timetable", "", "", "menu", "tap Sidebar_Trips", "tap Origin_Input_Hint",
                "type 1 Klinikum", "", "tap row: Klinikum", "tap Destination_Input_Hint", "type 1 Messe", "", "tap row: Messe", "", "",
                "tap | 62 |", "", "tap Klinikum, Elbstadt", "tap TripDetail_ActionSheetEntry_TimeTableDownload", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Matches("\\[opens in another app: android.intent.action.VIEW content://\\S+/temp/ttb/ebz_30030_\\S*1000001\\.pdf application/pdf\\]", screen);
            Assert.Matches("\\[opens in another app: android.intent.action.VIEW content://\\S+/temp/ttb/ebz_12062_\\S*1000007\\.pdf application/pdf\\]", screen);
        }
    }
}
