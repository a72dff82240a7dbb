/*
 * Shows the user's on-demand bookings, with an optional profile tab and a login gate. The page
 * builds its views in code and passes all loading to a BookingOnDemandPageController, which
 * reports results back through OnCommandTriggered. Two config flags shape the page.
 * Booking_EnablePersonalisation adds the tab bar, the profile labels and the login requirement,
 * and chooses synced trips over trips stored on the device. BookingOnDemand_UsePagination adds a
 * load-more footer and paged loading. Returning from the OAuth login page triggers a profile
 * fetch, and OnAppearing calls Refresh to choose between the login button and the content.
 */
using System;
using Xamarin.Forms;

using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Behaviours;
using Com.Evletro.Common.Converters;
using Com.Evletro.Common.Booking;
using Com.Evletro.Common.Views;

using Evletro.Companion.Util;
using EvletroProfile = Evletro.Companion.EvletroProfile;

namespace Com.Evletro.Companion.Template.Page {
    public partial class BookingOnDemandPage : EvletroAnchorPage, PageControllerListener {

        /// <summary>
        /// Loads and holds the booked trips and profile data, and reports back to this page as its
        /// listener.
        /// </summary>
        protected BookingOnDemandPageController _BookingOnDemandPageController;

        public BookingOnDemandPage() {
            _analyticsPageName = "BookingOnDemandPage";

            _BookingOnDemandPageController = new BookingOnDemandPageController();
            // The listener is set before any load is requested, so every result the controller
            // produces reaches OnCommandTriggered on this page.
            _BookingOnDemandPageController.ControllerListener = this;

            InitializeComponent();
            Title = I18n.Get("Sidebar_BookingOnDemand");

            // Binds the list to the controller's BookedTrips collection, which may still be empty
            // here, and sets the empty-list text and load-more button to match that state.
            ShowBookedTrips();
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType) {
            base.OnNavigatedTo(mode, previousPageType);
            // Coming back from the OAuth login page with both token parts stored globally means a
            // login has just finished. The stored token and its type are packed into an
            // AccessToken and used to fetch the profile instead of reloading trips.
            if (typeof(BookingOnDemandLoginOAuthPage).Equals(previousPageType) && GlobalDataManager.Instance.HasGlobalValue("bookingondemand_access_token") && GlobalDataManager.Instance.HasGlobalValue("bookingondemand_token_type")) {
                var accessToken = new EvletroProfile.AccessToken();
                accessToken.Token = (string) GlobalDataManager.Instance.GetGlobalValue("bookingondemand_access_token");
                accessToken.TokenType = (string) GlobalDataManager.Instance.GetGlobalValue("bookingondemand_token_type");
                _BookingOnDemandPageController.GetProfile(accessToken);
            } else {
                // Any other arrival reloads trips. With personalisation, synced trips are fetched
                // either paged or all at once; without it, only trips kept on the device are read.
                if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation) {
                    // The count is reset before either synced load, so each navigation starts the
                    // trip count afresh rather than carrying it over from an earlier visit.
                    _BookingOnDemandPageController.ResetTripCount();
                    if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_UsePagination) {
                        _BookingOnDemandPageController.GetSyncedBookedTripWithLimit();
                    } else {
                        _BookingOnDemandPageController.GetSyncedBookedTrips();
                    }
                } else {
                    _BookingOnDemandPageController.GetBookedTripsOnDevice();
                }
            }
            // Every navigation ends on the booked-trips tab, whichever branch ran above.
            SwitchToBookedTrips();
        }

        protected override void OnAppearing() {
            base.OnAppearing();
            // Validity is checked before Refresh because Refresh chooses between the login button
            // and the content from the profile's current access token.
            _BookingOnDemandPageController.CheckValidity();
            Refresh();
        }

        /// <summary>
        /// Builds the whole view tree in code, and two config flags decide which optional parts
        /// exist. The tab bar and profile labels are built only with personalisation, and the
        /// load-more footer only with pagination. Fields for parts that are not built stay null,
        /// which the null checks in SwitchToBookedTrips and UpdateLoadMoreButton depend on.
        /// </summary>
        protected override View CreatePageLayout() {
            // Root layout
            _rootLayout = new StackLayout {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _rootLayout.SetAutomationProperties("BookingOnDemand.Page");

            // Main content
            _mainContent = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _rootLayout.Children.Add(_mainContent);

            // The tab bar is a grid with two equal star columns. Each underline is placed in row 1
            // beneath its tab, below the row of tab labels.
            if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation) {

                // Nav layout
                Grid navLayout = new Grid {
                    RowSpacing = 0,
                    ColumnSpacing = 0,
                    ColumnDefinitions = {
                        new ColumnDefinition {Width = GridLength.Star},
                        new ColumnDefinition {Width = GridLength.Star}
                    },
                    RowDefinitions = {
                        new RowDefinition {Height = GridLength.Auto}
                    },
                    BackgroundColor = (Color)Application.Current.Resources["SecondaryColor"]
                };

#region Nav Bar

                // Booked Trips nav item
                var bookedTripsNavItem = new Label {
                    HorizontalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    FontAttributes = FontAttributes.Bold,
                    Margin = EvletroThickness.Thickness(0, 0, 0, 0),
                    Text = I18n.Get("BookingOnDemand_Tab_BookedTrips"),
                    TextColor = Color.White
                };

                // Container for booked trips nav item
                var bookedTripsNavItemContainer = new ContentView {
                    Padding = new Thickness(10, 10, 10, 0),
                    Content = bookedTripsNavItem
                };

                // Tap handler for booked trips nav item
                var bookedTripsNavItemTapGestureRecognizer = new TapGestureRecognizer();
                // Tapping the left tab shows the trips layout and moves the underline.
                bookedTripsNavItemTapGestureRecognizer.Tapped += (sender, e) => { SwitchToBookedTrips(); };
                bookedTripsNavItemContainer.GestureRecognizers.Add(bookedTripsNavItemTapGestureRecognizer);

                // Add booked trips nav item to the nav bar
                navLayout.Children.Add(bookedTripsNavItemContainer);

                // Underline for the booked trips nav item
                _profileTabUnderline = new BoxView {
                    HeightRequest = 4,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)Application.Current.Resources["AccentColor"]
                };
                // _profileTabUnderline sits in column 0, under the booked-trips tab, and starts
                // visible, which marks that tab as active at first.
                _profileTabUnderline.SetValue(Grid.RowProperty, 1);
                navLayout.Children.Add(_profileTabUnderline);

                // ProfileSettings nav item
                var profileNavItem = new Label {
                    HorizontalOptions = LayoutOptions.Center,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    FontAttributes = FontAttributes.Bold,
                    Margin = EvletroThickness.Thickness(0, 0, 0, 0),
                    Text = I18n.Get("BookingOnDemand_Tab_Profile"),
                    TextColor = Color.White
                };

                // Container for profile nav item
                var profileNavItemContainer = new ContentView {
                    Padding = new Thickness(10, 10, 10, 0),
                    Content = profileNavItem
                };
                profileNavItemContainer.SetValue(Grid.ColumnProperty, 1);

                // Tap handler for profile nav item
                bookedTripsNavItemTapGestureRecognizer = new TapGestureRecognizer();
                // The local variable is reassigned to a new recognizer. The first recognizer stays
                // attached to the booked-trips container, so each tab keeps its own handler.
                bookedTripsNavItemTapGestureRecognizer.Tapped += (sender, e) => { SwitchToProfile(); };
                profileNavItemContainer.GestureRecognizers.Add(bookedTripsNavItemTapGestureRecognizer);

                // Add profile nav item to the nav bar
                navLayout.Children.Add(profileNavItemContainer);

                // Underline for the profile nav item
                _bookedTripsTabUnderline = new BoxView {
                    HeightRequest = 4,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)Application.Current.Resources["AccentColor"],
                    IsVisible = false
                };
                // _bookedTripsTabUnderline sits in column 1 under the profile tab and starts
                // hidden. SwitchToProfile shows it and hides the column-0 underline.
                _bookedTripsTabUnderline.SetValue(Grid.ColumnProperty, 1);
                _bookedTripsTabUnderline.SetValue(Grid.RowProperty, 1);
                navLayout.Children.Add(_bookedTripsTabUnderline);

