/*
 * Reads saved places (odvs), connections and lines, stored one text file per entry under fixed
 * profile folders in internal storage, and turns them into FavouriteOdv, FavouriteConnection and
 * FavouriteLine objects. It also reads home, work and favourite-line data from a
 * shared-preferences file. Each file getter lists its folder with GetFilenamesSorted, reads each
 * file through _androidFile and parses it with a fresh AndroidHistoryParser. The Favourite
 * variants then copy the stored label and pin the entry. _androidFile and _rootPath are set once
 * in the constructor and shared by every file method. The Delete methods ask AndroidFile to delete
 * the folders, or clear the preference keys, that the getters read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Content;
using Com.Evletro.Common.Droid.Util.Storage;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Storage;
using Org.Json;
using Application = Android.App.Application;

namespace Com.Evletro.Common.Droid.Common.Util
{
    public class AndroidLegacyHistoryHelper : ILegacyHistory
    {
        /// <summary>
        /// Name of the shared-preferences file read by the personal-area and favourite-line getters
        /// and edited by DeleteLegacyPersonalAreaOdvs. It is always opened with mode 0, Android's
        /// private mode.
        /// </summary>
        const string CLIENT_STATE_PREFERENCES_NAME = "CompanionStatePreferences";

        /// <summary>
        /// Decides how a parsed entry is finished: Favourite copies a non-null stored label and
        /// sets IsPinned, while Last adds the entry exactly as parsed.
        /// </summary>
        public enum LegacyHistoryType
        {
            Last,
            Favourite
        };

        private string _rootPath;
        /// <summary>
        /// Bound to internal storage. File reads and folder deletes pass it paths relative to its
        /// root, while listing joins _rootPath with the same relative folder.
        /// </summary>
        private AndroidFile _androidFile;

        /// <summary>
        /// Preference key whose value is a JSON array holding one object per favourite line.
        /// </summary>
        const string FAVORITE_LINE_LIST_PREFERENCE_KEY = "FAVORITE_LINE_LIST_PREFERENCE_KEY";

        public AndroidLegacyHistoryHelper()
        {
            SetRootPath();
        }

        private void SetRootPath()
        {
            _androidFile = new AndroidFile
            {
                FileStorageType = FileStorageType.Internal
            };
            // Cached once. Every getter joins it with its relative folder to get the directory to
            // list.
            _rootPath = _androidFile.GetRootPath();
        }

        public List<FavouriteOdv> GetLegacyFavouriteOdvs()
        {

            return GetLegacyOdvs("profile/odv_favorites", LegacyHistoryType.Favourite);
        }

        public List<FavouriteOdv> GetLegacyLastOdvs()
        {
            return GetLegacyOdvs("profile/odv_history", LegacyHistoryType.Last);
        }

        /// <summary>
        /// Parses each listed file as one odv, so the result keeps the ordinal filename order. A
        /// missing or empty folder gives an empty list, never null. Both catches log and rethrow,
        /// so one unreadable or unparsable file ends the whole call with an exception and no
        /// partial list is returned. A parse failure passes through the inner catch and then the
        /// outer one.
        /// </summary>
        private List<FavouriteOdv> GetLegacyOdvs(string relativePath, LegacyHistoryType type)
        {
            string path = _rootPath + "/" + relativePath;

            List<FavouriteOdv> result = new List<FavouriteOdv>();

            List<string> files = GetFilenamesSorted(path);

            if (files != null && files.Count > 0)
            {
                foreach (var filename in files)
                {
                    try
                    {
                        string content = _androidFile.ReadTextFromFile(relativePath, filename, null);

                        try
                        {
                            AndroidHistoryParser parser = new AndroidHistoryParser();
                            parser.ParseString(content, AndroidHistoryParser.ParsingType.Odv);

                            FavouriteOdv odv = new FavouriteOdv(parser.CurrentOdv);

                            // Only favourites get a label and the pinned flag. A null stored label
                            // leaves Label as the FavouriteOdv constructor set it.
                            if (type.Equals(LegacyHistoryType.Favourite))
                            {
                                if (parser.CurrentOdvLabel != null)
                                {
                                    odv.Label = parser.CurrentOdvLabel;
                                }

                                odv.IsPinned = true;
                            }

                            result.Add(odv);
                        }
                        catch (Exception ex)
                        {
                            EvletroLogger.e("Error in legacy odv history parser: ", ex);
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        EvletroLogger.e("Error in OpenFileForRead for legacy odv history: ", ex);
                        throw ex;
                    }
                }
            }

            return result;
        }

        public List<FavouriteConnection> GetLegacyFavouriteConnections()
        {
            return GetLegacyConnections("profile/trip_favorites", LegacyHistoryType.Favourite);
        }

        public List<FavouriteConnection> GetLegacyLastConnections()
        {
            return GetLegacyConnections("profile/trip_history", LegacyHistoryType.Last);
        }

        /// <summary>
        /// Uses the same listing, ordering and failure rules as GetLegacyOdvs, but each file is
        /// parsed as a connection. The first two odvs go to the FavouriteConnection constructor,
        /// and any further ones become via points. A file whose odv list has fewer than two
        /// entries, or a null in either of the first two places, is skipped without error. The
        /// result can therefore be shorter than the number of files.
        /// </summary>
        private List<FavouriteConnection> GetLegacyConnections(string relativePath, LegacyHistoryType type)
        {
            String family = relativePath;

            string path = _rootPath + "/" + family;

            List<FavouriteConnection> result = new List<FavouriteConnection>();

            List<string> files = GetFilenamesSorted(path);

            if (files != null && files.Count > 0)
            {
                foreach (var filename in files)
                {
                    try
                    {
                        string content = _androidFile.ReadTextFromFile(family, filename, null);

                        try
                        {
                            AndroidHistoryParser parser = new AndroidHistoryParser();
                            parser.ParseString(content, AndroidHistoryParser.ParsingType.Connection);

                            List<Odv> odvList = parser.CurrentConnectionOdvList;
                            if (IsValidConnectionOdvList(odvList))
                            {
                                FavouriteConnection con = new FavouriteConnection(odvList[0], odvList[1]);
                                // Vias is null, not an empty list, when the connection holds only
                                // its first two odvs.
                                con.Vias = GetViaPointsFromConnectionOdvLlist(odvList);

                                if (type.Equals(LegacyHistoryType.Favourite))
                                {
                                    if (parser.CurrentConnectionLabel != null)
                                    {
                                        con.Label = parser.CurrentConnectionLabel;
                                    }
                                    con.IsPinned = true;
                                }
                                
                                result.Add(con);
                            }
                        }
                        catch (Exception ex)
                        {
                            EvletroLogger.e("Error in legacy connection history parser: ", ex);
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        EvletroLogger.e("Error in OpenFileForRead for legacy connection history: ", ex);
                        throw ex;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Builds one ViaPoint for each non-null odv from index 2 on; null entries are dropped, so
        /// a list [a, b, null, c] yields a single via made from c. Lists of two or fewer entries
        /// return null. DwellTime and Mot are parsed independently, so a bad value in one does not
        /// stop the other.
        /// </summary>
        private List<ViaPoint> GetViaPointsFromConnectionOdvLlist(List<Odv> currentConnectionOdvList)
        {
            if (currentConnectionOdvList.Count > 2)
            {
                List<ViaPoint> viaPointList = new List<ViaPoint>();
                for (int i = 2; i < currentConnectionOdvList.Count; i++)
                {
                    if (currentConnectionOdvList[i] != null)
                    {
                        Odv odv = currentConnectionOdvList[i];

                        ViaPoint viaPoint = new ViaPoint(odv, -1, 0);

                        if (odv.Attributes.ContainsKey("DwellTime"))
                        {
                            try
                            {
                                // A value of "5" sets InterchangeDuration to 5 and removes the key
                                // from the point's attributes. A value such as "5.5" makes
                                // int.Parse throw; the error is logged, the key stays and
                                // InterchangeDuration keeps its constructed value.
                                int dwellTime = int.Parse(odv.Attributes["DwellTime"]);
                                viaPoint.InterchangeDuration = dwellTime;

                                viaPoint.Point.Attributes.Remove("DwellTime");
                            }
                            catch (Exception e)
                            {
                                EvletroLogger.e("Int Parsing Error: ", e);
                            }
                        }
                        if (odv.Attributes.ContainsKey("Mot"))
                        {
                            try
                            {
                                // Same rule as DwellTime: only a successfully parsed integer is
                                // moved into Mot and removed from the attributes.
                                int mot = int.Parse(odv.Attributes["Mot"]);
                                viaPoint.Mot = mot;

                                viaPoint.Point.Attributes.Remove("Mot");
                            }
                            catch (Exception e)
                            {
                                EvletroLogger.e("Int Parsing Error: ", e);
                            }
                        }

                        viaPointList.Add(viaPoint);
                    }
                }
                return viaPointList;
            }

            return null;
        }

        private bool IsValidConnectionOdvList(List<Odv> currentConnectionOdvList)
        {
            // Guards the [0] and [1] indexing in GetLegacyConnections so that short or incomplete
            // lists are skipped rather than throwing.
            return currentConnectionOdvList.Count >= 2 && currentConnectionOdvList[0] != null && currentConnectionOdvList[1] != null;
        }

        /// <summary>
        /// Reads the line-history folder with the same listing, ordering and rethrow rules as the
        /// other file getters, parsing each file as a line. There is no favourite variant, so lines
        /// get no label or pin here.
        /// </summary>
        public List<FavouriteLine> GetLegacyLastLines()
        {
            string family = "profile/line_history";

            string path = _rootPath + "/" + family;

            List<FavouriteLine> lines = new List<FavouriteLine>();

            List<string> files = GetFilenamesSorted(path);

            if (files != null && files.Count > 0)
            {
                foreach (var filename in files)
                {
                    try
                    {
                        string content = _androidFile.ReadTextFromFile(family, filename, null);

                        try
                        {
                            AndroidHistoryParser parser = new AndroidHistoryParser();
                            parser.ParseString(content, AndroidHistoryParser.ParsingType.Line);

                            FavouriteLine line = new FavouriteLine(parser.CurrentLine);

                            lines.Add(line);
                        }
                        catch (Exception ex)
                        {
                            EvletroLogger.e("Error in legacy line history parser: ", ex);
                            throw ex;
                        }
                    }
                    catch (Exception ex)
                    {
                        EvletroLogger.e("Error in OpenFileForRead for legacy line history: ", ex);
                        throw ex;
                    }
                }
            }

            return lines;
        }

        /// <summary>
        /// Returns null when the directory does not exist, an empty list when it has no entries,
        /// and otherwise every entry name. Java's File.List gives names in no set order, so they
        /// are sorted ordinally, by character code. For example, "10" sorts before "9" and "B"
        /// before "a".
        /// </summary>
        private List<string> GetFilenamesSorted(string path)
        {
            if (!Directory.Exists(path))
            {
                return null;
            }

            Java.IO.File directory = new Java.IO.File(path);
            string[] files = directory.List();

            List<string> list = new List<string>();

            if (files != null && files.Length > 0)
            {
                list = new List<string>();
                foreach (var filname in files)
                {
                    list.Add(filname);
                }

                list.Sort(string.CompareOrdinal);
            }

            return list;
        }

        /// <summary>
        /// Builds at most two pairs, home first and then work, each keyed by its HistoryConverter
        /// address key and present only if that address key exists. The stored JSON is parsed as
        /// one odv. Its label comes from the matching tile-label key, or an empty string if that
        /// key is missing. Parser errors are not caught and reach the caller.
        /// </summary>
        public List<KeyValuePair<string, FavouriteOdv>> GetLegacyPersonalAreaOdvs()
        {
            List<KeyValuePair<string, FavouriteOdv>> personalAreaPlaceList = new List<KeyValuePair<string, FavouriteOdv>>();

            ISharedPreferences preferences = Application.Context.GetSharedPreferences(AndroidLegacyHistoryHelper.CLIENT_STATE_PREFERENCES_NAME, 0);

            if (preferences.Contains(HistoryConverter.HOME_ADDRESS_KEY))
            {
                String homeJson = preferences.GetString(HistoryConverter.HOME_ADDRESS_KEY, "");
                AndroidHistoryParser parser = new AndroidHistoryParser();
                parser.ParseString(homeJson, AndroidHistoryParser.ParsingType.Odv);

                FavouriteOdv odv = new FavouriteOdv(parser.CurrentOdv);
                odv.Label = preferences.GetString(HistoryConverter.HOME_TILE_LABEL_KEY, "");
                KeyValuePair<string, FavouriteOdv> home = new KeyValuePair<string, FavouriteOdv>(HistoryConverter.HOME_ADDRESS_KEY, odv);

                personalAreaPlaceList.Add(home);
            }
            if (preferences.Contains(HistoryConverter.WORK_ADDRESS_KEY))
            {
                String workJson = preferences.GetString(HistoryConverter.WORK_ADDRESS_KEY, "");
                AndroidHistoryParser parser = new AndroidHistoryParser();
                parser.ParseString(workJson, AndroidHistoryParser.ParsingType.Odv);

                FavouriteOdv odv = new FavouriteOdv(parser.CurrentOdv);
                odv.Label = preferences.GetString(HistoryConverter.WORK_TILE_LABEL_KEY, "");
                KeyValuePair<string, FavouriteOdv> work = new KeyValuePair<string, FavouriteOdv>(HistoryConverter.WORK_ADDRESS_KEY, odv);

                personalAreaPlaceList.Add(work);
            }

            return personalAreaPlaceList;
        }

        /// <summary>
        /// Returns null, not an empty list, when the preference is missing or empty. Otherwise it
        /// returns one FavouriteLine per element of the stored JSON array, in array order.
        /// Malformed JSON or a non-object element makes Org.Json throw, and that is not caught
        /// here.
        /// </summary>
        public List<FavouriteLine> GetLegacyFavouriteDisruptionLines()
        {
            ISharedPreferences preferences = Application.Context.GetSharedPreferences(CLIENT_STATE_PREFERENCES_NAME, 0);
            String json = preferences.GetString(FAVORITE_LINE_LIST_PREFERENCE_KEY, "");

            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            List<FavouriteLine> favouriteLines = new List<FavouriteLine>();
            JSONArray linesArray = new JSONArray(json);
            for (int i = 0; i < linesArray.Length(); i++)
            {
                JSONObject jsonLine = linesArray.GetJSONObject(i);
                favouriteLines.Add(GenerateFavouriteLineFromJson(jsonLine));
            }

            return favouriteLines;
        }

        /// <summary>
        /// Copies only the keys present in the object and leaves the other properties as the
        /// parameterless FavouriteLine constructor set them. Direction is always set to null.
        /// </summary>
        private FavouriteLine GenerateFavouriteLineFromJson(JSONObject jsonLineObject)
        {
            FavouriteLine favouriteLine = new FavouriteLine();
            if (jsonLineObject.Has("branch"))
            {
                favouriteLine.Branch = jsonLineObject.GetString("branch");
            }
            if (jsonLineObject.Has("description"))
            {
                favouriteLine.Description = jsonLineObject.GetString("description");
            }
            if (jsonLineObject.Has("extension"))
            {
                favouriteLine.Extension = jsonLineObject.GetString("extension");
            }
            if (jsonLineObject.Has("id"))
            {
                favouriteLine.Id = jsonLineObject.GetString("id");
            }
            if (jsonLineObject.Has("motType"))
            {
                // If AppConfig's translation table contains the stored motType, MotCode and
                // MotType both get the translated value; otherwise both get the raw number.
                // Example: with a table entry mapping 3 to 8, a stored 3 gives 8 for both, while a
                // stored 12 with no entry gives 12.
                if (AppConfig.Instance.MotTranslationTable != null && AppConfig.Instance.MotTranslationTable.ContainsKey(jsonLineObject.GetInt("motType")))
                {
                    favouriteLine.MotCode = AppConfig.Instance.MotTranslationTable.GetValueOrDefault(jsonLineObject.GetInt("motType"));
                    favouriteLine.MotType = AppConfig.Instance.MotTranslationTable.GetValueOrDefault(jsonLineObject.GetInt("motType"));
                }
                else
                {
                    favouriteLine.MotType = jsonLineObject.GetInt("motType");
                    favouriteLine.MotCode = jsonLineObject.GetInt("motType");
                }
            }
            if (jsonLineObject.Has("name"))
            {
                favouriteLine.Name = jsonLineObject.GetString("name");
            }
            if (jsonLineObject.Has("net"))
            {
                favouriteLine.Net = jsonLineObject.GetString("net");
            }
            if (jsonLineObject.Has("number"))
            {
                favouriteLine.Number = jsonLineObject.GetString("number");
            }
            if (jsonLineObject.Has("project"))
            {
                favouriteLine.Project = jsonLineObject.GetString("project");
            }
            if (jsonLineObject.Has("validity"))
            {
                favouriteLine.Valid = jsonLineObject.GetString("validity");
            }
            favouriteLine.Direction = null;

            return favouriteLine;
        }

        /// <summary>
        /// Like the four folder deletes below, it passes AndroidFile the same relative folder its
        /// getter reads. Once that folder is gone, GetFilenamesSorted returns null and the getter
        /// returns an empty list.
        /// </summary>
        public void DeleteLegacyLastLines()
        {
            _androidFile.DeleteFolder("profile/line_history", true);
        }

        public void DeleteLegacyLastOdvs()
        {
            _androidFile.DeleteFolder("profile/odv_history", true);
        }

        public void DeleteLegacyFavouriteOdvs()
        {
            _androidFile.DeleteFolder("profile/odv_favorites", true);
        }

        public void DeleteLegacyLastConnections()
        {
            _androidFile.DeleteFolder("profile/trip_history", true);
        }

        public void DeleteLegacyFavouriteConnections()
        {
            _androidFile.DeleteFolder("profile/trip_favorites", true);
        }

        /// <summary>
        /// Removes both address keys and both tile-label keys, so GetLegacyPersonalAreaOdvs returns
        /// an empty list afterwards. Apply updates the in-memory preferences at once and writes
        /// them to disk in the background. The favourite-line key in the same file is left as it
        /// is.
        /// </summary>
        public void DeleteLegacyPersonalAreaOdvs()
        {
            ISharedPreferences preferences = Application.Context.GetSharedPreferences(AndroidLegacyHistoryHelper.CLIENT_STATE_PREFERENCES_NAME, 0);
            ISharedPreferencesEditor editor = preferences.Edit();

            editor.Remove(HistoryConverter.HOME_ADDRESS_KEY);
            editor.Remove(HistoryConverter.HOME_TILE_LABEL_KEY);

            editor.Remove(HistoryConverter.WORK_ADDRESS_KEY);
            editor.Remove(HistoryConverter.WORK_TILE_LABEL_KEY);
            
            editor.Apply();
        }

        public void DeleteLegacyFavouriteDisruptionLines()
        {

        }
    }
}
