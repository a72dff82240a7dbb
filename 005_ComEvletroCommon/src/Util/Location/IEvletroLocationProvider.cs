/*
 * Declares a disposable location source that delivers positions through events, once or
 * continuously, with enums for error kinds, position sources and desired accuracy. GetLocationOnce
 * and StartLocationTracking take FINE or COARSE accuracy. Cancel is separate from
 * StopLocationTracking. OnPositionError also carries an EvletroPosition, and IsLocationEnabled
 * returns a LocationErrorType rather than an EvletroPositionError.
 */
using Com.Evletro.Common.EventArguments;
using System;

namespace Com.Evletro.Common.Util.Location
{
    public enum EvletroPositionError
    {
        OK,
        LOCATION_PROBLEM,
        LOCATION_DISABLED_SYSTEM,
        LOCATION_DISABLED_APP
    }

    public enum EvletroPostionSource
    {
        UNKNOWN,
        FINE,
        COARSE,
        BEACON
    }

    public enum EvletroDesiredAccuracy
    {
        FINE,
        COARSE
    }

    public interface IEvletroLocationProvider : IDisposable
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
