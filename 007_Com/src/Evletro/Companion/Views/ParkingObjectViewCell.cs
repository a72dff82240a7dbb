using Xamarin.Forms;

namespace Evletro.Companion.Views
{
    /// <summary>
    /// List cell that hosts a ParkingObjectView and passes its binding context on.
    /// </summary>
    public class ParkingObjectViewCell : ViewCell
    {
        public ParkingObjectViewCell()
        {
            View = ParkingObjectView.CreateInstance();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            View.BindingContext = BindingContext;
        }
    }
}
