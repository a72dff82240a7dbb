using System;

namespace Com.Evletro.Common.Util.Location.Providers
{
    /// <summary>
    /// Positions from Bluetooth LE beacons, implemented by the platform part; used only when a
    /// beacon resolver is configured.
    /// </summary>
    public interface ILEBeaconLocationProvider : IEvletroLocationProvider
    {
    }
}
