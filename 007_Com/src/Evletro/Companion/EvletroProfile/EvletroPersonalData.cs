/*
 * Carries a user's personal and postal data as read from JSON. Each JsonProperty attribute fixes
 * the JSON field name, so renaming a C# property leaves the wire format unchanged.
 * EvletroProfilePersonalDataRequest fills it from the first entry of the service's "value" array,
 * and EvletroProfileManager stores it inside the serialized profile. Birthday is kept as a raw
 * string and is not parsed.
 */
using System;
using Newtonsoft.Json;

namespace Evletro.Companion.EvletroProfile
{
    public class EvletroPersonalData
    {
        [JsonProperty("ID")]
        public long Id { get; set; }
        [JsonProperty("Title")]
        public String Title { get; set; }
        [JsonProperty("Email")]
        public String Email { get; set; }
        [JsonProperty("FirstName")]
        public String FirstName { get; set; }
        [JsonProperty("LastName")]
        public String LastName { get; set; }
        [JsonProperty("Street1")]
        public String Street1 { get; set; }
        [JsonProperty("Street2")]
        public String Street2 { get; set; }
        [JsonProperty("Postcode")]
        public String Postcode { get; set; }
        [JsonProperty("Locality")]
        public String Locality { get; set; }
        [JsonProperty("County")]
        public String County { get; set; }
        [JsonProperty("CountryCode")]
        public String CountryCode { get; set; }
        [JsonProperty("Birthday")]
        public String Birthday { get; set; }


        public EvletroPersonalData()
        {

        }
    }
}
