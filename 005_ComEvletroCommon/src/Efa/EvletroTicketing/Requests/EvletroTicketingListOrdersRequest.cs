/*
 * Fetches the signed-in user's purchased ticket orders from the ticketing REST service and turns
 * each JSON array entry into a purchased ticket appended to Orders. StartRequest sends a GET with
 * a bearer token header to the URL from GenerateUrl, and the HandleResponse and HandleError
 * overrides finish the request flow. A JSON array body ends in RequestFinished. Any other body, or
 * any exception while parsing, ends in RequestFailed, and CreateEvletroTicketingError turns the
 * recorded status into a typed error tagged with the ListOrders process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    public class EvletroTicketingListOrdersRequest : AbstractEvletroTicketingRequest
    {

        protected override string LogTag
        {
            get { return "EvletroTicketingListOrdersRequest";}
        }

        private string _token;
        /// <summary>
        /// Starts at the configured default; the constructor overrides it only with a positive
        /// value, so new(token, 0) keeps the config value and new(token, 20) yields "?limit=20".
        /// </summary>
        private int _limit = AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_ListOrders_Limit;
        /// <summary>
        /// Filled only by HandleResponse and exposed as the same instance through Orders. Nothing
        /// in this class clears it, so entries parsed before an exception stay in the list.
        /// </summary>
        private readonly List<EvletroTicketingPurchasedTicket> _orders = new List<EvletroTicketingPurchasedTicket>();
        public List<EvletroTicketingPurchasedTicket> Orders
        {
            get { return _orders;}
        }
        
        public EvletroTicketingListOrdersRequest(string token, int limit)
        {
            _token = token;

            if (limit > 0)
            {
                _limit = limit;
            }
        }

        public override EvletroTicketingError CreateEvletroTicketingError()
        {
            // Starts as Unknown, so InternalClientError and any status not matched below are
            // reported as Unknown.
            EvletroTicketingError evletroTicketingError = new EvletroTicketingError(EvletroTicketingError.ErrorTypes.Unknown);

            // The 401 check comes first, so an authorization failure wins even when HandleResponse
            // later marked the status as ParsingError.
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

            // Every path tags the error with the ListOrders process.
            evletroTicketingError.ProcessType = EvletroTicketingError.Process.ListOrders;
            return evletroTicketingError;
        }

        protected override string GenerateUrl()
        {
            // Builds BaseUrl + "/rest/" + VU_System + "/" + API_Version + "/evletro/listorders",
            // for example Base/rest/Sys/V1/evletro/listorders?limit=20.
            string httpUrl = AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl + "/rest/"
                            + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_VU_System + "/"
                            + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_API_Version + "/evletro/listorders";

            // If both the config default and the constructor argument are not positive, no limit
            // query is sent.
            if (_limit > 0)
            {
                httpUrl = httpUrl + "?limit=" + _limit;

            }
            return httpUrl;
        }

        public override void StartRequest()
        {
            Dictionary<String, String> headers = new Dictionary<string, string>();
            // The token is sent as "Bearer <token>" under the base class's authorization header
            // name.
            headers.AddOrReplace(AuthorizationHeader, "Bearer " + _token);
            RequestGet(headers);
        }

        protected override void HandleError()
        {
            base.HandleError();
            // Every transport-level error ends the request as failed.
            RequestFailed();
        }

        protected override void HandleResponse()
        {
            // The base handler runs before parsing begins.
            base.HandleResponse();
            try
            {

                string responseAsString = GetResponseAsString();
                EvletroLogger.d(LogTag + " - HttpStatusCode: " + HttpStatusCode.ToString() + " Response: " + responseAsString);
                
                // Invalid JSON throws here and is handled by the catch below as a parsing error.
                var token = JToken.Parse(responseAsString);
                if (token.Type == JTokenType.Array)
                {
                    // Each element is cast to JObject, so a non-object element throws and aborts
                    // the remaining entries.
                    foreach (JObject container in (JArray)token)
                    {
                        String id = (String) container["id"];
                        
                        // The creation time must match the ticketing system's exact format and is
                        // read as UTC. For example, a value at 00:00:00 UTC on the Unix epoch
                        // gives 0 ms. A missing or mismatched value throws.
                        long createdat = DateTimeOffset.ParseExact((String) container["createdat"], EvletroTicketingManager.GetTicketingSystemDateTimeFormat(), null, DateTimeStyles.AssumeUniversal).ToUnixTimeMilliseconds();

                        JArray products = (JArray) container["products"];
                        // Only the first product of an order is used, and orders with an empty
                        // products array are skipped without logging. A missing products field
                        // throws.
                        if(products.Count > 0)
                        {
                            JObject product = (JObject) products[0];
                            String name = (String) product["name"];

                            // Optional text fields default to an empty string. efaId and
                            // device_id, checked below, stay null when they are absent or JSON
                            // null.
                            String description = "";
                            if (product["description"] != null)
                            {
                                description = (String) product["description"];
                            }

                            String conditions = "";
                            if (product["tariffconditions"] != null)
                            {
                                conditions = (String) product["tariffconditions"];
                            }

                            String dateFormat = "";
                            if (product["validitydateformat"] != null)
                            {
                                dateFormat = (String) product["validitydateformat"];
                            }

                            String sku = (String) product["sku"];
                            String efaId = null;
                            if (product["efaId"] != null && product["efaId"].Type != JTokenType.Null)
                            {
                                efaId = (String) product["efaId"];
                            }

                            String provider = (String) product["provider"];

                            // Only a decimal point is allowed, with the invariant culture. "2.50"
                            // parses to 2.5, but "-1" or "1,000.00" throws and aborts the list.
                            float price = float.Parse((String)product["price"], NumberStyles.AllowDecimalPoint,
                                CultureInfo.InvariantCulture);

                            String deviceId = null;
                            if(product["device_id"] != null && product["device_id"].Type != JTokenType.Null)
                            {
                                deviceId = (String) product["device_id"];
                            }
                            String ticketId = null;
                            String validUntil = null;

                            JArray additionalData = (JArray) product["additionalData"];
                                  
                            Dictionary<EvletroTicketingCustomOption, String> customOptions = new Dictionary<EvletroTicketingCustomOption, String>();
                            // An order is added only when additionalData has at least one entry;
                            // otherwise it is logged and skipped.
                            if (additionalData != null && additionalData.Count > 0 )
                            {
                                foreach(JObject metaTag in additionalData)
                                {
                                    // Labels are compared case-insensitively. "ticketId" fills
                                    // ticketId, "aboId" fills validUntil, and any other label
                                    // becomes a custom option named after the label with the
                                    // "default" value and an empty choice list.
                                    if ("ticketId".Equals((String)metaTag["label"], StringComparison.OrdinalIgnoreCase)) {
                                        ticketId = (String)metaTag["value"];
                                    } else if ("aboId".Equals((String)metaTag["label"], StringComparison.OrdinalIgnoreCase)) {
                                        validUntil = (String)metaTag["value"];
                                    } else {
                                        EvletroTicketingCustomOption evletroCustom = new EvletroTicketingCustomOption((String)metaTag["label"], "default", new List<String>(1),false,false);
                                        customOptions.AddOrReplace(evletroCustom, (String)metaTag["value"]);
                                    }
                                }

                                EvletroTicketingPurchasedTicket evletroPurchaseTicket = new EvletroTicketingPurchasedTicket(id, createdat, ticketId, name, sku, efaId, provider, price, customOptions, null, description, conditions, deviceId, dateFormat, validUntil);
                                _orders.Add(evletroPurchaseTicket);

                            } else {
                                EvletroLogger.w("Invalid List Orders item. No additionaldata available: " + name + " " + (String)container["createdat"]);
                            }          
                        } 

                    }
                    // Returns here so that a successful array parse never reaches RequestFailed.
                    RequestFinished();
                    return;
                } else {
                    // Parse errors
                    JObject result = (JObject) token;
                    if (result["message"] != null && result["message"].Type != JTokenType.Null)
                    {
                        // Only a non-null message is stored; the request still fails below.
                        EvletroTicketingErrorMessage = (String) result["message"];
                    }
                }


            } catch (Exception e)
            {
                EvletroLogger.w(LogTag + " - " + e.Message, e);
                // Marking the status as ParsingError makes CreateEvletroTicketingError report a
                // Parser error unless the HTTP status was 401.
                EvletroHttpStatusCode = EvletroHttpStatus.ParsingError;

            }

            // Reached for non-array bodies and for any exception during parsing.
            RequestFailed();
        }
    }

}
