/*
 * Shows a list of trips as a scrollable Skia drawing with a time grid that is redrawn once a
 * minute, and reports taps on a trip or its ticket area through two events. Layout metrics come
 * from TripGraphicHelper, which the axis drawer and trip drawer share. Each size change calls
 * UpdateTrips, which rebuilds all three helpers, takes the hit layers from the trip drawer,
 * recomputes the scroll range and resets the offset. Panning moves _offset, which PaintSurface
 * applies as a canvas translation. A touch press stores its point shifted by _lastOffset, so
 * OnTapped can test it against the hit layers in graphic coordinates.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System.Collections.Generic;
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.TripGraphic
{
    public class SkiaTripGraphic : ContentView
    {
        /// <summary>
        /// Redraw matches no branch in UpdateCurrenAndLastOffsets and keeps the current position;
        /// Initial is handled the same way as Earlier.
        /// </summary>
        public enum UpdateTripMode { Initial, Redraw, Earlier, Later } //Earlier => reveal canvas from left else right

        // Events
        public event EventHandler<Trip> OnTripClicked;
        /// <summary>
        /// Raised with the trip of the first hit layer whose Type is TicketView, just as
        /// OnTripClicked is raised for layers of type Trip.
        /// </summary>
        public event EventHandler<Trip> OnTripTicketClicked;

        // Helpers
        private SKPoint _enterPoint;
        /// <summary>
        /// The list handed to every helper; it stays null when the constructor received null.
        /// </summary>
        private List<Trip> _trips;
        private SKGLView _SKGLView;
        /// <summary>
        /// Only one of the two views is created, in GetCanvasView, and methods check _SKGLView
        /// first, then _SKCanvasView.
        /// </summary>
        private SKCanvasView _SKCanvasView;
        /// <summary>
        /// Device pixel density; pan distances are multiplied by it to match the pixel offsets used
        /// for drawing.
        /// </summary>
        float _scale;
        /// <summary>
        /// True while a minute timer is scheduled and cleared when RunCurrentTimeLoop stops it, so
        /// OnParentSet starts a new timer only when none is pending.
        /// </summary>
        private bool _timerRunning;

        // Layers for HitTest (united layers)
        List<TripGraphicHitLayer> _hitLayers;

        // gesture handling
        private SKPoint _offset, _lastOffset, _newOffset, _maxOffset;

        // draw helpers
        TripGraphicHelper _geometryHelper;
        TripGraphicAxisDrawer _axisHelper;
        TripGraphicTripDrawer _tripHelper;

        /// <summary>
        /// With null trips the constructor returns before building content or subscribing, which
        /// leaves the view empty.
        /// </summary>
        public SkiaTripGraphic(List<Trip> trips)
        {
            if (trips == null) return;

            _trips = trips;

            // IDeviceAndAppInfo must be registered with DependencyService for PixelDensity to be
            // read here.
            IDeviceAndAppInfo deviceInfo = DependencyService.Get<IDeviceAndAppInfo>();

            _scale = deviceInfo.PixelDensity;

            InitContent();

            // OnParentSet removes this handler before adding it again, so each view holds it at
            // most once.
            Lifecycle.Current.RunningModeChanged += Lifecycle_OnRunningModeChanged;
        }

        void InitContent()
        {
            VerticalOptions = LayoutOptions.FillAndExpand;

            // Repaints once a minute so the current-time marker moves; the timer keeps running
            // while the view is attached and a surface exists.
            StartCurrentTimeLoop();

            // The Skia view is created here, and its SizeChanged handler is what first calls
            // UpdateTrips, so no helpers or hit layers exist until the view is laid out.
            this.Content = GetCanvasView();

            // Both recognizers sit on this ContentView, while presses come from the Skia view;
            // OnTapped relies on the press having already stored _enterPoint.
            PanGestureRecognizer panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;

            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += OnTapped;

            GestureRecognizers.Add(panGesture);
            GestureRecognizers.Add(tapGesture);
        }

        /// <summary>
        /// Device.StartTimer repeats the callback every 60 seconds for as long as it returns true.
        /// </summary>
        private void StartCurrentTimeLoop()
        {
            _timerRunning = true;
            Device.StartTimer(TimeSpan.FromMilliseconds(60000), () =>
            {
                return RunCurrentTimeLoop();
            });
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Content is null only when the constructor returned early for null trips.
            if (Content == null) return;

            // Removing before adding keeps a single subscription. When the view is detached
            // (Parent null) the handler stays removed, and the timer stops at its next tick.
            Lifecycle.Current.RunningModeChanged -= Lifecycle_OnRunningModeChanged;
            if (Parent != null)
            {
                Lifecycle.Current.RunningModeChanged += Lifecycle_OnRunningModeChanged;
                if (!_timerRunning) StartCurrentTimeLoop();
            }
        }

        void Lifecycle_OnRunningModeChanged(object sender, Lifecycle.RunningMode e)
        {
            // PaintSurface skips drawing while the app is in the background, so returning to the
            // foreground forces a repaint.
            if (e.Equals(Lifecycle.RunningMode.Foreground))
            {
                InvalidateSurface();
            }
        }

        /// <summary>
        /// The geometry helper is built first because both drawers take it as input; the hit layers
        /// come from the same trip drawer, so taps match what is drawn.
        /// </summary>
        public void UpdateTrips(List<Trip> trips, UpdateTripMode mode)
        {
            this._trips = trips;

            _geometryHelper = TripGraphicHelper.CreateInstance(_trips);
            _axisHelper = TripGraphicAxisDrawer.CreateInstance(_trips, _geometryHelper);
            _tripHelper = TripGraphicTripDrawer.CreateInstance(_trips, _geometryHelper);

            _hitLayers = _tripHelper.HitLayers;

            // The max offsets must be known before the current offsets are set, since the RTL and
            // Later cases copy them.
            UpdateOffsets(mode);

            InvalidateSurface();
        }

        private void UpdateOffsets(UpdateTripMode mode)
        {
            UpdateMaxOffsets();

            UpdateCurrenAndLastOffsets(mode);
        }

        /// <summary>
        /// Offsets are zero or negative, because scrolling translates the canvas left and up.
        /// Initial and Earlier show the top, at the left edge in LTR and the right edge in RTL (X =
        /// -max.X). Later shows the bottom, at the right edge in LTR and the left edge in RTL.
        /// </summary>
        private void UpdateCurrenAndLastOffsets(UpdateTripMode mode)
        {
            if (mode.Equals(UpdateTripMode.Initial) || mode.Equals(UpdateTripMode.Earlier))
            {
                if (_geometryHelper.IsRTL())
                {
                    _offset.X = -_maxOffset.X;
                    _offset.Y = 0;

                    _lastOffset.X = -_maxOffset.X;
                    _lastOffset.Y = 0;
                }
                else
                {
                    _offset.X = 0;
                    _offset.Y = 0;

                    _lastOffset.X = 0;
                    _lastOffset.Y = 0;
                }
            }
            else if (mode.Equals(UpdateTripMode.Later))
            {
                if (_geometryHelper.IsRTL())
                {
                    _offset.X = 0;
                    _offset.Y = -_maxOffset.Y;

                    _lastOffset.X = 0;
                    _lastOffset.Y = -_maxOffset.Y;
                }
                else
                {
                    _offset.X = (float)-_maxOffset.X;
                    _offset.Y = (float)-_maxOffset.Y;

                    _lastOffset.X = (float)-_maxOffset.X;
                    _lastOffset.Y = (float)-_maxOffset.Y;
                }
            }
        }

        /// <summary>
        /// The scroll range is the graphic size in pixels minus the view size converted with
        /// ScaleX/ScaleY, floored at 0. Example: GraphicWidth 1000, view width 300 and ScaleX 2
        /// give 1000 - 600 = 400. A graphic narrower than the view gives 0, which blocks panning on
        /// that axis. Without a helper or a view, the previous values are only clamped.
        /// </summary>
        private void UpdateMaxOffsets()
        {
            if (_geometryHelper != null)
            {
                if (_SKGLView != null)
                {
                    _maxOffset.X = _geometryHelper.GraphicWidth - ((float)_SKGLView.Width * _geometryHelper.ScaleX);
                    _maxOffset.Y = _geometryHelper.GraphicHeight - ((float)_SKGLView.Height * _geometryHelper.ScaleY);
                }
                else if (_SKCanvasView != null)
                {
                    _maxOffset.X = _geometryHelper.GraphicWidth - ((float)_SKCanvasView.Width * _geometryHelper.ScaleX);
                    _maxOffset.Y = _geometryHelper.GraphicHeight - ((float)_SKCanvasView.Height * _geometryHelper.ScaleY);
                }
            }

            if (_maxOffset.Y < 0) _maxOffset.Y = 0;
            if (_maxOffset.X < 0) _maxOffset.X = 0;
        }

        /// <summary>
        /// IsBlackListed returns true, so the SKCanvasView branch is taken; the SKGLView branch
        /// runs only if it returns false. In either branch, every size change rebuilds the helpers
        /// and resets the scroll position through UpdateTrips with mode Initial.
        /// </summary>
        private View GetCanvasView()
        {
            if (IsBlackListed())
            {
                _SKCanvasView = new SKCanvasView()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                _SKCanvasView.PaintSurface += SKCanvasView_PaintSurface;
                // Touch events must be enabled for Pressed actions to reach the handler that
                // records the tap position.
                _SKCanvasView.EnableTouchEvents = true;
                _SKCanvasView.Touch += SKGLView_OnCanvasViewTouched;

                _SKCanvasView.SizeChanged += (object s, EventArgs e) =>
                {
                    UpdateTrips(_trips, UpdateTripMode.Initial);
                };

                return _SKCanvasView;
            }
            else
            {
                _SKGLView = new SKGLView()
                {
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };

                _SKGLView.PaintSurface += SKGLView_PaintSurface;
                _SKGLView.EnableTouchEvents = true;
                _SKGLView.Touch += SKGLView_OnCanvasViewTouched;

                _SKGLView.SizeChanged += (object s, EventArgs e) =>
                {
                    UpdateTrips(_trips, UpdateTripMode.Initial);
                };

                return _SKGLView;
            }
        }

        private bool IsBlackListed()
        {
             return true;
        }

        /// <summary>
        /// Tests the layers in list order and stops at the first one containing _enterPoint. A
        /// matching layer of another type raises nothing but still ends the search.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {
            foreach (TripGraphicHitLayer hitLayer in _hitLayers)
            {
                if (hitLayer.HitTest(_enterPoint))
                {
                    if (hitLayer.Type == HitLayerType.Trip)
                    {
                        OnTripClicked?.Invoke(this, hitLayer.Trip);
                    }
                    else if (hitLayer.Type == HitLayerType.TicketView)
                    {
                        OnTripTicketClicked?.Invoke(this, hitLayer.Trip);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Running adds TotalX/TotalY, the distance since the gesture began, to _lastOffset;
        /// Completed then stores the result as the new base. The candidate is capped at 0 and
        /// applied per axis only while its magnitude stays below the max offset, so a drag past an
        /// edge leaves that axis unchanged. Example: _lastOffset.X -100, TotalX -50 and _scale 2
        /// give -200, applied only if _maxOffset.X exceeds 200.
        /// </summary>
        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Running:

                    _newOffset.X = Math.Min(_lastOffset.X + (float)e.TotalX * _scale, 0);
                    _newOffset.Y = Math.Min(_lastOffset.Y + (float)e.TotalY * _scale, 0);

                    if (_newOffset.X <= 0 && Math.Abs(_newOffset.X) < _maxOffset.X) _offset.X = _newOffset.X;
                    if (_newOffset.Y <= 0 && Math.Abs(_newOffset.Y) < _maxOffset.Y) _offset.Y = _newOffset.Y;

                    InvalidateSurface();

                    break;

                case GestureStatus.Completed:

                    // Without this, the next pan would start again from the old base.
                    _lastOffset = _offset;

                    break;
            }
        }

        private bool RunCurrentTimeLoop()
        {
            // The timer continues only while the view has a parent and a Skia view to invalidate;
            // when the view is detached, the && skips the repaint.
            bool doUpdate = Parent != null && InvalidateSurface();
            _timerRunning = doUpdate;
            return doUpdate;
        }

        /// <summary>
        /// Returns whether a Skia view existed to invalidate, which RunCurrentTimeLoop uses to
        /// decide whether to keep the timer.
        /// </summary>
        private bool InvalidateSurface()
        {
            if (_SKGLView != null)
            {
                _SKGLView.InvalidateSurface();
                return true;
            }
            else if (_SKCanvasView != null)
            {
                _SKCanvasView.InvalidateSurface();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the press in graphic coordinates: the canvas is drawn translated by the offset,
        /// so subtracting the non-positive _lastOffset adds the scrolled distance back. Example: a
        /// press at X 50 with _lastOffset.X -200 gives 250. After a pan completes, _lastOffset
        /// equals _offset.
        /// </summary>
        void SKGLView_OnCanvasViewTouched(object sender, SKTouchEventArgs e)
        {
            if (e.ActionType.Equals(SKTouchAction.Pressed))
            {
                _enterPoint = e.Location;
                _enterPoint -= _lastOffset;
            }
        }

        void SKGLView_PaintSurface(object sender, SKPaintGLSurfaceEventArgs e)
        {
            PaintSurface(e.Surface);
        }

        void SKCanvasView_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
        {
            PaintSurface(e.Surface);
        }

        /// <summary>
        /// Shared by both view types' paint handlers.
        /// </summary>
        void PaintSurface(SKSurface surface)
        {   
            if (Lifecycle.Current.IsInBackground) return;

            SKCanvas canvas = surface.Canvas;

            // Translating before anything is drawn shifts everything the drawers place in graphic
            // coordinates by the scroll offset.
            canvas.Translate(_offset);

            canvas.Clear(SKColors.White);

            // With no trips, or before the first UpdateTrips, the surface is left plain white.
            if (_trips == null || _trips.Count == 0 || _axisHelper == null || _tripHelper == null) return;

            // The grid is drawn first so the trips paint over it.
            _axisHelper.DrawBackgroundGrid(canvas);

            _tripHelper.DrawTrips(canvas);

            canvas.Flush();
        }
    }
}
