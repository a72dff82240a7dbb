/*
 * Picks a cell template for each list item: HistoryTemplate when the item's TemplateMode equals
 * the history constant, SearchTemplate otherwise, and null for a null item.
 */
using System;
using Com.Evletro.Companion.ViewModels.Lines;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Lines
{
    class LinesTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HistoryTemplate { get; set; }
        public DataTemplate SearchTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item != null)
            {
                // The cast assumes every non-null item is a FavouriteLineViewModel; any other type
                // throws InvalidCastException.
                if (((FavouriteLineViewModel)item).TemplateMode.Equals(FavouriteLineViewModel.TEMPLATEHISTORY))
                {
                    return HistoryTemplate;
                }
                else
                {
                    return SearchTemplate;
                }
            }
            else return null;
        }
    }
}
