/*
 * Wraps a summary view built by its factory as the view of a list cell.
 */
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingHistoricRentalSummaryViewCell : ViewCell
    {
        public SharingHistoricRentalSummaryViewCell()
        {
            var view = SharingHistoricRentalSummaryView.CreateInstance();
            View = view;
        }
    }
}
