/*
 * Runs a settings page where the user ticks several entries, and saves the ticked set under a key.
 * Entries arrive through AddEntries, which fills the view model on the main thread and then
 * restores the stored selection. Keys containing "ModeSharer_Provider" are stored as provider id
 * lists through ModeSharingManager. Any other key is stored as a comma-joined string in the
 * profile's app settings. SelectAll, DeSelectAll and ToggleAll change the IsSelected flags and
 * share a flag that remembers the last bulk action.
 */
using Evletro.Companion.CloudMessaging.Http;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Page;
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Util;
using Evletro.Companion.Efa.ViewModels.Settings;
using Evletro.Companion.Efa.Views.Settings;
using Com.Evletro.Common.Views;
using Evletro.Companion.CloudMessaging;
using Com.Evletro.Common.Profile;

namespace Com.Evletro.Companion.Controller.Page
{
    public class SettingsMultiSelectionPageController : PageController
    {
        /// <summary>
        /// Created in the constructor with the view model as its BindingContext.
        /// </summary>
        public SettingsMultiSelectionView SettingsMultiSelectionView;
        private SettingsMultiSelectionViewModel _settingsMultiSelectionViewModel;
        private Dictionary<string, string> _entries = new Dictionary<string, string>();
        private string _key;
        /// <summary>
        /// Set only by SelectAll and DeSelectAll; ToggleAll reads it when the selection is mixed.
        /// </summary>
        private bool _allselected = false;

        public SettingsMultiSelectionPageController(string key)
        {
            _key = key;
            SettingsMultiSelectionView = SettingsMultiSelectionView.CreateInstance();
            _settingsMultiSelectionViewModel = new SettingsMultiSelectionViewModel();
            SettingsMultiSelectionView.BindingContext = _settingsMultiSelectionViewModel;
        }

