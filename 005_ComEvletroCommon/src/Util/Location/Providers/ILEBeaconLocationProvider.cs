using System;

namespace Com.Evletro.Common.Util.Location.Providers
{
    /// <summary>
    /// Positions from Bluetooth LE beacons, implemented by the platform part; used only when a
    /// beacon resolver is configured.
    /// </summary>
    public interface ILEBeaconLocationProvider
    {
        event EventHandler<EvletroPosition> OnPositionAquired;
        event EventHandler<EvletroPosition> OnPositionError;
        void Cancel();
        void GetLocationOnce(EvletroDesiredAccuracy accuracy);
        void StartLocationTracking(EvletroDesiredAccuracy accuracy);
        void StopLocationTracking();
    }
}
