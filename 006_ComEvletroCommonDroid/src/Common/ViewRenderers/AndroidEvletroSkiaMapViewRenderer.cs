/*
 * Connects Android input to the shared map view. Each element change builds a GestureDetector fed
 * by TouchListener and a ScaleGestureDetector fed by ScaleListener, with both listeners holding
 * the same map view. Every touch and generic-motion event goes to both detectors, gesture detector
 * first. TouchListener reports positions and scroll distances in view pixels. ScaleListener turns
 * each pinch step into a scale increment and signals when the pinch ends.
 */
using Android.Content;
using Android.Util;
using Android.Views;
using Com.Evletro.Common.Droid.Common.ViewRenderers;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Maps.Skia;
using Java.Lang;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using GestureDetector = Android.Views.GestureDetector;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(EvletroSkiaMapView), typeof(AndroidEvletroSkiaMapViewRenderer))]
namespace Com.Evletro.Common.Droid.Common.ViewRenderers
{

    /// <summary>
    /// Feeds raw Android touch and generic-motion events to gesture detectors that forward taps,
    /// pans, flings and pinch zoom to the shared EvletroSkiaMapView.
    /// </summary>
    public class AndroidEvletroSkiaMapViewRenderer : Xamarin.Forms.Platform.Android.ViewRenderer
    {

        private TouchListener _touchListener;
        private GestureDetector _touchGestureDetector;
        private ScaleListener _scaleListener;
        private ScaleGestureDetector _scaleGesturedetector;


        public AndroidEvletroSkiaMapViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.View> e)
        {
            base.OnElementChanged(e);
            // The listeners and detectors are rebuilt on each element change, and both listeners
            // get the new element as their map view.
            _touchListener = new TouchListener();
            _touchListener.MapView = (EvletroSkiaMapView)e.NewElement;
            _touchGestureDetector = new GestureDetector(_touchListener);
            _scaleListener = new ScaleListener();
            _scaleListener.MapView = (EvletroSkiaMapView)e.NewElement;
            _scaleGesturedetector = new ScaleGestureDetector(Context, _scaleListener);
            GenericMotion += (sender, args) => HandleGenericMotion(sender, args);
            Touch += (sender, args) => HandleTouch(sender, args);
        }

        private void HandleTouch(object sender, TouchEventArgs e)
        {
            // Both detectors see every event, and what one detector does with an event has no
            // effect on the other.
            _touchGestureDetector.OnTouchEvent(e.Event);
            _scaleGesturedetector.OnTouchEvent(e.Event);
        }

        private void HandleGenericMotion(object sender, GenericMotionEventArgs e)
        {
            _touchGestureDetector.OnTouchEvent(e.Event);
            _scaleGesturedetector.OnTouchEvent(e.Event);
        }

    }

    public class TouchListener : GestureDetector.SimpleOnGestureListener
    {
        public EvletroSkiaMapView MapView { get; set; }

        public override void OnLongPress(MotionEvent e)
        {
            MapView.OnLongPress(e.GetX(), e.GetY(), true);
            base.OnLongPress(e);
        }

        public override bool OnDoubleTap(MotionEvent e)
        {
            MapView.OnDoubleTap(e.GetX(), e.GetY(), true);
            return base.OnDoubleTap(e);
        }

        public override bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY)
        {
            // Android reports scroll distance as the previous position minus the current one, so
            // the values are negated. A finger moving 10 px to the right gives distanceX = -10 and
            // therefore OnPan(10, ...).
            MapView.OnPan(-distanceX, -distanceY, true);
            return base.OnScroll(e1, e2, distanceX, distanceY);
        }

        public override bool OnSingleTapConfirmed(MotionEvent e)
        {
            // Fires only after the double-tap timeout passes without a second tap, so a double tap
            // is not also reported as a single tap.
            MapView.OnSingleTap(e.GetX(), e.GetY(), true);
            return base.OnSingleTapConfirmed(e);
        }

        public override bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY)
        {
            // Fling velocities are in pixels per second along each axis.
            MapView.SetVelocity(velocityX, velocityY, true);
            return base.OnFling(e1, e2, velocityX, velocityY);
        }
    }

    public class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        /// <summary>
        /// Holds the last clamped, possibly inverted factor. _baseScale is the reference each step
        /// is measured against.
        /// </summary>
        private float scaleFactor = 1.0f;
        private float _baseScale;

        public EvletroSkiaMapView MapView { get; set; }

        public override bool OnScaleBegin(ScaleGestureDetector detector)
        {
            // The detector's factor at gesture start becomes the reference for the first OnScale.
            _baseScale = detector.ScaleFactor;
            return base.OnScaleBegin(detector);
        }

        public override bool OnScale(ScaleGestureDetector detector)
        {
            // Clamped to 0.1..5. When the fingers close, the factor is inverted so that closing
            // takes away as much as spreading adds. Example: with a base of 1.0, a factor of 1.2
            // while spreading adds 0.2.
            scaleFactor = Math.Max(0.1f, Math.Min(detector.ScaleFactor, 5.0f));
            var additionalScale = scaleFactor - _baseScale;
            // Example while closing: a factor of 0.8 inverts to 1.25, and with a base of 1.0 the
            // increment is 1.0 - 1.25 = -0.25. Equal spans are treated as spreading.
            if (detector.CurrentSpan < detector.PreviousSpan)
            {
                scaleFactor = 1 / scaleFactor;
                additionalScale = _baseScale - scaleFactor;
            }
            MapView.OnScale(additionalScale);

            // The detector's factor is relative to the previous event, so the next event's change
            // is measured from no change again.
            _baseScale = 1.0f;
            return base.OnScale(detector);
        }

        public override void OnScaleEnd(ScaleGestureDetector detector)
        {
            // Lets the map finish the pinch after the last OnScale step.
            MapView.OnScaleEnded();
            base.OnScaleEnd(detector);
        }
    }
}
