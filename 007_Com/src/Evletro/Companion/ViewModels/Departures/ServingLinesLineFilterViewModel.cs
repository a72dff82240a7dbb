/*
 * Holds one row of the departure line filter: mode icon, line name, number, destination and line
 * id, plus a selection flag. The flag's setter also refreshes the spoken accessibility text that
 * describes the row.
 */
using Com.Evletro.Common.ViewModels;

namespace Evletro.Companion.ViewModels.Departures
{
    /// <summary>
    /// One line in the departure filter; the filter keeps the selected lines by their line id.
    /// </summary>
    public class ServingLinesLineFilterViewModel : ViewModel
    {
        private bool _isSelected;

        public string MotIcon { get; set; }

        public string LineName { get; set; }

        public string LineNumber { get; set; }

        public string Destination { get; set; }

        public string EfaLineId { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                // AccessibilityText reads IsSelected, so its binding must be refreshed as well.
                OnPropertyChanged(nameof(AccessibilityText));
            }
        }

        public string AccessibilityText
        {
            // Example: line "S1", destination "Airport" and selected give "S1, Airport, " followed
            // by the selected text.
            get { return LineName + ", " + Destination + ", " + Com.Evletro.Common.I18n.I18n.Get(IsSelected ? "Accessibility_Selected" : "Accessibility_NotSelected"); }
        }
    }
}
