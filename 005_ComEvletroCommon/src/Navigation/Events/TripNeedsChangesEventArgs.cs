using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Observer;

namespace Com.Evletro.Common.Navigation.Events
{
    /// <summary>
    /// Be sent by RealtimeObserver whenever at least one PartialTrip has changed, but the first PT that changed is not yet the
    /// one that the user is now in.
    /// 
    /// In that case, the current trip can be updated, so only the next PT is affected.
    /// </summary>
    /// 
    public class TripNeedsChangesEventArgs : NavigationEventArgs
    {
        /// <summary>
        /// Contains a fresh trip in case the one displayed is outdated. This makes most sense when a new trip is acquired separately 
        /// because changes in between have been detected. 
        /// </summary>
        /// 
        public Trip NewTrip { get; set; }
        /// <summary>
        /// Contains the trip that should be replaced in case a fresh one is feasible.
        /// </summary>
        /// 
        public Trip CurrentTrip { get; set; }
        /// <summary>
        /// The partial trip within the current trip that should be replaced by NewTrip.
        /// 
        /// If only 1 partial trip changed in the current trip, all subsequent changes where detected in one partial trip request
        /// and are therefore part of the NewTrip as well. So we can and should keep the current trip up to and including
        /// the partial trip preceeding the one that changed. (index = IndexOfPartialTripToBeChanged - 1)
        /// 
        /// If at least 2 partial trips changed, IndexOfPartialTripToBeChanged is the index of the first
        /// partial trip that changed in the current trip.
        /// You have to load a new trip starting from IndexOfPartialTripToBeChanged - 1 to get feasible changes in the next PT and 
        /// keep the current trip up to and including the partial trip preceeding the one that changed.
        /// (index = IndexOfPartialTripToBeChanged - 1)
        /// </summary>
        /// 
        public int IndexOfFirstPartialTripThatChanged { get; set; }

        /// <summary>
        /// Null from both constructors; callers set it when needed.
        /// </summary>
        public string TripAlternativeCalculationMode { get; set; }


        /// <summary>
        /// The realtime observer passes its concatenated trip as trip and the trip it replaces as
        /// currentTrip.
        /// </summary>
        public TripNeedsChangesEventArgs(NavigationObserver source, Trip trip, Trip currentTrip, int indexOfFirstPartialTripThatChanged)
            : base(source)
        {
            NewTrip                          = trip;
            CurrentTrip                      = currentTrip;
            IndexOfFirstPartialTripThatChanged = indexOfFirstPartialTripThatChanged;
            TripAlternativeCalculationMode = null;
        }

        /// <summary>
        /// Leaves both trips null; ToString shows a trip that is not set as empty.
        /// </summary>
        public TripNeedsChangesEventArgs(NavigationObserver source) : base(source)
        {
            NewTrip = null;
            CurrentTrip = null;
            IndexOfFirstPartialTripThatChanged = 0;
            TripAlternativeCalculationMode = null;
        }

        public override string ToString()
        {
            // A trip that is not set (as with the source-only constructor) is shown as empty.
            return base.ToString()+": \nOLD:\n"+CurrentTrip?.ToDetailedString()+"\nNEW:\n"+NewTrip?.ToDetailedString()+"\nPTINDEX: "+IndexOfFirstPartialTripThatChanged;
        }
    }
}
