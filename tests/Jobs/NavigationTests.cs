using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Guidance on the started app: from where the device stands to a stop picked by name, the
    /// navigation plans a trip and, once started, shows its legs and the time left.
    /// </summary>
    public class NavigationTests
    {
        [Fact]
        public void GuidesFromTheDevicesPlaceToAPickedStop()
        {
            string screen = RunHost("location 51.0406 13.7321", "menu", "tap Sidebar_Navigation", "", "tap Destination_Input_Hint",
                "type 1 Albert", "", "tap Albertplatz", "", "tap Navigation_GuideMe", "", "", "tap Navigation_StartNavigationNow", "",
                "tap Navigation_Details", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string guidance = screen.Substring(screen.LastIndexOf("[NavigationDetailPage]"));
            Assert.Contains("Nähe Hauptbahnhof", screen);
            Assert.Contains("Albertplatz, Elbstadt", guidance);
            Assert.Matches("\\d+ min", guidance);
            Assert.DoesNotContain("Navigation_StartNavigationNow", guidance);
        }
    }
}
