/*
 * Declares the contract of an interactive map view. Its camera state is centre, zoom level,
 * rotation and floor level. It also holds a drawing backend, a stack of layers drawn on it, child
 * views laid over the map, and events raised on initialization, taps, long presses, layout and
 * viewport changes. Callers move the camera directly through SetCenter, SetZoom and SetRotation,
 * each with a forceUpdate flag, or through the MoveTo overloads, whose longest form also takes a
 * running time in milliseconds. The view and its drawing backend both declare OnPause and
 * OnResume.
 */
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Location;
using System.Collections.Generic;
using Xamarin.Forms;
using static Com.Evletro.Common.Efa.Views.MapAdditionalElementsView;
using Point = Com.Evletro.Common.Util.Basic.Point;
using Rectangle = Com.Evletro.Common.Util.Basic.Rectangle;
using Size = Com.Evletro.Common.Util.Basic.Size;

namespace Com.Evletro.Common.Maps.Basic
{
    public interface IEvletroMapView
    {
        IEvletroSkiaMapDrawingBackend DrawingBackend { get; set; }
        IEvletroMapSurroundingPointsLoader SurroundingPointsLoader { get; set; }
        EvletroMapSettings MapSettings { get; set; }

        float Zoomlevel { get; set; }
        float Rotation { get; set; }
        float RotationDeg { get; set; }
        int Level { get; set; }
        Rectangle Viewport { get; }
        Size RenderSize { get; }
        Point Center { get; set; }
        AnimationCoordinator AnimationCoordinator { get; }

        bool DisplayCurrentLocation { get; set; }
        void UpdateCurrentPosition(EvletroPosition currentPosition, double rotationDeg);
        float PointPixelRatio { get; }
        bool Initialized { get; }
        void OnPause();
        void OnResume();
        void ForceLoadSurroundingPoints();
        void ForceRedraw();
        void SetCenter(double x, double y, bool forceUpdate = true);
        void SetZoom(double z, bool forceUpdate = true);
        /// <summary>
        /// SetRotation takes its angle in radians, as its parameter name rad says, while
        /// UpdateCurrentPosition takes its heading in degrees.
        /// </summary>
        void SetRotation(double rad, bool forceUpdate = true);
        void MoveTo(double x, double y);
        void MoveTo(double x, double y, double z);
        void MoveTo(double x, double y, double z, double runningTimeMS);


        IEnumerable<IEvletroSkiaMapLayer> Layers();
        void AddLayer(IEvletroSkiaMapLayer layer);
        void RemoveLayer(IEvletroSkiaMapLayer layer);

        View GetView();
        void AddChildView(View view);
        void RemoveChildView(View view);

        View GetAdditionalElementsView();
        void UpdateAdditionalElementsView(View view, AdditionalElementType type);
        void RemoveAdditionalElementsView(AdditionalElementType type);

        event System.EventHandler OnDidIntializeEvent;
        event System.EventHandler<ClickEventArgs> OnClickEvent;
        event System.EventHandler<LongPressEventArgs> OnLongPressEvent;
        event System.EventHandler<LayoutEventArgs> OnLayoutChildrenEvent;
        event System.EventHandler<ViewportChangedEventArgs> OnViewportChangedEvent;
        event System.EventHandler<ViewportChangedEventArgs> OnImportantViewportChangedEvent; // this event is fired always when viewport is changed. The parameters are optimiazed for reloading map data. So zooming out has a higher threshold for this event
        event System.EventHandler<ViewportChangedEventArgs> OnUserChangedMapViewport;
    }
}
