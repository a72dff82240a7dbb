using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Com.Evletro.Common.ViewModels
{
    /// <summary>
    /// Base of the view models: tells bound views about changed properties and hands commands to
    /// its listener, usually the page controller.
    /// </summary>
    public abstract class ViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ViewModelListener ViewModelListener { get; set; }

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Tells the views that every property may have changed.
        /// </summary>
        public void NotifyContentChanged()
        {
            OnPropertyChanged(string.Empty);
        }
    }
}
