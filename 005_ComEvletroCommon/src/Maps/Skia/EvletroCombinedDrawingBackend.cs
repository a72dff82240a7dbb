/*
 * Combines several drawing backends and delegates drawing to one chosen by the truncated zoom
 * level. Each config pairs a minimum zoom level with a backend; the backend for a zoom is the last
 * config in array order whose minimum does not exceed it. Available levels, rasterisation and DPI
 * come from the backend used last. Capability checks and cache handling span all configured
 * backends.
 */
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Maps.Basic;

namespace Com.Evletro.Common.Maps.Skia
{
    public struct EvletroCombinedDrawingBackendConfig
    {
        public int MinZoomlevel { get; private set; }
        public IEvletroSkiaMapDrawingBackend Backend { get; private set; }

        public EvletroCombinedDrawingBackendConfig(int minZoomlevel, IEvletroSkiaMapDrawingBackend backend)
        {
            MinZoomlevel = minZoomlevel;
            Backend = backend;
        }
    }

    public class EvletroCombinedDrawingBackend : EvletroSkiaMapDrawingBackendBase
    {
        private IEvletroSkiaMapDrawingBackend _lastUsedDrawingBackend;
        private int _lastUsedZoomlevel;

        public EvletroCombinedDrawingBackendConfig[] Configs { get; private set; }

        public EvletroCombinedDrawingBackend(EvletroCombinedDrawingBackendConfig[] configs) : base() 
        {
            Configs = configs;
            foreach (var config in Configs)
            {
                // Level changes and update requests of every child are forwarded through this
                // backend, so listeners only need to subscribe here.
                config.Backend.OnAvailableLevelsChangedEvent += FireAvailableLevelsEvent;
                config.Backend.SetUpdateAction(SetNeedsUpdate);
            }
            _lastUsedZoomlevel = 0;
            // Starting at zoom 0 requires a config with MinZoomlevel of 0 or less, since Last
            // throws when nothing matches.
            _lastUsedDrawingBackend = BackendForZoomlevel(_lastUsedZoomlevel);
        }

        private IEvletroSkiaMapDrawingBackend BackendForZoomlevel(int zoomlevel)
        {
            // Example with configs {0, A} and {10, B}: zoom 5 matches only A, zoom 12 matches both
            // and the later B wins.
            return Configs.Last(arg => arg.MinZoomlevel <= zoomlevel).Backend;
        }

        protected override bool CanHandleZoomlevel(EvletroMapSettings mapSettings, float zoomlevel)
        {
            return Configs.Any(arg => arg.Backend.CanHandleZoomlevel(mapSettings,zoomlevel));
        }

        protected override int MaxSupportedZoomlevel(EvletroMapSettings mapSettings)
        {
            return Configs.Max(arg => arg.Backend.MaxSupportedZoomlevel(mapSettings));
        }

        protected override bool ContainsPoint(double x, double y, double z, EvletroMapSettings mapSettings)
        {
            return Configs.Any(arg => arg.Backend.ContainsPoint(x,y,z,mapSettings));
        }

        /// <summary>
        /// Follows the active backend, so the reported levels can change when DrawObjects switches
        /// backends.
        /// </summary>
        public override IEnumerable<int> AvailableLevels
        {
            get
            {
                return _lastUsedDrawingBackend.AvailableLevels;
            }
        }

        public override bool IsRasterised
        {
            get
            {
                return _lastUsedDrawingBackend.IsRasterised;
            }
        }

        public override bool IsHighDPI
        {
            get
            {
                return _lastUsedDrawingBackend.IsHighDPI;
            }
        }

        /// <summary>
        /// Summed over all backends, not only the active one.
        /// </summary>
        public override long CachedDataSize => Configs.Sum(arg => arg.Backend.CachedDataSize);

        public override void ClearCachedData()
        {
            foreach (var config in Configs)
            {
                config.Backend.ClearCachedData();
            }
        }

        protected override void DrawObjects(EvletroMapDrawingContext context)
        {
            int roundedZoomLevel = (int) context.Zoomlevel;
            // The backend is re-chosen only when the integer zoom changes, and the levels event
            // fires only when that choice actually differs.
            if (_lastUsedZoomlevel != roundedZoomLevel)
            {
                _lastUsedZoomlevel = roundedZoomLevel;
                var newBackend = BackendForZoomlevel(_lastUsedZoomlevel);
                if (_lastUsedDrawingBackend != newBackend)
                {
                    // Backend changed, so also levels need update.
                    _lastUsedDrawingBackend = newBackend;
                    FireAvailableLevelsEvent(this,new AvailableLevelsChangedEventArgs(AvailableLevels));
                }
            }
           
            _lastUsedDrawingBackend.DrawObjects(context);
        }

        public override void OnPause()
        {
           base.OnPause();
           // Only the active backend is paused and resumed; the others are not notified.
           _lastUsedDrawingBackend.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
            _lastUsedDrawingBackend.OnResume();
        }
    }
}
