/*
 * Sends one generic call to the shop and keeps its JSON answer. StartRequest picks POST when a
 * body was given and GET otherwise, adding a bearer header when a token is set, and GenerateUrl
 * builds the path and query from the app's ticketing config. HandleResponse parses the body and
 * treats a small object with a message as a refusal. It then raises OnRequestFailed or
 * OnRequestFinished. CreateEvletroTicketingError maps the failure to an error type tagged with the
 * process the caller passed in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    /// <summary>
    /// One call of the shop's REST interface that needs no parser of its own: GET (with query
    /// values) or POST (with a JSON body) to "{base}/rest/{system}/{version}/{path}", with the
    /// user's token when given. Answer holds the parsed JSON answer (null for an empty one).
    /// </summary>
    public class EvletroTicketingOperationRequest : AbstractEvletroTicketingRequest
    {
        private readonly string _path;
        private readonly string _token;
        private readonly JToken _body;
        private readonly Dictionary<string, string> _query;
        /// <summary>
        /// Copied into the ProcessType of every error this request creates.
        /// </summary>
        private readonly EvletroTicketingError.Process _process;

        public JToken Answer { get; private set; }

        protected override string LogTag => "EvletroTicketingOperationRequest(" + _path + ")";

        /// <summary>
        /// path is relative to the API root, e.g. "evletro/cancelsubscription"; without a body the
        /// call is a GET.
        /// </summary>
        public EvletroTicketingOperationRequest(string path, string token, EvletroTicketingError.Process process, JToken body = null, Dictionary<string, string> query = null)
        {
            _path = path;
            _token = token;
            _process = process;
            _body = body;
            _query = query;
        }

        protected override string GenerateUrl()
        {
            var config = AppConfig.Instance.EvletroTicketingConfig;
            string url = config.EvletroTicketing_BaseUrl + "/rest/" + config.EvletroTicketing_VU_System + "/" + config.EvletroTicketing_API_Version + "/" + _path;
            if (_query != null && _query.Count > 0)
            {
                // Keys and values are escaped and a null value is sent as empty: {"id": "a b",
                // "x": null} gives "?id=a%20b&x=".
                url += "?" + string.Join("&", _query.Select(pair => Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value ?? "")));
            }
            return url;
        }

        public override void StartRequest()
        {
            Dictionary<string, string> headers = new Dictionary<string, string>();
            if (_token != null)
            {
                // The headers dictionary is always passed, and stays empty when there is no token.
                headers[AuthorizationHeader] = "Bearer " + _token;
            }
            if (_body != null)
            {
                // The body is sent as compact JSON without indentation.
                RequestPost(headers, _body.ToString(Newtonsoft.Json.Formatting.None), "application/json");
            }
            else
            {
                RequestGet(headers);
            }
        }

        public override EvletroTicketingError CreateEvletroTicketingError()
        {
            EvletroTicketingError error = base.CreateEvletroTicketingError();
            // Only an Unknown error is refined, so Authorization and NoNetwork from the base stay
            // as they are, and the shop's message is carried into the replacement.
            if (error.ErrorType == EvletroTicketingError.ErrorTypes.Unknown)
            {
                if (EvletroHttpStatusCode == EvletroHttpStatus.ParsingError)
                {
                    error = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Parser) { MessageOverride = error.MessageOverride };
                }
                else if (EvletroHttpStatusCode == EvletroHttpStatus.Http5xx)
                {
                    error = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.InternalServerError) { MessageOverride = error.MessageOverride };
                }
                else if (EvletroHttpStatusCode == EvletroHttpStatus.Timeout || EvletroHttpStatusCode == EvletroHttpStatus.Http4xx)
                {
                    error = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.ServerNotAvailable) { MessageOverride = error.MessageOverride };
                }
            }
            error.ProcessType = _process;
            return error;
        }

        protected override void HandleError()
        {
            // The base runs first, so the shop's code and message are kept before OnRequestFailed
            // fires.
            base.HandleError();
            RequestFailed();
        }

        /// <summary>
        /// An object with a "message" is the shop's way of refusing; it counts as a failure.
        /// </summary>
        protected override void HandleResponse()
        {
            base.HandleResponse();
            try
            {
                string text = GetResponseAsString();
                // A blank body is a success with Answer null, not a parse error.
                Answer = string.IsNullOrWhiteSpace(text) ? null : JToken.Parse(text);
            }
            catch (Exception e)
            {
                EvletroLogger.w(LogTag + " - " + e.Message, e);
                EvletroHttpStatusCode = EvletroHttpStatus.ParsingError;
                RequestFailed();
                return;
            }
            // Refusal test: an object holding a message key and at most two properties, such as
            // {"code": 7, "message": "x"}. A message with two more fields counts as a normal
            // answer. The key counts even when its value is JSON null.
            if (Answer is JObject refusal && refusal["message"] != null && refusal.Count <= 2)
            {
                EvletroTicketingErrorMessage = (string)refusal["message"];
                RequestFailed();
                return;
            }
            RequestFinished();
        }
    }
}
