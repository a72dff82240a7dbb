/*
 * Plain data for one rating: id, numeric value, note, creator flag and creator name. Equals and
 * GetHashCode both use all five fields, so two ratings are equal only when every field matches,
 * and equal ratings always hash alike.
 */
namespace Com.Evletro.Common.Efa.MobileCommunity.Basic
{
    public class Rating
    {
        public bool Creator { get; set; }
        public string CreatorName { get; set; }
        public int Id { get; set; }
        public string Note { get; set; }
        public float Value { get; set; }

        public Rating() { }

        /// <summary>
        /// value arrives as an int and is widened to the float Value, so 4 is stored as 4.0f.
        /// </summary>
        public Rating(int id, int value, string note, bool creator, string creatorName)
        {
            Id = id;
            Value = value;
            Note = note;
            Creator = creator;
            CreatorName = creatorName;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a Rating, including null, is unequal.
            if (obj == null || !(obj is Rating))
                return false;

            Rating r = obj as Rating;
            if(r.Creator != Creator)
                return false;
            // Both string fields are compared null-aware: two nulls match, null against a non-null
            // value does not, and otherwise the comparison is ordinal and case-sensitive.
            if (CreatorName != null && !CreatorName.Equals(r.CreatorName))
                return false;
            if(CreatorName == null && r.CreatorName != null)
                return false;
            if (r.Id != Id)
                return false;
            if (Note != null && !Note.Equals(r.Note))
                return false;
            if (Note == null && r.Note != null)
                return false;
            // Compared as floats, so 3.5f equals 3.5f, but a NaN Value makes the rating unequal
            // even to itself.
            if (r.Value != Value)
                return false;
            return true;
        }

        public override int GetHashCode()
        {
            // Null strings add no step. Example with Creator false, CreatorName null and Id 5:
            // 13*7 + 0 = 91, then 91*7 + 5 = 642, then the Note step is skipped and Value's hash
            // is added to 642*7.
            int hashCode = 13;
            hashCode = (hashCode * 7) + Creator.GetHashCode();
            if (CreatorName != null)
                hashCode = (hashCode * 7) + CreatorName.GetHashCode();
            hashCode = (hashCode * 7) + Id.GetHashCode();
            if (Note != null)
                hashCode = (hashCode * 7) + Note.GetHashCode();
            hashCode = (hashCode * 7) + Value.GetHashCode();
            return hashCode;
        }
    }
}
