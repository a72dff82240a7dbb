using System;

namespace Com.Evletro.Common.Efa.Basic {
    /// <summary>
    /// A trip confirmed by a booking service, with the traveller data and the code the service
    /// returned.
    /// </summary>
    public class BookedTrip {
        // booking basi data

        // users information to be sent to the service
        public BookingUserInfo BookingUserInfo { get; set; }

        // trip which was booked with booking service
        public Trip OriginalTrip { get; set; }

        // reservation code which was sent by the service
        public string ReservationCode { get; set; }

        // booking id of this is a recurring booking
        public string RecurringBookingId { get; set; }

        // booking title (optional refers to trip title of booked trip
        public string BookingTitle { get; set; }

        // time stamp when booked
        public string BookingTimeStamp { get; set; }

        // time stamp until which trip could be canceled 
        public DateTime ReservationFrozenOnTimeStamp { get; set; }

        // id of a specific partial trip (necessary if more than one partial trip were booked
        public string BookedPartialTripLineId { get; set; }

        // key to communicate with booking service
        public bool IsSynced { get; set; }

        // key if booked trip is valid or is canceled
        public bool IsCanceled { get; set; }

        /// <summary>
        /// Not set by the constructor, so it stays 0 until assigned.
        /// </summary>
        public long TripID { get; set; }

        /// <summary>
        /// The four string fields set below start as empty strings, never null, so they can be
        /// concatenated or compared without null checks; ReservationFrozenOnTimeStamp stays at
        /// DateTime.MinValue until assigned.
        /// </summary>
        public BookedTrip(Trip trip, BookingUserInfo bookingUserInfo, string reservationCode, string bookingTimeStamp) {
            OriginalTrip = trip;
            ReservationCode = reservationCode;
            BookingTimeStamp = bookingTimeStamp;
            BookingUserInfo = bookingUserInfo;
            BookedPartialTripLineId = "";
            RecurringBookingId = "";
            BookingTitle = "";
            BookingTitle = "";
        }
    }
}
