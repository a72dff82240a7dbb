/*
 * A map filter that holds an on/off state through a SettingsSwitch stored under Key. The bool
 * default becomes Keys.MapFilter_CheckedValue or MapFilter_UnCheckedValue, and
 * GenerateSettingsSwitch reads that string back to choose the switch's initial state, with "1" and
 * "0" as its on and off values. When the switch is set, OnSwitchSet first calls
 * NotifyMapFilterChanged and then raises SwitchSet, both with the switch's current value. GetView
 * refreshes _isActive from the switch each time the view is fetched.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Maps.Filter;
using Xamarin.Forms;
using Com.Evletro.Common.Views.Settings;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Maps;
using Evletro.Companion.Maps.Filter;

namespace Com.Evletro.Companion.Maps.Filter
{
    public class MapFilterSwitch : MapFilterBaseClass
    {
        public SettingsSwitch FilterSwitch
        {
            get; private set;
        }

        public event EventHandler<bool> SwitchSet;

        public MapFilterSwitch(string key) :
           this(key, true)
        {
        }

        public MapFilterSwitch(string key, bool defaultValue) :
            this(key, defaultValue, false, "")
        {
        }

        public MapFilterSwitch(string key, bool defaultValue, bool showIcon, string iconname)
        {
            Key = key;
            if (defaultValue)
            {
                DefaultValue = Keys.MapFilter_CheckedValue;
            }
            else
            {
                DefaultValue = Keys.MapFilter_UnCheckedValue;
            }
            // Mirrors the bool default until GetView reads the switch's actual value.
            _isActive = defaultValue;
            IconName = iconname;
            ShowIcon = showIcon;
            GenerateSettingsSwitch();
        }


        /// <summary>
        /// Copies Key, DefaultValue, IconName and ShowIcon, then builds a new switch from them.
        /// </summary>
        public MapFilterSwitch(MapFilterSwitch mapFilterSwitch)
        {
            Key = mapFilterSwitch.Key;
            DefaultValue = mapFilterSwitch.DefaultValue;
            IconName = mapFilterSwitch.IconName;
            ShowIcon = mapFilterSwitch.ShowIcon;
            GenerateSettingsSwitch();
        }

        public override View GetView()
        {
            View layout = FilterSwitch.GetView();
            _isActive = FilterSwitch.CurrentValue;
            return layout;
        }

        public override void SetToDefault()
        {
            FilterSwitch.SetToDefaultValue();
        }
        private void GenerateSettingsSwitch()
        {
            // Only the exact MapFilter_CheckedValue string starts the switch on; any other
            // DefaultValue starts it off.
            if (DefaultValue == Keys.MapFilter_CheckedValue)
            {
                FilterSwitch = new SettingsSwitch(new List<string> { Key }, Type, true, "1", "0", ShowIcon, IconName);
            }
            else
            {
                FilterSwitch = new SettingsSwitch(new List<string> { Key }, Type, false, "1", "0", ShowIcon, IconName);
            }


            // Removing before adding keeps OnSwitchSet attached once to this switch.
            FilterSwitch.SwitchSet -= OnSwitchSet;
            FilterSwitch.SwitchSet += OnSwitchSet;
        }

        private void OnSwitchSet(object sender, string e)
        {

            // Filter listeners are told before SwitchSet subscribers.
            NotifyMapFilterChanged(FilterSwitch.CurrentValue);
            NotifySwitchSet(FilterSwitch.CurrentValue);
        }

        private void NotifySwitchSet(bool currentValue)
        {
            // If nothing is subscribed, nothing is raised.
            SwitchSet?.Invoke(this, currentValue);
        }

        public override IMapFilter Copy()
        {
            return new MapFilterSwitch(this);
        }
    }
}
