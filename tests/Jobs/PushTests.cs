using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// A cloud message naming a service notice reaches the started app: it is shown, and asked to
    /// show it, the app opens the notice it names.
    /// </summary>
    public class PushTests
    {
        [Fact]
        public void MessageShowsAndOpensTheNoticeItNames()
        {
            string screen = RunHost("", "push 9001 Haltestelle verlegt", "", "tap 1", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("Haltestelle verlegt", screen);
            string page = screen.Substring(screen.LastIndexOf("[DisruptionLineDetailPage]"));
            Assert.Contains("Straßenbahn 1", page);
            Assert.Contains("Bauarbeiten am Altmarkt", page);
        }
    }
}
