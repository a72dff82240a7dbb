using Com.Evletro.Common.ViewModels;

namespace Com.Evletro.Common.Navigation.ViewModels
{
	/// <summary>
	/// Warns when the position or the realtime server is not available. Both start as available.
	/// </summary>
	public class NavigationGpsViewModel : ViewModel, INavigationGpsViewModel
	{
		bool _isGpsUnavailable;
		bool _isServerUnavailable;

		public bool IsGpsUnavailable
		{
			get { return _isGpsUnavailable; }
		}

		public bool IsServerUnavailable
		{
			get { return _isServerUnavailable; }
		}

		public bool IsVisible
		{
			get { return _isGpsUnavailable || _isServerUnavailable; }
		}

		/// <summary>
		/// Takes whether a position is available.
		/// </summary>
		public void UpdateGps(bool isAvailable)
		{
			if (_isGpsUnavailable == !isAvailable)
			{
				return;
			}
			_isGpsUnavailable = !isAvailable;
			OnPropertyChanged(nameof(IsGpsUnavailable));
			OnPropertyChanged(nameof(IsVisible));
		}

		/// <summary>
		/// Takes whether realtime data can be fetched from the server.
		/// </summary>
		public void UpdateRealtimeStatus(bool isAvailable)
		{
			if (_isServerUnavailable == !isAvailable)
			{
				return;
			}
			_isServerUnavailable = !isAvailable;
			OnPropertyChanged(nameof(IsServerUnavailable));
			OnPropertyChanged(nameof(IsVisible));
		}
	}
}
