/*
 * Models a charging station for bikes, e-bikes and cars: its address parts, a list of charging
 * points that each carry connector types, and per-vehicle slot counts keyed by the BIKE, EBIKE and
 * CAR strings. AddTotalSlot turns an upstream station-type code into one of those keys.
 * getPlugTypeString turns a connector code into a German display label. With DataContract
 * serialization only members marked DataMember are written: the four address fields here and
 * ProviderName in ChargingPoint.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Com.Evletro.Common.Efa.Basic
{
    [DataContract]
    public class ChargingStation
    {
        /// <summary>
        /// Keys for TotalSlots, as filled by AddTotalSlot.
        /// </summary>
        public static readonly string BIKE = "bike";
        public static readonly string EBIKE = "eBike";
        public static readonly string CAR = "car";
        [DataContract]
        public class ChargingPoint
        {
            [DataMember]public string ProviderName;
            public string Type;
            public string ProviderId;
            public string ProviderHomepageUrl;
            public List<ConnectorType> ConnectorTypes = new List<ConnectorType>();
            public Dictionary<string,string> Properties = new Dictionary<string, string> ();
        }
        public class ConnectorType
        {
            public string Id;
            public Dictionary<string,string> Properties = new Dictionary<string,string> ();

            /// <summary>
            /// The copy gets its own Properties dictionary with the same pairs, so adding to or
            /// removing from one leaves the other unchanged.
            /// </summary>
            public ConnectorType Copy()
            {
                return new ConnectorType (this);
            }

            public ConnectorType ()
            {
            }

            private ConnectorType (ConnectorType connectorType)
            {
                this.Id = connectorType.Id;
                foreach (KeyValuePair<string,string> entry in connectorType.Properties)
                {
                    this.Properties.Add (entry.Key, entry.Value);
                }
            }
        }
        public ChargingStation ()
        {
        }
        [DataMember]public string Address;
        [DataMember]public string PostalCode { get; set; }
        [DataMember]public string Place { get; set; }
        [DataMember]public string Region { get; set; }
        public List<ChargingPoint> ChargingPoints = new List<ChargingPoint> ();
        public Dictionary<string,int> TotalSlots = new Dictionary<string,int> ();
        public Dictionary<string,int> EmptySlots = new Dictionary<string,int> ();

        /// <summary>
        /// Postal code and place are appended only when both are non-empty. For example, Address
        /// "X", PostalCode "111" and Place "Y" give "X, 111 Y", while a missing Place gives "X"
        /// alone.
        /// </summary>
        public string FullAdress
        {
            get
            {
                string fullAdress = this.Address;
                if (!string.IsNullOrEmpty (PostalCode) && !string.IsNullOrEmpty (Place))
                {
                    fullAdress += ", " + PostalCode + " " + Place;
                }
                return fullAdress;
            }
        }

        /// <summary>
        /// Unknown type codes are ignored. Dictionary.Add throws ArgumentException if the same
        /// vehicle kind is added twice, so each kind can be set once per station.
        /// </summary>
        internal void AddTotalSlot (string type, int amount)
        {
            if (type.Equals ("CAR_CHARGING_STATION"))
            {
                this.TotalSlots.Add (CAR, amount);
            }
            else if (type.Equals ("BIKE_CHARGING_STATION"))
            {
                this.TotalSlots.Add (BIKE, amount);
            }
            else if (type.Equals ("EBIKE_CHARGING_STATION"))
            {
                this.TotalSlots.Add (EBIKE, amount);
            }
        }

        /// <summary>
        /// Unrecognised codes keep their raw value inside the fallback label, so "XYZ" yields
        /// "Sonstige (XYZ)". v must not be null, because v.Equals is called on it.
        /// </summary>
        public static string getPlugTypeString (string v)
        {
            if (v.Equals("1_CONNECTOR_CABLE_ATTACHED")) {
                return "Typ 1-Stecker";
            } else if (v.Equals ("2_OUTLET")) {
                return "AC Steckdose Typ 2";
            } else if (v.Equals ("2_CONNECTOR_CABLE_ATTACHED")) {
                return "Typ 2-Stecker";
            } else if (v.Equals ("1_CCS_COMBO_CABLE_ATTACHED")) {
                return "Combo-Stecker";
            } else if (v.Equals ("2_CCS_COMBO_CABLE_ATTACHED")) {
                return "DC Kupplung Combo";
            } else if (v.Equals ("4_CHADEMO")) {
                return "DC CHAdeMO";
            } else if (v.Equals ("TESLA_CONNECTOR")) {
                return "Tesla Supercharger";
            } else if (v.Equals ("F_SCHUKO")) {
                return "AC Schuko";
            } else if (v.Equals ("IEC_60309_SINGLE_PHASE")) {
                return "AC CEE 3 polig";
            } else if (v.Equals ("IEC_60309_THREE_PHASE")) {
                return "AC CEE 5 polig";
            } else {
                return "Sonstige (" + v + ")";
            }
        }
    }
}
