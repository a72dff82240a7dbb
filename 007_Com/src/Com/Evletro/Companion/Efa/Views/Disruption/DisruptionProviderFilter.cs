/*
 * Keeps only the disruption notes of one provider, whose key Update copies from the global value
 * SelectedProvider when that value exists. Filter edits the given collection in place, walking the
 * lines from the end. It does nothing for the ALL key or for an empty collection.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Views.Disruption;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.ViewModels.Disruption;

namespace Com.Evletro.Companion.Efa.Views.Disruption
{
    public class DisruptionProviderFilter 
    {
        protected const string KEY_ALL = "ALL";
        public string SelectedElement { get; set; } = string.Empty;

        public DisruptionProviderFilter(List<KeyValuePair<string, string>> elements)
        {
        }

        public void Filter(System.Collections.ObjectModel.ObservableCollection<DisruptionLineViewModel> filteredDisruptionLines)
        {
            if (SelectedElement == null || SelectedElement.Equals(KEY_ALL) || filteredDisruptionLines.Count == 0)
            {
                return;
            }

            for (int i = filteredDisruptionLines.Count - 1; i >= 0; i--)
            {

                for (int j = filteredDisruptionLines[i].NoteCount - 1; j >= 0; j--)
                {
                    // Favourite lines keep every note, whatever its provider.
                    if (!filteredDisruptionLines[i].IsFavourite)
                    {
                        // A non-favourite line is dropped when none of its notes has the selected
                        // provider; otherwise only its notes of other providers are removed. Lines
                        // with no notes are never removed here.
                        var filtered = filteredDisruptionLines[i].Notes.FindAll(x => x.Provider == SelectedElement);
                        if (filtered == null || filtered.Count == 0)
                        {
                            filteredDisruptionLines.RemoveAt(i);
                            // After RemoveAt(i), index i holds the next line, which the outer loop
                            // has already handled, so the inner loop has to stop here.
                            break;
                        }
                        // Reached only when some note matches, so the line survives with just its
                        // matching notes: notes from providers X, Y and X, with X selected, leave
                        // the two X notes.
                        if (filteredDisruptionLines[i].Notes[j].Provider != SelectedElement)
                        {
                            filteredDisruptionLines[i].Notes.RemoveAt(j);
                        }
                    }
                }
            }
        }

        public void Update()
        {
            if (GlobalDataManager.Instance.HasGlobalValue("SelectedProvider"))
            {
                // The stored value must be a string or null, or the cast throws.
                this.SelectedElement = (string)GlobalDataManager.Instance.GetGlobalValue("SelectedProvider");
            }
        }
    }
}
