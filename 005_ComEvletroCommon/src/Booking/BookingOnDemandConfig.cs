/*
 * Extends BookingConfig with on-demand booking settings held as public fields: two endpoint URLs,
 * refresh and pagination options, feature flags, a line ID whitelist and a replaceable predicate
 * that decides which lines can be booked.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Booking
{
    /*
     *  Central config class to have configurable OnDemand portal booking parameters.
     */
	public class BookingOnDemandConfig : BookingConfig
	{
        #region Specific booking OnDemand parameters

        public string BookingOnDemand_Personalization_Url;

        public string BookingOnDemand_SaveBookedTrip_Url;

        public int BookingOnDemand_RefreshTimeFrameInMinutes;
        public bool BookingOnDemand_UseRefreshRequest = true;
        public bool BookingOnDemand_SingleStepBooking;
        public bool BookingOnDemand_DirectPersonalization;
        public bool BookingOnDemand_UsePagination;
        public bool BookingOnDemand_UseBookingLink;
        /// <summary>
        /// By default a line is bookable only when it is not null and its Net equals "ast" exactly,
        /// case-sensitive.
        /// </summary>
        public Func<Line, bool> BookingOnDemand_IsLineBookable_Function = new Func<Line,bool>(line => {
            return line != null && "ast".Equals(line.Net);
        });
        public int BookingOnDemand_Pagination_Count = 10;
        public List<string> BookingOnDemand_LineID_Whitelist = new List<string>();
        #endregion
    }
}
