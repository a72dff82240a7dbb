/*
 * Content page with a navigation bar and transparent background; the bundle constructor runs the
 * parameterless setup first, then stores the bundle.
 */
using Com.Evletro.Common.Util.Basic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Page
{
    public class TicketPage : EvletroContentPage
    {
        public TicketPage()
        {
            _analyticsPageName = "TicketPage";

            NavigationPage.SetHasNavigationBar(this, true);
            BackgroundColor = Color.Transparent;
        }

        public TicketPage(EvletroBundle bundle = null) : this()
        {
            Bundle = bundle;
        }
    }
}
