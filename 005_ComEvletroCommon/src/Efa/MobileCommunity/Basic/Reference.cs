/*
 * Typed pointer attached to a report: Type names the kind of object it refers to, and Data holds
 * the value, as a string, that the request classes send and parse. Equality and hashing cover both
 * fields, so a reference matches another only when Type and Data both match.
 */
namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    public class Reference
    {

        /// <summary>
        /// Known values for Type; the setters do not check that Type is one of them.
        /// </summary>
        public const string REFERENCE_LINE = "Line";
        public const string REFERENCE_TRIP = "TripInfo";
        public const string REFERENCE_STOP = "Stop";
        public const string REFERENCE_NOTE = "Note";
        public const string REFERENCE_ATTACHMENT = "Attachment";
        public const string REFERENCE_CONTACTINFO = "Contact";
        public const string REFERENCE_MACHINEINFO = "MachineInformation";

        public string Type { get; set; }
        public string Data { get; set; }

        public Reference() { }

        public Reference(string type, string data)
        {
            Type = type;
            Data = data;
        }

        public override bool Equals(object o)
        {
            if (o != null && o is Reference)
            {
                Reference other = (Reference)o;
                // Static string.Equals treats two nulls as equal and otherwise compares ordinally
                // and case-sensitively, so "Stop" and "stop" differ.
                if (!string.Equals(Type, other.Type))
                    return false;
                if (!string.Equals(Data, other.Data))
                    return false;
                return true;
            }
            return false;
        }

        public override int GetHashCode()
        {
            // Null fields add no step, so new Reference() hashes to 13, and Reference("Stop",
            // null) hashes to 91 plus the hash of "Stop".
            int hashCode = 13;
            if (Type != null)
                hashCode = (hashCode * 7) + Type.GetHashCode();
            if (Data != null)
                hashCode = (hashCode * 7) + Data.GetHashCode();
            return hashCode;
        }
    }
}
