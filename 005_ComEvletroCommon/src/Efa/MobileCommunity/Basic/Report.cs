using System;
using System.Collections.Generic;
using System.Globalization;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Newtonsoft.Json;

namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    /// <summary>
    /// Represents the data a Report container.
    /// </summary>
    public class Report
    {

        /// <summary>
        /// Represents the number of ratings
        /// </summary>
        public int AmountOfRatings { get; set; }

        /// <summary>
        /// Content, comment of the Realtime-Report.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Did the current user create this Realtime-Report?
        /// </summary>
        public bool Creator { get; set; }

        /// <summary>
        /// Name of the user who created this Realtime-Report.
        /// </summary>
        public string CreatorName { get; set; }

        /// <summary>
        /// Internal ID of the Realtime-Report.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Liability points for this Realtime-Report; gives a level of authenticivity
        /// based on users ratings this Realtime-Report.
        /// </summary>
        public float Liability { get; set; }

        
        /// <summary>
        /// Type of the Realtime-Report.
        /// </summary>
        public ReportType Type { get; set; }
        
        /// <summary>
        /// List of references used by this Realtime-Report.
        /// </summary>
        public List<Reference> ReferencesList { get; set; }

        /// <summary>
        /// Cache filled lazily from ReferencesList by GetReferencedStops; null means "not parsed
        /// yet", so assigning null through Stops forces a re-parse on the next read.
        /// </summary>
        protected List<Odv> _stops;

        /// <summary>
        /// List of all the stops concerned by the reports.
        /// </summary>
        public List<Odv> Stops
        {
            // The getter never returns the stored value directly; it goes through the lazy parse,
            // which builds the list only while the cache is null.
            get
            {
                return GetReferencedStops();
            }
            set
            {
                _stops = value;
            }
        }

        /// <summary>
        /// Cache filled lazily from ReferencesList by GetReferencedLines; null means "not parsed
        /// yet".
        /// </summary>
        protected List<Line> _lines;

        /// <summary>
        /// List of all the lines concerned by the Realtime-Report.
        /// </summary>
        public List<Line> Lines
        {
            get
            {
                return GetReferencedLines();
            }
            set
            {
                _lines = value;
            }
        }
        
        /// <summary>
        /// Default constructor. Creates an empty disruption Realtime-Report.
        /// </summary>
        public Report() {
            ReferencesList = new List<Reference>();
            // Leaves the line cache unset so the first read of Lines parses ReferencesList.
            Lines = null;
            Type = ReportType.DISRUPTION;
        }

        /// <summary>
        /// This Constructor Contructor for database purpose only!
        /// </summary>
        /// <param name="id">ID of the Realtime-Report</param>
        /// <param name="content">Comment of the Realtime-Report</param>
        /// <param name="liability">Liability points for the Realtime-Report</param>
        /// <param name="creator">Is the current user the creator of this Realtime-Report?</param>
        /// <param name="creatorName">Displayed name of the Realtime-Report creator</param>
        public Report(int id, string content, float liability, bool creator, string creatorName)
            : this() {

            Id = id;
            Content = content;
            Liability = liability;
            Creator = creator;
            CreatorName = creatorName;
        }

        /// <summary>
        /// Override euqlas
        /// </summary>
        /// <param name="o">object</param>
        /// <returns>true if this equals o, false otherwise</returns>
        public override bool Equals(Object o)
        {
            // Creator and Liability are not compared here, and GetHashCode leaves them out too.
            if (o != null && o is Report) {
                Report r = o as Report;

                if (Content == null && r.Content != null || Content != null && r.Content == null ||
                    Content != null && r.Content != null && !Content.Equals(r.Content)) {
                    return false;
                }

                if (CreatorName == null && r.CreatorName != null || CreatorName != null && r.CreatorName == null ||
                   CreatorName != null && r.CreatorName != null && !CreatorName.Equals(r.CreatorName)) {
                    return false;
                }

                if (!Type.Equals(r.Type)) {
                    return false;
                }

                if (!Id.Equals(r.Id)) {
                    return false;
                }

                // References are compared both ways as sets: order is ignored, and duplicates do
                // not count, so lists of different length can still be equal.
                foreach (Reference reference in ReferencesList) {
                    if (!r.ReferencesList.Contains(reference)) {
                        return false;
                    }
                }
                foreach (Reference reference in r.ReferencesList) {
                    if (!ReferencesList.Contains(reference)) {
                        return false;
                    }
                }
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Override GetHashCode
        /// </summary>
        /// <returns>The correct hashcode for us</returns>
        public override int GetHashCode() {
            int hash = 13;
            if (Content != null) {
                // Each field is folded in as hash * 7 + field; int arithmetic wraps silently on
                // overflow, which is fine for a hash.
                hash = hash * 7 + Content.GetHashCode();
            }
            if (CreatorName != null) {
                hash = hash * 7 + CreatorName.GetHashCode();
            }
            hash = hash * 7 + Id.GetHashCode();
            hash = hash * 7 + Type.GetHashCode();
            // Like Equals, the references are taken as a set: order and duplicates do not change
            // the hash.
            int referencesHash = 0;
            foreach (Reference reference in new HashSet<Reference>(ReferencesList)) {
                referencesHash += reference.GetHashCode();
            }
            hash = hash * 7 + referencesHash;
            return hash;
        }

        /// <summary>
        /// Helper method to return a list of all the lines referenced
        /// </summary>
        /// <returns>The list</returns>
        public List<Line> GetReferencedLines() {
            // Parses only once; references added after the first call are not seen until the cache
            // is set back to null.
            if (_lines == null) {
                _lines = new List<Line>();
                foreach (Reference reference in ReferencesList) {
                    // Only references whose Type is exactly "Line" (case-sensitive) are read; all
                    // others are skipped.
                    if (reference.Type.Equals("Line")) {
                        Line line = new Line();

                        try {
                            using (JsonReader jsonReader = new JsonTextReader(new System.IO.StringReader(
                                reference.Data.Replace("\\", "")))) {
                                // Walks every token, so matching property names in nested objects
                                // also overwrite the line's fields; the last one read wins.
                                while (jsonReader.Read()) {
                                    if (jsonReader.TokenType.Equals(JsonToken.PropertyName)) {
                                        string p = jsonReader.Value.ToString();
                                        if (p.Equals("Name", StringComparison.OrdinalIgnoreCase)) {
                                            line.Number = jsonReader.ReadAsString();
                                        } else if (p.Equals("MOT", StringComparison.OrdinalIgnoreCase)) {
                                            var productClass = jsonReader.ReadAsInt32();
                                            if (productClass != null) {
                                                // The same MOT value feeds both MotType and MotCode;
                                                // a missing or null MOT leaves both at their
                                                // defaults.
                                                line.MotType = (int)productClass;
                                                line.MotCode = (int)productClass;
                                            }
                                        } else if (p.Equals("Towards", StringComparison.OrdinalIgnoreCase)) {
                                            line.DestinationText = jsonReader.ReadAsString();
                                        } else if (p.Equals("ID", StringComparison.OrdinalIgnoreCase)) {
                                            line.SetFromEfaID(jsonReader.ReadAsString());
                                        }
                                    }
                                }
                            }
                            // Added only when the whole reference parses; a failing one is dropped
                            // without a log, unlike in GetReferencedStops.
                            _lines.Add(line);
                        } catch (Exception) { }
                    }
                }
            }
            return _lines;
        }

        /// <summary>
        /// Helper method to return a list of all the stops referenced
        /// </summary>
        /// <returns>The list</returns>
        public List<Odv> GetReferencedStops() {
            // Same lazy, parse-once caching as the line list.
            if (_stops == null) {
                _stops = new List<Odv>();
                foreach (Reference reference in ReferencesList) {
                    if (reference.Type.Equals("Stop")) {

                        Odv stop = new Odv();
                        try {
                            using (JsonReader jsonReader = new JsonTextReader(new System.IO.StringReader(
                                reference.Data.Replace("\\", "")))) {
                                while (jsonReader.Read()) {
                                    if (jsonReader.TokenType.Equals(JsonToken.PropertyName)) {
                                        string p = jsonReader.Value.ToString();
                                        if (p.Equals("Name", StringComparison.OrdinalIgnoreCase)) {
                                            stop.Name = jsonReader.ReadAsString();
                                        } else if (p.Equals("ID", StringComparison.OrdinalIgnoreCase)) {
                                            stop.Id = jsonReader.ReadAsString();
                                        } else if (p.Equals("Coords", StringComparison.OrdinalIgnoreCase)) {
                                            // Coordinates are expected as "X:Y"; a value without a
                                            // colon throws here and the whole stop is dropped and
                                            // logged.
                                            string[] coords = jsonReader.ReadAsString().Split(':');
                                            // An unparsable part stays 0, because TryParse
                                            // overwrites the -1 default with 0 on failure.
                                            double coordX = -1, coordY = -1;
                                            // Invariant culture keeps '.' as the decimal point
                                            // whatever the device locale; AllowDecimalPoint alone
                                            // rejects a sign or exponent.
                                            double.TryParse(coords[0], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out coordX);
                                            double.TryParse(coords[1], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out coordY);
                                            stop.CoordX = coordX;
                                            stop.CoordY = coordY;
                                        }
                                    }
                                }
                            }
                            // Every stop built from a reference gets the type "stop", whatever the
                            // attached data says.
                            stop.Type = "stop";
                            _stops.Add(stop);
                        }
                        catch (Exception e) {
                            EvletroLogger.e("Error while parsing Mobile Community reference: " + e);
                        }
                    }

                }
            }
            return _stops;
        }


        public string ViewDescription {
            get {
                return GetViewDescription();
            }
        }

        /// <summary>
        /// Helper method to return a short descriptions of a Realtime-Report
        /// </summary>
        /// <returns>The view description</returns>
        private string GetViewDescription() {

            string viewDescription = "";

            // The resource key is built from Content, so Content is expected to hold a
            // short-description key suffix rather than free text.
            viewDescription += I18n.I18n.Get("MobileCommunity_ShortDescription_"+Content) + " ";
            viewDescription += I18n.I18n.Get("MobileCommunity_ShortDescription_XYReported");

            return viewDescription;
        }

        /// <summary>
        /// Helper method to determine if this report concerns the line and direction in parameter
        /// </summary>
        /// <param name="lineName"></param>
        /// <param name="towards"></param>
        /// <returns></returns>
        public Boolean IsLineConcerned(string lineName, string towards) {
            // Triggers the lazy line parse if it has not run yet; matching is exact and
            // case-sensitive.
            foreach (Line line in GetReferencedLines()) {
                if (line.Name.Equals(lineName) && line.Direction.Equals(towards)) {
                    return true;
                }
            }
            return false;
        }        
    }
}
