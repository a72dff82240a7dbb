/*
 * Base view model that implements INotifyPropertyChanged. OnChange raises PropertyChanged, using
 * the calling member's name by default.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Com.Evletro.Common.ViewModels
{
	public class BaseViewModel : INotifyPropertyChanged
	{
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnChange([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
