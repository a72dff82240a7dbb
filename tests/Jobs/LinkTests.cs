using System.Linq;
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
            // The running app takes each link, in front and from the background, with no new start
            // (from the second start on, the rating question would come up).
            string screen = RunHost(new[] { "open elbeza://networkplans", "", "", "home", "open elbeza://personalAreaManagement" }
                .Concat(Enumerable.Repeat("", 12)).Append("quit").ToArray());

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("row: Liniennetz Elbstadt", screen.Substring(screen.LastIndexOf("[NetworkplansPage]")));
            Assert.Contains("[PersonalAreaManagementPage]", screen.Substring(screen.LastIndexOf("> open")));
            Assert.DoesNotContain("AppRating_Title", screen);
        }

        [Fact]
        public void ImprintLinksLeaveTheWebView()
        {
            // A mail or phone link hides the imprint until the page shows again, as when the app
            // comes back from the background.
            string screen = RunHost("open elbeza://info", "", "tap https://www.elbstadt-verkehr.example/", "", "tap kundenservice@elbstadt-verkehr.example", "",
                "home", "app", "tap +49351100100", "open elbeza://info", "", "tap Linien in der App", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("[opens in another app: android.intent.action.VIEW https://www.elbstadt-verkehr.example/]", screen);
            Assert.Contains("[opens in another app: android.intent.action.VIEW mailto:kundenservice@elbstadt-verkehr.example]", screen);
            Assert.Contains("[opens in another app: android.intent.action.VIEW tel:+49351100100]", screen);
            Assert.Contains("[LinesPage]", screen.Substring(screen.LastIndexOf("> tap Linien in der App")));
        }
    }
}
