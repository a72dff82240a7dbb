/*
 * A four-column tab bar in which each tab is a label over a thin marker strip. Tapping a label
 * only raises that tab's event with its index; the highlighted tab changes only when SetActiveTab
 * is called. The balance and subscription tabs are always built, but when the app config does not
 * enable them their column has zero width and their label is hidden, so the indexes 0 to 3 never
 * shift. The constructor starts on tab 0.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.Products
{
    /// <summary>
    /// The ticket shop's tabs: products (0), orders (1), balance (2) and subscriptions (3). A tap
    /// raises the tab's event; the page decides whether to switch and calls SetActiveTab. Balance
    /// and subscriptions show only when the shop config enables them.
    /// </summary>
    public class EvletroTicketingProductTabView : ContentView
    {
        /// <summary>
        /// Both lists are filled by AddTab in the order 0 to 3, so list index, tab number and grid
        /// column match.
        /// </summary>
        private readonly List<Label> _labels = new List<Label>();
        private readonly List<BoxView> _markers = new List<BoxView>();

        public event EventHandler<int> OnProductsClicked;
        public event EventHandler<int> OnOrdersClicked;
        public event EventHandler<int> OnBalanceClicked;
        public event EventHandler<int> OnSubscriptionsClicked;

        public int CurrentTab { get; private set; }

        public EvletroTicketingProductTabView()
        {
            // With no config, both optional tabs below stay hidden.
            var config = Util.AppConfig.Instance?.EvletroTicketingConfig;
            var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The second row, 3 units high, holds the marker strips.
            grid.RowDefinitions.Add(new RowDefinition { Height = 3 });

            AddTab(grid, 0, "EvletroTicketing_Tab_Products", () => OnProductsClicked?.Invoke(this, 0), true);
            AddTab(grid, 1, "EvletroTicketing_Tab_Orders", () => OnOrdersClicked?.Invoke(this, 1), true);
            // The balance tab appears only when the display type is BALANCE_OVERVIEW; other
            // display types leave it hidden.
            AddTab(grid, 2, "EvletroTicketing_Tab_Balance", () => OnBalanceClicked?.Invoke(this, 2), config != null && config.EvletroTicketing_BalanceDisplayType == Util.AppConfig.EvletroTicketingConfiguration.BalanceDisplayType.BALANCE_OVERVIEW);
            // A null config or a null flag counts as false.
            AddTab(grid, 3, "EvletroTicketing_Tab_Subscriptions", () => OnSubscriptionsClicked?.Invoke(this, 3), config?.EvletroTicketing_ShowSubscriptions ?? false);

            Content = grid;
            SetActiveTab(0);
        }

        private void AddTab(Grid grid, int index, string key, Action clicked, bool visible)
        {
            // A zero-width column hides the tab while keeping its column index.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = visible ? GridLength.Star : new GridLength(0) });
            var label = new Label
            {
                Text = I18n.I18n.Get(key),
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                IsVisible = visible
            }.SetAutomationProperties("EvletroTicketingProductTabView.Label." + key);
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => clicked();
            label.GestureRecognizers.Add(tap);
            // Markers are always created; SetActiveTab decides which one is visible.
            var marker = new BoxView { Color = Color.Black };
            grid.Children.Add(label, index, 0);
            grid.Children.Add(marker, index, 1);
            _labels.Add(label);
            _markers.Add(marker);
        }

        /// <summary>
        /// Marks the tab as the shown one.
        /// </summary>
        public void SetActiveTab(int index)
        {
            // There is no range check; an index outside 0 to 3 leaves every label plain and every
            // marker hidden.
            CurrentTab = index;
            for (int i = 0; i < _labels.Count; i++)
            {
                // A marker shows only under a visible label. For example, SetActiveTab(2) with the
                // balance tab disabled bolds the hidden label and shows no marker.
                _markers[i].IsVisible = i == index && _labels[i].IsVisible;
                _labels[i].FontAttributes = i == index ? FontAttributes.Bold : FontAttributes.None;
            }
        }
    }
}
