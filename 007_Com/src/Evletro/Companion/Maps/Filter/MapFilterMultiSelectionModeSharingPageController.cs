/*
 * Stores a provider selection as one id list under the page key in ModeSharingManager, rather than
 * one bool setting per entry. Loading ticks the stored ids. If the Key + "_DefaultFilter" flag is
 * set, it ticks every entry and then clears the flag, so the flag applies to one load only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Evletro.Companion.Efa.ViewModels.Settings;
using Xamarin.Forms;

namespace Evletro.Companion.Maps.Filter
{
    internal class MapFilterMultiSelectionModeSharingPageController : MapFilterMultiSelectionPageController
    {
        public MapFilterMultiSelectionModeSharingPageController(string key) : base(key)
        {
        }

        /// <summary>
        /// Only selected entries are saved. If none are ticked, an empty list is stored.
        /// </summary>
        public override void SaveSelectedSettingsStringToPreferences()
        {
            List<SettingsMultiSelectionEntryViewModel> selectedEntries =
                _settingsMultiSelectionViewModel.SelectionEntries.Where(x => x.IsSelected == true).ToList();

            List<string> selectedIds = new List<string>();
            foreach (SettingsMultiSelectionEntryViewModel model in selectedEntries)
            {
                selectedIds.Add(model.EntryValue);
            }

            ModeSharingManager.Instance.SetSelectedProviderIds(_key, selectedIds);
        }

        protected override void LoadSelectedSettingsFromPreferences(Dictionary<string, bool> states)
        {
            List<string> selectedIds = ModeSharingManager.Instance.GetSelectedProviderIds(_key);

            // With an empty stored list, nothing is ticked, even when the default flag is set, but
            // the flag is still cleared below.
            if (selectedIds.Count != 0)
            {
                foreach (SettingsMultiSelectionEntryViewModel entry in _settingsMultiSelectionViewModel.SelectionEntries)
                {
                    // && binds tighter than ||, so a set default flag ticks every entry, "-1"
                    // included. Without the flag, a stored "-1" is never ticked.
                    if (selectedIds.Contains(entry.EntryValue) && entry.EntryValue != "-1" ||
                        ProfileManager.Instance.GetBoolAppSettings(_key + "_DefaultFilter"))
                    {
                        entry.IsSelected = true;
                    }
                }
            }

            if (ProfileManager.Instance.GetBoolAppSettings(_key + "_DefaultFilter"))
            {
                ProfileManager.Instance.SetBoolAppSettings(_key + "_DefaultFilter", false);
            }
        }
    }
}
