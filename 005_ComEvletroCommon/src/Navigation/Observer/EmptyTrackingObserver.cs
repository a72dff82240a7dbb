/*
 * Tracking observer that adds nothing of its own: its constructor passes destination, trip, trip
 * events and location manager straight to TrackingObserver.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Location;
using System.Collections.Generic;

namespace Com.Evletro.Common.Navigation.Observer
{
    public class EmptyTrackingObserver : TrackingObserver
    {

        public EmptyTrackingObserver(Odv destination, Trip trip, List<TripEvent> tripEvents, EvletroLocationManager locMgr) : base(destination, trip, tripEvents, locMgr)
        {

        }

    }
}
