/*
 * A map filter whose value is chosen from a list of options through a SettingsPicker. Every
 * constructor ends in GenerateSettingsPicker, which builds the picker, stores DefaultValue as the
 * app setting under Key when none exists yet, and otherwise asks the picker to restore the stored
 * value. Any later selection change calls NotifyMapFilterChanged(true). Copy returns a new
 * instance with its own picker, but it shares the same AvailableOptions dictionary, because the
 * copy constructor assigns the reference.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Filter;
using Xamarin.Forms;
using Com.Evletro.Common.Views.Settings;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.PushService;
using Com.Evletro.Common.Util;
using Evletro.Companion.Maps.Filter;

namespace Com.Evletro.Companion.Maps.Filter
{
    public class MapFilterPicker : MapFilterBaseClass
    {

        public SettingsPicker FilterPicker
        {
            get; set;
        }

       
        public Dictionary<string, string> AvailableOptions = new Dictionary<string, string>();

        /// <summary>
        /// Variable to determine whether option "All" should be added
        /// </summary>
        private bool _addOptionAll;

        /// <summary>
        /// Uses Keys.Picker_key_all as the default value and, through the next overload, shows no
        /// icon and adds the "All" option.
        /// </summary>
        public MapFilterPicker(string key, Dictionary<string, string> availableOptions) : this(key,availableOptions, Keys.Picker_key_all)
        {
        }

        /// <summary>
        /// Chains with showIcon false and addOptionAll true.
        /// </summary>
        public MapFilterPicker(string key, Dictionary<string, string> availableOptions, string defaultValue) : this(key, availableOptions, defaultValue, false, true)
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="key">Key for which is registered.</param>
        /// <param name="availableOptions">Options to offer.</param>
        /// <param name="defaultValue">Value which is expected bybe the provider.</param>
        public MapFilterPicker(string key, Dictionary<string, string> availableOptions, string defaultValue, bool showIcon, bool addOptionAll)
        {
            Key = key;
            AvailableOptions = availableOptions;
            DefaultValue = defaultValue;
            ShowIcon = showIcon;
            _addOptionAll = addOptionAll;
            // Must run last, because the picker is built from Key, Type, DefaultValue and the
            // option flags assigned above.
            GenerateSettingsPicker();
        }

        /// <summary>
        /// Also copies Type, then builds a new picker. By now the original has stored a setting
        /// under Key, so the new picker normally restores that value instead of the default.
        /// </summary>
        public MapFilterPicker(MapFilterPicker mapFilterPicker)
        {
            Key = mapFilterPicker.Key;
            Type = mapFilterPicker.Type;
            DefaultValue = mapFilterPicker.DefaultValue;
            AvailableOptions = mapFilterPicker.AvailableOptions;
            ShowIcon = mapFilterPicker.ShowIcon;
            IconName = mapFilterPicker.IconName;
            _addOptionAll = mapFilterPicker._addOptionAll;
            GenerateSettingsPicker();

        }

        /// <summary>
        /// Returns a dictionary in correct order for the settingspicker.
        /// </summary>
        protected virtual Dictionary<string, string> getAvailableOptionsDic()
        {
            // The result is inverted against AvailableOptions: each entry is keyed by the option's
            // value and maps back to its key. For example, {"a": "Alpha"} becomes {"Alpha": "a"},
            // with "All" first when enabled.
            Dictionary<string, string> availableOptionsDic = new Dictionary<string, string>();
            if (_addOptionAll)
            {
                availableOptionsDic.Add(Common.Util.Keys.Picker_key_all, Common.Util.Keys.Picker_key_all);
            }
            // With null options the picker gets only the "All" entry, or an empty dictionary.
            if (AvailableOptions != null)
            {
                foreach (KeyValuePair<string, string> entry in AvailableOptions)
                {
                    // Dictionary.Add throws on a repeated key, so two options that share a value,
                    // or an option whose value equals Picker_key_all while "All" is added, raise
                    // an ArgumentException.
                    availableOptionsDic.Add(entry.Value, entry.Key);
                }
            }
            return availableOptionsDic;
        }

        public override View GetView()
        {
            return FilterPicker.GetView();
        }

        protected void GenerateSettingsPicker()
        {
            FilterPicker = new SettingsPicker(Key, Type, getAvailableOptionsDic(), DefaultValue);


            // The first run for this Key stores the default value and sets the picker to it.
            if (ProfileManager.Instance.HasAppSetting(Key) == false)
            {
                ProfileManager.Instance.AddAppSetting(Key, DefaultValue);
                FilterPicker.SetToDefaultValue();
            }
            else
            {
                FilterPicker.TrytoSetToValue(Key);
            }

            // The handler is attached only after the initial value is applied, so that step cannot
            // reach OnSelectionChanged.
            FilterPicker.SelectionChanged += OnSelectionChanged;
        }

        protected virtual void OnSelectionChanged(object sender, string e)
        {
            // Always passes true, whatever option was selected.
            NotifyMapFilterChanged(true);
        }

        public override IMapFilter Copy()
        {
            return new MapFilterPicker(this);
        }

        public override void SetToDefault()
        {
            FilterPicker.SetToDefaultValue();
        }
    }
}
