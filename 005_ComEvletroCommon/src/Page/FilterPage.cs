/*
 * Presents a modal page that lets the user pick one entry from a list of label and data pairs,
 * narrowed by typing into a search entry. The constructor keeps the caller's list as the
 * unfiltered source and fills an observable collection that the list view shows. Each text change
 * rebuilds that collection from the source. Tapping a row raises ItemSelected with the tapped item
 * and then pops the modal, while the Cancel button pops it without raising the event.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Efa.Views;
using Xamarin.Forms;
using System.Collections.ObjectModel;

namespace Com.Evletro.Common.Page
{
    public class FilterPage : EvletroContentPage
    {
        public class FilterItem
        {
            public string Label { get; set; }
            public object Data { get; set; }
        }

        /// <summary>
        /// The observable collection of all filter items
        /// </summary>
        private readonly ObservableCollection<FilterItem> _items = new ObservableCollection<FilterItem>();

        /// <summary>
        /// Readonly list of all filter items
        /// </summary>
        private readonly ReadOnlyCollection<FilterItem> _originalItems;

        /// <summary>
        /// A search bar, which can filter the items of the ListView
        /// </summary>
        private EvletroEntry _searchBar;

        /// <summary>
        /// A ListView to present the filter items 
        /// </summary>
        private ListView _listView;

        /// <summary>
        /// The Event is triggered if a filter item is selected 
        /// </summary>
        public event EventHandler<FilterItem> ItemSelected;

        /// <summary>
        /// The list must be non-null and each item needs a non-null Label, because filtering
        /// lowercases every label. Both collections are filled before InitContent, so the list view
        /// first shows every item.
        /// </summary>
        public FilterPage(List<FilterItem> items)
        {
            // _originalItems stays the source for every search, while _items is cleared and
            // refilled from it on each text change.
            _originalItems = new ReadOnlyCollection<FilterItem>(items);
            items.ForEach(item => _items.Add(item));
            InitContent();
        }

        private void InitContent()
        {
            // Outer layout: row 0 sizes to the header bar, and row 1 takes all remaining height
            // for the list.
            var columnGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Header bar: the search entry stretches across the star column, and the Cancel button
            // gets only the width it needs.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = GridLength.Star },
                    new ColumnDefinition{ Width = GridLength.Auto }
                },
                Padding = new Thickness(0, 10, 0, 10),
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
            };

            _searchBar = new EvletroEntry()
            {
                Placeholder = I18n.I18n.Get("FilterPage_SearchbarPlaceholder"),
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10,0,10,0)
            };
            _searchBar.SetAutomationProperties("FilterPage.EvletroSearchBar.Searchbar");
            // Only on Android is the entry's text color taken from the ToolbarElementColor
            // resource; other platforms keep the default color.
            if (Device.RuntimePlatform == Device.Android)
                _searchBar.TextColor = (Color)Application.Current.Resources["ToolbarElementColor"];
            _searchBar.TextChanged += OnSearchBarTextChanged;
            var button = new EvletroButton(I18n.I18n.Get("Cancel"), EvletroButton.ButtonShape.Rectangle)
            {
                Margin = EvletroThickness.Thickness(0, 0, 10, 0)
            };
            // Closes the page without raising ItemSelected, so cancelling gives subscribers no
            // item.
            button.Clicked += async (sender, e) =>
            {
               await Navigation.PopModalAsync();
            };
            grid.Children.Add(_searchBar, 0, 0);
            grid.Children.Add(button, 1, 0);

        
            // Bound to _items rather than to the source list, so the filtering done in
            // OnSearchBarTextChanged shows up directly in the view.
            var listView = new EvletroListView()
            {
                SeparatorVisibility = SeparatorVisibility.None,
                HasUnevenRows = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ItemsSource = _items,
                BackgroundColor = Color.White
            };
            _listView = listView;
            _listView.SetAutomationProperties("FilterPage.ListView.Results");
            // Each row is a FilterItemViewCell, which binds its label to FilterItem.Label.
            _listView.ItemTemplate = new DataTemplate(typeof(FilterItemViewCell));
            _listView.ItemTapped += OnItemTapped;

            columnGrid.Children.Add(grid, 0, 0);
            columnGrid.Children.Add(_listView, 0, 1);

            Content = columnGrid;
        }

        /// <summary>
        /// The handler is async void because it is an event handler. ItemSelected fires before the
        /// page is popped, so subscribers run while the page is still on the modal stack. Setting
        /// SelectedItem to null removes the row highlight before the page closes.
        /// </summary>
        private async void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            var item = (FilterItem)e.Item;
            ItemSelected?.Invoke(this, item);

            ((ListView)sender).SelectedItem = null;
            await Navigation.PopModalAsync();
        }

        /// <summary>
        /// Rebuilds the visible list on every text change: it clears _items, then re-adds the
        /// source items whose lowercased label contains the lowercased text, keeping the source
        /// order.
        /// </summary>
        private void OnSearchBarTextChanged(object sender, TextChangedEventArgs e)
        {
            _items.Clear();

            // Example: the text "Ber" keeps the label "Hamburg Berliner Tor", because "hamburg
            // berliner tor" contains "ber". An empty text matches every label, which restores the
            // full list.
            foreach (var item in _originalItems.Where(item => item.Label.ToLower().Contains(e.NewTextValue.ToLower())))
            {
                _items.Add(item);
            }
        }
    }

    /// <summary>
    /// Row layout for the filter list: a padded grid holding one label styled with the
    /// LabelMediumStyle resource.
    /// </summary>
    class FilterItemViewCell : ViewCell
    {
        public FilterItemViewCell()
        {
            var grid = new Grid()
            {
                Padding = new Thickness(12, 12, 12, 6)
            };
            var label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center
            };
            // The path "Label" resolves against the row's binding context, which the list view
            // sets to that row's FilterItem.
            label.SetBinding(Label.TextProperty, "Label");
            grid.Children.Add(label, 0, 0);
            View = grid;
        }
    }
}
