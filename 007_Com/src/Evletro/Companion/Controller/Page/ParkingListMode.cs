namespace Evletro.Companion.Controller.Page
{
    /// <summary>
    /// Parking list mode.
    /// </summary>
    public enum ParkingListMode
    {
        /// <summary>
        /// Park and ride
        /// </summary>
        ParkAndRide,

        /// <summary>
        /// Bike and ride
        /// </summary>
        BikeAndRide
    }
}
