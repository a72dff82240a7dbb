using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Basic
{
    public class RelationKey
    {
        public string ID { get; set; }
        public string Code { get; set; }
        public String Name { get; set; }
        public String PriceLevel { get; set; }
        public List<String> Areas { get; private set; } = new List<string>();
        public List<String> AreaNames { get; private set; } = new List<string>();
        public List<String> Zones { get; private set; } = new List<string>();
        public string Net { get; set; }
        /// <summary>
        /// Returns the zone closest to the departure point from the zonelist, if any.
        /// </summary>
        public string ZoneFrom
        {
            get
            {
                // Zones are ordered from departure to destination, so the first entry is the start
                // and the last the end; a single zone is both.
                if (Zones.Count > 0) return Zones[0];
                return null;
            }
        }

        /// <summary>
        /// Returns the zone near the destination point from the list of zones, if any.
        /// </summary>
        /// <value>The zone to.</value>
        public string ZoneTo
        {
            get
            {
                if (Zones.Count > 0) return Zones[Zones.Count - 1];
                return null;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is RelationKey)) return false;
            // Two keys count as equal when their IDs match, regardless of the other fields.
            return string.Equals(((RelationKey)obj).ID, this.ID);
        }

        public override int GetHashCode()
        {
            // ID must not be null when hashing, or this throws.
            return 199 * (199 + ID.GetHashCode());
        }

        public override string ToString()
        {
            // Produces "ID#Name", the same form FromEvletroTicketingValueString reads back, with
            // double spaces collapsed.
            string s = ID;
            if (Name != null)
            {
                s += "#";
                s += Name.Replace("  ", " ");
            }
            return s;
        }

        public static RelationKey FromEvletroTicketingValueString(string value)
        {
            if (value == null) return null;
            // Only the first two parts are used; anything after a second '#' is dropped.
            String[] li = value.Split('#');
            RelationKey rk = new Basic.RelationKey();
            rk.ID = li[0];
            if (li.Length > 1) rk.Name = li[1].Replace("  ", " ");
            return rk;
        }

        /// <summary>
        /// Parse the key's contents from generic additional data in Ticket.
        /// </summary>
        /// <param name="additionalData">Additional data.</param>
        public void FillFromGenericAdditionalData(Dictionary<String, String> additionalData)
        {
            if (additionalData != null)
            {
                // Replaces the zone list; an empty value yields one empty zone instead of an empty
                // list.
                if (additionalData.ContainsKey("zones")) this.Zones = new List<string>(additionalData["zones"].Split(';'));
                if (additionalData.ContainsKey("net")) this.Net = additionalData["net"];
                if (additionalData.ContainsKey("pricelevel")) this.PriceLevel = additionalData["pricelevel"];
            }
        }
    }
}
