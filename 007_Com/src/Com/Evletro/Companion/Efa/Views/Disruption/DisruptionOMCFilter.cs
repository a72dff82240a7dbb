/*
 * Narrows disruption lines to one selected picker entry. Each line keeps only the notes that have
 * a concerned stop whose Omc value, as text, equals the selected key. Picker behaviour, including
 * storing the choice under the selectedOMC setting, comes from DisruptionPickerFilter.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Views.Disruption;
using Com.Evletro.Companion.ViewModels.Disruption;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Disruption
{
    public class DisruptionOMCFilter : DisruptionPickerFilter
    {
        public DisruptionOMCFilter(List<KeyValuePair<string, string>> elements, string title) : base(elements, title)
        {
            // Set in the constructor, before GetView, so the base class stores and restores the
            // choice under this key.
            AppSettingKey = "selectedOMC";
        }

        public override void Filter(System.Collections.ObjectModel.ObservableCollection<DisruptionLineViewModel> filteredDisruptionLines)
        {
            // With no selection, or with the ALL entry selected, the collection is left unchanged.
            if (_selectedElement == null || _selectedElement.Equals(KEY_ALL) || filteredDisruptionLines.Count == 0)
            {
                return;
            }

            for (int i = filteredDisruptionLines.Count - 1; i >= 0; i--)
            {
                var vm = filteredDisruptionLines[i];

                // Counts down so that RemoveAt leaves the note indexes still to be visited intact.
                for (int j = vm.NoteCount - 1; j >= 0; j--)
                {
                    var filtered = vm.Notes[j].ConcernedStops.FindAll(x => x.Omc.ToString() == _selectedElement);
                    if (filtered == null || filtered.Count == 0)
                    {
                        vm.Notes.RemoveAt(j);
                    }
                }

                // A line left with no notes, including one that had none to begin with, is removed
                // unless it is a favourite.
                if (vm.NoteCount == 0 && !vm.IsFavourite)
                {
                    filteredDisruptionLines.RemoveAt(i);
                }
            }
        }
    }
}
