/*
 * Wraps the network plan view in a list cell, forwards the cell's binding context to it and adds a
 * destructive Delete context action bound to DeleteCommand.
 */
using Xamarin.Forms;
using Evletro.Companion.Efa.Views.Networkplans;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Efa.Views.Networkplans
{
    public class NetworkplansViewCell : ViewCell
    {
        /// <summary>
        /// Serializes calls to UpdateContextActions.
        /// </summary>
        readonly object _lock = new object();

        public NetworkplansViewCell()
        {
            var networkPlansView = NetworkPlansView.CreateInstance();
            networkPlansView.BindingContext = BindingContext;
            View = networkPlansView;
            UpdateContextActions();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            View.BindingContext = BindingContext;
        }

        /// <summary>
        /// Each call adds one more Delete item rather than replacing existing ones; the constructor
        /// calls it once.
        /// </summary>
        public void UpdateContextActions()
        {
            lock (_lock)
            {
                MenuItem deleteItem = new MenuItem
                {
                    Text = I18n.Get("Delete"),
                    IsDestructive = true
                };
                deleteItem.SetBinding(MenuItem.CommandProperty, "DeleteCommand");
                ContextActions.Add(deleteItem);
            }

        }
    }
}
