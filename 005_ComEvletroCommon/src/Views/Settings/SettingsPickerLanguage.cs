using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Settings
{
    /// <summary>
    /// View holding the language setting.
    /// </summary>
    public class SettingsPickerLanguage : SettingsPicker
    {
        /// <summary>
        /// Init the language picker with the related translation key, the type of the value for EFA and the mapped list on instantiation.
        /// </summary>
        /// <param name="key">The translation key to use in the the view when available and to map it to an efa value.</param>
        /// <param name="type">The type for this config to be set in, this should come from <see cref="Keys"/>.</param>
        /// <param name="pickerToEfa">A dictionary of selectable options where the Key is the value displayed in the list and the Value is the value submitted to EFA.</param>
        /// <param name="defaultValue">The value of this Settings when the user has not changed this Setting.</param>
		public SettingsPickerLanguage(string key, string type, Dictionary<string, string> pickerToEfa, string defaultValue) : base(key, type, pickerToEfa, defaultValue) { }

        /// <summary>
        /// Init the language picker with a SettingsPickerLanguage object to make a deep copy instead of a reference to a already existing object holding
        /// the same values.
        /// </summary>
        /// <param name="inputPicker">The SettingsPickerLanguage object this picker should hold the same values from.</param>
        public SettingsPickerLanguage(SettingsPickerLanguage inputPicker) : base(inputPicker.Key, inputPicker._type, inputPicker._pickerToEfa, inputPicker._defaultValue) { }

        /// <summary>
        /// When the picker loses the Focus an interaction with the user has happen. Search the selected index value up in the pickerToEfa dictionary 
        /// and store the value in the settings profile.
        /// </summary>
        protected override async void PickerUnfocused(object sender, FocusEventArgs e)
        {
            // Only a real change is acted on; the confirmation path below restores the old index
            // when the user cancels.
            if (_picker.SelectedIndex != _selectedIndex)
            {
                if (AppConfig.Instance.Settings_ShowConfirmationDialoagAfterLanguageChange)
                {
                    // The alert must be shown on the UI thread; the handler itself is async void,
                    // so exceptions inside it are not observed by the caller.
                    MainThreadHelper.InvokeOnMainThread(async () =>
                    {
                        if (await Application.Current.MainPage.DisplayAlert(I18n.I18n.Get("Information"), I18n.I18n.Get("Settings_CloseAppAfterLanguageChange"), I18n.I18n.Get("Confirm"), I18n.I18n.Get("Cancel")))
                        {
                            // The short delay lets the dialog close before the page tree is
                            // rebuilt.
                            await System.Threading.Tasks.Task.Delay(20);
                            SetNewLanguage();
                        }
                        else
                        {
                            // Putting back the old index keeps the next unfocus from seeing a
                            // change.
                            _picker.SelectedIndex = _selectedIndex; // restore old value
                        }
                    });
                }
                else
                {
                    await System.Threading.Tasks.Task.Delay(20);
                    SetNewLanguage();
                }
            }
        }

        private void SetNewLanguage()
        {
            // The history is cleared before the language changes.
            if (AppConfig.Instance.ClearHistoryOnLanguageChange)
            {
                ProfileManager.Instance.ClearHistory();
            }

            // the index cant be loaded foward the EFA value
            string tmpEfaValue = _pickerToEfa.Values.ElementAt(_picker.SelectedIndex);

            // add the value to the setting profile and save it
            if (_type.Equals("efa"))
            {
                ProfileManager.Instance.AddEfaSetting(Key, tmpEfaValue);
            }

            // add the value to the setting profile and save it
            if (_type.Equals("app"))
            {
                // The key keeps its dots here, unlike the base picker, which replaces them.
                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.SETTINGS_APP_SELECTED + Key + "_" + tmpEfaValue);
                ProfileManager.Instance.AddAppSetting(Key, tmpEfaValue);
            }

            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _selectedItemValue.Text = I18n.I18n.Get(_pickerToEfa.Keys.ElementAt(_picker.SelectedIndex)); // the index cant be loaded foward the EFA value
            });

            // A pool language is set directly, and "sys" follows the device; any other value
            // changes the label only.
            if (I18n.I18n.LanguagePool.Contains(_pickerToEfa.Values.ElementAt(_picker.SelectedIndex)))
            {
                I18n.I18n.SetLanguage(_pickerToEfa.Values.ElementAt(_picker.SelectedIndex));
            }
            else if (_pickerToEfa.Values.ElementAt(_picker.SelectedIndex).Equals("sys"))
            {
                I18n.I18n.SetSystemLanguage();
            }
            ((IEvletroMasterDetailPage)Application.Current.MainPage).UpdateFlowDirection();
            // The navigation is rebuilt so that every page picks up the new language and text
            // direction, and the user ends up back in Settings.
            NavigationManager.Instance.ClearNavigationStack();
            NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.SETTINGS);
            ((IEvletroMasterDetailPage)Application.Current.MainPage).ResetMasterPage();
            MessagingCenter.Send(this, "InitNewProgressView");

            // This is updated last, so a failure above leaves the change counted as not applied.
            _selectedIndex = _picker.SelectedIndex;
        }

        /// <summary>
        /// Create a new SettingsPickerLanguage object to have a deep copy and not a reference.
        /// </summary>
        /// <returns>A object of this class with all the current values in it.</returns>
        public override ISettingsType Copy()
        {
            // this makes sure that we avoid the refenced object
            return new SettingsPickerLanguage(this);
        }
    }
}
