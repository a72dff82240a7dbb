using System.Collections.Generic;

namespace Com.Evletro.Common.Efa.Basic
{
    /// <summary>
    /// Equality comparer to use ODV's EqualsForEFA following the IEqualityComparer interface.
    /// </summary>
    public class OdvForEfaEqualityComparer : IEqualityComparer<Odv>
    {
        /// <summary>
        /// Lets hash-based collections match stops by EqualsForEFA. x must not be null.
        /// </summary>
        public bool Equals(Odv x, Odv y)
        {
            return x.EqualsForEFA(y);
        }

        public int GetHashCode(Odv obj)
        {
            return obj.GetHashCodeForEfa();
        }
    }
}
