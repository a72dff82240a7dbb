/*
 * Page for choosing a parking entry for a settings key, backed by a
 * SettingsParkingSelectionPageController whose view model is the binding context. A progress view
 * is shown on entry. It is hidden once a list is handed to the controller, either the list passed
 * in or, when that list is empty, the ParkingManager objects for the page's mode after an update.
 * It is also hidden if that update fails. The layout stacks a search entry, a tappable default
 * option and the parking list, with a bound "no results" label laid over the list row. Typing in
 * the entry sets the controller's name filter, and the list shows the view model's
 * FilteredParkingList.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Views;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.Util;
using Evletro.Companion.ViewModels.Parking;
using Evletro.Companion.Views;
using Evletro.Companion.Views.Settings;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
    public class SettingsParkingSelectionPage : EvletroAnchorPage
    {
        protected Grid _rootLayout;


        public SettingsParkingSelectionPageController SettingsParkingSelectionPageController { get; private set; }
        private SettingsParkingSelectionLabel.ParkingMode _mode;

        private EvletroEntry _pointInput;
        private ListView _listView;

        private string _key;

        /// <summary>
        /// The list must not be null, since its Count is read; a non-empty list is used directly
        /// and no ParkingManager update is requested.
        /// </summary>
        public SettingsParkingSelectionPage(SettingsParkingSelectionLabel.ParkingMode mode, string key, List<Odv> list)
        {
            MessagingCenter.Send<object, string>(new DefaultPageController(), "ShowProgressView", I18n.Get("PleaseWait_Parking"));

            SettingsParkingSelectionPageController = new SettingsParkingSelectionPageController(key);
            BindingContext = SettingsParkingSelectionPageController.SettingsParkingSelectionViewModel;
            SettingsParkingSelectionPageController.SettingsParkingSelectionViewModel.FavouritesChanged += OnFavouritesChanged;

            _mode = mode;
            _key = key;

            if (list.Count != 0)
            {
                InitParkingList(list);
            }
            else
            {
                // Handlers are subscribed before UpdateParkingObject is called, so a result raised
                // during that call is not missed.
                ParkingManager.Instance.OnParkingObjectsUpdate += OnParkingObjectsUpdate;
                ParkingManager.Instance.OnParkingObjectsUpdateFailed += OnParkingObjectsUpdateFailed;
                ParkingManager.Instance.UpdateParkingObject();
            }

            // Runs after CreatePageLayout has set up _rootLayout; the views it builds bind to the
            // BindingContext set above.
            InitContent();
        }
        /// <summary>
        /// One star-width column; rows 0 and 1 size to their content and row 2 takes the remaining
        /// height for the list.
        /// </summary>
        protected override View CreatePageLayout()
        {


            _rootLayout = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            _rootLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });
            _rootLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            _rootLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            _rootLayout.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Star
            });
            return _rootLayout;
        }

        /// <summary>
        /// Hands the entries to the controller and then hides the progress view shown by the
        /// constructor.
        /// </summary>
        private void InitParkingList(List<Odv> list)
        {

            SettingsParkingSelectionPageController.AddEntries(list);
            MessagingCenter.Send<object>(new DefaultPageController(), "HideProgressView");

        }

        private void InitContent()
        {

            // The title resource name is built from the key, e.g. key "Bike" gives
            // "Settings_Bike_Title".
            Title = I18n.Get("Settings_" + _key + "_Title");

            _rootLayout.Children.Clear();

            _rootLayout.Children.Add(GetSearchBar(), 0, 0);
            _rootLayout.Children.Add(GetDefaultView(), 0, 1);
            _rootLayout.Children.Add(GetParkingListView(), 0, 2);
            // Shares row 2 with the list and is drawn over it; its visibility is bound to
            // NoStationsFoundErrorVisibility.
            _rootLayout.Children.Add(GetNoStationsFoundErrorView(), 0, 2);


            // By this point GetSearchBar has created the entry and subscribed InputTextChanged, so
            // any text change made here reaches the controller as an empty filter.
            _pointInput.Text = "";
        }

        #region Views

        private View GetSearchBar()
        {
            Grid searchbar = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            searchbar.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            searchbar.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });

            _pointInput = new EvletroEntry
            {
                Margin = new Thickness(10, 5),

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Placeholder = I18n.Get("PointInput_ParkRide_HintText")
            };

            // On Android each entry style resource is applied only if its key exists; the text
            // colour falls back to ToolbarElementColor when StopFinderEntryTextColor is missing.
            if (Device.RuntimePlatform == "Android")
            {
                var backgroundColor = Application.Current.Resources.TryGetValue("StopFinderEntryBackgroundColor", out object color);
                if (backgroundColor)
                {
                    _pointInput.BackgroundColor = (Color)color;
                }

                var placeholderColor = Application.Current.Resources.TryGetValue("StopFinderEntryPlaceholderColor", out object placeholderC);
                if (placeholderColor)
                {
                    _pointInput.PlaceholderColor = (Color)placeholderC;
                }

                var clearIconName = Application.Current.Resources.TryGetValue("StopFinderEntryClearIconName", out object clearIcon);
                if (clearIconName)
                {
                    _pointInput.ClearTextIcon = (string)clearIcon;
                }

                var textColor = Application.Current.Resources.TryGetValue("StopFinderEntryTextColor", out object entryTextColor);
                if (textColor)
                {
                    _pointInput.TextColor = (Color)entryTextColor;
                }
                else
                {
                    _pointInput.TextColor = (Color)Application.Current.Resources["ToolbarElementColor"];
                }
            }

            if (Device.RuntimePlatform == "iOS")
            {
                _pointInput.HeightRequest = 36;
            }

            if (Device.RuntimePlatform == "Android")
            {
                // On Android, focusing the entry calls SetBottomView with null.
                _pointInput.Focused += async (sender, e) =>
                {
                    SetBottomView(null);

                };
            }

            _pointInput.TextChanged += InputTextChanged;

            searchbar.Children.Add(_pointInput, 0, 0);
            return searchbar;
        }

        private View GetDefaultView()
        {

            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            grid.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            grid.RowSpacing = 0;
            grid.ColumnSpacing = 0;

            Label label = new Label
            {
                Margin = EvletroThickness.Thickness(40, 10, 30, 0),
                Text = I18n.Get("Settings_Parking_Selection_Default_Description"),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };

            Label defaultMarkerLabel = new Label
            {
                Margin = EvletroThickness.Thickness(40, 0, 30, 10),
                Text = "(" + I18n.Get("Settings_Default_Marker") + ")",
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };

            grid.Children.Add(label, 0, 0);
            grid.Children.Add(defaultMarkerLabel, 0, 1);

            grid.Children.Add(GetSeperator(), 0, 2);


            // The tap covers the whole default grid and runs the DefaultButtonCommand of the
            // binding context.
            var backButtonGestureRecognizer = new TapGestureRecognizer();
            backButtonGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "DefaultButtonCommand");
            grid.GestureRecognizers.Add(backButtonGestureRecognizer);

            return grid;
        }

        private View GetSeperator()
        {
            return new BoxView
            {
                HeightRequest = 1,
                Color = Color.Black,
                Opacity = 0.2
            };
        }
        #endregion

        #region Public Methods and Events

        /// <summary>
        /// Each text change is passed unchanged to the controller as the name filter.
        /// </summary>
        private void InputTextChanged(object sender, TextChangedEventArgs e)
        {
            SettingsParkingSelectionPageController.SetNameFilter(e.NewTextValue);
        }



        protected View GetParkingListView()
        {

            _listView = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(ParkingObjectViewCell)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.Single
            };

            _listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, "FilteredParkingList");
            // Two-way, so a tapped row sets the view model's SelectedItem and a value set by the
            // view model shows as selected.
            _listView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);

            return _listView;
        }


        private View GetNoStationsFoundErrorView()
        {
            Label errorMessage = new Label
            {
                Text = I18n.Get("Parking_NoResultsFound"),
                Margin = new Thickness(10, 40, 10, 0),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            errorMessage.SetBinding(Label.IsVisibleProperty, "NoStationsFoundErrorVisibility");

            return errorMessage;
        }

        /// <summary>
        /// Scrolls the changed item to the top of the list without animation; relies on _listView,
        /// which InitContent created in the constructor.
        /// </summary>
        private void OnFavouritesChanged(object sender, ParkingObjectViewModel e)
        {
            _listView.ScrollTo(e, ScrollToPosition.Start, false);
        }

        private void OnParkingObjectsUpdate(object sender, EventArgs e)
        {
            // The list is chosen by mode: BIKE, ParkRide or CAR objects. Any other mode passes
            // nothing to the controller.
            if (_mode.Equals(SettingsParkingSelectionLabel.ParkingMode.BIKE))
            {
                InitParkingList(ParkingManager.Instance.GetBikeRideObjects());
            }
            else if (_mode.Equals(SettingsParkingSelectionLabel.ParkingMode.ParkRide))
            {
                InitParkingList(ParkingManager.Instance.GetParkRideObjects());
            }
            else if (_mode.Equals(SettingsParkingSelectionLabel.ParkingMode.CAR))
            {
                InitParkingList(ParkingManager.Instance.GetCarParkObjects());
            }
        }

        /// <summary>
        /// Only the progress view is hidden; no list is passed to the controller.
        /// </summary>
        private void OnParkingObjectsUpdateFailed(object sender, HttpRequest e)
        {
            MessagingCenter.Send<object>(new DefaultPageController(), "HideProgressView");
        }

        #endregion
    }
}
