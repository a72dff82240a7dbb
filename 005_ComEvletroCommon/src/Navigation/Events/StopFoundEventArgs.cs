using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.Navigation.Events
{
    /// <summary>
    /// Be sent by LocationObserver whenever a new nearby bus stop leter defined by IStopManager is physically reachable. 
    /// 
    /// </summary>
    /// 
    public class StopFoundEventArgs : NavigationEventArgs
    {
        /// <summary>
        /// For identifying (non-) dynamic Stops
        /// </summary>
        /// 
        public readonly string StopName;
        /// <summary>
        /// global id
        /// </summary>
        /// 
        public readonly string StopGlobalId;
        /// <summary>
        /// WGS 84 location
        /// </summary>
        /// 
        public readonly EvletroPosition LocationWGS84;
        /// <summary>
        /// The map location of the stop 
        /// </summary>
        /// 
        public readonly EvletroPosition LocationMap;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source"></param>
        /// <param name="stopName"></param>
        /// <param name="stopGlobalId"></param>
        /// <param name="locationWGS84"></param>
        /// <param name="locationMap"></param>
        public StopFoundEventArgs(NavigationObserver source, string stopName, string stopGlobalId, EvletroPosition locationWGS84, EvletroPosition locationMap) 
            : base(source)
        {
            // All fields are readonly, so they are set only here.
            StopName       = stopName;
            StopGlobalId   = stopGlobalId;
            LocationWGS84  = locationWGS84;
            LocationMap    = locationMap;
        }
    }
}
