/*
 * Sorts a date into the kind of day used for ticket validity, judging by its day of week alone;
 * callers reach it through one shared instance that is made on first read.
 */
using System;

namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    /// <summary>
    /// Tells the kind of day a ticket starts on, as some tickets are valid longer at weekends.
    /// </summary>
    public class EvletroTicketingDateTypeHelper
    {
        public enum EvletroTicketingDateType
        {
            Weekday,
            Saturday,
            SundayOrHoliday
        }

        private static EvletroTicketingDateTypeHelper _instance;

        public static EvletroTicketingDateTypeHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EvletroTicketingDateTypeHelper();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Only DayOfWeek is read, so the time of day and the time zone make no difference; for
        /// example, Saturday 23:59 gives Saturday, and every day from Monday to Friday gives
        /// Weekday.
        /// </summary>
        public EvletroTicketingDateType GetDateType(DateTime date)
        {
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Saturday:
                    return EvletroTicketingDateType.Saturday;
                case DayOfWeek.Sunday:
                    return EvletroTicketingDateType.SundayOrHoliday;
                default:
                    return EvletroTicketingDateType.Weekday;
            }
        }
    }
}
