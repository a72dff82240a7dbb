/*
 * Immutable record of one bought ticket, built either from explicit values or from a JSON object
 * by FromJson, and turned back into the same JSON shape by ToJSON, so the two form a round trip.
 * The validity window strings live among the custom options under the names validFrom and
 * validUntil. ValidFrom, ValidUntil and GetValidity find them by a case-insensitive scan of those
 * options, and Equals and GetHashCode reach them through ValidFrom and ValidUntil. GetValidity
 * parses the window with the ticketing system's date format and compares it with the manager's
 * current timestamp. Only TransactionID and DeviceID stay writable after construction.
 */
using System;
using System.Collections.Generic;

using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
	public class EvletroTicketingPurchasedTicket
	{
		public const string DEVICEID_EMPTY = "EMPTY";

		public enum TicketValidity { Valid, Expired, Future }

		public string TransactionID { get; set; }
		private readonly long _transactionTime;
		public long TransactionTime { get { return _transactionTime; } }
		/// <summary>
		/// TransactionTime is read as milliseconds after the Unix epoch origin, so 86400000 adds
		/// exactly one day; the result has DateTimeKind.Unspecified, since the origin is built
		/// without a kind.
		/// </summary>
		public DateTime TransactionDateTime { get { DateTime origin = new DateTime(1970, 1, 1); return origin.Add(TimeSpan.FromMilliseconds(_transactionTime)); } }
		private readonly string _aboId;
		public string AboId { get { return _aboId; } }
		public string DeviceID { get; set; }
		private readonly string _ticketID;
		public string TicketID { get { return _ticketID; } }
		private readonly string _ticketName;
		public string TicketName { get { return _ticketName; } }
		private readonly string _sku;
		public string SKU { get { return _sku; } }
		private readonly string _efaId;
		public string EfaId { get { return _efaId; } }
		private readonly string _provider;
		public string Provider { get { return _provider; } }
		private readonly float _price;
		public float Price { get { return _price; } }
		private readonly ReadOnlyDictionary<EvletroTicketingCustomOption, string> _customOptions;
		public ReadOnlyDictionary<EvletroTicketingCustomOption, string> CustomOptions { get { return _customOptions; } }
		private readonly string _barcode;
		public string Barcode { get { return _barcode; } }
		private readonly string _description;
		public string Description { get { return _description; } }
		private readonly string _conditions;
		public string Conditions { get { return _conditions; } }

		private readonly string _userName;
		public string UserName { get { return _userName; } }
		private readonly string _gender;
		public string Gender { get { return _gender; } }
		private readonly string _birthdate;
		public string Birthdate { get { return _birthdate; } }

		private readonly string _validityFormat;
		public string ValidityFormat { get { return _validityFormat; } }

		/// <summary>
		/// Returns the value of the first custom option whose name matches validFrom ignoring case,
		/// or null when none does; which match counts as first follows the dictionary's enumeration
		/// order.
		/// </summary>
		public string ValidFrom
		{
			get
			{
				foreach (KeyValuePair<EvletroTicketingCustomOption, string> pair in _customOptions)
				{
					if (pair.Key.Name.Equals("validFrom", StringComparison.OrdinalIgnoreCase))
					{
						return pair.Value;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Same scan as ValidFrom, for the validUntil option.
		/// </summary>
		public string ValidUntil
		{
			get
			{
				foreach (KeyValuePair<EvletroTicketingCustomOption, string> pair in _customOptions)
				{
					if (pair.Key.Name.Equals("validUntil", StringComparison.OrdinalIgnoreCase))
					{
						return pair.Value;
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Starts every field empty for subclasses; custom options get an empty dictionary rather
		/// than null, so the scans in ValidFrom, ValidUntil and GetValidity simply find nothing.
		/// </summary>
		protected EvletroTicketingPurchasedTicket()
		{
			DeviceID = null;
			TransactionID = null;

			_transactionTime = 0;

			_aboId = null;

			_ticketID = null;
			_ticketName = null;
			_sku = null;
			_efaId = null;
			_provider = null;
			_price = 0;

			_customOptions = new ReadOnlyDictionary<EvletroTicketingCustomOption, string>(new Dictionary<EvletroTicketingCustomOption, string>());

			_barcode = null;
			_description = null;
			_conditions = null;

			_userName = null;
			_gender = null;
			_birthdate = null;

			_validityFormat = null;
		}

		public EvletroTicketingPurchasedTicket(
			string transactionID,
			long transactionTime,
			string ticketID,
			string ticketName,
			string sku,
			string efaId,
			string provider,
			float price,
			Dictionary<EvletroTicketingCustomOption, string> customOptions,
			string barcode,
			string description,
			string conditions,
			string deviceId,
			string userName,
			string gender,
			string birthdate,
			string validityFormat,
			string aboId
		)
		{
			TransactionID = transactionID;

			_transactionTime = transactionTime;

			DeviceID = deviceId;

			_aboId = aboId;

			_ticketID = ticketID;
			_ticketName = ticketName;
			_sku = sku;
			_efaId = efaId;
			_provider = provider;
			_price = price;

			// ReadOnlyDictionary wraps the caller's dictionary without copying it, so changes the
			// caller makes afterwards are visible here; the dictionary must not be null.
			_customOptions = new ReadOnlyDictionary<EvletroTicketingCustomOption, string>(customOptions);

			_barcode = barcode;
			_description = description;
			_conditions = conditions;

			_userName = userName;
			_gender = gender;
			_birthdate = birthdate;

			_validityFormat = validityFormat;
		}

		/// <summary>
		/// Same as the full constructor but without user name, gender and birthdate, which are left
		/// null.
		/// </summary>
		public EvletroTicketingPurchasedTicket(
			string transactionID,
			long transactionTime,
			string ticketID,
			string ticketName,
			string sku,
			string efaId,
			string provider,
			float price,
			Dictionary<EvletroTicketingCustomOption, string> customOptions,
			string barcode,
			string description,
			string conditions,
			string deviceId,
			string validityFormat,
			string aboId
		)
		{
			TransactionID = transactionID;

			_transactionTime = transactionTime;

			DeviceID = deviceId;

			_aboId = aboId;

			_ticketID = ticketID;
			_ticketName = ticketName;
			_sku = sku;
			_efaId = efaId;
			_provider = provider;
			_price = price;

			_customOptions = new ReadOnlyDictionary<EvletroTicketingCustomOption, string>(customOptions);

			_barcode = barcode;
			_description = description;
			_conditions = conditions;

			_userName = null;
			_gender = null;
			_birthdate = null;

			_validityFormat = validityFormat;
		}

		/// <summary>
		/// A ticket without a validUntil option counts as Expired at once. Otherwise both strings
		/// are parsed as UTC with the ticketing format, moved into the configured system time zone,
		/// and turned into milliseconds by dividing ticks by 10000 before NowTimeStamp() is
		/// subtracted. The from-check runs first, so a window that has not started yields Future;
		/// otherwise an end still ahead yields Valid, and an end already passed or a
		/// FormatException yields Expired. Example: a from-time 3600000 above NowTimeStamp() gives
		/// dT 3600000 and Future.
		/// </summary>
		public TicketValidity GetValidity()
		{
			string validFrom = null;
			string validUntil = null;
			foreach(KeyValuePair<EvletroTicketingCustomOption, string> pair in _customOptions)
			{
				if(pair.Key.Name.Equals("validFrom", StringComparison.OrdinalIgnoreCase))
				{
					validFrom = pair.Value;
				}
				else if(pair.Key.Name.Equals("validUntil", StringComparison.OrdinalIgnoreCase))
				{
					validUntil = pair.Value;
				}
			}
			if (validUntil == null) return TicketValidity.Expired;

			try
			{
				DateTime validFromDate = DateTimeOffset.ParseExact(validFrom, EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null, System.Globalization.DateTimeStyles.AssumeUniversal).UtcDateTime;
				DateTime validFromDateLocal = TimeZoneInfo.ConvertTimeFromUtc(validFromDate, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
				long dT = (validFromDateLocal.Ticks / 10000) - EvletroTicketingManager.NowTimeStamp();
				if (dT > 0) return TicketValidity.Future;

				DateTime validUntilDate = DateTimeOffset.ParseExact(validUntil, EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null, System.Globalization.DateTimeStyles.AssumeUniversal).UtcDateTime;
				DateTime validUntilDateLocal = TimeZoneInfo.ConvertTimeFromUtc(validUntilDate, AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_SystemTimeZone);
				dT = (validUntilDateLocal.Ticks / 10000) - EvletroTicketingManager.NowTimeStamp();
				if (dT > 0) return TicketValidity.Valid;
			}
			catch (FormatException)
			{
				return TicketValidity.Expired;
			}

			return TicketValidity.Expired;
		}

		/// <summary>
		/// Equality rests only on TicketID and the validFrom and validUntil values; transaction,
		/// price, device and other options are ignored, and this ticket's three values must be
		/// non-null.
		/// </summary>
		public override bool Equals(object obj)
		{
			var tpt = obj as EvletroTicketingPurchasedTicket;
			if ((obj == null) || (tpt == null)) return false;
			else return TicketID.Equals(tpt.TicketID) && ValidFrom.Equals(tpt.ValidFrom) && ValidUntil.Equals(tpt.ValidUntil);
		}

		/// <summary>
		/// Combines the same three values as Equals with fixed weights, so equal tickets get equal
		/// hashes; all three must be non-null.
		/// </summary>
		public override int GetHashCode() { return 97 + 97 * TicketID.GetHashCode() + 659 * ValidFrom.GetHashCode() + 701 * ValidUntil.GetHashCode(); }

		/// <summary>
		/// aboId and efaId are written only when non-null, while every other field is written even
		/// when null; custom options become an array of key/value objects named by each option's
		/// Name, the shape FromJson reads.
		/// </summary>
		public virtual JObject ToJSON()
		{
			JObject obj = new JObject();
			obj.Add("transactionID", TransactionID);
			obj.Add("transactionTime", TransactionTime);
			obj.Add("deviceID", DeviceID);
			obj.Add("ticketName", TicketName);
			obj.Add("ticketID", TicketID);
			if (AboId != null)
			{
				obj.Add("aboId", AboId);
			}
			obj.Add("sku", SKU);
			if (EfaId != null)
			{
				obj.Add("efaId", EfaId);
			}
			obj.Add("provider", Provider);
			obj.Add("price", Price);
			JArray customOptionsArray = new JArray();
			foreach (KeyValuePair<EvletroTicketingCustomOption, string> pair in _customOptions)
			{
				JObject option = new JObject();
				option.Add("key", pair.Key.Name);
				option.Add("value", pair.Value);
				customOptionsArray.Add(option);
			}
			obj.Add("custom_options", customOptionsArray);
			obj.Add("barcode", Barcode);
			obj.Add("description", Description);
			obj.Add("conditions", Conditions);
			obj.Add("userName", UserName);
			obj.Add("gender", Gender);
			obj.Add("birthdate", Birthdate);
			obj.Add("validityFormat", ValidityFormat);
			return obj;
		}

		/// <summary>
		/// Optional string fields are taken only when present and not a JSON null, else left null.
		/// </summary>
		public static EvletroTicketingPurchasedTicket FromJson(JObject jObject)
		{
			string transactionID = null;
			if ((jObject["transactionID"] != null) && jObject["transactionID"].Type != JTokenType.Null)
				transactionID = (string)jObject["transactionID"];
			string deviceId = null;
			if ((jObject["deviceID"] != null) && jObject["deviceID"].Type != JTokenType.Null)
				deviceId = (string)jObject["deviceID"];
			string efaId = null;
			if ((jObject["efaId"] != null) && jObject["efaId"].Type != JTokenType.Null)
				efaId = (string)jObject["efaId"];
			string ticketName = null;
			if ((jObject["ticketName"] != null) && jObject["ticketName"].Type != JTokenType.Null)
				ticketName = (string)jObject["ticketName"];
			// price stays -1 when the key is missing.
			float price = -1;
			if (jObject["price"] != null)
				price = (float)jObject["price"];
			string description = null;
			if ((jObject["description"] != null) && jObject["description"].Type != JTokenType.Null)
				description = (string)jObject["description"];
			string conditions = null;
			if ((jObject["conditions"] != null) && jObject["conditions"].Type != JTokenType.Null)
				conditions = (string)jObject["conditions"];
			string userName = null;
			if ((jObject["userName"] != null) && jObject["userName"].Type != JTokenType.Null)
				userName = (string)jObject["userName"];
			string gender = null;
			if ((jObject["gender"] != null) && jObject["gender"].Type != JTokenType.Null)
				gender = (string)jObject["gender"];
			string birthdate = null;
			if ((jObject["birthdate"] != null) && jObject["birthdate"].Type != JTokenType.Null)
				birthdate = (string)jObject["birthdate"];
			string validityFormat = null;
			if ((jObject["validityFormat"] != null) && jObject["validityFormat"].Type != JTokenType.Null)
				validityFormat = (string)jObject["validityFormat"];
			string aboId = null;
			if ((jObject["aboId"] != null) && jObject["aboId"].Type != JTokenType.Null)
				aboId = (string)jObject["aboId"];

			// Each key/value entry becomes a new custom option with the key as its name and fixed
			// remaining arguments, added via AddOrReplace; a missing or non-array custom_options
			// leaves the dictionary empty.
			Dictionary<EvletroTicketingCustomOption, string> customOptions = new Dictionary<EvletroTicketingCustomOption, string>();
			if ((jObject["custom_options"] != null) && (jObject["custom_options"].Type == JTokenType.Array))
			{
				foreach (JObject custom_option in (JArray)jObject["custom_options"])
				{
					EvletroTicketingCustomOption customOption = new EvletroTicketingCustomOption((string)custom_option["key"], "default", new List<string>(1), false, false);
					customOptions.AddOrReplace(customOption, (string)(custom_option["value"]));
				}
			}

			// transactionTime, ticketID, sku, provider and barcode are read by direct casts
			// without the presence checks used above, so the input is expected to carry them.
			return new EvletroTicketingPurchasedTicket(transactionID, (long)jObject["transactionTime"], (string)jObject["ticketID"], ticketName, (string)jObject["sku"], efaId, (string)jObject["provider"], price, customOptions, (string)jObject["barcode"], description, conditions, deviceId, userName, gender, birthdate, validityFormat, aboId);
		}

		/// <summary>
		/// Returns the indented JSON text of ToJSON, so a ticket's string form can be fed back
		/// through JObject.Parse and FromJson.
		/// </summary>
		public override string ToString()
		{
			return (ToJSON()).ToString();
		}
	}
}
