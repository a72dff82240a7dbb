using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Settings
{
    /// <summary>
    /// A view to display a picker.
    /// </summary>
	public class SettingsPicker : SettingsBaseClass, ISettingsType
    {
        /// <summary>
        /// The picker to use without the acutal View.
        /// </summary>
		protected Picker _picker = new Picker();

        /// <summary>
        /// A Dictionary of selectable options where the Key is the value displayed in the list and the Value is the value submitted to EFA.
        /// </summary>
        protected Dictionary<string, string> _pickerToEfa;

        /// <summary>
        /// A label to display the currently selected option.
        /// </summary>
		protected Label _selectedItemValue;

        /// <summary>
        /// The frame containing all other Views of this object.
        /// </summary>
		protected StackLayout qs;

        /// <summary>
        /// The value of this Settings when the user has not changed this Setting.
        /// </summary>
        protected string _defaultValue;

        /// <summary>
        /// In case only an options list was passed instead of a options dictionary then are the resulting keys for the dictionary 
        /// stored here to add them later, when the translation is present.
        /// </summary>
		protected List<string> _optionsList;

        /// <summary>
        /// The index that represents the selected option in the options dictionary.
        /// </summary>
        protected int _selectedIndex;

        /// <summary>
        /// The index that represents the default option in the options dictionary.
        /// </summary>
        private int _defaultIndex = -1; // -1 is intended and represents an unset state

        /// <summary>
        /// Event that is published when the picker is unfocused and the selection will change.
        /// </summary>
        public event EventHandler<string> SelectionChanges;

        /// <summary>
        /// Event that is published when the picker is unfocused and the selection has changed.
        /// </summary>
        public event EventHandler<string> SelectionChanged;

        /// <summary>
        /// Exposes the config type passed to the constructor; PickerUnfocused and GetView compare
        /// it with Keys.Efa and Keys.App to choose the profile store, and any other value is
        /// neither saved nor loaded.
        /// </summary>
        public string Type { get { return _type; } }

        /// <summary>
        /// The default value of this Settings.
        /// </summary>
        public string DefaultValue { get { return _defaultValue; } }
		
        /// <summary>
        /// The index of the selected picker option.
        /// </summary>
		public int SelectedIndex { get { return _selectedIndex; } }
		
        /// <summary>
        /// The visibility of the picker including its label. True if it is invisible, false otherwise.
        /// </summary>
		public bool IsHidden { get { return !qs.IsVisible; } }
		
        /// <summary>
        /// A dictionary with the mapped availabe picker options. The key is the showed list value, the value is submitted to EFA.
        /// </summary>
		public Dictionary<string, string> AvailableOptions { get { return _pickerToEfa; } }
				
        /// <summary>
        /// Init the picker with a dictionary of options.
        /// </summary>
        /// <param name="key">The translation key to use in the the view when available and to map it to an efa value.</param>
        /// <param name="type">The type for this config to be set in, this should come from <see cref="Keys"/>.</param>
        /// <param name="availableOptions">A dictionary of selectable options where the Key is the value displayed in the list and the Value is the value submitted to EFA.</param>
        /// <param name="defaultValue">The value of this Settings when the user has not changed this Setting.</param>
        public SettingsPicker(string key, string type, Dictionary<string, string> availableOptions, string defaultValue)
        {
            // The dictionary is kept by reference, so its enumeration order is what every index in
            // this class counts against; positions map to picker rows only while that order stays
            // as it was when GetView filled the picker.
            _pickerToEfa = availableOptions;
            _defaultValue = defaultValue;
            _textTitleKey = "Settings_" + key;
            _textSubtitleKey = "Settings_" + key + "_Subtitle";
            _type = type;
            Key = key;
        }

        /// <summary>
        /// Init the picker with an options list and transform it into an options dictionary.
        /// </summary>
        /// <param name="key">The translation key to use in the the view when available and to map it to an efa value.</param>
        /// <param name="type">The type for this config to be set in, this should come from <see cref="Keys"/>.</param>
        /// <param name="optionsList">A list of options that will be displayed when selecting an option, the translation key for the option 
        /// will be assembled as follows: "Settings_" + options-list-item + "_Option".</param>
        /// <param name="defaultValue">The value of this Settings when the user has not changed this Setting.</param>
        public SettingsPicker(string key, string type, List<string> optionsList, string defaultValue)
        {
            // _pickerToEfa stays null here; GetView builds it from this list only when Key is
            // "OpeningPage", so any other key given a list leaves the picker without options.
            _optionsList = optionsList;
            _defaultValue = defaultValue;
            _textTitleKey = "Settings_" + key;
            _textSubtitleKey = "Settings_" + key + "_Subtitle";
            _type = type;
            Key = key;
        }

        /// <summary>
        /// Init the picker with a given SettingsPicker Object.
        /// </summary>
        /// <param name="inputPicker">The SettingsPicker to copy data from.</param>
        public SettingsPicker(SettingsPicker inputPicker)
        {
            // The options dictionary is shared with the source picker, not copied, and
            // _optionsList is not carried over, so a copy of a list-built picker works only after
            // the source has built its dictionary.
            _pickerToEfa = inputPicker._pickerToEfa;
            _defaultValue = inputPicker._defaultValue;
            _textTitleKey = inputPicker._textTitleKey;
            _textSubtitleKey = inputPicker._textSubtitleKey;
            _type = inputPicker._type;
            Key = inputPicker.Key;
        }

        /// <summary>
        /// Calculates the index of a given value form the <see cref="_pickerToEfa"/> Dictionary.
        /// </summary>
        /// <param name="searchValue">The value which index should be calculated.</param>
        /// <returns>The index of the given value in the <see cref="_pickerToEfa"/> Dictionary</returns>
        protected int CalculateIndex(string searchValue)
        {
            // -1 is returned only when no dictionary exists; callers treat -1 as "no index" and
            // skip selecting anything.
            if (_pickerToEfa == null)
            {
                return -1;
            }

            // The position is counted in enumeration order, matching the order AddValuesToPicker
            // adds the rows; for options {A:"x", B:"y"} searching "y" gives 1.
            int returnindex = 0;
            foreach (var dictEntry in _pickerToEfa)
            {
                if (dictEntry.Value.Equals(searchValue))
                {
                    return returnindex;
                }

                returnindex++;
            }
            // A value that is not found falls back to the first option rather than -1, so an
            // unknown stored or default value selects index 0.
            return 0;
        }

        /// <summary>
        /// Return the key of the selected option. If the key cant be retrived because of different pickerToEfa and translation dictionaries 
        /// then get the default key.
        /// </summary>
        /// <returns>A string of the key that was selected or the default option.</returns>
        public string GetSelectedKey()
        {
            // _selectedIndex can point past the options when the dictionary changed after
            // selection; that case falls back to the default option.
            if (_pickerToEfa.Keys.Count > _selectedIndex)
            {
                return _pickerToEfa.Keys.ElementAt(_selectedIndex);
            }
            else
            {
                // in case the selected index is out of range, return the default key,
                // calculated from the default value
                return _pickerToEfa.Keys.ElementAt(CalculateIndex(_defaultValue));
            }
        }

        /// <summary>
        /// Returns the map key for a requested value
        /// </summary>
        /// <param name="value">value to get his key</param>
        /// <returns>Returns the found key</returns>
        public string GetKeyForValue(string value)
        {
            // Returns the first key whose value matches, so when two options share a value the
            // earlier one wins.
            foreach (var dictEntry in _pickerToEfa)
            {
                if (dictEntry.Value.Equals(value))
                {
                    return dictEntry.Key;
                }
            }
            // An empty string signals "not found"; callers pass it straight to I18n.Get.
            return "";
        }

        /// <summary>
        /// Selects the default index and triggers the check method.
        /// </summary>
        public virtual void SetToDefaultValue()
        {
            // Nothing happens before GetView has run, because _defaultIndex is only computed
            // there.
            if (_defaultIndex != -1)
            {
                _picker.SelectedIndex = _defaultIndex;
                // Calls the focus handler directly so that saving, analytics and the change events
                // run just as for a user choice.
                PickerUnfocused(this, null);
            }
        }

        /// <summary>
        /// Try to select a value from the parent picker
        /// </summary>
        /// <param name="key">value to select</param>
        public void TrytoSetToValue(string key)
        {
            // A key that is not found maps to index 0 through CalculateIndex, so the first option
            // gets selected and saved.
            _picker.SelectedIndex = CalculateIndex(key);
            PickerUnfocused(this, null);
        }

        /// <summary>
        /// Add all options from _pickerToEfa to the actual picker object.
        /// </summary>
        private void AddValuesToPicker(int defaultIndex)
        {
            // The row index has to line up with the dictionary position so that the default marker
            // lands on the row CalculateIndex found for the default value.
            int iter = 0;
            foreach (string key in _pickerToEfa.Keys)
            {
                if (iter == defaultIndex)
                {
                    _picker.Items.Add(I18n.I18n.Get(key) + " (" + I18n.I18n.Get("Settings_Default_Marker") + ")");
                }
                else
                {
                    _picker.Items.Add(I18n.I18n.Get(key));
                }
                iter++;
            }
        }

        /// <summary>
        /// When the picker loses the focus and a new option was selected, store the mapped value in the settings profile,
        /// track the selection and update the label showing the selected option.
        /// </summary>
        protected virtual void PickerUnfocused(object sender, FocusEventArgs e)
        {
            // The unfocused event also fires when nothing changed; comparing with the last applied
            // index keeps a save, an analytics event and the change events from firing twice.
            if (_picker.SelectedIndex != _selectedIndex) // workaround to myfix an issue where the unfocused event is fired unneccessary
            {
                // A negative index means nothing is selected, so nothing is stored and
                // _selectedIndex keeps its old value.
                if (_picker.SelectedIndex >= 0)
                {
                    // SelectionChanges fires before the profile is written, so its handlers still
                    // see the old stored value.
                    NotifySelectionChanges();

                    if (_type.Equals(Keys.Efa))
                    {
                        // create a temp store the index cant be loaded foward the EFA value
                        string tmpEfaValue = _pickerToEfa.Values.ElementAt(_picker.SelectedIndex);

                        // add the value to the setting profile and save it
                        ProfileManager.Instance.AddEfaSetting(Key, tmpEfaValue);

                        // Dots in the key become underscores in the event name; for Key "a.b" and
                        // value "1" the suffix is "a_b_1".
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SETTINGS_EFA_SELECTED + Key.Replace(".", "_") + "_" + tmpEfaValue);
                    }

                    if (_type.Equals(Keys.App))
                    {

                        // create a temp store the index cant be loaded foward the EFA value
                        string tmpEfaValue = _pickerToEfa.Values.ElementAt(_picker.SelectedIndex);

                        // add the value to the setting profile and save it
                        ProfileManager.Instance.AddAppSetting(Key, tmpEfaValue);

                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SETTINGS_APP_SELECTED + Key.Replace(".", "_") + "_" + tmpEfaValue);
                    }

                    // _selectedIndex is updated only after storing, and the label text is read
                    // from it, so this order must stay ahead of the label update and
                    // SelectionChanged.
                    _selectedIndex = _picker.SelectedIndex;
                    _selectedItemValue.Text = getSelectedItemValueText();
                    NotifySelectionChanged();
                }
            }
        }

        /// <summary>
        /// Fired before the new value is stored.
        /// </summary>
        private void NotifySelectionChanges()
        {
            SelectionChanges?.Invoke(this, Key);
        }

        /// <summary>
        /// Fired after the value is stored and the label is updated; SettingsPickerPlus
        /// re-evaluates its dependent settings on it.
        /// </summary>
        private void NotifySelectionChanged()
        {
            SelectionChanged?.Invoke(this, Key);
        }

        /// <summary>
        /// Get the view with all its children for this picker and its label and descriptions.
        /// </summary>
        /// <returns>The view with all its children.</returns>
        public virtual View GetView()
        {
            // The string holds the "-name-" and "-selection-" placeholders, which are replaced
            // below once the title and the selected text are known.
            string automationName = I18n.I18n.Get("Accessibility_SettingsPicker");

            // generate the options list
            if (_pickerToEfa == null || _pickerToEfa.Count == 0)
            {
                // Only the "OpeningPage" key builds its options from a list; the translation keys
                // must be available at this point, because the list is resolved against them here.
                if (_optionsList != null && _optionsList.Count > 0 && Key == "OpeningPage")
                {
                    GenerateOpeningPageDictionary();
                }
            }
            // create a StackLayout that stretches over the whole width of the parent (no WidthRequest = Warning: Unbounded Constraints)
            this.qs = new StackLayout()
            {
                BackgroundColor = Color.Transparent
            };
            // Every call creates a fresh layout and picker, so earlier views no longer receive the
            // state changes made through this object.
            qs.SetAutomationProperties("SettingsPage.Setting_" + Key);
            //create the picker
            this._picker = new Picker
            {
                IsVisible = false,
            };
            // The picker itself stays invisible; the visible part is the labels, and a tap on the
            // layout opens the picker.
            _picker.SetAutomationProperties("SettingsPage.Setting_" + Key + ".Picker");

            // title of the picker
            if (I18n.I18n.Has(_textTitleKey))
            {
                automationName = automationName.Replace("-name-", I18n.I18n.Get(_textTitleKey));
                _picker.Title = I18n.I18n.Get(_textTitleKey);
            }

            // when the flow from visible picker to gone picker happens, trigger the check method
            _picker.Unfocused += PickerUnfocused;
            // This must run before AddValuesToPicker so that the default row gets its marker.
            _defaultIndex = CalculateIndex(_defaultValue);

            // fill the picker with the options given
            AddValuesToPicker(_defaultIndex);
            this._selectedItemValue = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            _selectedItemValue.SetAutomationProperties("SettingsPage.Setting_" + Key + ".Label.SelectedItem");

            if (I18n.I18n.Has(_textTitleKey))
            {
                var titleLabel = new Label()
                {
                    Text = I18n.I18n.Get(_textTitleKey),
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                };
                titleLabel.SetAutomationProperties("SettingsPage.Setting_" + Key + ".Label.Title");

                qs.Children.Add(titleLabel);
            }

            if (I18n.I18n.Has(_textSubtitleKey))
            {
                var subTitleLabel = new Label()
                {
                    Text = I18n.I18n.Get(_textSubtitleKey),
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                    HorizontalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start
                };
                subTitleLabel.SetAutomationProperties("SettingsPage.Setting_" + Key + ".Label.Subtitle");

                qs.Children.Add(subTitleLabel);
            }

            // A type that is neither Efa nor App leaves this null, and the default option is
            // selected.
            string current = null;
            // cheack if the setting was previously set by the user, load this value
            if (_type.Equals(Keys.Efa))
            {
                current = ProfileManager.Instance.GetEfaSetting(Key);
            }
            else if (_type.Equals(Keys.App))
            {
                current = ProfileManager.Instance.GetAppSetting(Key) as string;
            }

            // -1 is kept when a stored value exists but the dictionary is null; the fallback below
            // then uses the default index.
            int tmpSelectedIndex = -1;
            if (current != null)
            {
                // load previously selected settings if there were any
                tmpSelectedIndex = CalculateIndex(current);

                if (tmpSelectedIndex != -1)
                {
                    _picker.SelectedIndex = tmpSelectedIndex;
                }
            }
            else
            {
                // there is none, so choose the default index
                _picker.SelectedIndex = _defaultIndex;
            }


            // This sets the baseline PickerUnfocused compares against, so loading a stored value
            // does not count as a user change.
            if (tmpSelectedIndex != -1)
            {
                // there is one set from the user, so store this index for later check
                _selectedIndex = tmpSelectedIndex;
            }
            else if (_defaultIndex != -1)
            {
                // there is one default set, store this index for later check
                _selectedIndex = _defaultIndex;
            }

            // fill the selected value field label
            _selectedItemValue.Text = getSelectedItemValueText();
            // The accessible name is built once, so it keeps the selection text from when the view
            // was built.
            automationName = automationName.Replace("-selection-", _selectedItemValue.Text);
            qs.SetAutomationProperties(null, automationName, null);
            qs.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            qs.Children.Add(_selectedItemValue);
            qs.Children.Add(_picker);

            // The whole layout opens the hidden picker; Focus runs on the main thread because taps
            // may arrive from another context.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                MainThreadHelper.CheckedInvokeOnMainThread(() =>
                {
                    _picker.Focus();
                });
            };
            this.qs.GestureRecognizers.Add(tapGestureRecognizer);
            return qs;
        }

        private string getSelectedItemValueText()
        {
            string returnString = "";
            // This throws if _selectedIndex is outside the dictionary, for example when there are
            // no options and the index is still 0.
            returnString = I18n.I18n.Get(_pickerToEfa.Keys.ElementAt(_selectedIndex));
            if (_selectedIndex == _defaultIndex)
            {
                // The default marker goes on its own line below the label; in the picker rows it
                // is added inline instead.
                returnString = returnString + "\n(" + I18n.I18n.Get("Settings_Default_Marker") + ")";
            }
            return returnString;
        }

        /// <summary>
        /// Opens the pickers dialog (will automatically expand the Master/DetailsPage)
        /// </summary>
        public void Open()
        {
            // Focus has to run on the UI thread; this works only after GetView has created the
            // picker.
            MainThreadHelper.CheckedInvokeOnMainThread(() =>
            {
                _picker.Focus();
            });
        }

        /// <summary>
        /// Generate the options dictionary <see cref="SettingsPicker._pickerToEfa"/> from a given options list <see cref="SettingsPicker._optionsList"/>.
        /// </summary>
        private void GenerateOpeningPageDictionary()
        {
            if (_pickerToEfa == null)
            {
                // Adds to an existing dictionary, so a second run with the same list throws on the
                // duplicate keys.
                _pickerToEfa = new Dictionary<string, string>();
            }

            // keys base
            string keyBase1 = "OpeningPageDialog_";
            // Each option prefers the "OpeningPageDialog_" translation key and otherwise uses the
            // "Sidebar_" key without checking that it exists; the stored value is the bare option.
            string keyBase2 = "Sidebar_";

            foreach (string option in _optionsList)
            {
                if (I18n.I18n.Has(keyBase1 + option))
                {
                    _pickerToEfa.Add(keyBase1 + option, option);
                }
                else
                {
                    _pickerToEfa.Add(keyBase2 + option, option);
                }
            }
        }

        /// <summary>
        /// Create a real new SettingsPicker and avoid the referenced copy.
        /// </summary>
        /// <returns>A real deepcopy of this object.</returns>
        public virtual ISettingsType Copy()
        {
            // this makes sure that we avoid the refenced object
            return new SettingsPicker(this);
        }

        /// <summary>
        /// Gets the changed settings in form of a string
        /// </summary>
        /// <param name="ignoreEfaSetting">set true to ignore efa settings</param>
        /// <param name="appSettingsWhiteList">all app settings that should count as changes</param>
        /// <returns>Returns the summery of the changes as a string</returns>
        public string GetChangedSettingAsString(bool ignoreEfaSetting, List<string> appSettingsWhiteList)
        {
            // App settings count only when they are whitelisted and stored; a value other than
            // the default gets the customizer's text, or else its raw value.
            if (_type.Equals(Keys.App) && appSettingsWhiteList != null && appSettingsWhiteList.Contains(Key) && ProfileManager.Instance.HasAppSetting(Key))
            {
                // The cast assumes the app setting holds a string.
                var tmpValue = (string)ProfileManager.Instance.GetAppSetting(Key);
                // The default comparison ignores case, so "TRUE" equals a default of "true".
                if (!tmpValue.Equals(_defaultValue, StringComparison.OrdinalIgnoreCase))
                {
                    return AppConfig.Instance.Request_Customizer.GetChangedSettingAsString(Key, tmpValue) ?? I18n.I18n.Get("Settings_" + Key) + ": " + tmpValue;
                }
                return null;
            }
            if (!ignoreEfaSetting && _type.Equals(Keys.Efa) && ProfileManager.Instance.HasEfaSetting(Key))
            {
                var tmpValue = ProfileManager.Instance.GetEfaSetting(Key);
                if (!tmpValue.Equals(_defaultValue, StringComparison.OrdinalIgnoreCase))
                {
                    // Each of these keys has its own translation scheme; the customizer is asked
                    // only for keys that none of these branches match.
                    if (Key.Equals("routeType"))
                    {
                        return I18n.I18n.Get("Settings_" + Key + "_" + tmpValue);
                    }

                    if (Key.Equals("changeSpeed"))
                    {
                        return I18n.I18n.Get("Settings_" + Key) + ": " + I18n.I18n.Get("Settings_" + Key + "_" + tmpValue);
                    }

                    if (Key.Equals("trITMOTvalue100") || Key.Equals("trITMOTvalue101"))
                    {
                        return I18n.I18n.Get("Settings_" + Key) + ": " + I18n.I18n.Get(GetKeyForValue(tmpValue));
                    }

                    if (Key.Equals("cycleType"))
                    {
                        // bundle of bicycle options

                        if ("100".Equals(tmpValue))
                        {
                            //i18n: Settings_cycleType_none
                            return I18n.I18n.Get("Settings_cycleType_none");
                        }

                        // Any cycleType value other than 100, 101 or 102 gives no text at all.
                        if ("101".Equals(tmpValue))
                        {
                            //i18n: Settings_cycleType_bikeAndRide
                            return I18n.I18n.Get("Settings_cycleType_bikeAndRide");
                        }

                        if ("102".Equals(tmpValue))
                        {
                            //i18n: Settings_cycleType_bikeTakeAlong
                            return I18n.I18n.Get("Settings_cycleType_bikeTakeAlong");
                        }
                    }
                    else
                    {
                        if (Key.Equals("lineRestriction") || Key.Equals("maxTimeBikeSharing") || Key.Equals("maxTimeCarSharing"))
                        {
                            return I18n.I18n.Get("Settings_" + Key) + ": " + I18n.I18n.Get(GetKeyForValue(tmpValue));
                        }

                        if (Key.Equals("itOptions"))
                        {
                            return I18n.I18n.Get(GetKeyForValue(tmpValue));
                        }

                        // Other values of ParkRideNearStartFromDest also give no text.
                        if (Key.Equals("ParkRideNearStartFromDest"))
                        {
                            if ("NEARSTART".Equals(tmpValue))
                            {
                                return I18n.I18n.Get("Settings_" + Key) + ": " + I18n.I18n.Get("Settings_ParkRideNearStartFromDest_normal");
                            }

                            if ("NEARDEST".Equals(tmpValue))
                            {
                                return I18n.I18n.Get("Settings_" + Key) + ": " + I18n.I18n.Get("Settings_ParkRideNearStartFromDest_low");
                            }
                        }
                        else
                        {
                            var changedString = AppConfig.Instance.Request_Customizer.GetChangedSettingAsString(Key, tmpValue);
                            if (!string.IsNullOrEmpty(changedString))
                            {
                                return changedString;
                            }
                            return I18n.I18n.Get("Settings_" + Key) + ": " + tmpValue;
                        }
                    }
                }
            }
            // Null means unchanged, excluded, or not stored.
            return null;
        }

        /// <summary>
        /// This must behave like a reset, because callers use it to reset every ISettingsType the
        /// same way.
        /// </summary>
        public void SetToUncheckedValue()
        {
            // this element doesnt have a unchecked value
            // so just set to the default value
            SetToDefaultValue();
        }

        /// <summary>
        /// Makes the settings invisible
        /// </summary>
        public void Hide()
        {
            // Throws before GetView, because qs is only created there.
            this.qs.IsVisible = false;
        }

        /// <summary>
        /// Makes the settings visible
        /// </summary>
        public void UnHide()
        {
            this.qs.IsVisible = true;
        }

        /// <summary>
        /// Gets the changed settings in form of a string list
        /// </summary>
        /// <param name="ignoreEfaSetting">set true to ignore efa settings</param>
        /// <param name="appSettingsWhiteList">all app settings that should count as changes</param>
        /// <returns>Returns all changed settings as a string list</returns>
        public List<string> GetChangedSettingAsStringList(bool ignoreEfaSetting, List<string> appSettingsWhiteList)
        {
            var asString = GetChangedSettingAsString(ignoreEfaSetting, appSettingsWhiteList);
            // Empty and null both give an empty list, never a list with an empty entry.
            if (asString != null && asString.Length > 0)
            {
                return new List<string>() { asString };
            }

            return new List<string>();
        }
    }
}
