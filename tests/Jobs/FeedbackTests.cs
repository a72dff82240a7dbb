using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Feedback, from the side menu or a link, leaves the app as a mail to the recipient the remote config names for its category;
    /// the device shows the mail it is handed as a line.
    /// </summary>
    public class FeedbackTests
    {
        [Fact]
        public void FeedbackIsSentAsAMailToTheRecipientOfItsCategory()
        {
            string screen = RunHost("menu", "tap Sidebar_Feedback", "", "type 4 Der Bus 62 kam zu spaet.", "type 5 anna@", "tap Feedback_Send", "",
                "type 5 anna@example.org", "tap Feedback_Send", "", "open elbeza://feedback", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string invalid = screen.Substring(0, screen.IndexOf("> type 5 anna@example.org"));
            Assert.Contains("Feedback_NoValidEmail", invalid.Substring(invalid.LastIndexOf("[FeedbackPage]")));
            Assert.DoesNotContain("[opens in another app", invalid);
            Assert.Contains("[FeedbackPage]", screen.Substring(screen.LastIndexOf("> open elbeza://feedback")));
            Assert.Matches(@"\[opens in another app: android.intent.action.SEND text/plain email: fahrplan@elbstadt-verkehr.example subject: .*Feedback_Category.* / Fahrplan und Haltestellen / .*anna@example.org.* / Der Bus 62 kam zu spaet\.", screen);
        }

        [Fact]
        public void APositionSwitchedOffAgainIsLeftOutOfTheMail()
        {
            string screen = RunHost("location 51.05 13.7378", "menu", "tap Sidebar_Feedback", "", "tap 8", "", "", "tap 8", "",
                "type 4 Der Bus 62 kam zu spaet.", "type 5 anna@example.org", "tap Feedback_Send", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            string mail = screen.Substring(screen.IndexOf("[opens in another app"));
            Assert.Contains("Der Bus 62 kam zu spaet.", mail);
            Assert.DoesNotContain("Feedback_EmailContent_Position", mail);
        }
    }
}
