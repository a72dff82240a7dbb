/*
 * Builds a season ticket description from a JSON object and holds its names, price level, zones
 * and holder's name. FromJSON fills only Name, MatchingName, PriceLevel, Zones and the personal
 * first and last name. The other properties keep their defaults, with OwnUsage true and empty
 * lists. Any exception while reading makes it log the stack trace and return null rather than a
 * partly filled object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Util;

using Newtonsoft.Json.Linq;


namespace Com.Evletro.Common.Efa.Basic
{
    public class SeasonTicket
    {
        /// <summary>
        /// Filled by FromJSON from subproducts.product_option_2.ticket_matching_name.
        /// </summary>
        public string PriceLevel;

        /// <summary>
        /// Optional keys that are absent leave their property untouched. The
        /// subproducts/product_option_2 path is read without null checks, so if it is missing,
        /// indexing null throws and the method returns null.
        /// </summary>
        public static SeasonTicket FromJSON(JObject json)
        {
            try
            {
                SeasonTicket seasonticket = new SeasonTicket();
                JToken ticket_ref = json["season_ticket"];
                if (ticket_ref != null && ticket_ref["season_ticket_name"] != null)
                {
                    seasonticket.Name = ticket_ref["season_ticket_name"].ToString();
                }
                if (json["ticket_matching_name"] != null)
                {
                    seasonticket.MatchingName = json["ticket_matching_name"].ToString();
                }

                var product_2 = json["subproducts"]["product_option_2"];
                if (product_2["ticket_matching_name"] != null)
                {
                    seasonticket.PriceLevel = product_2["ticket_matching_name"].ToString();
                }

                JToken fields = json["fields"];
                if (fields != null)
                {
                    JToken zones = fields["zones"];
                    if (zones != null)
                    {
                        // Each element of the zones token is converted to a string and collected
                        // into a new list that replaces the default one.
                        seasonticket.Zones = zones.Values<string>().ToList<string>();
                    }
                }

                JToken personalization = json["personalization"];
                if (personalization != null)
                {
                    if (personalization["first_name"] != null)
                    {
                        // PersonalInformation is created by its property initializer, so it can be
                        // written here without a null check.
                        seasonticket.PersonalInformation.FirstName = personalization["first_name"].ToString();
                    }
                    if (personalization["last_name"] != null)
                    {
                        seasonticket.PersonalInformation.LastName = personalization["last_name"].ToString();
                    }
                }

                return seasonticket;
            }
            catch (Exception e)
            {
                EvletroLogger.e(e.StackTrace);
                return null;
            }
        }

        public string MatchingName { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }

        public Product MainProduct { get; set; }
        public Product SubProduct { get; set; }

        public bool IsMainTicket { get; set; }
        public bool OwnUsage { get; set; } = true;
        public List<string> ValidityAreas { get; set; } = new List<string>();
        public List<string> Zones { get; set; } = new List<string>();

        public Person PersonalInformation { get; set; } = new Person();

        public class Product
        {
            public string Service { get; set; }
            public string Type { get; set; }
            public string Id { get; set; }
        }
    }
}
