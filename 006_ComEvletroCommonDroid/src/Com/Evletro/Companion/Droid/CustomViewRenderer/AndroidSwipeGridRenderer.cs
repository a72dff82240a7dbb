/*
 * Passes touches on a CustomSwipeGrid either to the grid's own drag handling or to its child
 * views, for example scrolling content. Raw screen pixels are divided by the pixel density and
 * handed to SetStartValues, SetIntermediateValues and SetEndValues on Down, Move and Up or Cancel.
 * Down stores the entry point. Move decides whether the grid drags or the child keeps scrolling.
 * Up finishes the drag unless the finger barely moved or a child scroll was under way.
 * OnElementChanged must set SwipeableGrid before touches arrive, and OnLayout computes the header
 * band that IsTopPositionHeaderGesture tests against.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Companion.Droid.CustomViewRenderer

{
    public class AndroidSwipeGridRenderer : ViewRenderer<CustomSwipeGrid, Android.Views.View>
    {
        public float XCoordinate_XF { get; set; }
        public float YCoordinate_XF { get; set; }
        public float XCoordinate_Native { get; set; }
        public float YCoordinate_Native { get; set; }
        public CustomSwipeGrid SwipeableGrid { get; set; }

        private float _pixelDensity;
        private float _screenHeight_Native;
        private float _entryCoordinateY_Native;
        private float _entryCoordinateX_Native;
        private bool _isScrolling;
        private float _entryPointTranslationY;
        private float _headerStart_TopPosition_Native;
        private float _headerEnd_TopPosition_Native;
        private double _translationY_XF;

        public AndroidSwipeGridRenderer(Context context) : base(context)
        {
            var deviceAndAppInfo = DependencyService.Get<IDeviceAndAppInfo>();
            _pixelDensity = deviceAndAppInfo.PixelDensity;
            _screenHeight_Native = deviceAndAppInfo.ScreenHeight_Native;
        }

        public override bool DispatchTouchEvent(MotionEvent e)
        {
            // Depends on OnElementChanged having assigned SwipeableGrid. A grid that cannot be
            // swiped sees no interception, and all events reach its children unchanged.
            if (!SwipeableGrid.IsSwipable)
            {
                return base.DispatchTouchEvent(e);
            }

            XCoordinate_Native = e.RawX;
            YCoordinate_Native = e.RawY;

            // Converts to Xamarin.Forms units. For example, RawX 540 at density 3 gives 180.
            XCoordinate_XF = e.RawX / _pixelDensity;
            YCoordinate_XF = e.RawY / _pixelDensity;

            _translationY_XF = SwipeableGrid.TranslationY;

            // Wir benutzen ActionMasked weil wir mehrere Finger benutzen können und Action dann nicht geht.
            // ActionDown = Screen berührt mit dem ersten Finger
            // ActionMove = Finger bewegt sich auf dem Screen
            // ActionUp = Finger wurde vom Screen genommen

            if (e.ActionMasked == MotionEventActions.Down)
            {
                _entryPointTranslationY = (float)SwipeableGrid.TranslationY;
                // The entry point is kept in native pixels so that Up can measure vertical travel
                // and the header test can check where the gesture began.
                _entryCoordinateY_Native = YCoordinate_Native;
                _entryCoordinateX_Native = XCoordinate_Native;

                SwipeableGrid.SetStartValues(XCoordinate_XF, YCoordinate_XF);

                // Children still receive the Down. Returning true claims the gesture so that the
                // following Move and Up events are delivered here.
                base.DispatchTouchEvent(e);
                return true;
            }
            else if (e.ActionMasked == MotionEventActions.Up || e.ActionMasked == MotionEventActions.Cancel) {

                // Tap or child scroll: Down at Y 800 and Up at Y 810 differ by 10, which is under
                // 15. The event then goes to the children and the grid gets no end values.
                // _isScrolling is cleared so the next gesture starts fresh.
                if (System.Math.Abs(_entryCoordinateY_Native - YCoordinate_Native) < 15 || _isScrolling)
                {
                    _isScrolling = false;
                    return base.DispatchTouchEvent(e);
                }

                // The release is consumed here, so children never receive this Up.
                SwipeableGrid.SetEndValues(XCoordinate_XF, YCoordinate_XF);

                return true;
            }
            else if (e.ActionMasked == MotionEventActions.Move)
            {
                // The grid drags in these cases: the gesture began in the header band while the
                // grid is at the top position, or the anchor is CenterMid or CenterTop, or the
                // grid is not at the top fixed position. Otherwise, at the top position, the move
                // belongs to the content.
                if (IsTopPositionHeaderGesture() || 
                    SwipeableGrid.CurrentAnchorPointPosition.Equals(CustomSwipeGrid.AnchorPointPosition.CenterMid) || 
                    SwipeableGrid.CurrentAnchorPointPosition.Equals(CustomSwipeGrid.AnchorPointPosition.CenterTop) || 
                    !SwipeableGrid.IsInTopFixedPosition)
                {
                    SwipeableGrid.SetIntermediateValues(XCoordinate_XF, YCoordinate_XF);

                    return true;
                } 
                else if(SwipeableGrid.IsInTopFixedPosition)
                {
                    // Marks the gesture as a content scroll so that the Up is passed through
                    // instead of ending a grid drag.
                    _isScrolling = true;
                }

                return base.DispatchTouchEvent(e);               
            }


            return base.DispatchTouchEvent(e);
        }

        /// <summary>
        /// Uses the Y where the finger first touched, not the current Y. It is true only at the top
        /// fixed position with that Y strictly between the bounds set in OnLayout.
        /// </summary>
        private bool IsTopPositionHeaderGesture()
        {
            if(
                SwipeableGrid.IsInTopFixedPosition &&
                _entryCoordinateY_Native > _headerStart_TopPosition_Native && 
                _entryCoordinateY_Native < _headerEnd_TopPosition_Native)
            {
                return true;
            }
            return false;
        }

        protected override void OnElementChanged(ElementChangedEventArgs<CustomSwipeGrid> e)
        {
            base.OnElementChanged(e);
            // NewElement is stored as is, including null when the renderer is detached.
            SwipeableGrid = e.NewElement;
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            // The first term is the grid's top edge on screen, and the second adds AnchorPointTop
            // of the grid height. For example, screen 2000 px, height 600 at density 3 (1800 px),
            // AnchorPointTop 0.1: 200 + 180 = 380. With AnchorPointBottom 0.9 the end is 380 + 200
            // = 580.
            _headerStart_TopPosition_Native = (_screenHeight_Native - (float)SwipeableGrid.Height * _pixelDensity) + (float)SwipeableGrid.Height * SwipeableGrid.AnchorPointTop * _pixelDensity;
            _headerEnd_TopPosition_Native = _headerStart_TopPosition_Native + (_screenHeight_Native - SwipeableGrid.AnchorPointBottom * _screenHeight_Native);           
        }
    }
}
