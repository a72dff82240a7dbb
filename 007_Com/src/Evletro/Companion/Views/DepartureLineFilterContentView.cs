/*
 * A view with a select-all switch above a list of serving lines, where each row includes or
 * excludes one line from the departure filter. AddServingLinesRequest builds the rows and restores
 * their state from the whitelist and select-all flag kept in GlobalDataManager, then sets the
 * switch. Row taps and the switch edit the rows, and RefreshDepartureLineNumberWhiteList writes
 * the whitelist and the flag back. SelectedAll decides whether a switch change rewrites every row,
 * and _isSelectedItemTap keeps one tap from flipping a row twice.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Companion.Commands;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Util;
using Evletro.Companion.Util;
using Evletro.Companion.ViewModels.Departures;
using Object = System.Object;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Type = System.Type;

namespace Evletro.Companion.Views
{
    public class DepartureLineFilterContentView : Xamarin.Forms.ContentView
    {
        public static Type TEMPLATE_TYPE = typeof(DepartureLineFilterContentView);

        private Switch _switch;
        private ListView _lineListView;
        private Dictionary<string, string> _departureLineNumberWhiteList;
        /// <summary>
        /// Set by OnItemSelected and cleared at the end of OnItemTapped, so that when both events
        /// fire for one tap the row is flipped only once.
        /// </summary>
        private bool _isSelectedItemTap = false;
        private int _selectedItemIndex;

        /// <summary>
        /// When true, any switch change sets every row to the switch value; when false, turning the
        /// switch off leaves the rows as they are.
        /// </summary>
        public bool SelectedAll { get; set; }

        public static DepartureLineFilterContentView CreateInstance()
        {
            return (DepartureLineFilterContentView) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        private IList<ServingLinesLineFilterViewModel> selectedItems = new List<ServingLinesLineFilterViewModel>();
        public DepartureLineFilterViewModel DepartureLineFilterViewModel = new DepartureLineFilterViewModel();

        public DepartureLineFilterContentView()
        {
            BindingContext = DepartureLineFilterViewModel;
            // The collection is created before InitLayout hands it to the list as ItemsSource, so
            // rows added or moved later show up in the list.
            DepartureLineFilterViewModel.ServingLines = new System.Collections.ObjectModel.ObservableCollection<ServingLinesLineFilterViewModel>();
            VerticalOptions = LayoutOptions.FillAndExpand;

            // InitSwitch must run first because InitLayout adds _switch to its layout.
            InitSwitch();
            InitLayout();
        }

        /// <summary>
        /// add the serving lines to the line filter list
        /// </summary>
        public void AddServingLinesRequest(IEnumerable<Line> servingLines)
        {
            if (servingLines == null)
            {
                return;
            }

            List<Line> orderedServingLines = new List<Line>();
            List<Line> cacheServingLines = new List<Line>();
            // If no whitelist is stored, this empty one stays, so every new row starts unselected
            // and the select-all step at the end decides whether the switch selects them.
            _departureLineNumberWhiteList = new Dictionary<string, string>();
            bool LineFilterSelectAll = true;
            // Unset while the switch below takes the stored choice, so that does not rewrite the rows.
            SelectedAll = false;

            if(CompanionAppConfig.Instance.Departures_MotFilters != null && CompanionAppConfig.Instance.Departures_MotFilters.Count > 0)
            {
                // Lines are gathered filter by filter, so lines whose code matches no filter are
                // dropped; a filter listed twice adds its lines twice, and the EfaLineId check
                // below keeps one row each.
                foreach(int motFilter in CompanionAppConfig.Instance.Departures_MotFilters)
                {

                    foreach(Line line in servingLines)
                    {
                        if(motFilter.Equals(line.MotTypeOrCode))
                        {
                            cacheServingLines.Add(line);
                        }
                    }
                }
                //AppConfig file example: Departures_MotFilters":[ 100, 130] -> Metro before Tram (value: 100 /130)
                //so we need to sort the motTypeOrCodes to get the right priority motTypeOrCode order

                foreach (IGrouping<int,Line> group in cacheServingLines.GroupBy(a=>a.MotTypeOrCode))
                {
                    // GroupBy keeps groups in the order their keys first appear, which is the
                    // filter order, and each group is sorted by Number as text; for filters [100,
                    // 130], all code-100 lines come first, then the code-130 lines.
                    foreach (Line line in group.OrderBy(a => a.Number))
                    {
                        orderedServingLines.Add(line);
                    }
                }

                servingLines = null;
                servingLines = orderedServingLines;
            }

            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines))
            {
                _departureLineNumberWhiteList = (Dictionary<string, string>) GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListLines);
            }

            foreach (Line line in servingLines)
            {
                // Rows already present with the same EfaLineId, and lines with a null or empty
                // Number, get no row.
                if (!DepartureLineFilterViewModel.ServingLines.Any(a => a.EfaLineId.Equals(line.EfaLineID)) && !String.IsNullOrEmpty(line.Number))
                {
                    ServingLinesLineFilterViewModel temp = new ServingLinesLineFilterViewModel()
                    {
                        MotIcon = "mot_" + line.MotType,
                        LineName = line.Number != null ? line.Number : line.Name,
                        Destination = line.DestinationText,
                        EfaLineId = line.EfaLineID
                    };

                    if (!string.IsNullOrEmpty(line.Name))
                    {
                        // Removes every occurrence of Name from Number when the two differ: Number
                        // "U1" with Name "U" gives "1".
                        temp.LineNumber = !line.Number.Equals(line.Name) ? line.Number.Replace(line.Name, "") : line.Number;
                    }
                    else
                    {
                        temp.LineNumber = line.Number;
                    }
                        
                        
                    // A null stored whitelist selects every row; otherwise a row is selected only
                    // if its EfaLineId is a key of the whitelist.
                    temp.IsSelected = _departureLineNumberWhiteList != null ? _departureLineNumberWhiteList.Any(s => s.Key.Equals(line.EfaLineID)) : true;
                    DepartureLineFilterViewModel.ServingLines.Add(temp);
                }
            }

	        //USe Default if AppConfig is not set
	        if (CompanionAppConfig.Instance.Departures_MotFilters == null || CompanionAppConfig.Instance.Departures_MotFilters.Count == 0)
	        {
		        // Sorting by length before text puts shorter numbers first: "2", "10", "S1" come
		        // out in that order instead of "10" before "2".
		        List<ServingLinesLineFilterViewModel> OrderedServingLines = (from a in DepartureLineFilterViewModel.ServingLines.Distinct()
				        orderby a.LineNumber.Length, a.LineNumber
				        select a).ToList();
		        for (int i = 0; i < OrderedServingLines.Count; i++)
		        {
			        // Each pass moves the item that belongs at position i into place; positions
			        // before i already hold their final items, so the list ends fully ordered
			        // while the bound ListView sees only moves.
			        DepartureLineFilterViewModel.ServingLines.Move(DepartureLineFilterViewModel.ServingLines.IndexOf(OrderedServingLines[i]), i);
		        }
	        }
        
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListLines, _departureLineNumberWhiteList);

            int countItemsNotSelected = (from a in DepartureLineFilterViewModel.ServingLines where a.IsSelected.Equals(false) select a).Count();

            if (GlobalDataManager.Instance.HasGlobalValue(Keys.Departures_LineFilterSelectAll))
            {
                LineFilterSelectAll = (bool)GlobalDataManager.Instance.GetGlobalValue(Keys.Departures_LineFilterSelectAll);
            }
            // && binds before ||, so the switch goes off when the whitelist exists and some but
            // not all rows are selected, or when the stored flag is false; e.g. 5 rows with 2
            // unselected turn it off, while 5 of 5 unselected turn it on.
            if (_departureLineNumberWhiteList != null && countItemsNotSelected > 0 && DepartureLineFilterViewModel.ServingLines.Count > countItemsNotSelected || !LineFilterSelectAll)
            {
                DepartureLineFilterViewModel.IsToggleActive = false;
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Departures_LineFilterSelectAll, false);
            }
            else
            {
                DepartureLineFilterViewModel.IsToggleActive = true;
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Departures_LineFilterSelectAll, true);
            }
            SelectedAll = true;
        }

	    private void InitLayout()
        {
            StackLayout contentLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 10
            };

            _lineListView = new ListView
            {
                ItemTemplate = DataTemplateManager.Instance.DepartureLineFilterViewDataTemplate,
                ItemsSource = DepartureLineFilterViewModel.ServingLines,
            };
            _lineListView.SetAutomationProperties(null,"",null);
            // A selection change flips the row in OnItemSelected; a tap flips it in OnItemTapped
            // only when no selection change came first.
            _lineListView.ItemSelected += OnItemSelected;
            _lineListView.ItemTapped += OnItemTapped;

            StackLayout switchLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            switchLayout.SetAutomationProperties("DepartureLineFilterContentView.SwitchLayout",I18n.Get("Accessibility_DepartureFilter_AllLinesToggle"),null);


	        Label label = new Label()
	        {
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Margin = EvletroThickness.Thickness(0, 0, 10, 0),
				Text = I18n.Get("Departure_Filter_SelectAllLines")
	        };

	        switchLayout.Children.Add(label);
	        switchLayout.Children.Add(_switch);

            contentLayout.Children.Add(switchLayout);
            contentLayout.Children.Add(_lineListView);

            Content = contentLayout;
        }

        private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            // SelectedItem is null when the selection is cleared, and that must not flip a row.
            if (args.SelectedItem == null) return;

            _isSelectedItemTap = true;

            _selectedItemIndex = DepartureLineFilterViewModel.ServingLines.IndexOf((ServingLinesLineFilterViewModel)args.SelectedItem);
            // The list keeps this row as its selected item, so tapping the same row again raises
            // no selection change and OnItemTapped does the flip instead.
            DepartureLineFilterViewModel.ServingLines[_selectedItemIndex].IsSelected = DepartureLineFilterViewModel.ServingLines[_selectedItemIndex].IsSelected.Equals(false) ? true : false;

            RefreshDepartureLineNumberWhiteList();
        }

        private void OnItemTapped(object sender, ItemTappedEventArgs itemTappedEventArgs)
        {
            // Cleared first, so a switch change caused below either selects all rows and sets
            // SelectedAll back (switch on), or only records the state without unselecting every
            // row (switch off).
            SelectedAll = false;

            if (_isSelectedItemTap == false && itemTappedEventArgs.Item != null)
            {
                _selectedItemIndex = DepartureLineFilterViewModel.ServingLines.IndexOf((ServingLinesLineFilterViewModel)itemTappedEventArgs.Item);
                DepartureLineFilterViewModel.ServingLines[_selectedItemIndex].IsSelected = DepartureLineFilterViewModel.ServingLines[_selectedItemIndex].IsSelected.Equals(false) ? true : false;
                RefreshDepartureLineNumberWhiteList();
            }

            // The switch is on only while no row is unselected; through the two-way binding this
            // can raise the Toggled handler.
            if(DepartureLineFilterViewModel.ServingLines.Any(a=>a.IsSelected.Equals(false)))
            {
                DepartureLineFilterViewModel.IsToggleActive = false;
            }
            else
            {
                DepartureLineFilterViewModel.IsToggleActive = true;
            }

            _isSelectedItemTap = false;
        }

        private void RefreshDepartureLineNumberWhiteList()
        {
            if (_departureLineNumberWhiteList == null) _departureLineNumberWhiteList = new Dictionary<string, string>();

            // Rebuilt from scratch on every call, keyed by EfaLineId with the row's LineNumber as
            // value; a repeated EfaLineId is added once.
            _departureLineNumberWhiteList.Clear();

            foreach (ServingLinesLineFilterViewModel VM in DepartureLineFilterViewModel.ServingLines)
            {
                if (VM.IsSelected)
                {
                    if (!_departureLineNumberWhiteList.Any(a => a.Key.Equals(VM.EfaLineId)))
                    {
                        _departureLineNumberWhiteList.Add(VM.EfaLineId, VM.LineNumber);
                    }
                }
            }
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.DepartureFilterWhiteListLines, _departureLineNumberWhiteList);

            // The select-all flag is true only when every row made it into the whitelist, e.g. 4
            // rows that are all selected and have distinct ids.
            if (DepartureLineFilterViewModel.ServingLines.Count == _departureLineNumberWhiteList.Count)
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Departures_LineFilterSelectAll, true);
            }
            else
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(Keys.Departures_LineFilterSelectAll, false);
            }
        }

        private void InitSwitch()
        {
            _switch = new Switch
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };

            // Bound to the view model itself, so the switch has its value before the handler below
            // is attached and taking the page's binding context does not run it.
            _switch.SetBinding(Switch.IsToggledProperty, new Binding("IsToggleActive", BindingMode.TwoWay, source: DepartureLineFilterViewModel));
            // With SelectedAll true, every row takes the new switch value; with it false, only
            // switching on rewrites the rows and sets SelectedAll, while switching off leaves the
            // rows untouched and only saves their state.
            _switch.Toggled += (sender, e) =>
            {
                if (SelectedAll)
                {
                    DepartureLineFilterViewModel.ServingLines.Where(a => a.IsSelected != e.Value).ToList().ForEach(a => a.IsSelected = e.Value);
                }
                else if (!SelectedAll && e.Value)
                {
                    DepartureLineFilterViewModel.ServingLines.Where(a => a.IsSelected != e.Value).ToList().ForEach(a => a.IsSelected = e.Value);
                    SelectedAll = true;
                }
                else if (SelectedAll && !e.Value)
                {
                    DepartureLineFilterViewModel.ServingLines.Where(a => a.IsSelected != e.Value).ToList().ForEach(a => a.IsSelected = e.Value);
                    SelectedAll = true;
                }

                RefreshDepartureLineNumberWhiteList();

            };
        }
    }
}