#endregion

                _mainContent.Children.Add(navLayout);
            }

            // Booked Trips layout
            _bookedTripsLayout = new StackLayout {
                VerticalOptions = LayoutOptions.FillAndExpand,
            };
            _mainContent.Children.Add(_bookedTripsLayout);

            // Empty list text
            _emptyListText = new Label {
                Text = I18n.Get("BookingOnDemand_EmptyBookingList"),
                Margin = 10,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };
            // The empty-list text sits above the list in the same layout, so the two show and hide
            // together with the trips tab.
            _bookedTripsLayout.Children.Add(_emptyListText);

            // Booked trips list
            _bookedTripsList = new ListView(ListViewCachingStrategy.RetainElement) {
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _bookedTripsList.SetAutomationProperties("BookingOnDemandPage.ListView.BookedTrips");
            _bookedTripsLayout.Children.Add(_bookedTripsList);

            // Add load more bookings button if pagination is used
            if (AppConfig.Instance.BookingOnDemandConfig.BookingOnDemand_UsePagination) {
                // With pagination the button is the list footer, so it appears after the last
                // trip. UpdateLoadMoreButton hides it once fewer trips are loaded than the
                // controller's limit.
                _loadMoreBookingsButton = new EvletroButton(I18n.Get("BookingOnDemand_Load_More_Bookings")) {
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Center
                };
                _loadMoreBookingsButton.Clicked += OnLoadMoreBookingsButtonClicked;
                _bookedTripsList.Footer = _loadMoreBookingsButton;
            }

            // Profile layout
            _profileLayout = new Grid {
                ColumnDefinitions = {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions = {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Auto }
                },
                IsVisible = false
            };
            // The profile grid and the trips layout are siblings inside _mainContent, so hiding
            // _mainContent hides both at once.
            _mainContent.Children.Add(_profileLayout);

            // Profile data
            if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation) {

                // Profile - Name Label
                _nameLabel = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = EvletroThickness.Thickness(10, 10, 10, 0),
                    Text = I18n.Get("BookingOnDemand_Name_Label")
                };
                _profileLayout.Children.Add(_nameLabel, 0, 0);

                // Profile - Name Text
                _nameText = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = EvletroThickness.Thickness(10, 10, 10, 0)
                };
                _profileLayout.Children.Add(_nameText, 1, 0);

                // Profile - Birthday
                _birthdayLabel = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = EvletroThickness.Thickness(10, 10, 10, 0),
                    Text = I18n.Get("BookingOnDemand_Birthday_Label")
                };
                _profileLayout.Children.Add(_birthdayLabel, 0, 1);

                // Profile - Birthday
                _birthdayText = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = EvletroThickness.Thickness(10, 10, 10, 0)
                };
                _profileLayout.Children.Add(_birthdayText, 1, 1);

                // Profile - Profile - Email Label
                _emailLabel = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = EvletroThickness.Thickness(10, 10, 10, 0),
                    Text = I18n.Get("Email")
                };
                _profileLayout.Children.Add(_emailLabel, 0, 2);

                // Profile - Profile - Email Text
                _emailText = new Label {
                    HorizontalOptions = LayoutOptions.Start,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = EvletroThickness.Thickness(10, 10, 10, 0)
                };
                _profileLayout.Children.Add(_emailText, 1, 2);
            }

            // Logout button
            var logoutButton = new Button {
                Text = I18n.Get("BookingOnDemand_Logout"),
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };
            logoutButton.Clicked += OnLogoutButtonClicked;
            _profileLayout.Children.Add(logoutButton, 0, 3);

            // Login Page
            _loginButton = new EvletroButton(I18n.Get("BookingOnDemand_Login")) {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            _loginButton.Clicked += OnLoginButtonClicked;
            // The login button is a sibling of _mainContent under the root, not inside it, so
            // Refresh can hide all content and show only this button.
            _rootLayout.Children.Add(_loginButton);

            return _rootLayout;
        }

