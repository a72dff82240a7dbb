/*
 * Estimates position from Bluetooth LE beacons by running timed scan rounds. The scan callback
 * collects each newly seen beacon into _newVisibleBeacons under _beaconsLock. When a round's timer
 * ends, that list is merged into _visibleBeacons with last-seen timestamps and stale entries are
 * dropped. The configured BeaconResolver then turns the remaining set into a position, which is
 * raised through OnPositionAquired. Tracking repeats rounds until stopped, while a single lookup
 * runs one round; _isCancelled and _scanGeneration let Cancel and StopLocationTracking discard a
 * round whose timer is still pending.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.Util.Location.Beacon;

using Android.Bluetooth;
using Android.OS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Util.Location
{
    public class AndroidLEBeaconLocationProvider : Java.Lang.Object, ILEBeaconLocationProvider
    {
        private const int REQUEST_ENABLE_BT = 1;

        /// <summary>
        /// Upper bound in milliseconds on one scan round, applied even when the configured timeout
        /// is longer.
        /// </summary>
        private const long Max_ScanTimeout = 10240;
        private readonly BluetoothAdapter _bluetoothAdapter;
        private bool _isCancelled;
        private ScanCallback _callback;
        /// <summary>
        /// Beacons considered visible, mapped to the time they were last seen; the map persists
        /// across rounds.
        /// </summary>
        private Dictionary<Odv, long> _visibleBeacons = new Dictionary<Odv, long>();
        /// <summary>
        /// Beacons collected in the current round only; it is cleared as each round starts and
        /// filled from the scan callback, so every access goes through _beaconsLock.
        /// </summary>
        private List<Odv> _newVisibleBeacons = new List<Odv>();
        private readonly object _beaconsLock = new object();
        /// <summary>
        /// Bumped by Cancel and StopLocationTracking. Each round keeps the value it started with
        /// and drops its results if the value has moved on, so a late timer from an old round
        /// cannot resolve a position or restart scanning.
        /// </summary>
        private int _scanGeneration;

        public AndroidLEBeaconLocationProvider()
        {
            _callback = new ScanCallback(this);

            var manager = (BluetoothManager)Forms.Context.GetSystemService(Android.Content.Context.BluetoothService);

            try
            {
                _bluetoothAdapter = manager.Adapter;
                // A missing or disabled adapter is only logged; the provider is still built, and
                // StartScanning later refuses to scan when the adapter is null.
                if (_bluetoothAdapter == null || !_bluetoothAdapter.IsEnabled)
                {
                    EvletroLogger.e("AndroidLEBeaconLocationProvider: Bluetooth is not enabled, cannot use bluetooth beacons.");
                }
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
                throw;
            }
        }

        #region ILEBeaconLocationProvider
        public event EventHandler<EvletroPosition> OnPositionAquired;

        public event EventHandler<EvletroPosition> OnPositionError;
        #endregion


        #region IEvletroLocationProvider

        /// <summary>
        /// Linear search of this round's entries by Id; callers hold _beaconsLock.
        /// </summary>
        private bool HasAlreadyFoundBeaconThisScan(string beaconName)
        {
            foreach (var aBeaconOdv in _newVisibleBeacons)
            {
                if (aBeaconOdv.Id.Equals(beaconName))
                {
                    return true;
                }
            }

            return false;
        }

        public void Cancel()
        {
            _isCancelled = true;
            Interlocked.Increment(ref _scanGeneration);
            if (_bluetoothAdapter != null)
                _bluetoothAdapter.StopLeScan(_callback);
        }

        public void GetLocationOnce(EvletroDesiredAccuracy accuracy)
        {
            // This resets _isCancelled, so a single lookup after a Cancel still scans.
            _isCancelled = false;
            StartScanning(false);
        }

        public void StartLocationTracking(EvletroDesiredAccuracy accuracy)
        {
            _isCancelled = false;
            StartScanning(true);
        }

        /// <summary>
        /// With scanLoop true, each finished round starts the next one from the timer task, so
        /// tracking continues until cancelled.
        /// </summary>
        private void StartScanning(bool scanLoop)
        {
            if (_isCancelled)
                return;

            if (_bluetoothAdapter == null)
            {
                EvletroLogger.e("AndroidLEBeaconLocationProvider: Scan not possible, no Bluetooth adapter.");
                return;
            }

            EvletroLogger.v("AndroidLEBeaconLocationProvider: Starting scan...");

            lock (_beaconsLock)
            {
                _newVisibleBeacons.Clear();
            }
            _isCancelled = false;
            var generation = Volatile.Read(ref _scanGeneration);

            if (!_bluetoothAdapter.StartLeScan(_callback))
                EvletroLogger.e("Could not start BLE scan!");

            Task.Factory.StartNew(async () =>
            {
                // Round length is the smaller of the configured timeout and Max_ScanTimeout, e.g.
                // a configured 15000 gives 10240 ms and 3000 gives 3000 ms.
                await Task.Delay(TimeSpan.FromMilliseconds(Math.Min(Max_ScanTimeout, AppConfig.Instance.LEBeacon_ScanTimeout)));

                if (_isCancelled || generation != Volatile.Read(ref _scanGeneration))
                    return;

                List<Odv> foundBeacons;
                lock (_beaconsLock)
                {
                    // A snapshot copy, so logging and merging run outside the lock while the
                    // callback can still add entries until the scan stops.
                    foundBeacons = _newVisibleBeacons.ToList();
                }

                var allDeviceNames = "";
                foreach (var d in foundBeacons)
                {
                    allDeviceNames += d.Id + " ";
                }
                EvletroLogger.d("AndroidLEBeaconLocationProvider: Scan finished, found " + foundBeacons.Count + " devices: " + allDeviceNames);


                _bluetoothAdapter.StopLeScan(_callback);


                // The merge updates _visibleBeacons in place, so the resolver sees every beacon
                // still within the visibility timeout, not only those from this round.
                UpdateBeaconStatus(_visibleBeacons, foundBeacons);

                var pos = AppConfig.Instance.LEBeacon_BeaconResolver.DeterminePosition(_visibleBeacons);

                if (pos != null && OnPositionAquired != null)
                    OnPositionAquired(this, pos);

                if (scanLoop)
                    StartScanning(scanLoop);
            });
        }

        public void StopLocationTracking()
        {
            _isCancelled = true;
            Interlocked.Increment(ref _scanGeneration);
            if (_bluetoothAdapter != null)
                _bluetoothAdapter.StopLeScan(_callback);
        }

        /// <summary>
        /// Stamps each beacon of this round with the current time, then removes those whose age
        /// exceeds LEBeacon_VisibilityTimeout. With a timeout of 5000, a beacon stamped 6000 before
        /// now is removed and one stamped 4000 before now stays. Keys are gathered first because
        /// removing from a dictionary while enumerating its keys throws.
        /// </summary>
        private void UpdateBeaconStatus(Dictionary<Odv, long> beacons, List<Odv> thisScanBeacons)
        {
            var now = DateTimeHelper.Now();

            // Add found devices, or replace them with a new last seen timestamp
            foreach (var d in thisScanBeacons)
            {
                beacons.AddOrReplace(d, now);
            }

            // Find beacons we haven't seen within the visibility timeout and remove them from the visible beacons list
            var toDelete = new List<Odv>();

            foreach (var key in beacons.Keys)
            {
                var lastSeenTimestamp = beacons[key];
                if (now - lastSeenTimestamp > AppConfig.Instance.LEBeacon_VisibilityTimeout)
                {
                    toDelete.Add(key);
                }
            }
            foreach (var aDeletableBeacon in toDelete)
            {
                beacons.Remove(aDeletableBeacon);
            }
        }

        /// <summary>
        /// Always Ok; Bluetooth state is not checked here.
        /// </summary>
        public LocationErrorType IsLocationEnabled()
        {
            return LocationErrorType.Ok;
        }

        #endregion

        private class ScanCallback : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
        {
            private AndroidLEBeaconLocationProvider _provider;
            /// <summary>
            /// Taken from AppConfig once, when the callback is built, so a resolver assigned later
            /// is not used for parsing.
            /// </summary>
            private BeaconResolver _resolver = AppConfig.Instance.LEBeacon_BeaconResolver;

            public ScanCallback(AndroidLEBeaconLocationProvider provider)
            {
                _provider = provider;
            }

            public void OnLeScan(BluetoothDevice beacon, int rssi, Byte[] scanRecord)
            {
                var data = Encoding.UTF8.GetString(scanRecord);

                var odv = new Odv();

                var device = new EvletroBluetoothDevice
                {
                    Name = beacon.Name,
                    RSSI = rssi
                };
                // The resolver fills odv from the raw advertisement bytes and reports whether they
                // form a usable beacon. Only then is the beacon added, and only once per round,
                // judged by the device's CompleteIDString.
                if (_resolver.FillOdvFromRawBeaconData(odv, device, scanRecord))
                {
                    lock (_provider._beaconsLock)
                    {
                        if (!_provider.HasAlreadyFoundBeaconThisScan(device.CompleteIDString))
                        {
                            _provider._newVisibleBeacons.Add(odv);
                        }
                    }
                }
            }
        }

    }
}
