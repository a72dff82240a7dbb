/*
 * Fetches the user's credit balances with a bearer-token GET. The array response is flattened into
 * the UserCredit dictionary as property name to integer. HandleResponse clears the dictionary
 * first and then fills it. It finishes only for an array. An object's "message" is kept as the
 * error text, and a parse failure marks ParsingError. CreateEvletroTicketingError tags every error
 * GetUserCredit.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    public class EvletroTicketingGetUserCreditRequest : AbstractEvletroTicketingRequest
    {
        private readonly string _token;

        /// <summary>
        /// Always returns the same dictionary instance, so a caller holding it sees it cleared and
        /// refilled by each response.
        /// </summary>
        public Dictionary<string, int> UserCredit
        {
            get
            {
                return _userCredit;
            }
        }

        protected override string LogTag => "EvletroTicketingGetUserCreditRequest";

		private readonly Dictionary<string, int> _userCredit = new Dictionary<string, int>();

        public EvletroTicketingGetUserCreditRequest(string token)
        {
            _token = token;
        }

        /// <summary>
        /// A 401 is checked first. InternalClientError and unlisted states keep Unknown. The
        /// process is tagged GetUserCredit.
        /// </summary>
        public override EvletroTicketingError CreateEvletroTicketingError()
        {
            var evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown);

            if (HttpStatusCode == 401)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Authorization);
            }
            else if (EvletroHttpStatusCode == EvletroHttpStatus.ParsingError)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Parser);
            }
            else if (EvletroHttpStatusCode == EvletroHttpStatus.NoNetworkAvailable)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.NoNetwork);
            }
            else if (EvletroHttpStatusCode == EvletroHttpStatus.InternalClientError)
            {
            }
            else if (EvletroHttpStatusCode == EvletroHttpStatus.Timeout || EvletroHttpStatusCode == EvletroHttpStatus.Http4xx)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.ServerNotAvailable);
            }
            else if (EvletroHttpStatusCode == EvletroHttpStatus.Http5xx)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.InternalServerError);
            }

            evletroTicketingError.ProcessType = EvletroTicketingError.Process.GetUserCredit;
            return evletroTicketingError;
        }

        protected override string GenerateUrl()
        {
            return AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl +
                   "/rest/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_VU_System +
                   "/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_API_Version +
                   "/evletro/getusercredit";
        }

        public override void StartRequest()
        {
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            requestHeaders.AddOrReplace(AuthorizationHeader, "Bearer " + _token);

            // The bearer header built above goes out with the GET.
            RequestGet(requestHeaders);
        }

        protected override void HandleError()
        {
            base.HandleError();

            RequestFailed();
        }

        protected override void HandleResponse()
        {
            base.HandleResponse();

            try
            {
                // Cleared before parsing. A failed or object response therefore leaves the
                // dictionary empty or partly filled, not holding old values.
                UserCredit.Clear();

                string responseString = GetResponseAsString();
                EvletroLogger.d(LogTag + " - " + "HttpStatusCode: " + HttpStatusCode + " Response: " + responseString);

                JToken result = JToken.Parse(responseString);

                if (result.Type == JTokenType.Array)
                {
                    JArray jArray = (JArray)result;

                    // Each element must be an object; any other element throws into the Parser
                    // error.
                    foreach (JObject jObject in jArray)
                    {
                        foreach (KeyValuePair<string, JToken> jsonPosstionValue in jObject)
                        {
                            // AddOrReplace makes a key repeated across objects keep its last
                            // value, so [{"a":2},{"a":5}] leaves a=5. A value that cannot convert
                            // to int throws into the Parser error.
                            UserCredit.AddOrReplace(jsonPosstionValue.Key, (int)jsonPosstionValue.Value);
                        }
                    }

                    RequestFinished();

                    return;
                }
                else
                {
                    // A top-level string or number makes this cast throw, ending as a Parser
                    // error.
                    JObject jObject = (JObject)result;

                    if (jObject["message"] != null
                        && jObject["message"].Type != JTokenType.Null)
                    {
                        EvletroTicketingErrorMessage = (string)jObject["message"];
                    }
                }
            }
            catch (System.Exception e)
            {
                EvletroLogger.w(LogTag + " - " + e.Message, e);
                EvletroHttpStatusCode = EvletroHttpStatus.ParsingError;
            }

            // Reached for an object response or after any exception.
            RequestFailed();
        }
    }
}
