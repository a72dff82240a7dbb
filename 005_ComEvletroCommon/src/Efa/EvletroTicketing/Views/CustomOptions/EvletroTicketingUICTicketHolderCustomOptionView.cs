/*
 * Lets the user choose who a ticket is for, the buyer or another person, and reports that choice
 * through InvokeValueChanged. InitViews builds a tappable row that opens an action sheet, a grid
 * with the title picker and name entry, and a birth date label; each of the last three is created
 * only when EvletroTicketing_TicketHolderSelection names it. Tap_Tapped and SetPredefinedValue
 * switch between the two states, which show or hide those controls and fill them from a '#'-split
 * value. UpdateCustomOption builds the output. The state switches, the name entry's TextChanged,
 * the picker's SelectedIndexChanged and the date page callback all call it, so it runs several
 * times during one switch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Evletro.Common.Efa.EvletroTicketing.Page;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Views.CustomOptions
{
    /// <summary>
    /// A form option for choosing the ticket holder: the buyer ("me", reported as an empty string)
    /// or another person, reported as "name#title#birthdate" with parts enabled by
    /// EvletroTicketing_TicketHolderSelection.
    /// </summary>
    public class EvletroTicketingUICTicketHolderCustomOptionView : AbstractEvletroTicketingCustomOptionView
    {
        /// <summary>
        /// _currentState holds one of these two values and starts at 0, so a new view begins in the
        /// me state without any switch being called.
        /// </summary>
        protected const int STATE_ME = 0;
        protected const int STATE_OTHER = 1;
        protected int _currentState;

        protected Label _meText;
        protected Picker _genderSpinner;
        /// <summary>
        /// Maps the localized display text (the key) to the fixed value written into the output.
        /// Being sorted by display text, the picker order follows the translation, and
        /// SwitchToOtherPersonState relies on Values enumerating in that same order.
        /// </summary>
        protected SortedDictionary<string, string> _genderSpinnerValues;
        protected EvletroEntry _ticketHolderName;
        protected ClickableLabel _birthdateLabel;
        /// <summary>
        /// Null in the me state and briefly at the start of each switch to the other state;
        /// UpdateCustomOption treats null as no birth date entered.
        /// </summary>
        protected DateTime? _currentBirthDate;
        public EvletroTicketingUICTicketHolderCustomOptionView(EvletroTicketingCustomOption customOption, EventHandler<EvletroTicketingCustomOptionViewArgs> onValueChangedHandler) : base(customOption, onValueChangedHandler)
        {
        }
        /// <summary>
        /// No separate label view is supplied; InitViews adds its own ticket holder label inside
        /// the tappable row.
        /// </summary>
        public override View GetLabelView()
        {
            return null;
        }

        public override void SetPredefinedValue(string value, Dictionary<string, string> additionalData, bool valueChangeAllowed = false)
        {
            // Only an exact empty string selects the buyer; null is not equal to string.Empty and
            // so falls through to the other-person state, which then keeps any earlier birth date.
            if (string.Empty.Equals(value))
            {
                SwitchToMeState();
                return;
            }
            SwitchToOtherPersonState(value);
            UpdateCustomOption();
            
        }
        /// <summary>
        /// Reports "" for the me state, null when the other-person data is incomplete, and
        /// otherwise "name#title#birthdate". For example, with TITLE and BIRTHDATE configured, name
        /// "An#na" and the female entry selected, the output is "Anna#Female#" followed by the date
        /// in the ticketing system format; with only NAME configured it is "Anna##".
        /// </summary>
        protected virtual void UpdateCustomOption()
        {
            bool hasValue = false;
            string output = null;
            if (_currentState == STATE_ME)
            {
                output = "";
            }
            else
            {
                // Without BIRTHDATE configured, a non-empty name is enough. With it, the else
                // branch needs both a birth date and a non-empty name, because the state here is
                // always STATE_OTHER. If NAME is not configured, _ticketHolderName is null and the
                // output stays null.
                if (!AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("BIRTHDATE")
                    && _currentState == STATE_OTHER
                    && _ticketHolderName?.Text != null && !string.Empty.Equals(_ticketHolderName.Text))
                {
                    hasValue = true;
                }
                else
                {
                    if (_currentBirthDate != null)
                    {
                        if (_currentState != STATE_OTHER || (_ticketHolderName?.Text != null
                            && !string.Empty.Equals(_ticketHolderName.Text)))
                        {
                            hasValue = true;
                        }
                    }
                }
            }
            if (hasValue)
            {
                // Any '#' in the typed name is removed so that it cannot add a field to the
                // three-part output.
                output = _ticketHolderName.Text == null ? "" : _ticketHolderName.Text.Replace("#", "");
                output += "#";
                if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("TITLE"))
                {
                    output += _genderSpinnerValues[_genderSpinner.SelectedItem.ToString()];
                }
                output += "#";
                if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("BIRTHDATE"))
                {
                    // Safe to read .Value here: with BIRTHDATE configured, hasValue can only have
                    // come from the branch that checked _currentBirthDate for null.
                    output += _currentBirthDate.Value.ToString(EvletroTicketingManager.GetTicketingSystemDateFormat());
                }
            }
            // The value is reported on every call, even when it has not changed, so listeners also
            // receive the null for incomplete data.
            InvokeValueChanged(_customOption.Name, output, null);
            
        }
        /// <summary>
        /// Parts of value are name, title value and birth date in that order. Missing trailing
        /// parts leave those controls as they were, apart from the date fallback below. A null
        /// value, as sent by the action sheet, changes no field except the shown date.
        /// </summary>
        protected virtual void SwitchToOtherPersonState(string value)
        {
            _currentState = STATE_OTHER;
            string[] currentinputs = null;
            if (value != null)
            {
                // Split always returns at least one element, so currentinputs[0] below is always
                // present when value is not null.
                currentinputs = value.Split('#');
            }
            DateTime? previousBirthDate = _currentBirthDate;
            // The date is cleared before the first report so that this report cannot carry the
            // date of an earlier person.
            _currentBirthDate = null;
            UpdateCustomOption();
            _meText.IsVisible = false;
            if (_genderSpinner != null)
            {
                if (currentinputs != null && currentinputs.Length > 1 && _genderSpinnerValues.ContainsValue(currentinputs[1]))
                {

                    // Finds the position of the title value among the sorted values; it matches
                    // the picker item index because ItemsSource was built from Keys in the same
                    // sorted order. If the value occurs more than once, the last match wins.
                    int index = -1;
                    int counter = 0;
                    foreach (string t in _genderSpinnerValues.Values)
                    {
                        if (t.Equals(currentinputs[1]))
                        {
                            index = counter;
                        }
                        counter++;
                    }
                    if (index > -1)
                    {
                        // Setting the index raises SelectedIndexChanged, which reports again while
                        // _currentBirthDate is still null.
                        _genderSpinner.SelectedIndex = index;
                    }
                }
                _genderSpinner.IsVisible = true;
            }
            if (_ticketHolderName != null)
            {
                if (currentinputs != null)
                {
                    // Setting Text raises TextChanged and another report, which may already
                    // produce a full value when BIRTHDATE is not configured.
                    _ticketHolderName.Text = currentinputs[0];
                }
                _ticketHolderName.IsVisible = true;
            }
            if (_birthdateLabel != null)
            {
                // With a null value an earlier birth date is kept. Otherwise falls back to today
                // when no date is given or when it fails to parse, so the
                // other-person state always ends with a birth date set whenever the birth date
                // field exists.
                DateTime dateTime = (value == null && previousBirthDate.HasValue) ? previousBirthDate.Value : DateTime.Now;
                if (currentinputs != null && currentinputs.Length > 2)
                {
                    try
                    {
                        // A null provider makes ParseExact use the current culture. A parse
                        // failure is swallowed, so dateTime keeps its fallback.
                        dateTime = DateTime.ParseExact(currentinputs[2], EvletroTicketingManager.GetTicketingSystemDateFormat(), null);
                    }
                    catch (Exception)
                    {
                    }
                }
                _birthdateLabel.IsVisible = true;
                string birthdate = I18n.I18n.Get("EvletroTicketing_ticketHolder_Birthdate");
                // "d" is the short date pattern of the current culture. The result replaces the
                // "{$}" placeholder in the localized label text.
                string dateString = dateTime.ToString("d");
                birthdate = birthdate.Replace("{$}", dateString);
                _birthdateLabel.Label.Text = birthdate;
                // The date is reported once set, because the report made just before it, or by
                // the name's TextChanged handler, may have seen no date yet.
                _currentBirthDate = dateTime;
                UpdateCustomOption();
            }
        }

        /// <summary>
        /// Clearing the name raises TextChanged after _currentState is already STATE_ME, so that
        /// extra report is "" as well. The final call reports "" once more after the birth date is
        /// cleared.
        /// </summary>
        protected virtual void SwitchToMeState()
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
                _ticketHolderName.Text = "";
            }
            _currentBirthDate = null;
            UpdateCustomOption();
            _meText.IsVisible = true;
        }
        /// <summary>
        /// Only reached from the date page callback, which exists only when BIRTHDATE created
        /// _birthdateLabel, so the label is not null here.
        /// </summary>
        protected void SetBirthdate(DateTime date)
        {
            _currentBirthDate = date;
            string birthdate = I18n.I18n.Get("EvletroTicketing_ticketHolder_Birthdate");
            string dateString = date.ToString("d");
            birthdate = birthdate.Replace("{$}", dateString);
            _birthdateLabel.Label.Text = birthdate;
            UpdateCustomOption();
        }
        protected async void Tap_Tapped(object sender, EventArgs e)
        {
            // The localized texts are both the buttons and the keys for telling the answer apart,
            // so the two texts must differ.
            string[] buttons = { I18n.I18n.Get("EvletroTicketing_ticketHolder_Me"), I18n.I18n.Get("EvletroTicketing_ticketHolder_Other") };

            string result = await Xamarin.Forms.Application.Current.MainPage.DisplayActionSheet
                (I18n.I18n.Get("EvletroTicketing_ticketHolder_Label"), null, null, buttons);
            // With no cancel button given, any other result, for example from dismissing the
            // sheet, matches neither text and leaves the state unchanged.
            if (I18n.I18n.Get("EvletroTicketing_ticketHolder_Me").Equals(result))
            {
                SwitchToMeState();
            }
            else if (I18n.I18n.Get("EvletroTicketing_ticketHolder_Other").Equals(result))
            {
                SwitchToOtherPersonState(null);
                // _ticketHolderName is only created when NAME is configured, so focus is only
                // moved then.
                _ticketHolderName?.Focus();
            }
        }

        /// <summary>
        /// Switches neither state, so the view starts as "me" with the other-person controls
        /// hidden. The birth date label is built hidden and is shown only by
        /// SwitchToOtherPersonState.
        /// </summary>
        protected override void InitViews()
        {
            Orientation = StackOrientation.Vertical;
            var otherPersonSelect = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            otherPersonSelect.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name +
                                             ".View.OtherPersonSelect", null);
            var onTapGestureRecognizer = new TapGestureRecognizer();
            // The whole horizontal row, label, "me" text and ">" arrow, is one tap target for the
            // action sheet.
            onTapGestureRecognizer.Tapped += Tap_Tapped;
            otherPersonSelect.GestureRecognizers.Add(onTapGestureRecognizer);
            Children.Add(otherPersonSelect);

            var ticketHolder = new Label
            {
                Text = I18n.I18n.Get("EvletroTicketing_ticketHolder_Label"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 5, 5, 5),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style
            };
            ticketHolder.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            ticketHolder.SetAutomationProperties("", ticketHolder.Text, null);
            otherPersonSelect.Children.Add(ticketHolder);

            _meText = new Label
            {
                Text = I18n.I18n.Get("EvletroTicketing_ticketHolder_Me"),
                VerticalOptions = LayoutOptions.Center,
                FontAttributes = FontAttributes.Bold,
                Margin = EvletroThickness.Thickness(10, 5, 5, 5),
                Style = Application.Current.Resources["LabelSmallStyle"] as Style

            };
            _meText.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _meText.SetAutomationProperties("", _meText.Text + I18n.I18n.Get("Accessibility_DoubleTapToSelect"), null);
            otherPersonSelect.Children.Add(_meText);

            var openOtherPersonOptions = new Label
            {
                Text = ">",
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            _meText.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _meText.SetAutomationProperties("", _meText.Text, null);
            otherPersonSelect.Children.Add(openOtherPersonOptions);

            // The grid is built before the birth date label so that, in vertical order, title and
            // name appear above the date.
            var grid = CreateTitleAndNameGrid();
            Children.Add(grid);


            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("BIRTHDATE"))
            {
                var birthdateLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style
                };
                birthdateLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                birthdateLabel.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name +
                                  ".Label.BirthdateSelect", birthdateLabel.Text, null);
                _birthdateLabel = new ClickableLabel(birthdateLabel, false)
                {
                    IsVisible = false,
                    Margin = EvletroThickness.Thickness(12, 5, 0, 5)
                };
                TapGestureRecognizer birthdateTapGestureRecognizer = new TapGestureRecognizer();
                birthdateTapGestureRecognizer.Tapped += BirthdayLabel_Tapped;
                _birthdateLabel.GestureRecognizers.Add(birthdateTapGestureRecognizer);
                Children.Add(_birthdateLabel);
                // Only the label text gets today's date here; _currentBirthDate stays null until
                // the other-person state sets it.
                DateTime dateTime = DateTime.Now;
                string birthdate = I18n.I18n.Get("EvletroTicketing_ticketHolder_Birthdate");
                string dateString = dateTime.ToString("d");
                birthdate = birthdate.Replace("{$}", dateString);
                birthdateLabel.Text = birthdate;
            }
            
        }

        /// <summary>
        /// No values to load: the controls are filled by SetPredefinedValue and the state switches.
        /// </summary>
        internal override void InitValues()
        {
        }
        /// <summary>
        /// Builds one Auto row and adds a column for each configured control: Auto width for the
        /// title picker and Star width for the name entry, so the name takes the rest of the row.
        /// </summary>
        protected virtual Grid CreateTitleAndNameGrid()
        {
            Grid titleAndName = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            titleAndName.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("TITLE"))
            {
                titleAndName.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                if (_genderSpinnerValues == null)
                {
                    _genderSpinnerValues = new SortedDictionary<string, string>();
                    _genderSpinnerValues.Add(I18n.I18n.Get("EvletroTicketing_Title_Female"), "Female");
                    _genderSpinnerValues.Add(I18n.I18n.Get("EvletroTicketing_Title_Male"), "Male");
                }
                _genderSpinner = new Picker
                {
                    Margin = EvletroThickness.Thickness(8, 0, 10, 0),
                    IsVisible = false,
                    HorizontalOptions = LayoutOptions.Start,
                    ItemsSource = _genderSpinnerValues.Keys.ToList()
                };
                _genderSpinner.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Picker.GenderSelect", null);
                // The handler is attached before index 0 is set below, so that first selection
                // also runs UpdateCustomOption, which in the default me state reports "".
                _genderSpinner.SelectedIndexChanged += (sender, e) =>
                {
                    UpdateCustomOption();
                };
                _genderSpinner.SelectedIndex = 0;
                titleAndName.Children.Add(_genderSpinner, 0, 0);
            }
            if (AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_TicketHolderSelection.Contains("NAME"))
            {
                titleAndName.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                _ticketHolderName = new EvletroEntry
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    IsVisible = false,
                    Placeholder = I18n.I18n.Get("EvletroTicketing_ticketholder_Name_Hint"),
                    PlaceholderColor = Color.LightGray,
                    TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                    FontSize = (double)Application.Current.Resources["FontSizeMedium"],
                    ClearTextIcon = "close",
                    Margin = EvletroThickness.Thickness(8, 0, 10, 0),
                    Keyboard = Keyboard.Text
                };
                _ticketHolderName.SetAutomationProperties("TicketingProductPage.OptionsLayout." + _customOption.Name + ".Entry.Name", null);
                _ticketHolderName.TextChanged += (sender, e) =>
                {
                    UpdateCustomOption();
                };
                // Count - 1 places the entry in the column just added: column 1 when TITLE added a
                // column before it, column 0 when it did not.
                titleAndName.Children.Add(_ticketHolderName, titleAndName.ColumnDefinitions.Count - 1, 0);
            }
            return titleAndName;
        }
        protected void BirthdayLabel_Tapped(object sender, EventArgs e)
        {
            // The page opens at the current birth date, which is null only before any other-person
            // switch has set one.
            EvletroTicketingDateTimePage dateTimePage
                = new EvletroTicketingDateTimePage(_currentBirthDate, true, null, null);
            dateTimePage.IsTimePickerEnabled = false;
            dateTimePage.IsNowButtonEnabled = false;
            dateTimePage.Disappearing += EvletroTicketingDateTimePage_Disappearing;
            dateTimePage.OnDateTimeChanged += EvletroTicketingDateTimePage_OnDateTimeChanged;
            // The page is pushed modally; the chosen date comes back only through
            // OnDateTimeChanged, and Disappearing is used for cleanup.
            NavigationManager.Instance.PushModalAsync(dateTimePage, false);
        }

        private void EvletroTicketingDateTimePage_Disappearing(object sender, EventArgs e)
        {
            var dateTimePage = (EvletroTicketingDateTimePage)sender;
            // Both handlers are removed when the page goes away so that the closed page keeps no
            // reference to this view and cannot call SetBirthdate again.
            dateTimePage.Disappearing -= EvletroTicketingDateTimePage_Disappearing;
            dateTimePage.OnDateTimeChanged -= EvletroTicketingDateTimePage_OnDateTimeChanged;
        }
        protected void EvletroTicketingDateTimePage_OnDateTimeChanged(object sender, DateTime? e)
        {
            // A null date from the page falls back to today's date at midnight (DateTime.Today),
            // unlike the DateTime.Now used when a state switch shows a default.
            DateTime dateTime = DateTime.Today;
            if (e != null)
            {
                dateTime = (DateTime)e;
            }
            SetBirthdate(dateTime);
        }

        /// <summary>
        /// Does nothing, so this view shows no marker for missing information; the null output from
        /// UpdateCustomOption is what marks the data as incomplete here.
        /// </summary>
        internal override void SetStateToMissingInformation()
        {
        }

        /// <summary>
        /// Does nothing, matching SetStateToMissingInformation, which changes no visual state
        /// either.
        /// </summary>
        internal override void SetStateToNormal()
        {
        }
    }
}
