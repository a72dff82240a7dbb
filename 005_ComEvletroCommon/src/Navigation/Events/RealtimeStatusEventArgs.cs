using Com.Evletro.Common.Navigation.Observer;

namespace Com.Evletro.Common.Navigation.Events
{
    /// <summary>
    /// Be sent by RealtimeObserver whenever location status changes between available/unavailable. 
    /// </summary>
    /// 
    public class RealtimeStatusEventArgs : NavigationEventArgs
    {
        /// <summary>
        /// True when real-time data is available.
        /// </summary>
        public bool RealtimeAvailable { get; set; }

        public RealtimeStatusEventArgs(NavigationObserver source) : base(source)
        {
            
        }

        public override string ToString()
        {
            return base.ToString()+": "+RealtimeAvailable;
        }
    }
}
