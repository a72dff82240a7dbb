using Com.Evletro.Common.ViewModels;

namespace Evletro.Companion.ViewModels.Departures
{
    /// <summary>
    /// One platform of a nearby stop in the departure filter. The key joins stop id and platform,
    /// so equal platform names of different stops stay apart; the departures are matched by the
    /// platform name.
    /// </summary>
    public class PlatformFilterItemsViewModel : ViewModel
    {
        private bool _isSelected;

        public string StopName { get; set; }

        public string PlatformName { get; set; }

        public string OdvIdWithPlatformname { get; set; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
                OnPropertyChanged(nameof(AccessibilityText));
            }
        }

        public string AccessibilityText
        {
            get { return StopName + ", " + PlatformName + ", " + Com.Evletro.Common.I18n.I18n.Get(IsSelected ? "Accessibility_Selected" : "Accessibility_NotSelected"); }
        }
    }
}
