namespace Com.Evletro.Common.Efa.Basic {
    /// <summary>
    /// Contact data for booking a service: a label, a link and a phone number.
    /// </summary>
    public class BookingInfo {
        public string Label { get; set; }

        public string BookingLink { get; set; }

        /// <summary>
        /// Phone number of the provider
        /// </summary>
        public string PhoneNumber { get; set; }
    }
}
