/*
 * A stack built once in the constructor from products grouped by category. Categories are laid out
 * in the sorted dictionary's key order, each with a bold heading followed by a row for every
 * product marked visible in the product list. A row shows the name and, when present, the short
 * description in small type, sits above a thin separator, and raises OnProductClicked with its
 * product when tapped. Nothing rebuilds the stack later, so a changed product set needs a new
 * instance.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.Products
{
    /// <summary>
    /// The products of the shop grouped by category: a heading per category, then one row per
    /// visible product with its name and short description; tapping a row raises
    /// OnProductClicked with the product.
    /// </summary>
    public class EvletroTicketingProductListLayout : StackLayout
    {
        public event EventHandler<EvletroTicketingParentProduct> OnProductClicked;

        public EvletroTicketingProductListLayout(SortedDictionary<EvletroTicketingProductCategory, List<EvletroTicketingParentProduct>> productsByCategory)
        {
            Spacing = 0;
            // SortedDictionary enumerates by its key comparer, so the category order depends on
            // how categories compare.
            foreach (KeyValuePair<EvletroTicketingProductCategory, List<EvletroTicketingParentProduct>> category in productsByCategory)
            {
                // The heading is added before any product is checked, so a category whose products
                // are all hidden still shows its heading.
                Children.Add(new Label
                {
                    Text = category.Key.Name,
                    FontAttributes = FontAttributes.Bold,
                    Margin = new Thickness(15, 15, 15, 5)
                }.SetAutomationProperties("EvletroTicketingProductListLayout.Label.Category", category.Key.AccessibilityText));

                foreach (EvletroTicketingParentProduct product in category.Value)
                {
                    if (!product.IsVisibleInProductList)
                    {
                        continue;
                    }
                    Children.Add(CreateRow(product));
                }
            }
        }

        private View CreateRow(EvletroTicketingParentProduct product)
        {
            var row = new StackLayout { Padding = new Thickness(15, 10), Spacing = 2 };
            row.Children.Add(new Label { Text = product.Name });
            if (!string.IsNullOrEmpty(product.ShortDescription))
            {
                row.Children.Add(new Label { Text = product.ShortDescription, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) });
            }
            row.SetAutomationProperties("EvletroTicketingProductListLayout.Row." + product.SKU, product.Name);
            var tap = new TapGestureRecognizer();
            // Each row's handler captures its own product, so a tap reports the product of that
            // row.
            tap.Tapped += (sender, e) => OnProductClicked?.Invoke(this, product);
            row.GestureRecognizers.Add(tap);

            // The wrapper keeps the separator outside the padded, tappable row.
            var wrapper = new StackLayout { Spacing = 0 };
            wrapper.Children.Add(row);
            wrapper.Children.Add(new BoxView { HeightRequest = 1, Color = Color.LightGray });
            return wrapper;
        }
    }
}
