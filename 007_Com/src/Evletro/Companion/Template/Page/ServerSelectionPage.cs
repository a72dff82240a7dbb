/*
 * Lets the user pick the active server from the public entries of AppConfig.Instance.EfaConfigs.
 * The picker items and _keys are filled side by side, so picker index i maps to _keys[i], and a
 * selection change saves that key through ProfileManager.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Template.Page
{
    public class ServerSelectionPage : EvletroAnchorPage
    {
        private Picker _serverPicker;
        private int _selectedIndex = 0;

        /// <summary>
        /// Holds config keys in the same order as the picker items.
        /// </summary>
        List<string> _keys = new List<string>();

        public ServerSelectionPage()
        {
            _analyticsPageName = "ServerSelectionPage";
            Title = I18n.Get("ServerSelectionPage");
        }

        protected override View CreatePageLayout()
        {
            Grid grid = new Grid() { RowSpacing = 0 };
            grid.SetAutomationProperties("ServerSelection.Page");

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            Label titleLabel = new Label
            {
                Text = I18n.Get("CurrentlySelectedServer"),
                Margin = EvletroThickness.Thickness(5, 5, 5, 5),
                Style = Application.Current.Resources["LabelLargeStyle"] as Style
            };
            grid.Children.Add(titleLabel, 0, 0);

            _serverPicker = new Picker
            {
                Margin = EvletroThickness.Thickness(5, 5, 5, 5)
            };

            // Counts only public configs, so it matches the picker index. Example: keys A (not
            // public), B, C (public, active) give items B, C, _keys [B, C] and _selectedIndex 1.
            // If the active key is not among the public ones, index 0 stays selected.
            int counter = 0;
            foreach (string key in AppConfig.Instance.EfaConfigs.Keys)
            {
                var efaConfig = AppConfig.Instance.EfaConfigs[key];
                if (efaConfig.IsPublic)
                {
                    _serverPicker.Items.Add(efaConfig.Label);
                    _keys.Add(key);

                    if (key.Equals(ProfileManager.Instance.GetActiveEfaKey()))
                    {
                        _selectedIndex = counter;
                    }
                    counter++;
                }
            }

            _serverPicker.SelectedIndex = _selectedIndex;
            // The handler is attached after the initial SelectedIndex is set, so showing the
            // current server does not call SetActiveEfaKey again.
            _serverPicker.SelectedIndexChanged += EfaPicker_SelectedIndexChanged;

            grid.Children.Add(_serverPicker, 0, 1);

            return grid;
        }

        private void EfaPicker_SelectedIndexChanged(object sender, EventArgs e)
        {
            // -1 means no item is selected, which has no key to save.
            if (_serverPicker.SelectedIndex == -1)
            {
                return;
            }
            string selectedKey = _keys[_serverPicker.SelectedIndex];

            ProfileManager.Instance.SetActiveEfaKey(selectedKey);
        }
    }
}
