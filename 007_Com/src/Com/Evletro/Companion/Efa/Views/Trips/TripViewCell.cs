/*
 * List cell that wraps the view from TripView.CreateInstance and calls ForceUpdateSize whenever
 * that view raises SizeMightHaveChanged, so the row's size is updated.
 */
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripViewCell : ViewCell
    {
        public TripViewCell()
        {
            var view = TripView.CreateInstance();

            view.SizeMightHaveChanged += delegate(object sender, System.EventArgs args)
            {
                ForceUpdateSize();
            };

            View = view;
        }
    }
}
