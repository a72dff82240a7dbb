using System;

namespace Com.Evletro.Common.Util.Location
{
    /// <summary>
    /// Seems to be abandoned by Xamarin? Please find an other source for headings over location api.
    /// </summary>
    /// 
    public interface IEvletroCompass
    {
        /// <summary>
        /// Trigger if getting new heading data
        /// </summary>
        event EventHandler<double> OnHeadingChanged;

        /// <summary>
        /// Starts the compass with a default update delay
        /// </summary>
        void Start();

        /// <summary>
        /// Stop the compass after delay
        /// </summary>
        void Stop();

        /// <summary>
        /// IsRunning reports whether Start has been called without a following Stop.
        /// </summary>
        bool IsRunning();

        /// <summary>
        /// True, if a compass is supported by the device
        /// </summary>
        bool IsSupported { get; }
    }
}
