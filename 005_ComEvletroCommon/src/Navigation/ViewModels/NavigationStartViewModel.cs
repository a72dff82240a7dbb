/*
 * Obtains the user's location once and exposes its name and whether guidance can start.
 * GetLocationOnce reuses a position no older than ten seconds and resolves it straight to an Odv.
 * Otherwise it requests one fine fix with a thirty-second timeout, and the acquired handler swaps
 * its subscriptions before resolving that fix. Each handler unsubscribes itself when it fires, and
 * an error removes all of them.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.ViewModels;

namespace Com.Evletro.Common.Navigation.ViewModels
{
	public class NavigationStartViewModel : ViewModel
	{
		/// <summary>
		/// Recreated in GetLocationOnce if it is null.
		/// </summary>
		EvletroLocationManager _lm = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
		
		public NavigationStartViewModel(ViewModelListener viewModelListener)
		{
			ViewModelListener = viewModelListener;
			GetLocationOnce();
		}

		// Converter needs public excess.
		public Odv Position { private get; set; }
		public Odv Destination { private get; set; }
		public string CurrentLocation
		{
			get
			{
				if (Position == null)
				{
					return string.Empty;
				}
				return Position.Name;
			}
		}

		/// <summary>
		/// True as soon as a resolved position exists; Destination is not consulted.
		/// </summary>
		public bool IsGuideButtonActive
		{
			get
			{
				if (Position == null)
				{
					// We've got nothing for guidance.
					return false;
				}

				return true;
			}
		}

		public void GetLocationOnce()
		{
			if (_lm == null)
			{
				_lm = new EvletroLocationManager(new OfficialAndLEBeaconLocationProvider());
			}

			if (EvletroLocationManager.HasPositionNotOlderThanSeconds(10))
			{
				_lm.OnPositionResolved += ResolveCurrentPostion_OnPositionResolved;
				_lm.OnPositionError += LocationManager_OnPositionError;

				_lm.ResolvePositionToAddress(EvletroLocationManager.LastDeterminedPosition);
			}
			else
			{
				_lm.OnPositionAquired += LocationManager_OnPositionAquired;
				_lm.OnPositionError += LocationManager_OnPositionError;

				// If the manager is already running, only the handlers are attached and no new
				// request starts.
				if (!_lm.IsRunning)
				{
					_lm.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromSeconds(30));
				}
			}
		}

		void ResolveCurrentPostion_OnPositionResolved(object sender, Odv odv)
		{
			_lm.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
			_lm.OnPositionError -= LocationManager_OnPositionError;

			// Both derived properties read Position, so both are re-raised.
			Position = odv;
			OnPropertyChanged(nameof(CurrentLocation));
			OnPropertyChanged(nameof(IsGuideButtonActive));
		}

		public void RemoveLocationListeners()
		{
			if (_lm != null)
			{
				_lm.OnPositionAquired -= LocationManager_OnPositionAquired;
				_lm.OnPositionResolved -= ResolveCurrentPostion_OnPositionResolved;
				_lm.OnPositionError -= LocationManager_OnPositionError;
			}
		}

		void LocationManager_OnPositionError(object sender, LocationManagerArgs args)
		{
			RemoveLocationListeners();
		}

		void LocationManager_OnPositionAquired(object sender, EvletroPosition pos)
		{
			_lm.OnPositionAquired -= LocationManager_OnPositionAquired;
			_lm.OnPositionError -= LocationManager_OnPositionError;

			// Acquisition yields only raw coordinates, so a second step resolves them into an Odv,
			// again with the error handler attached.
			_lm.OnPositionResolved += ResolveCurrentPostion_OnPositionResolved;
			_lm.OnPositionError += LocationManager_OnPositionError;

			_lm.ResolvePositionToAddress(pos);
		}
	}
}
