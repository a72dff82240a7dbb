/*
 * Decides whether two lines match by comparing Branch, Direction, Extension, Id, Net, Project and
 * Number one after another, and hands out comparers through a factory whose concrete type can be
 * swapped.
 */
using System;


namespace Com.Evletro.Common.Efa.Basic {
    public class LineComparer {
        /// <summary>
        /// CreateInstance builds from this static type with Activator, so assigning a subclass type
        /// with a public parameterless constructor makes later calls return that subclass; a type
        /// not derived from LineComparer makes the cast throw.
        /// </summary>
        public static System.Type TEMPLATE_TYPE = typeof(LineComparer);

        public static LineComparer CreateInstance() {
            return (LineComparer) Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public virtual bool EqualsForEfa(Line line1, Line line2) {
            // Either line being null, including both, counts as not equal.
            if (line1 == null || line2 == null) {
                return false;
            }

            // Each check rejects when one side is null and the other is not, or when both are set
            // and differ by Equals; two nulls pass, so Branch null on both lines still matches.
            if (line2.Branch != null && line1.Branch != null && !line2.Branch.Equals(line1.Branch) || ((line2.Branch == null) && (line1.Branch != null)) || ((line2.Branch != null) && (line1.Branch == null))) {
                return false;
            }

            if (line2.Direction != null && line1.Direction != null && !line2.Direction.Equals(line1.Direction) || ((line2.Direction == null) && (line1.Direction != null)) || ((line2.Direction != null) && (line1.Direction == null))) {
                return false;
            }

            if (line2.Extension != null && line1.Extension != null && !line2.Extension.Equals(line1.Extension) || ((line2.Extension == null) && (line1.Extension != null)) || ((line2.Extension != null) && (line1.Extension == null))) {
                return false;
            }

            if (line2.Id != null && line1.Id != null && !line2.Id.Equals(line1.Id) || ((line2.Id == null) && (line1.Id != null)) || ((line2.Id != null) && (line1.Id == null))) {
                return false;
            }

            if (line2.Net != null && line1.Net != null && !line2.Net.Equals(line1.Net) || ((line2.Net == null) && (line1.Net != null)) || ((line2.Net != null) && (line1.Net == null))) {
                return false;
            }

            if (line2.Project != null && line1.Project != null && !line2.Project.Equals(line1.Project) || ((line2.Project == null) && (line1.Project != null)) || ((line2.Project != null) && (line1.Project == null))) {
                return false;
            }

            if (line2.Number != null && line1.Number != null && !line2.Number.Equals(line1.Number) || ((line2.Number == null) && (line1.Number != null)) || ((line2.Number != null) && (line1.Number == null))) {
                return false;
            }

            return true;
        }
    }
}
