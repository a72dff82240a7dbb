using System;
using System.Collections.Generic;
using System.Threading;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Efa.EvletroTicketing.Requests;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Efa.EvletroTicketing
{
    /// <summary>
    /// Access to the ticket shop for the views: the user's data and credits, read with the
    /// access token of the signed-in user, and the shop's date formats and clock.
    /// </summary>
    public partial class EvletroTicketingManager
    {
        private const string TOKEN_KEY = "EvletroTicketing_Token";

        /// <summary>
        /// Shop clock minus device clock in milliseconds, taken from the shop's Date header.
        /// </summary>
        public static long ServerTimeDifference { get; set; }

        private static EvletroTicketingUserData _userData;
        private static Dictionary<string, int> _userCredits;

        public event EventHandler<EvletroTicketingError> OnTicketingError;

        /// <summary>
        /// Format of date and time values exchanged with the shop (UTC).
        /// </summary>
        public static string GetTicketingSystemDateTimeFormat()
        {
            return "yyyy-MM-dd HH:mm:ss";
        }

        public static string GetTicketingSystemDateFormat()
        {
            return "yyyy-MM-dd";
        }

        /// <summary>
        /// The shop's "now" in its own time zone, in milliseconds since year one.
        /// </summary>
        public static long NowTimeStamp()
        {
            DateTime utc = DateTime.UtcNow.AddMilliseconds(ServerTimeDifference);
            TimeZoneInfo zone = AppConfig.Instance.EvletroTicketingConfig?.EvletroTicketing_SystemTimeZone ?? TimeZoneInfo.Local;
            return TimeZoneInfo.ConvertTimeFromUtc(utc, zone).Ticks / TimeSpan.TicksPerMillisecond;
        }

        /// <summary>
        /// Access token of the signed-in user; null when nobody is signed in.
        /// </summary>
        protected string Token
        {
            get { return ProfileManager.Instance.GetAppSetting(TOKEN_KEY, null) as string; }
        }

        /// <summary>
        /// The user's data; with reload (or when none is known) it is fetched from the shop first,
        /// with requestLogpayData including the payment state. Null when nobody is signed in or
        /// the shop fails.
        /// </summary>
        public EvletroTicketingUserData GetUserData(bool reload, bool requestLogpayData)
        {
            if ((reload || _userData == null) && Token != null)
            {
                EvletroTicketingGetUserDataRequest request = new EvletroTicketingGetUserDataRequest(Token) { RequestLogpayData = requestLogpayData };
                if (RunAndWait(request))
                {
                    _userData = request.UserData;
                }
            }
            return _userData;
        }

        /// <summary>
        /// The user's credits by kind, fetched from the shop; the last known ones when it fails.
        /// </summary>
        public Dictionary<string, int> GetUserCredits()
        {
            if (Token != null)
            {
                EvletroTicketingGetUserCreditRequest request = new EvletroTicketingGetUserCreditRequest(Token);
                if (RunAndWait(request))
                {
                    _userCredits = new Dictionary<string, int>(request.UserCredit);
                }
            }
            return _userCredits ?? new Dictionary<string, int>();
        }

        /// <summary>
        /// Runs the request and blocks until it is done; a failure is reported through
        /// OnTicketingError.
        /// </summary>
        protected bool RunAndWait(AbstractEvletroTicketingRequest request)
        {
            bool finished = false;
            using (ManualResetEventSlim done = new ManualResetEventSlim(false))
            {
                request.OnRequestFinished += (sender, e) => { finished = true; done.Set(); };
                request.OnRequestFailed += (sender, e) => done.Set();
                request.StartRequest();
                done.Wait(HttpRequest.CONNECTION_TIMEOUT * 2);
            }
            if (!finished)
            {
                OnTicketingError?.Invoke(this, request.CreateEvletroTicketingError());
            }
            return finished;
        }
    }
}
