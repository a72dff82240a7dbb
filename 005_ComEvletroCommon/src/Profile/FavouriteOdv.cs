/*
 * Builds a serializable favourite location from a plain Odv by copying it field by field, and
 * compares favourites by EFA equality plus their departure filters. The copy constructor takes
 * over the location fields, the nested coordinate details and the stop info. When the source is
 * itself a favourite, it also takes the label and a copy of the filter setting.
 * EqualsForEfaAndFilterSetting first defers to EqualsForEFA and only then compares the two filter
 * settings through their string forms.
 */
using Com.Evletro.Common.Efa.Basic;
using System.Runtime.Serialization;

namespace Com.Evletro.Common.Profile
{
    /// <summary>
    /// DataContract together with DataMember on the three added properties puts them in the
    /// serialized form alongside whatever Odv contributes.
    /// </summary>
    [DataContract]
    public class FavouriteOdv : Odv
    {
        /// <summary>
        /// The copy constructor never sets this, so a converted favourite stays unpinned even when
        /// its source was pinned.
        /// </summary>
        [DataMember]
        public bool IsPinned { get; set; }

        [DataMember]
        public string Label { get; set; }

        [DataMember]
        public DepartureFilterSetting DepartureFilterSetting { get; set; }

        /// <summary>
        /// Mit der Verwendung des parameterlosen Konstruktors wird 'IsPinned' auf 'false' gesetzt.
        /// </summary>
        public FavouriteOdv() {}

        /// <summary>
        /// Erstellt eine 'FavouriteOdv' anhand des übergebenen 'Odv' Objekts.
        /// </summary>
        /// <param name="odv">Das zu konvertierende 'Odv' Objekt.</param>
        public FavouriteOdv(Odv odv)
        {
            // A null source yields an object holding only default values instead of throwing.
            if (odv == null) return;
            AdditionalName = odv.AdditionalName;
            if (odv.Attributes != null)
            {
                // Entries are added one by one into this object's own Attributes; the source
                // collection is not assigned.
                foreach (string key in odv.Attributes.Keys)
                {
                    Attributes.Add(key, odv.Attributes[key]);
                }
            }
            CorrespondingLineMotType = odv.CorrespondingLineMotType;
            CorrespondingLineMotCode = odv.CorrespondingLineMotCode;
            CoordX = odv.CoordX;
            CoordY = odv.CoordY;
            if (odv.CoordInfoDetail != null)
            {
                // A new CoordInfoDetails is created whenever the source has one, even if none of
                // its fields pass the checks below.
                CoordInfoDetail = new CoordInfoDetails();
                // ProviderID and Type are copied together or not at all: if either is null or
                // empty, both keep their defaults.
                if (!string.IsNullOrEmpty(odv.CoordInfoDetail.ProviderID) && !string.IsNullOrEmpty(odv.CoordInfoDetail.Type))
                {
                    CoordInfoDetail.ProviderID = odv.CoordInfoDetail.ProviderID;
                    CoordInfoDetail.Type = odv.CoordInfoDetail.Type;
                }
                if (odv.CoordInfoDetail.Station != null)
                {
                    // Only the address of a vehicle sharing station is carried over; the station
                    // otherwise keeps its defaults.
                    CoordInfoDetail.Station = new VehicleSharingStation();
                    if (!string.IsNullOrEmpty(odv.CoordInfoDetail.Station.Address))
                    {
                        CoordInfoDetail.Station.Address = odv.CoordInfoDetail.Station.Address;
                    }
                }
                if (odv.CoordInfoDetail.ChargingStation != null)
                {
                    // Address, postal code and place are each copied only when non-empty, so a
                    // null or empty source value never overwrites a default.
                    CoordInfoDetail.ChargingStation = new ChargingStation();
                    if (!string.IsNullOrEmpty(odv.CoordInfoDetail.ChargingStation.Address))
                    {
                        CoordInfoDetail.ChargingStation.Address = odv.CoordInfoDetail.ChargingStation.Address;
                    }
                    if (!string.IsNullOrEmpty(odv.CoordInfoDetail.ChargingStation.PostalCode))
                    {
                        CoordInfoDetail.ChargingStation.PostalCode = odv.CoordInfoDetail.ChargingStation.PostalCode;
                    }
                    if (!string.IsNullOrEmpty(odv.CoordInfoDetail.ChargingStation.Place))
                    {
                        CoordInfoDetail.ChargingStation.Place = odv.CoordInfoDetail.ChargingStation.Place;
                    }
                    if (!string.IsNullOrEmpty(odv.CoordInfoDetail.ChargingStation.PostalCode))
                    {
                        CoordInfoDetail.ChargingStation.PostalCode = odv.CoordInfoDetail.ChargingStation.PostalCode;
                    }
                }
            }
            Description = odv.Description;
            Id = odv.Id;
            IconName = odv.IconName;
            // AdditionalStopInfo is non-null after this constructor runs; without source info its
            // two ids keep their defaults.
            AdditionalStopInfo = new AdditionalStopInformation();
            if (odv.AdditionalStopInfo != null)
            {
                AdditionalStopInfo.GlobalId = odv.AdditionalStopInfo.GlobalId;
                AdditionalStopInfo.PointGlobalId = odv.AdditionalStopInfo.PointGlobalId;
            }
            if (odv.IndoorInstruction != null)
            {
                // Instructions are appended one by one into this object's own IndoorInstruction
                // list.
                foreach (TurnInstruction tr in odv.IndoorInstruction)
                {
                    IndoorInstruction.Add(tr);
                }
            }
            MajorMot = odv.MajorMot;
            MapName = odv.MapName;
            Name = odv.Name;
            PlateCode = odv.PlateCode;
            Omc = odv.Omc;
            PlaceID = odv.PlaceID;
            PlaceName = odv.PlaceName;
            PoolIndex = odv.PoolIndex;
            Tags = odv.Tags;
            Type = odv.Type;
            StatelessID = odv.StatelessID;

            // Label and filter setting exist only on favourites, so a plain Odv source leaves both
            // unset.
            if (odv is FavouriteOdv)
            {
                Label = ((FavouriteOdv)odv).Label;
                // The source setting goes through DepartureFilterSetting.Copy rather than being
                // assigned directly.
                DepartureFilterSetting = Profile.DepartureFilterSetting.Copy(((FavouriteOdv)odv).DepartureFilterSetting);
            }
        }

