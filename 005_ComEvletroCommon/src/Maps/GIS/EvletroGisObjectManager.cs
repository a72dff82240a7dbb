using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Storage;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Newtonsoft.Json.Linq;
using System.IO;

namespace Com.Evletro.Common.Maps.GIS
{
    public class EvletroGisObjectManager
    {
        /// <summary>
        /// Replaced by UpdateConfig; every load reads tile size, URL and folders from it at the
        /// time of the call.
        /// </summary>
        private EvletroGisObjectManagerConfiguration _configuration;
        public EvletroGisObjectManagerConfiguration Configuration { get { return _configuration; } }

        /// <summary>
        /// Carries the loaded objects and the map settings of the drawing context that asked for
        /// them.
        /// </summary>
        public class ObjectsLoadedEventArgs : EventArgs
        {
            public readonly EvletroGisObjects Objects;
            public readonly EvletroMapSettings MapSettings;

            public ObjectsLoadedEventArgs(EvletroGisObjects objects, EvletroMapSettings mapSettings)
            {
                Objects = objects;
                MapSettings = mapSettings;
	        }
        }
        public event EventHandler<ObjectsLoadedEventArgs> OnObjectsLoaded;

        /// <summary>
        /// Coordinates of tiles being loaded; LoadGisObjects checks and adds here and removes the
        /// entry when a load finishes or fails.
        /// </summary>
        private readonly ConcurrentList<(int x, int y, int zoomlevel)> _requestingKeys = new ConcurrentList<(int x, int y, int zoomlevel)>();

        /// <summary>
        /// Shared by tile and style requests; accepts gzip and deflate responses and follows
        /// redirects.
        /// </summary>
        private readonly HttpClient _httpClient = new HttpClient(new HttpClientHandler
        {
            AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
            AllowAutoRedirect = true,
        });

        private readonly Cache<(int, int, int), EvletroGisObjects> _cache = new Cache<(int, int, int), EvletroGisObjects>(16);

        private readonly IFile _file = Xamarin.Forms.DependencyService.Get<IFile>(Xamarin.Forms.DependencyFetchTarget.NewInstance);

        public EvletroGisObjectManager(EvletroGisObjectManagerConfiguration configuration)
        {
            _configuration = configuration;
		}

        /// <summary>
        /// Maps the four corners of the visible world rectangle to layer coordinates, closes them
        /// into a polygon by repeating the first corner, and asks MapTileCover for the tiles
        /// covering it at the whole part of the zoom level, so 14.7 uses tiles of level 14.
        /// </summary>
        public IEnumerable<EvletroGisObjects> GisObjectsForDrawingContext(EvletroMapDrawingContext context)
        {
            var wr = context.WorldRect;

            var a = wr.A;
            var b = wr.B;
            var c = wr.C;
            var d = wr.D;

            // WorldToLayer converts each corner in place through its ref arguments.
            context.Geometry.WorldToLayer(ref a.X, ref a.Y);
            context.Geometry.WorldToLayer(ref b.X, ref b.Y);
            context.Geometry.WorldToLayer(ref c.X, ref c.Y);
            context.Geometry.WorldToLayer(ref d.X, ref d.Y);

            var p = new Polygon(new[] { new[] { a, b, c, d, a } });

            var tc = new MapTileCover(context.MapSettings, _configuration.TileSize, true);
            var coords = tc.PolyCover(p, (int)context.Zoomlevel);

            // ToArray runs every lookup now, so missing tiles start loading at once; tiles with
            // nothing to draw yet are dropped.
            return coords.Select(coord => GisObjectsForTile(context, coord)).Where(arg => arg != null).ToArray();
        }

        public IEnumerable<MapTileCoord> CoordsInRect(Rectangle layerRect, float zoomlevel)
        {
            return MapTileCoord.CoordsInRect(layerRect, (int)zoomlevel, _configuration.TileSize);
        }