#region Page Controller Handlers

        /// <summary>
        /// Fills the profile labels from the stored profile's personal data, and shows each label
        /// pair only when its value is non-null. For example, a null FirstName and a LastName of
        /// "Doe" append as nothing, a space, then "Doe", and Trim yields "Doe". If both names are
        /// null the name pair is hidden. With no personal data at all, nothing changes and the
        /// labels keep their earlier values.
        /// </summary>
        private void SetPersonalData() {
            if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation) {
                if (EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile()?.PersonalData != null) {
                    if (EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().PersonalData.Email != null) {
                        _emailText.Text = EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().PersonalData.Email;
                        _emailText.IsVisible = true;
                        _emailLabel.IsVisible = true;
                    } else {
                        _emailText.IsVisible = false;
                        _emailLabel.IsVisible = false;
                    }
                    if (EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().PersonalData.FirstName != null ||
                        EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().PersonalData.LastName != null) {
                        var stringBuilder = new System.Text.StringBuilder();
                        stringBuilder.Append(EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().PersonalData.FirstName);
                        stringBuilder.Append(" ");
                        stringBuilder.Append(EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().PersonalData.LastName);
                        _nameText.Text = stringBuilder.ToString().Trim();
                        _nameText.IsVisible = true;
                        _nameLabel.IsVisible = true;
                    } else {
                        _nameText.IsVisible = false;
                        _nameLabel.IsVisible = false;
                    }
                    if (EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().PersonalData.Birthday != null) {
                        _birthdayText.Text = EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().PersonalData.Birthday;
                        _birthdayText.IsVisible = true;
                        _birthdayLabel.IsVisible = true;
                    } else {
                        _birthdayText.IsVisible = false;
                        _birthdayLabel.IsVisible = false;
                    }
                }
            }
        }

        private void OnLogoutButtonClicked(object sender, EventArgs e) {
            // Unsynced trips bring up a dialog offering Logout and Retry, and the controller's
            // HandleLogoutButtonActions handles the choice. Otherwise logout runs at once.
            if (_BookingOnDemandPageController.TripsNotSynced()) {
                ShowAlertDialog("", I18n.Get("BookingOnDemand_Logout_Voluntary_NotSyncedTrips"), I18n.Get("Logout"), I18n.Get("Retry"), _BookingOnDemandPageController.HandleLogoutButtonActions);
            } else {
                _BookingOnDemandPageController.Logout();
            }
        }

        private void OnLoginButtonClicked(object sender, EventArgs e) {
            // Login happens on the OAuth page. On return, OnNavigatedTo sees that page as the
            // previous page type and fetches the profile with the stored token.
            NavigationManager.Instance.PushAsync(new BookingOnDemandLoginOAuthPage());
        }

        /// <summary>
        /// Uses the same source choice as OnNavigatedTo but does not reset the trip count first.
        /// Without personalisation, it reads the trips stored on the device again.
        /// </summary>
        private void OnLoadMoreBookingsButtonClicked(object sender, System.EventArgs e) {
            if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation) {
                _BookingOnDemandPageController.GetSyncedBookedTripWithLimit();
            } else {
                _BookingOnDemandPageController.GetBookedTripsOnDevice();
            }
        }

