/*
 * Gives the app one shared profile object that fronts a database helper for favourites and
 * recently used items, plus two platform settings containers: one for app preferences and one for
 * trip-query (efa) preferences. A concrete subclass is built, handed to Init, and from then on
 * reached through Instance. _dbHelper is not assigned here, so it must be set before any method
 * that forwards to it runs. Settings are stored as strings, and lookups that span both containers
 * check the efa container first. InitDefaultSettings seeds values from AppConfig, and
 * AddTripParameter and AddDepartureParameter copy stored values into request parameter
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Linq;
using System.Text;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Views.Settings;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.ModeSharing.Basics;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.Views.Settings;
using System.IO;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Filter;

namespace Com.Evletro.Common.Profile
{
    /// <summary>
    /// Manages the application behaviour depending on the profile
    /// </summary>
    public abstract class ProfileManager
    {

        /// <summary>
        /// Name given to the app settings container in the constructor; the efa constant below
        /// names the second container the same way.
        /// </summary>
        public const string APP_PREFERENCES = "app_prefs";

        public const string EFA_PREFERENCES = "efa_prefs";

        /// <summary>
        /// Prefix put in front of log messages by the last-results file methods. It is static but
        /// not readonly, so any code can change it.
        /// </summary>
        public static string LOG_TAG = "ProfileManager: ";

        /// <summary>
        /// Set to true by Init and never set back to false in this class, so it shows that Init ran
        /// at least once.
        /// </summary>
        public static bool IsInitialized { get; protected set; } = false;

        /// <summary>
        /// Stays null until Init runs; Instance throws while it is null.
        /// </summary>
        private static ProfileManager _instance = null;

        /// <summary>
        /// Raised at the end of every Init, including each Reload, with the newly stored instance
        /// as sender.
        /// </summary>
        public static event EventHandler OnInitializsationFinished;

        /// <summary>
        /// Not assigned in this class. Every favourite and history call below dereferences it
        /// directly, so it must be set before those methods are used.
        /// </summary>
        protected IProfileDBHelper _dbHelper;

        /// <summary>
        /// App-level preferences such as realtime, analytics, install id and map filters; the
        /// container is named APP_PREFERENCES.
        /// </summary>
        protected ISettingsContainer _appSettings;

        /// <summary>
        /// Trip-query preferences (MOT flags, line restriction, walking speed and similar); the
        /// container is named EFA_PREFERENCES. GetSetting reads it before _appSettings.
        /// </summary>
        protected ISettingsContainer _efaSettings;

        /// <summary>
        /// Throws instead of returning null, so reading Instance before Init fails right away.
        /// Callers that may run early can check IsInitialized first.
        /// </summary>
        public static ProfileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    throw new ArgumentNullException("_instance", "!");
                }

                return _instance;
            }
        }

        /// <summary>
        /// Replaces the shared instance each time it is called. The field and the flag are set
        /// before the event fires, so handlers that read Instance get the new object. A null
        /// argument is stored as given, and Instance then throws even though IsInitialized is true.
        /// </summary>
        public static void Init(ProfileManager instance)
        {
            _instance = instance;
            IsInitialized = true;

            // The null-conditional call means that having no subscribers is not an error.
            OnInitializsationFinished?.Invoke(_instance, new EventArgs());
        }

        public static void Reload()
        {
            // Passes the current instance back through Init. The only effect is that
            // OnInitializsationFinished is raised again. It throws if Init has never run, because
            // Instance is read first.
            Init(Instance);
        }

        /// <summary>
        /// Each container is fetched with DependencyFetchTarget.NewInstance, so the two fields hold
        /// separate objects. The global instance would return one shared object, and setting the
        /// second ContainerName would then rename the first container too. On each object the name
        /// is assigned before InitContainer is called.
        /// </summary>
        protected ProfileManager()
        {
            _appSettings = DependencyService.Get<ISettingsContainer>(DependencyFetchTarget.NewInstance);
            _appSettings.ContainerName = APP_PREFERENCES;
            _appSettings.InitContainer();

            _efaSettings = DependencyService.Get<ISettingsContainer>(DependencyFetchTarget.NewInstance);
            _efaSettings.ContainerName = EFA_PREFERENCES;
            _efaSettings.InitContainer();
        }

        /// <summary>
        /// Writes the id only when no value is stored or the stored value differs, which avoids a
        /// needless write when the same id arrives again. When the key exists, the "default"
        /// fallback is never returned. A null id differs from any stored string and is written.
        /// </summary>
        public void SetMobileCommunityID(string id)
        {
            if (_appSettings.HasSetting("MobileCommunityUserID"))
            {
                if (!_appSettings.GetSetting("MobileCommunityUserID", "default").Equals(id))
                {
                    _appSettings.AddSetting("MobileCommunityUserID", id, true);
                }
            }
            else
            {
                _appSettings.AddSetting("MobileCommunityUserID", id, true);
            }
        }

        /// <summary>
        /// Returns null when no id has been stored.
        /// </summary>
        public string GetMobileCommunityID()
        {
            return _appSettings.GetSetting("MobileCommunityUserID", null);
        }

        /// <summary>
        /// Removes the id only if present, so repeated calls are harmless.
        /// </summary>
        public void RemoveMobileCommunityID()
        {
            if (_appSettings.HasSetting("MobileCommunityUserID"))
            {
                _appSettings.RemoveSetting("MobileCommunityUserID");
            }
        }

        #region History

        /// <summary>
        /// The favourite limits are set to int.MaxValue. These fields are static and not readonly,
        /// so a subclass or other code in the assembly can change them.
        /// </summary>
        protected static int MAX_Favourite_ODVS = int.MaxValue;

        protected static int MAX_Favourite_TRIPS = int.MaxValue;

        /// <summary>
        /// The MAX_LAST_* values are passed to the helper's RemoveExcessive* calls after each
        /// single insert into a recents list. With the value 25, each of those calls receives 25 as
        /// its limit.
        /// </summary>
        protected static int MAX_LAST_LINES = 25;

        protected static int MAX_LAST_ODVS = 25;

        protected static int MAX_LAST_TRIPS = 25;

        /// <summary>
        /// Clears only the three recents lists (lines, ODVs, trips). Favourites, fake location and
        /// last-selected origin, destination and vias are left untouched.
        /// </summary>
        public void ClearHistory()
        {
            ClearLineHistory();
            ClearOdvHistory();
            ClearTripHistory();
        }

        public void ClearLineHistory()
        {
            _dbHelper.ClearLastLines();
        }

        public void ClearOdvHistory()
        {
            _dbHelper.ClearLastOdvs();
        }

        public void ClearTripHistory()
        {
            _dbHelper.ClearLastTrips();
        }

        public List<FavouriteLine> GetFavouriteDisruptionLines()
        {
            return _dbHelper.GetFavouriteDisruptionLines();
        }

        /// <summary>
        /// Gets the list of favourite parking objects.
        /// </summary>
        /// <returns>The favourite parking objects.</returns>
        public List<FavouriteOdv> GetFavouriteParkingObjects()
        {
            return _dbHelper.GetFavouriteParkingObjects();
        }

        /// <summary>
        /// Gets the list of Favorite ODVs.
        /// </summary>
        /// <returns>The favourite odvs.</returns>
        public List<FavouriteOdv> GetFavouriteOdvs()
        {
            return _dbHelper.GetFavouriteOdvs();
        }

        /// <summary>
        /// Gets the list of Favorite ODVs in personal area.
        /// </summary>
        /// <returns>The favourite odvs.</returns>
        public List<FavouriteOdv> GetFavouriteOdvsPersonalArea()
        {
            return _dbHelper.GetFavouriteOdvsPersonalArea();
        }

        /// <summary>
        /// Gets the list of draggable Favorite ODVs.
        /// </summary>
        /// <returns>The favourite odvs.</returns>
        public List<FavouriteOdv> GetDraggableFavouriteOdvs()
        {
            return _dbHelper.GetDraggableFavouriteOdvs();
        }

        public List<FavouriteConnection> GetFavouriteTrips()
        {
            return _dbHelper.GetFavouriteTrips();
        }

        public List<SharingRental> GetHistoricModeSharingRentals()
        {
            return _dbHelper.GetHistoricModeSharingRentals();
        }

        public List<FavouriteLine> GetLastLines()
        {
            return _dbHelper.GetLastLines();
        }

        public List<FavouriteLine> GetFavouriteLines()
        {
            return _dbHelper.GetFavouriteLines();
        }

        public EvletroPosition GetFakeLocation()
        {
            return _dbHelper.GetFakeLocation();
        }

        public Odv GetLastSelectedTripOrigin()
        {
            return _dbHelper.GetLastSelectedTripOrigin();
        }

        public Odv GetLastSelectedTripDestination()
        {
            return _dbHelper.GetLastSelectedTripDestination();
        }

        public List<ViaPoint> GetLastSelectedTripVias()
        {
            return _dbHelper.GetLastSelectedTripVias();
        }

        public Odv GetLastSelectedDeparturePoint()
        {
            return _dbHelper.GetLastSelectedDeparturePoint();
        }

        public List<FavouriteOdv> GetLastOdvs()
        {
            return _dbHelper.GetLastOdvs();
        }

        public List<FavouriteConnection> GetLastTrips()
        {
            return _dbHelper.GetLastTrips();
        }

        /// <summary>
        /// Returns the first entry the helper returns, or null when that list is null or empty.
        /// Which trip comes first depends on the order GetLastTrips gives back.
        /// </summary>
        public FavouriteConnection GetLastTrip()
        {
            List<FavouriteConnection> lastTrips = GetLastTrips();

            if (lastTrips != null && lastTrips.Count != 0)
                return lastTrips.ElementAt(0);

            return null;
        }

        public bool IsFavouriteOdv(FavouriteOdv odv)
        {
            return _dbHelper.ContainsFavouriteOdv(odv);
        }

        public bool IsFavouriteDisruptionLine(Line line)
        {
            return _dbHelper.IsFavouriteDisruptionLine(line);
        }

        public bool IsFavouriteTrip(FavouriteConnection conn)
        {
            return _dbHelper.ContainsFavouriteTrip(conn);
        }

        /// <summary>
        /// Matches on origin and destination only; any via points on the connection are ignored. A
        /// null connection throws when its Origin is read.
        /// </summary>
        public bool IsLastTrip(FavouriteConnection connection)
        {
            return _dbHelper.IsLastTrip(connection.Origin, connection.Destination);
        }

        /// <summary>
        /// Checks if the given Odv exists as Prefered ODV
        /// </summary>
        /// <returns>true or false</returns>
        public bool IsPersonalAreaOdv(Odv odv)
        {
            return _dbHelper.ContainsFavouriteOdvPersonalArea(odv);
        }

        /// <summary>
        /// Checks if the given Odv exists as Draggable ODV
        /// </summary>
        /// <returns>true or false</returns>
        public bool IsDraggableFavouriteOdv(FavouriteOdv odv)
        {
            return _dbHelper.ContainsDraggableFavouriteOdv(odv);
        }

        public void RemoveFakeLocation()
        {
            _dbHelper.RemoveFakeLocation();
        }

        public void RemoveFavouriteDisruptionLine(Line line)
        {
            _dbHelper.RemoveFavouriteDisruptionLine(line);
        }

        public void RemoveFavouriteParkingObject(Odv parkingObject)
        {
            _dbHelper.RemoveFavouriteParkingObject(parkingObject);
        }

        /// <summary>
        /// Removes the Favorite ODV.
        /// </summary>
        /// <param name="fav">Fav.</param>
        public void RemoveFavouriteOdv(FavouriteOdv fav)
        {
            _dbHelper.RemoveFavouriteOdv(fav);
        }

        public void RemoveFavouriteLine(Line fav)
        {
            _dbHelper.RemoveFavouriteLine(fav);
        }

        /// <summary>
        /// After any change to the personal-area favourites, an "UpdateShortcuts" message is sent
        /// through MessagingCenter so subscribers can rebuild shortcuts. The other two
        /// personal-area writers below do the same.
        /// </summary>
        public void RemoveFavouriteOdvPersonalArea(Odv fav)
        {
            _dbHelper.RemoveFavouriteOdvPersonalArea(fav);
            // Update the shortcuts
            Xamarin.Forms.MessagingCenter.Send<object>(this, "UpdateShortcuts");
        }

        public void RemoveDraggableFavouriteOdv(int index)
        {
            _dbHelper.RemoveDraggableFavouriteOdv(index);
        }

        public void RemoveFavouriteTrips(FavouriteConnection connection)
        {
            _dbHelper.RemoveFavouriteTrip(connection);
        }

        public void RemoveLastLine(Line last)
        {
            _dbHelper.RemoveLastLine(last);
        }

        public void RemoveLastOdv(Odv last)
        {
            _dbHelper.RemoveLastOdv(last);
        }

        public void RemoveLastTrips(FavouriteConnection connection)
        {
            _dbHelper.RemoveLastTrip(connection);
        }

        public void SaveDatabase()
        {
            _dbHelper.SaveDatabase();
        }

        public void UpdateFakeLocation(EvletroPosition evletroPosition)
        {
            _dbHelper.InsertOrUpdateFakeLocation(evletroPosition);
        }

        /// <summary>
        /// Helper exceptions are logged at warning level and swallowed, so callers never see a
        /// failed insert. The parking variant below behaves the same way.
        /// </summary>
        public void UpdateFavouriteDisruptionLine(Line line)
        {
            try
            {
                _dbHelper.InsertOrUpdateFavouriteDisruptionLine(line);
            }
            catch (Exception ex)
            {
                EvletroLogger.w(ex);
            }
        }

        public void UpdateFavouriteParkingObjs(Odv odv)
        {
            try
            {
                _dbHelper.InsertOrUpdateFavouriteParkingObject(odv);
            }
            catch (Exception ex)
            {
                EvletroLogger.w(ex);
            }
        }

        /// <summary>
        /// The try wraps the whole loop, so the first failing line stops the rest of the list from
        /// being written. A null list also ends up in the catch and is only logged.
        /// </summary>
        public void UpdateFavouriteDisruptionLines(List<FavouriteLine> favouriteLines)
        {
            try
            {
                foreach (FavouriteLine favouriteLine in favouriteLines)
                    _dbHelper.InsertOrUpdateFavouriteDisruptionLine(favouriteLine);
            }
            catch (Exception ex)
            {
                EvletroLogger.w(ex);
            }
        }

        public void UpdateFavouriteLine(FavouriteLine line, string label)
        {
            _dbHelper.InsertOrUpdateFavouriteLine(line, label);
        }

        public void UpdateFavouriteOdv(FavouriteOdv fav, string label)
        {
            _dbHelper.InsertOrUpdateFavouriteOdv(fav, label);
        }

        /// <summary>
        /// The helper returns -1 to signal failure. In that case false is returned and no shortcut
        /// update is sent; any other value counts as success.
        /// </summary>
        public bool UpdateFavouriteOdvPersonalArea(Odv odv, string label, FavouriteOdv oldOdv)
        {
            if (_dbHelper.InsertOrUpdateFavouriteOdvPersonalArea(odv, label, oldOdv) == -1)
                return false;

            // Update the shortcuts
            Xamarin.Forms.MessagingCenter.Send<object>(this, "UpdateShortcuts");

            return true;
        }

        public void UpdateFavouriteOdvsPersonalArea(List<FavouriteOdv> favs)
        {
            _dbHelper.ReplaceFavouriteOdvsPersonalArea(favs);
            // Update the shortcuts
            Xamarin.Forms.MessagingCenter.Send<object>(this, "UpdateShortcuts");
        }

        /// <summary>
        /// Here -2 is the failure value the helper returns; any other result, including -1, is
        /// reported as success. The default index of -1 is passed through unchanged.
        /// </summary>
        public bool UpdateDraggableFavouriteOdv(FavouriteOdv odv, string label, int index = -1)
        {
            if (_dbHelper.InsertOrUpdateDraggableFavouriteOdv(odv, label, index) == -2)
                return false;

            return true;
        }

        public void UpdateDraggableFavouriteOdvs(List<FavouriteOdv> favs)
        {
            _dbHelper.ReplaceDraggableFavouriteOdvs(favs);
        }

        /// <summary>
        /// Replaces existing Favorite ODVs with the given list of Favouriteodvs
        /// </summary>
        /// <param name="favs">List of Favourite ODVs</param>
        public void UpdateFavouriteOdvs(List<FavouriteOdv> favs)
        {
            _dbHelper.ReplaceFavouriteOdvs(favs);
        }

        public void UpdateFavouriteTrip(Odv origin, Odv destination, string label)
        {
            _dbHelper.InsertOrUpdateFavouriteTrip(origin, destination, label);
        }

        public void UpdateFavouriteTrip(Odv origin, Odv destination, List<ViaPoint> vias, string label)
        {
            _dbHelper.InsertOrUpdateFavouriteTrip(origin, destination, vias, label);
        }

        public void UpdateFavouriteTrips(List<FavouriteConnection> favs)
        {
            _dbHelper.ReplaceFavouriteTrips(favs);
        }

        public void UpdateHistoricModeSharingRentals(List<SharingRental> rentals)
        {
            _dbHelper.UpdateHistoricModeSharingRentals(rentals);
        }

        public void UpdateLastTrips(List<FavouriteConnection> lastTrips)
        {
            _dbHelper.ReplaceLastTrips(lastTrips);
        }

        public void UpdateLastLines(List<FavouriteLine> lastLines)
        {
            try
            {
                _dbHelper.ReplaceLastLines(lastLines);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
        }

        /// <summary>
        /// Insert and trim are in separate try blocks, so trimming to MAX_LAST_LINES still runs
        /// when the insert throws. Both failures are logged at error level and not rethrown.
        /// </summary>
        public void UpdateLastLine(FavouriteLine line)
        {
            try
            {
                _dbHelper.InsertOrUpdateLastLine(line);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }

            try
            {
                _dbHelper.RemoveExcessiveLastLines(MAX_LAST_LINES);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
        }

        /// <summary>
        /// Skips ODVs whose display name, as produced by the app's naming customizer, is empty or
        /// equals the localized "UnknownPoint" text. Such placeholders therefore never enter the
        /// recents list.
        /// </summary>
        public void UpdateLastOdv(Odv odv)
        {
            if (String.IsNullOrEmpty(AppConfig.Instance.OdvNamingCustomizer.GetNameText(odv)) ||
                (AppConfig.Instance.OdvNamingCustomizer.GetNameText(odv).Equals(I18n.I18n.Get("UnknownPoint", null))))
            {
                //ODV unknown
                return;
            }
            // As in UpdateLastLine, insert and trim each catch their own exceptions, so one
            // failing does not prevent the other.
            try
            {
                _dbHelper.InsertOrUpdateLastOdv(odv);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }

            try
            {
                _dbHelper.RemoveExcessiveLastOdvs(MAX_LAST_ODVS);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(ex);
            }
        }

        /// <summary>
        /// Passes the list to ReplaceLastOdvs as is, with no name filter and no trimming to
        /// MAX_LAST_ODVS.
        /// </summary>
        public void UpdateLastOdvs(List<FavouriteOdv> lastOdvs)
        {
            _dbHelper.ReplaceLastOdvs(lastOdvs);
        }

        /// <summary>
        /// A null origin falls back to a copy of the current position; without one nothing is
        /// saved, as in the UpdateLastSelected* methods. After insertion the history is trimmed
        /// to MAX_LAST_TRIPS.
        /// </summary>
        public void UpdateLastTrip(Odv origin, Odv destination)
        {
            Odv originTemp = origin;
            Odv currentPosTemp = null;
            if (originTemp == null)
            {
                // If CurrentOdv is also null, the null-conditional yields null and the next check
                // returns without saving anything.
                originTemp = Com.Evletro.Common.Util.GlobalDataManager.Instance.CurrentOdv?.Copy();
            }

            if (originTemp == null)
            {
                return;
            }

            //save the trip with the current position as a general current location pseudo point without coordinates
            if ("current_position".Equals(originTemp.Type))
            {
                // The -1 coordinates are written into a Copy() result, not into originTemp itself.
                // Example: with a null origin and a CurrentOdv of Type "current_position", the
                // stored origin has CoordX = CoordY = -1.
                currentPosTemp = originTemp.Copy();
                currentPosTemp.CoordX = -1;
                currentPosTemp.CoordY = -1;
            }

            if (currentPosTemp != null)
            {
                _dbHelper.InsertOrUpdateLastTrip(currentPosTemp, destination);
            }
            else
            {
                _dbHelper.InsertOrUpdateLastTrip(originTemp, destination);
            }
            // Runs after either branch. Unlike UpdateLastLine, neither the insert nor the trim is
            // wrapped in try, so helper exceptions reach the caller.
            _dbHelper.RemoveExcessiveLastTrips(MAX_LAST_TRIPS);
        }

        /// <summary>
        /// Uses the same null fallback and current-position handling as UpdateLastTrip, but stores
        /// a single destination and does no trimming. The departure-point and origin methods below
        /// work the same way.
        /// </summary>
        public void UpdateLastSelectedTripDestination(Odv odv)
        {
            Odv odvTemp = odv;
            Odv currentPosTemp = null;

            if (odvTemp == null)
            {
                odvTemp = Com.Evletro.Common.Util.GlobalDataManager.Instance.CurrentOdv?.Copy();
            }

            if (odvTemp == null)
            {
                return;
            }

            //save the trip with the current position as a general current location pseudo point without coordinates
            if ("current_position".Equals(odvTemp.Type))
            {
                // A current-position ODV is stored with coordinates -1/-1, so the saved entry is
                // not tied to the place where it was recorded.
                currentPosTemp = odvTemp.Copy();
                currentPosTemp.CoordX = -1;
                currentPosTemp.CoordY = -1;
            }

            if (currentPosTemp != null)
            {
                _dbHelper.InsertOrUpdateLastSelectedTripDestination(currentPosTemp);
            }
            else
            {
                _dbHelper.InsertOrUpdateLastSelectedTripDestination(odvTemp);
            }
        }

        /// <summary>
        /// Returns without writing when both the argument and CurrentOdv are null.
        /// </summary>
        public void UpdateLastSelectedDeparturePoint(Odv odv)
        {
            Odv odvTemp = odv;
            Odv currentPosTemp = null;

            if (odvTemp == null)
            {
                odvTemp = Com.Evletro.Common.Util.GlobalDataManager.Instance.CurrentOdv?.Copy();
            }

            if (odvTemp == null)
            {
                return;
            }

            //save the trip with the current position as a general current location pseudo point without coordinates
            if ("current_position".Equals(odvTemp.Type))
            {
                currentPosTemp = odvTemp.Copy();
                currentPosTemp.CoordX = -1;
                currentPosTemp.CoordY = -1;
            }

            if (currentPosTemp != null)
            {
                _dbHelper.InsertOrUpdateLastSelectedDeparturePoint(currentPosTemp);
            }
            else
            {
                _dbHelper.InsertOrUpdateLastSelectedDeparturePoint(odvTemp);
            }
        }

        /// <summary>
        /// When no origin is given, the current ODV becomes the last-selected origin.
        /// </summary>
        public void UpdateLastSelectedTripOrigin(Odv odv)
        {
            Odv odvTemp = odv;
            Odv currentPosTemp = null;
            if (odvTemp == null)
            {
                odvTemp = Com.Evletro.Common.Util.GlobalDataManager.Instance.CurrentOdv?.Copy();
            }

            if (odvTemp == null)
            {
                return;
            }

            //save the trip with the current position as a general current location pseudo point without coordinates
            if ("current_position".Equals(odvTemp.Type))
            {
                currentPosTemp = odvTemp.Copy();
                currentPosTemp.CoordX = -1;
                currentPosTemp.CoordY = -1;
            }

            if (currentPosTemp != null)
            {
                _dbHelper.InsertOrUpdateLastSelectedTripOrigin(currentPosTemp);
            }
            else
            {
                _dbHelper.InsertOrUpdateLastSelectedTripOrigin(odvTemp);
            }
        }

        public SeasonTicket GetMainSeasonTicket()
        {
            return null;
        }

        /// <summary>
        /// The list goes straight to the helper, with no current-position rewriting and no null
        /// check.
        /// </summary>
        public void UpdateLastSelectedTripVias(List<ViaPoint> vias)
        {
            _dbHelper.InsertOrUpdateLastSelectedTripVias(vias);
        }

        /// <summary>
        /// Same as the two-argument overload, except that vias are passed to the helper as well.
        /// The result is trimmed to MAX_LAST_TRIPS in the same way.
        /// </summary>
        public void UpdateLastTrip(Odv origin, Odv destination, List<ViaPoint> vias)
        {
            Odv originTemp = origin;
            Odv currentPosTemp = null;
            if (originTemp == null)
            {
                originTemp = Com.Evletro.Common.Util.GlobalDataManager.Instance.CurrentOdv?.Copy();
            }

            if (originTemp == null)
            {
                return;
            }

            //save the trip with the current position as a general current location pseudo point without coordinates
            if ("current_position".Equals(originTemp.Type))
            {
                currentPosTemp = originTemp.Copy();
                currentPosTemp.CoordX = -1;
                currentPosTemp.CoordY = -1;
            }

            if (currentPosTemp != null)
            {
                _dbHelper.InsertOrUpdateLastTrip(currentPosTemp, destination, vias);
            }
            else
            {
                _dbHelper.InsertOrUpdateLastTrip(originTemp, destination, vias);
            }
            _dbHelper.RemoveExcessiveLastTrips(MAX_LAST_TRIPS);
        }

        #endregion History

        #region Settings
        /// <summary>
        /// A null key is ignored. Writing "UseAnalytics" also switches analytics on or off right
        /// away: any value other than "0", including null, enables it. For example, "1" enables
        /// analytics and "0" disables it.
        /// </summary>
        public void AddAppSetting(string key, string value)
        {
            if (key != null)
            {
                _appSettings.AddSetting(key, value, true);

                if (key.Equals("UseAnalytics"))
                {
                    AnalyticsManager.Instance.SetAnalyticsActivationState(value != "0");
                }
            }
        }
        /// <summary>
        /// A null key is ignored; there are no side effects beyond the write.
        /// </summary>
        public void AddEfaSetting(string key, string value)
        {
            if (key != null)
            {
                _efaSettings.AddSetting(key, value, true);
            }
        }

        /// <summary>
        /// The return type is object, although the value comes from the string-based container. The
        /// encryption methods cast the result back with (string).
        /// </summary>
        public object GetAppSetting(string key, string defaultValue = null)
        {
            return _appSettings.GetSetting(key, defaultValue);
        }
        /// <summary>
        /// The default is turned into "True" or "False", so a missing key parses cleanly. A stored
        /// value that Boolean.Parse rejects, such as the "1" or "0" written for UseRealtime, throws
        /// FormatException.
        /// </summary>
        public bool GetBoolAppSettings(string key, bool defaultValue = false)
        {
            return Boolean.Parse(_appSettings.GetSetting(key, defaultValue.ToString()));
        }

        /// <summary>
        /// Stores "True" or "False" via bool.ToString, which GetBoolAppSettings reads back.
        /// </summary>
        public void SetBoolAppSettings(string key, bool value)
        {
            _appSettings.AddSetting(key, value.ToString(), true);
        }

        public string GetEfaSetting(string key, string defaultValue = null)
        {
            return _efaSettings.GetSetting(key, defaultValue);
        }

        /// <summary>
        /// When both containers hold the key, the efa value wins. The "" fallbacks are never used
        /// because HasSetting was checked first; defaultValue is returned only when neither
        /// container has the key.
        /// </summary>
        public string GetSetting(string key, string defaultValue = null)
        {
            if (_efaSettings.HasSetting(key))
            {
                return _efaSettings.GetSetting(key, "");
            }
            else if (_appSettings.HasSetting(key))
            {
                return _appSettings.GetSetting(key, "");
            }
            return defaultValue;
        }

        public void RemoveAppSetting(string key)
        {
            if (key != null && _appSettings.HasSetting(key))
            {
                _appSettings.RemoveSetting(key);
            }
        }

        public void RemoveEfaSetting(string key)
        {
            if (key != null && _efaSettings.HasSetting(key))
            {
                _efaSettings.RemoveSetting(key);
            }
        }

        /// <summary>
        /// Removes the key from both containers. Each removal is guarded, so a key present in only
        /// one of them is fine.
        /// </summary>
        internal void RemoveSetting(string key)
        {
            if (key != null)
            {
                RemoveAppSetting(key);
                RemoveEfaSetting(key);
            }
        }

        public bool HasAppSetting(string key)
        {
            return key != null && _appSettings.HasSetting(key);
        }

        public bool HasEfaSetting(string key)
        {
            return key != null && _efaSettings.HasSetting(key);
        }

        /// <summary>
        /// True if either container holds the key; a null key gives false without touching either
        /// container.
        /// </summary>
        public bool HasSetting(string key)
        {
            if (key != null)
            {
                if (HasAppSetting(key))
                {
                    return true;
                }
                else if (HasEfaSetting(key))
                {
                    return true;
                }
            }
            return false;
        }

        public string[] GetAppSettingKeys()
        {
            return _appSettings.GetSettingKeys();
        }

        /// <summary>
        /// Collects every efa-typed key reachable from AppConfig.Settings, then adds one "exclMOT_"
        /// key per combined MOT. For example, CombinedMots ["5","6"] adds "exclMOT_5" and
        /// "exclMOT_6". Distinct removes duplicates, such as a MOT listed under two settings.
        /// </summary>
        public List<string> GetEfaSettingKeys()
        {
            List<string> settings = new List<string>();
            foreach (ISettingsGroup iSettingsGroup in AppConfig.Instance.Settings)
            {
                foreach (ISettingsType iSettingsType in iSettingsGroup.GetSubsettings())
                {
                    settings.AddRange(GetRecursiveEfaSettingKeys(iSettingsType));
                }
            }
            settings.AddRange(AppConfig.Instance.MotSettings.SelectMany(motSetting => motSetting.CombinedMots.Select(arg => "exclMOT_" + arg)));
            return settings.Distinct().ToList();
        }
        /// <summary>
        /// Adds the entry's own key when its Type is the efa key. Children in DependentSettingsList
        /// are followed only if they are efa-typed themselves. Children of a SettingsPickerPlus are
        /// followed whatever their type, and each adds itself only if it is efa-typed. The type
        /// check is exact, so subclasses of SettingsPickerPlus are not treated as pickers.
        /// </summary>
        private List<string> GetRecursiveEfaSettingKeys(ISettingsType entry)
        {
            List<string> ret = new List<string>();
            if (entry.Type.Equals(Com.Evletro.Common.Util.Keys.Efa))
            {
                ret.Add(entry.Key);
            }
            if (entry.DependentSettingsList != null)
            {
                foreach (ISettingsType iSettingsType in entry.DependentSettingsList)
                {
                    if (iSettingsType.Type.Equals(Com.Evletro.Common.Util.Keys.Efa))
                    {
                        ret.AddRange(GetRecursiveEfaSettingKeys(iSettingsType));
                    }
                }
            }
            if(entry.GetType().Equals(typeof(SettingsPickerPlus)))
            {
                foreach(List<ISettingsType> dependentSettingsList in ((SettingsPickerPlus)entry).DependentSettings.Values)
                {
                    foreach(ISettingsType iSettingsType in dependentSettingsList)
                    {
                        ret.AddRange(GetRecursiveEfaSettingKeys(iSettingsType));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Null or empty input stores nothing and leaves the timestamp alone. Otherwise the current
        /// time is saved under timeStampKey, and the SHA-256 of that stored text (32 bytes, so
        /// AES-256) becomes the key for AES in ECB mode with PKCS7 padding. The Base64 ciphertext
        /// is saved under key. The timestamp is rewritten on every call, so two values sharing one
        /// timeStampKey would leave the earlier one undecryptable.
        /// </summary>
        public void AddEncryptedAppSetting(string key, string timeStampKey, string stringToEncrypt)
        {
            try
            {
                if (stringToEncrypt != null && stringToEncrypt.Length > 0)
                {

                    AddAppSetting(timeStampKey, Convert.ToString(DateTimeHelper.Now()));

                    using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                    {
                        var sha256 = SHA256.Create();
                        // The key is derived from the timestamp read back from storage rather than
                        // from the local value. This way it comes from the same string
                        // GetDecryptedAppSetting will read.
                        aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes((string)GetAppSetting(timeStampKey)));
                        aes.Mode = CipherMode.ECB;
                        aes.Padding = PaddingMode.PKCS7;
                        // In ECB mode the IV passed here plays no part in the output, so nothing
                        // besides the timestamp is needed to decrypt.
                        ICryptoTransform encrypt = aes.CreateEncryptor(aes.Key, aes.IV);

                        using (MemoryStream ms = new MemoryStream())
                        {
                            using (CryptoStream cs = new CryptoStream(ms, encrypt, CryptoStreamMode.Write))
                            {
                                // Disposing the StreamWriter closes the CryptoStream, which writes
                                // the final padded block into ms. That is why the Base64
                                // conversion comes after this using block; ToArray still works on
                                // the closed MemoryStream.
                                using (StreamWriter sw = new StreamWriter(cs))
                                {
                                    sw.Write(stringToEncrypt);
                                }

                                AddAppSetting(key, Convert.ToBase64String(ms.ToArray()));
                            }
                        }
                    }
                }

            }
            catch (Exception)
            {
                // Every failure, including a failed settings write, is logged at debug level with
                // only the key name, and the method returns normally.
                EvletroLogger.d("ProfileManager - encryption error with key: " + key);
            }
        }

        /// <summary>
        /// Rebuilds the same AES key from the stored timestamp and reverses the Base64 and AES
        /// steps. A missing timestamp or value, malformed Base64, or a timestamp changed since
        /// encryption all throw inside the try. Each of these ends in an empty string rather than
        /// null.
        /// </summary>
        public string GetDecryptedAppSetting(string key, string timeStampKey)
        {
            try
            {
                using (AesCryptoServiceProvider aes = new AesCryptoServiceProvider())
                {
                    var sha256 = SHA256.Create();
                    aes.Key = sha256.ComputeHash(Encoding.UTF8.GetBytes((string)GetAppSetting(timeStampKey)));
                    aes.Mode = CipherMode.ECB;
                    aes.Padding = PaddingMode.PKCS7;

                    ICryptoTransform decrypt = aes.CreateDecryptor(aes.Key, aes.IV);

                    using (MemoryStream ms = new MemoryStream(Convert.FromBase64String((string)GetAppSetting(key))))
                    {

                        using (CryptoStream cs = new CryptoStream(ms, decrypt, CryptoStreamMode.Read))
                        {
                            using (StreamReader sr = new StreamReader(cs))
                            {
                                return sr.ReadToEnd();
                            }
                        }
                    }

                }

            }
            catch (Exception)
            {
                EvletroLogger.d("ProfileManager - decryption error with key: " + key);
            }

            return "";
        }

        /// <summary>
        /// Adds only keys the caller has not set, so existing entries are never overwritten. MOT
        /// exclusion flags are copied only when the efa container holds a value for them. A null
        /// dictionary throws.
        /// </summary>
        public void AddDepartureParameter(Dictionary<string, List<string>> param)
        {
            if (!param.ContainsKey("itOptionsActive"))
            {
                param.Add("itOptionsActive", new List<string> { "1" });
            }
            if (!param.ContainsKey("ptOptionsActive"))
            {
                param.Add("ptOptionsActive", new List<string> { "1" });
            }
            if (!param.ContainsKey("imparedOptionsActive"))
            {
                param.Add("imparedOptionsActive", new List<string> { "1" });
            }
            if (!param.ContainsKey("excludedMeans"))
            {
                param.Add("excludedMeans", new List<string> { "checkbox" });
            }
            // The means of transport switched off in the settings.
            foreach (string key in AppConfig.Instance.MotSettings.SelectMany(motSetting => motSetting.CombinedMots.Select(mot => "exclMOT_" + mot)))
            {
                string value = _efaSettings.GetSetting(key, null);
                if (!param.ContainsKey(key) && value != null)
                {
                    param.Add(key, new List<string> { value });
                }
            }
        }


        /// <summary>
        /// Unlike AddDepartureParameter, the three option flags are always forced to "1",
        /// overwriting caller values. Depending on the config, either "excludedMeans" or
        /// "includedMeans" is set to "checkbox". Stored efa settings are then added only where the
        /// caller gave no key. excludedKeys is not read in this body.
        /// </summary>
        public void AddTripParameter(Dictionary<string, List<string>> param, string[] excludedKeys = null)
        {
            SaveAndOverwriteValue(param, "itOptionsActive", "1");
            SaveAndOverwriteValue(param, "ptOptionsActive", "1");
            SaveAndOverwriteValue(param, "imparedOptionsActive", "1");
            if (AppConfig.Instance.Settings_UseExcludedMeans)
            {
                SaveAndOverwriteValue(param, "excludedMeans", "checkbox");
            }
            else
            {
                SaveAndOverwriteValue(param, "includedMeans", "checkbox");
            }

            //check all setting keys
            foreach (string key in GetEfaSettingKeys())
            {
                string value = _efaSettings.GetSetting(key, null);
                if (key.Equals("maxTimeCarSharing") || key.Equals("maxTimeBikeSharing"))
                {
                    // Stored sharing times keep only their first space-separated token. For
                    // example, "30 min" is sent as "30".
                    value = value.Split(' ')[0];
                }
                if (!param.ContainsKey(key) && value != null)
                {
                    // The key was just checked to be absent, so this call only ever adds an entry.
                    param.AddOrReplace(key, new List<string> { value });
                }
            }

            //check line restriction
            if (HasEfaSetting("lineRestriction"))
            {
                param.AddOrReplace("lineRestriction", new List<string> { GetEfaSetting("lineRestriction") });
            }
        }

        /// <summary>
        /// Returns MOT numbers whose state differs from the default. In excluded-means mode these
        /// are MOTs whose stored exclusion flag disagrees with IsMOTExcludedByDefault. Otherwise
        /// they are the handled MOTs not stored as included. MotTypes that are not integers are
        /// skipped in the first mode.
        /// </summary>
        public List<int> GetChangedMOTSettings()
        {
            var motSettings = new List<int>();
            // This enumerator is only advanced in the included-means branch.
            var aEnumerator = _efaSettings.GetSettingKeys().GetEnumerator();

            if (AppConfig.Instance.Settings_UseExcludedMeans)
            {
                foreach (MotSetting element in AppConfig.Instance.MotSettings)
                {
                    int outValue = -1;
                    if (Int32.TryParse(element.MotType, out outValue))
                    {
                        var motKey = "exclMOT_" + outValue;
                        // A stored "1" (or "True") excludes the means of transport.
                        var currentValue = _efaSettings.GetSetting(motKey, null);
                        // A missing value counts as not excluded. For example, if MOT 4 is not
                        // excluded by default and exclMOT_4 holds "1", then 4 is returned.
                        bool excluded = "1".Equals(currentValue) || "True".Equals(currentValue, StringComparison.OrdinalIgnoreCase);

                        if (excluded != AppConfig.Instance.IsMOTExcludedByDefault(outValue))
                        {
                            motSettings.Add(outValue);
                        }
                    }
                }
            }
            else if (AppConfig.Instance.Settings_HandledMotTypes != null)
            {
                // Starts from every handled MOT and removes those whose inclMOT_n flag is "1".
                // What remains is the handled MOTs that are currently not included.
                var defaultList = new List<int>(AppConfig.Instance.Settings_HandledMotTypes);
                while (aEnumerator.MoveNext())
                {
                    var key = aEnumerator.Current as string;
                    var value = _efaSettings.GetSetting(key, "0");

                    if (key.StartsWith("inclMOT_") && value.Equals("1"))
                    {
                        // Int32.Parse throws on a key such as "inclMOT_x" whose suffix is not a
                        // number. Removing a number that is not in the handled list changes
                        // nothing.
                        defaultList.Remove(Int32.Parse(key.Replace("inclMOT_", "")));
                    }
                }

                motSettings.AddRange(defaultList);
            }
            return motSettings;
        }

        /// <summary>
        /// A null whitelist allows every setting; otherwise the name must appear in the list.
        /// </summary>
        private bool DoesWhiteListContainSetting(string setting, List<string> settingsWhiteList)
        {
            if (settingsWhiteList == null)
            {
                return true;
            }
            return settingsWhiteList.Contains(setting);
        }

        /// <summary>
        /// Builds localized, human-readable texts for settings that differ from their defaults: MOT
        /// changes first, then line restriction, then each configured setting. Passing
        /// ignoreEfaSettings = true skips the MOT part and is also handed down to each setting's
        /// own change check.
        /// </summary>
        public List<string> GetChangedSettingsAsList(bool ignoreEfaSettings = false)
        {
            List<string> settingsList = new List<string>();

            if (!ignoreEfaSettings)
            {
                if (AppConfig.Instance.Settings_UseExcludedMeans)
                {
                    var changedMotSettings = GetChangedMOTSettings();
                    // The line restriction text is added only when MOT 0 is not among the changed
                    // MOTs and the stored restriction differs from the configured default.
                    if (!changedMotSettings.Contains(0))
                    {
                        if (HasEfaSetting("lineRestriction") && !AppConfig.Instance.Settings_DefaultLineRestriction.ToString().Equals(GetEfaSetting("lineRestriction")))
                        {
                            settingsList.Add(I18n.I18n.Get("Settings_lineRestriction_" + GetEfaSetting("lineRestriction"), null));
                        }
                    }
                    foreach (int outValue in changedMotSettings)
                    {
                        var motKey = "exclMOT_" + outValue;
                        // Every MOT in this list already differs from its default. Comparing
                        // against defaultValue picks the matching text: "With" when a MOT excluded
                        // by default is now allowed, and "Without" when a default MOT is now
                        // excluded.
                        var defaultValue = AppConfig.Instance.IsMOTExcludedByDefault(outValue) ? "True" : "False";

                        var currentValue = GetEfaSetting(motKey);
                        if (currentValue == null)
                        {
                            currentValue = "False";
                        }

                        // A missing value was turned into "False" above. For example, MOT 5
                        // excluded by default with no stored flag produces "With" plus the
                        // localized name of MOT 5.
                        if ("0".Equals(currentValue) || "False".Equals(currentValue, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!defaultValue.Equals("False"))
                            {
                                settingsList.Add(I18n.I18n.Get("With_LowerCase", null) + " " + I18n.I18n.Get("Settings_exclMOT_" + motKey.Split('_')[1], null));
                            }
                            continue;
                        }

                        if ("1".Equals(currentValue) || "True".Equals(currentValue, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!defaultValue.Equals("True"))
                            {
                                settingsList.Add(I18n.I18n.Get("Without_LowerCase", null) + " " + I18n.I18n.Get("Settings_exclMOT_" + motKey.Split('_')[1], null));
                            }
                        }
                    }
                }
                else
                {
                    // In included-means mode, each handled MOT that is not included is named
                    // without a "With" or "Without" prefix.
                    foreach (int outValue in GetChangedMOTSettings())
                    {
                        settingsList.Add(I18n.I18n.Get("Settings_exclMOT_" + outValue, null));
                    }
                }
            }

            if (AppConfig.Instance.Settings != null)
            {
                foreach (ISettingsGroup iSettingsGroup in AppConfig.Instance.Settings)
                {
                    foreach (ISettingsType iSettingsType in iSettingsGroup.GetSubsettings())
                    {
                        // Types are compared exactly, so only these three concrete classes take
                        // the special branches. Any other setting type uses its own
                        // GetChangedSettingAsStringList.
                        if (iSettingsType.GetType().Equals(typeof(SettingsSwitchPlus)))
                        {
                            List<string> switchSetting = ((SettingsSwitchPlus)iSettingsType).GetChangedSettingAsStringList(ignoreEfaSettings, AppConfig.Instance.AppSettingsWhiteList);
                            if (switchSetting != null && switchSetting.Count != 0)
                            {
                                if (!ignoreEfaSettings)
                                {
                                    settingsList.AddRange(switchSetting);
                                }
                                else if (ignoreEfaSettings)
                                {
                                    // With ignoreEfaSettings, the switch texts are added once for
                                    // each group in the whole configuration titled
                                    // "SettingsGroup_Realtime". The check is not limited to the
                                    // group being visited.
                                    foreach (ISettingsGroup settingsGroup in AppConfig.Instance.Settings)
                                    {
                                        if (((SettingsGroup)settingsGroup).Title.Equals("SettingsGroup_Realtime"))
                                        {
                                            settingsList.AddRange(switchSetting);
                                        }
                                    }
                                }
                            }
                        }
                        else if (iSettingsType.GetType().Equals(typeof(SettingsPickerPlus)))
                        {
                            List<string> pickerSetting = ((SettingsPickerPlus)iSettingsType).GetChangedSettingAsStringList(ignoreEfaSettings, AppConfig.Instance.AppSettingsWhiteList);
                            if (pickerSetting != null && pickerSetting.Count != 0)
                            {
                                settingsList.AddRange(pickerSetting);
                            }
                        }
                        else if (iSettingsType.GetType().Equals(typeof(SettingsClickableLabel)))
                        {
                            List<string> clickableLabelSetting = ((SettingsClickableLabel)iSettingsType).GetChangedSettingAsStringList(ignoreEfaSettings, AppConfig.Instance.AppSettingsWhiteList);
                            if (clickableLabelSetting != null && clickableLabelSetting.Count != 0)
                            {
                                if (!ignoreEfaSettings)
                                {
                                    settingsList.AddRange(clickableLabelSetting);
                                }
                                else if (ignoreEfaSettings)
                                {
                                    foreach (ISettingsGroup settingsGroup in AppConfig.Instance.Settings)
                                    {
                                        if (((SettingsGroup)settingsGroup).Title.Equals("SettingsGroup_Realtime"))
                                        {
                                            settingsList.AddRange(clickableLabelSetting);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            List<string> changedSetting = iSettingsType.GetChangedSettingAsStringList(ignoreEfaSettings, AppConfig.Instance.AppSettingsWhiteList);
                            if (changedSetting != null)
                            {
                                settingsList.AddRange(changedSetting);
                            }
                        }
                    }
                }
            }
            return settingsList;
        }

        /// <summary>
        /// True when input appears in some MotSetting's CombinedMots but is not that setting's own
        /// MotType, meaning it is merged into another MOT. For example, with MotType "5" and
        /// CombinedMots ["5","6"], "6" gives true and "5" gives false.
        /// </summary>
        public bool CheckForMotMerge(string input)
        {
            foreach(MotSetting ms in AppConfig.Instance.MotSettings)
            {
                if(ms.CombinedMots != null && ms.CombinedMots.Contains(input) && !ms.MotType.Equals(input))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Seeds defaults from AppConfig into both containers. Most keys are written only when
        /// absent, so user choices made earlier survive a restart. Some steps below write or remove
        /// values unconditionally.
        /// </summary>
        public virtual void InitDefaultSettings()
        {
            if (!AppConfig.Instance.Settings_UseExcludedMeans && AppConfig.Instance.Settings_HandledMotTypes != null)
            {
                // The included-MOT flags are written only once per installation. The
                // "includedMeansInitialized" marker in app settings prevents this step from
                // running again.
                if (!_appSettings.HasSetting("includedMeansInitialized"))
                {
                    foreach (int mot in AppConfig.Instance.Settings_HandledMotTypes)
                    {
                        _efaSettings.AddSetting("inclMOT_" + mot, "1", false);
                    }
                    _appSettings.AddSetting("includedMeansInitialized", "true", false);
                }

            }

            // For each MotSetting whose DefaultValue is false, an exclMOT_ flag of "1" is written
            // for every combined MOT on each call, with no HasSetting check and with the third
            // argument false.
            foreach (MotSetting ms in AppConfig.Instance.MotSettings)
            {
                if (!ms.DefaultValue)
                {
                    foreach (string s in ms.CombinedMots)
                    {
                        _efaSettings.AddSetting("exclMOT_" + s, "1", false);
                    }
                }
            }

            if (!_efaSettings.HasSetting("useProxFootSearch"))
            {
                _efaSettings.AddSetting("useProxFootSearch", AppConfig.Instance.Settings_DefaultUseProxFootSearch ? "1" : "0", true);
            }
            // A configured default of -1 means there is no line restriction. In that case any
            // stored restriction is removed on every call, even one the user chose.
            if (!_efaSettings.HasSetting("lineRestriction") && AppConfig.Instance.Settings_DefaultLineRestriction != -1)
            {
                _efaSettings.AddSetting("lineRestriction", Convert.ToString(AppConfig.Instance.Settings_DefaultLineRestriction), true);
            }
            else if (AppConfig.Instance.Settings_DefaultLineRestriction == -1)
            {
                _efaSettings.RemoveSetting("lineRestriction");
            }

            if (!_efaSettings.HasSetting("trITMOTvalue100"))
            {
                _efaSettings.AddSetting("trITMOTvalue100", Convert.ToString(AppConfig.Instance.Settings_DefaultMaxWalkTime), true);
            }

            if (!_efaSettings.HasSetting("routeType"))
            {
                _efaSettings.AddSetting("routeType", Convert.ToString(AppConfig.Instance.Settings_DefaultRouteType), true);
            }

            if (!_efaSettings.HasSetting("changeSpeed"))
            {
                _efaSettings.AddSetting("changeSpeed", Convert.ToString(AppConfig.Instance.Settings_DefaultWalkingSpeed), true);
            }

            if (!_efaSettings.HasSetting("maxTimeBikeSharing"))
            {
                _efaSettings.AddSetting("maxTimeBikeSharing", Convert.ToString(AppConfig.Instance.Settings_DefaultMaxModeSharerTime), true);
            }

            if (!_efaSettings.HasSetting("maxTimeCarSharing"))
            {
                _efaSettings.AddSetting("maxTimeCarSharing", Convert.ToString(AppConfig.Instance.Settings_DefaultMaxModeSharerTime), true);
            }

            // Accessibility flags stored as "0" are removed, so these keys are either absent or
            // carry a value other than "0".
            if (_efaSettings.HasSetting("wheelchair") && "0".Equals(_efaSettings.GetSetting("wheelchair", "0")))
            {
                _efaSettings.RemoveSetting("wheelchair");
            }
            if (_efaSettings.HasSetting("noElevators") && "0".Equals(_efaSettings.GetSetting("noElevators", "0")))
            {
                _efaSettings.RemoveSetting("noElevators");
            }
            if (_efaSettings.HasSetting("noEscalators") && "0".Equals(_efaSettings.GetSetting("noEscalators", "0")))
            {
                _efaSettings.RemoveSetting("noEscalators");
            }
            if (_efaSettings.HasSetting("noSolidStairs") && "0".Equals(_efaSettings.GetSetting("noSolidStairs", "0")))
            {
                _efaSettings.RemoveSetting("noSolidStairs");
            }

            if (!_efaSettings.HasSetting("realDesc"))
            {
                // realDesc uses "2" for on and "0" for off, unlike the "1"/"0" pairs used
                // elsewhere.
                _efaSettings.AddSetting("realDesc", AppConfig.Instance.Settings_DefaultUseRealDesc ? "2" : "0", true);
            }
            if (!_appSettings.HasSetting("UseRealtime"))
            {
                _appSettings.AddSetting("UseRealtime", AppConfig.Instance.Settings_DefaultUseRealtime ? "1" : "0", true);
            }

            if (!_appSettings.HasSetting("installid"))
            {
                // The install id is a new GUID generated only when none is stored, so it stays the
                // same for the life of the app data.
                _appSettings.AddSetting("installid", Guid.NewGuid().ToString(), false);
            }

            if (!_appSettings.HasSetting("locationConsent"))
            {
                _appSettings.AddSetting("locationConsent", "1", false);
            }


            // default settings
            foreach (ISettingsGroup currentSettingsGroup in AppConfig.Instance.Settings)
            {
                foreach (ISettingsType currentSettingType in currentSettingsGroup.GetSubsettings())
                {
                    InitRecursiveDefaultSettings(currentSettingType);
                }
            }

            // default settings for "Special Needs"
            foreach (ISettingsGroup settings in AppConfig.Instance.Navigation_Settings)
            {
                foreach (ISettingsType iSettingsType in settings.GetSubsettings())
                {
                    if (!AppConfig.Instance.Settings_DefaultValues_Blacklist.Contains(iSettingsType.Key))
                    {
                        var defaultValue = iSettingsType.DefaultValue;
                        if (defaultValue != null)
                        {
                            if (iSettingsType.Type.Equals("efa"))
                            {
                                _efaSettings.AddSetting(iSettingsType.Key, defaultValue, false);
                            }
                            else
                            {
                                _appSettings.AddSetting(iSettingsType.Key, defaultValue, false);
                            }
                        }
                    }
                }
            }

            //default settings for Map filter groups
            foreach (MapFilterGroup mapFilterGroup in AppConfig.Instance.Map_FilterList)
            {
                foreach (IMapFilter iMapFilter in mapFilterGroup.MapFilters)
                {
                    _appSettings.AddSetting(iMapFilter.Key, iMapFilter.DefaultValue, false);
                }
            }
        }

        /// <summary>
        /// A blacklisted key ends the recursion there, so its dependent settings get no defaults
        /// either. Unlike GetRecursiveEfaSettingKeys, dependents are followed whatever their type,
        /// and each one is stored in the container its own Type selects.
        /// </summary>
        private void InitRecursiveDefaultSettings(ISettingsType setting)
        {
            if (AppConfig.Instance.Settings_DefaultValues_Blacklist.Contains(setting.Key))
            {
                return;
            }

            var defaultValue = setting.DefaultValue;
            if (defaultValue != null)
            {
                if (setting.Type.Equals("efa"))
                {
                    _efaSettings.AddSetting(setting.Key, defaultValue, false);
                }
                else
                {
                    _appSettings.AddSetting(setting.Key, defaultValue, false);
                }
            }

            if (setting.DependentSettingsList != null)
            {
                foreach (ISettingsType el in setting.DependentSettingsList)
                {
                    InitRecursiveDefaultSettings(el);
                }
            }

            if (setting.GetType().Equals(typeof(SettingsPickerPlus)))
            {
                foreach (List<ISettingsType> dependentSettingsList in ((SettingsPickerPlus)setting).DependentSettings.Values)
                {
                    foreach (ISettingsType iSettingsType in dependentSettingsList)
                    {
                        InitRecursiveDefaultSettings(iSettingsType);
                    }
                }
            }
        }

        /// <summary>
        /// In excluded-means mode a MOT is allowed unless exclMOT_n equals "1", so a missing flag
        /// means allowed. In included-means mode it is allowed only when inclMOT_n equals "1", so a
        /// missing flag means not allowed.
        /// </summary>
        public bool IsMOTAllowed(int mot)
        {
            if (AppConfig.Instance.Settings_UseExcludedMeans)
            {
                var motKey = "exclMOT_" + mot;
                return _efaSettings.GetSetting(motKey, "0").Equals("1") ? false : true;
            }
            else
            {
                var motKey = "inclMOT_" + mot;
                return _efaSettings.GetSetting(motKey, "0").Equals("1") ? true : false;
            }
        }

        /// <summary>
        /// Falls back to "Efa1" when no active system is stored globally. A stored value that is
        /// not a string becomes null through the as-cast.
        /// </summary>
        public string GetActiveEfaKey()
        {
            string systemKey = "Efa1";
            if (GlobalDataManager.Instance.HasGlobalValue("Efa_ActiveSystem_Key"))
            {
                systemKey = GlobalDataManager.Instance.GetGlobalValue("Efa_ActiveSystem_Key") as string;
            }

            return systemKey;
        }

        /// <summary>
        /// Looks up the config in AppConfig.EfaConfigs under the key that GetActiveEfaKey currently
        /// returns.
        /// </summary>
        public AppConfig.EfaConfig GetActiveEfa()
        {
            var activeEfaKey = GetActiveEfaKey();
            return AppConfig.Instance.EfaConfigs[activeEfaKey];
        }

        /// <summary>
        /// Deletes the whole "lastresults" folder. Failures are logged and swallowed.
        /// </summary>
        public void ClearLastTripResults()
        {
            try
            {
                DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).DeleteFolder("lastresults", true);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(LOG_TAG + "Delete last trip results failed!");
                EvletroLogger.e(ex);
            }
        }

        /// <summary>
        /// Files are named by the hash code of name plus ".xml", the same mapping HasLastTripResult
        /// and SaveLastTripResults use. Read failures give an empty string.
        /// </summary>
        public string GetLastTripResults(string name)
        {
            try
            {
                return DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).ReadTextFromFile("lastresults", name.GetHashCode() + ".xml", null);
            }
            catch (Exception ex)
            {
                EvletroLogger.e(LOG_TAG + "Read content from XML file failed!");
                EvletroLogger.e(ex);
                return "";
            }
        }

        /// <summary>
        /// Any exception while checking is logged and reported as false.
        /// </summary>
        public bool HasLastTripResult(string name)
        {
            try
            {
                return DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).FileExists("lastresults", name.GetHashCode() + ".xml");
            }
            catch (Exception ex)
            {
                EvletroLogger.e(LOG_TAG + "Failed to check if file exists");
                EvletroLogger.e(ex);
                return false;
            }
        }

        /// <summary>
        /// The key is stored before polling and reloading lines, so anything those calls read from
        /// the global value already sees the new system.
        /// </summary>
        public void SetActiveEfaKey(string efaKey)
        {
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("Efa_ActiveSystem_Key", efaKey);
            AddInfoManager.Instance.PollAddInfoAndMobileCommunity();
            GlobalDataManager.Instance.LoadLines();
        }

        /// <summary>
        /// Overwrites by removing and then adding, so an existing key ends up with the new value.
        /// </summary>
        protected void SaveAndOverwriteValue(Dictionary<String, String> dict, String key, String value)
        {
            if (!dict.ContainsKey(key))
            {
                dict.Add(key, value);
            }
            else
            {
                dict.Remove(key);
                dict.Add(key, value);
            }
        }

        /// <summary>
        /// Remove is a no-op for a missing key, so the key always ends up holding a one-element
        /// list with the value. AddTripParameter uses this overload to force its option flags.
        /// </summary>
        protected void SaveAndOverwriteValue(Dictionary<String, List<string>> dict, String key, String value)
        {
            dict.Remove(key);
            dict.Add(key, new List<string> { value });
        }

        /// <summary>
        /// Creates the folder and the file before writing, each through a freshly fetched IFile
        /// instance. Unlike the read and delete methods, exceptions are not caught here and reach
        /// the caller.
        /// </summary>
        public void SaveLastTripResults(string name, string results)
        {
            EvletroLogger.v(LOG_TAG + "Last results name:" + name + " Hashcode:" + name.GetHashCode());
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFolders("lastresults");
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).CreateFile("lastresults", name.GetHashCode() + ".xml", true);
            DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance).WriteTextToFile("lastresults", name.GetHashCode() + ".xml", results);
        }
        #endregion Settings
    }
}
