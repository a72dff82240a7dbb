using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Observer;

namespace Com.Evletro.Common.Navigation.Events
{
    /// <summary>
    /// Be sent by RealtimeObserver whenever a PartialTrip has changed in a way that the overall trip is not feasible 
    /// anymore, because the time to get to the next/another PartialTrip is either too short to arrive there or the
    /// user has already missed the next PartialTrip.
    /// If a new trip can be calculated that is feasible, it is attached to this EventArgs.
    /// </summary>
    /// 
    public class TripNotFeasibleAnymoreEventArgs : NavigationEventArgs
    {
        /// <summary>
        /// Contains the current trip that is no longer feasible.
        /// </summary>
        /// 
        public Trip CurrentTrip             { get; set; }
        /// <summary>
        /// If not NULL, one PT that the user is supposed to take of the existing trip is not available anymore. This is a copy of that.
        /// </summary>
        /// 
        public PartialTrip PartialTripToBlame { get; set; }
        /// <summary>
        /// PT in the current trip the user is now in that has changed.
        /// </summary>
        /// 
        public PartialTrip CurrentStatePartialTrip { get; set; }
        /// <summary>
        /// Contains the PT that changed to make the current trip unfeasible, so the new time info can be made sense of
        /// by subscribers.
        /// </summary>
        /// 
        public PartialTrip ImpossiblePartialTrip   { get; set; }
        /// <summary>
        /// Time in ms the user has to travel from end of CurrentStatePartialTrip to beginning of the next PT
        /// that the user is supposed to take and that has changed.
        /// </summary>
        /// 
        public long InterchangeDuration   { get; set; }

        /// <summary>
        /// The realtime observer passes the planned leg as partialTripToBlame, its new result as
        /// the current state leg, the missed connection as impossiblePartialTrip and the
        /// individual-transport time in between.
        /// </summary>
        public TripNotFeasibleAnymoreEventArgs(NavigationObserver source, Trip currentTrip, PartialTrip partialTripToBlame, PartialTrip currentStatePartialTrip, PartialTrip impossiblePartialTrip, long interchangeDuration)
            : base(source)
        {
            CurrentTrip       = currentTrip;
            PartialTripToBlame = partialTripToBlame;
            CurrentStatePartialTrip   = currentStatePartialTrip;
            ImpossiblePartialTrip     = impossiblePartialTrip;
            InterchangeDuration   = interchangeDuration;
        }

        /// <summary>
        /// CurrentTrip stays null here, and ToString dereferences it, so set it before logging.
        /// </summary>
        public TripNotFeasibleAnymoreEventArgs(NavigationObserver source) : base(source)
        {
            CurrentTrip           = null;
            PartialTripToBlame    = null;
            CurrentStatePartialTrip = null;
            ImpossiblePartialTrip = null;
            InterchangeDuration   = 0;
        }

        public override string ToString()
        {
            return base.ToString()+": \nTRIP:\n"+CurrentTrip.ToDetailedString();
        }
    }
}
