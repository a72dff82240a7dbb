namespace Com.Evletro.Efa.Content
{
    /// <summary>
    /// Codes for non-public-transport legs, in the range 96 to 107; they must match the values the
    /// trip data uses.
    /// </summary>
    public static class MeansOfTransport
    {
        public const int ASSURED_CONNECTION = 98; //Anschlusssicherung
        public const int BIKE = 107; //Fahrrad
        public const int CAR = 106; // Kraftfahrzeug (Auto)
        public const int CARRY_BIKE = 102; //"Carry Bike
        /// <summary>
        /// Both walking codes exist: 99 for walking within public transport and 100 for individual
        /// walking, so the two must not be merged.
        /// </summary>
        public const int STAY_IN_VEHICLE  = 97; //"Drin bleiben
        public const int KISS_RIDE  = 103; //"Kiss & Ride
        public const int PARK_BIKE  = 101; //"Parken + Bike
        public const int PARK_RIDE  = 104; //"Parken + Ride
        public const int SYSTEM_CHANGE  = 96; //"Systemwechsel
        public const int TAXI  = 105; //"Taxi
        public const int WALK_IT  = 100; //"Zu Fuß (Individuell)
        public const int WALK_PT  = 99; //"zu Fuß (ÖPNV)
    }
}
