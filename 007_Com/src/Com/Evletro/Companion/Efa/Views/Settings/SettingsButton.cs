/*
 * Builds a settings row holding a single localized button that runs a supplied callback when
 * tapped; it fills the settings-type contract but stores no value, so the value-related members
 * return empty results or do nothing. GetView creates the row and keeps it in _rootLayout, which
 * IsHidden, Hide and UnHide then read or change, so GetView has to run before any of those three.
 */
using System;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views.Settings;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Settings
{
    public class SettingsButton : SettingsBaseClass, ISettingsType
    {
        /// <summary>
        /// Callback run on each button tap; it may be null, in which case tapping does nothing.
        /// </summary>
        private readonly Action _action;

        /// <summary>
        /// Assigned only in GetView and replaced on every call, so it refers to the most recently
        /// built row.
        /// </summary>
        private StackLayout _rootLayout;

        public bool IsHidden => !_rootLayout.IsVisible;

        public SettingsButton(string title, string key, Action action)
        {
            // Stored as an I18n key and translated only when GetView builds the button.
            _textTitleKey = title;
            this.Key = key;
            _action = action;
        }

        public string Type => "";

        public string DefaultValue => "";

        public ISettingsType Copy()
        {
            // The copy shares the same callback instance rather than a new one.
            return new SettingsButton(_textTitleKey, this.Key, this._action);
        }

        public string GetChangedSettingAsString(bool ignoreEfaSetting, System.Collections.Generic.List<string> appSettingsWhiteList)
        {
            // A button has no stored value, so there is never a changed setting to report.
            return "";
        }

        public System.Collections.Generic.List<string> GetChangedSettingAsStringList(bool ignoreEfaSetting, System.Collections.Generic.List<string> appSettingsWhiteList)
        {
            return new System.Collections.Generic.List<string>();
        }

        public View GetView()
        {
            _rootLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(10, 7, 7, 10),
            };

            // The automation id is built from the key, so a key of "reset" gives
            // "SettingsPage.Setting_reset" and the button below gets
            // "SettingsPage.Setting_reset.Button".
            _rootLayout.SetAutomationProperties("SettingsPage.Setting_" + Key);

            Button button = new Button
            {
                BackgroundColor = (Color)Application.Current.Resources["SettingsHeaderBackgroundColor"],
                CornerRadius = 5,
                Text = I18n.Get(_textTitleKey),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            
            button.Clicked += (sender, e) => _action?.Invoke();

            button.SetAutomationProperties("SettingsPage.Setting_" + Key + ".Button");

            _rootLayout.Children.Add(button);

            return _rootLayout;
        }

        public void Open()
        {
        }

        public void SetToDefaultValue()
        {
        }

        public void SetToUncheckedValue()
        {
        }

        public void Hide()
        {
            // Hiding the whole row also hides the button and its padding.
            _rootLayout.IsVisible = false;
        }

        public void UnHide()
        {
            _rootLayout.IsVisible = true;
        }
    }
}
