/*
 * List cell that hosts the header from TripViewAlternativesHeaderView.CreateInstance, so it
 * follows that class's TEMPLATE_TYPE.
 */
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripViewAlternativesHeaderViewCell : ViewCell
    {
        public TripViewAlternativesHeaderViewCell()
        {
            var view = TripViewAlternativesHeaderView.CreateInstance();
            View = view;
        }
    }
}
