/*
 * Serializable record of an imprint page's key, URL, language and modification time, whose
 * equality depends on key and language only.
 */
using System.Runtime.Serialization;

namespace Com.Evletro.Common.Util.Config
{
    [DataContract]
    public class Imprint
    {
        [DataMember]
        public string Key { get; set; }
        [DataMember]
        public string Url { get; set; }
        [DataMember]
        public string Language { get; set; }
        [DataMember]
        public long ModificationTimestamp { get; set; }

        public Imprint()
        {
            ModificationTimestamp = -1;
            Language = "en";
        }
        /// <summary>
        /// DataContractSerializer does not run the constructor, so this hook restores the same
        /// defaults (-1 and "en") for members missing from the data.
        /// </summary>
        [OnDeserializing]
        public void OnDeserializing(StreamingContext context)
        {
            ModificationTimestamp = -1;
            Language = "en";
        }
        /// <summary>
        /// Null or empty parts are skipped, so with both absent the hash stays 13. Equals compares
        /// these hashes, so URL and timestamp have no effect on equality.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            if(Key != null && !Key.Equals(string.Empty))
            {
                hash = (hash * 7) + Key.GetHashCode();
            }
            if(Language != null && !Language.Equals(string.Empty))
            {
                hash = (hash * 7) + Language.GetHashCode();
            }

            return hash;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is Imprint))
                return false;
            return GetHashCode() == obj.GetHashCode();
        }
    }
}
