using System;
using Com.Evletro.Common.EventArguments;

namespace Com.Evletro.Common.Util.Location.Providers
{
    /// <summary>
    /// The platform's own location service (GPS and network), implemented by the platform part.
    /// </summary>
    public interface IOfficialLocationProvider
    {
        event EventHandler<EvletroPosition> OnPositionAquired;
        event EventHandler<EvletroPosition> OnPositionError;
        void Cancel();
        void GetLocationOnce(EvletroDesiredAccuracy accuracy);
        void StartLocationTracking(EvletroDesiredAccuracy accuracy);
        void StopLocationTracking();
        LocationErrorType IsLocationEnabled();
    }
}
