/*
 * A map source of surrounding points. It draws into an EvletroMapDrawingContext with an Action
 * passed as setNeedsUpdateAction, reacts to viewport changes, returns layers hit near a point
 * within a tolerance in metres, and raises OnSurroundingPointsUpdated. The Point alias picks the
 * library's own Point type.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Gis;
using static Com.Evletro.Common.Efa.Gis.DrawClasses;
using Com.Evletro.Common.Util.Basic;
using Point = Com.Evletro.Common.Util.Basic.Point;

namespace Com.Evletro.Common.Maps.Basic
{
    public interface IEvletroMapSurroundingPointsLoader
    {
        void Draw(EvletroMapDrawingContext context, Action setNeedsUpdateAction);
        void OnHandleViewportChanged(object sender, ViewportChangedEventArgs e);
        IEnumerable<IEvletroSkiaMapLayer> HitTest(IEvletroMapView mapView, Point p, int toleranceMeters, EvletroMapSimpleGeometryHelper geometry);
        DrawClassCollection DrawClasses { get; }
        event EventHandler OnSurroundingPointsUpdated;
        void SetForceUpdate();
    }
}
