/*
 * Merges a Bluetooth beacon provider, created only when AppConfig names a beacon resolver, with
 * the platform's official provider into one provider. Fixes from both go through
 * HandleNewPosition, which decides what to forward from the last forwarded position: recent
 * accurate official fixes win over beacon fixes, and recent beacon fixes win over inaccurate
 * official ones. One-shot and tracking modes subscribe to the inner providers with separate
 * handler pairs, so each mode can be unsubscribed without touching the other.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Util.Helpers;

namespace Com.Evletro.Common.Util.Location.Providers
{
	public class OfficialAndLEBeaconLocationProvider : IEvletroLocationProvider, IDisposable
	{
		/// <summary>
		/// Milliseconds, compared against differences of DateTimeHelper.Now() values.
		/// </summary>
		public static long LOCATION_MAX_AGE = 30000; // 30 sec

		ILEBeaconLocationProvider  _leBeaconLocationProvider;
		IOfficialLocationProvider  _officialLocationProvider;

		/// <summary>
		/// Last position forwarded to subscribers; suppressed positions never replace it.
		/// </summary>
		EvletroPosition _lastPosition;

		public event EventHandler<EvletroPosition> OnPositionAquired;
		public event EventHandler<EvletroPosition> OnPositionError;

		public OfficialAndLEBeaconLocationProvider()
		{
			if (AppConfig.Instance.LEBeacon_BeaconResolver != null) {
				_leBeaconLocationProvider = DependencyService.Get<ILEBeaconLocationProvider>(DependencyFetchTarget.NewInstance);
			}
			_officialLocationProvider = DependencyService.Get<IOfficialLocationProvider>(DependencyFetchTarget.NewInstance);
		}

		public void Cancel()
		{
			if (_leBeaconLocationProvider != null) {
				_leBeaconLocationProvider.Cancel();
			}
			_officialLocationProvider.Cancel();
			RemoveEventsForOnce();
		}

		/// <summary>
		/// Cancel drops the one-shot handlers and StopLocationTracking drops the tracking ones
		/// before this class's own subscribers are cleared.
		/// </summary>
		public void Dispose()
		{
			Cancel();
			StopLocationTracking();

			if (this.OnPositionAquired != null) {
				//This trick is to clear the invocation list as stack so that the set event handler will be removed
				Delegate[] delegates = this.OnPositionAquired.GetInvocationList();
				for (int i = 0; i < delegates.Length; i++) {
					this.OnPositionAquired -= (EventHandler<EvletroPosition>)delegates[i];
				}
			}
			if (this.OnPositionError != null) {
				//This trick is to clear the invocation list as stack so that the set event handler will be removed
				Delegate[] delegates = this.OnPositionError.GetInvocationList();
				for (int i = 0; i < delegates.Length; i++) {
					this.OnPositionError -= (EventHandler<EvletroPosition>)delegates[i];
				}
			}
		}

		/// <summary>
		/// With no previous position every fix passes, and "accurate" means not COARSE and under 15
		/// m. A beacon fix is held back if the last forwarded fix is a non-beacon one that is
		/// accurate and younger than LOCATION_MAX_AGE, for example a 10 m fix 20000 ms old. A
		/// non-beacon fix is held back if the last forwarded fix is a beacon one younger than
		/// LEBeacon_VisibilityTimeout and the new fix is not accurate, for example a 40 m fix.
		/// </summary>
		private void HandleNewPosition(EvletroPosition e)
		{
			bool letOutsideHandle = true;
			if (e.PositionSource == EvletroPostionSource.BEACON) {
				if (_lastPosition != null && _lastPosition.PositionSource != EvletroPostionSource.BEACON) {
					bool lastPosAccurate = !(_lastPosition.PositionSource == EvletroPostionSource.COARSE) && _lastPosition.AccuracyInMeters < 15;
                    if (DateTimeHelper.Now() - _lastPosition.TimeStamp < LOCATION_MAX_AGE && lastPosAccurate) {
						letOutsideHandle = false;
					}
					else {
						letOutsideHandle = true;
						// Only for logging: the cast matches the List<string> that
						// BeaconResolver.DeterminePosition stores under "BeaconIDs".
						string ids = "";
                        Dictionary<String, Object> positionSourceData = e.PositionSourceData;
                        object beaconIds;
                        if (positionSourceData != null && positionSourceData.TryGetValue("BeaconIDs", out beaconIds)) {
                            foreach (string i in (List<string>)beaconIds) {
                                ids += i + " ";
							}
							EvletroLogger.d("Location from beacons found: " + ids);
						}
					}
				}
            }
            else {
                // e is not from beacon, so only pass it to outside if last beacon is too long ago or e is accurate
                if (_lastPosition != null && _lastPosition.PositionSource == EvletroPostionSource.BEACON) {
                    long posDiff = DateTimeHelper.Now() - _lastPosition.TimeStamp;
                    bool newnessButNotAccurate = !(e.PositionSource != EvletroPostionSource.COARSE && e.AccuracyInMeters < 15);
                    if (posDiff < AppConfig.Instance.LEBeacon_VisibilityTimeout && newnessButNotAccurate) {
                        letOutsideHandle = false;
                    }
                    else {
                        letOutsideHandle = true;
                    }
                }
            }

			if (letOutsideHandle) {
				_lastPosition = e;
				OnPositionAquired?.Invoke(this, e);
			}
		}
		/// <summary>
		/// Non-beacon errors are dropped while the last forwarded position is a beacon one younger
		/// than LEBeacon_VisibilityTimeout; every other error is passed on.
		/// </summary>
		private void HandlePositionError(EvletroPosition e)
        {
			if (e.PositionSource != EvletroPostionSource.BEACON && _lastPosition != null && _lastPosition.PositionSource == EvletroPostionSource.BEACON && DateTimeHelper.Now() - _lastPosition.TimeStamp < AppConfig.Instance.LEBeacon_VisibilityTimeout) {
				return;
			}
			OnPositionError?.Invoke(this, e);
		}

		public void GetLocationOnce(EvletroDesiredAccuracy accuracy)
		{
			// Removing first keeps repeated calls from subscribing the handlers twice, which would
			// deliver each fix twice.
			RemoveEventsForOnce(); // ensure that no double registration happens
			AddEventsForOnce();
			if (_leBeaconLocationProvider != null) {
				_leBeaconLocationProvider.GetLocationOnce(accuracy);
			}
			_officialLocationProvider.GetLocationOnce(accuracy);
		}
		/// <summary>
		/// A beacon fix ends the one-shot request by unsubscribing, while an official fix keeps the
		/// handlers, so a later beacon fix in the same request can still arrive.
		/// </summary>
		private void LocationProvider_OnPositionAquiredOnce(object sender, EvletroPosition e)
		{
			if (e.PositionSource == EvletroPostionSource.BEACON) {
				RemoveEventsForOnce();
			}
			HandleNewPosition(e);
		}
		/// <summary>
		/// An error from either inner provider ends the one-shot request for both.
		/// </summary>
		private void LocationProvider_OnPositionErrorOnce(object sender, EvletroPosition e)
        {
			RemoveEventsForOnce();
			HandlePositionError(e);
        }
		private void LocationProvider_OnPositionAquiredTracking(object sender, EvletroPosition e)
		{
			HandleNewPosition(e);
		}
		private void LocationProvider_OnPositionErrorTracking(object sender, EvletroPosition e)
		{
			HandlePositionError(e);
		}

		private void AddEventsForOnce()
		{
			if (_leBeaconLocationProvider != null) {
				_leBeaconLocationProvider.OnPositionError += LocationProvider_OnPositionErrorOnce;
				_leBeaconLocationProvider.OnPositionAquired += LocationProvider_OnPositionAquiredOnce;
			}
            _officialLocationProvider.OnPositionAquired += LocationProvider_OnPositionAquiredOnce;
			_officialLocationProvider.OnPositionError += LocationProvider_OnPositionErrorOnce;
		}
		private void RemoveEventsForOnce()
		{
			if (_leBeaconLocationProvider != null) {
				_leBeaconLocationProvider.OnPositionAquired -= LocationProvider_OnPositionAquiredOnce;
				_leBeaconLocationProvider.OnPositionError -= LocationProvider_OnPositionErrorOnce;
			}
			_officialLocationProvider.OnPositionAquired -= LocationProvider_OnPositionAquiredOnce;
			_officialLocationProvider.OnPositionError -= LocationProvider_OnPositionErrorOnce;
		}
		private void AddEventsForTracking()
        {
			if (_leBeaconLocationProvider != null) {
				_leBeaconLocationProvider.OnPositionAquired += LocationProvider_OnPositionAquiredTracking;
				_leBeaconLocationProvider.OnPositionError += LocationProvider_OnPositionErrorTracking;
			}
			_officialLocationProvider.OnPositionAquired += LocationProvider_OnPositionAquiredTracking;
			_officialLocationProvider.OnPositionError += LocationProvider_OnPositionErrorTracking;
		}
		private void RemoveEventsForTracking()
        {
			if (_leBeaconLocationProvider != null) {
				_leBeaconLocationProvider.OnPositionAquired -= LocationProvider_OnPositionAquiredTracking;
				_leBeaconLocationProvider.OnPositionError -= LocationProvider_OnPositionErrorTracking;
			}
			_officialLocationProvider.OnPositionAquired -= LocationProvider_OnPositionAquiredTracking;
			_officialLocationProvider.OnPositionError -= LocationProvider_OnPositionErrorTracking;
		}

		/// <summary>
		/// Tracking handlers are separate from the one-shot ones, and StopLocationTracking removes
		/// them.
		/// </summary>
		public void StartLocationTracking(EvletroDesiredAccuracy accuracy)
		{
			AddEventsForTracking();
			if (_leBeaconLocationProvider != null) {
				_leBeaconLocationProvider.StartLocationTracking(accuracy);
			}
			_officialLocationProvider.StartLocationTracking(accuracy);
        }

		public void StopLocationTracking()
        {
			RemoveEventsForTracking();
			if (_leBeaconLocationProvider != null) {
				_leBeaconLocationProvider.StopLocationTracking();
			}
			_officialLocationProvider.StopLocationTracking();
		}

        /// <summary>
        /// Only the official provider's status is reported; the beacon provider is not asked.
        /// </summary>
        public LocationErrorType IsLocationEnabled()
        {
			return _officialLocationProvider.IsLocationEnabled();
		}
	}
}
