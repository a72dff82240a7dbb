using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Com.Evletro.Common.Efa.Basic
{
	/// <summary>
	/// A note object representing an EFA trip alert, also known as Fahrtenhinweis, which can occurr during the trip and
	/// can affect a line used in this trip.
	/// </summary>
	public class Note
	{
		/// <summary>
		/// ContentType codes. The constructor defaults to TYPE_GENERIC and FromJSON reads the raw
		/// byte, so values outside this set are kept as they are.
		/// </summary>
		public const byte TYPE_BICYCLE_REGULATION = 3;
		public const byte TYPE_GENERIC = 0;
		public const byte TYPE_PHONE_NUMBER_AST = 2;
		public const byte TYPE_TRACK_USAGE = 4;
		public const byte TYPE_TRAIN_NAME = 1;
		
        public string Appearance { get; set; }

        public Line BookingLinkLine { get; set; }

        public List<Line> ConcernedLines { get; private set; }

        public List<Odv> ConcernedStops { get; private set; }

        public List<Link> Links { get; set; }

        public List<Validity> Validities { get; set; }

        public byte ContentType { get; set; }

        public long CreationTime { get; set; }

        public string Header { get; set; }

        public string Id { get; set; }

        public Odv Location { get; set; }

        public string MapSymbolType { get; set; }

        /// <summary>
        /// The priority of this Note. This can be veryLow, low, normal, high or veryHigh.
        /// </summary>
        public string Priority { get; set; }

        public string Provider { get; set; }

        public string SequenceID { get; set; }

        public string Subject { get; set; }

        public string Subtype { get; set; }

        /// <summary>
        /// Containes a link to an external page, can be a simple URL or a link to an Adobe Text file.
        /// </summary>
        public string ReferenceLink { get; set; }

        public string Text { get; set; }

        public string Type { get; set; }

        /// <summary>
        /// The point of time this Note becomes valid. A value of -1 or 0 means it starts immediately.
        /// </summary>
        public long ValidFrom { get; set; }

        /// <summary>
        /// The point of time this Note expires. A value of -1 means it is infinite.
        /// </summary>
        public long ValidUntil { get; set; }

        public string Net { get; set; }

        /// <summary>
        /// Default minimum priority value for notes to be displayed as alert.
        /// </summary>
        public static string MINIMUM_ALERT_PRIORITY = "verylow";

        public Note()
        {
            // Every string gets an empty default so that Equals can call Header, ReferenceLink and
            // Text without null checks on instances built here. ValidFrom and ValidUntil default
            // to -1, meaning "immediately" and "infinite".
            ConcernedLines = new List<Line>();
            ConcernedStops = new List<Odv>();
            ContentType = TYPE_GENERIC;
            CreationTime = -1;
            Links = new List<Link>();
            Validities = new List<Validity>();
            Header = "";
            Id = "";
            Location = null;
            Priority = "normal";
            ReferenceLink = "";
            Subtype = "";
            SequenceID = "";
            Text = "";
            Type = "";
            ValidFrom = -1;
            ValidUntil = -1;
            Net = "";
        }

        ~Note()
        {
            // ConcernedLines and ConcernedStops are only assigned in the constructor, but Links
            // has a public setter and may be null.
            if (ConcernedLines != null)
            {
                ConcernedLines.Clear();
            }

            if (ConcernedStops != null)
            {
                ConcernedStops.Clear();
            }

            if (Links != null)
            {
                Links.Clear();
            }
        }

        public Note(byte type, string text) : this()
        {
            this.ContentType = type;
            this.Text = text;
        }

        public void AddConcernedLine(Line line)
        {
            this.ConcernedLines.Add(line);
        }

        public void AddConcernedStop(Odv stop)
        {
            this.ConcernedStops.Add(stop);
        }

        /// <summary>
        /// Returns the numeric priority value for given priority string value 
        /// </summary>
        /// <param name="priority"> The priority value as a string </param>
        /// <returns> The numeric priority value, -1 if priority is not valid </returns>
        public static int GetPriorityLevel(string priority)
        {
            // Matching is exact and case-sensitive, so "VeryLow" or "verylow" map to -1 just like
            // unknown values. A null priority throws.
            int prioNumeric = -1;
            if (priority.Equals("veryLow"))
            {
                prioNumeric = 1;
            } 
            else if (priority.Equals("low"))
            {
                prioNumeric = 2;
            }
            else if (priority.Equals("normal"))
            {
                prioNumeric = 3;
            }
            else if (priority.Equals("high"))
            {
                prioNumeric = 4;
            }
            else if (priority.Equals("veryHigh"))
            {
                prioNumeric = 5;
            }
            return prioNumeric;
        }

        /// <summary>
        /// Picks and returns the note with highest priority
        /// </summary>
        /// <param name="notes"> List of notes for seletion </param>
        /// <returns> The note with the highest priority </returns>
        public static Note GetMostImportantNote(List<Note> notes)
        {
            if (notes == null)
            {
                return null;
            }
            Note max = null;
            foreach (Note no in notes)
            {
                // Strict less-than keeps the first note among equal priorities. An empty list
                // returns null. If no priority is recognised, the first note is returned. Unlike
                // HasMinimumPriority, an empty priority is not treated as "normal" here.
                if (max == null || GetPriorityLevel(max.Priority) < GetPriorityLevel(no.Priority))
                {
                    max = no;
                }
            }
            return max;
        }

        /// <summary>
        /// Returns all notes with at least the given minimum priority
        /// </summary>
        /// <param name="notes"> List of notes from which to pick </param>
        /// <param name="minimumPriority"> The minimum priority value as string </param>
        /// <returns> All notes </returns>
        public static List<Note> GetNotes(List<Note> notes, string minimumPriority)
        {
            // Returns a new list in the input order. The input is never modified, and null input
            // gives an empty list.
            List<Note> ret = new List<Note>();
            if (notes == null)
            {
                return ret;
            }
            foreach (Note no in notes)
            {
                if (HasMinimumPriority(no, minimumPriority))
                {
                    ret.Add(no);
                }
            }
            return ret;
        }

        /// <summary>
        /// Checks if the given list of notes has at least one note with at least the given minimum priority
        /// </summary>
        /// <param name="notes"> List of notes on which to check for the minimum priority </param>
        /// <param name="minimumPriority"> The minimum priority value as string </param>
        /// <returns> True if there is a note with at least given priority, false if not </returns>
        public static bool HasNotes(List<Note> notes, string minimumPriority)
        {
            if (notes == null)
            {
                return false;
            }
            foreach (Note no in notes)
            {
                if (HasMinimumPriority(no, minimumPriority))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks if the given note has at least the given minimum priority
        /// </summary>
        /// <param name="note"> The note to check </param>
        /// <param name="minimumPriority"> The priority string to check against </param>
        /// <returns> True if the note has at least the given priority, false if not </returns>
        public static bool HasMinimumPriority(Note note, string minimumPriority)
        {
            // An unrecognised minimum gives -1, which every note passes.
            int checkWith = GetPriorityLevel(minimumPriority);
            string notePrio = "normal";
            // A missing or empty note priority counts as "normal". For example, "" vs "high"
            // compares 3 >= 4 and fails. A non-empty unknown priority ranks -1 and fails any valid
            // minimum.
            if (note.Priority != null && note.Priority.Length > 0)
            {
                notePrio = note.Priority;
            }
            if (GetPriorityLevel(notePrio) >= checkWith)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the path to the image representing the highest priority note in the given note list
        /// </summary>
        /// <param name="notes"> List of notes from which to pick </param>
        /// <returns> The name of the drawable as a string </returns>
		public static string GetNoteIndicatorIconPath(List<Note> notes)
		{
			// Null or empty input gives "", while notes with only unrecognised priorities give
			// "notify".
			if (notes == null || notes.Count == 0)
				return "";

			string imagePath;

			int max = -1;
			foreach (Note no in notes)
			{
				// The note priority is not defaulted, so an empty one ranks -1 and a null one
				// throws.
				int notePrio = GetPriorityLevel(no.Priority);
				if (notePrio > max)
				{
					max = notePrio;
				}
			}

			// Maps the levels 1 to 5 from GetPriorityLevel to drawable names in the same order.
			if (max == 1)
			{
				imagePath = "notify_verylow";
			}
			else if (max == 2)
			{
				imagePath = "notify_low";
			}
			else if (max == 3)
			{
				imagePath = "notify_normal";
			}
			else if (max == 4)
			{
				imagePath = "notify_high";
			}
			else if (max == 5)
			{
				imagePath = "notify_veryhigh";
			}
			else
			{
				imagePath = "notify";
			}

			return imagePath;
		}

        /// <summary>
        /// Checks if the given line, or rather its name and direction, are featured in the concerned lines list for this note
        /// </summary>
        /// <param name="lineName"> Name of the line to check </param>
        /// <param name="towards"> The direction of the line to check </param>
        /// <returns> True if the line is concerned, false otherwise </returns>
        public bool IsLineConcerned(string lineName, string towards)
        {
            foreach (Line line in ConcernedLines)
            {
                // Both name and direction must match exactly, case included.
                if (line.Name.Equals(lineName) && line.Direction.Equals(towards))
                {
                    return true;
                }
            }
            return false;
        }

		/// <summary>
		/// Identity is Provider, ContentType, Header, ReferenceLink, Text and the validity range.
		/// Id, Priority, concerned lines and stops, and links are ignored, so notes differing only
		/// there count as duplicates.
		/// </summary>
		public override bool Equals(object o)
        {
            if (o is Note)
            {
                Note n = (Note) o;
                // String fields are compared null-aware: both null counts as equal.
                if ((this.Provider == null && n.Provider != null) || (this.Provider != null && n.Provider == null) || (this.Provider != null && n.Provider != null && !this.Provider.Equals(n.Provider)))
                {
                    return false;
                }
                if (ContentType != n.ContentType || !string.Equals(Header, n.Header) || !string.Equals(ReferenceLink, n.ReferenceLink) || !string.Equals(Text, n.Text))
                {
                    return false;
                }
                if (ValidFrom != n.ValidFrom || ValidUntil != n.ValidUntil)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses exactly the fields Equals compares, skipping nulls. All are settable, so changing
        /// them after adding a note to a hash-based collection breaks lookup.
        /// </summary>
        public override int GetHashCode()
        {
            int ret = 13;
            if (this.Provider != null)
            {
                ret = ret * 7 + this.Provider.GetHashCode();
            }
            ret = ret * 7 + ContentType.GetHashCode();
            if (Header != null)
            {
                ret = ret * 7 + Header.GetHashCode();
            }
            if (ReferenceLink != null)
            {
                ret = ret * 7 + ReferenceLink.GetHashCode();
            }
            if (Text != null)
            {
                ret = ret * 7 + Text.GetHashCode();
            }
            ret = ret * 7 + ValidFrom.GetHashCode();
            ret = ret * 7 + ValidUntil.GetHashCode();
            return ret;
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Gets a new Note instance from a JSON object.
        /// </summary>
        /// <param name="json"> The JSON object to parse </param>
        /// <returns> A new Note instance representing the JSON object </returns>
        public static Note FromJSON(JObject json)
        {
            // Only these keys are read. Lines, stops, links, validities, Location, ReferenceLink,
            // Net and MapSymbolType keep constructor defaults. Missing string keys become null,
            // replacing the empty defaults. Missing or null numeric keys make the casts throw, and
            // a contentType outside 0–255 overflows.
            Note ret = new Note();
            ret.Appearance = (string) json["appearance"];
            ret.ContentType = (byte) json["contentType"];
            ret.CreationTime = (long)json["createdAt"];
            ret.ValidFrom = (long)json["validFrom"];
            ret.ValidUntil = (long)json["validUntil"];
            ret.Id = (string) json["id"];
            ret.SequenceID = (string) json["seqId"];
            ret.Header = (string) json["header"];
            ret.Text = (string)json["text"];
            ret.Priority = (string)json["prio"];
            ret.Provider = (string)json["prov"];
            ret.Subject = (string)json["subj"];
            ret.Subtype = (string)json["subType"];
            ret.Type = (string)json["type"];
            return ret;
        }

        /// <summary>
        /// Builds a JSON object from this note instance.
        /// </summary>
        /// <returns> A JSON object representation of this note </returns>
        public JObject ToJSON()
        {
            // Writes the same keys FromJSON reads, so a round trip preserves exactly those fields.
            // Null strings are written as JSON null.
            JObject ret = new JObject();
            ret.Add("appearance", Appearance);
            ret.Add("contentType", ContentType);
            ret.Add("createdAt", CreationTime);
            ret.Add("validFrom", ValidFrom);
            ret.Add("validUntil", ValidUntil);
            ret.Add("id", Id);
            ret.Add("seqId", SequenceID);
            ret.Add("header", Header);
            ret.Add("text", Text);
            ret.Add("prio", Priority);
            ret.Add("prov", Provider);
            ret.Add("subj", Subject);
            ret.Add("subType", Subtype);
            ret.Add("type", Type);
            return ret;
        }

		public class Link
		{
			public string Label { get; set; }
			public string Url { get; set; }
		}

		public class Validity
		{
			public long From { get; set; }
			public long Until { get; set; }
		}
	}
}
