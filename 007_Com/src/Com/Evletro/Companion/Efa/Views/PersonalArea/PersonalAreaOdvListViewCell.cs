/*
 * Wraps the view returned by PersonalAreaOdvView.CreateInstance in a list cell and keeps that
 * view's BindingContext in step with the cell's. It also adds a destructive Delete context action.
 */
using Xamarin.Forms;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Efa.Views.PersonalArea
{
    public class PersonalAreaOdvListViewCell : ViewCell
    {
        public PersonalAreaOdvListViewCell()
        {
            var cell = global::Evletro.Companion.Efa.Views.PersonalArea.PersonalAreaOdvView.CreateInstance();
            // The cell's BindingContext is normally still unset here, so OnBindingContextChanged
            // does the real propagation when the list assigns an item.
            cell.BindingContext = BindingContext;
            AddContextAction();
            View = cell;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            View.BindingContext = BindingContext;
        }

        public void AddContextAction()
        {
            var menuItem = new MenuItem
            {
                Text = I18n.Get("Delete"),
                IsDestructive = true,
            };
            menuItem.AutomationId = "PersonalAreaOdvView.ConextMenu.Delete";
            // The command is resolved by the path "DeleteCommand" on the menu item's binding
            // context, not set directly.
            menuItem.SetBinding(MenuItem.CommandProperty, "DeleteCommand");
            ContextActions.Add(menuItem);
        }
    }
}
