namespace Com.Evletro.Common.Efa.Basic {
    /// <summary>
    /// Tariff region on the map; the type decides whether ID and Net or Layer and Key identify it.
    /// </summary>
    public class GISTariffRegion {
        /// <value>id of the tariff region; should not null, but can be null</value>
        public string ID { get; set; }

        /// <value> users have to listen, if ID is null</value>
        public string Key { get; set; }

        /// <value>layer of the gis zone </value>
        public string Layer { get; set; }

        /// <value>type of the zone; means tariff zone "Zone", else "rectanlge"</value>
        public string Type { get; set; }

        /// <value>tariff zone net; only used if type is "Zone" </value>
        public string Net { get; set; }

        /// <summary>
        /// Builds the map feature id: a fare zone gives "FARE_ZONE:" + Net + "-" + ID, any other
        /// type gives Layer + "-" + Key. A null part is joined as empty text.
        /// </summary>
        public string ToGetFeatureID() {
            if ("Zone".Equals(Type)) {
                return "FARE_ZONE:" + Net + "-" + ID;
            }

            return Layer + "-" + Key;
        }
    }
}
