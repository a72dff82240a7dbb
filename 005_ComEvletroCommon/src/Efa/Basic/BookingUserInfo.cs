namespace Com.Evletro.Common.Efa.Basic {
    /// <summary>
    /// Traveller details sent with a booking; the counts default to 0 when not set.
    /// </summary>
    public class BookingUserInfo {
        public string Name { get; set; }  // the name of the traveller
        public string Telephone { get; set; } // the phone number of the traveller 
        public string EMailAdress { get; set; }  // the mail address of the traveller
        public int PassengerCount { get; set; } // the number of passenger 
        public int WheelchairCount { get; set; } // wheelchair count  
        public string FirstChildSeat { get; set; } // required adapted childseat config 1. seat 
        public string SecondChildSeat { get; set; } // required adapted childseat config  2. seat
        public string DriverInfo { get; set; }  // some additional information for the driver or taxi service
    }
}
