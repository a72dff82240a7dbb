/*
 * Wraps the view from ExternalTicketView.CreateInstance as the entire page content and sets the
 * page name used for analytics.
 */
using Com.Evletro.Common.Page;
using Evletro.Companion.Efa.Views.Tickets;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
    public class ExternalTicketPage : EvletroContentPage
    {
        public ExternalTicketPage() : base()
        {
            _analyticsPageName = "ExternalTicketPage";
			var ticketView = ExternalTicketView.CreateInstance();
			Content = ticketView;
        }
    }
}
