/*
 * Holds the stored profile state as public fields. These cover recent and favourite lines, stops,
 * parking objects, trips and sharing rentals, plus a fake location and the last chosen trip
 * origin, destination, departure point and vias. The constructor gives every list an empty
 * instance, and ClearDataBase returns the object to that same state without replacing the list
 * instances.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Profile.File.Model
{
    public class DataBase
    {
        [DataMember] public List<FavouriteLine> LastLines;

        [DataMember] public List<FavouriteLine> FavouriteLines;

        [DataMember] public List<FavouriteLine> FavouriteDisruptionLines;

        [DataMember] public List<FavouriteOdv> LastOdvs;

        [DataMember] public List<FavouriteOdv> FavouriteOdvs;

		[DataMember] public List<FavouriteOdv> FavouriteParkingObjects;

        [DataMember] public List<FavouriteOdv> FavouriteOdvsPersonalArea;

        [DataMember] public List<FavouriteOdv> DraggableFavouriteOdvs;

        [DataMember] public List<SharingRental> HistoricModeSharingRentals;

        [DataMember] public List<FavouriteConnection> LastTrips;

        [DataMember] public List<FavouriteConnection> FavouriteTrips;

        [DataMember] public EvletroPosition FakeLocation;

        [DataMember] public Odv LastSelectedTripOrigin;

        [DataMember] public Odv LastSelectedDeparturePoint;

        [DataMember] public Odv LastSelectedTripDestination;

        [DataMember] public List<ViaPoint> LastSelectedTripVias;

        /// <summary>
        /// Every list field starts as an empty list, so callers can add to it without a null check.
        /// FakeLocation and the three Odv fields start as null.
        /// </summary>
        public DataBase()
        {
            LastLines = new List<FavouriteLine>();
            FavouriteLines = new List<FavouriteLine>();
            FavouriteParkingObjects = new List<FavouriteOdv>();
            FavouriteDisruptionLines = new List<FavouriteLine>();
            HistoricModeSharingRentals = new List<SharingRental>();
            LastOdvs = new List<FavouriteOdv>();
            FavouriteOdvs = new List<FavouriteOdv>();
            FavouriteOdvsPersonalArea = new List<FavouriteOdv>();
            DraggableFavouriteOdvs = new List<FavouriteOdv>();
            LastTrips = new List<FavouriteConnection>();
            FavouriteTrips = new List<FavouriteConnection>();
            LastSelectedTripVias = new List<ViaPoint>();
        }

        /// <summary>
        /// Empties each list in place instead of assigning new lists, so code holding a reference
        /// to one of these lists sees it emptied. Afterwards the object matches a freshly
        /// constructed one.
        /// </summary>
        internal void ClearDataBase()
        {
            FavouriteDisruptionLines.Clear();
            HistoricModeSharingRentals.Clear();
            LastLines.Clear();
            FavouriteLines.Clear();
            LastOdvs.Clear();
            FavouriteOdvs.Clear();
            FavouriteParkingObjects.Clear();
            FavouriteOdvsPersonalArea.Clear();
            DraggableFavouriteOdvs.Clear();
            LastTrips.Clear();
            FavouriteTrips.Clear();
            // The single-value fields have no collection to clear, so they are reset to null, the
            // same value they have after construction.
            FakeLocation = null;
            LastSelectedTripOrigin = null;
            LastSelectedTripDestination = null;
            LastSelectedDeparturePoint = null;
            LastSelectedTripVias.Clear();
        }
    }
}
