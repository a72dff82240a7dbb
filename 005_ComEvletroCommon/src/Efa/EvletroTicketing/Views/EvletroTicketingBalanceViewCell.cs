/*
 * A list cell that rebuilds its credit rows each time its binding context changes. The bold title
 * and the bottom separator are built once, and only the row stack between them is cleared and
 * refilled from the credits of the bound order view model's balance. Each row pairs a translated
 * credit name with its amount, and tapping it sends the credit's key to the view model's
 * BalanceClickCommand. Any other binding context leaves no rows.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.ViewModels;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views
{
    /// <summary>
    /// The user's credit balance: one row per credit ("name: amount"); tapping a row runs the
    /// view model's BalanceClickCommand with the credit's key. Bound to an
    /// EvletroTicketingOrderViewModel whose ticket is an EvletroTicketingCurrentBalance.
    /// </summary>
    public class EvletroTicketingBalanceViewCell : ViewCell
    {
        /// <summary>
        /// This stack is the only part that changes with the binding; the title and separator stay
        /// as built.
        /// </summary>
        private readonly StackLayout _rows;

        public static EvletroTicketingBalanceViewCell CreateInstance()
        {
            return new EvletroTicketingBalanceViewCell();
        }

        public EvletroTicketingBalanceViewCell()
        {
            _rows = new StackLayout { Padding = new Thickness(15, 10), Spacing = 8 };
            var layout = new StackLayout { Spacing = 0 };
            layout.Children.Add(new Label
            {
                Text = I18n.I18n.Get("EvletroTicketing_Balance"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(15, 10, 15, 0)
            }.SetAutomationProperties("EvletroTicketingBalanceViewCell.Label.Title"));
            layout.Children.Add(_rows);
            layout.Children.Add(new BoxView { HeightRequest = 1, Color = Color.LightGray });
            View = layout;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Clearing first stops a reused cell from keeping the previous item's rows, and leaves
            // the cell empty when the checks below fail.
            _rows.Children.Clear();
            if (!(BindingContext is EvletroTicketingOrderViewModel viewModel) || !(viewModel.Ticket is EvletroTicketingCurrentBalance balance))
            {
                return;
            }
            // Rows follow the enumeration order of the Credits dictionary.
            foreach (KeyValuePair<string, int> credit in balance.Credits)
            {
                var row = new Grid();
                // The star column takes the remaining width for the name, and the auto column fits
                // the amount on the right.
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                // The translation key comes from the credit key, e.g. key "Day" looks up
                // "EvletroTicketing_Credit_Day".
                row.Children.Add(new Label { Text = I18n.I18n.Get("EvletroTicketing_Credit_" + credit.Key) }, 0, 0);
                row.Children.Add(new Label { Text = I18n.I18n.TranslateNumbers(credit.Value.ToString()), FontAttributes = FontAttributes.Bold }, 1, 0);
                row.SetAutomationProperties("EvletroTicketingBalanceViewCell.Row." + credit.Key);
                // The command receives the credit's key, not its amount.
                row.GestureRecognizers.Add(new TapGestureRecognizer { Command = viewModel.BalanceClickCommand, CommandParameter = credit.Key });
                _rows.Children.Add(row);
            }
        }
    }
}
