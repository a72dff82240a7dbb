/*
 * A subscription list cell built entirely from bindings. Its labels show the bound view model's
 * name, status, purchase time and validity texts. The visibility of the valid-until line, the
 * cancel button and the bottom separator follows the view model's flag properties, and the cancel
 * button runs its CancelSubscriptionCommand. The cell has no code-behind reaction to binding
 * changes, so every update arrives through these bindings. Each element gets an automation id with
 * a common prefix.
 */
using Com.Evletro.Common.Efa.EvletroTicketing.ViewModels;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views
{
    /// <summary>
    /// One subscription: name, state, purchase time and validity, with a button to cancel it
    /// while it is active. Bound to an EvletroTicketingSubscriptionViewModel.
    /// </summary>
    public class EvletroTicketingSubscriptionView : ViewCell
    {
        public static EvletroTicketingSubscriptionView CreateInstance()
        {
            return new EvletroTicketingSubscriptionView();
        }

        public EvletroTicketingSubscriptionView()
        {
            var layout = new StackLayout { Padding = new Thickness(15, 10), Spacing = 4 };

            // nameof keeps the binding paths in step with renamed view model properties; the path
            // is still resolved as a string at runtime.
            layout.Children.Add(Bound(new Label { FontAttributes = FontAttributes.Bold }, nameof(EvletroTicketingSubscriptionViewModel.TicketName), "TicketName"));
            layout.Children.Add(Bound(new Label(), nameof(EvletroTicketingSubscriptionViewModel.SubscriptionStatusText), "Status"));
            layout.Children.Add(Bound(new Label(), nameof(EvletroTicketingSubscriptionViewModel.PurchasedTime), "PurchasedTime"));
            layout.Children.Add(Bound(new Label(), nameof(EvletroTicketingSubscriptionViewModel.ValidFrom), "ValidFrom"));

            var validUntil = Bound(new Label(), nameof(EvletroTicketingSubscriptionViewModel.ValidUntil), "ValidUntil");
            // The same label has a second binding, so its text and its visibility update
            // independently.
            validUntil.SetBinding(VisualElement.IsVisibleProperty, nameof(EvletroTicketingSubscriptionViewModel.IsValidUntilVisible));
            layout.Children.Add(validUntil);

            var cancel = new Button { Text = I18n.I18n.Get("EvletroTicketing_CancelSubscription"), HorizontalOptions = LayoutOptions.Start }
                .SetAutomationProperties("EvletroTicketingSubscriptionView.Button.Cancel");
            // Through the command binding, the button's enabled state also follows the command's
            // CanExecute.
            cancel.SetBinding(Button.CommandProperty, nameof(EvletroTicketingSubscriptionViewModel.CancelSubscriptionCommand));
            cancel.SetBinding(VisualElement.IsVisibleProperty, nameof(EvletroTicketingSubscriptionViewModel.IsSubscriptionActive));
            layout.Children.Add(cancel);

            var separator = new BoxView { HeightRequest = 1, Color = Color.LightGray };
            // The separator sits outside the padded stack so that it spans the full cell width.
            separator.SetBinding(VisualElement.IsVisibleProperty, nameof(EvletroTicketingSubscriptionViewModel.IsSeparatorVisible));

            var outer = new StackLayout { Spacing = 0 };
            outer.Children.Add(layout);
            outer.Children.Add(separator);
            View = outer;
        }

        /// <summary>
        /// Binds the label's text to the given path, gives it an automation id built from name, and
        /// returns the label so it can be added inline.
        /// </summary>
        private static Label Bound(Label label, string path, string name)
        {
            label.SetBinding(Label.TextProperty, path);
            return label.SetAutomationProperties("EvletroTicketingSubscriptionView.Label." + name);
        }
    }
}
