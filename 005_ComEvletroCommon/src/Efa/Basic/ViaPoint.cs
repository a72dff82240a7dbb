using System.Runtime.Serialization;

namespace Com.Evletro.Common.Efa.Basic
{
    /// <summary>
    /// A via stop of a trip request: the point, an optional means of transport to reach it
    /// (-1 = any) and the time to stay there in minutes (0 = none).
    /// </summary>
    [DataContract]
    public class ViaPoint
    {
        [DataMember]
        public Odv Point { get; set; }

        [DataMember]
        public int Mot { get; set; } = -1;

        [DataMember]
        public int InterchangeDuration { get; set; }

        public ViaPoint()
        {
        }

        public ViaPoint(Odv point, int mot, int interchangeDuration)
        {
            Point = point;
            Mot = mot;
            InterchangeDuration = interchangeDuration;
        }

        /// <summary>
        /// Same point for the journey planner, same means of transport and same stay.
        /// </summary>
        public bool EqualsForEFA(ViaPoint other)
        {
            if (other == null)
            {
                return false;
            }
            if (Point == null || other.Point == null)
            {
                if (Point != other.Point)
                {
                    return false;
                }
            }
            else if (!Point.EqualsForEFA(other.Point))
            {
                return false;
            }
            return Mot == other.Mot && InterchangeDuration == other.InterchangeDuration;
        }

        public int GetHashCodeForEfa()
        {
            int hashCode = 13;
            if (Point != null)
            {
                hashCode = (hashCode * 7) + Point.GetHashCodeForEfa();
            }
            hashCode = (hashCode * 7) + Mot;
            hashCode = (hashCode * 7) + InterchangeDuration;
            return hashCode;
        }
    }
}