        /// <summary>
        /// Überprüft, ob zwei Objekte vom selben Typ 'FavouriteOdv' für die EFA gleich sind und dieselben Abfahrtsfilter haben.
        /// </summary>
        /// <param name="other">Das Objekt, mit dem das aktuelle Objekt verglichen wird.</param>
        /// <returns>Gibt true zurück, wenn die beiden Objekte für die EFA gleich sind und dieselben Abfahrtsfilter haben. Andernfalls wird false zurückgegeben.</returns>
        public bool EqualsForEfaAndFilterSetting(FavouriteOdv other)
        {
            // The && short-circuits, so the filter settings are compared only when EqualsForEFA
            // returns true.
            if (EqualsForEFA(other) && IsFilterSettingEqual(other))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Evaluiert, ob die DepartureFilterSettings der Favoriten gleich sind.
        /// </summary>
        /// <param name="other">Das zu vergleichende Favoritenobjekt.</param>
        /// <returns>True, falls gleich; ansonsten false.</returns>
        private bool IsFilterSettingEqual(FavouriteOdv other)
        {
            // Two missing settings count as equal. If exactly one is missing, the settings are
            // unequal, and the string comparison below is never reached with a null setting.
            if (DepartureFilterSetting == null && other.DepartureFilterSetting == null)
            {
                return true;
            }
            else if (DepartureFilterSetting == null || other.DepartureFilterSetting == null)
            {
                return false;
            }

            // Settings are compared through the strings returned by LineFilterToString and
            // PlatformFilterToString, so two distinct setting objects match whenever both
            // renderings are equal.
            string selfLineFilter = DepartureFilterSetting.LineFilterToString(DepartureFilterSetting.LineFilter);
            string otherLineFilter = DepartureFilterSetting.LineFilterToString(other.DepartureFilterSetting.LineFilter);
            string selfPlatformFilter = DepartureFilterSetting.PlatformFilterToString(DepartureFilterSetting.PlatformFilter);
            string otherPlatformFilter = DepartureFilterSetting.PlatformFilterToString(other.DepartureFilterSetting.PlatformFilter);
            if (selfLineFilter.Equals(otherLineFilter) && selfPlatformFilter.Equals(otherPlatformFilter))
            {
                return true;
            }

            return false;
        }
    }
}
