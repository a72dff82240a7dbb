/*
 * Describes one transit line and moves it between three forms. The first is a colon-separated EFA
 * line ID, built by GetEfaLineID and parsed by SetFromEfaID. The second is a JSON object with
 * short keys, via FromJSON and ToJSON. The third is DataContract serialization of the DataMember
 * fields. Name and Number store the raw text and pass it through I18n.I18n.TranslateNumbers on
 * read. Equality is delegated to a LineComparer instance, created in the constructor or lazily
 * after deserialization, while the hash codes are computed here from the ID parts.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Com.Evletro.Common.Util;
using System.Runtime.Serialization;

namespace Com.Evletro.Common.Efa.Basic
{
    [DataContract]
    public class Line
    {
        public static readonly string TAG_DONT_SAVE_IN_PROFILE = "DONT_SAVE_IN_PROFILE";
        /// <summary>
        /// Positions of the parts in the colon-split EFA line ID, as used by SetFromEfaID and
        /// Departure.GetLineIDFields.
        /// </summary>
        public const int LINEID_SUBNET_INDEX = 0;
        public const int LINEID_LINEID_INDEX = 1;
        public const int LINEID_LINE_EXT_INDEX = 2;
        public const int LINEID_DIRECTION_INDEX = 3;
        public const int LINEID_PROJECT_INDEX = 4;
        /// <summary>
        /// Marks an unset MotCode or MotType; both start with this value.
        /// </summary>
        public const int UNDEFINED_MOT = int.MaxValue;

        /// <summary>
        /// Not a DataMember, so it is null on deserialized instances, which EqualsForEfa handles.
        /// </summary>
        LineComparer lineComparer;
        private string _number;
        private string _name;
        [DataMember]public string Branch { get; set; }
        [DataMember]public string Description { get; set; }
        [DataMember]public string DestinationText { get; set; }
        [DataMember]public string Direction { get; set; }
        [DataMember]public string Extension { get; set; }
        [DataMember]public string Number {
            get{ return I18n.I18n.TranslateNumbers(_number); } 
            set{ _number = value; }
        }
        [DataMember]public string Project { get; set; }
		[DataMember]public string NetOperatorName { get; set; } = string.Empty;
		[DataMember]public string NetOperatorCode { get; set; } = string.Empty;
        [DataMember]public string Id { get; set; }

        public string EfaLineID { get{ return GetEfaLineID(); }
            set{ SetFromEfaID(value); }
        }
        [DataMember]public int MotCode { get; set; }
        [DataMember]public int MotType { get; set; }

        [DataMember]public string SpTr { get; set; }

        /// <summary>
        /// Returns the preferred code, or the other one when the preferred code is UNDEFINED_MOT or
        /// -1. ForceUsingTypeAsMOT makes MotType the preferred one. With the flag off, MotCode -1
        /// and MotType 5 give 5. If both are unset, the fallback value is returned as is.
        /// </summary>
        public int MotTypeOrCode {
            get {
                if (AppConfig.Instance.ForceUsingTypeAsMOT) {
                    if (MotType == UNDEFINED_MOT || MotType == -1)
                        return MotCode;
                    else
                        return MotType;
                }
                if (MotCode == UNDEFINED_MOT || MotCode == -1)
                    return MotType;
                return MotCode;
            }
        }
        public LineStopSequence LineStopSequence { get; set; }
        [DataMember]public string Name {
            get{ return I18n.I18n.TranslateNumbers(_name); } 
            set{ _name = value; }
        }
        [DataMember]public string Net { get; set; }
        public List<string> Tags { get; set; }
        [DataMember]public string Valid { get; set; }
        [DataMember]public string ValidFrom { get; set; }
        [DataMember]public string ValidTo { get; set; }

        public Line()
        {
            this.Tags = new List<string>();
            MotCode = UNDEFINED_MOT;
            MotType = UNDEFINED_MOT;
            lineComparer = LineComparer.CreateInstance();
        }

        /// <summary>
        /// DataContractSerializer does not run the constructor, so this sets the defaults first.
        /// MotCode and MotType from the data then overwrite them, while Tags, which is not a
        /// DataMember, stays an empty list.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context) {
            Tags = new List<string>();
            MotCode = UNDEFINED_MOT;
            MotType = UNDEFINED_MOT;
        }

        /// <summary>
        /// Tags gets a new list, so tag changes on the copy do not touch the original. Name and
        /// Number are read through their getters, so the copy stores the translated text.
        /// Description and LineStopSequence keep their defaults.
        /// </summary>
        public Line Copy(){
            return new Line {
                Branch = this.Branch,
                Direction = this.Direction,
                Extension = this.Extension,
                Id = this.Id,
                MotType = this.MotType,
                MotCode = this.MotCode,
                Name = this.Name,
                Net = this.Net,
                NetOperatorName = this.NetOperatorName,
                NetOperatorCode = this.NetOperatorCode,
                Number = this.Number,
                Project = this.Project,
                Valid = this.Valid,
                ValidFrom = this.ValidFrom,
                ValidTo = this.ValidTo,
                DestinationText = this.DestinationText,
                Tags = new List<string>(this.Tags),
                SpTr = this.SpTr
            };
        }

        /// <summary>
        /// Fills each placeholder with its non-null value, then blanks any that remain. Branch and
        /// Id share the second field with no separator. For example, Net "n", Branch "12", Id "345"
        /// and the rest null give "n:12345:::".
        /// </summary>
        private string GetEfaLineID () {
            string template = "<net>:<branch><line>:<lineExt>:<dir>:<proj>";
            if (this.Net != null)
                template = template.Replace ("<net>", this.Net);
            if (this.Branch != null)
                template = template.Replace ("<branch>", this.Branch);
            if (this.Id != null)
                template = template.Replace ("<line>", this.Id);
            if (this.Extension != null)
                template = template.Replace ("<lineExt>", this.Extension);
            if (this.Direction != null)
                template = template.Replace ("<dir>", this.Direction);
            if (this.Project != null)
                template = template.Replace ("<proj>", this.Project);
            template = template.Replace ("<net>", "");
            template = template.Replace ("<branch>", "");
            template = template.Replace ("<line>", "");
            template = template.Replace ("<lineExt>", "");
            template = template.Replace ("<dir>", "");
            template = template.Replace ("<proj>", "");
            return template;
        }

        /// <summary>
        /// Needs at least five fields, otherwise nothing changes; extra fields are ignored. The
        /// second field is split into a two-character Branch and the rest as Id, but only when it
        /// is longer than two characters. So "n:12345:e:H:p" sets Branch "12" and Id "345", while
        /// "n:12:e:H:p" leaves both as they were. A null argument throws.
        /// </summary>
        public void SetFromEfaID (string efaLineID) {
            string[] split = efaLineID.Split (':');
            if (split.Length >= 5) {
                string lineID = split [LINEID_LINEID_INDEX];
                if (lineID.Length > 2) {
                    this.Branch = lineID.Substring (0, 2);
                    this.Id = lineID.Substring (2);
                }
                this.Direction = split [LINEID_DIRECTION_INDEX];
                this.Extension = split [LINEID_LINE_EXT_INDEX];
                this.Net = split [LINEID_SUBNET_INDEX];
                this.Project = split [LINEID_PROJECT_INDEX];
            }
        }


        /// <summary>
        /// String fields become null when their key is missing, but "code" and "type" are cast to
        /// int, so they must be present and numeric. Tags, ValidFrom, ValidTo and LineStopSequence
        /// are not read. A missing "operator" or "opCode" replaces the empty-string default with
        /// null.
        /// </summary>
        public static Line FromJSON (JObject json)
        {
					return new Line
          {
              Branch = (string)json["branch"],
              Description = (string)json["desc"],
              DestinationText = (string)json["dest"],
              Direction = (string)json["dir"],
              Extension = (string)json["ext"],
              Number = (string)json["num"],
              Project = (string)json["proj"],
              NetOperatorName = (string)json["operator"],
              NetOperatorCode = (string)json["opCode"],
              Id = (string)json["id"],
              MotCode = (int)json["code"],
              MotType = (int)json["type"],
              Name = (string)json["name"],
              Net = (string)json["net"],
              Valid = (string)json["valid"],
              SpTr = (string)json["spTr"]
					};
        }
				
        /// <summary>
        /// Uses the same keys that FromJSON reads, so a line survives the round trip for those
        /// fields. Name and Number are written in translated form.
        /// </summary>
        public JObject ToJSON ()
        {
            var json = new JObject
            {
                {"branch", this.Branch },
                {"desc", this.Description},
                {"dest", this.DestinationText},
                {"dir", this.Direction},
                {"ext", this.Extension},
                {"num", this.Number},
                {"proj", this.Project},
                {"operator", this.NetOperatorName},
                {"opCode", this.NetOperatorCode},
                {"id", this.Id},
                {"code", this.MotCode},
                {"type", this.MotType},
                {"name", this.Name},
                {"net", this.Net},
                {"valid", this.Valid},
                {"spTr", this.SpTr }
            };
            return json;
        }

        public override bool Equals (object obj)
        {
            if (obj == null || !(obj is Line)) {
                return false;
            }

            Line other = (Line) obj;
            return EqualsForEfa(other);
        }

        /// <summary>
        /// The null check covers lines made by DataContractSerializer, which skips the constructor
        /// that normally creates the comparer.
        /// </summary>
        public bool EqualsForEfa(Line other) {
            if (lineComparer == null) {
                lineComparer = LineComparer.CreateInstance();
                return lineComparer.EqualsForEfa(this, other);
            }
            return lineComparer.EqualsForEfa(this, other);
        }

        /// <summary>
        /// Combines the six EFA line ID parts and skips nulls: for each present value, the running
        /// hash is multiplied by 7 and that value's hash is added. With only Id set, the result is
        /// 13 * 7 + Id.GetHashCode().
        /// </summary>
        public override int GetHashCode () {
            int hashCode = 13;

            if (this.Branch != null) {
                hashCode = (hashCode * 7) + this.Branch.GetHashCode ();
            }
            if (this.Direction != null) {
                hashCode = (hashCode * 7) + this.Direction.GetHashCode ();
            }
            if (this.Extension != null) {
                hashCode = (hashCode * 7) + this.Extension.GetHashCode ();
            }
            if (this.Id != null) {
                hashCode = (hashCode * 7) + this.Id.GetHashCode ();
            }
            if (this.Net != null) {
                hashCode = (hashCode * 7) + this.Net.GetHashCode ();
            }
            if (this.Project != null) {
                hashCode = (hashCode * 7) + this.Project.GetHashCode ();
            }

            return hashCode;
        }

        /// <summary>
        /// Coarser than GetHashCode: lines that differ only in Direction, Extension or Project get
        /// the same value.
        /// </summary>
        public int GetHashCodeOnlyBranchIdNet () {
            int hashCode = 13;

            if (this.Branch != null) {
                hashCode = (hashCode * 7) + this.Branch.GetHashCode ();
            }
            if (this.Id != null) {
                hashCode = (hashCode * 7) + this.Id.GetHashCode ();
            }
            if (this.Net != null) {
                hashCode = (hashCode * 7) + this.Net.GetHashCode ();
            }

            return hashCode;
        }
    }
}
