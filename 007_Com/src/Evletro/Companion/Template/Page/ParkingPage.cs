/*
 * Builds a Xamarin.Forms page that lists parking objects in two modes, Bike and Ride and Park and
 * Ride, with a name filter and a filter picker above the list. The constructor subscribes to
 * ParkingManager update events, creates the ParkingPageController and binds the page to its
 * ParkingOverviewViewModel, so every string binding path below resolves against that view model.
 * CreatePageLayout supplies a three-row root grid that InitContent fills with the header, the
 * search row and the list. Mode taps and typed text go to the controller, while ParkingManager
 * events end the pull-to-refresh spinner, hide the progress view and, on failure, show an alert.
 */
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.Util;
using Evletro.Companion.ViewModels.Parking;
using Evletro.Companion.Views;
using System;
using Xamarin.Forms;


namespace Evletro.Companion.Template.Page
{
    public class ParkingPage : EvletroAnchorPage
    {

        /// <summary>
        /// Created in the constructor; it supplies the page's binding context and the list's
        /// refresh command.
        /// </summary>
        public ParkingPageController ParkingPageController { get; private set; }

        /// <summary>
        /// Root grid built by CreatePageLayout; InitContent adds children to it, so it must exist
        /// before InitContent runs.
        /// </summary>
        protected Grid _rootLayout;

        private HeaderView _headerView;
        private Layout _searchAndFilterLayout;
        /// <summary>
        /// Name filter entry; ChangeMode clears it, so it must be created before the first
        /// ChangeMode call.
        /// </summary>
        private EvletroEntry _pointInput;
        private ListView _listView;

        public ParkingPage()
            : base()
        {
            // These subscriptions happen before InitContent builds the list, which is why both
            // handlers check _listView for null.
            ParkingManager.Instance.OnParkingObjectsUpdate += OnParkingObjectsUpdate;
            ParkingManager.Instance.OnParkingObjectsUpdateFailed += OnParkingObjectsUpdateFailed;
            ParkingPageController = new ParkingPageController();
            // Set before InitContent so that the string bindings created there, such as
            // "CurrentParkingObjList" and "SelectedIndex", resolve against this view model.
            BindingContext = ParkingPageController.ParkingOverviewViewModel;
            ParkingPageController.ParkingOverviewViewModel.FavouritesChanged += OnFavouritesChanged;
            // Adds to _rootLayout, so it relies on CreatePageLayout having run already.
            InitContent();
        }

        protected override View CreatePageLayout()
        {
            Title = I18n.Get("Title_Parking");

            _rootLayout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            // A single star column; the three rows below hold the header, the search row and the
            // list, at indexes 0, 1 and 2.
            _rootLayout.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star
            });

