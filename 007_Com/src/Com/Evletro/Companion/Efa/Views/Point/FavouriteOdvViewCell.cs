/*
 * Wraps a FavoriteOdvView in a list cell, adds Rename and Delete context actions bound to
 * RenameCommand and DeleteCommand, and forwards every binding-context change to the wrapped view.
 */
using Com.Evletro.Common.I18n;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class FavouriteOdvViewCell : ViewCell
    {
        public FavouriteOdvViewCell()
        {
            InitLayout();
            AddContextActions();
        }

        public void AddContextActions()
        {
            // Both actions bind their commands by name on the cell's binding context; Delete is
            // flagged destructive so the platform can style it accordingly.
            var oRenameAction = new MenuItem() { Text = I18n.Get("Rename") };
            oRenameAction.SetBinding(MenuItem.CommandProperty, "RenameCommand");
            var oDeleteAction = new MenuItem() { Text = I18n.Get("Delete"), IsDestructive = true };
            oDeleteAction.SetBinding(MenuItem.CommandProperty, "DeleteCommand");
            ContextActions.Add(oRenameAction);
            ContextActions.Add(oDeleteAction);
        }

        protected void InitLayout()
        {
            // The view is created through CreateInstance, so a type swapped into
            // FavoriteOdvView.TEMPLATE_TYPE is used here too.
            var oView = FavoriteOdvView.CreateInstance();
            oView.BindingContext = this.BindingContext;
            View = oView;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Pushes the new context down explicitly, so the inner view's bindings follow the
            // cell's current item.
            View.BindingContext = this.BindingContext;
        }
    }
}
