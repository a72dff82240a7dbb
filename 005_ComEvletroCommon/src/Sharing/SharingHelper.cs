using System;
using System.Globalization;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Sharing
{
	/// <summary>
	/// Reads locations out of shared links (e.g. "evletro://trips?origin=...").
	/// </summary>
	public static class SharingHelper
	{
		/// <summary>
		/// A location from a link value. "coord:x:y:MAP:name" gives a coordinate point (with the
		/// name when given); "stop:id:name" or a bare number gives a stop; another value with
		/// colons is a stop given by its stateless id (e.g. "X:000000009170200:..."); any other
		/// text is an unresolved place name for the stop finder. Values may be URL-encoded. Null
		/// or empty gives null.
		/// </summary>
		public static Odv ParseOdvFromURIValue(string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return null;
			}
			value = Uri.UnescapeDataString(value.Replace('+', ' '));
			string[] parts = value.Split(':');
			Odv odv = new Odv();

			if (parts.Length >= 4 && "coord".Equals(parts[0], StringComparison.OrdinalIgnoreCase)
				&& double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double x)
				&& double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double y))
			{
				odv.Type = Odv.TYPE_ODV_COORD;
				odv.CoordX = x;
				odv.CoordY = y;
				odv.MapName = parts[3];
				odv.Name = parts.Length >= 5 ? string.Join(":", parts, 4, parts.Length - 4) : null;
				return odv;
			}
			if (parts.Length >= 2 && "stop".Equals(parts[0], StringComparison.OrdinalIgnoreCase))
			{
				odv.Type = Odv.TYPE_ODV_STOP;
				odv.Id = parts[1];
				odv.Name = parts.Length >= 3 ? string.Join(":", parts, 2, parts.Length - 2) : null;
				return odv;
			}
			if (long.TryParse(value, out _) || parts.Length >= 2)
			{
				// A stateless id is also the stop's id in requests.
				odv.StatelessID = parts.Length >= 2 ? value : null;
				odv.Type = Odv.TYPE_ODV_STOP;
				odv.Id = value;
				return odv;
			}
			odv.Type = Odv.TYPE_ODV_ANY;
			odv.Name = value;
			return odv;
		}
	}
}