#endregion

#region Booked Trips

        /// <summary>
        /// Safe to call more than once. Existing behaviours are cleared before the tap behaviour is
        /// added, so repeat calls never stack a second handler that would fire the command twice
        /// per tap.
        /// </summary>
        protected virtual void ShowBookedTrips() {
            if (_bookedTripsList != null) {
                _bookedTripsList.ItemTemplate = DataTemplateManager.Instance.BookedTripDataTemplate;
                _bookedTripsList.ItemsSource = _BookingOnDemandPageController.BookedTrips;

                // Forwards the list's ItemTapped event to the controller's BookedTripClickCommand,
                // converting the event args before they reach the command.
                var bookedTripsListBehavior = new EventToCommandBehaviour {
                    EventName = "ItemTapped",
                    Command = _BookingOnDemandPageController.BookedTripClickCommand,
                    EventArgsConverter = new ItemTappedEventArgsConverter()
                };
                _bookedTripsList.Behaviors.Clear();
                _bookedTripsList.Behaviors.Add(bookedTripsListBehavior);
            }

            UpdateEmptyListTextStatus();
            UpdateLoadMoreButton();
        }

#endregion

#region UI Wrangling Stuff

        private void SwitchToBookedTrips() {
            // Both underlines are null when personalisation is off and no tab bar exists. The two
            // layouts are always built, so they need no check.
            if (_bookedTripsTabUnderline != null && _profileTabUnderline != null) {
                _bookedTripsTabUnderline.IsVisible = false;
                _profileTabUnderline.IsVisible = true;
            }
            _bookedTripsLayout.IsVisible = true;
            _profileLayout.IsVisible = false;
        }

        /// <summary>
        /// Needs no null checks because it is only reached from the profile tab's tap handler,
        /// which exists only when the tab bar and both underlines were built.
        /// </summary>
        private void SwitchToProfile() {
            _profileTabUnderline.IsVisible = false;
            _bookedTripsTabUnderline.IsVisible = true;
            _profileLayout.IsVisible = true;
            _bookedTripsLayout.IsVisible = false;
        }

        /// <summary>
        /// Controller callbacks are marshalled to the main thread before any view is touched.
        /// UPDATE_BOOKED_TRIPS assigns the list source again and re-evaluates the empty text and
        /// the load-more button. REFRESH reruns Refresh, ITEM_SELECTED opens the trip's detail
        /// page, and any other action is ignored.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd) {
            if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE_BOOKED_TRIPS)) {
                MainThreadHelper.InvokeOnMainThread(() => {
                    _bookedTripsList.ItemsSource = _BookingOnDemandPageController.BookedTrips;
                    UpdateEmptyListTextStatus();
                    UpdateLoadMoreButton();
                });
            } else if (cmd.CommandAction.Equals(EvletroCommandAction.REFRESH)) {
                MainThreadHelper.InvokeOnMainThread(() => {
                    Refresh();
                });
            } else if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED)) {
                // A tapped booked trip opens its details, where its booking can be cancelled.
                MainThreadHelper.InvokeOnMainThread(() => {
                    // The trip travels as the command's TRIP parameter and is cast to the Efa Trip
                    // type that MapDetailPage.CreateInstance expects.
                    NavigationManager.Instance.PushAsync(MapDetailPage.CreateInstance((Com.Evletro.Common.Efa.Basic.Trip)cmd.GetParameter(EvletroCommandParameter.TRIP), null));
                });
            }
        }

