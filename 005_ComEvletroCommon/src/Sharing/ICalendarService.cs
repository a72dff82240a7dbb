/*
 * Declares adding an event with subject, details, start, duration and link to a calendar.
 */
using System;

namespace Com.Evletro.Common.Sharing
{
    public interface ICalendarService
    {
        void AddToCalendar(string subject, string detailText, DateTime startTime, TimeSpan duration, string url);
    }
}
