/*
 * Builds an on-demand booking form for one trip and line: trip origin and destination bound to a
 * view model, an e-mail entry, passenger and wheelchair count pickers, and cancel and book
 * buttons. The constructor sets the view model, CreatePageLayout builds the controls, and
 * OnAppearing and FillFormWithEvletroProfile prefill the entries from stored booking info and the
 * profile. Booking checks the required entries, saves the form under the global key
 * "CURRENT_USER_INFO", pops the page and raises OnBookingClicked with the line. Cancel pops the
 * page without saving anything.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Evletro.Companion.Booking;
using Evletro.Companion.ViewModels.Booking;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using I18n = Com.Evletro.Common.I18n;
using EvletroEventArgs = Com.Evletro.Common.EvletroEventArgs;
using EvletroProfile = Evletro.Companion.EvletroProfile;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class BookingOnDemandBookingPage : EvletroAnchorPage
    {
        /// <summary>
        /// The type CreateInstance builds. Pointing it at a derived type that has a (Trip, Line)
        /// constructor makes the factory return that type, and the cast in CreateInstance requires
        /// it to be this class or one derived from it.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(BookingOnDemandBookingPage);

        protected ScrollView _rootLayout;
        /// <summary>
        /// This class never creates name or phone entries, so these two fields stay null unless a
        /// derived class assigns them. Every use of them is null-guarded, so the page still works
        /// without them.
        /// </summary>
        protected EvletroEntry _nameEntry;
        protected EvletroEntry _phoneEntry;
        protected EvletroEntry _mailEntry;
        protected Picker _passengerCountPicker;
        protected Picker _wheelChairCountPicker;

        /// <summary>
        /// Raised only after a successful booking click; its args carry the view model's Line.
        /// </summary>
        public event EventHandler OnBookingClicked;

        public static BookingOnDemandBookingPage CreateInstance(Trip trip, Line line)
        {
            // Builds through reflection rather than with new, so a replaced TEMPLATE_TYPE takes
            // effect for every caller.
            return (BookingOnDemandBookingPage)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { trip, line });
        }

        public BookingOnDemandBookingPage(Trip trip, Line line)
        {
            this._analyticsPageName = "BookingOnDemandBookingPage";

            // Set before InitializeComponent so the OriginText, DestinationText and date-time
            // bindings resolve against this view model.
            this.BindingContext = new BookingOnDemandBookingPageViewModel(trip, line);
            InitializeComponent();
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Name and phone are overwritten on every appearance. The mail entry is filled only
            // while it is still empty, so a profile e-mail or a typed address survives a return to
            // the page.
            BookingUserInfo bookingUserInfo = BookingManager.Instance.GetBookingUserInfo();
            if (this._nameEntry != null)
            {
                this._nameEntry.Text = bookingUserInfo.Name;
            }
            if (this._phoneEntry != null)
            {
                this._phoneEntry.Text = bookingUserInfo.Telephone;
            }
            if (this._mailEntry != null && this._mailEntry.Text == null)
            {
                this._mailEntry.Text = bookingUserInfo.EMailAdress;
            }
        }

        protected override View CreatePageLayout()
        {
            Title = I18n.I18n.Get("Title_BookingOnDemandBookingPage");
            StackLayout rootStackLayout = new StackLayout();

            // Trip Information
            Label tripInfoLabel = new Label
            {
                Text = I18n.I18n.Get("BookingOnDemand_Trip_Label"),
                Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            tripInfoLabel.SetAutomationProperties("BookingOnDemandPage.Label.Trip");
            rootStackLayout.Children.Add(tripInfoLabel);

            // Four auto rows: origin label and time in row 0, origin place in row 1, destination
            // label and time in row 2, destination place in row 3. The fixed 90-unit first column
            // keeps the captions aligned.
            var tripGrid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 90 },
                    new ColumnDefinition { Width = GridLength.Auto },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            Label originLabel = new Label
            {
                Text = I18n.I18n.Get("Origin"),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            originLabel.SetAutomationProperties("BookingOnDemandPage.Label.From");
            tripGrid.Children.Add(originLabel, 0, 0);

            Label originDateTimeLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            originDateTimeLabel.SetAutomationProperties("BookingOnDemandPage.Label.OriginDateTime");
            originDateTimeLabel.SetBinding(Label.FormattedTextProperty, new Binding("OriginDateTimeText"));
            tripGrid.Children.Add(originDateTimeLabel, 1, 0);

            Label originLocationNameLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 10, 10)
            };
            originLocationNameLabel.SetAutomationProperties("BookingOnDemandPage.Label.Origin");
            originLocationNameLabel.SetBinding(Label.FormattedTextProperty, new Binding("OriginText"));
            tripGrid.Children.Add(originLocationNameLabel, 1, 1);

            Label destinationLabel = new Label
            {
                Text = I18n.I18n.Get("Destination"),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            destinationLabel.SetAutomationProperties("BookingOnDemandPage.Label.To");
            tripGrid.Children.Add(destinationLabel, 0, 2);

            Label destinationDateTimeLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            destinationDateTimeLabel.SetAutomationProperties("BookingOnDemandPage.Label.DestinationDateTime");
            destinationDateTimeLabel.SetBinding(Label.FormattedTextProperty, new Binding("DestinationDateTimeText"));
            tripGrid.Children.Add(destinationDateTimeLabel, 1, 2);

            Label destinationLocationNameLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 10, 10)
            };
            destinationLocationNameLabel.SetAutomationProperties("BookingOnDemandPage.Label.Destination");
            destinationLocationNameLabel.SetBinding(Label.FormattedTextProperty, new Binding("DestinationText"));
            tripGrid.Children.Add(destinationLocationNameLabel, 1, 3);

            rootStackLayout.Children.Add(tripGrid);

            // User Information
            Label userInfoLabel = new Label
            {
                Text = I18n.I18n.Get("BookingOnDemand_Person_Label"),
                Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            userInfoLabel.SetAutomationProperties("BookingOnDemandPage.Label.Person");
            rootStackLayout.Children.Add(userInfoLabel);

            // Three rows are defined, but only row 2 holds children here. The star column lets the
            // mail entry take the remaining width.
            Grid userGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = 100 },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            Label mailLabel = new Label
            {
                Text = I18n.I18n.Get("BookingOnDemand_Mail_Label") + ":",
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            mailLabel.SetAutomationProperties("BookingOnDemandPage.Label.Mail");
            userGrid.Children.Add(mailLabel, 0, 2);

            // Kept in a field because OnAppearing, FillFormWithEvletroProfile, validation and
            // saveUserInfo all read or write it.
            _mailEntry = new EvletroEntry
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
                TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                ClearTextIcon = "close",
                Keyboard = Keyboard.Email,
            };
            _mailEntry.SetAutomationProperties("BookingOnDemandPage.Entry.Mail");
            userGrid.Children.Add(_mailEntry, 1, 2);

            rootStackLayout.Children.Add(userGrid);

            Label bookingTitleLabel = new Label
            {
                Text = I18n.I18n.Get("BookingOnDemand_Booking_Label"),
                Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                Margin = 10
            };
            bookingTitleLabel.SetAutomationProperties("BookingOnDemandPage.Label.Booking");
            rootStackLayout.Children.Add(bookingTitleLabel);

            Grid bookingGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            Label passengerCountLabel = new Label
            {
                Text = I18n.I18n.Get("BookingOnDemand_PassegerCount_Label"),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };
            passengerCountLabel.SetAutomationProperties("BookingOnDemandPage.Label.PassengerCount");
            bookingGrid.Children.Add(passengerCountLabel, 0, 0);

            // Range(0, 2) gives {0, 1}, which matches the default passenger count of 1. The picker
            // is created before the passenger picker because the passenger change handler rewrites
            // its items.
            int[] wheelChairCountData = Enumerable.Range(0, 2).ToArray();
            _wheelChairCountPicker = new Picker
            {
                Title = I18n.I18n.Get("BookingOnDemand_Wheelchair_Label"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0),
                ItemsSource = wheelChairCountData,
            };
            _wheelChairCountPicker.SetAutomationProperties("BookingOnDemandPage.Entry.WheelChairCount");

            _wheelChairCountPicker.SelectedIndex = 0;

            // Range(1, 4) gives {1, 2, 3, 4}. Index 0 selects 1 passenger.
            int[] passengerCountData = Enumerable.Range(1, 4).ToArray();
            _passengerCountPicker = new Picker
            {
                Title = I18n.I18n.Get("BookingOnDemand_PassegerCount_Label"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0),
                ItemsSource = passengerCountData,
            };
            _passengerCountPicker.SetAutomationProperties("BookingOnDemandPage.Entry.PassengerCount");

            _passengerCountPicker.SelectedIndex = 0;

            // The handler is attached after SelectedIndex is set to 0, so the initial selection
            // does not fire it.
            _passengerCountPicker.SelectedIndexChanged += (sender, e) =>
            {
                // Limits wheelchairs to at most the passenger count. For example, picking 3
                // passengers gives Range(0, 4) = {0, 1, 2, 3}. The index is then reset to 0,
                // because the old selection may no longer exist in the new list.
                _wheelChairCountPicker.ItemsSource = Enumerable.Range(0, (int)_passengerCountPicker.SelectedItem + 1).ToArray();
                _wheelChairCountPicker.SelectedIndex = 0;
            };

            bookingGrid.Children.Add(_passengerCountPicker, 0, 1);

            Label wheelChairCountLabel = new Label
            {
                Text = I18n.I18n.Get("BookingOnDemand_Wheelchair_Label"),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 10, 10, 0)
            };
            wheelChairCountLabel.SetAutomationProperties("BookingOnDemandPage.Label.Wheelchair");
            bookingGrid.Children.Add(wheelChairCountLabel, 0, 2);

            bookingGrid.Children.Add(_wheelChairCountPicker, 0, 3);

            rootStackLayout.Children.Add(bookingGrid);

            // Button Bar
            Grid buttonBarGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star },
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                }
            };

            EvletroButton cancelButton = new EvletroButton(I18n.I18n.Get("BookingOnDemand_Cancel_Button"));
            cancelButton.Clicked += CancelButton_Clicked;
            buttonBarGrid.Children.Add(cancelButton, 0, 0);

            EvletroButton bookingButton = new EvletroButton(I18n.I18n.Get("BookingOnDemand_Booking_Button"));
            bookingButton.Clicked += BookingButton_Clicked;
            buttonBarGrid.Children.Add(bookingButton, 1, 0);

            rootStackLayout.Children.Add(buttonBarGrid);

            _rootLayout = new ScrollView
            {
                Content = rootStackLayout
            };

            // Runs after _mailEntry exists, so the profile fill can reach it. Because it then
            // leaves Text non-null, OnAppearing will not replace the profile e-mail.
            if (AppConfig.Instance.BookingOnDemandConfig.Booking_EnablePersonalisation)
            {
                FillFormWithEvletroProfile();
            }

            return _rootLayout;
        }

        protected void FillFormWithEvletroProfile()
        {
            EvletroProfile.EvletroProfile evletroProfile = EvletroProfile.EvletroProfileManager.Instance.GetEvletroProfile();

            // The name is filled only when both first and last name are present, joined by one
            // space, for example "Ann" and "Lee" become "Ann Lee".
            if (this._nameEntry != null && evletroProfile.PersonalData != null && evletroProfile.PersonalData.FirstName != null && evletroProfile.PersonalData.LastName != null)
            {
                this._nameEntry.Text = evletroProfile.PersonalData.FirstName + " " + evletroProfile.PersonalData.LastName;
            }
            // The top-level profile e-mail takes precedence and stays editable.
            if (this._mailEntry != null && evletroProfile.Email != null)
            {
                this._mailEntry.Text = evletroProfile.Email;
            }
            else if (this._mailEntry != null)
            {
                // A personal-data e-mail is used only when the top-level one is null. The entry is
                // then locked by disabling it and removing its clear icon.
                if (evletroProfile.PersonalData?.Email != null)
                {
                    this._mailEntry.Text = evletroProfile.PersonalData.Email;
                    this._mailEntry.ClearTextIcon = "";
                    this._mailEntry.IsEnabled = false;
                }
            }
        }

        protected void BookingButton_Clicked(object sender, EventArgs e)
        {
            bool missingElements = false;
            // Each empty field appends its label plus ", " to this hint. A value that is null or
            // only whitespace counts as empty.
            string snackbarText = I18n.I18n.Get("BookingOnDemand_EmptyRequiredFieldsHint");
            if (this._nameEntry != null)
            {
                if (this._nameEntry.Text == null || this._nameEntry.Text.Trim().Length == 0)
                {
                    snackbarText = snackbarText + I18n.I18n.Get("BookingOnDemand_Name_Label") + ", ";
                    missingElements = true;
                }
            }
            if (this._phoneEntry != null)
            {
                if (this._phoneEntry.Text == null || this._phoneEntry.Text.Trim().Length == 0)
                {
                    snackbarText = snackbarText + I18n.I18n.Get("BookingOnDemand_Telephone_Label") + ", ";
                    missingElements = true;
                }
            }
            if (this._mailEntry != null)
            {
                if (this._mailEntry.Text == null || this._mailEntry.Text.Trim().Length == 0)
                {
                    snackbarText = snackbarText + I18n.I18n.Get("BookingOnDemand_Mail_Label") + ", ";
                    missingElements = true;
                }
            }

            if (missingElements)
            {
                // At least one ", " was appended whenever missingElements is true, so cutting the
                // last two characters always removes exactly that trailing separator. For example,
                // hint + "Mail, " becomes hint + "Mail".
                snackbarText = snackbarText.Substring(0, snackbarText.Length - 2);
                SetSnackbar(snackbarText, EvletroSnackbar.SnackbarDuration.Short);
            }
            else
            {
                // The form is saved before the page is popped and before the event fires. PopAsync
                // is not awaited, so listeners run while navigation is still in progress.
                this.saveUserInfo();
                NavigationManager.Instance.PopAsync();

                // The line is taken from the view model built in the constructor, the same one
                // passed to CreateInstance.
                Line line = ((BookingOnDemandBookingPageViewModel)this.BindingContext).Line;

                EvletroEventArgs.EvletroEventArgs args = new EvletroEventArgs.EvletroEventArgs("");
                args.SetParameter(EvletroEventArgs.EvletroEventArgsAction.LINE, line);

                OnBookingClicked?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Virtual so a derived page can store extra fields. Missing entries or null text become ""
        /// rather than null.
        /// </summary>
        protected virtual void saveUserInfo()
        {
            // The SelectedItem values unbox directly to int because both pickers' ItemsSource are
            // int arrays.
            int passengerCountValue = ((int)_passengerCountPicker.SelectedItem);
            int wheelchairCountValue = ((int)_wheelChairCountPicker.SelectedItem);

            BookingUserInfo bookingUserInfo = new BookingUserInfo
            {
                Name = this._nameEntry == null || this._nameEntry.Text == null ? "" : this._nameEntry.Text,
                Telephone = this._phoneEntry == null || this._phoneEntry.Text == null ? "" : this._phoneEntry.Text,
                EMailAdress = this._mailEntry == null || this._mailEntry.Text == null ? "" : this._mailEntry.Text,
                PassengerCount = passengerCountValue,
                WheelchairCount = wheelchairCountValue
            };

            // Replaces any previous value stored under this key.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("CURRENT_USER_INFO", bookingUserInfo);
        }

        protected void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Leaves the stored user info untouched and raises no event.
            NavigationManager.Instance.PopAsync();
        }
    }
}
