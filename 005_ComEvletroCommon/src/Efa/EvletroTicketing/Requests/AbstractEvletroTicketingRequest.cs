/*
 * Wraps HTTPS calls to the ticket shop. Subclasses build the URL and implement StartRequest, which
 * goes through RequestGet, RequestPost or RequestHead into one shared start routine that sets
 * method, headers, body and content type on the base request. When the base request reports an
 * error, HandleError first keeps the shop's error code and message from the answer body and then
 * passes on to the base handling. Subclasses raise OnRequestFailed or OnRequestFinished through
 * RequestFailed and RequestFinished. CreateEvletroTicketingError turns the HTTP status and the
 * kept message into an error for display, and ReadDateHeader stores the offset between the shop's
 * clock and the device's.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    /// <summary>
    /// Base of the ticket shop requests: sends GET, POST or HEAD with the given headers and tells
    /// its subscribers when it finished or failed. A failed answer may carry
    /// {"code": n, "message": "..."}, kept in EvletroTicketingErrorCode and -Message.
    /// </summary>
    public abstract class AbstractEvletroTicketingRequest : HttpsRequest
    {
        /// <summary>
        /// Header name that subclasses use when they send the user's token.
        /// </summary>
        public static string AuthorizationHeader = "Authorization";

        /// <summary>
        /// Raised only through RequestFailed, which subclasses call from their own error and
        /// response handlers.
        /// </summary>
        public event EventHandler OnRequestFailed;

        public event EventHandler OnRequestFinished;

        public string EvletroTicketingErrorMessage { get; set; }

        /// <summary>
        /// Stays 0 unless an error answer carried a code that parses as an int.
        /// </summary>
        public int EvletroTicketingErrorCode { get; set; }

        protected virtual string LogTag => "AbstractEvletroTicketingRequest";

        public abstract void StartRequest();

        /// <summary>
        /// The error to show for the failed request.
        /// </summary>
        public virtual EvletroTicketingError CreateEvletroTicketingError()
        {
            // Starts as Unknown. A 401 status is checked before the no-network status, so it wins
            // when both apply, and subclasses may refine an Unknown result further.
            EvletroTicketingError error = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown);
            if (HttpStatusCode == 401)
            {
                error = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Authorization);
            }
            else if (EvletroHttpStatusCode == EvletroHttpStatus.NoNetworkAvailable)
            {
                error = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.NoNetwork);
            }
            // A message from the shop's error answer replaces the default text of whichever type
            // was chosen above.
            if (!string.IsNullOrEmpty(EvletroTicketingErrorMessage))
            {
                error.MessageOverride = EvletroTicketingErrorMessage;
            }
            return error;
        }

        protected void RequestGet(Dictionary<string, string> headers)
        {
            StartWith(RequestMethods.GET, headers, null, null);
        }

        protected void RequestPost(Dictionary<string, string> headers, string body, string contentType)
        {
            StartWith(RequestMethods.POST, headers, body, contentType);
        }

        protected void RequestHead(Dictionary<string, string> headers)
        {
            StartWith(RequestMethods.HEAD, headers, null, null);
        }

        private void StartWith(RequestMethods method, Dictionary<string, string> headers, string body, string contentType)
        {
            // The same object can be started again; a call still running is aborted first, so only
            // the new call goes on.
            if (IsActive)
            {
                Abort();
            }
            RequestMethod = method;
            RequestHeaders = headers;
            PostData = body;
            ContentType = contentType;
            IsNoCache = true;
            Request();
        }

        /// <summary>
        /// Takes the server's clock from the Date header, so ticket times follow the shop's clock.
        /// </summary>
        protected void ReadDateHeader()
        {
            IEnumerable<string> values = GetResponseHeader("Date");
            string value = values?.FirstOrDefault();
            // Only the first Date value counts, and a missing or unparsable header leaves the
            // earlier difference in place.
            if (value != null && DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out DateTimeOffset serverTime))
            {
                // Stored as server time minus device time in milliseconds: a server at 12:00:05
                // UTC and a device at 12:00:00 UTC give 5000.
                EvletroTicketingManager.ServerTimeDifference = (long)(serverTime.UtcDateTime - DateTime.UtcNow).TotalMilliseconds;
            }
        }

        /// <summary>
        /// Keeps code and message of an error answer before the failure is handled.
        /// </summary>
        protected override void HandleError()
        {
            try
            {
                // The body is read only when a readable stream is there. A non-JSON body throws in
                // Parse and is only logged, so base.HandleError still runs.
                if (InputStream != null && InputStream.CanRead)
                {
                    JToken answer = JToken.Parse(GetResponseAsString());
                    if (answer is JObject error)
                    {
                        // A JSON null message leaves the property unchanged.
                        if (error["message"] != null && error["message"].Type != JTokenType.Null)
                        {
                            EvletroTicketingErrorMessage = (string)error["message"];
                        }
                        // The code is read through its text, so both 3 and "3" give 3, while text
                        // such as "x" keeps the old value.
                        if (error["code"] != null && int.TryParse(error["code"].ToString(), out int code))
                        {
                            EvletroTicketingErrorCode = code;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                EvletroLogger.d(LogTag + " - no error details: " + e.Message);
            }
            base.HandleError();
        }

        protected void RequestFinished()
        {
            OnRequestFinished?.Invoke(this, EventArgs.Empty);
        }

        protected void RequestFailed()
        {
            OnRequestFailed?.Invoke(this, EventArgs.Empty);
        }
    }
}
