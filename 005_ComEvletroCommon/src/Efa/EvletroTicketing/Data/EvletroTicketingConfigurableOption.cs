namespace Com.Evletro.Common.Efa.EvletroTicketing.Data
{
    /// <summary>
    /// An option that picks among the child products, e.g. key "zone" with label "Zone"; Value
    /// holds the choice once one is made. Equal when keys and values are equal.
    /// </summary>
    public class EvletroTicketingConfigurableOption
    {
        public string Key { get; private set; }

        public string Label { get; private set; }

        public string Value { get; private set; }

        public EvletroTicketingConfigurableOption(string key, string label, string value = null)
        {
            Key = key;
            Label = label;
            Value = value;
        }

        public override bool Equals(object obj)
        {
            return obj is EvletroTicketingConfigurableOption other && string.Equals(Key, other.Key) && string.Equals(Value, other.Value);
        }

        public override int GetHashCode()
        {
            return (Key ?? "").GetHashCode() * 31 + (Value ?? "").GetHashCode();
        }
    }
}
