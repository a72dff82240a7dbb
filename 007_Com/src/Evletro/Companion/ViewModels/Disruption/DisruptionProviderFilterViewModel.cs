using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.ViewModels;

namespace Evletro.Companion.ViewModels.Disruption
{
    /// <summary>
    /// Choice of the provider whose disruptions are listed: "all" or one of the providers that
    /// sent notes. The choice is kept in the global value "SelectedProvider", which the provider
    /// filter of the disruption list reads.
    /// </summary>
    public class DisruptionProviderFilterViewModel : ViewModel
    {
        public const string KEY_ALL = "ALL";
        public const string SELECTED_PROVIDER = "SelectedProvider";

        private int _selectedIndex;

        public event EventHandler SelectedElementChanged;

        public DisruptionProviderFilterViewModel()
        {
            Update();
        }

        public List<KeyValuePair<string, string>> Elements { get; private set; }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value < 0 || value >= Elements.Count || value == _selectedIndex)
                {
                    return;
                }
                _selectedIndex = value;
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(SELECTED_PROVIDER, Elements[value].Key);
                OnPropertyChanged(nameof(SelectedIndex));
                SelectedElementChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds the providers again from the current notes and keeps the chosen one if it is
        /// still there.
        /// </summary>
        public void Update()
        {
            string selected = GlobalDataManager.Instance.GetGlobalValue(SELECTED_PROVIDER) as string ?? KEY_ALL;
            var elements = new List<KeyValuePair<string, string>> { new KeyValuePair<string, string>(KEY_ALL, I18n.Get("DisruptionPickerFilter_All")) };
            elements.AddRange(AddInfoManager.Instance.GetAllNotes()
                .Select(note => note.Provider)
                .Where(provider => !string.IsNullOrEmpty(provider))
                .Distinct()
                .OrderBy(provider => provider)
                .Select(provider => new KeyValuePair<string, string>(provider, provider)));
            Elements = elements;
            _selectedIndex = Math.Max(0, elements.FindIndex(e => e.Key == selected));
            OnPropertyChanged(nameof(Elements));
            OnPropertyChanged(nameof(SelectedIndex));
        }
    }
}
