/*
 * Downloads tariff zones with an unauthenticated GET. It streams the JSON token by token from
 * InputStream instead of loading it whole. The first string token that starts with "descriptor"
 * starts a scan. That scan reads configurable_option from "labels" objects and turns each string
 * in "values" arrays into a TariffZoneDBItem in DescriptorValues. A 404 from HandleError counts as
 * finished. A parsing exception marks ParsingError and fails. CreateEvletroTicketingError maps the
 * resulting state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Com.Evletro.Common.Efa.EvletroTicketing.Database;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    public class EvletroTicketingGetTariffZonesRequest : AbstractEvletroTicketingRequest
    {
        protected override string LogTag => "EvletroTicketingGetTariffZonesRequest";
        /// <summary>
        /// Replaced by a new list at each HandleResponse. A 404 does not touch it, so on a fresh
        /// instance it stays null in that case.
        /// </summary>
        public List<TariffZoneDBItem> DescriptorValues { get; set; }
        public DataType Type { get; private set; }
        /// <summary>
        /// Taken from the "configurable_option" entry inside "labels". If it appears more than
        /// once, the last one wins.
        /// </summary>
        public string ConcernedConfigurableOptionName { get; private set; }

        public long TariffZonesLastModified { get; set; }

        public event EventHandler<DescriptorValueEventArgs> OnNewDescriptorValueParsed;

        public EvletroTicketingGetTariffZonesRequest()
        {
            
        }

        /// <summary>
        /// A 401 is checked first. InternalClientError and unlisted states keep Unknown. The
        /// process is always tagged ListProducts.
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

            evletroTicketingError.ProcessType = EvletroTicketingError.Process.ListProducts;
            return evletroTicketingError;
        }

        protected override string GenerateUrl()
        {
            return AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl +
                   "/rest/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_VU_System +
                   "/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_API_Version +
                   "/evletro/gettariffzones";
        }

        public override void StartRequest()
        {
            // No headers at all, so no bearer token is sent.
            RequestGet(null);
        }

        protected override void HandleError()
        {
            base.HandleError();

            // A 404 is treated as a successful, empty result and does not reach RequestFailed.
            if (HttpStatusCode == 404)
            {
                RequestFinished();
                return;
            }

            RequestFailed();
        }

        protected override void HandleResponse()
        {
            base.HandleResponse();

            // Only the status is logged, because the body is consumed as a stream below.
            EvletroLogger.d(LogTag + " - " + "HttpStatusCode: " + HttpStatusCode);

            try
            {
                var count = 0;
                DescriptorValues = new List<TariffZoneDBItem>();

                using (StreamReader sr = new StreamReader(InputStream))
                using (JsonTextReader reader = new JsonTextReader(sr))
                {
                    while (reader.Read())
                    {
                        // Matches any string token, whether property name or value, starting with
                        // "descriptor". The inner loop reads to the end of the document, so the
                        // outer loop never sees a second match.
                        if (reader.TokenType == JsonToken.String && (reader.Value as string).StartsWith("descriptor"))
                        {
                            while (reader.Read())
                            {
                                if (reader.TokenType == JsonToken.String)
                                {
                                    var textValue = reader.Value as string;
                                    // The case-insensitive "labels" match also hits string values.
                                    // After skipping to the next token, the walk stops at the
                                    // first EndObject, so a nested object inside labels ends it
                                    // early.
                                    if ("labels".Equals(textValue, StringComparison.OrdinalIgnoreCase))
                                    {
                                        reader.Read();
                                        while (reader.TokenType != JsonToken.EndObject)
                                        {
                                            if (reader.TokenType ==  JsonToken.String)
                                            {
                                                textValue = reader.Value as string;
                                                if ("configurable_option".Equals(textValue, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // ReadAsString advances to the next token and
                                                    // returns it as a string.
                                                    ConcernedConfigurableOptionName = reader.ReadAsString();
                                                }
                                            }

                                            reader.Read();
                                        }
                                    }
                                    else if ("values".Equals(textValue, StringComparison.OrdinalIgnoreCase))
                                    {
                                        // Skips the StartArray and collects until the first
                                        // EndArray. A nested array inside "values" would end
                                        // collection early.
                                        reader.Read();
                                        while (reader.TokenType != JsonToken.EndArray)
                                        {
                                            // Tokens without a value, such as a JSON null or
                                            // StartObject, are skipped. A number has a value but
                                            // is not a string, so the cast gives null and Split
                                            // throws into the Parser error.
                                            if (reader.Value != null)
                                            {
                                                // "A; 1 ;2" gives option "A", from "1", to "2" and
                                                // via null; "A;1;2;3" also gives via "3". Fewer than
                                                // three parts throws, and the request fails while
                                                // DescriptorValues keeps the rows already added.
                                                var values = (reader.Value as string).Split(';');
                                                DescriptorValues.Add(new TariffZoneDBItem()
                                                {
                                                    ConfigurableOptionValue = values[0].Trim(),
                                                    ZoneFrom = values[1].Trim(),
                                                    ZoneTo = values[2].Trim(),
                                                    ZoneVia = values.Length > 3 ? values[3].Trim() : null
                                                });

                                                count++;
                                            }

                                            reader.Read();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Also finishes when no descriptor token was found, leaving an empty list.
                RequestFinished();
                // Equals the number of rows added to DescriptorValues.
                EvletroLogger.d("counter=" + count);
                return;
            }
            catch (System.Exception e)
            {
                EvletroLogger.w(LogTag + " - " + e.Message, e);
                EvletroHttpStatusCode = EvletroHttpStatus.ParsingError;
            }

            RequestFailed();
        }

        public enum DataType
        {
            Unknown = 0,
            Descriptor = 1
        }

        public class DescriptorValueEventArgs : EventArgs
        {
            public string ZoneFrom { get; set; }
            public string ZoneTo { get; set; }
            public string ZoneVia { get; set; }
            public string ConfigurableOptionValue { get; set; }
        }
    }
}
