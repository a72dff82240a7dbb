/*
 * Chooses one of three cell templates for each row of the ticketing order list and builds those
 * cells in code. Each cell binds its labels, visibility and tap command by property name to the
 * EvletroTicketingOrderViewModel that is the row's binding context, and nameof keeps those paths
 * in step with the property names. Rows that are not such a view model, or that have no view type,
 * fall back to the ticket cell.
 */
using Com.Evletro.Common.Efa.EvletroTicketing.ViewModels;
using Com.Evletro.Common.Efa.EvletroTicketing.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template
{
    /// <summary>
    /// Picks the cell of one row in the order list by the view model's ViewType: a segment
    /// header, a purchased ticket or the balance row.
    /// </summary>
    public class EvletroTicketingOrderTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Each template is made once per selector, so each kind of row always gets back the same
        /// DataTemplate instance rather than a new one per call.
        /// </summary>
        private readonly DataTemplate _headerTemplate = new DataTemplate(CreateHeaderCell);
        private readonly DataTemplate _orderTemplate = new DataTemplate(CreateOrderCell);
        private readonly DataTemplate _balanceTemplate = new DataTemplate(() => EvletroTicketingBalanceViewCell.CreateInstance());

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            switch ((item as EvletroTicketingOrderViewModel)?.ViewType)
            {
                case EvletroTicketingOrderViewType.HeaderView:
                    return _headerTemplate;
                case EvletroTicketingOrderViewType.BalanceView:
                    return _balanceTemplate;
                default:
                    return _orderTemplate;
            }
        }

        private static ViewCell CreateHeaderCell()
        {
            // The style keys must exist in the application resources, because the indexer throws
            // on a missing key; a value that is not a Style leaves the label unstyled.
            var title = new Label { Style = Application.Current.Resources["LabelMediumStyle"] as Style, FontAttributes = FontAttributes.Bold };
            title.SetBinding(Label.TextProperty, nameof(EvletroTicketingOrderViewModel.TranslatedSegmentName));

            var hint = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style };
            hint.SetBinding(Label.TextProperty, nameof(EvletroTicketingOrderViewModel.HintText));
            // The hint line collapses when IsHintTextVisible is false, which leaves only the
            // segment name.
            hint.SetBinding(VisualElement.IsVisibleProperty, nameof(EvletroTicketingOrderViewModel.IsHintTextVisible));

            return new ViewCell { View = new StackLayout { Padding = new Thickness(12, 16, 12, 4), Children = { title, hint } } };
        }

        private static ViewCell CreateOrderCell()
        {
            var name = new Label { Style = Application.Current.Resources["LabelMediumStyle"] as Style, FontAttributes = FontAttributes.Bold };
            name.SetBinding(Label.TextProperty, nameof(EvletroTicketingOrderViewModel.TicketName));

            // EndAndExpand makes the price take the leftover width of the row and sit at its right
            // edge, beside the name.
            var price = new Label { HorizontalOptions = LayoutOptions.EndAndExpand, Style = Application.Current.Resources["LabelMediumStyle"] as Style };
            price.SetBinding(Label.TextProperty, nameof(EvletroTicketingOrderViewModel.PriceText));

            var validFrom = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style };
            validFrom.SetBinding(Label.TextProperty, nameof(EvletroTicketingOrderViewModel.ValidFrom));

            var validUntil = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style };
            validUntil.SetBinding(Label.TextProperty, nameof(EvletroTicketingOrderViewModel.ValidUntil));

            var purchased = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style };
            purchased.SetBinding(Label.TextProperty, nameof(EvletroTicketingOrderViewModel.PurchasedTime));

            // The spinner always runs, and only its bound visibility decides whether a download
            // shows.
            var progress = new ActivityIndicator { IsRunning = true, HorizontalOptions = LayoutOptions.Start };
            progress.SetBinding(VisualElement.IsVisibleProperty, nameof(EvletroTicketingOrderViewModel.IsDownloadProgressVisible));

            var separator = new BoxView { HeightRequest = 1, BackgroundColor = Color.LightGray };
            separator.SetBinding(VisualElement.IsVisibleProperty, nameof(EvletroTicketingOrderViewModel.IsSeparatorVisible));

            var layout = new StackLayout
            {
                Padding = new Thickness(12, 8),
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { name, price } },
                    validFrom, validUntil, purchased, progress, separator
                }
            };

            // The tap command is bound on the whole layout, so a tap anywhere in the cell runs the
            // row's ViewClickCommand.
            var tapRecognizer = new TapGestureRecognizer();
            tapRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(EvletroTicketingOrderViewModel.ViewClickCommand));
            layout.GestureRecognizers.Add(tapRecognizer);

            return new ViewCell { View = layout };
        }
    }
}
