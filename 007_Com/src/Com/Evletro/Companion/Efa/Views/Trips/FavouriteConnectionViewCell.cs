namespace Com.Evletro.Companion.Efa.Views.Trips
{
    using System;
    using Com.Evletro.Common.Efa.Basic;
    using Com.Evletro.Common.I18n;
    using Xamarin.Forms;

    /// <summary>
    /// favourite connection view cell
    /// </summary>
    public class FavouriteConnectionViewCell : ViewCell
    {
        /// <summary>
        /// The root grid
        /// </summary>
        protected Grid _rootGrid;

        /// <summary>
        /// The template type
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(FavouriteConnectionViewCell);

        /// <summary>
        /// Initializes a new instance of the <see cref="FavouriteConnectionViewCell"/> class.
        /// </summary>
        public FavouriteConnectionViewCell()
        {
            // The cell's content comes from the view's own factory, so replacing that view type
            // changes every favourite row.
            var customView = global::Evletro.Companion.Efa.Views.Trips.FavouriteConnectionView.CreateInstance();
            this.View = customView;

            // Context actions are added once per cell, on construction, not on each rebind.
            this.AddContextActions();
        }

        /// <summary>
        /// Creates the instance.
        /// </summary>
        /// <returns> a instance of the <see cref="FavouriteConnectionViewCell"/></returns>
        public static FavouriteConnectionViewCell CreateInstance()
        {
            // Builds whatever type TEMPLATE_TYPE currently holds. That type must derive from this
            // cell and have a public parameterless constructor, or the call throws.
            return (FavouriteConnectionViewCell)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// Adds the context actions.
        /// </summary>
        public void AddContextActions()
        {
            var renameAction = new MenuItem { Text = I18n.Get("Rename") };
            // Both commands bind by name against the cell's BindingContext, so the bound item must
            // expose RenameCommand and DeleteCommand.
            renameAction.SetBinding(MenuItem.CommandProperty, "RenameCommand");
            // IsDestructive gives this action the platform's destructive styling.
            var deleteAction = new MenuItem { Text = I18n.Get("Delete"), IsDestructive = true };
            deleteAction.SetBinding(MenuItem.CommandProperty, "DeleteCommand");

            this.ContextActions.Add(renameAction);
            this.ContextActions.Add(deleteAction);
        }
    }
}
