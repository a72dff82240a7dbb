/*
 * Immutable customer account snapshot with addresses and payment state, plus helpers that read a
 * card expiry from the payment label and decide whether the account may buy tickets.
 * IsEligibleToPurchase calls GetCreditCardValidity, compares the card's last valid moment with the
 * ticketing manager's current timestamp, then applies the payment state and error code.
 */
using System;

using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
	public class EvletroTicketingUserData
	{
		/// <summary>
		/// Compared with LogPayState by case-sensitive ordinal Equals.
		/// </summary>
		public static readonly string LOGPAYSTATE_ACTIVE = "ACTIVE";
		public static readonly int LOGPAYERROR_NOID_CHILDACCOUNT = 53;

		public string CustomerId { get { return this._customerId; } }
		public string LogpayId { get { return this._logpayId; } }
		public string Firstname { get { return this._firstname; } }
		public string Lastname { get { return this._lastname; } }
		public string Gender { get { return this._gender; } }
		public string Telephone { get { return this._telephone; } }
		public string AssignedTicketId { get { return this._assignedTicketId; } }
		public string LicensePlateNumber { get { return this._licensePlateNumber; } }
		public EvletroTicketingUserDataAddress[] Addresses { get { return this._addresses; } }
		public string LogPayState { get { return this._logPayState; } }
		public string PaymentMethod { get { return this._paymentMethod; } }
		public string PaymentLabel { get { return this._paymentLabel; } }
		public string LogPayStateTime { get { return this._logPayStateTime; } }
		public int LogPayErrorCode { get { return this._logPayErrorCode; } }

		private readonly string _customerId;
		private readonly string _logpayId;
		private readonly string _firstname;
		private readonly string _lastname;
		private readonly string _gender;
		private readonly string _telephone;
		private readonly string _licensePlateNumber;
		private readonly string _assignedTicketId;
		private readonly EvletroTicketingUserDataAddress[] _addresses;
		private readonly string _logPayState;
		private readonly string _paymentMethod;
		private readonly string _paymentLabel;
		private readonly string _logPayStateTime;
		private readonly int _logPayErrorCode;

		public EvletroTicketingUserData(string customerId, string logpayId, string firstname, string lastname, string gender, string telephone,
			EvletroTicketingUserDataAddress[] addresses, string licensePlateNumber, string assignedTicketId,
			string logPayState, string paymentMethod, string paymentLabel, string logPayStateTime, int logPayErrorCode)
		{
			this._customerId = customerId;
			this._logpayId = logpayId;
			this._firstname = firstname;
			this._lastname = lastname;
			this._gender = gender;
			this._telephone = telephone;
			this._assignedTicketId = assignedTicketId;
			this._licensePlateNumber = licensePlateNumber;
			this._addresses = addresses;
			this._logPayState = logPayState;
			this._paymentMethod = paymentMethod;
			this._paymentLabel = paymentLabel;
			this._logPayStateTime = logPayStateTime;
			this._logPayErrorCode = logPayErrorCode;
		}

		/// <summary>
		/// Only for payment method POSTCC in any case: the label's third slash-separated part,
		/// trimmed, holds year then month, so a part 203007 gives 07/2030. Returns null for other
		/// methods or fewer than three parts; a null label or a part shorter than four characters
		/// throws.
		/// </summary>
		public string GetCreditCardValidityString()
		{
			if ("POSTCC".Equals(PaymentMethod, StringComparison.OrdinalIgnoreCase))
			{
				string[] splittedPaymentLabel = PaymentLabel.Split('/');
				if (splittedPaymentLabel.Length > 2)
				{
					string part = splittedPaymentLabel[2].Trim();
					string year = part.Substring(0, 4);
					string terminal = part.Substring(4);
					return terminal + "/" + year;
				}
			}
			return null;
		}

		/// <summary>
		/// Parses the same label part into a tuple of (month, year), e.g. 203007 gives (7, 2030);
		/// parse or substring failures are logged and give null, as do non-POSTCC methods and short
		/// labels.
		/// </summary>
		public Tuple<int, int> GetCreditCardValidity()
		{

			if ("POSTCC".Equals(PaymentMethod, StringComparison.OrdinalIgnoreCase))
			{
				try
				{
					string[] splittedPaymentLabel = PaymentLabel.Split('/');
					if (splittedPaymentLabel.Length > 2)
					{
						string part = splittedPaymentLabel[2].Trim();
						int year = int.Parse(part.Substring(0, 4));
						return new Tuple<int, int>(int.Parse(part.Substring(4)), year);
					}
				}
				catch (Exception exc)
				{
					EvletroLogger.e(exc);
				}
			}

			return null;
		}

		/// <summary>
		/// The card check only runs when purchase is not credit-only and the method is POSTCC: an
		/// expiry month moved by GetLastDayOfMonth and SetTimeOfDay(23, 59, 59) that lies before
		/// NowTimeStamp() clears ret. Any positive error code then decides alone: 53 returns true
		/// even with an expired card, others false. With no positive error code, the result needs
		/// ret and the state ACTIVE.
		/// </summary>
		public bool IsEligibleToPurchase(bool isPurchaseOnlyUseCredit)
		{
			bool ret = true;
			if (!isPurchaseOnlyUseCredit)
			{
				if ("POSTCC".Equals(PaymentMethod, StringComparison.OrdinalIgnoreCase))
				{
					Tuple<int, int> ccDate = GetCreditCardValidity();
					if (ccDate != null)
					{
						DateTime dt = new DateTime(ccDate.Item2, ccDate.Item1, 1);
						dt = dt.GetLastDayOfMonth();
						dt = dt.SetTimeOfDay(23, 59, 59);
						if (EvletroTicketingManager.NowTimeStamp() > (dt.Ticks / 10000))
						{
							ret = false;
						}
					}
				}
			}

			if (LogPayErrorCode > 0)
			{
				if (LogPayErrorCode == LOGPAYERROR_NOID_CHILDACCOUNT) return true;
			}
			else
			{
				return ret && LOGPAYSTATE_ACTIVE.Equals(LogPayState);
			}

			return false;
		}
	}
}
