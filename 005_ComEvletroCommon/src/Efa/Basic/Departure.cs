/*
 * Holds one departure or arrival of a line at a stop, with its line, texts, realtime data,
 * following stops, notes and reports. The planned and realtime time properties read and write
 * DeparturePoint, so that object must exist, which the constructor ensures. FromText, Platform and
 * TowardsText keep the raw value and pass it through I18n.I18n.TranslateNumbers on each read.
 * Equality and hashing use planned time, line, the two texts and the departure point id, and
 * GetMostImportantReport ranks the attached reports.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Basic
{
    public class Departure
    {
        public List<Com.Evletro.Common.Efa.MobileCommunity.Basic.Report> Reports { get; private set; }

        private string _fromText;
        public Odv DeparturePoint { get; set; }
        public string FromText {
            get{ return I18n.I18n.TranslateNumbers(_fromText); } 
            set{ _fromText = value; }
        }
        public Dictionary<string,string> GenericAttributes { get; set; }
        public Line Line { get; set; }
        public List<long> NextRealtimeDepartures { get;
            set;
        }
        public List<Odv> NextStops { get; private set;}
        public List<Note> Notes { get; set; }

        private string _platform;
        public string Platform {
            get{ return I18n.I18n.TranslateNumbers(_platform); } 
            set{ _platform = value; }
        }
        private string _towardsText;
        public string TowardsText {
            get{ return I18n.I18n.TranslateNumbers(_towardsText); } 
            set{ _towardsText = value; }
        }
        public int EFAOccupancy { get; set; } = -1;
        public bool IsCanceled { get; set; }
        public bool IsArrival { get; set; }
        public bool IsRealtimeMonitored { get; set; }
        public Odv.RealtimeStatus? RealtimeStatus { get; set; }
        /// <summary>
        /// Both time properties live on DeparturePoint, so assigning a new DeparturePoint also
        /// changes what this property and RealtimeDepartureTime return.
        /// </summary>
        public long PlannedDepartureTime {
            get { return this.DeparturePoint.PlannedTime; } 
            set { this.DeparturePoint.PlannedTime = value; }
        }
        public long RealtimeDepartureTime {
            get { return this.DeparturePoint.RealTime; }
            set { this.DeparturePoint.RealTime = value; }
        }
        public string TripCode { get; set; }

        /// <summary>
        /// The fields follow the Line.LINEID_* index order, taken from the colon-separated ID that
        /// Line builds.
        /// </summary>
        public string[] LineIDFields {
            get {
                if (Line.EfaLineID == null) {
                    return null;
                }
                return Line.EfaLineID.Split(':');
            }
        }

        public Departure () {
            this.DeparturePoint = new Odv ();
            this.Line = new Line ();
            this.NextStops = new List<Odv> ();
            this.Notes = new List<Note> ();
            this.Reports = new List<Com.Evletro.Common.Efa.MobileCommunity.Basic.Report> ();
        }

        ~Departure () {
            this.DeparturePoint = null;
            if (this.NextStops != null) {
                this.NextStops = null;
            }
            if (this.Notes != null) {
                this.Notes = null;
            }
            if (this.Reports != null) {
                this.Reports = null;
            }
        }

        /// <summary>
        /// Departures match on planned time, not realtime. FromText and TowardsText are compared
        /// as plain values on both sides, so a null matches only a null on the
        /// other side.
        /// </summary>
        public override bool Equals (object o)
        {
            if (o == null || !(o is Departure)) {
                return false;
            }
            Departure other = (Departure) o;
            if (PlannedDepartureTime != other.PlannedDepartureTime) {
                return false;
            }
            if (!Line.Equals (other.Line)) {
                return false;
            }
            // Both sides go through the getters, so the translated texts are what is compared.
            if (!string.Equals (FromText, other.FromText)) {
                return false;
            }
            if (!string.Equals (TowardsText, other.TowardsText)) {
                return false;
            }
            // DeparturePoint.Id must be non-null on this instance, since Equals is called on it.
            if (!DeparturePoint.Id.Equals (other.DeparturePoint.Id)) {
                return false;
            }
            return true;
        }
        public override string ToString ()
        {
            // Multiplying by 10000 converts the millisecond value to DateTime ticks of 100 ns.
            // Only hour and minute are printed.
            return "[DepPointName=" + this.DeparturePoint.Name + ", DepartureTime:" + new DateTime(this.RealtimeDepartureTime * 10000).ToString("HH:mm") + "linename=" + this.Line.Name + "]";
        }

        /// <summary>
        /// Mixes the same values that Equals checks and skips null ones. The int arithmetic wraps
        /// rather than failing in the default unchecked context.
        /// </summary>
        public override int GetHashCode () {
            int hashCode = 13;
            hashCode = (hashCode * 7) + this.PlannedDepartureTime.GetHashCode ();
            if (this.Line != null) {
                hashCode = (hashCode * 7) + this.Line.GetHashCode ();
            }
            if (this.FromText != null) {
                hashCode = (hashCode * 7) + this.FromText.GetHashCode ();
            }
            if (this.TowardsText != null) {
                hashCode = (hashCode * 7) + this.TowardsText.GetHashCode ();
            }
            if (this.DeparturePoint != null) {
                hashCode = (hashCode * 7) + this.DeparturePoint.Id.GetHashCode ();
            }
            return hashCode;
        }

        /// <summary>
        /// Ranks CANCELED above HEAVILY_DELAYED above anything else. A later CANCELED or
        /// HEAVILY_DELAYED replaces an earlier one of the same kind, while the first other report
        /// is kept. For contents [A, HEAVILY_DELAYED, CANCELED, HEAVILY_DELAYED], the pick goes A,
        /// then the delay, then the cancellation, which the last delay cannot replace. An empty
        /// list returns null.
        /// </summary>
        public Com.Evletro.Common.Efa.MobileCommunity.Basic.Report GetMostImportantReport()
        {
            Com.Evletro.Common.Efa.MobileCommunity.Basic.Report mostImportant = null;
            foreach (Com.Evletro.Common.Efa.MobileCommunity.Basic.Report report in Reports)
            {
                if (mostImportant == null)
                {
                    mostImportant = report;
                }
                else if (report.Content.Equals("CANCELED"))
                {
                    mostImportant = report;
                }
                else if (report.Content.Equals("HEAVILY_DELAYED") && !mostImportant.Content.Equals("CANCELED"))
                {
                    mostImportant = report;
                }
            }

            return mostImportant;
        }

        /// <summary>
        /// Returns an empty string when there are no fields or the index is past the end. For line
        /// ID "n:12345:e:H:p", index 1 gives "12345" and index 5 gives "". A negative index is not
        /// caught.
        /// </summary>
        public String GetLineIDFields(int index) {
            var fields = this.LineIDFields;
            if (fields == null || index >= fields.Length) {
                return "";
            }
            return fields[index];
        }
    }
}
