/*
 * Declares a drawable map layer that can be highlighted and hit-tested; HitTest takes a screen
 * point and a tolerance in meters and returns a sequence of layers.
 */
using Com.Evletro.Common.Util.Basic;
using System.Collections.Generic;

namespace Com.Evletro.Common.Maps.Basic
{
    public interface IEvletroSkiaMapLayer : IEvletroSkiaMapDrawable
    {
        IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Point p, int toleranceMeters, EvletroMapSimpleGeometryHelper geometry);   // Point p = Screen coordinates

        bool Highlighted
        {
            get;
            set;
        }
    }
}
