/*
 * Builds a list of platform rows and a select-all switch, both bound to one
 * DeparturePlatformFilterViewModel. AddPlatformNearbyStop adds rows from the given stops and takes
 * their selection from the whitelist stored in GlobalDataManager. Row taps and switch changes
 * rebuild that whitelist and store it again, together with the select-all flag. The constructor
 * sets up the switch before the layout, because the layout places the switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Evletro.Companion.Util;
using Evletro.Companion.ViewModels.Departures;
using Xamarin.Forms;

namespace Evletro.Companion.Views
{
    /// <summary>
    /// Filter view that lists the platforms of the stops around the departure point, keeps the
    /// chosen platforms in the global whitelist and drives a select-all switch. The line filter
    /// beside it works the same way.
    /// </summary>
    public class DeparturePlatformFilterContentView : ContentView
    {
        /// <summary>
        /// A subclass type can be assigned here. CreateInstance builds it with its parameterless
        /// constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DeparturePlatformFilterContentView);

        public static DeparturePlatformFilterContentView CreateInstance()
        {
            return (DeparturePlatformFilterContentView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        private Switch _switch;
        private ListView _platformListView;
        private Dictionary<string, string> _departurePlatformWhiteList;

        /// <summary>
        /// The field is initialised before the constructor body runs, so the binding context and
        /// the list's item source refer to the same instance.
        /// </summary>
        public DeparturePlatformFilterViewModel DeparturePlatformFilterViewModel = new DeparturePlatformFilterViewModel();

        public DeparturePlatformFilterContentView()
        {
            BindingContext = DeparturePlatformFilterViewModel;
            VerticalOptions = LayoutOptions.FillAndExpand;

            // This must run before InitLayout, which adds _switch to the layout.
            InitSwitch();
            InitLayout();
        }

        /// <summary>
        /// Adds the platforms of the given stops; platforms already listed are kept with their
        /// selection. A stored whitelist selects its platforms, no whitelist selects all.
        /// </summary>
        public void AddPlatformNearbyStop(List<Odv> stops)
        {
            if (stops == null)
            {
                return;
            }

            // The whitelist is read again on each call. If it is missing or of another type, the
            // result is null and new rows start selected.
            _departurePlatformWhiteList = GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListPlatforms) as Dictionary<string, string>;

            foreach (Odv stop in stops)
            {
                // Example: an empty Platform with PlatformStringShort "2" uses "2"; a stop with
                // neither gets no row.
                string platform = string.IsNullOrEmpty(stop.Platform) ? stop.PlatformStringShort : stop.Platform;
                if (string.IsNullOrEmpty(platform))
                {
                    continue;
                }
                // Example: stop id "A" and platform "3" give the key "A:3".
                string key = stop.Id + ":" + platform;
                // Rows already listed are skipped, so repeated calls with overlapping stops add no
                // duplicates and keep their selection.
                if (DeparturePlatformFilterViewModel.Platforms.Any(a => a.OdvIdWithPlatformname.Equals(key)))
                {
                    continue;
                }
                DeparturePlatformFilterViewModel.Platforms.Add(new PlatformFilterItemsViewModel
                {
                    StopName = stop.Name,
                    PlatformName = platform,
                    OdvIdWithPlatformname = key,
                    IsSelected = _departurePlatformWhiteList == null || _departurePlatformWhiteList.ContainsKey(key)
                });
            }

            // The switch is on only when no row is deselected, and an empty list counts as all
            // selected. A stored flag of false keeps it off even when every row is selected.
            bool selectAll = !DeparturePlatformFilterViewModel.Platforms.Any(a => !a.IsSelected);
            if (GlobalDataManager.Instance.HasGlobalValue(Keys.Departures_PlatformFilterSelectAll))
            {
                selectAll = selectAll && (bool)GlobalDataManager.Instance.GetGlobalValue(Keys.Departures_PlatformFilterSelectAll);
            }
            DeparturePlatformFilterViewModel.IsToggleActive = selectAll;
            // The result is stored so that the next call and the departure filter start from the
            // same flag.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Departures_PlatformFilterSelectAll, selectAll);
        }

        private void InitLayout()
        {
            var contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 10
            };

            _platformListView = new ListView
            {
                ItemTemplate = DataTemplateManager.Instance.DeparturePlatformFilterViewDataTemplate,
                ItemsSource = DeparturePlatformFilterViewModel.Platforms,
            };
            _platformListView.ItemTapped += OnItemTapped;

            var switchLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            switchLayout.SetAutomationProperties("DeparturePlatformFilterContentView.SwitchLayout", I18n.Get("Accessibility_DepartureFilter_AllPlatformsToggle"), null);

            switchLayout.Children.Add(new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
                Text = I18n.Get("Departure_Filter_SelectAllPlatforms")
            });
            switchLayout.Children.Add(_switch);

            contentLayout.Children.Add(switchLayout);
            contentLayout.Children.Add(_platformListView);

            Content = contentLayout;
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs args)
        {
            if (args.Item is PlatformFilterItemsViewModel item)
            {
                item.IsSelected = !item.IsSelected;
                // Clearing the ListView selection removes the highlight, so the same row can be
                // tapped again.
                _platformListView.SelectedItem = null;
                // The switch follows through the two-way binding; the Toggled handler in
                // InitSwitch then decides whether the rows change.
                DeparturePlatformFilterViewModel.IsToggleActive = !DeparturePlatformFilterViewModel.Platforms.Any(a => !a.IsSelected);
                RefreshDeparturePlatformWhiteList();
            }
        }

        private void RefreshDeparturePlatformWhiteList()
        {
            // The whitelist is rebuilt from the selected rows alone, so cleared platforms drop
            // out. It maps each key to its platform name.
            _departurePlatformWhiteList = new Dictionary<string, string>();
            foreach (PlatformFilterItemsViewModel item in DeparturePlatformFilterViewModel.Platforms.Where(a => a.IsSelected))
            {
                _departurePlatformWhiteList[item.OdvIdWithPlatformname] = item.PlatformName;
            }
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListPlatforms, _departurePlatformWhiteList);
            // Stores true when every row is in the whitelist; with no rows this is 0 == 0, so also
            // true.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Departures_PlatformFilterSelectAll, DeparturePlatformFilterViewModel.Platforms.Count == _departurePlatformWhiteList.Count);
        }

        private void InitSwitch()
        {
            _switch = new Switch
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            // Two-way: a user toggle writes IsToggleActive, and code that sets IsToggleActive
            // moves the switch.
            _switch.SetBinding(Switch.IsToggledProperty, nameof(DeparturePlatformFilterViewModel.IsToggleActive), BindingMode.TwoWay);
            // Switching on selects every platform. Switching off clears them only when all were
            // selected, so the switch falling back after one platform was cleared keeps the rest.
            _switch.Toggled += (sender, e) =>
            {
                bool allSelected = !DeparturePlatformFilterViewModel.Platforms.Any(a => !a.IsSelected);
                // When the switch goes off and not every row was selected, the change came from a
                // cleared row, so the rows and the whitelist are left as they are.
                if (e.Value || allSelected)
                {
                    foreach (PlatformFilterItemsViewModel item in DeparturePlatformFilterViewModel.Platforms)
                    {
                        item.IsSelected = e.Value;
                    }
                    RefreshDeparturePlatformWhiteList();
                }
            };
        }
    }
}
