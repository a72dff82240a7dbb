/*
 * List cell that hosts the header from TripViewPTHeaderView.CreateInstance, so it follows that
 * class's TEMPLATE_TYPE.
 */
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripViewPTHeaderViewCell : ViewCell
    {
        public TripViewPTHeaderViewCell()
        {
            var view = TripViewPTHeaderView.CreateInstance();
            View = view;
        }
    }
}
