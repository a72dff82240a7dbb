/*
 * Favourite trips built from an origin Odv, a destination Odv and an optional ordered list of via
 * points, plus a user label and a pinned flag, all exposed as DataContract members. Each trip
 * offers two comparisons. Equals and GetHashCode use the parts' own Equals and GetHashCode.
 * EqualsForEFA and GetHashCodeForEfa use the parts' EFA-specific comparison and hashing instead.
 * ConnectionForEfaEqualityComparer puts the EFA pair behind IEqualityComparer, so hash-based
 * collections and LINQ operators can group trips by that looser or different notion of sameness.
 */
using Com.Evletro.Common.Efa.Basic;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Com.Evletro.Common.Profile
{
    /// <summary>
    /// Hands both calls to the EFA methods of FavouriteConnection, so a HashSet or Distinct built
    /// with this comparer treats trips as duplicates exactly when EqualsForEFA says so.
    /// </summary>
    public class ConnectionForEfaEqualityComparer : IEqualityComparer<FavouriteConnection>
    {
        public bool Equals(FavouriteConnection x, FavouriteConnection y)
        {
            // x is dereferenced, so a null first argument throws a NullReferenceException instead
            // of returning false.
            return x.EqualsForEFA(y);
        }

        public int GetHashCode(FavouriteConnection obj)
        {
            return obj.GetHashCodeForEfa();
        }
    }

    [DataContract]
    public class FavouriteConnection
    {
        private Odv _destination;
        private Odv _origin;
        private List<ViaPoint> _vias;

        public FavouriteConnection(Odv origin, Odv destination)
        {
            this.Origin = origin;
            this.Destination = destination;
        }

        public FavouriteConnection(Odv origin, Odv destination, String label)
        {
            this.Origin = origin;
            this.Destination = destination;
            this.Label = label;
        }

        public FavouriteConnection(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            this.Origin = origin;
            this.Destination = destination;
            this.Vias = vias;
        }

        public FavouriteConnection(Odv origin, Odv destination, List<ViaPoint> vias, String label)
        {
            this.Origin = origin;
            this.Destination = destination;
            this.Vias = vias;
            this.Label = label;
        }

        /// <summary>
        /// Compares origin, destination and vias through their EqualsForEFA methods; a null origin
        /// or destination on this side makes the result false before the other side is looked at.
        /// </summary>
        public bool EqualsForEFA(FavouriteConnection other)
        {
            if (_origin == null || !_origin.EqualsForEFA(other._origin))
            {
                return false;
            }

            if (_destination == null || !_destination.EqualsForEFA(other._destination))
            {
                return false;
            }

            // Accepts the via lists only when both are null, or both are non-null with the same
            // count; exactly one null list returns false, so null and an empty list count as
            // different.
            if (_vias != null && other.Vias != null)
            {
                if (_vias.Count != other.Vias.Count)
                {
                    return false;
                }
            }
            else if (_vias != null || other.Vias != null)
            {
                if ((_vias == null && other.Vias != null) || (_vias != null && other.Vias == null))
                {
                    return false;
                }
            }

            if (_vias != null)
            {
                // Compares by index, so the same via points in a different order are unequal; the
                // equal counts checked above keep other.Vias[i] in range.
                for (int i = 0; i < _vias.Count; i++)
                {
                    if (!_vias[i].EqualsForEFA(other.Vias[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same structure as EqualsForEFA but uses the plain Equals of origin, destination and each
        /// via point; any object that is not a FavouriteConnection gives false.
        /// </summary>
        public override bool Equals(Object obj)
        {
            if (obj == null || !(obj is FavouriteConnection))
            {
                return false;
            }

            FavouriteConnection other = (FavouriteConnection)obj;

            if (_origin == null || !_origin.Equals(other._origin))
            {
                return false;
            }

            if (_destination == null || !_destination.Equals(other._destination))
            {
                return false;
            }

            if (_vias != null && other.Vias != null)
            {
                if (_vias.Count != other.Vias.Count)
                {
                    return false;
                }
            }
            else if (_vias != null || other.Vias != null)
            {
                if ((_vias == null && other.Vias != null) || (_vias != null && other.Vias == null))
                {
                    return false;
                }
            }

            if (_vias != null)
            {
                for (int i = 0; i < _vias.Count; i++)
                {
                    if (!_vias[i].Equals(other.Vias[i]))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Folds the parts in with multiply-by-7-and-add, wrapping silently on overflow. For
        /// example, if only the origin is set, with hash 5, the result is 13*7+5 = 96. A null or
        /// empty via list adds nothing, so both hash alike; this is allowed because only equal
        /// objects must share a hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 13;

            if (_origin != null)
            {
                hashCode = (hashCode * 7) + _origin.GetHashCode();
            }
            if (_destination != null)
            {
                hashCode = (hashCode * 7) + _destination.GetHashCode();
            }
            if (_vias != null && _vias.Count > 0)
            {
                for (int i = 0; i < _vias.Count; i++)
                {
                    hashCode = (hashCode * 7) + _vias[i].GetHashCode();
                }
            }

            return hashCode;
        }

        /// <summary>
        /// Seed 37 and factor 13 for origin and destination, then factor 7 per via point, each part
        /// using its EFA hash so the result agrees with EqualsForEFA.
        /// </summary>
        public int GetHashCodeForEfa()
        {
            int hashCode = 37;

            hashCode = (hashCode * 13) + Origin.GetHashCodeForEfa();
            hashCode = (hashCode * 13) + Destination.GetHashCodeForEfa();
            if (_vias != null && _vias.Count > 0)
            {
                for (int i = 0; i < _vias.Count; i++)
                {
                    hashCode = (hashCode * 7) + _vias[i].GetHashCodeForEfa();
                }
            }

            return hashCode;
        }

        private bool _isPinned;

        [DataMember]
        public bool IsPinned
        {
            get { return _isPinned; }
            set { _isPinned = value; }
        }

        private string _label;

        [DataMember]
        public string Label
        {
            get { return _label; }
            set { _label = value; }
        }

        [DataMember]
        public Odv Destination
        {
            get
            {
                return _destination;
            }

            set
            {
                this._destination = value;
            }
        }

        [DataMember]
        public Odv Origin
        {
            get
            {
                return _origin;
            }

            set
            {
                this._origin = value;
            }
        }

        [DataMember]
        public List<ViaPoint> Vias
        {
            get
            {
                return _vias;
            }

            set
            {
                this._vias = value;
            }
        }
    }
}
