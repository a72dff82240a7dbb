/*
 * Holds the date, time of day and depart-or-arrive choice for a query, where a missing date or
 * time means the current time. Values come from the full constructor or from SetDateTime's
 * millisecond stamp. Equals and GetHashCode look at all three parts, so two settings with the same
 * parts count as equal.
 */
using System;

namespace Com.Evletro.Common.Efa.Content
{
    public class DateTimeSetting
    {
        private DateTime? _date;
        private TimeSpan? _time;
        private bool _isDepart = true;

        public DateTimeSetting(DateTime date, TimeSpan time, bool isDepart)
        {
            // Takes the hour and minute out of date, so the time of day is carried by _time.
            _date = date.Subtract(TimeSpan.FromHours(date.Hour).Add(TimeSpan.FromMinutes(date.Minute)));
            _time = time;
            _isDepart = isDepart;
        }

        public DateTimeSetting(bool isDepart)
        {
            _isDepart = isDepart;
        }

        public DateTimeSetting()
        {
        }

        public override int GetHashCode()
        {
            int hash = 13;

            // Parts left null add nothing to the hash. This matches Equals, which treats two null
            // parts as equal.
            if (_date != null)
            {
                hash = (hash * 7) + _date.GetHashCode();
            }

            if (_time != null)
            {
                hash = (hash * 7) + _time.GetHashCode();
            }

            hash = (hash * 7) + _isDepart.GetHashCode();

            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is DateTimeSetting))
            {
                return false;
            }

            DateTimeSetting other = (DateTimeSetting)obj;

            if (_isDepart != other.IsDepart)
            {
                return false;
            }

            // Two nulls match. A null against a value does not match.
            if (!((_date == null && other.Date == null) || (_date != null && other.Date != null && _date.Value.Equals(other.Date.Value))))
            {
                return false;
            }

            if (!((_time == null && other.Time == null) || (_time != null && other.Time != null && _time.Value.Equals(other.Time.Value))))
            {
                return false;
            }


            return true;
        }

        public void SetDateTime(long stamp)
        {
            // The stamp is read as milliseconds: multiplying by 10000 gives ticks, so a stamp of
            // 1000 becomes 10,000,000 ticks, one second after DateTime.MinValue. The date keeps
            // only year, month and day, and the time of day goes to _time.
            DateTime d = new DateTime(stamp * 10000L);

            _date = new DateTime(d.Year, d.Month, d.Day);
            _time = d.TimeOfDay;
        }

        public DateTime? Date { get { return _date; } }
        public TimeSpan? Time { get { return _time; } }

        public bool IsDepart
        {
            get { return _isDepart; }
            set { _isDepart = value; }
        }

        public bool IsNowSetAsDateTime
        {
            get
            {
                // True when either part is missing, so a date set without a time still means now.
                return _date == null || _time == null;
            }
        }

        public override string ToString()
        {
            string s =  "[DateTimeSetting: IsDeparture=" + _isDepart;
            
            if(_date != null)
            {
                s += " date=" + ((DateTime)_date).ToString("d");
            }

            if(_time != null)
            {
                s += " time=" + _time.ToString();
            }else if(_date == null && _time == null)
            {
                s += " date=now";
            }

            s += "]";
            return s;
        }
    }
}
