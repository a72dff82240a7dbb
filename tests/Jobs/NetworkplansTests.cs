using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// The network plans of the remote config on the started app: listed with their lines, a
    /// tapped plan is fetched and handed to a PDF viewer.
    /// </summary>
    public class NetworkplansTests
    {
        [Fact]
        public void PlanIsListedAndOpensAsPdf()
        {
            string screen = RunHost("menu", "tap Sidebar_NetPlans", "", "", "tap Liniennetz", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("row: Liniennetz Elbstadt | Straßenbahn 1, Bus 62", screen);
            Assert.Matches(@"\[opens in another app: android.intent.action.VIEW \S+netplan.pdf application/pdf\]", screen);
        }
    }
}
