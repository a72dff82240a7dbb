using System.Collections.ObjectModel;
using Com.Evletro.Common.ViewModels;

namespace Evletro.Companion.ViewModels.Departures
{
    /// <summary>
    /// The lines of the departure filter and the switch that selects them all.
    /// </summary>
    public class DepartureLineFilterViewModel : ViewModel
    {
        private bool _isToggleActive = true;

        public ObservableCollection<ServingLinesLineFilterViewModel> ServingLines { get; set; } = new ObservableCollection<ServingLinesLineFilterViewModel>();

        public bool IsToggleActive
        {
            get { return _isToggleActive; }
            set
            {
                _isToggleActive = value;
                OnPropertyChanged(nameof(IsToggleActive));
            }
        }
    }
}
