/*
 * Builds a Xamarin.Forms option view for choosing who a ticket is for: the user ("me") or another
 * person. The other person's details are a title picker, first and last name entries and a birth
 * date, each shown only when its flag (TITLE, NAME, BIRTHDATE) appears in the ticketing config's
 * holder-selection setting. InitViews builds a tappable header row and hidden input widgets. The
 * action sheet in Tap_Tapped then toggles between SwitchToMeState and SwitchToOtherPersonState.
 * UpdateCustomOption encodes the inputs as "First Last#titleCode#date" and reports the result
 * through InvokeValueChanged, and SetPredefinedValue parses such a string back into the widgets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Evletro.Common.Efa.EvletroTicketing.Page;
using Xamarin.Forms;
using static Com.Evletro.Common.Page.NavigationManager;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    /// <summary>
    /// The ME/OTHER state held in _currentState decides which widgets are visible and whether
    /// UpdateCustomOption reports an empty string or an encoded holder.
    /// </summary>
    public class EvletroTicketingVDVTicketHolderCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        protected EvletroEntry _ticketHolderLastName;
        protected const int STATE_ME = 0;
        protected const int STATE_OTHER = 1;
        /// <summary>
        /// Starts at the int default 0, which equals STATE_ME, so a fresh view behaves as "me"
        /// until the user picks otherwise.
        /// </summary>
        protected int _currentState;
        protected Label _meText;
        protected Picker _genderSpinner;
        /// <summary>
        /// Maps localized title text to the fixed code stored in the value ("Male"/"Female"). Being
        /// sorted by the localized key, its key order and value order match, which keeps picker
        /// indexes aligned with value positions.
        /// </summary>
        protected SortedDictionary<string, string> _genderSpinnerValues;
        protected EvletroEntry _ticketHolderName;
        protected Com.Evletro.Common.Efa.Views.ClickableLabel _birthdateLabel;
        /// <summary>
        /// Null while in ME state. It is set once SwitchToOtherPersonState or the date picker
        /// supplies a date.
        /// </summary>
        protected DateTime? _currentBirthDate;

        public EvletroTicketingVDVTicketHolderCustomOptionView(EvletroTicketingCustomOption customOption,
            EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler) : base(customOption, onValueChangedHandler)
        {
        }

        /// <summary>
        /// Each optional widget is null-checked because it exists only if its config flag was
        /// present when the grid was built.
        /// </summary>
        protected void SwitchToMeState()
        {
            _currentState = STATE_ME;
            if (_genderSpinner != null)
            {
                _genderSpinner.IsVisible = false;
            }
            if (_birthdateLabel != null)
            {
                _birthdateLabel.IsVisible = false;
            }
            if (_ticketHolderName != null)
            {
                _ticketHolderName.IsVisible = false;
                // Clearing the name texts raises their TextChanged handlers, so UpdateCustomOption
                // may already run here before the explicit call below.
                _ticketHolderName.Text = "";
            }
            if (_ticketHolderLastName != null)
            {
                _ticketHolderLastName.IsVisible = false;
                _ticketHolderLastName.Text = "";
            }
            _currentBirthDate = null;

            // With _currentState already ME, this reports an empty string as the option value.
            UpdateCustomOption();

            _meText.IsVisible = true;
        }

        /// <summary>
        /// Columns are added only for configured parts, so with TITLE and NAME the layout is [title
        /// | first | last]. Without TITLE it is [first | last].
        /// </summary>
        protected Grid CreateTitleAndNameGrid()
        {
            Grid titleAndNameLayout = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleAndNameLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("TITLE"))
            {
                titleAndNameLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                // Built only once, so calling this again reuses the same label-to-code map.
                if (_genderSpinnerValues == null)
                {
                    _genderSpinnerValues = new SortedDictionary<string, string>();
                    _genderSpinnerValues.Add(I18n.I18n.Get("EvletroTicketing_Title_Male"), "Male");
                    _genderSpinnerValues.Add(I18n.I18n.Get("EvletroTicketing_Title_Female"), "Female");
                }

                _genderSpinner = new Picker
                {
                    Margin = EvletroThickness.Thickness(8, 0, 10, 0),
                    HorizontalOptions = LayoutOptions.Start,
                    IsVisible = false,
                    ItemsSource = _genderSpinnerValues.Keys.ToList()
                };
                _genderSpinner.SetAutomationProperties($"TicketingProductPage.OptionsLayout.{_customOption.Name}.Picker.GenderSelect");
                // After each selection the picker is remeasured and its width set to the measured
                // request, so it fits the chosen title text. The value is also re-encoded with the
                // new code.
                _genderSpinner.SelectedIndexChanged += (sender, e) =>
                {
                    UpdateCustomOption();
                    SizeRequest s = _genderSpinner.Measure(100, 100);
                    _genderSpinner.WidthRequest = s.Request.Width;
                };

                // Preselects index 0, the alphabetically first localized title, so SelectedItem is
                // non-null when UpdateCustomOption looks up the code.
                _genderSpinner.SelectedIndex = 0;
                titleAndNameLayout.Children.Add(_genderSpinner, 0, 0);

            }

            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("NAME"))
            {
                titleAndNameLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                _ticketHolderName = new EvletroEntry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    Placeholder = I18n.I18n.Get("EvletroTicketing_ticketholder_First_Name_Hint"),
                    PlaceholderColor = Color.Gray,
                    TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                    FontSize = (double)Application.Current.Resources["FontSizeMedium"],
                    ClearTextIcon = "close",
                    Margin = EvletroThickness.Thickness(8, 0, 10, 0),
                    Keyboard = Keyboard.Text
                };
                _ticketHolderName.SetAutomationProperties($"TicketingProductPage.OptionsLayout.{_customOption.Name}.Entry.Name");
                _ticketHolderName.TextChanged += (sender, e) =>
                {
                    UpdateCustomOption();
                };
                // Count - 1 targets the column just added: 1 when a title column precedes it,
                // otherwise 0.
                titleAndNameLayout.Children.Add(_ticketHolderName, titleAndNameLayout.ColumnDefinitions.Count - 1, 0);

                titleAndNameLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

                _ticketHolderLastName = new EvletroEntry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    Placeholder = I18n.I18n.Get("EvletroTicketing_ticketholder_Last_Name_Hint"),
                    PlaceholderColor = Color.Gray,
                    TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                    FontSize = (double)Application.Current.Resources["FontSizeMedium"],
                    ClearTextIcon = "close",
                    Margin = EvletroThickness.Thickness(8, 0, 10, 0),
                    Keyboard = Keyboard.Text
                };
                _ticketHolderLastName.SetAutomationProperties($"TicketingProductPage.OptionsLayout.{_customOption.Name}.Entry.LastName");
                _ticketHolderLastName.TextChanged += (sender, e) =>
                {
                    UpdateCustomOption();
                };
                titleAndNameLayout.Children.Add(_ticketHolderLastName, titleAndNameLayout.ColumnDefinitions.Count - 1, 0);
            }

            return titleAndNameLayout;
        }

        /// <summary>
        /// Reports "" in ME state. In OTHER state it reports null unless both name entries have
        /// text, and otherwise the encoded holder string. Example: first "Anna", last "Maria
        /// Weber", title "Female", BIRTHDATE configured gives "Anna Maria Weber#Female#" followed
        /// by the birth date in the ticketing system format.
        /// </summary>
        protected void UpdateCustomOption()
        {
            bool valid = false;
            string value = null;
            if (_currentState == STATE_ME)
            {
                value = "";
            }
            else
            {
                // Without birth-date selection, a filled first name counts as valid only while the
                // last name is filled as well.
                if (!AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("BIRTHDATE") &&
                        _currentState == STATE_OTHER && _ticketHolderName.Text != null && !string.Empty.Equals(_ticketHolderName.Text))
                {
                    // Name without birth date, only valid if the last name is filled in
                    if (!(_ticketHolderLastName.Text == null || string.Empty.Equals(_ticketHolderLastName.Text)))
                    {
                        valid = true;
                    }
                }

                // The birth-date path also requires at least one filled name field. The check just
                // below then still demands that both names be non-empty.
                if (_currentBirthDate != null && (_currentState == STATE_ME || !(_ticketHolderName.Text == null ||
                    string.Empty.Equals(_ticketHolderName.Text)) || !(_ticketHolderLastName.Text == null || string.Empty.Equals(_ticketHolderLastName.Text))))
                {
                    // Birth date, only valid if handling "ME" or if any of the name fields are filled in
                    valid = true;
                }
            }

            if (valid)
            {
                if (string.IsNullOrEmpty(_ticketHolderName.Text) || string.IsNullOrEmpty(_ticketHolderLastName.Text))
                {
                    // Reported as null, the same as an invalid entry, so a half-entered name never
                    // produces a value.
                    InvokeValueChanged(_customOption.Name, null);
                    return;
                }
                // '#' is stripped from names because it separates the fields. A name containing it
                // would otherwise shift the title and date positions when parsed back.
                value = _ticketHolderName.Text == null ? "" : _ticketHolderName.Text.Replace("#", "");
                value += " ";
                value += _ticketHolderLastName.Text == null ? "" : _ticketHolderLastName.Text.Replace("#", "");
                // Both separators are always written, even when TITLE or BIRTHDATE is off. This
                // keeps the date in the third field, e.g. "Anna Weber##" when neither is
                // configured.
                value += "#";
                if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("TITLE"))
                {
                    value += _genderSpinnerValues[_genderSpinner.SelectedItem.ToString()];
                }
                value += "#";
                if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("BIRTHDATE"))
                {
                    value += _currentBirthDate.Value.ToString(EvletroTicketingManager.GetTicketingSystemDateFormat());
                }
            }
            InvokeValueChanged(_customOption.Name, value);
        }

        /// <summary>
        /// Accepts the encoded string from UpdateCustomOption, or null when the user just picked
        /// "Other". In the null case existing name text is kept, and the birth date is reset to
        /// now.
        /// </summary>
        protected void SwitchToOtherPersonState(string value)
        {
            _currentState = STATE_OTHER;

            string[] splittedValue = null;
            if (value != null)
            {
                splittedValue = value.Split('#');
            }

            // The date is cleared and the value re-reported before the fields are repopulated. The
            // reported value then reflects whatever text the entries held before this call.
            _currentBirthDate = null;
            UpdateCustomOption();

            _meText.IsVisible = false;

            if (_genderSpinner != null)
            {
                // The code must be one of the known values. A missing or unknown title leaves the
                // current picker selection unchanged.
                if (splittedValue != null && splittedValue.Length > 1 && _genderSpinnerValues.ContainsValue(splittedValue[1]))
                {
                    int index = -1;
                    int counter = 0;
                    // Walks Values in the same sorted order as the picker's ItemsSource
                    // (Keys.ToList()), so the counter equals the picker index for that title.
                    foreach (string code in _genderSpinnerValues.Values)
                    {
                        if (code.Equals(splittedValue[1]))
                        {
                            index = counter;
                        }
                        counter++;
                    }
                    if (index > -1)
                    {
                        _genderSpinner.SelectedIndex = index;
                    }
                }
                _genderSpinner.IsVisible = true;
            }

            string firstName = null;
            string lastName = null;
            if (splittedValue != null)
            {
                // The first space splits the names: "Anna Maria Weber" gives first "Anna" and last
                // "Maria Weber", the remaining words rejoined with single spaces. This mirrors how
                // UpdateCustomOption joins first and last with one space.
                string[] nameSplit = splittedValue[0].Split(' ');
                firstName = nameSplit[0];
                lastName = "";
                for (int i = 1; i < nameSplit.Length; i++)
                {
                    if (i > 1)
                    {
                        lastName += " ";
                    }
                    lastName += nameSplit[i];
                }
            }
            if (_ticketHolderName != null)
            {
                if (firstName != null)
                {
                    // Setting the text raises TextChanged, so each assignment re-encodes the
                    // value.
                    _ticketHolderName.Text = firstName;
                }
                _ticketHolderName.IsVisible = true;
            }
            if (_ticketHolderLastName != null)
            {
                if (lastName != null)
                {
                    _ticketHolderLastName.Text = lastName;
                }
                _ticketHolderLastName.IsVisible = true;
            }

            if (_birthdateLabel != null)
            {
                // Falls back to the current date when the value has no third field or it does not
                // parse in the ticketing date format. The parse exception is swallowed.
                DateTime birthDate = DateTime.Now;
                if (splittedValue != null && splittedValue.Length > 2)
                {
                    try
                    {
                        birthDate = DateTime.ParseExact(splittedValue[2], EvletroTicketingManager.GetTicketingSystemDateFormat(), null);
                    }
                    catch (Exception) { }
                }

                _birthdateLabel.IsVisible = true;
                string text = I18n.I18n.Get("EvletroTicketing_ticketHolder_Birthdate");
                // "d" is the culture's short date pattern. It is inserted at the "{$}" placeholder
                // of the localized label text.
                string date = birthDate.ToString("d");
                text = text.Replace("{$}", date);
                _birthdateLabel.Label.Text = text;
                // Assigned after the name fields are set and without calling UpdateCustomOption,
                // so the new date reaches the reported value only through a later update.
                _currentBirthDate = birthDate;
            }
        }

        /// <summary>
        /// No separate label view; the header row built in InitViews carries the option title.
        /// </summary>
        public override View GetLabelView()
        {
            return null;
        }

        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            // Always enters OTHER state, even for an empty or null value. The extra update
            // afterwards makes the reported value include the birth date that
            // SwitchToOtherPersonState set last.
            SwitchToOtherPersonState(value);
            UpdateCustomOption();
        }

        /// <summary>
        /// Used by the date-picker callback. It requires _birthdateLabel, which exists only when
        /// BIRTHDATE is configured.
        /// </summary>
        protected void SetBirthdate(DateTime date)
        {
            _currentBirthDate = date;
            string text = I18n.I18n.Get("EvletroTicketing_ticketHolder_Birthdate");
            string dateText = date.ToString("d");
            text = text.Replace("{$}", dateText);
            _birthdateLabel.Label.Text = text;
            UpdateCustomOption();
        }

        protected async void Tap_Tapped(object sender, EventArgs e)
        {
            string[] buttons = { I18n.I18n.Get("EvletroTicketing_ticketHolder_Me"), I18n.I18n.Get("EvletroTicketing_ticketHolder_Other") };
            // Both cancel and destroy buttons are null, so only the two choices are offered.
            // Dismissing the sheet matches neither branch and leaves the state as it was.
            string result = await Application.Current.MainPage.DisplayActionSheet(I18n.I18n.Get("EvletroTicketing_ticketHolder_Label"), null, null, buttons);

            if (I18n.I18n.Get("EvletroTicketing_ticketHolder_Me").Equals(result))
            {
                SwitchToMeState();
            }
            else if (I18n.I18n.Get("EvletroTicketing_ticketHolder_Other").Equals(result))
            {
                // Passing null keeps previously typed names and resets the birth date to today.
                // Focus then moves to the first-name entry so the user can start typing.
                SwitchToOtherPersonState(null);
                _ticketHolderName.Focus();
            }
        }

        protected override void InitViews()
        {
            Orientation = StackOrientation.Vertical;

            StackLayout firstRowLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            // The whole first row carries the tap gesture, so tapping the label, the "me" text or
            // the arrow all open the ME/OTHER chooser.
            firstRowLayout.SetAutomationProperties($"TicketingProductPage.OptionsLayout.{_customOption.Name}.View.OtherPersonSelect");
            TapGestureRecognizer gestureRecognizer = new TapGestureRecognizer();
            gestureRecognizer.Tapped += Tap_Tapped;
            firstRowLayout.GestureRecognizers.Add(gestureRecognizer);
            Children.Add(firstRowLayout);

            Label label = new Label();
            label.Text = I18n.I18n.Get("EvletroTicketing_ticketHolder_Label");
            label.HorizontalOptions = LayoutOptions.FillAndExpand;
            label.VerticalOptions = LayoutOptions.Center;
            label.Margin = EvletroThickness.Thickness(10, 5, 5, 5);
            label.Style = Application.Current.Resources["LabelSmallStyle"] as Style;
            label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            label.SetAutomationProperties("", label.Text);
            firstRowLayout.Children.Add(label);

            _meText = new Label();
            _meText.Text = I18n.I18n.Get("EvletroTicketing_ticketHolder_Me");
            _meText.VerticalOptions = LayoutOptions.Center;
            _meText.Margin = EvletroThickness.Thickness(10, 5, 5, 5);
            _meText.Style = Application.Current.Resources["LabelSmallStyle"] as Style;
            _meText.FontAttributes = FontAttributes.Bold;
            firstRowLayout.Children.Add(_meText);
            _meText.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // The accessibility text appends the localized double-tap hint to the visible "me"
            // text.
            _meText.SetAutomationProperties("", _meText.Text + I18n.I18n.Get("Accessibility_DoubleTapToSelect"));

            Label arrowLabel = new Label {
                Text = ">",
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            firstRowLayout.Children.Add(arrowLabel);

            // The grid goes below the header row, and the birth-date label after that. Children
            // order sets the vertical order.
            Grid titleAndNameLayout = CreateTitleAndNameGrid();
            Children.Add(titleAndNameLayout);

            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("BIRTHDATE"))
            {
                Label birthdateLabel = new Label();
                birthdateLabel.VerticalOptions = LayoutOptions.Center;
                birthdateLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
                birthdateLabel.Style = Application.Current.Resources["LabelSmallStyle"] as Style;
                birthdateLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                birthdateLabel.SetAutomationProperties($"TicketingProductPage.OptionsLayout.{_customOption.Name}.Label.BirthdateSelect", birthdateLabel.Text);

                // Starts hidden. SwitchToOtherPersonState shows it, and SwitchToMeState hides it
                // again.
                _birthdateLabel = new Com.Evletro.Common.Efa.Views.ClickableLabel(birthdateLabel, false)
                { 
                    IsVisible = false, 
                    Margin = EvletroThickness.Thickness(12, 5, 0, 5) 
                };
                TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                tapGestureRecognizer.Tapped += BirthdayLabel_Tapped;
                _birthdateLabel.GestureRecognizers.Add(tapGestureRecognizer);
                Children.Add(_birthdateLabel);

                // Placeholder text showing today's date. _currentBirthDate stays null until OTHER
                // state sets it.
                DateTime birthDate = DateTime.Now;
                string text = I18n.I18n.Get("EvletroTicketing_ticketHolder_Birthdate");
                string date = birthDate.ToString("d");
                text = text.Replace("{$}", date);
                birthdateLabel.Text = text;
            }
        }

        internal override void InitValues()
        {
        }

        /// <summary>
        /// Opens a modal date-only page seeded with the current birth date. There is no time picker
        /// and no "now" button.
        /// </summary>
        protected void BirthdayLabel_Tapped(object sender, EventArgs e)
        {
            EvletroTicketingDateTimePage evletroTicketingDateTimePage = new EvletroTicketingDateTimePage(_currentBirthDate, true)
            {
                IsTimePickerEnabled = false,
                IsNowButtonEnabled = false
            };
            evletroTicketingDateTimePage.Disappearing += EvletroTicketingDateTimePage_Disappearing;
            evletroTicketingDateTimePage.OnDateTimeChanged += EvletroTicketingDateTimePage_OnDateTimeChanged;
            Instance.PushModalAsync(evletroTicketingDateTimePage, false);
        }

        /// <summary>
        /// Unhooks both handlers when the page closes, so the discarded page keeps no references
        /// into this view. Each tap creates a fresh page with its own subscriptions.
        /// </summary>
        void EvletroTicketingDateTimePage_Disappearing(object sender, EventArgs e)
        {
            ((EvletroTicketingDateTimePage)sender).Disappearing -= EvletroTicketingDateTimePage_Disappearing;
            ((EvletroTicketingDateTimePage)sender).OnDateTimeChanged -= EvletroTicketingDateTimePage_OnDateTimeChanged;
        }

        /// <summary>
        /// A null date from the page falls back to today rather than clearing the birth date.
        /// </summary>
        protected void EvletroTicketingDateTimePage_OnDateTimeChanged(object sender, DateTime? e)
        {
            DateTime birthDate = DateTime.Today;
            if (e.HasValue)
            {
                birthDate = e.Value;
            }
            SetBirthdate(birthDate);
        }

        /// <summary>
        /// Missing-information and normal states change nothing on screen. Validity is signalled
        /// only by the value passed to InvokeValueChanged.
        /// </summary>
        internal override void SetStateToMissingInformation()
        {
        }

        internal override void SetStateToNormal()
        {
        }

    }
}
