namespace Com.Evletro.Common.Efa.Http.VehicleSharing
{
    /**
	 * Allowed vehicle types for Vehicle sharing.
	 */
    public enum VehicleType
    {
        /// <summary>
        /// ALL selects every vehicle type rather than naming one.
        /// </summary>
        ALL, BIKE, Motorcycle, CAR
    }
}
