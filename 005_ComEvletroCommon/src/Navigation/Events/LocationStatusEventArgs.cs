using Com.Evletro.Common.Navigation.Observer;

namespace Com.Evletro.Common.Navigation.Events
{
    /// <summary>
    /// Be sent by LocationObserver whenever location status changes between available/unavailable. 
    /// </summary>
    /// 
    public class LocationStatusEventArgs : NavigationEventArgs
    {
        /// <summary>
        /// True when a position is available.
        /// </summary>
        public bool LocationAvailable { get; set; }

        public LocationStatusEventArgs(NavigationObserver source) : base(source)
        {
            
        }

        public override string ToString()
        {
            return base.ToString()+": "+LocationAvailable;
        }
    }
}