        public void AddEntries(Dictionary<string, string> entries)
        {
            _entries = entries;
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _settingsMultiSelectionViewModel.AddSelectionEntries(entries, "");
                // The stored selection must be applied after AddSelectionEntries, because loading
                // only marks entries that already exist.
                LoadSelectedSettingsFromPreferences();
            });
        }

        /// <summary>
        /// The storage path depends on whether the key contains "ModeSharer_Provider", and
        /// LoadSelectedSettingsFromPreferences reads back from the same place.
        /// </summary>
        public void SaveSelectedSettingsStringToPreferences()
        {
            if (_key.Contains("ModeSharer_Provider"))
            {
                var selectedEntries = _settingsMultiSelectionViewModel.SelectionEntries.Where(x => x.IsSelected).ToList();
                List<string> list = new List<string>();
                foreach (var item in selectedEntries)
                {
                    list.Add(item.EntryValue);
                }
                ModeSharingManager.Instance.SetSelectedProviderIds(_key, list, false);
            }
            else
            {
                var selectedEntries = _settingsMultiSelectionViewModel.SelectionEntries.Where(x => x.IsSelected).ToList();

                string retVal = "";

                foreach (var item in selectedEntries)
                {
                    // Values are joined with commas: selected "a", "b" and "c" give "a,b,c", and
                    // no selection gives an empty string.
                    retVal += item.EntryValue;
                    if (!selectedEntries.Last().Equals(item))
                    {
                        retVal += ",";
                    }
                }
                ProfileManager.Instance.AddAppSetting(_key, retVal);
            }
        }

        /// <summary>
        /// Loading only sets IsSelected to true and never clears it, so entries that are already
        /// selected stay selected.
        /// </summary>
        private void LoadSelectedSettingsFromPreferences()
        {
            if (_key.Contains("ModeSharer_Provider"))
            {
                List<string> selectedEntryValues = ModeSharingManager.Instance.GetSelectedProviderIds(_key);
                // An empty stored list leaves every entry unchanged, even when the _DefaultFilter
                // flag is set.
                if (selectedEntryValues.Count != 0)
                {
                    foreach (var entryVM in _settingsMultiSelectionViewModel.SelectionEntries)
                    {
                        // && binds tighter than ||. When the _DefaultFilter flag is set, every
                        // entry is selected, "-1" included. Otherwise an entry is selected only if
                        // it is stored and is not "-1"; with stored {"5"}, entry "5" is selected
                        // and "-1" is not.
                        if (selectedEntryValues.Contains(entryVM.EntryValue) && entryVM.EntryValue != "-1" || ProfileManager.Instance.GetBoolAppSettings(_key + "_DefaultFilter", false))
                        {
                            entryVM.IsSelected = true;
                        }

                    }
                }

                // The flag is cleared after this load, so the default-filter selection applies
                // once.
                if (ProfileManager.Instance.GetBoolAppSettings(_key + "_DefaultFilter", false))
                {
                    ProfileManager.Instance.SetBoolAppSettings(_key + "_DefaultFilter", false);
                }
            }
            else
            {
                var selectedEntries = ProfileManager.Instance.GetAppSetting(_key, null);
                if (selectedEntries != null)
                {
                    // The string is split on commas, so "a,b" gives ["a","b"]; an empty stored
                    // string gives [""], which matches only an entry whose value is empty.
                    var list = selectedEntries.ToString().Split(',').ToList();

                    foreach (var entryVM in _settingsMultiSelectionViewModel.SelectionEntries)
                    {
                        if (list.Contains(entryVM.EntryValue))
                        {
                            entryVM.IsSelected = true;
                        }
                    }
                }
            }

        }

        public void SelectAll()
        {
            foreach (var item in _settingsMultiSelectionViewModel.SelectionEntries)
            {
                item.IsSelected = true;
            }
            _allselected = true;
        }

        /// <summary>
        /// Saves under a provider type name chosen from the key, not under _key. The exact bike or
        /// motorcycle keys pick their own type, and any other key maps to CarSharingProvider.
        /// </summary>
        internal void SaveSelectionForMap()
        {
            string providerType = "";
            if (_key.Equals("ModeSharer_Provider_BikeSharing"))
            {
                providerType = "BikeSharingProvider";
            }
            else if (_key.Equals("ModeSharer_Provider_MotorcycleSharing"))
            {
                providerType = "MotorcycleSharingProvider";
            }
            else
            {
                providerType = "CarSharingProvider";
            }
            var selectedEntries = _settingsMultiSelectionViewModel.SelectionEntries.Where(x => x.IsSelected).ToList();
            List<string> list = new List<string>();
            foreach (var item in selectedEntries)
            {
                list.Add(item.EntryValue);
            }
            ModeSharingManager.Instance.SetSelectedProviderIds(providerType, list, false);
        }

        public void DeSelectAll()
        {
            foreach (var item in _settingsMultiSelectionViewModel.SelectionEntries)
            {
                item.IsSelected = false;
            }
            _allselected = false;
        }

        /// <summary>
        /// All entries selected leads to deselect, and none selected leads to select. A mixed
        /// selection reverses the last bulk action. An empty list matches the first branch (0
        /// equals 0) and calls DeSelectAll.
        /// </summary>
        internal void ToggleAll()
        {
            if (_settingsMultiSelectionViewModel.SelectionEntries.Count == _settingsMultiSelectionViewModel.SelectionEntries.Where(x => x.IsSelected).Count())
            {
                DeSelectAll();
            }
            else if (_settingsMultiSelectionViewModel.SelectionEntries.Count == _settingsMultiSelectionViewModel.SelectionEntries.Where(x => !x.IsSelected).Count())
            {
                SelectAll();
            }
            else if (_allselected)
            {
                DeSelectAll();
            }
            else
            {
                SelectAll();
            }
        }

        public override void Resume()
        {
        }

        public override void Pause()
        {
        }

        public override void TearDown()
        {
        }
    }
}
