using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Settings
{
    /// <summary>
    /// A object holding a <see cref="SettingsPicker"/> and several <see cref="ISettingsType"/> objects.
    /// When a specific option in the SettingsPicker gets selected then a couple of <see cref="ISettingsType"/> objects have to get disabled.
    /// </summary>
    public class SettingsPickerPlus : SettingsPicker, ISettingsType
    {
        /// <summary>
        /// The dictionary holds a list of <see cref="ISettingsType"/> objects to show or hide in conjunction with a specific selected option of this object.
        /// In this way this object manage independent ISettingsType objects that have to get disabled in dependence of an option select.
        /// </summary>
        public Dictionary<string, List<ISettingsType>> DependentSettings { get; private set; }

        /// <summary>
        /// Holds a View that holds all subordinated and dependent View from that object.
        /// </summary>
        private StackLayout _rootLayout = new StackLayout();

        /// <summary>
        /// Hold the Views from the subordinated and dependent settings.
        /// </summary>
        private StackLayout _extension = new StackLayout();

        /// <summary>
        /// Hold the orginal View.
        /// </summary>
        private View _basePicker;

        /// <summary>
        /// Init the class with the related translation key, the type of the value for EFA,
        /// the mapped list for the availabe options and a list of dependent settings to facilitate 
        /// a deep copy of an existing object.
        /// </summary>
        /// <param name="inputPicker">The SettingsPickerPlus object this picker should hold the same values from.</param>
        public SettingsPickerPlus(SettingsPickerPlus inputPicker) : base(inputPicker)
        {
            // The dependent settings are shared, not copied, so both pickers hide and show the
            // same objects.
            DependentSettings = inputPicker.DependentSettings;
            // Every constructor subscribes, so a selection change always re-evaluates the
            // dependent visibility.
            SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Init the class with the related translation key, the type of the value for EFA,
        /// the mapped list for the availabe options and a list of dependent settings.
        /// </summary>
        /// <param name="key">The translation key to use in the the view when available and to map it to an efa value.</param>
        /// <param name="type">The type for this config to be set in, this should come from <see cref="Keys"/>.</param>
        /// <param name="availableOptions">A dictionary of selectable options where the Key is the value displayed in the list and the Value is the value submitted to EFA.</param>
        /// <param name="defaultValue">The value of this Settings when the user has not changed this Setting.</param>
        /// <param name="dependentSettings">
        /// A dictionary of <see cref="ISettingsType"/> objects with the select options as a dictionary key.
        /// When a specific option is selected then the <see cref="ISettingsType"/> objects in the mapped list gets hide.
        /// </param>
        public SettingsPickerPlus(string key, string type, Dictionary<string, string> availableOptions, string defaultValue, Dictionary<string, List<ISettingsType>> dependentSettings) : base(key, type, availableOptions, defaultValue)
        {
            DependentSettings = dependentSettings;
            SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Init the class with the related translation key, the type of the value for EFA,
        /// the mapped list as a list of options and a list of dependent settings.
        /// </summary>
        /// <param name="key">The translation key to use in the the view when available and to map it to an efa value.</param>
        /// <param name="type">The type for this config to be set in, this should come from <see cref="Keys"/>.</param>
        /// <param name="optionsList">A list of options that will be displayed when selecting an option, the translation key for the option 
        /// will be assembled as follows: "Settings_" + options-list-item + "_Option".</param>
        /// <param name="defaultValue">The value of this Settings when the user has not changed this Setting.</param>
        /// <param name="dependentSettings">
        /// A dictionary of <see cref="ISettingsType"/> objects with the select options as a dictionary key.
        /// When a specific option is selected then the <see cref="ISettingsType"/> objects in the mapped list gets hide.
        /// </param>
        public SettingsPickerPlus(string key, string type, List<string> optionsList, string defaultValue, Dictionary<string, List<ISettingsType>> dependentSettings) : base(key, type, optionsList, defaultValue)
        {
            DependentSettings = dependentSettings;
            SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Get the view for this picker and its subordinated objects.
        /// </summary>
        public override View GetView()
        {
            // The separator and the dependent views are rebuilt on each call.
            _basePicker = base.GetView();
            _basePicker.Margin = EvletroThickness.Thickness(0, 5, 0, 5);

            _rootLayout.Children.Clear();
            // Each dependent view is added right after its separator, so the even and odd
            // positions pair up for SwitchDependentSettingsVisibility.
            _extension = new StackLayout();
            
            _rootLayout.Children.Add(_basePicker);

            foreach (List<ISettingsType> dependentSettingsList in DependentSettings.Values)
            {
                foreach (ISettingsType item in dependentSettingsList)
                {
                    _extension.Children.Add(CreateBoxView());
                    View settingsContext = item.GetView();
                    settingsContext.Margin = EvletroThickness.Thickness(0, 5, 0, 5);
                    _extension.Children.Add(settingsContext);
                }
            }
        
            _rootLayout.Children.Add(_extension);
            SwitchDependentSettingsVisibility();
            return _rootLayout;
        }

        /// <summary>
        /// Evaluate the choose option of the base picker and hide invisible settings as well as make subordiated settings, visible.
        /// </summary>
        private void SwitchDependentSettingsVisibility()
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                // An empty key, used when the index is out of range, matches no dictionary key, so
                // every dependent setting is hidden.
                string settingsKey = string.Empty;

                EvletroLogger.d("SwitchDependentSettingsVisibility");
                if (_selectedIndex >= 0 && _selectedIndex < AvailableOptions.Count)
                {
                    settingsKey = AvailableOptions.Values.ElementAt(_selectedIndex);
                }

                // A setting that is listed under several options is shown or hidden by whichever
                // option comes last in the loop.
                foreach (KeyValuePair<string, List<ISettingsType>> item in DependentSettings)
                {
                    if (item.Key.Equals(settingsKey))
                    {
                        foreach (ISettingsType settings in item.Value)
                        {
                            settings.UnHide();
                        }
                    }
                    else
                    {
                        foreach (ISettingsType settings in item.Value)
                        {
                            settings.Hide();
                        }
                    }
                }

                // Each separator at an even index copies the visibility of the view that follows
                // it; this relies on the separator-and-view pairs built by GetView.
                for (int i = 0; i < _extension.Children.Count - 1; i += 2)
                {
                    _extension.Children[i].IsVisible = _extension.Children[i + 1].IsVisible;
                }
            });

        }

        public List<string> GetChangedSettingAsStringList(bool ignoreEfaSetting, List<string> appSettingsWhiteList)
        {
            List<string> retVal = new List<string>();
            // This assumes GetSetting returns a non-null string; an option without an entry in
            // DependentSettings has no dependent settings to list.
            var tmpValue = ProfileManager.Instance.GetSetting(Key);
            if (!tmpValue.Equals(DefaultValue))
            {
                var asString = GetChangedSettingAsString(ignoreEfaSetting, appSettingsWhiteList);
                if (string.IsNullOrEmpty(asString))
                {
                    asString = AppConfig.Instance.Request_Customizer.GetChangedSettingAsString(Key, tmpValue);
                }
                if (!string.IsNullOrEmpty(asString))
                {
                    retVal.Add(asString);
                }
            }

            // Settings are shown only under the stored option; their changes are reported when the
            // parent passes the same filter used for itself.
            if ((appSettingsWhiteList != null && appSettingsWhiteList.Contains(Key) && ProfileManager.Instance.HasAppSetting(Key)) ||
                (ProfileManager.Instance.HasEfaSetting(Key) && !ignoreEfaSetting))
            {

                // Only the settings under the currently stored option are listed, because hidden
                // branches do not apply.
                foreach (var item in DependentSettings.TryGetValue(tmpValue, out var dependents) ? dependents : new List<ISettingsType>())
                {
                    if (item is SettingsSwitchPlus)
                    {
                        List<string> tmp = ((SettingsSwitchPlus)item).GetChangedSettingAsStringList(ignoreEfaSetting, appSettingsWhiteList);
                        if (tmp != null)
                        {
                            retVal.AddRange(tmp);
                        }
                    }
                    else
                    {
                        var tmpStr = item.GetChangedSettingAsString(ignoreEfaSetting, appSettingsWhiteList);

                        if (string.IsNullOrEmpty(tmpStr))
                        {
                            var val = ProfileManager.Instance.GetSetting(item.Key);
                            // The customizer is asked only when the value differs from the
                            // setting's own default.
                            if (!val.Equals(item.DefaultValue))
                            {
                                tmpStr = AppConfig.Instance.Request_Customizer.GetChangedSettingAsString(item.Key, val);
                            }
                        }

                        if (!string.IsNullOrEmpty(tmpStr))
                        {
                            retVal.Add(tmpStr);
                        }
                    }
                }
            }

            return retVal;
        }

        private BoxView CreateBoxView()
        {
            var result = new BoxView();
            result.HeightRequest = 1;
            result.Color = Color.Gray;
            result.Opacity = 0.2;
            return result;
        }

        /// <summary>
        /// The new keyword hides the base method, so a call made through a SettingsPicker
        /// reference runs the base Hide instead; calls through ISettingsType reach this method.
        /// </summary>
        public new void Hide()
        {
            _rootLayout.IsVisible = false;
        }

        public new void UnHide()
        {
            _rootLayout.IsVisible = true;
        }

        private void OnSelectionChanged(object sender, string e)
        {
            SwitchDependentSettingsVisibility();
        }

        public override ISettingsType Copy()
        {
            return new SettingsPickerPlus(this);
        }
    
        /// <summary>
        /// The dependent settings are reset too, so no branch keeps a non-default value after a
        /// reset.
        /// </summary>
        public override void SetToDefaultValue()
        {
            base.SetToDefaultValue();

            foreach (var item in DependentSettings.Values)
            {
                foreach (var item2 in item)
                {
                    item2.SetToDefaultValue();
                }
            }
        }
    }
}
