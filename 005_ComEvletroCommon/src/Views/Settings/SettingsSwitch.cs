/*
 * Ties one Switch to one or more stored settings. GetView reads the first key's stored value and
 * builds the row. A toggle writes CheckedValue or UncheckedValue under every key in the list,
 * tracks an analytics event and raises SwitchSet. _isActive holds the state between reading,
 * showing and storing, and Store writes from it, so it must be set before Store runs. _type picks
 * the store: Keys.App uses the app settings and any other type the EFA settings. Before GetView
 * runs there is no switch, so SetSwitch, Open, Hide and UnHide change no view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Settings
{
    /// <summary>
    /// A switch for one setting, or for several keys at once (e.g. all exclMOT_ keys of a means
    /// of transport). On writes CheckedValue, off writes UncheckedValue into the EFA or app
    /// settings; a null value removes the key instead.
    /// </summary>
    public class SettingsSwitch : SettingsBaseClass, ISettingsType
    {
        /// <summary>
        /// All these keys are written on a toggle; only the first, Key, is read back.
        /// </summary>
        protected readonly List<string> _keys;
        protected readonly bool _defaultValue;
        protected readonly bool _showIcon;
        protected readonly string _iconName;
        protected readonly bool _showDefaultValueInfo;
        /// <summary>
        /// Null until GetView has run.
        /// </summary>
        protected Switch _switch;
        protected StackLayout _layout;

        public event EventHandler<string> SwitchSet;

        public string Type { get { return _type; } }

        public string CheckedValue { get; private set; }

        public string UncheckedValue { get; private set; }

        public bool DefaultValueAsBool { get { return _defaultValue; } }

        /// <summary>
        /// The stored string for the default state; it may be null when that state means removing
        /// the key.
        /// </summary>
        public string DefaultValue { get { return _defaultValue ? CheckedValue : UncheckedValue; } }

        public bool CurrentValue { get { return ReadStoredValue(); } }

        /// <summary>
        /// False until GetView has built the row.
        /// </summary>
        public bool IsHidden { get { return _layout != null && !_layout.IsVisible; } }

        public SettingsType SpecificType { get; set; } = SettingsType.Undefined;

        /// <summary>
        /// An app setting stored as "1" (on) or "0" (off), off by default.
        /// </summary>
        public SettingsSwitch(string key) : this(key, Keys.App, false, "1", "0")
        {
        }

        public SettingsSwitch(string key, string type, bool defaultValue, string checkedValue, string uncheckedValue)
            : this(new List<string> { key }, type, defaultValue, checkedValue, uncheckedValue)
        {
        }

        /// <summary>
        /// The first key names the switch (title "Settings_{key}"); all keys get the value.
        /// </summary>
        public SettingsSwitch(List<string> keys, string type, bool defaultValue, string checkedValue, string uncheckedValue, bool showIcon = false, string iconName = "", bool showDefaultValueInfo = false)
        {
            _keys = keys;
            // keys must hold at least one entry.
            Key = keys[0];
            _type = type;
            _defaultValue = defaultValue;
            CheckedValue = checkedValue;
            UncheckedValue = uncheckedValue;
            _showIcon = showIcon;
            _iconName = iconName;
            _showDefaultValueInfo = showDefaultValueInfo;
            _textTitleKey = "Settings_" + Key;
            _textSubtitleKey = "Settings_" + Key + "_Subtitle";
            // Starts at the default; GetView replaces it with the stored state.
            _isActive = defaultValue;
        }

        /// <summary>
        /// On when the first key holds CheckedValue, or holds nothing and the default is on.
        /// </summary>
        private bool ReadStoredValue()
        {
            // The app store returns an object, and anything that is not a string counts as no
            // value.
            string stored = _type.Equals(Keys.App) ? ProfileManager.Instance.GetAppSetting(Key) as string : ProfileManager.Instance.GetEfaSetting(Key);
            // Example: with CheckedValue "1" and UncheckedValue null, a missing key reads as off;
            // with CheckedValue null it reads as on; if neither is null, the default decides.
            if (stored == null)
            {
                // A null value stands for a removed key.
                return CheckedValue == null ? true : UncheckedValue == null ? false : _defaultValue;
            }
            // Any stored string other than CheckedValue reads as off.
            return stored.Equals(CheckedValue);
        }

        public virtual View GetView()
        {
            // The row starts from storage, not from the constructor's default.
            _isActive = ReadStoredValue();
            _layout = new StackLayout { Orientation = StackOrientation.Horizontal };
            _layout.SetAutomationProperties("SettingsPage.Setting_" + Key);

            StackLayout texts = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };
            if (_showIcon && !string.IsNullOrEmpty(_iconName))
            {
                _layout.Children.Add(new Image { Source = _iconName, WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center });
            }
            texts.Children.Add(new Label { Text = I18n.I18n.Get(_textTitleKey), Style = Application.Current?.Resources["LabelMediumStyle"] as Style }
                .SetAutomationProperties("SettingsPage.Setting_" + Key + ".Label.Title"));
            if (I18n.I18n.Has(_textSubtitleKey))
            {
                texts.Children.Add(new Label { Text = I18n.I18n.Get(_textSubtitleKey), Style = Application.Current?.Resources["LabelSmallStyle"] as Style }
                    .SetAutomationProperties("SettingsPage.Setting_" + Key + ".Label.Subtitle"));
            }
            // The default marker is decided once, here, and does not follow later toggles.
            if (_showDefaultValueInfo && _isActive == _defaultValue)
            {
                texts.Children.Add(new Label { Text = "(" + I18n.I18n.Get("Settings_Default_Marker") + ")", Style = Application.Current?.Resources["LabelSmallStyle"] as Style });
            }
            _layout.Children.Add(texts);

            _switch = new Switch { IsToggled = _isActive, VerticalOptions = LayoutOptions.Center };
            _switch.SetAutomationProperties("SettingsPage.Setting_" + Key + ".Switch");
            // The handler is attached after IsToggled is set, so building the row stores nothing.
            _switch.Toggled += Switch_ToggledAsync;
            _layout.Children.Add(_switch);
            return _layout;
        }

        /// <summary>
        /// Stores the new state under every key.
        /// </summary>
        protected virtual void Switch_ToggledAsync(object sender, ToggledEventArgs e)
        {
            _isActive = e.Value;
            Store();
            // The event name is the EFA or app prefix plus Key with dots turned into underscores
            // and then _on or _off; e.g. key a.b switched on gives the prefix followed by a_b_on.
            AnalyticsManager.Instance.TrackEvent((_type.Equals(Keys.Efa) ? AnalyticsEvents.SETTINGS_EFA_SELECTED : AnalyticsEvents.SETTINGS_APP_SELECTED) + Key.Replace(".", "_") + "_" + (_isActive ? "on" : "off"));
            SwitchSet?.Invoke(this, Key);
        }

        private void Store()
        {
            // A null value removes each key instead of storing null.
            string value = _isActive ? CheckedValue : UncheckedValue;
            foreach (string key in _keys)
            {
                if (_type.Equals(Keys.App))
                {
                    if (value == null) ProfileManager.Instance.RemoveAppSetting(key);
                    else ProfileManager.Instance.AddAppSetting(key, value);
                }
                else
                {
                    if (value == null) ProfileManager.Instance.RemoveEfaSetting(key);
                    else ProfileManager.Instance.AddEfaSetting(key, value);
                }
            }
        }

        /// <summary>
        /// Shows the current state in the switch.
        /// </summary>
        protected void SetSwitch()
        {
            if (_switch != null)
            {
                // Changing IsToggled raises the switch's Toggled event, so when the shown state
                // differs this also runs Switch_ToggledAsync.
                _switch.IsToggled = _isActive;
            }
        }

        public virtual ISettingsType Copy()
        {
            // The copy has no view yet and keeps the default state until its own GetView runs.
            return new SettingsSwitch(_keys, _type, _defaultValue, CheckedValue, UncheckedValue, _showIcon, _iconName, _showDefaultValueInfo) { SpecificType = SpecificType };
        }

        public void Open()
        {
            if (_switch != null)
            {
                // Flipping the switch raises Toggled, which stores the new state as a user tap
                // would.
                _switch.IsToggled = !_switch.IsToggled;
            }
        }

        public virtual void SetToDefaultValue()
        {
            _isActive = _defaultValue;
            Store();
            SetSwitch();
            SwitchSet?.Invoke(this, Key);
        }

        public void SetToUncheckedValue()
        {
            // Unlike SetToDefaultValue, this raises no SwitchSet of its own.
            _isActive = false;
            Store();
            SetSwitch();
        }

        public void Hide()
        {
            if (_layout != null) _layout.IsVisible = false;
        }

        public void UnHide()
        {
            if (_layout != null) _layout.IsVisible = true;
        }

        /// <summary>
        /// "Title: on/off" when the switch differs from its default; null otherwise.
        /// </summary>
        public string GetChangedSettingAsString(bool ignoreEfaSetting, List<string> appSettingsWhiteList)
        {
            // A means of transport's switch is listed with the profile's changed means of transport.
            if (_type.Equals(Keys.Efa) && ignoreEfaSetting || SpecificType == SettingsType.Mot)
            {
                // Reached for an EFA setting when ignoreEfaSetting is set, or whenever
                // SpecificType is Mot, since && binds before ||.
                return null;
            }
            // App settings are listed only when their key is in the white list; a null list lists
            // none.
            if (_type.Equals(Keys.App) && (appSettingsWhiteList == null || !appSettingsWhiteList.Contains(Key)))
            {
                return null;
            }
            // Reads storage rather than _isActive, so the text follows what is stored.
            bool current = ReadStoredValue();
            if (current == _defaultValue)
            {
                return null;
            }
            // Example: a switch that is on but off by default gives its title, a colon, and the
            // With_LowerCase text.
            return I18n.I18n.Get(_textTitleKey) + ": " + I18n.I18n.Get(current ? "With_LowerCase" : "Without_LowerCase");
        }

        public List<string> GetChangedSettingAsStringList(bool ignoreEfaSetting, List<string> appSettingsWhiteList)
        {
            string changed = GetChangedSettingAsString(ignoreEfaSetting, appSettingsWhiteList);
            // Returns an empty list, never null, when nothing differs from the default.
            return changed == null ? new List<string>() : new List<string> { changed };
        }
    }
}
