/*
 * A page for choosing a date, a time and whether that moment is a departure or an arrival. It
 * saves the choice as a DateTimeSetting in GlobalDataManager, under a key picked from the Purpose,
 * and then pops itself off the navigation stack. The constructor first hides labels according to
 * AppConfig. Init then picks the key, restores any setting saved under it and marks the selected
 * label. On iOS a single combined DateTimePicker replaces the separate date and time pickers, and
 * the Done handler reads from whichever set is in use. The label tap handlers flip _isDeparture,
 * and both button handlers read it.
 */
using System;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class DateTimePickerPage : EvletroContentPage
    {
        /// <summary>
        /// Chooses the storage key in Init. Departures and Trips both end up on "DateTimeSetting",
        /// Departures through the default branch. Only Trips can turn the done button into a search
        /// button.
        /// </summary>
        public enum Purpose
        {
            Departures,
            Trips,
            BookingFrom,
            BookingUntil
        }
        
        private bool _isDepArrChoiceEnabled;

        private Purpose _purpose;

        /// <summary>
        /// Raises a change notification so that bindings on the page, whose BindingContext is the
        /// page itself, see new values.
        /// </summary>
        public bool IsDepArrChoiceEnabled {
            get { return _isDepArrChoiceEnabled; }
            set
            {
                _isDepArrChoiceEnabled = value;
                OnPropertyChanged(nameof(IsDepArrChoiceEnabled));
            }
        }

        /// <summary>
        /// Starts as departure. Init overwrites it from a saved setting, and the label taps toggle
        /// it. It decides both the analytics event and the IsDepart flag that gets stored.
        /// </summary>
        private bool _isDeparture = true;

        /// <summary>
        /// Set once in Init, before any button can be clicked. Both handlers write to this key.
        /// </summary>
        private string _dateSettingKey;

        /// <summary>
        /// InitializeComponent must run before any named control is touched. _purpose must be
        /// assigned before Init, because Init and AddButtons branch on it.
        /// </summary>
        public DateTimePickerPage(Purpose purpose)
        {
            _analyticsPageName = "DateTimePickerPage";
            InitializeComponent();
            _purpose = purpose;
            Title = I18n.Get("Title_DateTimePickerPage");

            IsDepArrChoiceEnabled = true;
            BindingContext = this;
            BackgroundColor = Color.White;

            if (!AppConfig.Instance.DateTimePicker_EnableArrival) {
                ArrivalLabel.IsVisible = false;
                ArrivalLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            }
            if (!AppConfig.Instance.DateTimePicker_EnableDepart) {
                DepartureLabel.IsVisible = false;
                DepartureLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            }
            // The separator is hidden only when both choices are switched off.
            if (!AppConfig.Instance.DateTimePicker_EnableDepart && !AppConfig.Instance.DateTimePicker_EnableArrival) {
                DepArrSeparator.IsVisible = false;
            }

            Init();
            InitAutomationProperties();
        }

        /// <summary>
        /// Chains to the main constructor, so Init has already placed the saved or current date on
        /// the pickers before these limits are applied.
        /// </summary>
        public DateTimePickerPage(Purpose purpose, DateTime minTime, DateTime maxTime) : this(purpose)
        {
            DatePicker.MinimumDate = minTime;
            DatePicker.MaximumDate = maxTime;

            DateTimePicker.MinimumDate = minTime;
            DateTimePicker.MaximumDate = maxTime;
        }

        /// <summary>
        /// Each label gets its automation properties twice. The second call adds text from
        /// AccessibilityString, which reflects the _isDeparture value that Init has just set.
        /// </summary>
        void InitAutomationProperties()
        {
            TitleLabel.SetAutomationProperties("DateTimePickerPage.Label.Title");

            DepartureLabel.SetAutomationProperties("DateTimePickerPage.Label.IsDepartureLabel");
            DepartureLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            ArrivalLabel.SetAutomationProperties("DateTimePickerPage.Label.IsArrivalLabel");
            ArrivalLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            DepartureLabel.SetAutomationProperties("DateTimePickerPage.Label.Departure", AccessibilityString("dep"));
            ArrivalLabel.SetAutomationProperties("DateTimePickerPage.Label.Arrival", AccessibilityString("arr"));

            DateTimePicker.SetAutomationProperties("DateTimePickerPage.DateTimePicker.DateTime");
				}

		/// <summary>
		/// Holds the restored date and time, with its Kind forced to Local. Only Init writes it.
		/// </summary>
		private DateTime setTheDateTimeKind;

        void Init()
        {
            // On iOS only the combined picker is shown, and the separate pickers and the time icon
            // leave the accessibility tree. On other platforms visibility stays as the markup
            // defines it.
            if (Device.RuntimePlatform == Device.iOS) {
                DatePicker.IsVisible = false;
                DatePicker.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                TimePicker.IsVisible = false;
                TimePicker.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                TimeIcon.IsVisible = false;
                DateTimePicker.IsVisible = true;
            }
            DatePicker.Format = I18n.CULTURE.DateTimeFormat.LongDatePattern;
            TimePicker.Format = I18n.CULTURE.DateTimeFormat.ShortTimePattern;

            AddButtons();

            DateIcon.Source = ImageHelper.GetImageSource("date", true);
            TimeIcon.Source = ImageHelper.GetImageSource("time", true);
            DatePicker.Effects.Add(new DatePickerActualEffect());
            DepArrSeparator.Color = (Color)Application.Current.Resources["AccentColor"];

            // Trips and the default branch share a key. Because of this, a value saved for one of
            // those purposes is read back by the other.
            string dateSettingKey;
            switch (_purpose)
            {
                case Purpose.Trips:
                    dateSettingKey = "DateTimeSetting";
                    break;
                case Purpose.BookingFrom:
                    dateSettingKey = "DateTimeSettingFrom";
                    break;
                case Purpose.BookingUntil:
                    dateSettingKey = "DateTimeSettingUntil";
                    break;
                default:
                    dateSettingKey = "DateTimeSetting";
                    break;
            }
            _dateSettingKey = dateSettingKey;

            // A null result means nothing has been saved under this key yet, so the else branch
            // falls back to the current moment.
            var dateSettingLast = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue(_dateSettingKey);
            if (dateSettingLast != null)
            {
                _isDeparture = dateSettingLast.IsDepart;
                // A saved setting can lack its date or time part, and each missing part falls back
                // to now on its own.
                DatePicker.Date = dateSettingLast.Date ?? DateTime.Now;
                TimePicker.Time = dateSettingLast.Time ?? DateTime.Now.TimeOfDay;

                // Adds the time-of-day ticks to the picker's date. For example, a date at midnight
                // plus 14:30 of ticks gives that day at 14:30.
                var setTheDateTimePicker = DatePicker.Date.AddTicks(TimePicker.Time.Ticks);
              
								// Date keeps the Kind of the combined value, so this really tests
								// that value. An Unspecified value is marked Local before it
								// reaches the combined picker.
								if (setTheDateTimePicker.Date.Kind == DateTimeKind.Unspecified)
								{
									setTheDateTimeKind = DateTime.SpecifyKind(setTheDateTimePicker, DateTimeKind.Local);
									this.DateTimePicker.SetCurrentDate(setTheDateTimeKind);
								}
								else
								{
									DateTimePicker.SetCurrentDate(setTheDateTimePicker);
								}
            }
            else
            {
                DatePicker.Date = DateTime.Now;
                TimePicker.Time = DateTime.Now.TimeOfDay;
                DateTimePicker.SetCurrentDate(DateTime.Now);
                EvletroLogger.d("this.DateTimePicker.SetCurrentDate(DateTime.Now): " + DateTime.Now.ToString());
            }

            // Shows the restored choice by giving the chosen label the selected style and the
            // other the unselected style.
            if (_isDeparture)
            {
                DepartureLabel.Style = Application.Current.Resources["DateTimePickerPageLabelSelected"] as Style;
                ArrivalLabel.Style = Application.Current.Resources["DateTimePickerPageLabelUnselected"] as Style;
            }
            else
            {
                ArrivalLabel.Style = Application.Current.Resources["DateTimePickerPageLabelSelected"] as Style;
                DepartureLabel.Style = Application.Current.Resources["DateTimePickerPageLabelUnselected"] as Style;
            }
        }

        void AddButtons()
        {
            var nowButton = new EvletroButton(I18n.Get("DateTime_Now"));
            nowButton.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            nowButton.SetAutomationProperties("DateTimePickerPage.Button.Now", I18n.Get("DateTime_Now"));
            nowButton.Clicked += NowButton_Clicked;

            // Show OK as replacement for "Search".
            var searchText = I18n.Get("Done");
            // The label reads "search" only when the config flag is on, the purpose is Trips, and
            // both Origin and Destination globals are non-null. The accessibility name below stays
            // "Done" either way.
            if (AppConfig.Instance.DateTimePicker_ShowSearchLabel && _purpose == Purpose.Trips &&
                GlobalDataManager.Instance.GetGlobalValue("Origin") != null &&
                GlobalDataManager.Instance.GetGlobalValue("Destination") != null) {
                searchText = I18n.Get("DateTime_Search");
            }
            var doneButton = new EvletroButton(searchText);
            doneButton.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            doneButton.SetAutomationProperties("DateTimePickerPage.Button.Ok", I18n.Get("Done"));
            doneButton.Clicked += DoneButton_Clicked;

            // The Now button goes in column 0 and the done button in column 1 of the first row.
            ButtonGrid.Children.Add(nowButton, 0, 0);
            ButtonGrid.Children.Add(doneButton, 1, 0);
        }

        /// <summary>
        /// On iOS the setting is built from the combined picker's date and time of day, and
        /// elsewhere from the separate pickers. The value overwrites whatever was stored under the
        /// key before the page pops.
        /// </summary>
        private async void DoneButton_Clicked(object sender, EventArgs e)
        {
            AnalyticsManager.Instance.TrackEvent(_isDeparture ? AnalyticsEvents.DATETIMEPICKER_DEPARTURE_CUSTOM : AnalyticsEvents.DATETIMEPICKER_ARRIVAL_CUSTOM);
            DateTimeSetting dateSetting = null;
            if (Device.RuntimePlatform == Device.iOS) {
                dateSetting = new DateTimeSetting(DateTimePicker.CombinedDateTime.Date, DateTimePicker.CombinedDateTime.TimeOfDay, _isDeparture);
            }
            else {
                dateSetting = new DateTimeSetting(DatePicker.Date, TimePicker.Time, _isDeparture);
            }
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(_dateSettingKey, dateSetting);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Stores a setting built from the departure flag alone, with no picker values, and then
        /// pops the page just like the done button.
        /// </summary>
        private async void NowButton_Clicked(object sender, EventArgs e)
        {
            AnalyticsManager.Instance.TrackEvent(_isDeparture ? AnalyticsEvents.DATETIMEPICKER_DEPARTURE_NOW : AnalyticsEvents.DATETIMEPICKER_ARRIVAL_NOW);
            var now = new DateTimeSetting(_isDeparture);
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(_dateSettingKey, now);
            await Navigation.PopAsync();
        }

        /// <summary>
        /// Both labels are restyled and relabelled, because AccessibilityString reads _isDeparture.
        /// Refreshing both is what removes the "selected" text from the other label.
        /// </summary>
        void DepartureLabel_Tapped(object sender, EventArgs e)
        {
            _isDeparture = true;
            DepartureLabel.Style = Application.Current.Resources["DateTimePickerPageLabelSelected"] as Style;
            ArrivalLabel.Style = Application.Current.Resources["DateTimePickerPageLabelUnselected"] as Style;

            DepartureLabel.SetAutomationProperties("DateTimePickerPage.Label.Departure", AccessibilityString("dep"));
            ArrivalLabel.SetAutomationProperties("DateTimePickerPage.Label.Arrival", AccessibilityString("arr"));
        }

        /// <summary>
        /// Mirrors DepartureLabel_Tapped with the roles swapped.
        /// </summary>
        void ArrivalLabel_Tapped(object sender, EventArgs e)
        {
            _isDeparture = false;
            ArrivalLabel.Style = Application.Current.Resources["DateTimePickerPageLabelSelected"] as Style;
            DepartureLabel.Style = Application.Current.Resources["DateTimePickerPageLabelUnselected"] as Style;

            DepartureLabel.SetAutomationProperties("DateTimePickerPage.Label.Departure", AccessibilityString("dep"));
            ArrivalLabel.SetAutomationProperties("DateTimePickerPage.Label.Arrival", AccessibilityString("arr"));
        }

        /// <summary>
        /// "dep" builds the departure text, and any other argument builds the arrival text. The
        /// "selected" text is appended only when that label matches _isDeparture. For example,
        /// "dep" with arrival selected returns the departure text followed by ", " and nothing
        /// more.
        /// </summary>
        private string AccessibilityString(string button)
        {
            var descriptionBuilder = "";
            if (button == "dep")
            {
                descriptionBuilder = $"{descriptionBuilder}{I18n.Get("DateTime_IsDepart")}, ";
                if (_isDeparture)
                {
                    descriptionBuilder = $"{descriptionBuilder}{I18n.Get("Accessibility_IsSelected")}";
                }
            } else
            {
                descriptionBuilder = $"{descriptionBuilder}{I18n.Get("DateTime_IsArrival")}, ";
                if (!_isDeparture)
                {
                    descriptionBuilder = $"{descriptionBuilder}{I18n.Get("Accessibility_IsSelected")}, ";
                }
            }
            return descriptionBuilder;
        }

    }
}
