using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;

namespace Evletro.Companion.Booking
{
    /// <summary>
    /// Listener to notify the app about newly retrieved BookedTrips from the server.
    /// </summary>
    public interface BookedTripsUpdateListener
    {
        /// <summary>
        /// Raised when a new list of booked trips is retreived from the server.
        /// </summary>
        /// <param name="bookedTrips">List of currently finished and unfinished BookedTrips of the user.</param>
        void OnBookedTripsUpdated(List<BookedTrip> bookedTrips);
    }
}
