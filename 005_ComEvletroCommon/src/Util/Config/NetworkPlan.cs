/*
 * Describes one downloadable network plan: its key, download URL and type, thumbnail URL,
 * localized label and description, and the timestamps used to decide when the file must be fetched
 * again. Identity rests on Key alone. List lookups and List.Remove therefore treat two instances
 * with the same key as the same plan. Per-language texts live in the I18n dictionary, and
 * DefaultI18n holds the language-independent texts.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Common.Util.Config
{
    [DataContract]
    public class NetworkPlan
    {
        [DataContract]
        public class NetworkPlanI18n
        {
            [DataMember]
            public string Label { get; set; }
            [DataMember]
            public string Description { get; set; }
        }

        [DataMember]
        public string Key { get; set; }
        
        [DataMember]
        public NetworkPlanI18n DefaultI18n { get; set; }
        [DataMember]
        public string DownloadType { get; set; }
        [DataMember]
        public string DownloadUrl { get; set; }
        [DataMember]
        public Dictionary<string, NetworkPlanI18n> I18n { get; set; }
        /// <summary>
        /// Set to -1 by default and when NetworkplanManager deletes the plan; the manager compares
        /// it with ModificationStamp to decide whether the stored file is stale.
        /// </summary>
        [DataMember]
        public long LastDownloadStamp { get; set; }
        [DataMember]
        public long ModificationStamp { get; set; }
        [DataMember]
        public long OfficialModificationStamp { get; set; }
        [DataMember]
        public string ThumbnailUrl {get;set;}

        public NetworkPlan()
        {
            DefaultI18n = new NetworkPlanI18n();
            I18n = new Dictionary<string, NetworkPlanI18n>();
            LastDownloadStamp = -1;
            ModificationStamp = -1;
            DownloadType = DOWNLOAD_TYPE_AUTO;
        }

        /// <summary>
        /// Runs before members are read, because DataContractSerializer skips the constructor;
        /// without it, a definition lacking I18n or DownloadType would leave them null.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            DefaultI18n = new NetworkPlanI18n();
            I18n = new Dictionary<string, NetworkPlanI18n>();
            LastDownloadStamp = -1;
            ModificationStamp = -1;
            DownloadType = DOWNLOAD_TYPE_AUTO;
        }
        public const string DOWNLOAD_TYPE_AUTO = "AUTO";
        public const string DOWNLOAD_TYPE_ON_DEMAND = "ON_DEMAND";

        /// <summary>
        /// Equality and the hash code use only Key, and both dereference it, so Key must not be
        /// null.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is NetworkPlan))
                return false;

            NetworkPlan otherPlan = (NetworkPlan)obj;

            return Key.Equals(otherPlan.Key);
        }

        public override int GetHashCode()
        {
            return 13 * (7 * this.Key.GetHashCode()); 
        }

        public void SetLabel(string label)
        {
            DefaultI18n.Label = label;
        }

        /// <summary>
        /// Updates the entry for the language in place, or creates and stores a new one first, so a
        /// description set earlier for that language is kept.
        /// </summary>
        public void SetLabel(string label, string language)
        {
            NetworkPlanI18n i18n = null;
            if (I18n.ContainsKey(language))
            {
                i18n = I18n[language];
            }
            else
            {
                i18n = new NetworkPlanI18n();
                I18n.AddOrReplace(language,i18n);
            }

            i18n.Label = label;
        }

        public void SetDescription(string desc)
        {
            DefaultI18n.Description = desc;
        }
        /// <summary>
        /// Same lookup-or-create step as the language-specific SetLabel, so a label already set for
        /// the language survives.
        /// </summary>
        public void SetDescription(string description, string language)
        {
            NetworkPlanI18n i18n = null;
            if (I18n.ContainsKey(language))
            {
                i18n = I18n[language];
            }
            else
            {
                i18n = new NetworkPlanI18n();
                I18n.AddOrReplace(language, i18n);
            }

            i18n.Description = description;
        }
    }
}
