/*
 * Builds a date picker, a time picker, a now button and an OK button from one start value, then
 * routes both buttons through Confirm. OK joins the picked date with the picked time only while
 * the time picker is visible, and the now button sends null. Confirm raises OnDateTimeChanged
 * before it closes the modal, and it closes it only when the page was built to.
 */
using System;
using Com.Evletro.Common.Page;
using Xamarin.Forms;

namespace Evletro.Common.Efa.EvletroTicketing.Page
{
    /// <summary>
    /// Modal page to pick a date and, if enabled, a time; OnDateTimeChanged gets the choice when
    /// the user confirms, and the page closes.
    /// </summary>
    public class EvletroTicketingDateTimePage : EvletroContentPage
    {
        private readonly DatePicker _datePicker;
        private readonly TimePicker _timePicker;
        private readonly Button _nowButton;
        private readonly bool _closeOnConfirm;

        public event EventHandler<DateTime?> OnDateTimeChanged;

        public bool IsTimePickerEnabled
        {
            // Visibility doubles as the on/off switch, and the OK handler reads it to decide
            // whether the picked time counts.
            get { return _timePicker.IsVisible; }
            set { _timePicker.IsVisible = value; }
        }

        public bool IsNowButtonEnabled
        {
            get { return _nowButton.IsVisible; }
            set { _nowButton.IsVisible = value; }
        }

        /// <summary>
        /// Starts at dateTime (today when null), limited to minimum and maximum when given.
        /// </summary>
        public EvletroTicketingDateTimePage(DateTime? dateTime, bool closeOnConfirm, DateTime? minimum = null, DateTime? maximum = null)
        {
            _closeOnConfirm = closeOnConfirm;
            DateTime start = dateTime ?? DateTime.Now;
            // Only the day goes to the date picker; a start of 14:30 leaves its date at midnight
            // and passes 14:30 to the time picker.
            _datePicker = new DatePicker { Date = start.Date };
            if (minimum != null)
            {
                _datePicker.MinimumDate = minimum.Value;
            }
            if (maximum != null)
            {
                _datePicker.MaximumDate = maximum.Value;
            }
            _timePicker = new TimePicker { Time = start.TimeOfDay };

            _nowButton = new Button { Text = Com.Evletro.Common.I18n.I18n.Get("DateTime_Now") };
            // Sends null, not a time, so the receiver works out "now" at the moment it handles the
            // event.
            _nowButton.Clicked += (sender, e) => Confirm(null);

            Button okButton = new Button { Text = Com.Evletro.Common.I18n.I18n.Get("Ok") };
            // With the time picker hidden the result is midnight of the chosen day, whatever time
            // the hidden picker still holds.
            okButton.Clicked += (sender, e) => Confirm(IsTimePickerEnabled ? _datePicker.Date.Add(_timePicker.Time) : _datePicker.Date);

            Content = new StackLayout { Padding = 16, Children = { _datePicker, _timePicker, _nowButton, okButton } };
        }

        /// <summary>
        /// null stands for "now".
        /// </summary>
        private void Confirm(DateTime? value)
        {
            OnDateTimeChanged?.Invoke(this, value);
            // Without closeOnConfirm the page stays open after the event, and the caller must
            // close it.
            if (_closeOnConfirm)
            {
                NavigationManager.Instance.PopModalAsync();
            }
        }
    }
}
