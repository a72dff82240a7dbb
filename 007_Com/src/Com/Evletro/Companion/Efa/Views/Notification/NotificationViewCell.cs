/*
 * Wraps a NotificationView in a list cell, forwards the cell's binding context to it and adds a
 * destructive Delete context action.
 */
using Xamarin.Forms;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Efa.Views.Notification
{
    public class NotificationViewCell : ViewCell
    {
        public NotificationViewCell()
        {
            var view = new NotificationView();
            view.BindingContext = this.BindingContext;
            this.View = view;
            // AddContextActions adds another Delete item on each call; the constructor calls it
            // once.
            AddContextActions();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            View.BindingContext = this.BindingContext;
        }

        public void AddContextActions()
        {
            var deleteAction = new MenuItem
            {
                Text = I18n.Get("Delete"),
                IsDestructive = true
            };

            // Resolves against the cell's binding context, so the bound notification must expose
            // DeleteCommand.
            deleteAction.SetBinding(MenuItem.CommandProperty, "DeleteCommand");

            ContextActions.Add(deleteAction);
        }
    }
}
