using System;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.EventArguments
{
    /// <summary>
    /// What went wrong while locating the device; the HTTP status tells a failed position
    /// lookup on the server apart.
    /// </summary>
    public class LocationManagerArgs : EventArgs
    {
        public LocationErrorType LocationErrorType { get; private set; }

        public EvletroHttpStatus EvletroHttpStatus { get; set; }

        public EvletroPosition Position { get; set; }

        public LocationManagerArgs(LocationErrorType locationErrorType)
        {
            LocationErrorType = locationErrorType;
        }
    }
}
