/*
 * Fetches the user's profile with a bearer-token GET. RequestLogpayData controls whether
 * GenerateUrl adds ?noLogpay=1. HandleResponse expects an array of user objects. For each object
 * it reads every optional string field, treating a missing key or JSON null as null. It copies
 * each address into an array, reads the "logpay" block and builds one EvletroTicketingUserData
 * into UserData. An object response only keeps its "message" and fails. Exceptions mark
 * ParsingError, and CreateEvletroTicketingError maps the final state.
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
    public class EvletroTicketingGetUserDataRequest : AbstractEvletroTicketingRequest
    {
        private readonly string _token;
        protected override string LogTag => "EvletroTicketingGetUserDataRequest";

        /// <summary>
        /// Overwritten for each array element, so the last user wins. An empty array finishes with
        /// UserData unchanged, which is null on a fresh instance.
        /// </summary>
        public EvletroTicketingUserData UserData { get; private set; }
        /// <summary>
        /// GenerateUrl reads this, so set it before StartRequest. The default false adds
        /// ?noLogpay=1.
        /// </summary>
        public bool RequestLogpayData { get; set; }

        public EvletroTicketingGetUserDataRequest(string token)
        {
            this._token = token;
        }

        /// <summary>
        /// A 401 is checked first. InternalClientError and unlisted states keep Unknown. The
        /// process is tagged ListProducts.
        /// </summary>
        public override EvletroTicketingError CreateEvletroTicketingError()
        {
            var evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown);

            if (this.HttpStatusCode == 401)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Authorization);
            }
            else if (EvletroHttpStatusCode == EvletroHttpStatus.ParsingError)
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
            else if (this.EvletroHttpStatusCode == EvletroHttpStatus.Timeout || this.EvletroHttpStatusCode == EvletroHttpStatus.Http4xx)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.ServerNotAvailable);
            }
            else if (this.EvletroHttpStatusCode == EvletroHttpStatus.Http5xx)
            {
                evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.InternalServerError);
            }

            evletroTicketingError.ProcessType = EvletroTicketingError.Process.ListProducts;
            return evletroTicketingError;
        }

        protected override string GenerateUrl()
        {
            var result = AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl +
                   "/rest/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_VU_System +
                   "/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_API_Version +
                   "/evletro/getuserdata";

            if (!RequestLogpayData)
            {
                // With base "B", system "S" and version "V" the URL becomes
                // "B/rest/S/V/evletro/getuserdata?noLogpay=1".
                result += "?noLogpay=1";
            }

            return result;
        }

        public override void StartRequest()
        {
            Dictionary<string, string> requestHeaders = new Dictionary<string, string>();
            // Naming the header through EvletroTicketingCreateOrderRequest resolves to the same
            // AuthorizationHeader inherited from AbstractEvletroTicketingRequest.
            requestHeaders.AddOrReplace(EvletroTicketingCreateOrderRequest.AuthorizationHeader, "Bearer " + this._token);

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
                string responseString = this.GetResponseAsString();
                EvletroLogger.d(this.LogTag + " - " + "HttpStatusCode: " + this.HttpStatusCode + " Response: " + responseString);

                // Throws on an empty or malformed body, which becomes a Parser error.
                JToken result = JToken.Parse(responseString);

                if (result.Type == JTokenType.Array)
                {
                    JArray results = (JArray)result;

                    // Each element must be an object; any other element throws into the Parser
                    // error.
                    foreach (JObject jsonResult in results)
                    {
                        string customerId = null;
                        // Every field follows this pattern. The indexer gives null for a missing
                        // key and the Type check skips JSON null. The string cast turns a number
                        // into text but throws on an object or array.
                        if (jsonResult["customerId"] != null
                            && jsonResult["customerId"].Type != JTokenType.Null)
                        {
                            customerId = (string)jsonResult["customerId"];
                        }

                        string logPayId = null;
                        if (jsonResult["logpayId"] != null
                            && jsonResult["logpayId"].Type != JTokenType.Null)
                        {
                            logPayId = (string)jsonResult["logpayId"];
                        }

                        string firstname = null;
                        if (jsonResult["firstname"] != null
                            && jsonResult["firstname"].Type != JTokenType.Null)
                        {
                            firstname = (string)jsonResult["firstname"];
                        }

                        string lastname = null;
                        if (jsonResult["lastname"] != null
                            && jsonResult["lastname"].Type != JTokenType.Null)
                        {
                            lastname = (string)jsonResult["lastname"];
                        }

                        string gender = null;
                        if (jsonResult["gender"] != null
                            && jsonResult["gender"].Type != JTokenType.Null)
                        {
                            gender = (string)jsonResult["gender"];
                        }

                        string telephone = null;
                        if (jsonResult["telephone"] != null
                            && jsonResult["telephone"].Type != JTokenType.Null)
                        {
                            telephone = (string)jsonResult["telephone"];
                        }

                        string licensePlate = null;
                        if (jsonResult["licensePlate"] != null
                            && jsonResult["licensePlate"].Type != JTokenType.Null)
                        {
                            licensePlate = (string)jsonResult["licensePlate"];
                        }

                        string assignedTicketId = null;
                        if (jsonResult["assignedTicketId"] != null
                            && jsonResult["assignedTicketId"].Type != JTokenType.Null)
                        {
                            assignedTicketId = (string)jsonResult["assignedTicketId"];
                        }

                        EvletroTicketingUserDataAddress[] addresses = null;
                        // Like the other fields a JSON null leaves addresses null; a non-array
                        // "addresses" makes the cast yield null, and Count then throws into the
                        // parser error.
                        if (jsonResult["addresses"] != null
                            && jsonResult["addresses"].Type != JTokenType.Null)
                        {
                            JArray jsonAddresses = jsonResult["addresses"] as JArray;
                            // Sized from Count, so each element fills one slot in order. An empty
                            // JSON array gives a zero-length array, not null.
                            addresses = new EvletroTicketingUserDataAddress[jsonAddresses.Count];

                            int addressIndex = 0;
                            // Each address must be an object; any other element throws into the
                            // Parser error.
                            foreach (JObject jsonAddress in jsonAddresses)
                            {
                                string addressFirstname = null;
                                if (jsonAddress["firstname"] != null
                                    && jsonAddress["firstname"].Type != JTokenType.Null)
                                {
                                    addressFirstname = (string)jsonAddress["firstname"];
                                }

                                string addressLastname = null;
                                if (jsonAddress["lastname"] != null
                                    && jsonAddress["lastname"].Type != JTokenType.Null)
                                {
                                    addressLastname = (string)jsonAddress["lastname"];
                                }

                                string street = null;
                                if (jsonAddress["street"] != null
                                    && jsonAddress["street"].Type != JTokenType.Null)
                                {
                                    street = (string)jsonAddress["street"];
                                }

                                string city = null;
                                if (jsonAddress["city"] != null
                                    && jsonAddress["city"].Type != JTokenType.Null)
                                {
                                    city = (string)jsonAddress["city"];
                                }

                                string company = null;
                                if (jsonAddress["company"] != null
                                    && jsonAddress["company"].Type != JTokenType.Null)
                                {
                                    company = (string)jsonAddress["company"];
                                }

                                var address = new EvletroTicketingUserDataAddress(addressFirstname, addressLastname, street, city, company);
                                addresses[addressIndex] = address;
                                addressIndex++;
                            }
                        }

                        string logpayState = null;
                        string logpayMethod = null;
                        string logpayLabel = null;
                        string logpayStateTime = null;
                        // Stays 0 when "code" is absent, as the strings stay null.
                        int logpayCode = 0;
                        if (jsonResult["logpay"] != null
                            && jsonResult["logpay"].Type != JTokenType.Null)
                        {
                            // If "logpay" is not an object this gives null, and the next indexer
                            // throws into the Parser error.
                            JObject jsonLogPayState = jsonResult["logpay"] as JObject;
                            // These checks test only for a missing key. A JSON null string becomes
                            // null, but a JSON null "code" makes the int cast throw.
                            if (jsonLogPayState["logpayState"] != null)
                            {
                                logpayState = (string)jsonLogPayState["logpayState"];
                            }
                            if (jsonLogPayState["paymentMethod"] != null)
                            {
                                logpayMethod = (string)jsonLogPayState["paymentMethod"];
                            }
                            if (jsonLogPayState["paymentLabel"] != null)
                            {
                                logpayLabel = (string)jsonLogPayState["paymentLabel"];
                            }
                            if (jsonLogPayState["logpayStateTime"] != null)
                            {
                                logpayStateTime = (string)jsonLogPayState["logpayStateTime"];
                            }
                            if (jsonLogPayState["code"] != null)
                            {
                                logpayCode = (int)jsonLogPayState["code"];
                            }
                        }

                        // Built once per element, replacing any earlier user from the same array.
                        UserData = new EvletroTicketingUserData(customerId, logPayId, firstname, lastname, gender, telephone, addresses, licensePlate, assignedTicketId, logpayState, logpayMethod, logpayLabel, logpayStateTime, logpayCode);
                    }

                    // Finishes for any array, including an empty one.
                    this.RequestFinished();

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
                EvletroLogger.w(this.LogTag + " - " + e.Message, e);
                EvletroHttpStatusCode = EvletroHttpStatus.ParsingError;
            }

            // Reached for an object response or after any exception.
            this.RequestFailed();
        }
    }
}
