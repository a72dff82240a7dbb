using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Push notifications on the started app: a line's notices are subscribed at the push server
    /// with the device's token; a cloud message naming a notice is shown and opens that notice, in
    /// the app or, while the app is in the background, from the tray.
    /// </summary>
    public class PushTests
    {
        [Fact]
        public void SubscribedLineIsListedAndAMessageOpensTheNoticeItNames()
        {
            string screen = RunHost("menu", "tap Sidebar_Disruption", "", "tap Title_PushNotificationPage", "tap NotificationPage_Add_New_Rule",
                "tap NotificationDetailPage_SelectLine", "type 2 62", "", "tap Klinikum", "", "tap SAVE", "", "",
                "push 9001 Haltestelle verlegt", "", "tap 1", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("row: 62 | 00:00 - 23:59", screen.Substring(screen.LastIndexOf("[NotificationPage]")));
            Assert.Contains("Haltestelle verlegt", screen);
            string notice = screen.Substring(screen.LastIndexOf("[DisruptionLineDetailPage]"));
            Assert.Contains("Straßenbahn 1", notice);
            Assert.Contains("Bauarbeiten am Altmarkt", notice);
        }

        [Fact]
        public void AMessageInTheBackgroundIsPostedAndItsTapOpensTheNotice()
        {
            string screen = RunHost("", "home", "", "push 9001 Haltestelle verlegt", "", "tap Haltestelle verlegt", "", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Contains("1  notification: ElbeZa: Haltestelle verlegt", screen);
            Assert.Contains("Bauarbeiten am Altmarkt", screen.Substring(screen.LastIndexOf("[DisruptionLineDetailPage]")));
        }
    }
}
