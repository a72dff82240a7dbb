using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// A link of the app opened elsewhere goes through the startup activity to the running app,
    /// which opens the page the link names.
    /// </summary>
    public class LinkTests
    {
        [Fact]
        public void LinkOpensItsPage()
        {
            string screen = RunHost("open elbeza://networkplans", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("row: Liniennetz Elbstadt", screen.Substring(screen.LastIndexOf("[NetworkplansPage]")));
        }
    }
}
