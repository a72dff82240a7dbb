using System.Collections.ObjectModel;
using Com.Evletro.Common.ViewModels;

namespace Evletro.Companion.ViewModels.Departures
{
    /// <summary>
    /// The platforms of the departure filter and the switch that selects them all.
    /// </summary>
    public class DeparturePlatformFilterViewModel : ViewModel
    {
        private bool _isToggleActive = true;

        public ObservableCollection<PlatformFilterItemsViewModel> Platforms { get; set; } = new ObservableCollection<PlatformFilterItemsViewModel>();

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
