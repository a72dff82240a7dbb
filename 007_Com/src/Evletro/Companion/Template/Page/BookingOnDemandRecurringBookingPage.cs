/*
 * Lets the user turn one booked trip into a recurring booking: a Xamarin.Forms page showing the
 * trip's origin and destination with planned times, a name entry, a from/until date range, one
 * switch per weekday, and cancel and book buttons. The constructor builds the controller from the
 * booked trip and registers the page as its listener before FillLayout writes the trip labels.
 * Weekday switches pass day numbers to the controller as they are toggled, while the name and both
 * dates are handed over only when the book button is pressed. The controller reports validation
 * problems and completion back through OnCommandTriggered, which shows an alert for each known
 * action and leaves the page once booking has finished.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Evletro.Companion.Controller.Page;
using Evletro.Companion.ViewModels.Booking;
using Com.Evletro.Companion.Views;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{

    /// <summary>
    /// Implements PageControllerListener so the controller can report results to this page through
    /// OnCommandTriggered.
    /// </summary>
    public class BookingOnDemandRecurringBookingPage : EvletroAnchorPage, PageControllerListener
    {
        //Controller
        private BookingOnDemandRecurringBookingPageController _bookingOnDemandRecurringBookingPageController;

        //Layout
        private Grid _rootLayout;
        /// <summary>
        /// Both pickers are read only in BookingButton_Clicked, so the controller sees whatever
        /// dates are shown at the moment the book button is pressed.
        /// </summary>
        private DatePicker _fromPicker;
        private DatePicker _untilPicker;
        private DateTimeButton _fromButton;
        private DateTimeButton _untilButton;
        /// <summary>
        /// Must hold non-empty text before a booking is attempted; the text is passed to
        /// BookRecurringTrips.
        /// </summary>
        private EvletroEntry _nameEntry;
        /// <summary>
        /// Created in GetHeaderView and given its text once by FillLayout, as planned time followed
        /// by stop name.
        /// </summary>
        private Label _originNameLabel;
        private Label _destinationNameLabel;

        public BookingOnDemandRecurringBookingPage(BookedTrip bookedTrip) : base()
        {
            // The listener is set right after construction so any command the controller raises
            // reaches OnCommandTriggered.
            _bookingOnDemandRecurringBookingPageController = new BookingOnDemandRecurringBookingPageController(bookedTrip);
            _bookingOnDemandRecurringBookingPageController.ControllerListener = this;
            Title = I18n.Get("BookingOnDemandRecurringBookingPage_Title");
            // FillLayout writes to labels that only GetHeaderView creates, so the page layout must
            // already be built by the time this runs.
            FillLayout();
        }

        /// <summary>
        /// Five auto-height rows in a single star column stack the sections from top to bottom:
        /// header, date range, weekday switches, info text, buttons.
        /// </summary>
        protected override View CreatePageLayout()
        {
            _rootLayout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            _rootLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            _rootLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _rootLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _rootLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _rootLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _rootLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _rootLayout.Children.Add(GetHeaderView(), 0, 0);
            _rootLayout.Children.Add(GetTimeLayout(), 0, 1);
            _rootLayout.Children.Add(GetDaysView(), 0, 2);
            _rootLayout.Children.Add(GetInfoLabel(), 0, 3);
            _rootLayout.Children.Add(GetBookingButtons(), 0, 4);
            return _rootLayout;
        }
        private void FillLayout()
        {
            BookedTripViewModel bookedTripViewModel = _bookingOnDemandRecurringBookingPageController.BookedTripViewModel;
            // Times come from the original trip's planned departure and arrival stamps, so a label
            // reads the formatted time, one space, then the stop name.
            string originTime = DateTimeHelper.GetTimeString(bookedTripViewModel.BookedTrip.OriginalTrip.PlannedDepartureStamp);
            string destinationTime = DateTimeHelper.GetTimeString(bookedTripViewModel.BookedTrip.OriginalTrip.PlannedArrivalStamp);
            _originNameLabel.Text = originTime + " " + bookedTripViewModel.OriginName;
            _destinationNameLabel.Text = destinationTime + " " + bookedTripViewModel.DestinationName;
        }
        private Grid GetHeaderView()
        {
            Grid headerLayout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Margin = 10 };
            headerLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            headerLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            headerLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            //Name
            StackLayout nameView = new StackLayout { Orientation = StackOrientation.Horizontal };
            Label nameLabel = new Label { Text = I18n.Get("Name") + ":", VerticalOptions = LayoutOptions.Center, Style = Application.Current.Resources["LabelMediumStyle"] as Style, FontAttributes = FontAttributes.Bold };
            _nameEntry = new EvletroEntry { VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.FillAndExpand, Margin = EvletroThickness.Thickness(12, 6, 12, 6), BackgroundColor = Color.LightGray };

            nameView.Children.Add(nameLabel);
            nameView.Children.Add(_nameEntry);

            //Name Origin and Name Destination
            Grid namesView = new Grid();
            // Two auto-width columns hold a bold caption and its value; row 0 is the start, row 1
            // the destination.
            namesView.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            namesView.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            namesView.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            namesView.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            Label originLabel = new Label { Text = I18n.Get("Start") + ":", Style = Application.Current.Resources["LabelMediumStyle"] as Style, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            _originNameLabel = new Label { Margin = 5 };

            namesView.Children.Add(originLabel, 0, 0);
            namesView.Children.Add(_originNameLabel, 1, 0);


            Label destinationLabel = new Label { Text = I18n.Get("Destination") + ":", Style = Application.Current.Resources["LabelMediumStyle"] as Style, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center };
            _destinationNameLabel = new Label { Margin = 5 };

            namesView.Children.Add(destinationLabel, 0, 1);
            namesView.Children.Add(_destinationNameLabel, 1, 1);


            headerLayout.Children.Add(nameView, 0, 0);
            headerLayout.Children.Add(namesView, 0, 1);
            return headerLayout;
        }
        private Grid GetTimeLayout()
        {
            Grid timeLayout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Start, Padding = EvletroThickness.Thickness(5, 0, 5, 0) };
            timeLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            timeLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            timeLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            timeLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            timeLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            Label fromLabel = new Label { Text = I18n.Get("BookingOnDemand_From") + ":", VerticalOptions = LayoutOptions.Center };
            // From starts tomorrow and can be set no earlier than that; until starts a day later;
            // both are capped three months ahead. For example, opened on the 10th, the defaults
            // are the 11th and the 12th. The pickers are not linked, so a later from date is left
            // for the controller to report.
            _fromPicker = new DatePicker { Date = DateTime.Now.AddDays(1), MaximumDate = DateTime.Now.AddMonths(3), MinimumDate = DateTime.Now.AddDays(1), Margin = EvletroThickness.Thickness(5, 0, 5, 0) };
            Label untilLabel = new Label { Text = I18n.Get("BookingOnDemand_Until") + ":", VerticalOptions = LayoutOptions.Center };
            _untilPicker = new DatePicker { Date = DateTime.Now.AddDays(2), MaximumDate = DateTime.Now.AddMonths(3), MinimumDate = DateTime.Now.AddDays(2), Margin = EvletroThickness.Thickness(5, 0, 5, 0) };

            timeLayout.Children.Add(fromLabel, 0, 0);
            timeLayout.Children.Add(_fromPicker, 1, 0);
            timeLayout.Children.Add(untilLabel, 2, 0);
            timeLayout.Children.Add(_untilPicker, 3, 0);
            return timeLayout;
        }
        private Grid GetDaysView()
        {
            // The numbers 1 to 7 act both as the suffix of each label's resource key and as the
            // value sent to the controller for that switch.
            List<int> days = new List<int>
            {
                1,2,3,4,5,6,7
            };
            Grid daysLayout = new Grid { VerticalOptions = LayoutOptions.Start, Margin = 10, RowSpacing = 5 };
            daysLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            daysLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            int row = 0;
            foreach (int day in days)
            {
                // For day 3 the key is "BookingOnDemand_RecurringBooking_Day3", so each row's text
                // comes from its own resource entry.
                Label dayLabel = new Label { Text = I18n.Get("BookingOnDemand_RecurringBooking_Day" + day.ToString()), VerticalOptions = LayoutOptions.Center };
                // Every switch starts off, so no day is added until the user turns one on; turning
                // it off again calls RemoveDayToBook for the same number.
                Switch dayToggle = new Switch { IsToggled = false, Margin = new Thickness(5, 0, 0, 0) };
                // The handler captures the foreach variable, which C# creates anew for each
                // iteration, so each switch reports its own day number rather than the last one.
                dayToggle.Toggled += (s, e) =>
                {
                    if (e.Value)
                        _bookingOnDemandRecurringBookingPageController.AddDayToBook(day);
                    else
                        _bookingOnDemandRecurringBookingPageController.RemoveDayToBook(day);
                };
                // One auto-height row is added per day, and row tracks its index so label and
                // switch share a row.
                daysLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
                daysLayout.Children.Add(dayLabel, 0, row);
                daysLayout.Children.Add(dayToggle, 1, row);
                row++;
            }
            return daysLayout;
        }
        private Label GetInfoLabel()
        {
            // Static explanatory text for the recurring booking, taken from the resource key and
            // styled with the shared medium label style.
            return new Label { Text = I18n.Get("BookingOnDemand_RecurringBooking_Info"), Style = Application.Current.Resources["LabelMediumStyle"] as Style, Margin = 10 };
        }
        private Grid GetBookingButtons()
        {
            // Two equal star columns split the width evenly: cancel on the left, book on the
            // right.
            Grid buttonLayout = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand };
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            buttonLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            buttonLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            EvletroButton cancelButton = new EvletroButton(I18n.Get("BookingOnDemand_Cancel_Button"));
            cancelButton.Clicked += CancelButton_Clicked;
            buttonLayout.Children.Add(cancelButton, 0, 0);

            EvletroButton bookingButton = new EvletroButton(I18n.Get("BookingOnDemand_Booking_Button"));
            bookingButton.Clicked += BookingButton_Clicked;
            buttonLayout.Children.Add(bookingButton, 1, 0);
            return buttonLayout;
        }
        protected void BookingButton_Clicked(object sender, EventArgs e)
        {
            // An empty name stops the booking here: the alert is marshalled to the main thread and
            // the method returns without touching the controller.
            if (_nameEntry == null || string.IsNullOrEmpty(_nameEntry.Text))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    DisplayAlert(I18n.Get("Information"),
                    I18n.Get("BookingOnDemand_NameEmptyAlert"),
                    I18n.Get("Ok"));
                });
                return;
            }
            // The dates are copied before BookRecurringTrips is called so the controller works
            // with the values currently shown.
            _bookingOnDemandRecurringBookingPageController.FromDate = _fromPicker.Date;
            _bookingOnDemandRecurringBookingPageController.UntilDate = _untilPicker.Date;
            _bookingOnDemandRecurringBookingPageController.BookRecurringTrips(_nameEntry.Text);
        }
        protected void CancelButton_Clicked(object sender, EventArgs e)
        {
            // Leaves the page without calling the controller, whatever days have been toggled.
            NavigationManager.Instance.PopAsync();
        }

        /// <summary>
        /// Compares the command's action against the known recurring-booking actions in turn; any
        /// other action falls through without effect.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.RECURRINGBOOKING_FROM_DATE_BEFORE_PLANNED_TIME))
            {
                // This alert and the next three are shown directly, and the page stays open so the
                // user can change the input and press book again.
                DisplayAlert(I18n.Get("Information"),
                I18n.Get("BookingOnDemand_FromBeforePlanned"),
                I18n.Get("Ok"));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.RECURRINGBOOKING_FROM_DATE_AFTER_UNTIL_DATE))
            {
                DisplayAlert(I18n.Get("Information"),
                I18n.Get("BookingOnDemand_FromAfterUntil"),
                I18n.Get("Ok"));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.RECURRINGBOOKING_NO_TRIPS_AVAILABLE))
            {
                DisplayAlert(I18n.Get("Information"),
                I18n.Get("BookingOnDemand_NoTripsAvailable"),
                I18n.Get("Ok"));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.RECURRINGBOOKING_NO_DAYS_SELECTED))
            {
                DisplayAlert(I18n.Get("Information"),
                I18n.Get("BookingOnDemand_NoDaysSelected"),
                I18n.Get("Ok"));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.RECURRINGBOOKING_FINSHED))
            {
                // Runs on the main thread as an async lambda so the alert can be awaited before
                // the page is left.
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await DisplayAlert(I18n.Get("Information"),
                     I18n.Get("BookingOnDemand_BookingFinished"),
                     I18n.Get("Ok"));
                    // Called only after the user dismisses the finished alert, returning to the
                    // previous page; the pop itself is not awaited.
                    NavigationManager.Instance.PopAsync();
                });
            }
        }
    }
}
