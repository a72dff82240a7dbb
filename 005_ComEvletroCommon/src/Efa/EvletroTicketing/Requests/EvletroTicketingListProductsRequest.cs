/*
 * Turns the shop's product list for one day into parent products with their children. StartRequest
 * sends a plain GET to a URL built from the app's ticketing config. HandleResponse parses the body
 * as a JSON array through ParseProducts and raises OnRequestFinished, while a parse exception or
 * an error answer raises OnRequestFailed instead. ParseParent reads the parent's options and
 * credit first because each child is built from them. It then creates the parent around the
 * finished child list and points each child back to it. Missing fields map to empty lists, null or
 * Unknown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Com.Evletro.Common.Efa.EvletroTicketing.Data;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Requests
{
    /// <summary>
    /// Loads the product catalogue sold on a date, optionally only the product with an EFA id.
    /// The answer is a JSON array of parent products:
    /// {"sku", "efaId", "name", "shortDescription", "description", "price", "provider",
    ///  "visible", "onlyFromJourneyPlanner", "transferable", "subscription", "fakeCatalogProduct",
    ///  "aboTicket", "validityPeriod", "validFrom", "validUntil" (yyyy-MM-dd), "validityFormat",
    ///  "category": {"name", "description"},
    ///  "configurableOptions": [{"key", "label", "descriptor": {"customOptions": [names]}}],
    ///  "requiredCustomOptions" / "optionalCustomOptions": [{"name", "type", "values", "hidden", "jpOnly"}],
    ///  "credit": {"chargeSku", "creditsToAdd"},
    ///  "children": [{"sku", "efaId", "name", "price", "validFrom", "validUntil", "validityMinutes",
    ///                "validityMinutesWeekend", "numCredits", "configurableOptions": {key: value},
    ///                "requiredCustomOptions", "optionalCustomOptions"}]}
    /// Children take the parent's custom options when they have none of their own.
    /// The short form the stand-in shop sends is read too: "category" as a plain name, one
    /// option key in "configurable_option" with each child's value in "configurable_option_value",
    /// and prices as strings ("2.90").
    /// </summary>
    public class EvletroTicketingListProductsRequest : AbstractEvletroTicketingRequest
    {
        /// <summary>
        /// Null or empty asks for the whole catalogue of the date.
        /// </summary>
        private readonly string _efaId;
        private readonly DateTime _date;

        /// <summary>
        /// Replaced only after the whole answer has parsed, so a failed parse leaves the earlier
        /// list in place.
        /// </summary>
        public List<EvletroTicketingParentProduct> Products { get; private set; } = new List<EvletroTicketingParentProduct>();

        protected override string LogTag => "EvletroTicketingListProductsRequest";

        public EvletroTicketingListProductsRequest(string efaId, DateTime date)
        {
            _efaId = efaId;
            _date = date;
        }

        protected override string GenerateUrl()
        {
            // The date goes out as yyyy-MM-dd in invariant culture, so the device's calendar
            // settings don't change the query. The efaId is escaped, so "a b" becomes "a%20b".
            string url = AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_BaseUrl +
                   "/rest/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_VU_System +
                   "/" + AppConfig.Instance.EvletroTicketingConfig.EvletroTicketing_API_Version +
                   "/evletro/listproducts?date=" + _date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(_efaId))
            {
                url += "&efaId=" + Uri.EscapeDataString(_efaId);
            }
            return url;
        }

        public override void StartRequest()
        {
            // No headers are passed, so the catalogue is fetched without the user's token.
            RequestGet(null);
        }

        protected override void HandleError()
        {
            // The base runs first, so the shop's code and message are kept before subscribers hear
            // of the failure.
            base.HandleError();
            RequestFailed();
        }

        protected override void HandleResponse()
        {
            base.HandleResponse();
            try
            {
                // JArray.Parse throws when the body is not an array, e.g. an object. That throw,
                // and any throw inside the parsers, ends in the catch below.
                Products = ParseProducts(JArray.Parse(GetResponseAsString()));
            }
            catch (Exception e)
            {
                EvletroLogger.w(LogTag + " - " + e.Message, e);
                // Marks the failure as a parsing error, so it can be told apart from network and
                // HTTP failures when the status is read later.
                EvletroHttpStatusCode = EvletroHttpStatus.ParsingError;
                RequestFailed();
                return;
            }
            RequestFinished();
        }

        public static List<EvletroTicketingParentProduct> ParseProducts(JArray array)
        {
            List<EvletroTicketingParentProduct> products = new List<EvletroTicketingParentProduct>();
            // Each element is cast to JObject, so a non-object entry throws and fails the whole
            // list instead of being skipped.
            foreach (JObject json in array)
            {
                products.Add(ParseParent(json));
            }
            return products;
        }

        private static EvletroTicketingParentProduct ParseParent(JObject json)
        {
            // Parsed first because the descriptors and any child without its own options reuse
            // these lists.
            List<EvletroTicketingCustomOption> required = ParseCustomOptions(json["requiredCustomOptions"]);
            List<EvletroTicketingCustomOption> optional = ParseCustomOptions(json["optionalCustomOptions"]);

            List<EvletroTicketingConfigurableOption> configurableOptions = new List<EvletroTicketingConfigurableOption>();
            Dictionary<EvletroTicketingConfigurableOption, IEvletroTicketingDescriptor> descriptors = new Dictionary<EvletroTicketingConfigurableOption, IEvletroTicketingDescriptor>();
            foreach (JObject option in (json["configurableOptions"] as JArray) ?? new JArray())
            {
                EvletroTicketingConfigurableOption configurableOption = new EvletroTicketingConfigurableOption((string)option["key"], (string)option["label"]);
                configurableOptions.Add(configurableOption);
                if (option["descriptor"] is JObject descriptor)
                {
                    // A descriptor gathers those required and optional custom options whose names
                    // appear in its customOptions list; names ["zone"] pick the option named
                    // "zone" from either list, and unnamed options are left out.
                    List<string> names = ((descriptor["customOptions"] as JArray) ?? new JArray()).Select(t => (string)t).ToList();
                    descriptors[configurableOption] = new EvletroTicketingDescriptor(configurableOption,
                        required.Concat(optional).Where(co => names.Contains(co.Name)).ToList());
                }
            }

            string singleOptionKey = (string)json["configurable_option"];
            // The single key is added with itself as label, and only when no option with that key
            // is listed yet, so it never appears twice.
            if (singleOptionKey != null && !configurableOptions.Any(option => option.Key == singleOptionKey))
            {
                configurableOptions.Add(new EvletroTicketingConfigurableOption(singleOptionKey, singleOptionKey));
            }

            // Products without credits carry an empty credit info (no charge sku): the product
            // view reads its charge sku for every product.
            EvletroTicketingCreditProductInfo credit = new EvletroTicketingCreditProductInfo(null, 0);
            // The same credit object goes to the parent and to every child.
            if (json["credit"] is JObject creditJson)
            {
                credit = new EvletroTicketingCreditProductInfo((string)creditJson["chargeSku"], (int?)creditJson["creditsToAdd"] ?? 0);
            }

            List<EvletroTicketingChildProduct> children = new List<EvletroTicketingChildProduct>();
            foreach (JObject child in (json["children"] as JArray) ?? new JArray())
            {
                Dictionary<string, EvletroTicketingConfigurableOption> values = new Dictionary<string, EvletroTicketingConfigurableOption>();
                if (child["configurableOptions"] is JObject childOptions)
                {
                    foreach (JProperty property in childOptions.Properties())
                    {
                        // The label comes from the parent's option with the same key, else from
                        // the key itself. A child value {"zone": "A"} under a parent option with
                        // key zone and label "Zone" gives key zone, label Zone, value A.
                        string label = configurableOptions.FirstOrDefault(option => option.Key == property.Name)?.Label ?? property.Name;
                        values[property.Name] = new EvletroTicketingConfigurableOption(property.Name, label, (string)property.Value);
                    }
                }
                // The single-key value is used only when the child's own options don't already set
                // that key.
                if (singleOptionKey != null && child["configurable_option_value"] != null && !values.ContainsKey(singleOptionKey))
                {
                    values[singleOptionKey] = new EvletroTicketingConfigurableOption(singleOptionKey, singleOptionKey, (string)child["configurable_option_value"]);
                }
                // A child key that is present, even as an empty array, replaces the parent's list.
                // Only a missing key falls back, and the child then shares the parent's list
                // object.
                List<EvletroTicketingCustomOption> childRequired = child["requiredCustomOptions"] != null ? ParseCustomOptions(child["requiredCustomOptions"]) : required;
                List<EvletroTicketingCustomOption> childOptional = child["optionalCustomOptions"] != null ? ParseCustomOptions(child["optionalCustomOptions"]) : optional;
                // Child values fall back to the parent for efaId, name, price and validity dates.
                // Descriptions, the journey planner flag, the validity format and the validity
                // period always come from the parent, and a price missing on both gives 0.
                children.Add(new EvletroTicketingChildProduct(
                    (string)child["sku"], (string)child["efaId"] ?? (string)json["efaId"], (string)child["name"] ?? (string)json["name"],
                    (string)json["shortDescription"], (string)json["description"],
                    (float?)child["price"] ?? (float?)json["price"] ?? 0, (bool?)json["onlyFromJourneyPlanner"] ?? false,
                    childOptional, childRequired, credit,
                    ParseDate(child["validFrom"] ?? json["validFrom"]), ParseDate(child["validUntil"] ?? json["validUntil"]),
                    (string)json["validityFormat"], ParseValidityPeriod(json),
                    values, null,
                    (int?)child["numCredits"] ?? 0, (int?)child["validityMinutes"] ?? 0, (int?)child["validityMinutesWeekend"] ?? 0)
                {
                    FixedValidFrom = (string)child["fixedValidFrom"],
                    FixedValidFromWeekend = (string)child["fixedValidFromWeekend"]
                });
            }

            // The category may be an object or a plain name. Its description is read only from the
            // object form, and a missing name becomes an empty string.
            JObject category = json["category"] as JObject;
            string categoryName = category != null ? (string)category["name"] : (string)json["category"];
            // Defaults when a field is absent: visible is true, the other flags are false, and
            // price and aboTicket are 0.
            EvletroTicketingParentProduct parent = new EvletroTicketingParentProduct(
                (string)json["sku"], (string)json["efaId"], (string)json["name"], (string)json["shortDescription"], (string)json["description"],
                (float?)json["price"] ?? 0, (string)json["provider"],
                (bool?)json["visible"] ?? true, (bool?)json["onlyFromJourneyPlanner"] ?? false, (bool?)json["transferable"] ?? false,
                (bool?)json["subscription"] ?? false, (bool?)json["fakeCatalogProduct"] ?? false,
                null, ParseValidityPeriod(json),
                optional, required, configurableOptions, descriptors,
                new EvletroTicketingProductCategory(categoryName ?? "", (string)category?["description"]),
                children, credit,
                ParseDate(json["validFrom"]), ParseDate(json["validUntil"]), (string)json["validityFormat"],
                (int?)json["aboTicket"] ?? 0);
            // The back references are set only after the parent exists, since the parent is built
            // from the finished child list.
            foreach (EvletroTicketingChildProduct child in children)
            {
                child.ParentProduct = parent;
            }
            return parent;
        }

        private static List<EvletroTicketingCustomOption> ParseCustomOptions(JToken token)
        {
            List<EvletroTicketingCustomOption> options = new List<EvletroTicketingCustomOption>();
            // A missing or non-array token gives an empty list.
            foreach (JObject option in (token as JArray) ?? new JArray())
            {
                // Missing values give an empty list, and hidden and jpOnly default to false.
                List<string> values = ((option["values"] as JArray) ?? new JArray()).Select(t => (string)t).ToList();
                options.Add(new EvletroTicketingCustomOption((string)option["name"], (string)option["type"], values,
                    (bool?)option["hidden"] ?? false, (bool?)option["jpOnly"] ?? false));
            }
            return options;
        }

        private static DateTime? ParseDate(JToken token)
        {
            // Missing and JSON null give null, as does any text not exactly in yyyy-MM-dd form,
            // such as "soon".
            if (token == null || token.Type == JTokenType.Null)
            {
                return null;
            }
            return DateTime.TryParseExact((string)token, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : (DateTime?)null;
        }

        private static AbstractEvletroTicketingProduct.TicketValidityPeriod ParseValidityPeriod(JObject json)
        {
            // Matches the enum name ignoring case; a missing field or an unknown name gives
            // Unknown.
            return Enum.TryParse((string)json["validityPeriod"], true, out AbstractEvletroTicketingProduct.TicketValidityPeriod period)
                ? period : AbstractEvletroTicketingProduct.TicketValidityPeriod.Unknown;
        }
    }
}
