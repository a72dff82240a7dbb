/*
 * Extends the drawable contract with what a map backend reports: which zoom levels it handles for
 * given settings, and whether a point at x, y and zoom z is covered. It also reports which floor
 * levels exist, with an event when they change, and how large its cache is, with ClearCachedData
 * to drop it.
 */
using System;
using System.Collections.Generic;

namespace Com.Evletro.Common.Maps.Basic
{
    public interface IEvletroSkiaMapDrawingBackend: IEvletroSkiaMapDrawable
    {
        public bool CanHandleZoomlevel(EvletroMapSettings mapSettings, float zoomlevel);
        public int MaxSupportedZoomlevel(EvletroMapSettings mapSettings);
        public bool ContainsPoint(double x, double y, double z, EvletroMapSettings mapSettings);

        IEnumerable<int> AvailableLevels { get; }
        event EventHandler<AvailableLevelsChangedEventArgs> OnAvailableLevelsChangedEvent;

        bool IsRasterised { get; }
        bool IsHighDPI { get; }

        long CachedDataSize { get; }
        void ClearCachedData();

        void OnPause();
        void OnResume();
    }
}
