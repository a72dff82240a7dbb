/*
 * Keeps the user's profile data (favourite and recent places, trips and lines, disruption lines,
 * parking objects, personal-area places, draggable favourite slots, sharing rentals, a fake
 * location and the last selected trip parts) in one in-memory DataBase and stores each group as an
 * XML file in the "profile" folder. Public methods lock the DataBase, change its lists and set a
 * dirty flag; they do not write files themselves. The MainLoop heartbeat calls OnHeartbeat, which
 * writes every file through SaveDatabase while the flag is set. LoadData reads all files back, and
 * TryFinishInit raises DatabaseInitialized once all thirteen loaders have reported. A failed
 * change triggers RollbackInsertsAndDeletes, which reloads the whole store from disk.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Profile.File.Model;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using static Com.Evletro.Common.Util.MainLoop;
using Com.Evletro.Common.Util.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Runtime.Serialization;
using Xamarin.Forms;

namespace Com.Evletro.Common.Profile.File
{
    /// <summary>
    /// Implementing HeartbeatListener lets the MainLoop drive deferred saving through OnHeartbeat;
    /// everything that reaches disk goes through that path or through a direct SaveDatabase call.
    /// </summary>
    public class FileDBHelper : IProfileDBHelper, HeartbeatListener
    {
        private static String LOG_TAG = "FileDBHelper: ";

        /// <summary>
        /// Results of the int-returning methods InsertOrUpdateFavouriteOdvPersonalArea and
        /// InsertOrUpdateDraggableFavouriteOdv: 1 means the change was made, -1 means it was
        /// refused as a duplicate, and -2 means an exception was caught and the store was rolled
        /// back.
        /// </summary>
        private const int RETURNTRUE = 1;
        private const int RETURNFALSE = -1;
        private const int RETURNERROR = -2;

        /// <summary>
        /// Static, so file access is serialized across all instances of this class, not only within
        /// one. LoadData, SaveDatabase, PrepareDatabase, RecreateDatabase and TryFinishInit all
        /// take it.
        /// </summary>
        private static Object _folderLock = new Object();

        private int MAX_Favourite_ODVS = -1;

        private int MAX_Favourite_TRIPS = -1;

        //This is the max count of last lines which are saved into the database.
        private int MAX_LAST_LINES = -1;

        //This is the max count of last odvs which are saved into the database.
        private int MAX_LAST_ODVS = -1;

        /// <summary>
        /// For MAX_LAST_ODVS, MAX_LAST_TRIPS and MAX_LAST_LINES, -1 turns trimming off; the insert
        /// methods check for -1 before comparing the list count with the limit. The default
        /// constructor leaves all of them at -1.
        /// </summary>
        private int MAX_LAST_TRIPS = -1;

        /// <summary>
        /// Set to true by TryFinishInit through the IsDBInitialized property once all load flags
        /// are set; nothing in this class sets it back to false.
        /// </summary>
        private bool _isDBInitialized;
        /// <summary>
        /// Dirty flag. Mutating methods set it, and only SaveDatabase clears it, and only when
        /// every file was written without an exception. A partial failure therefore leaves it set,
        /// so the next heartbeat writes all files again.
        /// </summary>
        private bool _savingRequired;
        /// <summary>
        /// Holds all profile data and also serves as the lock object for every read and write, so
        /// all callers must lock the same instance; replacing the reference would split them across
        /// different locks.
        /// </summary>
        private Model.DataBase _database;
        /// <summary>
        /// Becomes true only when PrepareDatabase throws; OnHeartbeat then calls PrepareDatabase
        /// again until it succeeds.
        /// </summary>
        private bool _databaseNeedsPreparation;

        /// <summary>
        /// One flag per loader, set by TryFinishInit under the same name string the loader passes.
        /// None is ever reset, so after the first full load they all stay true.
        /// </summary>
        private bool _loadOdvsInitialized;
        private bool _loadOdvsPersonalAreaInitialized;
        private bool _loadLastSelectedTripOriginInitialized;
        private bool _loadLastSelectedTripDestinationInitialized;
        private bool _loadLastSelectedTripViasInitialized;
        private bool _loadLastSelectedDeparturePointInitialized;
        private bool _loadDraggableFavouriteOdvsInitialized;
        private bool _historicModeSharingRentalsInitialized;
        private bool _loadConnectionsInitialized;
        private bool _loadDisruptionLinesInitialized;
        private bool _loadParkingObjectsInitialized;
        private bool _loadLinesInitialized;
        private bool _loadFakeLocationInitialized;

        /// <summary>
        /// File names held in fields are shared by the load, save and create methods for that
        /// group. The other groups repeat literal names in each of those three places, and these
        /// must stay identical or a group would read and write different files.
        /// </summary>
        private String ParkingObjectsFileName = "parkingobjects.xml";
        private String LastSelectedTripOriginFileName = "lastSelectedTripOrigin.xml";
        private String LastSelectedTripDestinationFileName = "lastSelectedTripDestination.xml";
        private String LastSelectedTripViasFileName = "lastSelectedTripVias.xml";
        private String LastSelectedDeparturePointFileName = "lastSelectedDeparturePoint.xml";

        /// <summary>
        /// Lets callers see whether changes are still waiting for the next heartbeat save.
        /// </summary>
        public bool SavingRequired
        { get { return _savingRequired; } }

        /// <summary>
        /// The setter raises DatabaseInitialized every time the value is set to true and a handler
        /// is attached, even when the value was already true.
        /// </summary>
        public bool IsDBInitialized {
            get { return _isDBInitialized; }
            set { _isDBInitialized = value;
                if (_isDBInitialized && DatabaseInitialized != null) {
                    DatabaseInitialized(this, new EventArgs());
                }
            }
        }


        /// <summary>
        /// Raised from the IsDBInitialized setter on the thread that ran the final TryFinishInit
        /// call, which is the thread running LoadData.
        /// </summary>
        public event EventHandler DatabaseInitialized;

        /// <summary>
        /// Registering with MainLoop is what makes OnHeartbeat run, and with it deferred saving.
        /// The DataBase is created here, before any method can lock on it.
        /// </summary>
        public FileDBHelper()
        {
            _database = new DataBase();
            MainLoop.Instance.AddListener(this);

        }

        /// <summary>
        /// Parameter order is favourite places, favourite trips, last places, last trips, last
        /// lines. That differs from the order of the assignments below, so callers should pass
        /// arguments by position with care.
        /// </summary>
        public FileDBHelper(int MAX_Favourite_ODVS, int MAX_Favourite_TRIPS, int MAX_LAST_ODVS, int MAX_LAST_TRIPS, int MAX_LAST_LINES) : this()
        {
            this.MAX_Favourite_ODVS = MAX_Favourite_ODVS;
            this.MAX_Favourite_TRIPS = MAX_Favourite_TRIPS;
            this.MAX_LAST_LINES = MAX_LAST_LINES;
            this.MAX_LAST_ODVS = MAX_LAST_ODVS;
            this.MAX_LAST_TRIPS = MAX_LAST_TRIPS;
        }

        /// <summary>
        /// Removes the heartbeat registration made in the constructor once the object is finalized.
        /// </summary>
        ~FileDBHelper()
        {
            MainLoop.Instance.RemoveListener(this);
        }

        /// <summary>
        /// The interval argument is not read; every heartbeat just checks the two flags.
        /// </summary>
        public void OnHeartbeat(long sinceLastHeartbeat)
        {
            // Preparing comes first so that a retried folder and file creation is finished before
            // SaveDatabase tries to write into those files.
            if (_databaseNeedsPreparation)
            {
                PrepareDatabase();
            }
            if (_savingRequired)
            {
                SaveDatabase();
            }
        }

        /// <summary>
        /// Stores the given reference as it is; passing null has the same effect on disk as
        /// RemoveFakeLocation, because SaveFakeLocation deletes the file when the value is null.
        /// </summary>
        public bool InsertOrUpdateFakeLocation(EvletroPosition position)
        {
            lock (_database)
            {

                try
                {
                    _database.FakeLocation = position;
                    _savingRequired = true;
                    return true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during FakeLocation Deletion");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
            }
        }

        /// <summary>
        /// Clearing the value makes the next SaveFakeLocation delete fakeLocation.xml.
        /// LoadFakeLocation then finds no file and leaves the location null.
        /// </summary>
        public void RemoveFakeLocation()
        {
            lock (_database)
            {

                try
                {
                    _database.FakeLocation = null;
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during FakeLocation Deletion");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Returns the stored object itself rather than a copy, so the lock covers only the read of
        /// the reference and not later use of the object.
        /// </summary>
        public EvletroPosition GetFakeLocation()
        {
            lock (_database)
            {
                return _database.FakeLocation;
            }
        }

        /// <summary>
        /// Like the other last-selected getters, this returns the stored Odv reference, or null
        /// when nothing was selected or loaded.
        /// </summary>
        public Odv GetLastSelectedTripOrigin()
        {
            lock (_database)
            {
                return _database.LastSelectedTripOrigin;
            }
        }

        public Odv GetLastSelectedDeparturePoint()
        {
            lock (_database)
            {
                return _database.LastSelectedDeparturePoint;
            }
        }

        public Odv GetLastSelectedTripDestination()
        {
            lock (_database)
            {
                return _database.LastSelectedTripDestination;
            }
        }

        /// <summary>
        /// Returns the store's own list rather than a new one, unlike the favourite and recent
        /// getters, so changes made through the result change the stored vias directly.
        /// </summary>
        public List<ViaPoint> GetLastSelectedTripVias()
        {
            lock (_database)
            {
                return _database.LastSelectedTripVias;
            }
        }

        /// <summary>
        /// Leaves FavouriteOdvs alone. Because SaveOdvs writes favourites and last places into one
        /// file, only the unpinned entries disappear from odvs.xml on the next save.
        /// </summary>
        public void ClearLastOdvs()
        {
            lock (_database)
            {

                try
                {
                    _database.LastOdvs.Clear();
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during Last Odv Deletion");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Matching uses EqualsForEfaAndFilterSetting, so two places equal for EFA but with
        /// different filter settings count as different favourites.
        /// </summary>
        public bool ContainsFavouriteOdv(FavouriteOdv odv)
        {
            lock (_database)
            {
                return _database.FavouriteOdvs.Exists(obj => obj.EqualsForEfaAndFilterSetting(odv));
            }
        }

        /// <summary>
        /// Matches by EqualsForEFA, the same test IsFavouriteLine uses.
        /// </summary>
        public bool ContainsFavouriteLine(Line line)
        {
            lock (_database)
            {
                return _database.FavouriteLines.Exists(obj => obj.EqualsForEFA(line));
            }
        }

        /// <summary>
        /// Matches on Id alone, unlike the other Contains methods, which use an EFA equality
        /// method.
        /// </summary>
        private bool ContainsFavouriteParkingObject(Odv parkingObject)
        {
            lock (_database)
            {
                return _database.FavouriteParkingObjects.Exists(obj => obj.Id.Equals(parkingObject.Id));
            }
        }

        /// <summary>
        /// new List&lt;T&gt;(collection) copies the element references into a fresh list, so
        /// callers can add or remove entries without affecting the store, though the elements
        /// themselves are shared.
        /// </summary>
        public List<FavouriteOdv> GetFavouriteOdvs()
        {
            lock (_database)
            {
                return new List<FavouriteOdv>(_database.FavouriteOdvs);
            }
        }

        public List<FavouriteOdv> GetFavouriteParkingObjects()
        {
            lock (_database)
            {
                return new List<FavouriteOdv>(_database.FavouriteParkingObjects);
            }
        }

        public List<FavouriteOdv> GetLastOdvs()
        {
            lock (_database)
            {
                return new List<FavouriteOdv>(_database.LastOdvs);
            }
        }

        /// <summary>
        /// Every entry is stored as a new FavouriteOdv marked as pinned. LoadParkingObjects keeps
        /// only pinned entries, so an unpinned one would be dropped on reload.
        /// </summary>
        public bool InsertOrUpdateFavouriteParkingObject(Odv odv)
        {
            lock (_database)
            {
                FavouriteOdv favOdv = new FavouriteOdv(odv);
                favOdv.IsPinned = true;
                try
                {
                    // An object whose Id is already present is not added again, but the dirty flag
                    // is still set and true is returned, so repeated calls are harmless.
                    if (!ContainsFavouriteParkingObject(odv))
                    {
                        _database.FavouriteParkingObjects.Add(favOdv);
                    }
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateFavouriteParkingObject");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The line is wrapped in a new pinned FavouriteLine carrying the label; pinning is what
        /// makes LoadLines put it back into FavouriteLines after a reload.
        /// </summary>
        public bool InsertOrUpdateFavouriteLine(Line line, String label)
        {
            lock (_database)
            {
                FavouriteLine favLine = new FavouriteLine(line);
                favLine.Label = label;
                favLine.IsPinned = true;
                try
                {
                    if (ContainsFavouriteLine(favLine))
                    {
                        // For an existing entry only the label of the stored object changes; its
                        // other fields stay as they were. The position is found by IndexOf, which
                        // relies on FavouriteLine's Equals rather than EqualsForEFA.
                        _database.FavouriteLines[_database.FavouriteLines.IndexOf(favLine)].Label = label;
                    }
                    else
                    {
                        _database.FavouriteLines.Add(favLine);
                    }
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateFavouriteLine");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }


        /// <summary>
        /// Builds a pinned copy with the new label. The existence check uses
        /// EqualsForEfaAndFilterSetting, while the update position comes from IndexOf, which uses
        /// FavouriteOdv's Equals.
        /// </summary>
        public bool InsertOrUpdateFavouriteOdv(FavouriteOdv odv, String label)
        {
            lock (_database)
            {
                FavouriteOdv favOdv = new FavouriteOdv(odv);
                favOdv.Label = label;
                favOdv.IsPinned = true;
                try
                {
                    if (ContainsFavouriteOdv(favOdv))
                    {
                        // Only the label of the stored entry is replaced, so the entry keeps its
                        // place in the list and its other fields.
                        _database.FavouriteOdvs[_database.FavouriteOdvs.IndexOf(favOdv)].Label = label;
                    }
                    else
                    {
                        _database.FavouriteOdvs.Add(favOdv);
                    }
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateFavouriteOdv");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Keeps LastOdvs ordered most recent first, with no duplicates by EqualsForEFA, and at
        /// most MAX_LAST_ODVS entries when that limit is set. A tagged place returns false without
        /// changing the list or the dirty flag.
        /// </summary>
        public bool InsertOrUpdateLastOdv(Odv odv)
        {
            lock (_database)
            {
                //Never save Current location
                if (odv.HasTag("DONT_SAVE_IN_PROFILE")) { return false; }

                FavouriteOdv newOdv = new FavouriteOdv(odv);
                // Unpinned is what LoadOdvs uses to sort an entry back into LastOdvs, since
                // favourites and last places share odvs.xml.
                newOdv.IsPinned = false;
                try
                {
                    // Removing an existing match before inserting at the front moves a reused
                    // place to the top instead of listing it twice.
                    int idx = _database.LastOdvs.FindIndex(obj => obj.EqualsForEFA(newOdv));
                    if (idx >= 0)
                    {
                        _database.LastOdvs.RemoveAt(idx);
                    }
                    _database.LastOdvs.Insert(0, newOdv);
                    // Example with a limit of 3: inserting B into [A,B,C] gives [B,A,C] and
                    // nothing is trimmed; inserting D then gives [D,B,A,C], four entries, so C is
                    // removed. Only one entry is removed per call, so a list made longer by
                    // ReplaceLastOdvs does not shrink back to the limit in one insert.
                    if (MAX_LAST_ODVS != -1 && _database.LastOdvs.Count > MAX_LAST_ODVS)
                    {
                        _database.LastOdvs.RemoveAt(_database.LastOdvs.Count - 1);
                    }
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateLastOdv");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }

        }

        /// <summary>
        /// Stores the caller's object directly; null is allowed and makes the next save delete the
        /// departure point file.
        /// </summary>
        public bool InsertOrUpdateLastSelectedDeparturePoint(Odv odv)
        {
            lock (_database)
            {
                try
                {
                    _database.LastSelectedDeparturePoint = odv;
                    _savingRequired = true;
                    return true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during InsertOrUpdateLastSelectedDeparturePoint");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
            }
        }

        /// <summary>
        /// Uses EqualsForEFA, the same test InsertOrUpdateLastOdv uses to find duplicates.
        /// </summary>
        public bool IsLastOdv(Odv odv)
        {
            lock (_database)
            {
                return _database.LastOdvs.Exists(obj => obj.EqualsForEFA(odv));
            }
        }

        public void RemoveExcessiveLastOdvs(int howManyToKeep)
        {
        }

        /// <summary>
        /// Removes the first entry with a matching Id. The Contains check and FindIndex use the
        /// same test, so the index check below only matters if the list changes in between.
        /// </summary>
        public void RemoveFavouriteParkingObject(Odv parkingObject)
        {
            lock (_database)
            {
                if (ContainsFavouriteParkingObject(parkingObject))
                {
                    try
                    {
                        int idx = _database.FavouriteParkingObjects.FindIndex(obj => obj.Id.Equals(parkingObject.Id));
                        if (idx < 0) { return; }
                        _database.FavouriteParkingObjects.RemoveAt(idx);
                        _savingRequired = true;
                    }
                    catch (Exception exc)
                    {
                        EvletroLogger.e(LOG_TAG + "Error during removeFavouriteParkingObject");
                        EvletroLogger.e(exc);
                        RollbackInsertsAndDeletes();
                    }
                }
            }
        }

        /// <summary>
        /// Matching uses EqualsForEfaAndFilterSetting in both the check and the search, consistent
        /// with ContainsFavouriteOdv and InsertOrUpdateFavouriteOdv.
        /// </summary>
        public void RemoveFavouriteOdv(FavouriteOdv favOdv)
        {
            lock (_database)
            {
                if (ContainsFavouriteOdv(favOdv))
                {
                    try
                    {
                        int idx = _database.FavouriteOdvs.FindIndex(obj => obj.EqualsForEfaAndFilterSetting(favOdv));
                        if (idx < 0) { return; }
                        _database.FavouriteOdvs.RemoveAt(idx);
                        _savingRequired = true;
                    }
                    catch (Exception exc)
                    {
                        EvletroLogger.e(LOG_TAG + "Error during removeFavouriteOdv");
                        EvletroLogger.e(exc);
                        RollbackInsertsAndDeletes();
                    }
                }
            }
        }

        /// <summary>
        /// The argument is wrapped in a FavouriteOdv only so that EqualsForEFA compares the same
        /// type as the stored entries. No match returns quietly and leaves the dirty flag as it
        /// was.
        /// </summary>
        public void RemoveLastOdv(Odv odv)
        {
            lock (_database)
            {
                try
                {
                    FavouriteOdv newOdv = new FavouriteOdv(odv);
                    int idx = _database.LastOdvs.FindIndex(obj => obj.EqualsForEFA(newOdv));
                    if (idx < 0) { return; }
                    _database.LastOdvs.RemoveAt(idx);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during removeLastOdv");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Replaces the list with exactly the given entries. MAX_LAST_ODVS is not applied here, and
        /// the entries are not re-pinned, so their IsPinned values decide where LoadOdvs puts them
        /// after a reload. A null argument makes AddRange throw after Clear, which ends in the
        /// rollback path.
        /// </summary>
        public void ReplaceLastOdvs(List<FavouriteOdv> favs)
        {
            lock (_database)
            {

                try
                {
                    _database.LastOdvs.Clear();
                    _database.LastOdvs.AddRange(favs);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during ReplaceLastOdvs");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }

        }

        /// <summary>
        /// Entries keep their own IsPinned values; unpinned ones written to odvs.xml would come
        /// back as last places after a reload.
        /// </summary>
        public void ReplaceFavouriteOdvs(List<FavouriteOdv> favs)
        {
            lock (_database)
            {
                try
                {
                    _database.FavouriteOdvs.Clear();
                    _database.FavouriteOdvs.AddRange(favs);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during replaceFavouriteOdvs");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Only LastTrips is emptied; FavouriteTrips stays, and both are still written together to
        /// connections.xml.
        /// </summary>
        public void ClearLastTrips()
        {
            lock (_database)
            {
                try
                {
                    _database.LastTrips.Clear();
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during Last Trip Deletion");

                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Matching uses EqualsForEFA, so the label plays no part when it compares only origin,
        /// destination and vias.
        /// </summary>
        public bool ContainsFavouriteTrip(FavouriteConnection connection)
        {
            lock (_database)
            {
                return _database.FavouriteTrips.Exists(obj => obj.EqualsForEFA(connection)
                );
            }
        }

        public List<FavouriteConnection> GetFavouriteTrips()
        {
            lock (_database)
            {
                return new List<FavouriteConnection>(_database.FavouriteTrips);
            }
        }

        public List<FavouriteConnection> GetLastTrips()
        {
            lock (_database)
            {
                return new List<FavouriteConnection>(_database.LastTrips);
            }
        }

        /// <summary>
        /// Builds a pinned connection from copies of the origin and destination, so the stored
        /// entry does not hold the caller's Odv objects. Pinned entries are loaded back into
        /// FavouriteTrips.
        /// </summary>
        public bool InsertOrUpdateFavouriteTrip(Odv origin, Odv destination, String label)
        {
            lock (_database)
            {
                FavouriteConnection favConn = new FavouriteConnection(origin.Copy(), destination.Copy(), label);
                favConn.IsPinned = true;
                try
                {
                    // When an equal trip exists, only its label changes. The position comes from
                    // IndexOf, which uses FavouriteConnection's Equals rather than EqualsForEFA.
                    if (ContainsFavouriteTrip(favConn))
                    {
                        _database.FavouriteTrips[_database.FavouriteTrips.IndexOf(favConn)].Label = label;
                    }
                    else
                    {
                        _database.FavouriteTrips.Add(favConn);
                    }
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateFavouriteTrip");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Same as the overload without vias, but each via point is rebuilt with a copy of its
        /// Point and the same Mot and InterchangeDuration. A null vias argument is passed on as
        /// null, not as an empty list.
        /// </summary>
        public bool InsertOrUpdateFavouriteTrip(Odv origin, Odv destination, List<ViaPoint> vias, String label)
        {
            lock (_database)
            {
                List<ViaPoint> copyVias = null;
                if (vias != null)
                {
                    copyVias = new List<ViaPoint>();
                    foreach (ViaPoint vp in vias)
                    {
                        // Rebuilding each ViaPoint keeps the stored trip independent of the
                        // caller's via list and via objects.
                        copyVias.Add(new ViaPoint(vp.Point.Copy(), vp.Mot, vp.InterchangeDuration));
                    }
                }
                FavouriteConnection favConn = new FavouriteConnection(origin.Copy(), destination.Copy(), copyVias, label);
                favConn.IsPinned = true;
                try
                {
                    if (ContainsFavouriteTrip(favConn))
                    {
                        _database.FavouriteTrips[_database.FavouriteTrips.IndexOf(favConn)].Label = label;
                    }
                    else
                    {
                        _database.FavouriteTrips.Add(favConn);
                    }
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateFavouriteTrip");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The empty-label connection serves only as a comparison key for EqualsForEFA and is never
        /// stored.
        /// </summary>
        public bool IsLastTrip(Odv origin, Odv destination)
        {
            lock (_database)
            {
                FavouriteConnection favConn = new FavouriteConnection(origin, destination, "");
                return _database.LastTrips.Exists(obj => obj.EqualsForEFA(favConn));
            }
        }

        /// <summary>
        /// Same as the overload above, but the vias take part in the comparison.
        /// </summary>
        public bool IsLastTrip(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            lock (_database)
            {
                FavouriteConnection favConn = new FavouriteConnection(origin, destination, vias, "");
                return _database.LastTrips.Exists(obj => obj.EqualsForEFA(favConn));
            }
        }

        /// <summary>
        /// Works like InsertOrUpdateLastOdv for trips: move to the front, no duplicates by
        /// EqualsForEFA, trim to MAX_LAST_TRIPS. The comparison uses the connection's own Origin,
        /// Destination and Vias, whatever the three-argument constructor put into Vias.
        /// </summary>
        public bool InsertOrUpdateLastTrip(Odv origin, Odv destination)
        {
            lock (_database)
            {
                FavouriteConnection favConn = new FavouriteConnection(origin.Copy(), destination.Copy(), "");
                favConn.IsPinned = false;
                try
                {
                    // IsLastTrip takes the _database lock again on the same thread, which C# locks
                    // allow. The FindIndex below uses the same EqualsForEFA test, so it finds the
                    // entry IsLastTrip reported.
                    if (IsLastTrip(favConn.Origin, favConn.Destination, favConn.Vias))
                    {
                        int idx = _database.LastTrips.FindIndex(obj => obj.EqualsForEFA(favConn));
                        if (idx > -1)
                        {
                            _database.LastTrips.RemoveAt(idx);
                        }
                    }
                    _database.LastTrips.Insert(0, favConn);
                    // Example with a limit of 2: trips [T1,T2], and T1 is used again, giving
                    // [T1,T2] with no trimming. A new T3 gives [T3,T1,T2], three entries, so T2 is
                    // removed.
                    if (MAX_LAST_TRIPS != -1 && _database.LastTrips.Count > MAX_LAST_TRIPS)
                    {
                        _database.LastTrips.RemoveAt(_database.LastTrips.Count - 1);
                    }
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateLastTrip");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Same rules as the overload without vias; the vias are deep-copied as in
        /// InsertOrUpdateFavouriteTrip, and they are part of the duplicate check.
        /// </summary>
        public bool InsertOrUpdateLastTrip(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            lock (_database)
            {
                List<ViaPoint> copyVias = null;
                if (vias != null)
                {
                    copyVias = new List<ViaPoint>();
                    foreach (ViaPoint vp in vias)
                    {
                        copyVias.Add(new ViaPoint(vp.Point.Copy(), vp.Mot, vp.InterchangeDuration));
                    }
                }
                FavouriteConnection favConn = new FavouriteConnection(origin.Copy(), destination.Copy(), copyVias, "");
                favConn.IsPinned = false;
                try
                {
                    if (IsLastTrip(favConn.Origin, favConn.Destination, favConn.Vias))
                    {
                        int idx = _database.LastTrips.FindIndex(obj => obj.EqualsForEFA(favConn));
                        if (idx > -1)
                        {
                            _database.LastTrips.RemoveAt(idx);
                        }
                    }
                    _database.LastTrips.Insert(0, favConn);
                    if (MAX_LAST_TRIPS != -1 && _database.LastTrips.Count > MAX_LAST_TRIPS)
                    {
                        _database.LastTrips.RemoveAt(_database.LastTrips.Count - 1);
                    }
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateLastTrip");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Clear followed by AddRange copies the given via references into the stored list instead
        /// of storing the caller's list object. A null or empty argument leaves the list empty, and
        /// SaveLastSelectedTripVias then deletes the vias file.
        /// </summary>
        public bool InsertOrUpdateLastSelectedTripVias(List<ViaPoint> vias)
        {
            lock (_database)
            {
                try
                {
                    _database.LastSelectedTripVias.Clear();
                    if (vias != null && vias.Count != 0)
                    {
                        _database.LastSelectedTripVias.AddRange(vias);
                    }
                    _savingRequired = true;
                    return true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during InsertOrUpdateLastSelectedTripVias");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
            }
        }

        /// <summary>
        /// Stores the reference without copying; null means no origin, and the next save deletes
        /// its file.
        /// </summary>
        public bool InsertOrUpdateLastSelectedTripOrigin(Odv odv)
        {
            lock (_database)
            {
                try
                {
                    _database.LastSelectedTripOrigin = odv;
                    _savingRequired = true;
                    return true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during InsertOrUpdateLastSelectedTripOrigin");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
            }
        }

        /// <summary>
        /// Same as the origin setter: the object is stored as it is, and null leads to the file
        /// being deleted on save.
        /// </summary>
        public bool InsertOrUpdateLastSelectedTripDestination(Odv odv)
        {
            lock (_database)
            {
                try
                {
                    _database.LastSelectedTripDestination = odv;
                    _savingRequired = true;
                    return true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during InsertOrUpdateLastSelectedTripDestination");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
            }
        }

        /// <summary>
        /// Replaces LastTrips as a whole without applying MAX_LAST_TRIPS; the entries keep their
        /// IsPinned values, which decide the list they land in after a reload.
        /// </summary>
        public void ReplaceLastTrips(List<FavouriteConnection> lastTrips)
        {
            lock (_database)
            {
                try
                {
                    _database.LastTrips.Clear();
                    _database.LastTrips.AddRange(lastTrips);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during ReplaceLastTrips");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Replaces LastLines without applying MAX_LAST_LINES. Because lines.xml holds both lists
        /// and LoadLines sorts by IsPinned, pinned entries passed here would reappear as favourites
        /// after a reload.
        /// </summary>
        public void ReplaceLastLines(List<FavouriteLine> lastLines)
        {
            lock (_database)
            {
                try
                {
                    _database.LastLines.Clear();
                    _database.LastLines.AddRange(lastLines);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during ReplaceLastLines");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        public void RemoveExcessiveLastTrips(int howManyToKeep)
        {
        }

        /// <summary>
        /// A label-free copy of the connection serves as the search key, so a trip is removed
        /// whatever its stored label is.
        /// </summary>
        public void RemoveFavouriteTrip(FavouriteConnection connection)
        {
            lock (_database)
            {
                FavouriteConnection newConn = new FavouriteConnection(connection.Origin, connection.Destination, connection.Vias, "");
                if (ContainsFavouriteTrip(newConn))
                {
                    try
                    {
                        int idx = _database.FavouriteTrips.FindIndex(obj => obj.EqualsForEFA(newConn));
                        if (idx < 0) { return; }
                        _database.FavouriteTrips.RemoveAt(idx);
                        _savingRequired = true;
                    }
                    catch (Exception exc)
                    {
                        EvletroLogger.e(LOG_TAG + "Error during removeFavouriteTrip");
                        EvletroLogger.e(exc);
                        RollbackInsertsAndDeletes();
                    }
                }
            }
        }

        /// <summary>
        /// No pre-check here: a trip that is not found returns quietly without setting the dirty
        /// flag.
        /// </summary>
        public void RemoveLastTrip(FavouriteConnection connection)
        {
            lock (_database)
            {
                try
                {
                    FavouriteConnection newConn = new FavouriteConnection(connection.Origin, connection.Destination, connection.Vias, "");
                    int idx = _database.LastTrips.FindIndex(obj => obj.EqualsForEFA(newConn));
                    if (idx < 0) { return; }
                    _database.LastTrips.RemoveAt(idx);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during removeLastTrip");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Entries are stored as given; SaveConnections writes them before LastTrips into the same
        /// file.
        /// </summary>
        public void ReplaceFavouriteTrips(List<FavouriteConnection> favs)
        {
            lock (_database)
            {
                try
                {
                    _database.FavouriteTrips.Clear();
                    _database.FavouriteTrips.AddRange(favs);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during replaceFavouriteTrips");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Only the unpinned list is emptied; favourite lines stay and are still saved to
        /// lines.xml.
        /// </summary>
        public void ClearLastLines()
        {
            lock (_database)
            {
                try
                {
                    _database.LastLines.Clear();
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during Last Line Deletion");

                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        public List<FavouriteLine> GetLastLines()
        {
            lock (_database)
            {
                return new List<FavouriteLine>(_database.LastLines);
            }
        }

        public List<FavouriteLine> GetFavouriteLines()
        {
            lock (_database)
            {
                return new List<FavouriteLine>(_database.FavouriteLines);
            }
        }

        /// <summary>
        /// Wraps the line so that EqualsForEFA compares it with stored FavouriteLine entries; an
        /// absent line is ignored.
        /// </summary>
        public void RemoveFavouriteLine(Line line)
        {
            lock (_database)
            {
                FavouriteLine newLine = new FavouriteLine(line);
                try
                {
                    int idx = _database.FavouriteLines.FindIndex(obj => obj.EqualsForEFA(newLine));
                    if (idx < 0) { return; }
                    _database.FavouriteLines.RemoveAt(idx);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during remove FavouriteLines");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// A new unpinned FavouriteLine goes to the front, an earlier equal entry by EqualsForEFA
        /// is removed first, and the list is trimmed to MAX_LAST_LINES. Example with a limit of 2:
        /// [L1,L2] plus L3 gives [L3,L1,L2], and L2 is dropped.
        /// </summary>
        public bool InsertOrUpdateLastLine(FavouriteLine line)
        {
            lock (_database)
            {
                FavouriteLine newLine = new FavouriteLine(line);
                newLine.IsPinned = false;
                try
                {
                    int idx = _database.LastLines.FindIndex(obj => obj.EqualsForEFA(newLine));
                    if (idx > -1)
                    {
                        _database.LastLines.RemoveAt(idx);
                    }
                    _database.LastLines.Insert(0, newLine);
                    if (MAX_LAST_LINES != -1 && _database.LastLines.Count > MAX_LAST_LINES)
                    {
                        _database.LastLines.RemoveAt(_database.LastLines.Count - 1);
                    }

                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during insertOrUpdateLastLine");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }

        public bool IsLastLine(Line line)
        {
            lock (_database)
            {
                return _database.LastLines.Exists(obj => obj.EqualsForEFA(line));
            }
        }

        public bool IsFavouriteLine(Line line)
        {
            lock (_database)
            {
                return _database.FavouriteLines.Exists(obj => obj.EqualsForEFA(line));
            }
        }

        /// <summary>
        /// Same Id-only test as ContainsFavouriteParkingObject, offered publicly.
        /// </summary>
        public bool IsFavouriteParkingObject(Odv parkingObject)
        {
            lock (_database)
            {
                return _database.FavouriteParkingObjects.Exists(obj => obj.Id.Equals(parkingObject.Id));
            }
        }
        public void RemoveExcessiveLastLines(int howManyToKeep)
        {
        }

        /// <summary>
        /// Removes at most one matching entry; no match returns without marking the store dirty.
        /// </summary>
        public void RemoveLastLine(Line line)
        {
            lock (_database)
            {
                FavouriteLine newLine = new FavouriteLine(line);
                try
                {
                    int idx = _database.LastLines.FindIndex(obj => obj.EqualsForEFA(newLine));
                    if (idx < 0) { return; }
                    _database.LastLines.RemoveAt(idx);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during removeLastLines");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Disruption lines have their own list and file (disruptionlines.xml), so clearing them
        /// does not touch favourite or recent lines.
        /// </summary>
        public void ClearFavouriteDisruptionLines()
        {
            lock (_database)
            {

                try
                {
                    _database.FavouriteDisruptionLines.Clear();
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during DisruptionLine Deletion");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }


        /// <summary>
        /// Uses EqualsForEfa, which is a different method from the EqualsForEFA used for the other
        /// line lists.
        /// </summary>
        public bool IsFavouriteDisruptionLine(Line line)
        {
            lock (_database)
            {
                return _database.FavouriteDisruptionLines.Exists(obj => obj.EqualsForEfa(line));
            }
        }

        public List<FavouriteLine> GetFavouriteDisruptionLines()
        {
            lock (_database)
            {
                return new List<FavouriteLine>(_database.FavouriteDisruptionLines);
            }
        }

        /// <summary>
        /// Adds a pinned copy only when the line is not already present. The dirty flag is set only
        /// when something was added, and true is returned in both cases.
        /// </summary>
        public bool InsertOrUpdateFavouriteDisruptionLine(Line line)
        {
            lock (_database)
            {
                FavouriteLine favLine = new FavouriteLine(line);
                favLine.IsPinned = true;
                try
                {
                    if (!IsFavouriteDisruptionLine(line))
                    {
                        _database.FavouriteDisruptionLines.Add(favLine);
                        _savingRequired = true;
                    }
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during InsertOrUpdateFavouriteDisruptionLine");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Finds the entry by comparing GetHashCodeOnlyBranchIdNet values rather than EqualsForEfa,
        /// so removal goes by whatever that value covers, and the first entry with an equal value
        /// is removed.
        /// </summary>
        public void RemoveFavouriteDisruptionLine(Line line)
        {
            lock (_database)
            {
                FavouriteLine newLine = new FavouriteLine(line);
                try
                {
                    int idx = _database.FavouriteDisruptionLines.FindIndex(obj => obj.GetHashCodeOnlyBranchIdNet() == newLine.GetHashCodeOnlyBranchIdNet());
                    if (idx < 0) { return; }
                    _database.FavouriteDisruptionLines.RemoveAt(idx);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during RemoveFavouriteDisruptionLine");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Matches by EqualsForEFA; personal-area places are stored in their own list and in
        /// odvsPersonalArea.xml, apart from the other favourites.
        /// </summary>
        public bool ContainsFavouriteOdvPersonalArea(Odv odv)
        {
            lock (_database)
            {
                return _database.FavouriteOdvsPersonalArea.Exists(obj => obj.EqualsForEFA(odv));
            }
        }

        public List<FavouriteOdv> GetFavouriteOdvsPersonalArea()
        {
            lock (_database)
            {
                return new List<FavouriteOdv>(_database.FavouriteOdvsPersonalArea);
            }
        }

        /// <summary>
        /// Adds a labelled place, or replaces oldOdv with it in place. Returns RETURNFALSE when
        /// another entry already equals the new one by EqualsForEFA, RETURNERROR after a caught
        /// exception and rollback, and RETURNTRUE otherwise.
        /// </summary>
        public int InsertOrUpdateFavouriteOdvPersonalArea(Odv odv, String label, FavouriteOdv oldOdv)
        {
            lock (_database)
            {
                FavouriteOdv favOdv = new FavouriteOdv(odv);
                favOdv.Label = label;
                try
                {

                    // Without oldOdv this is a plain insert, so any equal entry blocks it.
                    if (oldOdv == null && ContainsFavouriteOdvPersonalArea(favOdv))
                    {
                        return RETURNFALSE;
                    }

                    // Example: list [X,Y,Z] with oldOdv Y. If the new place equals Z, the index of
                    // Z (2) differs from that of Y (1), so -1 is returned. If it equals only Y,
                    // the indexes match and Y is replaced at position 1.
                    if (oldOdv != null)
                    {
                        //do not let add the same id if the oldone is different.
                        foreach (FavouriteOdv obj in _database.FavouriteOdvsPersonalArea)
                        {
                            //if the EqualsForEFA obj is the same as favOdv but Indexes are not the same
                            if (obj.EqualsForEFA(favOdv) && _database.FavouriteOdvsPersonalArea.IndexOf(obj) != _database.FavouriteOdvsPersonalArea.IndexOf(oldOdv))
                            {
                                return RETURNFALSE;
                            }
                        }

                        // IndexOf uses FavouriteOdv's Equals. When oldOdv is not found, the else
                        // branch appends the new place at the end instead of replacing anything.
                        int idx = _database.FavouriteOdvsPersonalArea.IndexOf(oldOdv);
                        if(idx > -1 &&  idx <= _database.FavouriteOdvsPersonalArea.Count)
                        {
                            _database.FavouriteOdvsPersonalArea.RemoveAt(idx);
                            _database.FavouriteOdvsPersonalArea.Insert(idx, favOdv);
                        }
                        else
                        {
                            _database.FavouriteOdvsPersonalArea.Add(favOdv);
                        }
                    }
                    else
                    {
                        _database.FavouriteOdvsPersonalArea.Add(favOdv);
                    }
                    _savingRequired = true;

                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during InsertOrUpdateFavouriteOdvPersonalArea");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return RETURNERROR;
                }
            }
            // This return sits outside the lock; it is reached only after the insert or replace
            // has finished inside it.
            return RETURNTRUE;
        }

        /// <summary>
        /// The Contains check and FindIndex use the same EqualsForEFA test, so the index check that
        /// follows only guards against a change in between.
        /// </summary>
        public void RemoveFavouriteOdvPersonalArea(Odv odv)
        {
            lock (_database)
            {
                FavouriteOdv newOdv = new FavouriteOdv(odv);
                if (ContainsFavouriteOdvPersonalArea(newOdv))
                {
                    try
                    {
                        int idx = _database.FavouriteOdvsPersonalArea.FindIndex(obj => obj.EqualsForEFA(newOdv));
                        if (idx < 0) { return; }
                        _database.FavouriteOdvsPersonalArea.RemoveAt(idx);
                        _savingRequired = true;
                    }
                    catch (Exception exc)
                    {
                        EvletroLogger.e(LOG_TAG + "Error during removeFavouriteOdvPersonalArea");
                        EvletroLogger.e(exc);
                        RollbackInsertsAndDeletes();
                    }
                }
            }
        }

        /// <summary>
        /// Entries are stored as given; the list order is also the order written to and read back
        /// from the file.
        /// </summary>
        public void ReplaceFavouriteOdvsPersonalArea(List<FavouriteOdv> favs)
        {
            lock (_database)
            {
                try
                {
                    _database.FavouriteOdvsPersonalArea.Clear();
                    _database.FavouriteOdvsPersonalArea.AddRange(favs);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during replaceFavouriteOdvsPersonalArea");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        /// <summary>
        /// Returns a new list holding the same rental objects, so callers can change the list
        /// without touching the store.
        /// </summary>
        public List<SharingRental> GetHistoricModeSharingRentals()
        {
            lock (_database)
            {
                return new List<SharingRental>(_database.HistoricModeSharingRentals);
            }
        }

        /// <summary>
        /// Replaces the stored rentals with the given ones; null is treated as an empty list, so
        /// null clears the history instead of throwing.
        /// </summary>
        public void UpdateHistoricModeSharingRentals(List<SharingRental> rentals)
        {
            lock (_database)
            {
                try
                {
                    // The copy is made before Clear so that the contents survive even when the
                    // argument is the stored list itself.
                    List<SharingRental> newRentals = rentals != null ? new List<SharingRental>(rentals) : new List<SharingRental>() ;
                    _database.HistoricModeSharingRentals.Clear();
                    _database.HistoricModeSharingRentals.AddRange(newRentals);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during UpdateHistoricModeSharingRentals");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }


        /// <summary>
        /// Matches by EqualsForEFA against all slots, including dummy slots.
        /// </summary>
        public bool ContainsDraggableFavouriteOdv(Odv odv)
        {
            lock (_database)
            {
                return _database.DraggableFavouriteOdvs.Exists(obj => obj.EqualsForEFA(odv));
            }
        }

        public List<FavouriteOdv> GetDraggableFavouriteOdvs()
        {
            lock (_database)
            {
                return new List<FavouriteOdv>(_database.DraggableFavouriteOdvs);
            }
        }

        /// <summary>
        /// Draggable favourites form a list of slots in which IsDummy marks an empty slot. The
        /// given object is stored itself, with its Label overwritten, rather than as a copy as in
        /// the other insert methods.
        /// </summary>
        public int InsertOrUpdateDraggableFavouriteOdv(FavouriteOdv newOdv, String label, int index = -1)
        {
            lock (_database)
            {
                 newOdv.Label = label;

                try
                {

                    // With an index, that slot is overwritten whatever it held: slots [A,dummy,B]
                    // with index 2 become [A,dummy,new].
                    if (index != -1)
                    {
                        _database.DraggableFavouriteOdvs.RemoveAt(index);
                        _database.DraggableFavouriteOdvs.Insert(index, newOdv);
                    }
                    else
                    {
                        // Without an index the first dummy slot is filled: [A,dummy,B,dummy]
                        // becomes [A,new,B,dummy]. If there is no dummy, nothing is stored, yet
                        // the store is marked dirty and RETURNTRUE is returned.
                        for (int i = 0; i < _database.DraggableFavouriteOdvs.Count; i++)
                        {
                            if (_database.DraggableFavouriteOdvs[i].IsDummy)
                            {
                                _database.DraggableFavouriteOdvs[i] = newOdv;
                                break;
                            }
                        }

                    }

                    _savingRequired = true;

                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during InsertOrUpdateDraggableFavouriteOdv");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                    return RETURNERROR;
                }
            }
            return RETURNTRUE;
        }

        /// <summary>
        /// Empties a slot instead of shrinking the list, so every other favourite keeps its
        /// position. Indexes at or beyond the count are ignored without error.
        /// </summary>
        public void RemoveDraggableFavouriteOdv(int index)
        {
            lock (_database)
            {
                if (_database.DraggableFavouriteOdvs != null && _database.DraggableFavouriteOdvs.Count > index)
                {
                    try
                    {

                        FavouriteOdv fOdv = _database.DraggableFavouriteOdvs[index];
                        // An icon name with the cropped-image prefix refers to an image file owned
                        // by this slot, which is deleted together with the entry.
                        if (fOdv.IconName.StartsWith(ImageHelper.CROPPED_IMAGE_PREFIX))
                        {
                            ImageHelper.DeleteCroppedProfileImage(fOdv.IconName);
                        }

                        // A fresh dummy marks the slot as free, so the next insert without an
                        // index can reuse it.
                        _database.DraggableFavouriteOdvs[index] = new FavouriteOdv() { IsDummy = true };
                       _savingRequired = true;
                    }
                    catch (Exception exc)
                    {
                        EvletroLogger.e(LOG_TAG + "Error during RemoveFavouriteDraggableFavouriteOdv");
                        EvletroLogger.e(exc);
                        RollbackInsertsAndDeletes();
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every slot, dummies included, with the given list; the number of slots becomes
        /// whatever the caller passes.
        /// </summary>
        public void ReplaceDraggableFavouriteOdvs(List<FavouriteOdv> favs)
        {
            lock (_database)
            {
                try
                {
                    _database.DraggableFavouriteOdvs.Clear();
                    _database.DraggableFavouriteOdvs.AddRange(favs);
                    _savingRequired = true;
                }
                catch (Exception exc)
                {
                    EvletroLogger.e(LOG_TAG + "Error during ReplaceDraggableFavouriteOdvs");
                    EvletroLogger.e(exc);
                    RollbackInsertsAndDeletes();
                }
            }
        }

        public void LoadData()
        {
            // Taking _database first and then _folderLock follows the same order as SaveDatabase,
            // so loading and saving cannot touch the files at the same time.
            lock (_database)
            {

                lock (_folderLock)
                {
                    EvletroLogger.d(LOG_TAG + "Loading Data!");
                    // The loaders append to the lists and do not clear them first, so a second
                    // LoadData without ClearDataBase would add the file contents again
                    // (LoadConnections excepted, since it skips entries already contained).
                    // RollbackInsertsAndDeletes clears first for this reason.
                    LoadOdvs();
                    LoadConnections();
                    LoadLines();
                    LoadDisruptionLines();
                    LoadParkingObjects();
                    LoadOdvsPersonalArea();
                    LoadDraggableFavouriteOdvs();
                    LoadHistoricModeSharingRentals();
                    LoadFakeLocation();
                    LoadLastSelectedTripOrigin();
                    LoadLastSelectedTripDestination();
                    LoadLastSelectedTripVias();
                    LoadLastSelectedDeparturePoint();
                }
            }
        }

        /// <summary>
        /// Reads connections.xml and sorts each trip into FavouriteTrips or LastTrips by IsPinned,
        /// keeping the file order. A SerializationException recreates the file; any other exception
        /// is only logged. In every case TryFinishInit is called, so initialization can finish even
        /// when the file is unreadable.
        /// </summary>
        private void LoadConnections()
        {
            try
            {

                // NewInstance makes DependencyService create a new IFile implementation for this
                // call instead of returning a shared one.
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", "connections.xml");
                if (fileInput.Length > 0)
                {
                    // The Max quotas lift the reader's size limits, so large profile files are
                    // read without quota errors.
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    // Root element name and namespace must match those used in SaveConnections;
                    // ReadObject below is called with verifyObjectName set to true and throws a
                    // SerializationException when they differ.
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteConnection>), "Connections", typeof(FavouriteConnection).Namespace);
                    List<FavouriteConnection> favs = null;
                    // A mismatched root or malformed XML surfaces here as a
                    // SerializationException, which sends control to the catch that recreates the
                    // file.
                    favs = (List<FavouriteConnection>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();
                    foreach (FavouriteConnection fav in favs)
                    {
                        EvletroLogger.v(LOG_TAG + String.Format("{0} {1}", fav.Origin.Name, fav.Destination.Name));
                        if (fav.IsPinned && !_database.FavouriteTrips.Contains(fav))
                        {
                            _database.FavouriteTrips.Add(fav);
                        }
                        else if (!_database.LastTrips.Contains(fav))
                        {
                            _database.LastTrips.Add(fav);
                        }
                    }
                }
                // An empty file skips the parsing above and leaves the lists as they were.
                fileInput.Dispose();
            }

            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                // CreateFile is asked to recreate the connections file; the in-memory lists keep
                // whatever they held before the failure.
                CreateLocalConnectionsFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            // Reports this loader done whatever the outcome, so a broken file cannot keep
            // IsDBInitialized false.
            TryFinishInit("loadConnections", true);
        }

        /// <summary>
        /// Reads odvs.xml, which holds favourite and last places together; IsPinned decides the
        /// list each entry goes into. Entries keep the file order, so LastOdvs stays most recent
        /// first.
        /// </summary>
        private void LoadOdvs()
        {
            try
            {
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", "odvs.xml");
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteOdv>), "Odvs", typeof(FavouriteOdv).Namespace);
                    List<FavouriteOdv> favs = null;
                    favs = (List<FavouriteOdv>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();
                    foreach (FavouriteOdv fav in favs)
                    {
                        EvletroLogger.v(LOG_TAG + String.Format("{0} {1}, ID: {2}", fav.Name, fav.PlaceName, fav.StatelessID));
                        // Pinned entries were written by InsertOrUpdateFavouriteOdv or the
                        // favourite replace method, unpinned ones by the last-place methods.
                        if (fav.IsPinned)
                        {
                            _database.FavouriteOdvs.Add(fav);
                        }
                        else
                        {
                            _database.LastOdvs.Add(fav);
                        }
                    }
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalOdvFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }

            TryFinishInit("loadOdvs", true);
        }

        /// <summary>
        /// Every entry goes into FavouriteOdvsPersonalArea in file order, with no pinned check. A
        /// SerializationException recreates odvsPersonalArea.xml.
        /// </summary>
        private void LoadOdvsPersonalArea()
        {
            try
            {
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", "odvsPersonalArea.xml");
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteOdv>), "OdvsPersonalArea", typeof(FavouriteOdv).Namespace);
                    List<FavouriteOdv> favs = null;
                    favs = (List<FavouriteOdv>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();
                    foreach (FavouriteOdv fav in favs)
                    {
                        EvletroLogger.v(LOG_TAG + String.Format("{0} {1}, ID: {2}", fav.Name, fav.PlaceName, fav.StatelessID));
                        _database.FavouriteOdvsPersonalArea.Add(fav);
                    }
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalOdvPersonalAreaFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadOdvsPersonalArea", true);
        }

        /// <summary>
        /// Loads the slot list, dummy slots included, in file order so each favourite returns to
        /// its slot. The name passed to TryFinishInit has no "load" prefix, and it must match the
        /// string checked there.
        /// </summary>
        private void LoadDraggableFavouriteOdvs()
        {
            try
            {
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", "draggableFavouriteOdvs.xml");
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteOdv>), "DraggableFavouriteOdvs", typeof(FavouriteOdv).Namespace);
                    List<FavouriteOdv> favs = null;
                    favs = (List<FavouriteOdv>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();
                    foreach (FavouriteOdv fav in favs)
                    {
                        EvletroLogger.v(LOG_TAG + String.Format("{0} {1}, ID: {2}", fav.Name, fav.PlaceName, fav.StatelessID));
                        _database.DraggableFavouriteOdvs.Add(fav);
                    }
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalDraggableFavouriteOdvFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("draggableFavouriteOdvs", true);
        }


        /// <summary>
        /// Loads the stored sharing rentals in file order. Like the draggable loader, it reports to
        /// TryFinishInit under a name without the "load" prefix.
        /// </summary>
        private void LoadHistoricModeSharingRentals()
        {
            try
            {
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", "historicModeSharingRentals.xml");
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<SharingRental>), "HistoricModeSharingRentals", typeof(SharingRental).Namespace);
                    List<SharingRental> rentals = null;
                    rentals = (List<SharingRental>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();
                    foreach (SharingRental rental in rentals)
                    {
                        EvletroLogger.v(LOG_TAG + string.Format("Loaded historic rental with Code {0}", rental.Code));
                        _database.HistoricModeSharingRentals.Add(rental);
                    }
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalHistoricModeSharingRentalsFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("historicModeSharingRentals", true);
        }

        /// <summary>
        /// Disruption lines are loaded without a pinned check; every entry in disruptionlines.xml
        /// goes into FavouriteDisruptionLines.
        /// </summary>
        private void LoadDisruptionLines()
        {
            try
            {
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", "disruptionlines.xml");
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteLine>), "DisruptionLines", typeof(FavouriteLine).Namespace);
                    List<FavouriteLine> favs = null;
                    favs = (List<FavouriteLine>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();
                    foreach (FavouriteLine fav in favs)
                    {
                        EvletroLogger.v(LOG_TAG + String.Format("{0}, ID: {1}", fav.Name, fav.Id));

                        _database.FavouriteDisruptionLines.Add(fav);
                    }
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalDisruptionLinesFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadDisruptionLines", true);
        }

        /// <summary>
        /// lines.xml holds favourite and recent lines together, and IsPinned splits them, as in
        /// LoadOdvs.
        /// </summary>
        private void LoadLines()
        {
            try
            {
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", "lines.xml");
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteLine>), "Lines", typeof(FavouriteLine).Namespace);
                    List<FavouriteLine> favs = null;
                    favs = (List<FavouriteLine>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();
                    foreach (FavouriteLine fav in favs)
                    {

                        EvletroLogger.v(LOG_TAG + String.Format("{0} {1}, ID: {2}", fav.Name, fav.Direction, fav.Id));
                        // Unpinned lines keep the file order, which SaveLines wrote most recent
                        // first.
                        if (fav.IsPinned)
                        {
                            _database.FavouriteLines.Add(fav);
                        }
                        else
                        {
                            _database.LastLines.Add(fav);
                        }
                    }
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalLinesFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadLines", true);
        }

        /// <summary>
        /// Reads the parking object file named by ParkingObjectsFileName.
        /// </summary>
        private void LoadParkingObjects()
        {
            try
            {
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", ParkingObjectsFileName);
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteOdv>), "ParkingObjects", typeof(FavouriteOdv).Namespace);
                    List<FavouriteOdv> favs = null;
                    favs = (List<FavouriteOdv>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();
                    foreach (FavouriteOdv fav in favs)
                    {
                        EvletroLogger.v(LOG_TAG + String.Format("{0} {1}, ID: {2}", fav.Name, fav.PlaceName, fav.StatelessID));

                        // Only pinned entries are kept; unpinned ones in the file are skipped and
                        // vanish at the next save.
                        if (fav.IsPinned)
                        {
                            _database.FavouriteParkingObjects.Add(fav);
                        }
                    }
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalParkingObjectsFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadParkingObjects", true);
        }

        /// <summary>
        /// Reads the optional fake location; unlike the list files it may be absent, since
        /// SaveFakeLocation deletes it when the location is null.
        /// </summary>
        private void LoadFakeLocation()
        {

            try
            {
                // A missing file means no fake location, so the value is set to null and the
                // loader reports done before returning early.
                if (!DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).FileExists("profile", "fakeLocation.xml"))
                {
                    _database.FakeLocation = null;
                    TryFinishInit("loadFakeLocation", true);
                    return;
                }
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", "fakeLocation.xml");
                // An existing but empty file leaves FakeLocation unchanged.
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(EvletroPosition), "FakeLocation", typeof(EvletroPosition).Namespace);
                    EvletroPosition favs = null;
                    favs = (EvletroPosition)xmlIn.ReadObject(reader, true);
                    reader.Dispose();

                    _database.FakeLocation = favs;

                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalFakeLocationFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadFakeLocation", true);
        }

        /// <summary>
        /// A missing file means no origin was selected, matching SaveLastSelectedTripOrigin, which
        /// deletes the file for null.
        /// </summary>
        private void LoadLastSelectedTripOrigin()
        {
            try
            {
                if (!DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).FileExists("profile", LastSelectedTripOriginFileName))
                {
                    _database.LastSelectedTripOrigin = null;
                    TryFinishInit("loadLastSelectedTripOrigin", true);
                    return;
                }

                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", LastSelectedTripOriginFileName);
                if (fileInput.Length > 0)
                {
                        XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                        DataContractSerializer xmlIn = new DataContractSerializer(typeof(Odv), "LastSelectedTripOrigin", typeof(Odv).Namespace);
                        Odv favs = null;
                        favs = (Odv)xmlIn.ReadObject(reader, true);
                        reader.Dispose();

                    _database.LastSelectedTripOrigin = favs;
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalLastSelectedTripOriginFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadLastSelectedTripOrigin", true);
        }

        /// <summary>
        /// Same pattern as the origin loader: no file means null, an empty file leaves the value as
        /// it was, and a SerializationException recreates the file.
        /// </summary>
        private void LoadLastSelectedTripDestination()
        {
            try
            {
                if (!DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).FileExists("profile", LastSelectedTripDestinationFileName))
                {
                    _database.LastSelectedTripDestination = null;
                    TryFinishInit("loadLastSelectedTripDestination", true);
                    return;
                }

                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", LastSelectedTripDestinationFileName);
                if (fileInput.Length > 0)
                {

                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(Odv), "LastSelectedTripDestination", typeof(Odv).Namespace);
                    Odv favs = null;
                    favs = (Odv)xmlIn.ReadObject(reader, true);
                    reader.Dispose();

                    _database.LastSelectedTripDestination = favs;
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalLastSelectedTripDestinationFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadLastSelectedTripDestination", true);
        }

        /// <summary>
        /// No FileExists check here, although SaveLastSelectedTripVias deletes this file when the
        /// list is empty; any exception from opening it is caught below, and TryFinishInit still
        /// runs.
        /// </summary>
        private void LoadLastSelectedTripVias()
        {
            try
            {
                // Loaded vias are appended to LastSelectedTripVias in file order.
                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", LastSelectedTripViasFileName);
                if (fileInput.Length > 0)
                {

                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<ViaPoint>), "LastSelectedTripVias", typeof(ViaPoint).Namespace);
                    List<ViaPoint> favs = null;
                    favs = (List<ViaPoint>)xmlIn.ReadObject(reader, true);
                    reader.Dispose();

                    foreach (ViaPoint fav in favs)
                    {
                        EvletroLogger.v(LOG_TAG + String.Format("{0} {1}, ID: {2}", fav.Point.Name, fav.Point.PlaceName, fav.Point.StatelessID));
                        _database.LastSelectedTripVias.Add(fav);
                    }
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalLastSelectedTripViasFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadLastSelectedTripVias", true);
        }

        /// <summary>
        /// Same pattern as the origin and destination loaders, applied to the departure point file.
        /// </summary>
        private void LoadLastSelectedDeparturePoint()
        {
            try
            {
                if (!DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).FileExists("profile", LastSelectedDeparturePointFileName))
                {
                    _database.LastSelectedDeparturePoint = null;
                    TryFinishInit("loadLastSelectedDeparturePoint", true);
                    return;
                }

                Stream fileInput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForRead("profile", LastSelectedDeparturePointFileName);
                if (fileInput.Length > 0)
                {
                    XmlDictionaryReader reader = XmlDictionaryReader.CreateTextReader(fileInput, XmlDictionaryReaderQuotas.Max);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(Odv), "LastSelectedDeparturePoint", typeof(Odv).Namespace);
                    Odv favs = null;
                    favs = (Odv)xmlIn.ReadObject(reader, true);
                    reader.Dispose();

                    _database.LastSelectedDeparturePoint = favs;
                }
                fileInput.Dispose();
            }
            catch (SerializationException exc)
            {
                EvletroLogger.e(exc);
                CreateLocalLastSelectedDeparturePointFolderAndFiles(true);
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
            }
            TryFinishInit("loadLastSelectedDeparturePoint", true);
        }

        /// <summary>
        /// Writes every group to its own file while holding both locks in the same order as
        /// LoadData. Each writer runs in its own try, so one failing file does not stop the others.
        /// </summary>
        public void SaveDatabase()
        {
            lock (_database)
            {
                lock (_folderLock)
                {
                    // Stays true only if all thirteen writers return normally; a single failure
                    // keeps _savingRequired set, so the next heartbeat rewrites everything.
                    bool toAll = true;
                    try
                    {
                        SaveOdvs();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveOdvsPersonalArea();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveDraggableFavouriteOdvs();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveHistoricModeSharingRentals();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveConnections();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveLastSelectedTripOrigin();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }

                    try
                    {
                        SaveLastSelectedDeparturePoint();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveLastSelectedTripDestination();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveLastSelectedTripVias();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveParkingObjects();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveLines();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveDisruptionLines();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    try
                    {
                        SaveFakeLocation();
                    }
                    catch (Exception)
                    {
                        toAll = false;
                    }
                    // Clearing the flag here, inside the _database lock, means no change made
                    // during the save can be lost by a later clear.
                    if (toAll)
                    {
                        _savingRequired = false;
                    }
                }
            }
        }


        /// <summary>
        /// Writes the disruption lines to disruptionlines.xml; the exception is logged and rethrown
        /// so that SaveDatabase sees the failure.
        /// </summary>
        void SaveDisruptionLines()
        {
            try
            {
                // The records are gathered into a new list so that the serializer writes a plain
                // List<FavouriteLine> under the root name that LoadDisruptionLines expects.
                List<FavouriteLine> toSend = new List<FavouriteLine>();
                toSend.AddRange(_database.FavouriteDisruptionLines);
                using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", "disruptionlines.xml"))
                {
                    // Truncating first matters because OpenFileForWrite may return the old
                    // content; without it, a shorter document would leave trailing bytes of the
                    // previous one and the next load would fail to parse.
                    fileOuput.SetLength(0);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteLine>), "DisruptionLines", typeof(FavouriteLine).Namespace);
                    xmlIn.WriteObject(fileOuput, toSend);
                    // Waits for the flush synchronously so the data is on its way to the file
                    // before the stream is disposed and the locks are released.
                    fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    fileOuput.Dispose();
                }
            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
                throw exc;
            }
        }

        /// <summary>
        /// A null location deletes fakeLocation.xml instead of writing an empty document, which is
        /// what LoadFakeLocation treats as no fake location.
        /// </summary>
        void SaveFakeLocation()
        {

            try
            {
                EvletroPosition toSend = _database.FakeLocation;
                if (toSend == null)
                {
                    DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).DeleteFile("profile", "fakeLocation.xml");
                    return;
                }

                using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", "fakeLocation.xml"))
                {
                    fileOuput.SetLength(0);
                    DataContractSerializer xmlIn = new DataContractSerializer(typeof(EvletroPosition), "FakeLocation", typeof(EvletroPosition).Namespace);
                    xmlIn.WriteObject(fileOuput, toSend);
                    fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                    fileOuput.Dispose();
                }

            }
            catch (Exception exc)
            {
                EvletroLogger.e(exc);
                throw exc;
            }
        }

        /// <summary>
        /// Favourites are written before recent lines into the single lines.xml; LoadLines uses
        /// IsPinned, not position, to split them again.
        /// </summary>
        void SaveLines()
        {
            List<FavouriteLine> toSend = new List<FavouriteLine>();
            toSend.AddRange(_database.FavouriteLines);
            toSend.AddRange(_database.LastLines);
            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", "lines.xml"))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteLine>), "Lines", typeof(FavouriteLine).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// Writes favourite places and then last places to odvs.xml; the root name "Odvs" must
        /// match LoadOdvs.
        /// </summary>
        void SaveOdvs()
        {
            List<FavouriteOdv> toSend = new List<FavouriteOdv>();
            toSend.AddRange(_database.FavouriteOdvs);
            toSend.AddRange(_database.LastOdvs);
            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", "odvs.xml"))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteOdv>), "Odvs", typeof(FavouriteOdv).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// Writes the parking objects under the root name "ParkingObjects", which
        /// LoadParkingObjects verifies when reading.
        /// </summary>
        void SaveParkingObjects()
        {
            List<FavouriteOdv> toSend = new List<FavouriteOdv>();
            toSend.AddRange(_database.FavouriteParkingObjects);
            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", ParkingObjectsFileName))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteOdv>), "ParkingObjects", typeof(FavouriteOdv).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// Writes personal-area places in list order, the order LoadOdvsPersonalArea restores.
        /// </summary>
        void SaveOdvsPersonalArea()
        {
            List<FavouriteOdv> toSend = new List<FavouriteOdv>();
            toSend.AddRange(_database.FavouriteOdvsPersonalArea);
            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", "odvsPersonalArea.xml"))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteOdv>), "OdvsPersonalArea", typeof(FavouriteOdv).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// Dummy slots are written too, so slot positions survive a restart.
        /// </summary>
        void SaveDraggableFavouriteOdvs()
        {
            List<FavouriteOdv> toSend = new List<FavouriteOdv>();
            toSend.AddRange(_database.DraggableFavouriteOdvs);

            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", "draggableFavouriteOdvs.xml"))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteOdv>), "DraggableFavouriteOdvs", typeof(FavouriteOdv).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// Writes all stored rentals under the root name that LoadHistoricModeSharingRentals
        /// expects.
        /// </summary>
        void SaveHistoricModeSharingRentals()
        {
            List<SharingRental> toSend = new List<SharingRental>();
            toSend.AddRange(_database.HistoricModeSharingRentals);
            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", "historicModeSharingRentals.xml"))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<SharingRental>), "HistoricModeSharingRentals", typeof(SharingRental).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// Favourite trips are written before last trips into connections.xml; LoadConnections
        /// separates them again by IsPinned.
        /// </summary>
        void SaveConnections()
        {
            List<FavouriteConnection> toSend = new List<FavouriteConnection>();
            toSend.AddRange(_database.FavouriteTrips);
            toSend.AddRange(_database.LastTrips);
            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", "connections.xml"))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<FavouriteConnection>), "Connections", typeof(FavouriteConnection).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// A null origin deletes the file rather than writing one, so the loader's missing-file
        /// branch restores null.
        /// </summary>
        void SaveLastSelectedTripOrigin()
        {
            Odv toSend = _database.LastSelectedTripOrigin;
            if (toSend == null)
            {
                DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).DeleteFile("profile", LastSelectedTripOriginFileName);
                return;
            }

            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", LastSelectedTripOriginFileName))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(Odv), "LastSelectedTripOrigin", typeof(Odv).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }

        }

        /// <summary>
        /// Same delete-or-write rule as the origin writer, for the departure point.
        /// </summary>
        void SaveLastSelectedDeparturePoint()
        {
            Odv toSend = _database.LastSelectedDeparturePoint;
            if (toSend == null)
            {
                DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).DeleteFile("profile", LastSelectedDeparturePointFileName);
                return;
            }

            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", LastSelectedDeparturePointFileName))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(Odv), "LastSelectedDeparturePoint", typeof(Odv).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }

        }

        /// <summary>
        /// Same delete-or-write rule as the origin writer, for the destination.
        /// </summary>
        void SaveLastSelectedTripDestination()
        {
            Odv toSend = _database.LastSelectedTripDestination;
            if (toSend == null)
            {
                DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).DeleteFile("profile", LastSelectedTripDestinationFileName);
                return;
            }

            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", LastSelectedTripDestinationFileName))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(Odv), "LastSelectedTripDestination", typeof(Odv).Namespace);
                xmlIn.WriteObject(fileOuput, toSend);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// A null or empty list deletes the file; otherwise the stored list is serialized directly,
        /// without an intermediate copy.
        /// </summary>
        void SaveLastSelectedTripVias()
        {
            if (_database.LastSelectedTripVias == null || _database.LastSelectedTripVias.Count == 0)
            {
                DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).DeleteFile("profile", LastSelectedTripViasFileName);
                return;
            }

            using (Stream fileOuput = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).OpenFileForWrite("profile", LastSelectedTripViasFileName))
            {
                fileOuput.SetLength(0);
                DataContractSerializer xmlIn = new DataContractSerializer(typeof(List<ViaPoint>), "LastSelectedTripVias", typeof(ViaPoint).Namespace);
                xmlIn.WriteObject(fileOuput, _database.LastSelectedTripVias);
                fileOuput.FlushAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                fileOuput.Dispose();
            }
        }

        /// <summary>
        /// Throws away every unsaved change in memory, not just the failed one, by clearing the
        /// store and reading all files again. _savingRequired is left as it was, so if it was set
        /// the next heartbeat writes the reloaded data back unchanged.
        /// </summary>
        public void RollbackInsertsAndDeletes()
        {
            lock (_database)
            {
                // Clearing first keeps LoadData from appending file contents to lists that still
                // hold data. Because all load flags are already true, each loader's TryFinishInit
                // call sets IsDBInitialized again and raises DatabaseInitialized each time.
                _database.ClearDataBase();
                LoadData();
            }
        }

        /// <summary>
        /// Asks CreateFile to recreate every profile file under the folder lock; the in-memory
        /// store is not cleared or reloaded here.
        /// </summary>
        public void RecreateDatabase()
        {
            lock (_folderLock)
            {
                CreateLocalFolderAndFiles(true);
            }
        }

        /// <summary>
        /// Creates the profile folder and files without asking CreateFile to recreate them. On
        /// failure the flag makes OnHeartbeat retry on each heartbeat until a call succeeds.
        /// </summary>
        public void PrepareDatabase()
        {
            lock (_folderLock)
            {
                try
                {
                    CreateLocalFolderAndFiles(false);
                    _databaseNeedsPreparation = false;
                }
                catch (System.Exception)
                {
                    // Also catches exceptions thrown by the IFile implementation, so a failed
                    // preparation is retried rather than passed to the caller.
                    _databaseNeedsPreparation = true;
                }
            }
        }

        /// <summary>
        /// File creation happens only when CreateFolders reports success; otherwise no file is
        /// created and no error is raised here.
        /// </summary>
        private void CreateLocalFolderAndFiles(bool recreate)
        {

            if (DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFolders("profile"))
            {
                CreateLocalOdvFolderAndFiles(recreate);
                CreateLocalOdvPersonalAreaFolderAndFiles(recreate);
                CreateLocalDraggableFavouriteOdvFolderAndFiles(recreate);
                CreateLocalHistoricModeSharingRentalsFolderAndFiles(recreate);
                CreateLocalConnectionsFolderAndFiles(recreate);
                CreateLocalLinesFolderAndFiles(recreate);
                CreateLocalDisruptionLinesFolderAndFiles(recreate);
                CreateLocalFakeLocationFolderAndFiles(recreate);
                CreateLocalLastSelectedTripOriginFolderAndFiles(recreate);
                CreateLocalLastSelectedTripDestinationFolderAndFiles(recreate);
                CreateLocalLastSelectedTripViasFolderAndFiles(recreate);
                CreateLocalLastSelectedDeparturePointFolderAndFiles(recreate);
            }
        }

        /// <summary>
        /// Each helper creates or recreates one profile file; the recreate argument is passed
        /// straight to CreateFile, which decides what happens to existing content.
        /// </summary>
        private void CreateLocalDisruptionLinesFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", "disruptionlines.xml", recreate);
        }

        private void CreateLocalLinesFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", "lines.xml", recreate);
        }

        private void CreateLocalOdvFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", "odvs.xml", recreate);
        }

        private void CreateLocalParkingObjectsFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", ParkingObjectsFileName, recreate);
        }

        private void CreateLocalOdvPersonalAreaFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", "odvsPersonalArea.xml", recreate);
        }

        private void CreateLocalDraggableFavouriteOdvFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", "draggableFavouriteOdvs.xml", recreate);
        }

        private void CreateLocalHistoricModeSharingRentalsFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", "historicModeSharingRentals.xml", recreate);
        }

        private void CreateLocalConnectionsFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", "connections.xml", recreate);
        }

        private void CreateLocalFakeLocationFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", "fakeLocation.xml", recreate);
        }

        private void CreateLocalLastSelectedTripOriginFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", LastSelectedTripOriginFileName, recreate);
        }

        private void CreateLocalLastSelectedTripDestinationFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", LastSelectedTripDestinationFileName, recreate);
        }

        private void CreateLocalLastSelectedTripViasFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", LastSelectedTripViasFileName, recreate);
        }

        private void CreateLocalLastSelectedDeparturePointFolderAndFiles(bool recreate)
        {
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("profile", LastSelectedDeparturePointFileName, recreate);
        }

        /// <summary>
        /// Records that one loader has finished and, when all thirteen have, sets IsDBInitialized.
        /// The value argument is not read, and an unknown name sets no flag.
        /// </summary>
        public void TryFinishInit(String type, bool value)
        {
            lock (_folderLock)
            {
                // The strings must match those the loaders pass exactly, including the two without
                // a "load" prefix; a mismatch would leave that flag false, and IsDBInitialized
                // would never become true.
                if (type.Equals("loadOdvs"))
                {
                    _loadOdvsInitialized = true;
                }
                else if (type.Equals("loadLastSelectedTripOrigin"))
                {
                    _loadLastSelectedTripOriginInitialized = true;
                }
                else if (type.Equals("loadLastSelectedTripDestination"))
                {
                    _loadLastSelectedTripDestinationInitialized = true;
                }
                else if (type.Equals("loadLastSelectedTripVias"))
                {
                    _loadLastSelectedTripViasInitialized = true;
                }
                else if (type.Equals("loadLastSelectedDeparturePoint"))
                {
                    _loadLastSelectedDeparturePointInitialized = true;
                }
                else if (type.Equals("loadOdvsPersonalArea"))
                {
                    _loadOdvsPersonalAreaInitialized = true;
                }
                else if (type.Equals("draggableFavouriteOdvs"))
                {
                    _loadDraggableFavouriteOdvsInitialized = true;
                }
                else if (type.Equals("historicModeSharingRentals"))
                {
                    _historicModeSharingRentalsInitialized = true;
                }
                else if (type.Equals("loadParkingObjects"))
                {
                    _loadParkingObjectsInitialized = true;
                }
                else if (type.Equals("loadConnections"))
                {
                    _loadConnectionsInitialized = true;
                }
                else if (type.Equals("loadLines"))
                {
                    _loadLinesInitialized = true;
                }
                else if (type.Equals("loadDisruptionLines"))
                {
                    _loadDisruptionLinesInitialized = true;
                }
                else if (type.Equals("loadFakeLocation"))
                {
                    _loadFakeLocationInitialized = true;
                }


                // All thirteen flags are required, one per loader called from LoadData; adding a
                // loader means adding its flag both here and in the chain above.
                if (_loadOdvsInitialized && _loadOdvsPersonalAreaInitialized && _loadDraggableFavouriteOdvsInitialized && _loadConnectionsInitialized && _loadLinesInitialized
                    && _loadParkingObjectsInitialized && _loadDisruptionLinesInitialized && _loadFakeLocationInitialized && _historicModeSharingRentalsInitialized && _loadLastSelectedTripOriginInitialized
                    && _loadLastSelectedTripDestinationInitialized && _loadLastSelectedTripViasInitialized && _loadLastSelectedDeparturePointInitialized)
                {
                    // Going through the property rather than the field is what raises
                    // DatabaseInitialized.
                    IsDBInitialized = true;
                }
            }
        }
    }
}
