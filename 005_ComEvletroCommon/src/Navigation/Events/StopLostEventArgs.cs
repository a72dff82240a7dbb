using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.Navigation.Events
{
    /// <summary>
    /// Be sent by LocationObserver whenever a nearby bus stop defined by IStopManager is no longer physically reachable. 
    /// </summary>
    /// <remarks>
    /// This can be the case if the user wasn't able to move fast enough toward the stop during boarding or is zoomed too far in or out. 
    /// </remarks>
    /// 
    public class StopLostEventArgs : NavigationEventArgs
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
        /// WGS84 location
        /// </summary>
        /// 
        public readonly EvletroPosition LocationWGS84;
        /// <summary>
        /// The coordinates in map space where the stop was located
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
        public StopLostEventArgs(NavigationObserver source, string stopName, string stopGlobalId, EvletroPosition locationWGS84, EvletroPosition locationMap) 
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
