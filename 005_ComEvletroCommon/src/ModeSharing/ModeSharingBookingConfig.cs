using System;
using System.Collections.Generic;
using Com.Evletro.Common.Booking;

namespace Com.Evletro.Common.ModeSharing
{
	public class ModeSharingBookingConfig : BookingConfig
	{

		/// <summary>
		/// The Operator ID is needed for ModeSharing Rental System REST calls. 
		/// The ID for Locked(System) is 0 and the ID for the iFahrplan demo servers is 41
		/// It shall be configured in the evletroConfig element: modeSharingOperatorId
		/// </summary>
		public string OperatorID { get; set; }

		/// <summary>
		/// Keys and values are strings; the key meaning is set by whoever fills the dictionary.
		/// </summary>
		public Dictionary<string, string> BookingAGBUrls { get; set; }

        /// <summary>
        /// An URLTemplate to open a web page where a vehicle can be reported as damage,
        /// containing the placeholder {id} for the vehicle.
        /// See also: <seealso cref="ModeSharingService.GetReportDamageUrl(ModeSharingBooking, string)"/>
        /// </summary>
        public string ReportDamageUrl { get; set; }

		/// <summary>
		/// FindSystemTimeZoneById throws TimeZoneNotFoundException where the platform lacks this
		/// IANA id, which fails construction of the config.
		/// </summary>
		public TimeZoneInfo SystemTimeZone = TimeZoneInfo.FindSystemTimeZoneById("Europe/Berlin");

	}

}
