using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Views;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.Navigation.Observer
{
    /// <summary>
    /// TrackingObservers track the user's position against the planned trip. 
    /// The functionality depends on the platform. For iOS, we want to construct a trackline in the final version that should have a better tracking performance.
    /// To make this easier for as platform specific code, we use this class. The actual usage should be straightforward just like it is when using any other observer.
    /// As this class must not be instatiated, please use the static factory method to create one for the current platform.
    /// </summary>
    public abstract class TrackingObserver : NavigationObserver
    {
        /// <summary>
        /// Concrete type of TrackingObserver in use. Can be reassigned to be suited to a different platform.
        /// </summary>
        public static Type InstanceType = typeof(EmptyTrackingObserver);
        /// <summary>
        /// Returns a new instance of a concrete TrackingObserver implementation. The class to use is specified by TrackingObserver.InstanceType which is a static 
        /// variable being set by each platform. The list of available TrackingObservers is in the EvletroAppProviderInterface rep which must be 
        /// implemented in any Evletro.App project.
        /// </summary>
        /// <param name="destination"></param>
        /// <param name="trip"></param>
        /// <param name="tripEvents"></param>
        /// <param name="locMgr"></param>
        /// <returns>New TrackingObserver instance</returns>
        public static TrackingObserver CreateInstance(Odv destination, Trip trip, List<TripEvent> tripEvents, EvletroLocationManager locMgr)
        {
            // InstanceType must have a constructor taking exactly these four arguments, otherwise
            // Activator throws.
            return (TrackingObserver)Activator.CreateInstance(InstanceType, destination, trip, tripEvents, locMgr);
        }

        protected TrackingObserver(Odv destination, Trip trip, List<TripEvent> tripEvents, EvletroLocationManager locMgr)
            : base(destination, trip, tripEvents)
        {
        }

        /// <summary>
        /// Prints the navigation avatar including various debugging info if EvletroLogger.DEBUG == true.
        /// </summary>
        public virtual void LogAvatarDialog(NavigationAvatarViewParameters parameters)
        {
        }

        /// <summary>
        /// Prints notifications (usually explaining state changes) if EvletroLogger.DEBUG == true
        /// </summary>
        /// <param name="message"></param>
        public virtual void LogNotification(string message)
        {
        }
    }


}
