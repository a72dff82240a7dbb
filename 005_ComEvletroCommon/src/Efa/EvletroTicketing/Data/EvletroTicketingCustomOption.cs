using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    /// <summary>
    /// A value the buyer provides for a product, e.g. the origin stop or the ticket holder:
    /// its name, kind and the values to choose from. Equal when the names are equal.
    /// </summary>
    public class EvletroTicketingCustomOption
    {
        public string Name { get; private set; }

        public EvletroTicketingCustomOptionType Type { get; private set; }

        public List<string> Values { get; private set; }

        public bool IsHidden { get; private set; }

        /// <summary>
        /// Filled only by the journey planner, never by the buyer.
        /// </summary>
        public bool IsJPOnly { get; private set; }

        /// <summary>
        /// type is the name of an EvletroTicketingCustomOptionType, in any case; unknown names
        /// give Freetext.
        /// </summary>
        public EvletroTicketingCustomOption(string name, string type, List<string> values, bool isHidden, bool isJPOnly)
        {
            Name = name;
            Type = Enum.TryParse(type, true, out EvletroTicketingCustomOptionType parsed) ? parsed : EvletroTicketingCustomOptionType.Freetext;
            Values = values ?? new List<string>();
            IsHidden = isHidden;
            IsJPOnly = isJPOnly;
        }

        public override bool Equals(object obj)
        {
            return obj is EvletroTicketingCustomOption other && string.Equals(Name, other.Name);
        }

        public override int GetHashCode()
        {
            return Name == null ? 0 : Name.GetHashCode();
        }

        public override string ToString()
        {
            return "EvletroTicketingCustomOption(" + Name + ";" + Type + ")";
        }
    }
}
