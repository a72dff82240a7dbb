/*
 * Wraps an OdvView in a list cell and gives the view the cell's binding context each time it
 * changes, so the view's bindings follow the cell's item.
 */
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class OdvViewCell : ViewCell
    {
        public OdvViewCell()
        {
            var odvView = OdvView.CreateInstance();
            odvView.BindingContext = BindingContext;
            View = odvView;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            View.BindingContext = BindingContext;
        }
    }
}
