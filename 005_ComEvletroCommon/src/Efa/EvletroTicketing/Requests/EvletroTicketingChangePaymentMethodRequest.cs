/*
 * Asks the ticketing server for a payment URL with a bearer-token GET and turns the outcome into a
 * finished or failed request. StartRequest sends the token in the Authorization header to the URL
 * that GenerateUrl builds from AppConfig. HandleResponse parses the body. A JSON array fills
 * LogPayURL and finishes. An object only copies its "message" into EvletroTicketingErrorMessage
 * and fails. Any exception marks ParsingError. CreateEvletroTicketingError later maps the status
 * that the request ended with to an error tagged ChangePaymentMethod.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    public class EvletroTicketingChangePaymentMethodRequest : AbstractEvletroTicketingRequest
    {
        /// <summary>
        /// Bearer credential that StartRequest sends; it is fixed for the life of the instance.
        /// </summary>
        private readonly string _token;
        protected override string LogTag => "EvletroTicketingChangePaymentMethodRequest";

        /// <summary>
        /// Set only from an array response. With several elements the last one wins, so ["a","b"]
        /// leaves "b". An empty array still finishes the request and leaves the previous value,
        /// which is null on a fresh instance.
        /// </summary>
        public string LogPayURL { get; private set; }

        public EvletroTicketingChangePaymentMethodRequest(string token)
        {
            _token = token;
        }

        /// <summary>
        /// The checks run in order, so a 401 wins over any transport state. InternalClientError,
        /// and any state not listed, keeps Unknown. Every branch ends with ProcessType
        /// ChangePaymentMethod.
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
                
                // Only in the Timeout/Http4xx branch does ticketing error code 51 swap the message
                // for the localized "EvletroTicketing_Error_AccountProblem" text. The same code
                // under any other state keeps the default message.
                if (EvletroTicketingErrorCode == 51)
                {
                    evletroTicketingError.MessageOverride = I18n.I18n.Get("EvletroTicketing_Error_AccountProblem", null);
                }
            }
            else if (EvletroHttpStatusCode == EvletroHttpStatus.Http5xx)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.InternalServerError);
            }

            evletroTicketingError.ProcessType = EvletroTicketingError.Process.ChangePaymentMethod;

            return evletroTicketingError;
        }

        /// <summary>
        /// With base "B", system "S" and version "V" this yields
        /// "B/rest/S/V/evletro/changepaymentdata".
        /// </summary>
        protected override string GenerateUrl()
        {
            return AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl +
                   "/rest/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_VU_System +
                   "/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_API_Version +
                   "/evletro/changepaymentdata";
        }

        public override void StartRequest()
        {
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            requestHeaders.AddOrReplace(AuthorizationHeader, "Bearer " + _token);

            RequestGet(requestHeaders);
        }

        protected override void HandleError()
        {
            base.HandleError();

            // Every transport error fails here; there is no status that counts as success.
            RequestFailed();
        }

        protected override void HandleResponse()
        {
            base.HandleResponse();

            try
            {
                string responseString = GetResponseAsString();
                EvletroLogger.d(LogTag + " - " + "HttpStatusCode: " + HttpStatusCode + " Response: " + responseString);

                // Throws on an empty or malformed body, which lands in the catch and becomes a
                // Parser error.
                JToken result = JToken.Parse(responseString);

                if (result.Type == JTokenType.Array)
                {
                    JArray jArray = (JArray)result;

                    // Each element is cast to string. A nested object or array element throws, and
                    // the request ends as a Parser error.
                    foreach (JToken token in jArray)
                    {
                        LogPayURL = (string)token;
                    }

                    RequestFinished();

                    return;
                }
                else
                {
                    // A top-level string or number makes this cast throw, so it too ends as a
                    // Parser error.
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
                // Marking a parsing error here makes CreateEvletroTicketingError report Parser
                // instead of the transport state.
                EvletroHttpStatusCode = EvletroHttpStatus.ParsingError;
            }

            // Reached after an object response, whether or not it had a message, and after any
            // exception. The status set by the base class stays in place unless the catch replaced
            // it.
            RequestFailed();
        }
    }
}