#endregion

        private void Refresh() {
            // Under personalisation, a profile without an access token shows only the login
            // button. The profile grid is hidden explicitly as well, so it stays hidden after a
            // later login.
            if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation && EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile().AccessToken == null) {
                _loginButton.IsVisible = true;
                _mainContent.IsVisible = false;
                _profileLayout.IsVisible = false;
            } else {
                _loginButton.IsVisible = false;
                _mainContent.IsVisible = true;
                if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation) {
                    if (EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile()?.PersonalData != null) {
                        // The profile grid takes the opposite visibility of the trips layout, so
                        // whichever tab was active stays active. It is only touched when personal
                        // data exists.
                        _profileLayout.IsVisible = !_bookedTripsLayout.IsVisible;
                        SetPersonalData();
                    }
                }
                UpdateEmptyListTextStatus();
                UpdateLoadMoreButton();
            }
        }

        protected void UpdateEmptyListTextStatus() {
            // Zero trips with the list visible shows the text. Any loaded trip, or a hidden list,
            // hides it.
            if (_BookingOnDemandPageController.BookedTrips.Count == 0 && _bookedTripsList.IsVisible) {
                _emptyListText.IsVisible = true;
            } else {
                _emptyListText.IsVisible = false;
            }
        }

        protected void UpdateLoadMoreButton() {
            if (_loadMoreBookingsButton != null) {
                // Taking a TripLimit of 10 as an example, 7 loaded trips hide the button, while 10
                // or more show it. The field is null when pagination is off, so nothing happens
                // then.
                if (_BookingOnDemandPageController.BookedTrips.Count < _BookingOnDemandPageController.TripLimit) {
                    _loadMoreBookingsButton.IsVisible = false;
                } else {
                    _loadMoreBookingsButton.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Holds the login button and _mainContent, which Refresh toggles against each other.
        /// </summary>
        private StackLayout _rootLayout;
        private StackLayout _mainContent;
        private StackLayout _bookedTripsLayout;
        private Grid _profileLayout;
        protected ListView _bookedTripsList;
        private Label _emptyListText;
        private EvletroButton _loginButton;
        /// <summary>
        /// Lives in column 1, under the profile tab, despite its name. It is null without
        /// personalisation.
        /// </summary>
        private BoxView _bookedTripsTabUnderline;
        /// <summary>
        /// Lives in column 0, under the booked-trips tab, despite its name. It is null without
        /// personalisation.
        /// </summary>
        private BoxView _profileTabUnderline;
        private Label _emailText;
        private Label _emailLabel;
        private Label _nameText;
        private Label _nameLabel;
        private Label _birthdayText;
        private Label _birthdayLabel;
        /// <summary>
        /// Built only when pagination is enabled, and otherwise null.
        /// </summary>
        private EvletroButton _loadMoreBookingsButton;
	}
}