        /// <summary>
        /// Returns what can be drawn now and starts any load needed. A real cached tile is returned
        /// as is; an artificial one is returned while its real data is reloaded. For an uncached
        /// tile a load is started, and if no file holds it, parent tiles are searched, halving x
        /// and y per level: (10, 7, 5) checks (5, 3, 4), then (2, 1, 3), and so on down to level 0.
        /// </summary>
        public EvletroGisObjects GisObjectsForTile(EvletroMapDrawingContext context, (int x, int y, int zoomlevel) coord, bool onlyFromFile = false)
        {
            if (_cache.TryGetValue(coord, out EvletroGisObjects val))
            {
                if (val.IsArtificial)
                {
                    LoadGisObjects(coord, context, onlyFromFile);
                }

                return val;
            }
            else
            {
                // True means a file read has started; its result comes through the event, so
                // nothing is returned now.
                if (LoadGisObjects(coord, context, onlyFromFile))
                {
                    return null;
                }

                var x = coord.x;
                var y = coord.y;
                var zl = coord.zoomlevel;

                while (--zl >= 0)
                {
                    x /= 2;
                    y /= 2;

                    if (_cache.TryGetValue((x, y, zl), out var result))
                    {
                        var cpy = result.Copy();

                        cpy.Coord = new MapTileCoord(coord.x, coord.y, coord.zoomlevel, _configuration.TileSize);
                        cpy.IsArtificial = true;

                        // Stored under the child key, so the next lookup takes the artificial
                        // branch and retries the real load.
                        _cache.Set(coord, cpy);

                        OnObjectsLoaded?.Invoke(this, new ObjectsLoadedEventArgs(cpy, context.MapSettings));
                        return cpy;
                    }
                    else if (LoadGisObjects((x, y, zl), context, true))
                    {
                        return null;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when a fresh cache file exists and a background read of it has
        /// started. Returns false when the tile is already loading, when there is no file and
        /// onlyFromFile is set, and after an HTTP request has been started or skipped.
        /// </summary>
        private bool LoadGisObjects((int x, int y, int zoomlevel) coord, EvletroMapDrawingContext context, bool onlyFromFile = false)
        {
            if (_requestingKeys.Contains(coord))
            {
                return false;
            }

            _requestingKeys.Add(coord);

            // Layer bounds of the tile: with size 512, tile (3, 5) spans x 1536 to 2048 and y 2560
            // to 3072.
            double x = coord.x * _configuration.TileSize;
            double y = coord.y * _configuration.TileSize;
            double xd = x + _configuration.TileSize;
            double yd = y + _configuration.TileSize;

            // Layer-to-world conversion uses the inverse of the map scale and the tile origin for
            // this zoom level.
            var scale = 1.0 / context.MapSettings.MapScaleForZoomlevel(coord.zoomlevel);
            var origin = context.MapSettings.TileOrigin(coord.zoomlevel);

            EvletroMapGeometryHelper.LayerToWorld(ref x, ref y, origin, scale);
            EvletroMapGeometryHelper.LayerToWorld(ref xd, ref yd, origin, scale);

            // Rounded outward to whole numbers; the file name is built from this rectangle, so the
            // same tile always maps to the same file.
            var rect = new Rectangle(Math.Floor(x), Math.Floor(y), Math.Ceiling(xd), Math.Ceiling(yd));

            var fileName = _configuration.FileNameForRect(rect);
            var folder = _configuration.FolderForZoomlevel(coord.zoomlevel);

            if (CanOpenGisFile(folder, fileName))
            {
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                    using (var stream = _file.OpenFileForRead(folder, fileName))
                    {
                        var gisObjs = EvletroGisSerializer.DeserializeObjects(stream);

                        // An empty or unreadable file is deleted, so the next lookup of this tile
                        // goes to the network.
                        if (gisObjs == null || !gisObjs.HasObjects)
                        {
                            stream.Close();
                            _file.DeleteFile(folder, fileName);
                            _requestingKeys.Remove(coord);
                            return;
                        }

                        _requestingKeys.Remove(coord);
                        _cache.Set(coord, gisObjs);
                        OnObjectsLoaded?.Invoke(this, new ObjectsLoadedEventArgs(gisObjs, context.MapSettings));
                    }
                    }
                    catch (Exception e)
                    {
                        Util.EvletroLogger.e($"Exception when reading GIS file.\nFile={fileName}\nException={e}");
                        _requestingKeys.Remove(coord);
                        // A file that throws while being read is deleted so it is not read again.
                        _file.DeleteFile(folder, fileName);
                    }
                });

                // Returned as soon as the read is queued, before it finishes.
                return true;
            }

            if (onlyFromFile)
            {
                // The key is released so a later lookup without onlyFromFile can still request the
                // tile.
                _requestingKeys.Remove(coord);
                return false;
            }

            // The request covers the tile's world rectangle at its scale and tile coordinate
            // against the configured map URL.
            var requestGenerator = new EvletroGisWFSRequestGenerator(rect, new MapTileCoord(coord.x, coord.y, coord.zoomlevel, _configuration.TileSize),
                scale, _configuration.MapUrl);

            if (Configuration.Purpose != null)
            {
                requestGenerator.Purpose = Configuration.Purpose;
            }

            var url = requestGenerator.GetURL();

            try
            {
                // Requests are made only when Connectivity reports internet access.
                if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                {
                    Util.EvletroLogger.i("HTTP GET: " + url);

                    // Continuations run in order: parse the response, cache it and raise the
                    // event, release the key, then save the result to a file. Empty results are
                    // neither cached nor saved.
                    _httpClient.GetStringAsync(url)
                        .ContinueWith((task) =>
                        {
                            Util.EvletroLogger.d(task.Result);
                            var data = task.Result;
                            return requestGenerator.ParseGisObjects(data);
                        })
                        .ContinueWith((task) =>
                        {
                            var gisObjs = task.Result;

                            if (gisObjs == null || !gisObjs.HasObjects)
                            {
                                return null;
                            }

                            _cache.Set(coord, gisObjs);
                            OnObjectsLoaded?.Invoke(this, new ObjectsLoadedEventArgs(gisObjs, context.MapSettings));

                            return gisObjs;
                        })
                        .ContinueWith((task) =>
                        {
                            // Released after the cache is set, so a lookup that finds the key gone
                            // also finds the cached tile.
                            _requestingKeys.Remove(coord);
                            return task.Result;
                        })
                        .ContinueWith((task) =>
                        {
                            var gisObjs = task.Result;
                            if (gisObjs == null || !gisObjs.HasObjects)
                            {
                                return;
                            }

                            // Folders are created first, since a zoom level's folder may not exist
                            // yet.
                            _file.CreateFolders(folder);

                            using (var stream = _file.OpenFileForWrite(folder, fileName))
                            {
                                EvletroGisSerializer.SerializeObjects(gisObjs, stream);
                            }
                        });
                }
            }
            catch (Exception e)
            {
                Util.EvletroLogger.e($"Exception when requesting GIS data.\nURL={url}\nException={e.ToString()}");
                _requestingKeys.Remove(coord);
            }

            return false;
        }

        /// <summary>
        /// A file counts as usable only if it exists and was accessed within the last 30 whole
        /// days; an expired file is deleted here. Accessed 31 days ago gives Days 31, so it is
        /// deleted and false returned; 30 days and some hours gives Days 30, so it is kept.
        /// </summary>
        private bool CanOpenGisFile(string folder, string fileName)
        {
            if (!_file.FileExists(folder, fileName))
            {
                return false;
            }

            var expired = (DateTime.Now - _file.GetLastAccessTime(folder, fileName)).Days > 30;
            if (expired)
            {
                _file.DeleteFile(folder, fileName);
            }

            return !expired;
        }

        /// <summary>
        /// Total bytes of all files under the data folder and its subfolders; 0 when the folder
        /// does not exist.
        /// </summary>
        public long CachedDataSize
        {
            get
            {
                return DirSize(new DirectoryInfo(_file.GetAbsoluteFilePath(_configuration.DataFolder)));
            }
        }

        public void ClearCachedData()
        {
            _file.DeleteFolder(_configuration.DataFolder, true);
        }

        /// <summary>
        /// Adds the lengths of the folder's files, then recurses into each subfolder.
        /// </summary>
        private long DirSize(DirectoryInfo d)
        {
            long size = 0;

            if(!d.Exists)
            {
                return 0;
            }

            FileInfo[] fis = d.GetFiles();

            foreach (var fi in fis)
            {
                size += fi.Length;
            }

            DirectoryInfo[] dis = d.GetDirectories();
            foreach (var di in dis)
            {
                size += DirSize(di);
            }

            return size;
        }

		/// <summary>
		/// Fetches style JSON for the map. On success the JSON is saved under the configuration key
		/// before parsing; on failure the JSON saved earlier is parsed, which is null when none was
		/// saved.
		/// </summary>
		public Task<EvletroGisStyles> LoadGisStyles()
		{
            var requestGenerator = new EvletroGisStyleRequestGenerator(Configuration.MapUrl);

            if(Configuration.Purpose != null)
            {
                requestGenerator.Purpose = Configuration.Purpose;
            }

            var url = requestGenerator.GetURL();

            Util.EvletroLogger.i("HTTP GET: " + url);
            return _httpClient
				.GetStringAsync(url)
				.ContinueWith((arg) =>
				{
					if (arg.IsFaulted)
					{
						var json = LoadSavedMapSettingsForKey(_configuration.Key);
						return requestGenerator.ParseJson(json);
					}
					else
					{
						var result = arg.Result;
						if (result != null)
						{
							SaveMapSettings(result, _configuration.Key);
						}
						return requestGenerator.ParseJson(result);
					}
				});
		}

        /// <summary>
        /// The cache is cleared because its tiles were loaded under the previous configuration.
        /// </summary>
        internal void UpdateConfig(EvletroGisObjectManagerConfiguration gisConfig)
        {
            _configuration = gisConfig;
            _cache.Clear();
        }

		/// <summary>
		/// Reads gis/mapconfig/&lt;lowercased key&gt;.json; a null key or missing file gives null.
		/// </summary>
		private static string LoadSavedMapSettingsForKey(string key)
		{
            if (key == null) return null;
			key = key.ToLower();

			var file = Xamarin.Forms.DependencyService.Get<IFile>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
			var exists = file.FileExists("gis/mapconfig", key + ".json");
			if (!exists)
			{
				return null;
			}

            return file.ReadTextFromFile("gis/mapconfig", key + ".json");
		}

		/// <summary>
		/// Writes under the lowercased key, so keys differing only in case share one file; a null
		/// key saves nothing.
		/// </summary>
		private static void SaveMapSettings(string json, string key)
		{
			if (key == null) return;
			key = key.ToLower();

			var file = Xamarin.Forms.DependencyService.Get<IFile>(Xamarin.Forms.DependencyFetchTarget.NewInstance);
            file.CreateFolders("gis");

			file.WriteTextToFile("gis/mapconfig", key + ".json", json);
		}
	}
}
