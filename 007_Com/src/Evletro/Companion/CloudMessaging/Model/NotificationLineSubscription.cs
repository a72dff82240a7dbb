/*
 * Models one subscribed line with its time filter and defines equality for both types by value, so
 * list lookups and removals match on line id and time range instead of object identity.
 */
using Com.Evletro.Common.Efa.Basic;

namespace Evletro.Companion.CloudMessaging.Model
{
	/// <summary>
	/// Contains the information about one subscribed line for the notification server
	/// </summary>
	public class NotificationLineSubscription
	{
		public bool IsLineEnabled{ get; set; } = true;

		public string LineId { get; set; } = "";
		public int Mot { get; set; } = -1;
		public string LineName { get; set; } = "";
		public string LineNumber { get; set; } = "";

		public NotificationTimeFilter TimeFilter { get; set; }

		public NotificationLineSubscription()
		{
		}

		public NotificationLineSubscription(Line line, int from, int to, int daysOfWeek)
		{
			this.LineId = generateNotificationId(line);
			Mot = line.MotTypeOrCode;

			// Only a null Name falls back to Number; an empty Name is kept.
			LineName = (line.Name == null) ? line.Number : line.Name;
			LineNumber = line.Number;

			TimeFilter = new NotificationTimeFilter(from, to, daysOfWeek);
		}

		private string generateNotificationId(Line line)
        {
            // Example: Net "n", Branch "b" and Id "7" give "n:b7"; Branch and Id are joined with
            // no separator.
            return line.Net + ":" + line.Branch + line.Id;
        }

        public override bool Equals(object obj)
        {
			// IsLineEnabled, Mot, LineName and LineNumber are ignored. The static object.Equals
			// treats two null TimeFilters, as left by the parameterless constructor, as equal.
			if (obj != null && 
				obj is NotificationLineSubscription && 
				((NotificationLineSubscription)obj).LineId == this.LineId &&
				Equals(((NotificationLineSubscription)obj).TimeFilter, this.TimeFilter)
				)
			{
				return true;
			}
			return false;
        }
    }

	/// <summary>
	/// An object for the time-range of a subscription
	/// </summary>
	public class NotificationTimeFilter
	{
		public int From { get; set; } = -1;
		public int To { get; set; } = -1;
		public int DaysOfWeek { get; set; } = -1;

		public NotificationTimeFilter(int from, int to, int daysOfWeek)
		{
			this.From = from;
			this.To = to;
			this.DaysOfWeek = daysOfWeek;
		}

		public override bool Equals(object obj)
		{
			// All three values must match, including -1 for unset ones.
			if (obj != null &&
				obj is NotificationTimeFilter &&
				((NotificationTimeFilter)obj).From == this.From &&
                ((NotificationTimeFilter)obj).To == this.To &&
                ((NotificationTimeFilter)obj).DaysOfWeek == this.DaysOfWeek
				)
			{
				return true;
			}
			return false;
		}
	}
}
