/*
 * Declares the store for a user's saved places, lines and connections. It covers favourites,
 * personal area and draggable favourites, parking objects and recent searches. It also holds the
 * last selected trip origin, destination and vias, a fake location and historic sharing rentals,
 * plus a separate string key-value settings container. Most kinds have Get, Contains or Is,
 * InsertOrUpdate, Remove and Replace operations, and the recent lists of lines, odvs and trips are
 * trimmed through the RemoveExcessive methods. Database methods cover preparing, recreating,
 * loading and saving, next to a SavingRequired flag and RollbackInsertsAndDeletes.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.ModeSharing.Basics;
using System.Collections.Generic;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Common.Profile
{
    #region Interface 

    public interface IProfileDBHelper
    {
        void ClearLastLines();
        void ClearLastOdvs();
        void ClearLastTrips();
        bool ContainsFavouriteOdv(FavouriteOdv favouriteOdv);
        bool ContainsFavouriteTrip(FavouriteConnection connection);
        bool ContainsFavouriteOdvPersonalArea(Odv odv);
        bool ContainsDraggableFavouriteOdv(Odv odv);

        List<FavouriteLine> GetFavouriteDisruptionLines();
        List<FavouriteOdv> GetFavouriteOdvs();
        List<FavouriteOdv> GetFavouriteParkingObjects();
        List<FavouriteOdv> GetFavouriteOdvsPersonalArea();
        List<FavouriteOdv> GetDraggableFavouriteOdvs();

        //get last search data
        List<FavouriteConnection> GetFavouriteTrips();
        List<FavouriteLine> GetLastLines();
        List<FavouriteLine> GetFavouriteLines();
        EvletroPosition GetFakeLocation();
        Odv GetLastSelectedTripOrigin();
        Odv GetLastSelectedTripDestination();
        List<ViaPoint> GetLastSelectedTripVias();
        Odv GetLastSelectedDeparturePoint();
        List<FavouriteOdv> GetLastOdvs();
        List<FavouriteConnection> GetLastTrips();
        List<SharingRental> GetHistoricModeSharingRentals();

        //set last search data
        bool InsertOrUpdateFakeLocation(EvletroPosition position);
        bool InsertOrUpdateFavouriteDisruptionLine(Line line);
        bool InsertOrUpdateFavouriteOdv(FavouriteOdv odv, string label);
        bool InsertOrUpdateFavouriteLine(Line line, string label);
        /// <summary>
        /// Unlike most InsertOrUpdate methods, which return bool, this one and
        /// InsertOrUpdateDraggableFavouriteOdv return an int. This one also takes the entry being
        /// replaced as oldOdv.
        /// </summary>
        int InsertOrUpdateFavouriteOdvPersonalArea(Odv odv, string label, FavouriteOdv oldOdv);
        /// <summary>
        /// Draggable favourites are addressed by position index here, and
        /// RemoveDraggableFavouriteOdv removes by the same kind of index rather than by value.
        /// </summary>
        int InsertOrUpdateDraggableFavouriteOdv(FavouriteOdv odv, string label, int index);
        bool InsertOrUpdateFavouriteTrip(Odv origin, Odv destination, string label);
        /// <summary>
        /// The trip methods for favourites, last trips and IsLastTrip come in pairs, one taking a
        /// list of vias and one without.
        /// </summary>
        bool InsertOrUpdateFavouriteTrip(Odv origin, Odv destination, List<ViaPoint> vias, string label);
        bool InsertOrUpdateLastLine(FavouriteLine line);
        bool InsertOrUpdateLastOdv(Odv odv);
        bool IsFavouriteDisruptionLine(Line line);
        bool IsFavouriteParkingObject(Odv parkingObject);
        bool IsLastLine(Line line);
        bool IsLastTrip(Odv origin, Odv destination);
        bool IsLastTrip(Odv origin, Odv destination, List<ViaPoint> vias);
        bool InsertOrUpdateLastTrip(Odv origin, Odv destination);
        bool InsertOrUpdateLastTrip(Odv origin, Odv destination, List<ViaPoint> vias);
        bool InsertOrUpdateLastSelectedTripVias(List<ViaPoint> vias);
        bool InsertOrUpdateLastSelectedTripOrigin(Odv odv);
        bool InsertOrUpdateLastSelectedTripDestination(Odv odv);
        bool InsertOrUpdateLastSelectedDeparturePoint(Odv odv);

        bool InsertOrUpdateFavouriteParkingObject(Odv odv);
        void UpdateHistoricModeSharingRentals(List<SharingRental> rentals);
        
        /// <summary>
        /// howManyToKeep is the count of entries left in place; with 10, any entries beyond ten are
        /// removed.
        /// </summary>
        void RemoveExcessiveLastLines(int howManyToKeep);
        void RemoveExcessiveLastOdvs(int howManyToKeep);
        void RemoveExcessiveLastTrips(int howManyToKeep);
        void RemoveFakeLocation();
        void RemoveFavouriteOdv(FavouriteOdv favOdv);
        void RemoveFavouriteOdvPersonalArea(Odv odv);
        void RemoveDraggableFavouriteOdv(int index);
        void RemoveFavouriteDisruptionLine(Line last);
        void RemoveFavouriteTrip(FavouriteConnection connection);
        void RemoveLastLine(Line line);
        void RemoveFavouriteLine(Line line);
        void RemoveFavouriteParkingObject(Odv parkingObject);
        void RemoveLastOdv(Odv odv);
        void RemoveLastTrip(FavouriteConnection connection);

        /// <summary>
        /// Each Replace method takes a full list for its kind in place of the stored entries.
        /// </summary>
        void ReplaceFavouriteOdvs(List<FavouriteOdv> favs);
        void ReplaceFavouriteOdvsPersonalArea(List<FavouriteOdv> favs);
        void ReplaceDraggableFavouriteOdvs(List<FavouriteOdv> favs);
        void ReplaceFavouriteTrips(List<FavouriteConnection> favs);
        void ReplaceLastTrips(List<FavouriteConnection> lastTrips);
        void ReplaceLastOdvs(List<FavouriteOdv> lastOdvs);
        void ReplaceLastLines(List<FavouriteLine> lastLines);
        void RollbackInsertsAndDeletes();


        void PrepareDatabase();
        void RecreateDatabase();
        void SaveDatabase();
        void LoadData();
        bool SavingRequired { get; }
    }

    #endregion

    /// <summary>
    /// Declares a named string key-value store. GetSetting takes a default for missing keys, and
    /// the overwrite flag of AddSetting decides whether an existing key is replaced.
    /// </summary>
    public interface ISettingsContainer
    {
        string ContainerName { get; set; }

        void AddSetting(string key, string value, bool overwrite);
        string GetSetting(string key, string defaultValue);
        string[] GetSettingKeys();
        bool HasSetting(string key);
        void InitContainer();
        void RemoveSetting(string key);
    }

}
