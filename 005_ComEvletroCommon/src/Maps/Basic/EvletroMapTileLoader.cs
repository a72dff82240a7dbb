/*
 * Loads map tiles of a generic image type T through three levels: a small in-memory cache keyed by
 * a packed ulong, tile files under "maps/" reached through IFile, and HTTP downloads. LoadMapTile
 * returns whatever is cached immediately (default when nothing is) and queues background work on a
 * scheduler that runs at most four tasks at once. When a tile arrives from disk or network, it is
 * decoded with the createFromBytes delegate and cached, and needsUpdateAction runs on the main
 * thread so the caller can ask again. _currentlyLoadingTiles stops duplicate loads of one key, and
 * a zoom change cancels queued work by swapping the CancellationTokenSource. Static methods
 * measure and prune the disk cache.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.Util.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Maps.Basic
{
    public class EvletroMapTileLoader<T>
    {
        /**************************************************************************
         * Members
         **************************************************************************/

        public T LastImage;
        /// <summary>
        /// When false, downloaded tiles are kept only in memory.
        /// </summary>
        public bool SaveTilesToDisk = true;
        /// <summary>
        /// 365 days in milliseconds, compared with differences of DateTimeHelper.Now() values. A
        /// cached tile older than this is still returned, but it is also reloaded.
        /// </summary>
        public long MaxInSessionTimeToLive = 365 * 24 * 60 * 60 * 1000L;


        /// <summary>
        /// Starts with 32 entries; RenderSizeChanged resizes it.
        /// </summary>
        Cache<ulong, CachedImage<T>> _localCache = new Cache<ulong, CachedImage<T>>(32);
        private Func<byte[], T> _createFromBytes;
        private ConcurrentDictionary<EvletroMapSettings.Sublayer, string> _cachedDirectories = new ConcurrentDictionary<EvletroMapSettings.Sublayer, string>();
        
        /// <summary>
        /// Keys with a load queued or running. Keys are removed when a load finishes or fails, and
        /// all are cleared by CancelAllRequests.
        /// </summary>
        private ConcurrentList<ulong> _currentlyLoadingTiles = new ConcurrentList<ulong>();

        
        /// <summary>
        /// Static, so every loader instance and the static cleanup methods share one file handler.
        /// </summary>
        private static readonly IFile _fileHandler = DependencyService.Get<IFile>(DependencyFetchTarget.NewInstance);
                
        LimitedConcurrencyLevelTaskScheduler _lctScheduler = new LimitedConcurrencyLevelTaskScheduler(4);

        /// <summary>
        /// Replaced on each CancelAllRequests. Tasks keep the token that was current when they were
        /// queued.
        /// </summary>
        CancellationTokenSource _tokenSource = new CancellationTokenSource();

        int _lastZoomlevel = -1;




        /**************************************************************************
         * Constructors
         **************************************************************************/

        public EvletroMapTileLoader(Func<byte[], T> createFromBytes)
        {
            _createFromBytes = createFromBytes;
        }




        /**************************************************************************
         * Public methods
         **************************************************************************/
                        
        public void RenderSizeChanged(int numberOfTiles)
        {
            // Holds four times the visible tile count; for example, 12 tiles gives 48 entries.
            _localCache.Resize(numberOfTiles * 4);
        }

        public T LoadMapTile(EvletroMapSettings.Layer layer, EvletroMapSettings.Sublayer sublayer, (int x, int y, int z) tile, Action needsUpdateAction)
        {
            
            // A change of zoom drops all pending loads, because they belong to the old zoom level.
            if (_lastZoomlevel != -1 && tile.z != _lastZoomlevel)
            {
                CancelAllRequests();
            }

            _lastZoomlevel = tile.z;
            

            var key = GetKey(layer, sublayer, tile);
            T image = default(T);

            // lock(this) guards the cache and the loading set against the background tasks, which
            // take the same lock.
            lock (this)
            {
                // return from cache
                if (_localCache.TryGetValue(key, out var cachedImage))
                {
                    LastImage = cachedImage.Image;
                    image = cachedImage.Image;

                    // A fresh entry is returned at once. A stale one falls through and is returned
                    // while a reload is queued.
                    if (DateTimeHelper.Now() - cachedImage.TimeStamp < MaxInSessionTimeToLive)
                        return image;
                }
                                    
                // A load for this key is already queued, so the cached image or default is
                // returned without queuing another.
                if (_currentlyLoadingTiles.Contains(key))
                    return image;

                _currentlyLoadingTiles.Add(key);
            }
                                    
            var token = _tokenSource.Token;
            
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // A task cancelled before it runs removes its key and throws. The catch below
                    // logs the exception.
                    if (token.IsCancellationRequested)
                    {
                        _currentlyLoadingTiles.Remove(key);
                        token.ThrowIfCancellationRequested();
                    }

                    // Disk is tried first and the network only when online. Offline, the key is
                    // simply freed so a later call can retry.
                    if (IsTileCachedLocally(sublayer, tile))
                    {
                        LoadTileFromLocalStorage(layer, sublayer, tile, needsUpdateAction);
                    }
                    else
                    {
                        if (Connectivity.NetworkAccess == NetworkAccess.Internet)
                        {
                            RequestTileFromServer(layer, sublayer, tile, needsUpdateAction);
                        }
                        else
                        {
                            lock (this) { _currentlyLoadingTiles.Remove(key); }
                        }
                    }
                }
                catch (Exception e)
                {
                    EvletroLogger.v("TILELOADER: LoadMapTile: " + key.ToString() + " exception: " + e.ToString());
                }
            }, token, TaskCreationOptions.None, _lctScheduler);

            return image;
        }

        public void CancelAllRequests()
        {
            lock (this)
            {
                _tokenSource.Cancel();
                _tokenSource = new CancellationTokenSource();
                _currentlyLoadingTiles.Clear();
            }
        }

        
        private void RequestTileFromServer(EvletroMapSettings.Layer layer, EvletroMapSettings.Sublayer sublayer, (int x, int y, int z) tile, Action needsUpdateAction)
        {
            // download tile, save it to local storage, put it into local cache
            var key = GetKey(layer, sublayer, tile);
            var url = EvletroMapTileLoader<T>.CreateTileUrl(sublayer, tile);

            if (url == null)
            {
                lock (this) { _currentlyLoadingTiles.Remove(key); }
                return;
            }

            EvletroLogger.d($"Requesting MapTile {url}");

            try
            {
                // Blocks the scheduler thread until the download completes. Failures throw out of
                // Wait and reach the catch below.
                var task = _httpClient.GetByteArrayAsync(url);
                task.Wait();

                if (task.IsCanceled)
                    return;
                    
                // The bytes are decoded before caching, so a decode exception also ends in the
                // catch and frees the key.
                var image = _createFromBytes(task.Result);

                lock (this)
                {
                    _localCache.Set(key, new CachedImage<T>()
                    {
                        Image = image,
                        TimeStamp = DateTimeHelper.Now()
                    });

                    _currentlyLoadingTiles.Remove(key);
                }


                // The raw downloaded bytes are written to disk after the cache is updated, so a
                // failed write still leaves the tile in memory.
                SaveTileToLocalStorage(layer, sublayer, tile, task.Result);


                MainThreadHelper.InvokeOnMainThread(needsUpdateAction);
            }
            catch
            {
                lock (this)
                {
                    _currentlyLoadingTiles.Remove(key);
                }
            }
        }

        private void LoadTileFromLocalStorage(EvletroMapSettings.Layer layer, EvletroMapSettings.Sublayer sublayer, (int x, int y, int z) tile, Action needsUpdateAction)
        {
            // load tile from local storage and put it into local cache

            var directory = GetTileCacheDirectory(sublayer) + "/" + tile.z;
            var file = tile.x + "_" + tile.y + "_" + tile.z;

            var key = GetKey(layer, sublayer, tile);
                        
            try
            {
                var stream = _fileHandler.OpenFileForRead(directory, file);

                // Copies the file into memory in 16 KB chunks before decoding.
                var buffer = new byte[16 * 1024];

                using var mem = new MemoryStream();
                int read;

                while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    mem.Write(buffer, 0, read);
                }

                if (mem.Length > 0)
                {
                    var image = _createFromBytes(mem.ToArray());

                    lock (this)
                    {
                        _localCache.Set(key, new CachedImage<T>()
                        {
                            Image = image,
                            TimeStamp = DateTimeHelper.Now()
                        });

                        _currentlyLoadingTiles.Remove(key);
                    }

                    MainThreadHelper.InvokeOnMainThread(needsUpdateAction);
                }
                mem.Dispose();
                stream.Dispose();
            }
            catch (Exception)
            {
                lock (this)
                {
                    _currentlyLoadingTiles.Remove(key);
                }
            }
        }

        private void SaveTileToLocalStorage(EvletroMapSettings.Layer layer, EvletroMapSettings.Sublayer sublayer, (int x, int y, int z) tile, byte[] data)
        {
            if (!SaveTilesToDisk)
                return;

            // The layout is maps/<directory key>/<z>/<x>_<y>_<z>; tile (5, 7, 3) is file "5_7_3"
            // in folder 3.
            var directory = GetTileCacheDirectory(sublayer) + "/" + tile.z;
            var file = tile.x + "_" + tile.y + "_" + tile.z;

            try
            {
                // If the folder cannot be created, an error is logged and nothing is written.
                if (!_fileHandler.CreateFolders(directory))
                {
                    EvletroLogger.e($"Could not create cache directory '{directory}/{file}'");
                    return;
                }

                var streamWrite = _fileHandler.OpenFileForWrite(directory, file);
               
                    streamWrite.Write(data, 0, data.Length);
                    streamWrite.Flush();
                    streamWrite.Dispose();
                


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Packs the tile into one number: layer from bit 0, sublayer from bit 3, z from bit 6, x
        /// from bit 11, y from bit 37. Keys stay distinct only while layer and sublayer indices are
        /// below 8, z is below 32 and x is below 2^26. Example: layer 1, sublayer 2, z 3, x 4, y 5
        /// gives 1 + 16 + 192 + 8192 + 687194767360 = 687194775761.
        /// </summary>
        private ulong GetKey(EvletroMapSettings.Layer layer, EvletroMapSettings.Sublayer sublayer, (int x, int y, int z) tile)
        {
            return (ulong)layer.Index
                + ((ulong)sublayer.Index << 3)
                + ((ulong)tile.z << 6)
                + ((ulong)tile.x << 11)
                + ((ulong)tile.y << 37);
        }        

        /// <summary>
        /// Computes the folder once per sublayer and reuses it. Returns null when the sublayer has
        /// no URLs.
        /// </summary>
        private string GetTileCacheDirectory(EvletroMapSettings.Sublayer sublayer)
        {
            if (sublayer == null || sublayer.Urls.Count == 0)
                return null;

            return _cachedDirectories.GetOrAdd(sublayer, arg =>
            {
                var key = GetTileCacheDirectoryKey(arg);
                return "maps/" + key;
            });
        }

        private static string GetTileCacheDirectoryKey(EvletroMapSettings.Sublayer sublayer)
        {
            if (sublayer == null || sublayer.Urls.Count == 0)
                return null;

            string key;

            var i = 0;

            do
            {
                key = sublayer.Urls[i];
            } while (string.IsNullOrEmpty(key) && i++ < sublayer.Urls.Count - 1);

            if (string.IsNullOrEmpty(key))
                return "";

            key = key.Substring(key.IndexOf("://", StringComparison.Ordinal) + 3);
            key = key.Replace("{s}", "_");

            var pos = key.IndexOf("{", StringComparison.Ordinal);

            if (pos != -1)
                key = key.Substring(0, pos);

            pos = key.LastIndexOf("/", StringComparison.Ordinal);

            if (pos != -1 && pos < key.Length)
                key = key.Substring(0, pos);

            key = key.Replace("/", "_");

            return key;
        }
        private bool IsTileCachedLocally(EvletroMapSettings.Sublayer sublayer, (int x, int y, int z) tile)
        {

            var dirKey = GetTileCacheDirectory(sublayer) + "/" + tile.z;
            var file = tile.x + "_" + tile.y + "_" + tile.z;

            return _fileHandler.FileExists(dirKey, file);
           
        }

        /// <summary>
        /// Picks the URL whose index equals the zoom, reusing the last URL for higher zooms; with 3
        /// URLs and z 5, urls[2] is used.
        /// </summary>
        public static string CreateTileUrl(EvletroMapSettings.Sublayer sublayer, (int x, int y, int z) tile)
        {
            if (sublayer == null)
                return null;

            var urls = sublayer.Urls;

            if (urls == null || urls.Count == 0)
                return null;

            var url = tile.z >= urls.Count ? urls[urls.Count - 1] : urls[tile.z];

            url = url.Replace("{x}", tile.x.ToString() ?? "");
            url = url.Replace("{y}", tile.y.ToString() ?? "");
            url = url.Replace("{z}", tile.z.ToString() ?? "");

            var range = 100; // 100->200->...

            // Rounds down to blocks of 100; x 257 gives colMin 200 and colMax 299. Rows work the
            // same way.
            var colMin = (tile.x / range) * range;
            var colMax = colMin + range - 1;

            url = url.Replace("{colMin}", colMin.ToString() ?? "");
            url = url.Replace("{colMax}", colMax.ToString() ?? "");

            var rowMin = (tile.y / range) * range;
            var rowMax = rowMin + range - 1;

            url = url.Replace("{rowMin}", rowMin.ToString() ?? "");
            url = url.Replace("{rowMax}", rowMax.ToString() ?? "");

            var subdomainIndex = 0;

            if (sublayer.Subdomains != null && sublayer.Subdomains.Count > 0)
            {
                // {s} is always replaced with the first subdomain.
                url = url.Replace("{s}", sublayer.Subdomains[subdomainIndex]);
            }

            return url;
        }



        /**************************************************************************
         * Static methods
         **************************************************************************/

        public static void DeleteTileCache()
        {
            // Deletes the whole "maps/" tree recursively, for every layer.
            _fileHandler.DeleteFolder("maps/", true);
        }

        public static void DeleteTilesOlderThan(int days)
        {
            DeleteTilesOlderThan(days, "maps");
        }

        /// <summary>
        /// Walks the folders recursively and uses last access time. Only whole days count: with
        /// days 30, a file 30.9 days old is kept.
        /// </summary>
        protected static void DeleteTilesOlderThan(int days, string relativePath)
        {
            foreach (var file in _fileHandler.GetFiles(relativePath, false))
            {
                var creationTime = _fileHandler.GetLastAccessTime(relativePath, file);

                if ((DateTime.Now - creationTime).Days > days)
                {
                    _fileHandler.DeleteFile(relativePath, file);
                }
            }

            foreach (var directory in _fileHandler.GetFolders(relativePath))
            {
                var path = relativePath + "/" + directory;
                DeleteTilesOlderThan(days, path);
            }
        }

        /// <summary>
        /// Decompresses gzip and deflate responses automatically and follows redirects.
        /// </summary>
        HttpClient _httpClient = new HttpClient(new HttpClientHandler()
        {
            AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
            AllowAutoRedirect = true
        });

        /// <summary>
        /// Returns the bytes used by all cached tiles, or by one sublayer's folder when a sublayer
        /// is given.
        /// </summary>
        public static long CachedDataSize(EvletroMapSettings.Sublayer layer = null)
        {
            var dir = "maps/";
            if (layer != null)
                dir += GetTileCacheDirectoryKey(layer);

            var directoryInfo = new DirectoryInfo(_fileHandler.GetAbsoluteFilePath(dir));
                
            return DirSize(directoryInfo);
        }

        /// <summary>
        /// Sums file sizes recursively. Returns 0 for a missing folder.
        /// </summary>
        static long DirSize(DirectoryInfo d)
        {
            long size = 0;

            if (!d.Exists)
                return 0;

            var fis = d.GetFiles();

            foreach (var fi in fis)
            {
                size += fi.Length;
            }

            var dis = d.GetDirectories();

            foreach (var di in dis)
            {
                size += DirSize(di);
            }

            return size;
        }
    }

    /// <summary>
    /// Holds a decoded tile with the DateTimeHelper.Now() value from when it was cached.
    /// LoadMapTile compares that time against MaxInSessionTimeToLive.
    /// </summary>
    public class CachedImage<T>
    {
        public long TimeStamp { get; set; }
        public T Image { get; set; }
    }
}
