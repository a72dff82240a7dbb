/*
 * Keeps the entries of a multi-selection settings list. Entries are added from plain strings or
 * from key/value pairs, and a text already present is skipped. IsToggleActive is derived from
 * whether every entry is selected. The error-label flag starts true and is cleared, with a
 * notification, when a non-empty set of entries is first added.
 */
using Com.Evletro.Common.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace Evletro.Companion.Efa.ViewModels.Settings
{
    public class SettingsMultiSelectionViewModel : ViewModel
    {
        private ICommand _entryClickedCommand;
        private bool _isToggleActive;

        public ObservableCollection<SettingsMultiSelectionEntryViewModel> SelectionEntries { get; set; }
        public bool SelectionErrorLabelIsVisible { get; set; } = true;

        public SettingsMultiSelectionViewModel()
        {
            SelectionEntries = new ObservableCollection<SettingsMultiSelectionEntryViewModel>();
        }

        public ObservableCollection<SettingsMultiSelectionEntryViewModel> SelectionEntriesList { get => this.SelectionEntries; }

        public bool IsToggleActive 
        { 
            get 
            { 
                // The getter recomputes the flag on every read and ignores any value set earlier,
                // so setting it only raises the notification. Example: 3 entries with 2 selected
                // gives false, and no entries also gives false.
                if (SelectionEntries.Count >= 1 && SelectionEntries.Count == SelectionEntries.Where(a => a.IsSelected.Equals(true)).Count())
                    _isToggleActive = true;
                else
                    _isToggleActive = false;
                return _isToggleActive; 
            } 
            
            set 
            { 
                _isToggleActive = value; 
                OnPropertyChanged("IsToggleActive"); 
            } 
        }

        public void AddSelectionEntries(IEnumerable<string> entries, string prefix = "")
        {
            // Count() enumerates the sequence once, and the loop below enumerates it a second
            // time.
            if(entries == null || entries.Count() == 0)
                return;

            SelectionErrorLabelIsVisible = false;
            OnPropertyChanged("SelectionErrorLabelIsVisible");

            foreach (string entry in entries)
            {
                // Duplicates are matched on EntryText, including entries added by earlier calls.
                if(!SelectionEntries.Any(a => a.EntryText == entry))
                    SelectionEntries.Add(new SettingsMultiSelectionEntryViewModel
                    {
                        PrefixText = prefix,
                        IsSelected = false, 
                        EntryText = entry
                    });
            }
        }

        public void AddSelectionEntries(Dictionary<string,string> entries, string prefix = "")
        {
            if (entries == null || entries.Count() == 0)
                return;

            SelectionErrorLabelIsVisible = false;
            OnPropertyChanged("SelectionErrorLabelIsVisible");

            foreach (KeyValuePair<string,string> entry in entries)
            {
                // Matching is on the display value, so two keys sharing one value keep only the
                // key met first.
                if (!SelectionEntries.Any(a => a.EntryText == entry.Value))
                    SelectionEntries.Add(new SettingsMultiSelectionEntryViewModel
                    {
                        PrefixText = prefix,
                        IsSelected = false,
                        EntryText = entry.Value,
                        EntryValue = entry.Key
                    });
            }
        }
    }
}
