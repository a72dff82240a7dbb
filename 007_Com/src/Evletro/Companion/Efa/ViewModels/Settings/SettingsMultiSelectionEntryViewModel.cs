/*
 * Holds one entry of a multi-selection settings list. The shown text and the selection flag raise
 * a change notification on every set, even when the value does not change. The stored value and
 * the prefix are plain properties that default to empty strings.
 */
using Com.Evletro.Common.ViewModels;

namespace Evletro.Companion.Efa.ViewModels.Settings
{
    public class SettingsMultiSelectionEntryViewModel : ViewModel
    {
        private string _entryText;
        public string EntryText
        {
            get { return _entryText; }
            set
            {
                _entryText = value;
                OnPropertyChanged("EntryText");
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        public string EntryValue { get; set; } = "";

        public string PrefixText { get; set; } = "";
        public SettingsMultiSelectionEntryViewModel()
        {
        }
    }
}
