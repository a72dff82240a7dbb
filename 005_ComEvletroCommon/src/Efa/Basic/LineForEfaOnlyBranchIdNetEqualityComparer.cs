/*
 * Equality comparer for Line that takes equality from the app configuration's rule and hashing
 * from the line's GetHashCodeOnlyBranchIdNet.
 */
using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Basic {
    public class LineForEfaOnlyBranchIdNetEqualityComparer : IEqualityComparer<Line> {
        
        public bool Equals(Line x, Line y) {
            return Util.AppConfig.Instance.AreDisrutpionLinesEqual(x, y);
        }

        public int GetHashCode(Line obj) {
            return obj.GetHashCodeOnlyBranchIdNet();
        }
    }
}
