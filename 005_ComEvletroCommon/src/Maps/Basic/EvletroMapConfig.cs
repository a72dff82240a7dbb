/*
 * Keeps a map's fixed parameters (key, name, start center and zoom, interchange zooms, minimum
 * zooms, drawing backend, surrounding points loader) and the EvletroMapSettings for its key.
 * LoadMapSettings, run by every constructor, first reads a JSON copy saved under the key, then
 * fetches the settings URL through the nested Loader. On success it replaces the settings, clears
 * the backend's cached data if the text changed, raises OnMapSettingsLoaded and saves the new
 * text. Failures raise OnMapSettingsFailed and keep whatever settings were already there. The
 * _mapConfigIsLoading flag stops a second fetch while one is running.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Storage;

namespace Com.Evletro.Common.Maps.Basic
{
    /// <summary>
    /// Holds the fixed map parameters and the server map settings. Every constructor starts
    /// LoadMapSettings, so a cached copy is in EvletroMapSettings before the constructor returns,
    /// while the server copy arrives later on a task thread.
    /// </summary>
    public class EvletroMapConfig
    {
        private readonly string MapSettingsUrl;
        /// <summary>
        /// Set while a fetch is running and reset on each success or failure path, so
        /// LoadMapSettings can be called again afterwards.
        /// </summary>
        private bool _mapConfigIsLoading;

        /// <summary>
        /// ParkObjMin and ModeSharerMin are not set by this overload and keep 0.
        /// </summary>
        public EvletroMapConfig(string key, string mapName, Point centerInit, int zoomlevelInit,
            int zoomlevelInterchange,
            int zoomlevelInterchangeIndoor,
            int stopMin, int poiMin, string mapSettingsUrl, IEvletroSkiaMapDrawingBackend backend,
            IEvletroMapSurroundingPointsLoader surroundingPointsLoader)
        {
            Key = key;
            MapName = mapName;
            CenterInit = centerInit;
            ZoomlevelInit = zoomlevelInit;
            ZoomlevelInterchange = zoomlevelInterchange;
            ZoomlevelInterchangeIndoor = zoomlevelInterchangeIndoor;
            StopMin = stopMin;
            PoiMin = poiMin;
            MapSettingsUrl = mapSettingsUrl;
            DrawingBackend = backend;

            SurroundingPointsLoader = surroundingPointsLoader;
            // With no loader given, a default EvletroMapSurroundingPointsLoader is built from the
            // same minimum zooms.
            if (SurroundingPointsLoader is null)
                SurroundingPointsLoader =
                    new EvletroMapSurroundingPointsLoader(stopMin, poiMin);
            LoadMapSettings();
        }

        public EvletroMapConfig(string key, string mapName, Point centerInit, int zoomlevelInit, int zoomlevelInterchange,
            int zoomlevelInterchangeIndoor, int stopMin, int poiMin, int parkObjMin,
            int modeSharerMin, string mapSettingsUrl, IEvletroSkiaMapDrawingBackend backend,
            IEvletroMapSurroundingPointsLoader surroundingPointsLoader)
        {
            Key = key;
            MapName = mapName;
            CenterInit = centerInit;
            ZoomlevelInit = zoomlevelInit;
            ZoomlevelInterchange = zoomlevelInterchange;
            ZoomlevelInterchangeIndoor = zoomlevelInterchangeIndoor;
            StopMin = stopMin;
            PoiMin = poiMin;
            ParkObjMin = parkObjMin;
            ModeSharerMin = modeSharerMin;
            MapSettingsUrl = mapSettingsUrl;
            DrawingBackend = backend;

            SurroundingPointsLoader = surroundingPointsLoader;
            if (SurroundingPointsLoader is null)
                SurroundingPointsLoader =
                    new EvletroMapSurroundingPointsLoader(stopMin, poiMin, parkObjMin, modeSharerMin);
            LoadMapSettings();
        }

        /// <summary>
        /// Overload without an indoor interchange zoom: ZoomlevelInterchangeIndoor copies
        /// ZoomlevelInterchange.
        /// </summary>
        public EvletroMapConfig(string key,
            string mapName, Point centerInit,
            int zoomlevelInit,
            int zoomlevelInterchange,
            int stopMin,
            int poiMin,
            string mapSettingsUrl,
            IEvletroSkiaMapDrawingBackend backend,
            IEvletroMapSurroundingPointsLoader surroundingPointsLoader)
        {
            Key = key;
            MapName = mapName;
            CenterInit = centerInit;
            ZoomlevelInit = zoomlevelInit;
            ZoomlevelInterchange = zoomlevelInterchange;
            ZoomlevelInterchangeIndoor = zoomlevelInterchange;
            StopMin = stopMin;
            PoiMin = poiMin;
            MapSettingsUrl = mapSettingsUrl;
            DrawingBackend = backend;

            SurroundingPointsLoader = surroundingPointsLoader;
            if (SurroundingPointsLoader is null)
                SurroundingPointsLoader =
                    new EvletroMapSurroundingPointsLoader(stopMin, poiMin);
            LoadMapSettings();
        }

        /// <summary>
        /// This overload takes no surroundings loader and sets none, so SurroundingPointsLoader
        /// stays null, and ParkObjMin and ModeSharerMin stay 0.
        /// </summary>
        public EvletroMapConfig(string key,
            string mapName, Point centerInit,
            int zoomlevelInit,
            int zoomlevelInterchange,
            int stopMin, int poiMin, string mapSettingsUrl, IEvletroSkiaMapDrawingBackend backend
        )
        {
            Key = key;
            MapName = mapName;
            CenterInit = centerInit;
            ZoomlevelInit = zoomlevelInit;
            ZoomlevelInterchange = zoomlevelInterchange;
            ZoomlevelInterchangeIndoor = zoomlevelInterchange;
            StopMin = stopMin;
            PoiMin = poiMin;
            MapSettingsUrl = mapSettingsUrl;
            DrawingBackend = backend;
            LoadMapSettings();
        }

        /// <summary>
        /// Like the second overload, except that the indoor interchange zoom copies
        /// ZoomlevelInterchange.
        /// </summary>
        public EvletroMapConfig(string key, string mapName, Point centerInit, int zoomlevelInit, int zoomlevelInterchange,
            int stopMin, int poiMin, int parkObjMin, int modeSharerMin, string mapSettingsUrl,
            IEvletroSkiaMapDrawingBackend backend, IEvletroMapSurroundingPointsLoader surroundingPointsLoader)
        {
            Key = key;
            MapName = mapName;
            CenterInit = centerInit;
            ZoomlevelInit = zoomlevelInit;
            ZoomlevelInterchange = zoomlevelInterchange;
            ZoomlevelInterchangeIndoor = zoomlevelInterchange;
            StopMin = stopMin;
            PoiMin = poiMin;
            ParkObjMin = parkObjMin;
            ModeSharerMin = modeSharerMin;
            MapSettingsUrl = mapSettingsUrl;
            DrawingBackend = backend;

            SurroundingPointsLoader = surroundingPointsLoader;
            if (SurroundingPointsLoader is null)
                SurroundingPointsLoader =
                    new EvletroMapSurroundingPointsLoader(stopMin, poiMin, parkObjMin, modeSharerMin);
            LoadMapSettings();
        }

        public string Key { get; private set; }
        public string MapName { get; private set; }
        public Point CenterInit { get; private set; }
        public int ZoomlevelInit { get; private set; }
        public int ZoomlevelInterchange { get; private set; }
        public int ZoomlevelInterchangeIndoor { get; private set; }
        public int StopMin { get; private set; }
        public int PoiMin { get; private set; }

        public int ParkObjMin { get; private set; }
        public int ModeSharerMin { get; private set; }

        /// <summary>
        /// Stays null while there is no saved copy and no fetch has finished; a successful fetch
        /// replaces it from the continuation's thread.
        /// </summary>
        public EvletroMapSettings EvletroMapSettings { get; private set; }

        public IEvletroSkiaMapDrawingBackend DrawingBackend { get; private set; }

        public IEvletroMapSurroundingPointsLoader SurroundingPointsLoader { get; private set; }

        public event EventHandler OnMapSettingsLoaded;
        public event EventHandler OnMapSettingsFailed;

        public void LoadMapSettings()
        {
            // A call during a running fetch returns at once, without rereading the saved copy and
            // without raising either event.
            if (_mapConfigIsLoading) return;
            EvletroLogger.d(string.Format("requesting mapconfig: {0}", MapSettingsUrl));
            _mapConfigIsLoading = true;

            var loader = new Loader(Key, MapSettingsUrl);
            var savedJson = loader.GetSavedMapSettingsJson();
            // The saved copy is applied synchronously, so settings are available before the
            // network answers.
            if (savedJson != null) EvletroMapSettings = Basic.EvletroMapSettings.FromJson(savedJson);

            try
            {
                // The request runs asynchronously, so the outer catches only see exceptions thrown
                // while starting it; request failures surface in the continuation when Result is
                // read.
                loader.LoadMapSettingsTask().ContinueWith(arg =>
                {
                    string json = null;
                    try
                    {
                        // Reading Result of a faulted or cancelled task throws, which makes this
                        // the failure path for the request.
                        json = arg.Result;
                    }
                    catch (Exception e)
                    {
                        EvletroLogger.e("Failed loading mapconfig", e);
                        _mapConfigIsLoading = false;
                        OnMapSettingsFailed?.Invoke(this, null);
                        return;
                    }

                    var settings = Basic.EvletroMapSettings.FromJson(json);
                    // The backend cache is cleared only when a saved copy existed and the new text
                    // parses and differs from it; a first run with no saved copy clears nothing.
                    // The comparison is on raw text, so even a whitespace change clears the cache.
                    if (settings != null && savedJson != null && !json.Equals(savedJson)) DrawingBackend.ClearCachedData();
                    if (settings != null) EvletroMapSettings = settings;
                    // The flag is reset before the events fire, so a handler may start a new load.
                    _mapConfigIsLoading = false;

                    if (settings != null)
                    {
                        // The JSON is saved only after the loaded handlers have run, and only when
                        // it parsed.
                        OnMapSettingsLoaded?.Invoke(this, null);
                        if (!string.IsNullOrEmpty(json)) loader.SaveMapSettingsJson(json);
                        return;
                    }

                    // Unparsable text leaves both the previous settings and the saved file
                    // untouched.
                    OnMapSettingsFailed?.Invoke(this, null);
                });
            }
            catch (TaskCanceledException)
            {
                _mapConfigIsLoading = false;
                EvletroLogger.e("HTTP TaskCanceledException in LoadMapSettings in EvletroMapConfig");
                OnMapSettingsFailed?.Invoke(this, null);
            }
            catch (Exception e)
            {
                _mapConfigIsLoading = false;
                EvletroLogger.e(
                    "Unknown error occured  in LoadMapSettings in EvletroMapConfig. Guessing http 4xx", e);
                OnMapSettingsFailed?.Invoke(this, null);
            }
        }


        /// <summary>
        /// Holds one HttpClient per load and reads and writes the per-key cache file in the
        /// mapSettings folder, named after the lowercased key plus .json.
        /// </summary>
        private class Loader
        {
            private readonly string Key;
            private readonly string MapSettingsUrl;
            private HttpClient _httpClient;

            public Loader(string key, string mapSettingsUrl)
            {
                Key = key;
                MapSettingsUrl = mapSettingsUrl;
                // Responses compressed with gzip or deflate are decompressed, and redirects are
                // followed.
                var handler = new HttpClientHandler
                {
                    AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
                    AllowAutoRedirect = true
                };
                _httpClient = new HttpClient(handler);
            }

            /// <summary>
            /// The client is disposed only when this finalizer runs.
            /// </summary>
            ~Loader()
            {
                _httpClient.Dispose();
            }

            public string GetSavedMapSettingsJson()
            {
                return LoadSavedMapSettingsForKey(Key);
            }

            public void SaveMapSettingsJson(string json)
            {
                SaveMapSettings(json, Key);
            }

            public Task<string> LoadMapSettingsTask()
            {
                return _httpClient.GetStringAsync(MapSettingsUrl);
            }

            private static string LoadSavedMapSettingsForKey(string key)
            {
                // A null key means no cache: nothing is read here, and SaveMapSettings writes
                // nothing.
                if (key is null) return null;
                // Keys that differ only in case share one file; for example, "ABC" and "abc" both
                // map to abc.json.
                key = key.ToLower();
                // A fresh IFile implementation is fetched from the Xamarin.Forms DependencyService
                // on each call.
                var file = Xamarin.Forms.DependencyService.Get<IFile>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                if (!file.FileExists("mapSettings", key + ".json")) return null;
                return file.ReadTextFromFile("mapSettings", key + ".json");
            }

            private static void SaveMapSettings(string json, string key)
            {
                if (key is null) return;
                key = key.ToLower();
                var file = Xamarin.Forms.DependencyService.Get<IFile>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
                // The folder is created before the write, so the write does not depend on an
                // earlier save having made it.
                file.CreateFolders("mapSettings");
                file.WriteTextToFile("mapSettings", key + ".json", json);
            }
        }
    }
}