            // Header
            _rootLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // Search, Filter
            _rootLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // favourites and last searches
            _rootLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });


            return _rootLayout;
        }

        private void InitContent()
        {
            _headerView = new HeaderView
            {
                OnModeClicked = (mode) => { ChangeMode(mode); }
            };

            _searchAndFilterLayout = GetSearchAndFilterLayout();

            _rootLayout.Children.Add(_headerView, 0, 0);
            _rootLayout.Children.Add(_searchAndFilterLayout, 0, 1);
            _rootLayout.Children.Add(GetParkingListView(), 0, 2);
            // The no-results label shares row 2 with the list and sits on top of it; its
            // visibility is bound to NoStationsFoundErrorVisibility.
            _rootLayout.Children.Add(GetNoStationsFoundErrorView(), 0, 2);
            // Runs last because it touches _headerView and _pointInput; it makes Bike and Ride the
            // starting mode for both the header underline and the controller.
            ChangeMode(ParkingListMode.BikeAndRide);
        }

        /// <summary>
        ///     Creates a Grid for searching on and filtering of the search.
        /// </summary>
        private Layout GetSearchAndFilterLayout()
        {
            Grid layout = new Grid
            {
                Margin = new Thickness(10, 5),
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The star column holds the entry and the auto column the filter icon, so the entry
            // takes all the width the icon leaves.
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Origin
            layout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            _pointInput = new EvletroEntry
            {
                Placeholder = I18n.Get("PointInput_Origin_HintText"),
                Margin = EvletroThickness.Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };

            // Resolves text-vanishing in Android when using Placeholder
            // https://github.com/xamarin/Xamarin.Forms/issues/1055
            if (Device.RuntimePlatform == Device.Android)
            {
                _pointInput.TextColor = (Color)Application.Current.Resources["ToolbarElementColor"];
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // iOS gets a fixed entry height of 36.
                _pointInput.HeightRequest = 36;
            }

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android, focusing the entry clears the page's bottom view through
                // SetBottomView(null).
                _pointInput.Focused += async (sender, e) =>
                {
                    SetBottomView(null);
                };
            }

            // Each change passes the whole new text to the controller as the name filter.
            _pointInput.TextChanged += InputTextChanged;
            layout.Children.Add(_pointInput, 0, 0);

            layout.Children.Add(GetFilterPicker(), 1, 0);

            return layout;
        }

        private View GetFilterPicker()
        {
            StackLayout layout = new StackLayout
            {
                Margin = new Thickness(10, 5, 0, 5),
                Orientation = StackOrientation.Horizontal
            };

            Image icon = new Image
            {
                Source = ImageHelper.GetImageSource("parking_filter"),
            };

            // The picker stays invisible and serves only as the selection dialog opened from the
            // icon row; its items and selected index are bound to the view model.
            Picker picker = new Picker
            {
                IsVisible = false,
            };
            picker.SetBinding(Picker.ItemsSourceProperty, "FilterPickerList");
            picker.SetBinding(Picker.SelectedIndexProperty, "SelectedIndex");

            layout.Children.Add(icon);
            layout.Children.Add(picker);

            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // Tapping anywhere in the icon row focuses the hidden picker on the main thread, which
            // opens its list.
            tapGestureRecognizer.Tapped += (sender, e) =>
            {
                MainThreadHelper.CheckedInvokeOnMainThread(() =>
                {
                    picker.Focus();
                }, false);
            };
            layout.GestureRecognizers.Add(tapGestureRecognizer);

            return layout;
        }

        private void InputTextChanged(object sender, TextChangedEventArgs e)
        {
            ParkingPageController.SetNameFilter(e.NewTextValue);
        }

        /// <summary>
        /// Keeps the header underline, the controller mode and the entry text in step; clearing a
        /// typed filter such as "abc" raises TextChanged, so the controller's name filter is reset
        /// to "" for the new mode.
        /// </summary>
        private void ChangeMode(ParkingListMode newMode)
        {
            _headerView.ChangeMode(newMode);
            ParkingPageController.ChangeMode(newMode);
            _pointInput.Text = "";
        }

        private View GetParkingListView()
        {
            _listView = new ListView
            {
                ItemTemplate = new DataTemplate(typeof(ParkingObjectViewCell)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SelectionMode = ListViewSelectionMode.Single,
            };

            _listView.SetBinding(ListView.ItemsSourceProperty, "CurrentParkingObjList");
            // TwoWay, so a tap in the list writes the item back to the view model's SelectedItem,
            // and a value set by the view model selects the row.
            _listView.SetBinding(ListView.SelectedItemProperty, "SelectedItem", BindingMode.TwoWay);

            _listView.IsPullToRefreshEnabled = true;
            // Pull-to-refresh runs the controller's command; the handlers below end the spinner
            // when ParkingManager reports success or failure.
            _listView.RefreshCommand = ParkingPageController.RefreshParkingObjectsCommand;

            if (_listView.IsRefreshing)
            {
                _listView.EndRefresh();
            }
            
            return _listView;
        }

        /// <summary>
        ///     A label telling the user that no results were found
        /// </summary>
        private View GetNoStationsFoundErrorView()
        {
            Label label = new Label
            {
                Text = I18n.Get("Parking_NoResultsFound"),
                Margin = new Thickness(10, 40, 10, 0),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false
            };

            label.SetBinding(Label.IsVisibleProperty, "NoStationsFoundErrorVisibility");

            return label;
        }

        /// <summary>
        /// Two tab-like headers, Bike and Ride on the left and Park and Ride on the right, each
        /// with an underline that marks the active mode.
        /// </summary>
        private class HeaderView : ContentView
        {
            /// <summary>
            /// Set by the page; a tap on either header calls it with that header's mode.
            /// </summary>
            public Action<ParkingListMode> OnModeClicked;
            private readonly View _underlineParkAndRide;
            private readonly View _underlineBikeAndRide;

            public HeaderView()
            {
                // Missing resource keys fall back to white here and to black for the text colour.
                if (!Application.Current.Resources.TryGetValue("PrimaryColor", out var parkingViewBackgroundColor))
                {
                    parkingViewBackgroundColor = Color.White;
                }

                if (!Application.Current.Resources.TryGetValue("ToolbarElementColor", out var parkingViewTextColor))
                {
                    parkingViewTextColor = Color.Black;
                }

                _underlineParkAndRide = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"],
                    HeightRequest = 3,
                    Margin = new Thickness(0, -3, 0, 0)
                };

                _underlineBikeAndRide = new BoxView
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"],
                    HeightRequest = 3,
                    Margin = new Thickness(0, -3, 0, 0)
                };

                Grid layout = new Grid();
                layout.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });
                layout.ColumnDefinitions.Add(new ColumnDefinition
                {
                    Width = GridLength.Star
                });
                layout.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto
                });

                StackLayout column1 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        GetHeaderEntryView(I18n.Get("ParkingPage_BikeAndRide"), (Color)parkingViewTextColor, ParkingListMode.BikeAndRide),
                         _underlineBikeAndRide
                    }
                };

                StackLayout column2 = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Children = {
                        GetHeaderEntryView(I18n.Get("ParkingPage_ParkAndRide"), (Color)parkingViewTextColor, ParkingListMode.ParkAndRide),
                        _underlineParkAndRide
                    }
                };

                layout.Children.Add(column1, 0, 0);
                layout.Children.Add(column2, 1, 0);

                Content = layout;
            }

            private View GetHeaderEntryView(string labelText, Color textColor, ParkingListMode mode)
            {
                ContentView view = new ContentView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(0, 8)
                };

                Label label = new Label
                {
                    HorizontalOptions = LayoutOptions.Center,
                    FontSize = 18,
                    TextColor = textColor,
                    Text = labelText
                };

                view.Content = label;

                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                // A tap only reports the mode; the underline changes when the page calls
                // ChangeMode back.
                tapGestureRecognizer.Tapped += (sender, e) => { InternalChangeMode(mode); };
                view.GestureRecognizers.Add(tapGestureRecognizer);

                return view;
            }

            private void InternalChangeMode(ParkingListMode mode)
            {
                OnModeClicked?.Invoke(mode);
            }

            public void ChangeMode(ParkingListMode mode)
            {
                // Exactly one underline shows per mode; for example, ParkAndRide shows
                // _underlineParkAndRide and hides _underlineBikeAndRide.
                _underlineParkAndRide.IsVisible = mode == ParkingListMode.ParkAndRide ? true : false;
                _underlineBikeAndRide.IsVisible = mode == ParkingListMode.BikeAndRide ? true : false;
            }
        }


        private void OnFavouritesChanged(object sender, ParkingObjectViewModel e)
        {
            // Scrolls the changed item to the top of the list without animation.
            _listView.ScrollTo(e, ScrollToPosition.Start, false);
        }

        private void OnParkingObjectsUpdate(object sender, EventArgs e)
        {
            // UI work is moved to the main thread; _listView may still be null if the event fires
            // before InitContent has built it.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if(_listView != null && _listView.IsRefreshing)
                {
                    _listView.EndRefresh();
                }
                // The new DefaultPageController serves only as the sender object for the
                // "HideProgressView" message.
                MessagingCenter.Send<object>(new DefaultPageController(), "HideProgressView");
            });
        }

        private void OnParkingObjectsUpdateFailed(object sender, HttpRequest e)
        {
            // The failure may arrive off the UI thread, so refreshing, the progress view and the
            // alert are handled on the main thread, as in the success handler.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_listView != null && _listView.IsRefreshing)
                {
                    _listView.EndRefresh();
                }
                MessagingCenter.Send<object>(new DefaultPageController(), "HideProgressView");
                // Picks the description by connectivity: with no internet access the no-connection
                // text is shown, otherwise the Http0 text, both under the same header.
                if (!DependencyService.Get<INetworkInformation>(DependencyFetchTarget.NewInstance).HasInternetAccess())
                {
                    await Application.Current.MainPage.DisplayAlert(I18n.Get("Error_NoConnectionToServer_Header"), I18n.Get("Error_NoConnectionToServer_Description"), I18n.Get("Confirm"));
                }
                else
                {
                    await Application.Current.MainPage.DisplayAlert(I18n.Get("Error_NoConnectionToServer_Header"), I18n.Get("Error_Http0_Description"), I18n.Get("Confirm"));
                }
            });
        }
    }
}
