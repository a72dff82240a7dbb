/*
 * Wraps the history view in a list cell with a destructive Delete context action and keeps the
 * inner view's binding context in step with the cell's.
 */
using Com.Evletro.Common.I18n;
using Evletro.Companion.Efa.Views.Lines;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Lines
{
	public class LinesViewCellHistory : ViewCell
    {
        public LinesViewCellHistory()
        {
            var deleteAction = new MenuItem
            {
                Text = I18n.Get("Delete"),
                IsDestructive = true
            };

            // The binding resolves against the cell's BindingContext, so each bound item must
            // expose DeleteCommand.
            deleteAction.SetBinding(MenuItem.CommandProperty, "DeleteCommand");

            ContextActions.Add(deleteAction);

            var linesHistoryView = LinesHistoryView.CreateInstance();
            // At construction this passes whatever context the cell holds; the real item arrives
            // later through OnBindingContextChanged.
            linesHistoryView.BindingContext = BindingContext;
            View = linesHistoryView;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            View.BindingContext = BindingContext;
        }

    }
}
