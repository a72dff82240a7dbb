/*
 * Owns the multi-selection view and its view model and binds them together. It fills them with
 * entries and keeps each entry's ticked state as a bool app setting. Each entry value is used
 * directly as the profile setting key. Subclasses can change how the selection is loaded and
 * saved.
 */
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Evletro.Companion.Efa.ViewModels.Settings;
using Evletro.Companion.Efa.Views.Settings;
using Xamarin.Forms;

namespace Evletro.Companion.Maps.Filter
{
    public class MapFilterMultiSelectionPageController : PageController
    {
        /// <summary>
        /// Created in the constructor; the page puts this view into its content grid.
        /// </summary>
        public SettingsMultiSelectionView SettingsMultiSelectionView;
        protected SettingsMultiSelectionViewModel _settingsMultiSelectionViewModel;
        protected string _key;
        
        protected Dictionary<string, string> _entries = new Dictionary<string, string>();

        public MapFilterMultiSelectionPageController(string key)
        {
            _key = key;
            SettingsMultiSelectionView = SettingsMultiSelectionView.CreateInstance();
            _settingsMultiSelectionViewModel = new SettingsMultiSelectionViewModel();

            SettingsMultiSelectionView.BindingContext = _settingsMultiSelectionViewModel;
        }
        
        public virtual void AddEntries(Dictionary<string, string> entries, Dictionary<string, bool> states)
        {
            _entries = entries;
            // Adding entries and loading their state run together on the main thread, so loading
            // sees the entries just added. The caller may return before this happens.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _settingsMultiSelectionViewModel.AddSelectionEntries(entries);
                LoadSelectedSettingsFromPreferences(states);
            });
        }

        /// <summary>
        /// Every entry is written, so unticked entries are stored as false instead of being left
        /// unset.
        /// </summary>
        public virtual void SaveSelectedSettingsStringToPreferences()
        {
            foreach (SettingsMultiSelectionEntryViewModel model in _settingsMultiSelectionViewModel.SelectionEntries)
            {   
                if (model.IsSelected)
                {
                    ProfileManager.Instance.SetBoolAppSettings(model.EntryValue, true);
                }
                else
                {
                    ProfileManager.Instance.SetBoolAppSettings(model.EntryValue, false);
                }
            }
        }
        /// <summary>
        /// A stored setting beats states. If an entry has no stored value and states has no key for
        /// it, the indexer throws KeyNotFoundException. If states is null, the entry keeps the view
        /// model's initial value.
        /// </summary>
        protected virtual void LoadSelectedSettingsFromPreferences(Dictionary<string, bool> states)
        {
            // Load the setting from preferences or fallback on default values
            foreach (var model in _settingsMultiSelectionViewModel.SelectionEntries)
            {
                if (ProfileManager.Instance.HasAppSetting(model.EntryValue))
                {
                    model.IsSelected = ProfileManager.Instance.GetBoolAppSettings(model.EntryValue);
                }
                else if (states != null)
                {
                    model.IsSelected = states[model.EntryValue];
                }
            }
        }

        /// <summary>
        /// Both bulk actions change only the view model. The page saves the result when it
        /// disappears.
        /// </summary>
        public void SelectAll()
        {
            foreach (var model in _settingsMultiSelectionViewModel.SelectionEntries)
            {
                model.IsSelected = true;
            }
        }
        
        public void DeSelectAll()
        {
            foreach (var model in _settingsMultiSelectionViewModel.SelectionEntries)
            {
                model.IsSelected = false;
            }
        }
        
        /// <summary>
        /// The lifecycle hooks do nothing, so the controller holds no resources to pause or
        /// release.
        /// </summary>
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
