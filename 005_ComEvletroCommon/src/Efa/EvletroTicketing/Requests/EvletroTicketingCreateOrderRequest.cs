/*
 * Posts an order with a bearer token and counts only status 0 or 200 as success. GetPostData
 * serializes Body compactly for StartRequest. HandleResponse then parses a non-blank body into
 * Answer and finishes, or fails for any other status or exception. CreateEvletroTicketingError
 * maps the final transport state and tags the error ListProducts.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Efa.EvletroTicketing.Database;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    /// <summary>
    /// Posts an order with a bearer token and judges success by status code. The body is Body
    /// (e.g. {"sku", "items": [...], "purchasedFrom"}); the answer is kept in Answer, e.g.
    /// {"id", "paid"} or, when the payment needs the user's confirmation (PSD2),
    /// {"pspUrl", "pspData"}.
    /// </summary>
    public class EvletroTicketingCreateOrderRequest : AbstractEvletroTicketingRequest
    {
        /// <summary>
        /// Bearer credential that StartRequest sends with the post.
        /// </summary>
        private readonly string _token;

        protected override string LogTag => "EvletroTicketingCreateOrderRequest";

        /// <summary>
        /// Must be set before StartRequest. A null Body posts an empty string.
        /// </summary>
        public JObject Body { get; set; }

        /// <summary>
        /// Assigned only on the success path, so a failed run leaves whatever an earlier run
        /// stored.
        /// </summary>
        public JToken Answer { get; private set; }

        public EvletroTicketingCreateOrderRequest(string token)
        {
            this._token = token;
        }

        /// <summary>
        /// A 401 is checked first. InternalClientError and any unlisted state keep Unknown.
        /// HandleResponse never sets ParsingError here, so a malformed success body is reported by
        /// its transport state and not as Parser.
        /// </summary>
        public override EvletroTicketingError CreateEvletroTicketingError()
        {
            EvletroTicketingError evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown);

            if (this.HttpStatusCode == 401)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Authorization);
            }
            else if (this.EvletroHttpStatusCode == EvletroHttpStatus.ParsingError)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Parser);
            }
            else if (this.EvletroHttpStatusCode == EvletroHttpStatus.NoNetworkAvailable)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.NoNetwork);
            }
            else if (this.EvletroHttpStatusCode == EvletroHttpStatus.InternalClientError)
            {
            }
            else
            {
                if (this.EvletroHttpStatusCode == EvletroHttpStatus.Timeout || this.EvletroHttpStatusCode == EvletroHttpStatus.Http4xx)
                {
                    evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.ServerNotAvailable);
                }
                else if (this.EvletroHttpStatusCode == EvletroHttpStatus.Http5xx)
                {
                    evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.InternalServerError);
                }
            }

            evletroTicketingError.ProcessType = EvletroTicketingError.Process.ListProducts;
            return evletroTicketingError;
        }

        /// <summary>
        /// The order as JSON; empty without a Body.
        /// </summary>
        private string GetPostData()
        {
            // Formatting.None gives one line, for example {"sku":"A","items":[1]}.
            return Body?.ToString(Newtonsoft.Json.Formatting.None) ?? "";
        }

        protected override string GenerateUrl()
        {
            return AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl + "/rest/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_VU_System + "/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_API_Version + "/evletro/createorder";
        }

        public override void StartRequest()
        {
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            requestHeaders.AddOrReplace(AbstractEvletroTicketingRequest.AuthorizationHeader, "Bearer " + _token);

            // The body goes out with content type application/json.
            RequestPost(requestHeaders, GetPostData(), "application/json");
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
                string responseString = this.GetResponseAsString();
                EvletroLogger.d(this.LogTag + " - " + "HttpStatusCode: " + this.HttpStatusCode + " Response: " + responseString);

                // 0 and 200 are the only accepted codes. Another 2xx such as 201 falls through to
                // RequestFailed.
                if (this.HttpStatusCode == 0 || this.HttpStatusCode == 200)
                {
                    // A blank body counts as success with a null Answer. An unparsable body
                    // throws, is logged and fails.
                    Answer = string.IsNullOrWhiteSpace(responseString) ? null : JToken.Parse(responseString);
                    RequestFinished();
                    return;
                }
            }
            catch (System.Exception e)
            {
                EvletroLogger.w(this.LogTag + " - " + e.Message, e);
            }

            RequestFailed();
        }
    }
}
