using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.ViewModels;
using static Com.Evletro.Common.Util.MainLoop;

namespace Com.Evletro.Common.Navigation.ViewModels
{
	/// <summary>
	/// The navigated trip in one line: where it goes, when it arrives and how long is left. The
	/// remaining time is refreshed on each heartbeat until CancelUpdateLoop.
	/// </summary>
	public class NavigationTripOverviewViewModel : ViewModel, HeartbeatListener
	{
		Trip _trip;
		List<Odv> _successiveDestinations;

		public static NavigationTripOverviewViewModel CreateInstance(Trip trip, List<Odv> successiveDestinations)
		{
			var viewModel = new NavigationTripOverviewViewModel();
			viewModel.Update(trip, successiveDestinations);
			MainLoop.Instance.AddListener(viewModel);
			return viewModel;
		}

		public Trip Trip
		{
			get { return _trip; }
		}

		public string DestinationText
		{
			get { return _trip?.Destination?.FullName ?? string.Empty; }
		}

		/// <summary>
		/// Arrival time, realtime when known.
		/// </summary>
		public string ArrivalText
		{
			get
			{
				if (_trip == null)
				{
					return string.Empty;
				}
				return I18n.I18n.Get("Navigation_Arrival") + " " + DateTimeHelper.GetTimeString(_trip.RealtimeArrivalStamp, true);
			}
		}

		/// <summary>
		/// Time left until the arrival; empty once it has passed.
		/// </summary>
		public string RemainingTimeText
		{
			get
			{
				if (_trip == null)
				{
					return string.Empty;
				}
				long remaining = _trip.RealtimeArrivalStamp - DateTimeHelper.Now();
				return remaining > 0 ? DateTimeHelper.GetDurationStringFromDuration(remaining) : string.Empty;
			}
		}

		/// <summary>
		/// How many further destinations follow this trip.
		/// </summary>
		public int SuccessiveDestinationCount
		{
			get { return _successiveDestinations?.Count ?? 0; }
		}

		public bool HasSuccessiveDestinations
		{
			get { return SuccessiveDestinationCount > 0; }
		}

		public void Update(Trip trip, List<Odv> successiveDestinations)
		{
			_trip = trip;
			_successiveDestinations = successiveDestinations;
			NotifyContentChanged();
		}

		public void CancelUpdateLoop()
		{
			MainLoop.Instance.RemoveListener(this);
		}

		public void OnHeartbeat(long sinceLastHeartbeat)
		{
			OnPropertyChanged(nameof(RemainingTimeText));
		}
	}
}
