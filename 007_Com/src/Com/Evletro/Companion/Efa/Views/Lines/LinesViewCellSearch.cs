/*
 * Wraps the search view in a list cell and forwards each new binding context of the cell to it.
 */
using Evletro.Companion.Efa.Views.Lines;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Lines
{
	public class LinesViewCellSearch : ViewCell
    {
        public LinesViewCellSearch()
        {
            var linesSearchView = LinesSearchView.CreateInstance();
            linesSearchView.BindingContext = BindingContext;
            View = linesSearchView;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            View.BindingContext = BindingContext;
        }
    }
}
