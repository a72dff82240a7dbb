/*
 * Hosts a SkiaSharp canvas inside an AbsoluteLayout and turns map state (a world-coordinate
 * center, a fractional zoom, rotation, level and map settings) into layered drawing and gesture
 * results. Setters and gesture handlers change that state. FireViewportChangedEvent then passes
 * the new viewport to the viewport helper, and SetNeedsUpdate asks for a throttled redraw. Paint
 * builds one drawing context per frame and hands it to the backend, the layers, the
 * surrounding-points loader and the current-location layer, in that order. Nothing redraws and no
 * viewport event fires until the first Paint that finds MapSettings set, which marks the view
 * Initialized; animations run on an AnimationCoordinator, and any canvas touch cancels them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Size = Com.Evletro.Common.Util.Basic.Size;
using Point = Com.Evletro.Common.Util.Basic.Point;
using Rectangle = Com.Evletro.Common.Util.Basic.Rectangle;

namespace Com.Evletro.Common.Maps.Skia
{
    /// <summary>
    /// Renders a vector map using SkiaSharp.
    ///
    /// Layers are stacked in the follwing order (from to bottom):
    ///
    ///     - DrawingBackend (e.g. OpenstreetmapLayer)
    ///     - List of layers in added order of the drawmethod "DrawLineObjects"
    ///     - SurroundingPointsLoader if AppConfig.Instance.Map_DrawSurroundingPointsOnTop == false
    ///     - List of layers in added order of the drawmethod "DrawObjects"
    ///     - SurroundingPointsLoader if AppConfig.Instance.Map_DrawSurroundingPointsOnTop == true
    ///     - CurrentPositionLayer
    /// </summary>
    public class EvletroSkiaMapView : AbsoluteLayout, IEvletroMapView
    {
        /// <summary>
        /// Provides the base map, the maximum zoom, the point bounds checks and the available
        /// levels. Most movement and zoom methods dereference it without a null check, so it must
        /// be assigned before MapSettings is used.
        /// </summary>
        private IEvletroSkiaMapDrawingBackend _drawingBackend;
        private IEvletroMapSurroundingPointsLoader _surroundingPointsLoader;
        private EvletroMapSettings _mapSettings;

        /// <summary>
        /// Fractional zoom. Viewport and the scale lookups truncate it to an int, so 12.7 reads the
        /// scale table at index 12.
        /// </summary>
        private float _zoomlevel;
        /// <summary>
        /// Stays empty until the first Paint stores the real surface size. RenderSize falls back to
        /// an estimate until then.
        /// </summary>
        private Size _renderSize = Size.Empty;
        /// <summary>
        /// World-coordinate center of the view. It is a mutable struct field, so SetCenter and
        /// TranslateCenterByLayerDistance write X and Y directly.
        /// </summary>
        private Point _center = Point.Zero;
        private float _rotation;
        private int _level;

        /// <summary>
        /// A value of -1 means the ratio has not been measured yet. PointPixelRatio keeps measuring
        /// while the stored value is 1 or less.
        /// </summary>
        private float _pointPixelRatio = -1f;

        public event EventHandler OnDidIntializeEvent;

        public event EventHandler<ViewportChangedEventArgs> OnViewportChangedEvent
        {
            // Subscribers attach to the helper rather than to this view, so the helper decides
            // when and how often they are called.
            add { _viewportEventHelper.RegularViewportChangeEvent += value; }
            remove { _viewportEventHelper.RegularViewportChangeEvent -= value; }
        }

        public event EventHandler<ViewportChangedEventArgs> OnImportantViewportChangedEvent
        {
            // The surrounding-points loader attaches here, so it only receives the viewport
            // changes that the helper raises as significant.
            add { _viewportEventHelper.SignificantViewportChangeEvent += value; }
            remove { _viewportEventHelper.SignificantViewportChangeEvent -= value; }
        }

        public event EventHandler<ClickEventArgs> OnClickEvent;
        public event EventHandler<LongPressEventArgs> OnLongPressEvent;
        public event EventHandler<LayoutEventArgs> OnLayoutChildrenEvent;
        public event EventHandler<ViewportChangedEventArgs> OnUserChangedMapViewport;

        /// <summary>
        /// Holds the layers in insertion order. Paint and the hit tests walk them in this order,
        /// which sets their stacking and the order of tap hits.
        /// </summary>
        private IList<IEvletroSkiaMapLayer> _layers = new ConcurrentList<IEvletroSkiaMapLayer>();

        /// <summary>
        /// Every viewport change passes through this helper. The view's two public viewport events
        /// are forwarded to its regular and significant events.
        /// </summary>
        private EvletroMapViewportChangedHelper _viewportEventHelper =
            new EvletroMapViewportChangedHelper(500);

        public IEvletroSkiaMapDrawingBackend DrawingBackend
        {
            get => _drawingBackend;
            set
            {
                // Detaches the previous backend so it no longer triggers redraws or level-button
                // rebuilds for this view.
                if (_drawingBackend != null)
                {
                    _drawingBackend.OnAvailableLevelsChangedEvent -= OnAvailableLevelsChanged;
                    _drawingBackend.SetUpdateAction(null);
                }

                // The new value is dereferenced right away, so assigning null throws.
                _drawingBackend = value;
                _drawingBackend.OnAvailableLevelsChangedEvent += OnAvailableLevelsChanged;
                _drawingBackend.SetUpdateAction(SetNeedsUpdate);
                // The level buttons are rebuilt from the new backend's AvailableLevels, and a
                // redraw is requested. Before Initialized, the redraw request is dropped.
                UpdateLevelButtons();
                SetNeedsUpdate();
            }
        }

        public IEvletroMapSurroundingPointsLoader SurroundingPointsLoader
        {
            get =>  _surroundingPointsLoader;
            set
            {
                if (_surroundingPointsLoader != null)
                {
                    // Unhooks the old loader from both directions: viewport changes going into it
                    // and update notifications coming out of it.
                    OnImportantViewportChangedEvent -= _surroundingPointsLoader.OnHandleViewportChanged;
                    _surroundingPointsLoader.OnSurroundingPointsUpdated -= OnSurroundingPointsUpdated;
                }

                _surroundingPointsLoader = value;

                if (_surroundingPointsLoader != null)
                {
                    // The loader is fed only significant viewport changes.
                    // ForceLoadSurroundingPoints also calls it directly.
                    OnImportantViewportChangedEvent += _surroundingPointsLoader.OnHandleViewportChanged;
                    _surroundingPointsLoader.OnSurroundingPointsUpdated += OnSurroundingPointsUpdated;
                }

                SetNeedsUpdate();
            }
        }

        public EvletroMapSettings MapSettings
        {
            get => _mapSettings;
            set
            {
                // The value is stored before the null check, so MapSettings can be cleared.
                // Clearing it triggers no redraw, and most methods then return early.
                _mapSettings = value;

                if (value == null)
                {
                    return;
                }

                if (_currentLocationLayer != null)
                {
                    // The location layer is told which coordinate reference system is active, by
                    // its code.
                    _currentLocationLayer.MapName = value.Crs.Code;
                }

                UpdateCopyright(_mapSettings);
                SetNeedsUpdate();
            }
        }

        public float Zoomlevel
        {
            get => _zoomlevel;
            set
            {
                // Without settings there are no zoom limits, so the raw value is stored unclamped.
                // SetZoom clamps it once settings exist.
                if (MapSettings == null)
                {
                    _zoomlevel = value;
                    return;
                }

                SetZoom(value, true);
            }
        }

        public float Rotation
        {
            get => _rotation;
            set
            {
                // The angle is normalised before storage, so the getter may return a different but
                // equivalent angle to the one assigned.
                _rotation = (float)EvletroMapGeometryHelper.NormalizeRad(value);
                FireViewportChangedEvent();
            }
        }

        public float RotationDeg
        {
            // Converts between radians and degrees; for example, RotationDeg 90 stores about
            // 1.5708 radians.
            get => Rotation * 180f / (float)Math.PI;
            set => Rotation = value * (float)Math.PI / 180f;
        }

        public int Level
        {
            get => _level;
            set
            {
                // Assigning the current level does nothing, which stops the button click handler
                // from rebuilding twice.
                if (value == _level)
                {
                    return;
                }

                _level = value;
                UpdateLevelButtons();
                SetNeedsUpdate();
            }
        }

        /// <summary>
        /// Uses RenderSize, which is the surface size from the last Paint once the first frame has
        /// been drawn.
        /// </summary>
        public Rectangle Viewport => ViewportWithRenderSize(RenderSize);

        /// <summary>
        /// Derives the visible world rectangle. The map scale at the truncated zoom is divided by a
        /// layer scale from the zoom and PointPixelRatio, giving world units per device pixel, and
        /// the render size is multiplied by it. For example, a 1000x500 render size with a factor
        /// of 2 gives a 2000x1000 rectangle centred on Center.
        /// </summary>
        private Rectangle ViewportWithRenderSize(Size renderSize)
        {
            if (MapSettings == null)
            {
                // Returns an empty rectangle when no settings exist, so callers get zero size
                // instead of an exception.
                return new Rectangle();
            }

            var imageScale = MapSettings.Crs.Scales[(int)Zoomlevel];
            var layerScale = EvletroMapGeometryHelper.LayerSpecificScale(Zoomlevel, PointPixelRatio);

            var currentLayerScale = imageScale / layerScale;
            
            var size = new Size(renderSize.Width * currentLayerScale, renderSize.Height * currentLayerScale);

            return new Rectangle(new Point(Center.X - size.Width / 2, Center.Y - size.Height / 2), size);
        }

        public Size RenderSize
        {
            get
            {
                // After the first Paint, the real surface size is returned and the estimate below
                // is skipped.
                if (!_renderSize.IsEmpty())
                {
                    return _renderSize;
                }

                var widthCss = _canvasView.Width;
                var heightCss = _canvasView.Height;

                // Xamarin.Forms reports -1 for Width and Height before layout, so an empty size is
                // returned until the view has been laid out.
                if (widthCss < 0 || heightCss < 0)
                {
                    return Size.Empty;
                }

                // On Android and iOS the layout size is in points and is multiplied by the device
                // pixel density. On other platforms, points are taken as pixels.
                var density = 1.0;

                if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.iOS)
                {
                    density = DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.NewInstance)
                        .PixelDensity;
                }

                return new Size(widthCss * density, heightCss * density);
            }
        }

        public Point Center
        {
            get => _center;
            set
            {
                // Points the backend rejects at the current zoom are silently ignored, with no
                // clamping to the nearest valid point.
                if (_mapSettings == null || !DrawingBackend.ContainsPoint(value.X, value.Y, _zoomlevel, MapSettings))
                {
                    return;
                }

                _center = value;
                FireViewportChangedEvent();
            }
        }

        public AnimationCoordinator AnimationCoordinator => _animationCoordinator;

        /// <summary>
        /// Created in the constructor with this view. Movement methods and touch handlers clear and
        /// queue animations on it.
        /// </summary>
        private AnimationCoordinator _animationCoordinator;

        private bool _displayCurrentLocation;

        public bool DisplayCurrentLocation
        {
            get => _displayCurrentLocation;
            set
            {
                // The flag is stored even before the location layer exists. The layer only
                // receives it when it is present.
                _displayCurrentLocation = value;
                if (_currentLocationLayer != null)
                {
                    _currentLocationLayer.LocationTrackingEnabled = value;
                }
            }
        }

        public float PointPixelRatio
        {
            get
            {
                // The ratio is device pixels per layout point, measured as RenderSize width over
                // canvas width. For example, 1080 / 360 gives 3.
                if (_pointPixelRatio <= 1f)
                {
                    var ratio = (float) (RenderSize.Width / _canvasView.Width);

                    // Values outside 1 to 5 are rejected, which covers the empty or negative sizes
                    // before layout. The field then keeps its -1 and is measured again on the next
                    // read.
                    if (ratio >= 1f && ratio <= 5f)
                    {
                        _pointPixelRatio = ratio;
                    }
                }

                return _pointPixelRatio;
            }
        }

        /// <summary>
        /// Set only by Paint, on the first frame drawn while MapSettings is not null.
        /// </summary>
        public bool Initialized { get; private set; }

        private View _canvasView;
        /// <summary>
        /// Set by CreateSkiaView to the chosen canvas's InvalidateSurface. SetNeedsUpdate runs it
        /// on the main thread.
        /// </summary>
        private Action _redraw;

        /// <summary>
        /// Paints the viewport outline in Paint. Because the color is transparent, the stroke does
        /// not show.
        /// </summary>
        SKPaint _transparentStrokePaint = new SKPaint
        {
            Style = SKPaintStyle.Stroke,
            Color = SKColors.Transparent,
            StrokeWidth = 5
        };

        SKColor _backgroundColor = SKColors.LightGray;

        /// <summary>
        /// Shows the attribution text. The constructor registers it in the additional-elements
        /// view, and UpdateCopyright may also add it directly to Children.
        /// </summary>
        private CopyrightView _copyrightView = CopyrightView.CreateInstance();
        private MapAdditionalElementsView _additionalElementsView = MapAdditionalElementsView.CreateInstance();
        private EvletroSkiaCurrentLocationLayer _currentLocationLayer;
        /// <summary>
        /// Holds one round button per backend level. UpdateLevelButtons adds it to Children or
        /// removes it, and LayoutChildren places it.
        /// </summary>
        private StackLayout _buttonLayout = new StackLayout {Spacing = 2};

        public EvletroSkiaMapView()
        {
            // The map and its bottom element strip are kept out of the accessibility tree.
            SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            _additionalElementsView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);

            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            // The canvas is created first, so _redraw is set before any layer or backend can
            // request an update.
            _canvasView = CreateSkiaView();
            _canvasView.VerticalOptions = LayoutOptions.FillAndExpand;
            _canvasView.HorizontalOptions = LayoutOptions.FillAndExpand;
            Children.Add(_canvasView);

            _currentLocationLayer = new EvletroSkiaCurrentLocationLayer();
            // The location layer's own change notifications go through the same throttled redraw
            // as the other layers.
            _currentLocationLayer.SetUpdateAction(SetNeedsUpdate);

            _animationCoordinator = new AnimationCoordinator(this);

            Children.Add(_additionalElementsView);
            // Anchors the additional-elements strip to the bottom edge at full width: X 0 and Y 1
            // are proportional, width 1 is proportional, and the height is measured automatically.
            SetLayoutBounds(_additionalElementsView, new Xamarin.Forms.Rectangle(0, 1, 1, AbsoluteLayout.AutoSize));
            SetLayoutFlags(_additionalElementsView, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional | AbsoluteLayoutFlags.YProportional);

            _additionalElementsView.UpdateView(_copyrightView, MapAdditionalElementsView.AdditionalElementType.Copyright);
        }

        public View GetView()
        {
            return this;
        }

        public void AddChildView(View view)
        {
            // Overlays added from outside are also kept out of the accessibility tree.
            view.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            Children.Add(view);
        }

        public void RemoveChildView(View view)
        {
            Children.Remove(view);
        }

        public View GetAdditionalElementsView()
        {
            return _additionalElementsView;
        }

        public void UpdateAdditionalElementsView(View view,
            MapAdditionalElementsView.AdditionalElementType type)
        {
            // These null checks guard the field, even though the field is initialised at
            // construction.
            if (_additionalElementsView == null)
            {
                return;
            }
            
            _additionalElementsView.UpdateView(view, type);
        }

        public void RemoveAdditionalElementsView(
            MapAdditionalElementsView.AdditionalElementType type)
        {
            if (_additionalElementsView == null)
            {
                return;
            }
            
            _additionalElementsView.RemoveView(type);
        }

        public IEnumerable<IEvletroSkiaMapLayer> Layers()
        {
            // Returns the live layer list itself, so callers see later additions and removals.
            return _layers;
        }

        public void AddLayer(IEvletroSkiaMapLayer layer)
        {
            if (layer == null)
            {
                return;
            }

            // Gives the layer the throttled redraw callback, so the layer can ask for a new frame
            // when its data changes.
            layer.SetUpdateAction(SetNeedsUpdate);
            _layers.Add(layer);
            SetNeedsUpdate();
        }

        public void AddLayers(IEnumerable<IEvletroSkiaMapLayer> layers)
        {
            if (layers == null)
            {
                return;
            }

            // Null entries are skipped. One redraw is requested after the whole batch, not one per
            // layer.
            foreach (var layer in layers)
            {
                if (layer == null)
                {
                    continue;
                }

                layer.SetUpdateAction(SetNeedsUpdate);
                _layers.Add(layer);
            }
            
            SetNeedsUpdate();
        }

        public void RemoveLayer(IEvletroSkiaMapLayer layer)
        {
            if (layer == null)
            {
                return;
            }

            _layers.Remove(layer);
            SetNeedsUpdate();
        }

        public void RemoveLayers(IEnumerable<IEvletroSkiaMapLayer> layers)
        {
            if (layers == null)
            {
                return;
            }

            foreach (var layer in layers)
            {
                // Null entries are skipped, and removing a layer that was never added has no
                // effect.
                if (layer != null)
                {
                    _layers.Remove(layer);
                }
            }
            
            SetNeedsUpdate();
        }

        /// <summary>
        /// Forces map view to reload surrounding points from configured points loader.
        /// </summary>
        public void ForceLoadSurroundingPoints()
        {
            // Without settings there is no coordinate reference system code for the event
            // arguments, so nothing is loaded.
            if (MapSettings == null)
            {
                return;
            }
            
            // Sets the loader's force flag first, then fires the regular viewport path, then calls
            // the loader directly. The direct call lets the loader run even when the viewport
            // helper does not raise a significant change.
            SurroundingPointsLoader?.SetForceUpdate();
            FireViewportChangedEvent();
            SurroundingPointsLoader?.OnHandleViewportChanged(this,
                new ViewportChangedEventArgs(Viewport, Zoomlevel, MapSettings.Crs.Code));
        }

        public void ForceRedraw()
        {
            SetNeedsUpdate();
        }

        /// <summary>
        /// Map movements
        /// </summary>
        public void SetCenter(double x, double y, bool forceUpdate = true)
        {
            // Same bounds rule as the Center setter. With forceUpdate false, the center changes
            // without an event or redraw.
            if (_mapSettings == null || !DrawingBackend.ContainsPoint(x, y, _zoomlevel, MapSettings))
            {
                return;
            }

            _center.X = x;
            _center.Y = y;

            if (forceUpdate)
            {
                FireViewportChangedEvent();
            }
        }

        public void SetZoom(double z, bool forceUpdate = true)
        {
            if (MapSettings == null)
            {
                return;
            }

            // The lower limit comes from the settings, and the upper limit comes from what the
            // backend says it supports for these settings.
            var minZoom = MapSettings.MinZoom;
            var maxZoom = DrawingBackend.MaxSupportedZoomlevel(MapSettings);

            // Out-of-range zooms are clamped, not rejected. For example, with limits 3 and 18, a
            // request for 20 stores 18.
            z = MathHelper.Clamp(z, minZoom, maxZoom);

            _zoomlevel = (float) z;

            if (forceUpdate)
            {
                FireViewportChangedEvent();
            }
        }

        /// <summary>
        /// Unlike SetCenter and SetZoom, this defaults to no event and no redraw, so callers must
        /// pass true or trigger an update some other way.
        /// </summary>
        public void SetRotation(double rad, bool forceUpdate = false)
        {
            _rotation = (float) EvletroMapGeometryHelper.NormalizeRad(rad);
            
            if (forceUpdate)
            {
                FireViewportChangedEvent();
            }
        }

        public void UpdateCurrentPosition(EvletroPosition currentPosition, double rotationDeg)
        {
            // Position updates are dropped while location display is off. OnPause turns it off.
            if (!DisplayCurrentLocation)
            {
                return;
            }

            if (currentPosition != null)
            {
                _currentLocationLayer.SetPosition(currentPosition);
            }

            // double.MaxValue means no heading is supplied; only smaller values are passed to the
            // layer.
            if (rotationDeg < double.MaxValue)
            {
                _currentLocationLayer.SetRotation(rotationDeg);
            }
            
        }

        public void MoveTo(double x, double y)
        {
            if (MapSettings == null || !DrawingBackend.ContainsPoint(x, y, _zoomlevel, MapSettings))
            {
                return;
            }

            // Any running animation is cancelled before the 400 ms scroll starts. When the scroll
            // finishes, surrounding points are reloaded for the new area.
            AnimationCoordinator.RemoveAllAnimations();
            AnimationCoordinator.AddAnimation(new MapScrollAnimation(Center, new Point(x, y), 400)
            {
                Finished = ForceLoadSurroundingPoints
            });
        }

        public void MoveTo(double x, double y, double z)
        {
            // The target point is checked against the target zoom z, not the current zoom.
            if (MapSettings == null || !DrawingBackend.ContainsPoint(x, y, z, MapSettings))
            {
                return;
            }

            AnimationCoordinator.RemoveAllAnimations();
            AnimationCoordinator.AddAnimation(new MapScrollAnimation(Center, new Point(x, y), 400)
            {
                Finished = ForceLoadSurroundingPoints
            });
            // The zoom runs alongside the scroll and is not cancelable. Both animations reload
            // surrounding points when they finish.
            AnimationCoordinator.AddAnimation(new MapZoomAnimation(Zoomlevel, z, 400)
            {
                Cancelable = false,
                Finished = ForceLoadSurroundingPoints
            });
        }

        public void MoveTo(double x, double y, double z, double runningTimeMS)
        {
            // This overload checks the point against MapSettings itself at the truncated target
            // zoom, instead of asking the backend.
            if (MapSettings == null || !MapSettings.ContainsPoint(x, y, (int) z))
            {
                return;
            }

            AnimationCoordinator.RemoveAllAnimations();

            var worldCoords = new Point(x, y);
            // The caller supplies the duration, which is shared by the scroll and the zoom
            // animation.
            AnimationCoordinator.AddAnimation(new MapScrollAnimation(Center, worldCoords, runningTimeMS)
            {
                Finished = ForceLoadSurroundingPoints
            });
            AnimationCoordinator.AddAnimation(new MapZoomAnimation(Zoomlevel, z, runningTimeMS)
            {
                Cancelable = false,
                Finished = ForceLoadSurroundingPoints
            });
        }

        /// <summary>
        /// Map Gestures
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="isDevicePixels"></param>
        public void OnSingleTap(float x, float y, bool isDevicePixels)
        {
            if (MapSettings == null)
            {
                return;
            }

            // The ratio is read once, so the conversion and the geometry helper use the same
            // value.
            var pointPixelRatio = PointPixelRatio;
            
            if (!isDevicePixels)
            {
                // Point input is scaled to device pixels. For example, at ratio 3 a tap at (100,
                // 50) becomes (300, 150).
                x *= pointPixelRatio;
                y *= pointPixelRatio;
            }

            // The tap is rotated back by the map rotation around the render center, so it lines up
            // with the unrotated viewport before conversion to world coordinates.
            EvletroMapGeometryHelper.RotateF(ref x, ref y, (float) RenderSize.Width / 2f,  (float) RenderSize.Height / 2f, -Rotation);
            var geometryHelper = new EvletroMapSimpleGeometryHelper(Viewport, RenderSize, Zoomlevel, MapSettings,pointPixelRatio, Rotation);

            var worldPoint = new Point(x, y);
            geometryHelper.ViewportToWorld(ref worldPoint.X, ref worldPoint.Y, RenderSize, Center);

            // A 20-pixel touch tolerance is converted to world units and truncated to an int for
            // the hit tests.
            var searchRadius = (int) geometryHelper.PixelToWorld(20);

            var hitObjects = new List<IEvletroSkiaMapLayer>();

            // Surrounding-point hits come first in the list, followed by layer hits in layer
            // order.
            if (SurroundingPointsLoader != null)
            {
                var surroundingPointsHit = SurroundingPointsLoader.HitTest(this, worldPoint, searchRadius, geometryHelper);

                if (surroundingPointsHit != null)
                {
                    hitObjects.AddRange(surroundingPointsHit);
                }
            }

            var layerHit = _layers.SelectMany((arg) => arg.HitTest(this, worldPoint, searchRadius, geometryHelper)).ToList();

            hitObjects.AddRange(layerHit);

            // The click event fires even when nothing was hit, with an empty list and the world
            // point of the tap.
            OnClickEvent?.Invoke(this, new ClickEventArgs(hitObjects, worldPoint, MapSettings.Crs.Code));
        }

        public void OnDoubleTap(float x, float y, bool isDevicePixels)
        {
            if (MapSettings == null)
            {
                return;
            }

            var pointPixelRatio = PointPixelRatio;
            
            if (!isDevicePixels)
            {
                x *= pointPixelRatio;
                y *= pointPixelRatio;
            }

            // Uses the same point-to-world conversion as OnSingleTap, so the scroll target is the
            // tapped world location.
            EvletroMapGeometryHelper.RotateF(ref x, ref y, (float) RenderSize.Width / 2f, (float) RenderSize.Height / 2f, -Rotation);

            var worldPoint = new Point(x, y);
            var geometryHelper = new EvletroMapSimpleGeometryHelper(Viewport, RenderSize, Zoomlevel, MapSettings, pointPixelRatio, Rotation);
            geometryHelper.ViewportToWorld(ref worldPoint.X, ref worldPoint.Y, RenderSize, Center);

            AnimationCoordinator.RemoveAllAnimations();

            // Zooms in one step only if the backend can handle the next whole level. The target is
            // the next integer, capped at MaxZoom, so 12.4 animates to 13.
            if (DrawingBackend.CanHandleZoomlevel(MapSettings, (int) (Zoomlevel + 1)))
            {
                AnimationCoordinator.AddAnimation(new MapZoomAnimation(Zoomlevel, Math.Min((int) (Zoomlevel + 1.0), MapSettings.MaxZoom), 400)
                {
                    Cancelable = false,
                    Finished = ForceLoadSurroundingPoints
                });
            }

            // The scroll to the tapped point is queued even when no zoom step is possible.
            AnimationCoordinator.AddAnimation(new MapScrollAnimation(Center, worldPoint, 400)
            {
                Finished = ForceLoadSurroundingPoints
            });

            OnUserChangedMapViewport?.Invoke(this, new ViewportChangedEventArgs(Viewport, Zoomlevel, MapSettings.Crs.Code));
        }

        public void OnTwoFingerTap()
        {
            if (MapSettings == null)
            {
                return;
            }

            float newZoom = Zoomlevel;

            // Steps out to a whole zoom level. A fraction above 0.5 drops to its own integer (12.7
            // goes to 12); otherwise one more level is removed (12.3 and 12.0 both go to 11).
            if (newZoom - (int) newZoom > 0.5)
            {
                newZoom = (int) Zoomlevel;
            }
            else
            {
                newZoom = (int) (newZoom - 1);
            }

            AnimationCoordinator.RemoveAllAnimations();
            // The target is floored at 0, not at MapSettings.MinZoom. The zoom animation is not
            // cancelable.
            AnimationCoordinator.AddAnimation(new MapZoomAnimation(Zoomlevel, Math.Max(0, newZoom), 400)
            {
                Cancelable = false,
                Finished = ForceLoadSurroundingPoints
            });

            OnUserChangedMapViewport?.Invoke(this, new ViewportChangedEventArgs(Viewport, Zoomlevel, MapSettings.Crs.Code));
        }

        public void OnLongPress(float x, float y, bool isDevicePixels)
        {
            if (MapSettings == null)
            {
                return;
            }

            var pointPixelRatio = PointPixelRatio;
            
            if (!isDevicePixels)
            {
                x *= pointPixelRatio;
                y *= pointPixelRatio;
            }

            // Same conversion as OnSingleTap, without the hit test. Only the world point and the
            // reference system code are reported.
            EvletroMapGeometryHelper.RotateF(ref x, ref y, (float) RenderSize.Width / 2f, (float) RenderSize.Height / 2f, -Rotation);

            var worldPoint = new Point(x, y);
            var geometryHelper = new EvletroMapSimpleGeometryHelper(Viewport, RenderSize, Zoomlevel, MapSettings, pointPixelRatio, Rotation);
            geometryHelper.ViewportToWorld(ref worldPoint.X, ref worldPoint.Y, RenderSize, Center);

            OnLongPressEvent?.Invoke(this, new LongPressEventArgs(worldPoint, MapSettings.Crs.Code));
        }

        public void OnPan(float distanceX, float distanceY, bool isDevicePixels)
        {
            // A zero movement returns early and fires no user-change event.
            if (MapSettings == null || (distanceX == 0 && distanceY == 0))
            {
                return;
            }

            // The drag vector is rotated around the origin, not the screen center, because it is a
            // distance and not a position.
            EvletroMapGeometryHelper.RotateF(ref distanceX, ref distanceY, 0, 0, -Rotation);

            var multiplier = 1.0f;

            if (!isDevicePixels)
            {
                // Unlike the taps, which multiply only when the input is in points, the multiplier
                // stays 1 here for device-pixel input.
                multiplier = PointPixelRatio;
            }

            distanceX *= multiplier;
            distanceY *= multiplier;

            TranslateCenterByLayerDistance(distanceX, distanceY);
            OnUserChangedMapViewport?.Invoke(this, new ViewportChangedEventArgs(Viewport, Zoomlevel, MapSettings.Crs.Code));
        }
        
        private void TranslateCenterByLayerDistance(float x, float y)
        {
            // Panning before the first frame is ignored, because the scales depend on the measured
            // render size.
            if (!Initialized || MapSettings == null)
            {
                return;
            }

            var imageScale = MapSettings.MapScaleForZoomlevel((int) Zoomlevel);
            var layerScale  = EvletroMapGeometryHelper.LayerSpecificScale(Zoomlevel, PointPixelRatio);
            
            // World units per device pixel, the same factor Viewport uses. For example, a 10-pixel
            // drag at factor 2 moves the center by 20 world units.
            var translationMultiplier = imageScale / layerScale;

            var offsetX = x * translationMultiplier;
            var offsetY = y * translationMultiplier;

            // The offset is subtracted, so dragging the content right moves the center left.
            var newX = _center.X - offsetX;
            var newY = _center.Y - offsetY;

            // A move that would leave the backend's bounds is dropped completely, with no partial
            // move along one axis.
            if (DrawingBackend.ContainsPoint(newX, newY, _zoomlevel, MapSettings))
            {
                _center.X = newX;
                _center.Y = newY;
                FireViewportChangedEvent();
            }
        }

        public void SetVelocity(float x, float y, bool isDevicePixels)
        {
            if (!Initialized || MapSettings == null)
            {
                return;
            }

            // A new fling replaces every running animation.
            _animationCoordinator.RemoveAllAnimations();

            var multiplier = 1.0f;

            if (isDevicePixels)
            {
                // Device-pixel velocities are divided by the ratio here. For example, 300 at ratio
                // 3 becomes 100 before rotation and scaling.
                multiplier = 1.0f / PointPixelRatio;
            }

            x *= multiplier;
            y *= multiplier;

            EvletroMapGeometryHelper.RotateF(ref x, ref y, 0, 0, -Rotation);

            var imageScale = MapSettings.MapScaleForZoomlevel((int) Zoomlevel);
            var layerScale = EvletroMapGeometryHelper.LayerSpecificScale(Zoomlevel, PointPixelRatio);
            
            var translationMultiplier = imageScale / layerScale;
            // The velocity is converted to world units with the same scale factor that panning
            // uses.
            var velocity = new Point(x * translationMultiplier, y * translationMultiplier);

            var baseDuration = 400.0; // ms
            
            // The fling starts from the current center and uses a base duration of 400 ms.
            var velocityAnimation = new MapVelocityAnimation(Center, velocity, baseDuration);
            _animationCoordinator.AddAnimation(velocityAnimation);
        }

        public void OnScale(float scale)
        {
            if (!Initialized || MapSettings == null)
            {
                return;
            }

            // The pinch delta is added to the zoom, and SetZoom clamps the result to the allowed
            // range.
            SetZoom(_zoomlevel + scale, true);
            OnUserChangedMapViewport?.Invoke(this, new ViewportChangedEventArgs(Viewport, Zoomlevel, MapSettings.Crs.Code));
        }

        public void OnScaleEnded()
        {
            if (!Initialized || MapSettings == null)
            {
                return;
            }

            // Only rasterised backends that are not high-DPI snap to whole zoom levels after a
            // pinch. Other backends keep the fractional zoom.
            if (DrawingBackend.IsRasterised && !DrawingBackend.IsHighDPI)
            {
                // Math.Round uses banker's rounding, so 12.6 snaps to 13 and 12.5 snaps to 12.
                var animation = new MapZoomAnimation(_zoomlevel, (float) Math.Round(Zoomlevel), 400)
                {
                    Cancelable = false
                };

                AnimationCoordinator.AddAnimation(animation);
                OnUserChangedMapViewport?.Invoke(this, new ViewportChangedEventArgs(Viewport, Zoomlevel, MapSettings.Crs.Code));
            }
        }

        protected void Paint(object sender, SKSurface surface, Size renderSize)
        {
            // While paused or hidden, the frame is left untouched: it is not even cleared.
            if (surface?.Canvas == null || !IsVisible || _paused)
            {
                return;
            }
            
            // The real surface size is stored on every frame, and RenderSize returns it from then
            // on.
            _renderSize = renderSize;
            
            var canvas = surface.Canvas;

            canvas.Clear();
            canvas.DrawColor(_backgroundColor);

            // Without settings, only the background color is shown.
            if (MapSettings == null)
            {
                return;
            }

            // The first frame with settings sets Initialized. From then on, redraw requests and
            // viewport events take effect, and surrounding points are loaded for the first time.
            if (!Initialized)
            {
                Initialized = true;
                OnDidIntializeEvent?.Invoke(this, null);
                ForceLoadSurroundingPoints();
            }

            // One context is built per frame from the surface size, so every layer draws with the
            // same viewport, zoom, rotation and level.
            var viewport = ViewportWithRenderSize(renderSize);
            var ctx = new EvletroMapDrawingContext(this, viewport, renderSize, Zoomlevel, Rotation, Level, MapSettings, canvas, PointPixelRatio);

            DrawingBackend.DrawObjects(ctx);

            // Each layer is visited twice: first for line objects here, then for other objects
            // after the surrounding points, so lines of every layer stay under all markers.
            foreach (var layer in _layers)
            {
                layer.DrawLineObjects(ctx);
            }

            if (!AppConfig.Instance.Map_DrawSurroundingPointsOnTop)
            {
                SurroundingPointsLoader?.Draw(ctx, SetNeedsUpdate);
            }

            foreach (var layer in _layers)
            {
                layer.DrawObjects(ctx);
            }

            if (AppConfig.Instance.Map_DrawSurroundingPointsOnTop)
            {
                SurroundingPointsLoader?.Draw(ctx, SetNeedsUpdate);
            }

            _currentLocationLayer.DrawObjects(ctx);

            {
                var viewportRect = ctx.Geometry.WorldToViewport(viewport);
                canvas.DrawRect(SKRect.Create((float) viewportRect.Left, (float) viewportRect.Top,
                    (float) viewportRect.Width, (float) viewportRect.Height), _transparentStrokePaint);

                if (AppConfig.Instance.Map_ShowDebugInformation)
                {   
                    // DateTimeHelper.Now() is multiplied by ticks per millisecond, so it is in
                    // milliseconds; the result is shown as hours, minutes and seconds.
                    var lastRenderDate = new DateTime(DateTimeHelper.Now() * TimeSpan.TicksPerMillisecond);
                    lastRenderDate.ToString("HH:mm:ss");
                    // The two debug lines are drawn one text size apart, at baselines 30 and 60.
                    canvas.DrawText($"{lastRenderDate.ToString("HH:mm:ss")}", 0, _fpsPaint.TextSize, _fpsPaint);
                    // Shows the viewport center, the zoom, and the viewport size in world units,
                    // with the unit labelled as meters.
                    canvas.DrawText($"{(int) viewport.MidX}, {(int) viewport.MidY}: {Zoomlevel} {(int) viewport.Width}x{(int) viewport.Height}m",
                        0, _fpsPaint.TextSize * 2, _fpsPaint);
                    
                    var midX = Center.X;
                    var midY = Center.Y;
                    
                    // Converts the center to screen pixels and marks it with a red dot.
                    ctx.Geometry.WorldToViewport(ref midX, ref midY);

                    canvas.DrawPoint((float) midX, (float) midY, new SKPaint { Style = SKPaintStyle.Stroke, Color = SKColors.Red, StrokeWidth = 5});
                }
            }
        }

        /// <summary>
        /// Red 30-pixel text used only by the debug overlay. Its text size also sets the line
        /// spacing.
        /// </summary>
        private SKPaint _fpsPaint = new SKPaint
        {
            Style = SKPaintStyle.Fill,
            Color = SKColors.Red,
            TextSize = 30f,
            Typeface = SKTypeface.FromFamilyName("sans-serif")
        };

        private void UpdateCopyright(EvletroMapSettings mapSettings)
        {
            if (mapSettings == null)
            {
                return;
            }
            
            if (mapSettings.Layers.Count > 0 && !string.IsNullOrEmpty(mapSettings.Layers[0].Attribution))
            {
                _copyrightView.LoadCopyrightHtml(mapSettings.Layers[0].Attribution);

                if (_copyrightView.Parent == null)
                {
                    Children.Add(_copyrightView);
                }

                ForceLayout();
            }
            else
            {
                _additionalElementsView.RemoveView(MapAdditionalElementsView.AdditionalElementType.Copyright);
            }
        }

        public void SelectPoint(Odv parkingObject)
        {
            // Currently not applicable
        }

        private void UpdateLevelButtons()
        {
            // Runs on the main thread because it changes child views. It can be triggered from
            // backend level-change events.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _buttonLayout.Children.Clear();
                // Every element of AvailableLevels must be a boxed int; otherwise Cast throws
                // InvalidCastException.
                var levels = _drawingBackend.AvailableLevels.Cast<int>().ToArray();

                // Levels are added in reverse order, so the last level in the array appears at the
                // top of the vertical stack.
                for (var i = levels.Length - 1; i >= 0; i--)
                {
                    var level = levels[i];
                    var button = new Button
                    {
                        Text = level.ToString(),
                        FontAttributes = Level == level ? FontAttributes.Bold : FontAttributes.None,
                        HeightRequest = 40,
                        WidthRequest = 40,
                        Margin = 0,
                        TextColor = Color.Black,
                        BackgroundColor = Level == level ? Color.LightGray : Color.White,
                        CornerRadius = 20,
                        BorderColor = Color.Black,
                        BorderWidth = 1
                    };

                    // Each handler captures its own level. Setting Level already rebuilds the
                    // buttons, and the explicit call rebuilds them again so the bold and
                    // background styling follow the new selection.
                    button.Clicked += (sender, e) =>
                    {
                        if (Level != level)
                        {
                            Level = level;
                            UpdateLevelButtons();
                        }
                    };

                    _buttonLayout.Children.Add(button);
                }

                // With exactly one level, no selector is shown and that level becomes the active
                // one.
                if (levels.Length == 1)
                {
                    Children.Remove(_buttonLayout);
                    Level = levels[0];
                }
                else
                {
                    Children.Add(_buttonLayout);
                }
                
                InvalidateLayout();
            });
        }

        private void SetNeedsUpdate()
        {
            // Redraw requests made before the first initialised frame are dropped. That first
            // frame has to come from the platform drawing the canvas.
            if (_canvasView == null || !Initialized)
            {
                return;
            }

            // Redraws are throttled by Stopwatch ticks. Ticks depend on Stopwatch.Frequency, so
            // 160000 ticks is 16 ms only at a 10 MHz clock. Requests inside that window are
            // merged into a single redraw scheduled for the end of the window.
            if (!_lastUpdateSW.IsRunning || _lastUpdateSW.ElapsedTicks >= 160000)
            {
                // Redraws run immediately when the stopwatch is stopped, as on the first call, or
                // when the window has passed. The stopwatch then restarts and opens a new window.
                MainThreadHelper.InvokeOnMainThread(_redraw);
                _lastUpdateSW.Restart();
            }
            else if (!_redrawScheduled)
            {
                _redrawScheduled = true;
                // Converts the remaining ticks to milliseconds, rounded up to at least 1. For
                // example, at a frequency of 10,000,000 with 100000 ticks elapsed, 60000 ticks
                // remain, which is 6 ms.
                var remainingMs = Math.Max(1.0, Math.Ceiling((160000 - _lastUpdateSW.ElapsedTicks) * 1000.0 / Stopwatch.Frequency));
                Device.StartTimer(TimeSpan.FromMilliseconds(remainingMs), () =>
                {
                    // The flag is cleared before the retry, so the retry either redraws or
                    // schedules a new timer. Returning false makes Device.StartTimer fire only
                    // once.
                    _redrawScheduled = false;
                    SetNeedsUpdate();
                    return false;
                });
            }
        }

        private void FireViewportChangedEvent()
        {
            // Viewport events and the redraw that follows are suppressed until the first
            // initialised frame.
            if (!Initialized)
            {
                return;
            }

            // The viewport is computed from the current state at call time, so callers must update
            // center, zoom or rotation before firing.
            _viewportEventHelper.OnHandleViewportChanged(this,
                new ViewportChangedEventArgs(Viewport, Zoomlevel, MapSettings.Crs.Code));

            SetNeedsUpdate();
        }

        private void OnAvailableLevelsChanged(object sender, AvailableLevelsChangedEventArgs e)
        {
            UpdateLevelButtons();
        }

        protected override void LayoutChildren(double x, double y, double width, double height)
        {
            base.LayoutChildren(x, y, width, height);

            // The canvas always fills the full layout rectangle, whatever the other children
            // request.
            _canvasView.Layout(new Xamarin.Forms.Rectangle(x, y, width, height));

            if (_buttonLayout.Parent != null)
            {
                var size = _buttonLayout.Measure(width, height, MeasureFlags.IncludeMargins).Minimum;
                // The level selector is placed at its minimum size, 20 units from the right edge
                // and 45 from the top.
                _buttonLayout.Layout(new Xamarin.Forms.Rectangle(width - size.Width - 20, 45, size.Width, size.Height));
            }
            
            // Layout is reported after the view's own children are placed, so listeners can
            // position overlays against the final size.
            OnLayoutChildrenEvent?.Invoke(this, new LayoutEventArgs(x, y, width, height));
        }

        private bool _paused;

        public void OnPause()
        {
            // Set first, so any frame that is still pending returns before drawing.
            _paused = true;
            DrawingBackend.OnPause();
            _animationCoordinator.RemoveAllAnimations();
            // Turning location display off also stops location tracking in the layer, through the
            // DisplayCurrentLocation setter.
            DisplayCurrentLocation = false;
        }

        public void OnResume()
        {
            _paused = false;
            DrawingBackend.OnResume();
            // Location display is turned back on and the attribution is reloaded before the redraw
            // request.
            DisplayCurrentLocation = true;
            UpdateCopyright(MapSettings);
            SetNeedsUpdate();
        }

        private void OnSurroundingPointsUpdated(object sender, EventArgs e)
        {
            SetNeedsUpdate();
        }

        private View CreateSkiaView()
        {
            var noGlList = new HashSet<string> {"LG-H815"};
            var model = Xamarin.Essentials.DeviceInfo.Model;
            // GL rendering is turned off for listed device models.
            var noGl = (model != null && noGlList.Contains(model));

            if (Device.RuntimePlatform == Device.Android)
            {
                var osVersion = DependencyService.Get<IDeviceAndAppInfo>(DependencyFetchTarget.GlobalInstance).OSVersion;

                // Marshmallow and Lolipop
                if (osVersion.StartsWith("5.", StringComparison.Ordinal) || osVersion.StartsWith("6.", StringComparison.Ordinal))
                {
                    // Android 5.x and 6.x always use the software canvas, whatever the device
                    // model.
                    noGl = true;
                }
            }

            if (noGl == false)
            {
                var glCanvasView = new SKGLView();
                glCanvasView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                // The GL view reports its size from the render target in device pixels, which
                // Paint stores as the render size.
                glCanvasView.PaintSurface += (sender, e) => Paint(sender, e.Surface, new Size(e.BackendRenderTarget.Width, e.BackendRenderTarget.Height));
                // Any touch on the canvas stops running animations, so user gestures are not
                // overridden by a scroll or zoom in progress.
                glCanvasView.Touch += (sender, e) => _animationCoordinator.RemoveAllAnimations();
                // Without a render loop the GL view draws only when InvalidateSurface is called,
                // which is the _redraw action used by SetNeedsUpdate.
                glCanvasView.HasRenderLoop = false;
                glCanvasView.EnableTouchEvents = true;
                _redraw = glCanvasView.InvalidateSurface;

                return glCanvasView;
            }
            else
            {
                var swCanvasView = new SKCanvasView();
                swCanvasView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                // The software view takes its pixel size from the image info of the surface.
                swCanvasView.PaintSurface += (sender, e) => Paint(sender, e.Surface, new Size(e.Info.Size.Width, e.Info.Size.Height));
                swCanvasView.Touch += (sender, e) => _animationCoordinator.RemoveAllAnimations();
                swCanvasView.EnableTouchEvents = true;
                _redraw = swCanvasView.InvalidateSurface;

                return swCanvasView;
            }
        }

        /// <summary>
        /// Measures the time since the last immediate redraw. SetNeedsUpdate uses it to merge
        /// requests.
        /// </summary>
        private readonly Stopwatch _lastUpdateSW = new Stopwatch();
        /// <summary>
        /// True while a delayed redraw timer is pending, so at most one timer exists at a time.
        /// </summary>
        private bool _redrawScheduled;
    }
}
