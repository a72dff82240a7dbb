using System;

namespace Com.Evletro.Common.Efa.Basic
{
    /// <summary>
    /// Live position of one vehicle: where it is and was, the stops around it, its line and its
    /// delay in minutes.
    /// </summary>
    public class Veloc
    {
        public string Id { get; set; }

        public string TripCode { get; set; }

        public Odv CurrentLocation { get; set; }

        public Odv PreviousLocation { get; set; }

        public Odv CurrentStop { get; set; }

        public Odv NextStop { get; set; }

        public bool IsAtStop { get; set; }

        public string Operator { get; set; }

        public bool IsRealtimeAvailable { get; set; }

        public string ProductIdentifier { get; set; }

        public DateTime TimeStamp { get; set; }

        public string Direction { get; set; }

        public string LineText { get; set; }

        /// <summary>
        /// Means of transport code; -1 when unknown.
        /// </summary>
        public int Mot { get; set; } = -1;

        public int Delay { get; set; }
    }
}
