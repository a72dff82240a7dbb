using Xunit;
using static Tests.Start.StartTests;

namespace Tests.Jobs
{
    /// <summary>
    /// Signing in to the profile on the started app: the bookings page's login opens the login
    /// server's page in a web view, whose code the app trades for a token, with which it reads the
    /// profile; signing out forgets it.
    /// </summary>
    public class LoginTests
    {
        [Fact]
        public void SignInGetsATokenThatReadsTheProfile()
        {
            string screen = RunHost("menu", "tap Sidebar_BookingOnDemand", "", "tap BOOKINGONDEMAND_LOGIN", "",
                "tap link: Anmelden", "", "", "tap BookingOnDemand_Tab_Profile", "", "tap BookingOnDemand_Logout", "", "quit");

            Assert.DoesNotContain("[crash]", screen);
            Assert.Matches("user\\d+@example.org", screen.Substring(screen.IndexOf("[BookingOnDemandLoginOAuthPage]")));
            Assert.Contains("BOOKINGONDEMAND_LOGIN", screen.Substring(screen.LastIndexOf("[BookingOnDemandPage]")));
        }
    }
}
