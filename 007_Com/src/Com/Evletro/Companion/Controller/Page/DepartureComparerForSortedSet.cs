/*
 * Orders departure view models for a sorted set. It compares by realtime or planned departure
 * time, picked from the app's display setting, then by line number. Remaining ties fall to a
 * per-instance id, so distinct items never compare as equal. Only items that are Equals to each
 * other return zero.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.ViewModels.Departures;
using Config = Com.Evletro.Common.Util.Config;

namespace Com.Evletro.Companion.Controller.Page
{
    public class DepartureComparerForSortedSet : IComparer<DepartureViewModel>
    {
        /// <summary>
        /// Ids are attached weakly, so an entry lives only as long as its view model and does not
        /// keep it alive.
        /// </summary>
        private static readonly ConditionalWeakTable<DepartureViewModel, object> tieBreakIds = new ConditionalWeakTable<DepartureViewModel, object>();
        private static long nextTieBreakId;

        private static long GetTieBreakId(DepartureViewModel item)
        {
            // The first call for an item draws the next counter value atomically. Later calls
            // return the same boxed id, so a tied pair keeps one fixed order: ids 3 and 7 give -1
            // every time.
            return (long)tieBreakIds.GetValue(item, _ => Interlocked.Increment(ref nextTieBreakId));
        }
        public DepartureComparerForSortedSet()
        {
        }

        public int Compare(DepartureViewModel x, DepartureViewModel y)
        {
            int compareValue;
            if (AppConfig.Instance.Departures_RealtimeDisplayConfig.TimeDisplayType == Config.TimeDisplayType.Realtime)
            {
                compareValue = x.Departure.RealtimeDepartureTime.CompareTo(y.Departure.RealtimeDepartureTime);
            }
            else
            {
                compareValue = x.Departure.PlannedDepartureTime.CompareTo(y.Departure.PlannedDepartureTime);
            }
            // Time is equal
            if (compareValue == 0)
            {
                compareValue = x.Departure.Line.Number.CompareTo(y.Departure.Line.Number);
            }
            // Time and number are equal
            if (compareValue == 0)
            {
                // SortedSet treats 0 as a duplicate and drops the entry, so distinct departures
                // with equal time and line are ordered by a stable per-instance id to keep both.
                if (x.Equals(y))
                {
                    return compareValue;
                }
                else
                {
                    return GetTieBreakId(x).CompareTo(GetTieBreakId(y));
                }
            }
            return compareValue;
        }
    }
}
