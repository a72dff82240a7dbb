/*
 * Wraps a settings switch together with a list of dependent settings and ties their visibility to
 * the switch's CurrentValue. GetView stacks the switch's own view above a view of each dependent,
 * and the toggle handler applies the visibility again after the base handler has run.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Views.Settings;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Settings
{
    /// <summary>
    /// A switch with settings below it that are shown only while the switch is on.
    /// </summary>
    public class SettingsSwitchPlus : SettingsSwitch
    {
        /// <summary>
        /// Never null after construction, because a null argument becomes an empty list, so the
        /// loops below then do nothing.
        /// </summary>
        private readonly List<ISettingsType> _dependentSettings;
        private StackLayout _rootLayout;

        public SettingsSwitchPlus(List<string> keys, string type, List<ISettingsType> dependentSettings, bool defaultValue, string checkedValue, string uncheckedValue, bool showIcon = false)
            : base(keys, type, defaultValue, checkedValue, uncheckedValue, showIcon)
        {
            _dependentSettings = dependentSettings ?? new List<ISettingsType>();
            DependentSettingsList = _dependentSettings;
        }

        public override View GetView()
        {
            // Each call builds a new layout, replaces the stored one and asks every dependent for
            // a view again.
            _rootLayout = new StackLayout { Children = { base.GetView() } };
            foreach (ISettingsType setting in _dependentSettings)
            {
                _rootLayout.Children.Add(setting.GetView());
            }
            // Sets the starting state, so with CurrentValue false every dependent starts hidden.
            UpdateDependentVisibility();
            return _rootLayout;
        }

        protected override void Switch_ToggledAsync(object sender, ToggledEventArgs e)
        {
            base.Switch_ToggledAsync(sender, e);
            UpdateDependentVisibility();
        }

        private void UpdateDependentVisibility()
        {
            foreach (ISettingsType setting in _dependentSettings)
            {
                if (CurrentValue) setting.UnHide();
                else setting.Hide();
            }
        }

        public override ISettingsType Copy()
        {
            // The copy receives the same list object, so the original and the copy share their
            // dependent settings rather than holding copies of them.
            return new SettingsSwitchPlus(_keys, _type, _dependentSettings, _defaultValue, CheckedValue, UncheckedValue, _showIcon) { SpecificType = SpecificType };
        }

        /// <summary>
        /// The switch's own change, then the changes of the settings below it while it is on.
        /// </summary>
        public new List<string> GetChangedSettingAsStringList(bool ignoreEfaSetting, List<string> appSettingsWhiteList)
        {
            // Declared with new, so this version runs only when called through a
            // SettingsSwitchPlus reference; a call through the base type returns the switch's own
            // changes alone.
            List<string> changed = base.GetChangedSettingAsStringList(ignoreEfaSetting, appSettingsWhiteList);
            if (CurrentValue)
            {
                foreach (ISettingsType setting in _dependentSettings)
                {
                    changed.AddRange(setting.GetChangedSettingAsStringList(ignoreEfaSetting, appSettingsWhiteList));
                }
            }
            return changed;
        }
    }
}
