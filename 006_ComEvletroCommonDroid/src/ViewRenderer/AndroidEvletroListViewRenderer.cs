/*
 * Attaches a scroll listener to the native list that measures how far tracked child views moved
 * since the last sync. It reports that distance, divided by screen density, through
 * EvletroListView.OnScrolled. Four trackers watch the first child's bottom, the middle child's
 * bottom and top, and the last child's top. On each scroll callback the first tracker whose view
 * still sits in this list at the same adapter position supplies the delta; trackers before it are
 * reset and those after it are resynced. Trackers are also resynced when a touch scroll or fling
 * begins.
 */
using Android.Content;
using Xamarin.Forms;
using Android.Widget;
using Xamarin.Forms.Platform.Android;
using System;
using Com.Evletro.Common.Views;
using ListView = Xamarin.Forms.ListView;

namespace Com.Evletro.Common.Droid.ViewRenderer
{
    /// <summary>
    /// Forwards list scrolling to EvletroListView as a pixel offset, since Android's list reports
    /// only item positions and not a continuous scroll distance.
    /// </summary>
    public class AndroidEvletroListViewRenderer : ListViewRenderer
    {
        private EvletroListView _originalView;

        public AndroidEvletroListViewRenderer(Context context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
            base.OnElementChanged(e);
            // A ListView that is not an EvletroListView fails this cast.
            _originalView = (EvletroListView)e.NewElement;
            if (Control != null)
            {
                Control.SetOnScrollListener(new PixelScrollDetector(this));
            }
        }
        
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        private class PixelScrollDetector : Java.Lang.Object, AbsListView.IOnScrollListener
        {
            private readonly Xamarin.Forms.ListView _element;
            private readonly float _density;

            public PixelScrollDetector(AndroidEvletroListViewRenderer renderer)
            {
                // The element is captured once, when the listener is created in OnElementChanged.
                _element = renderer.Element;
                
                // Density is pixels per density-independent unit, used to scale deltas in
                // SendScrollEvent.
                _density = renderer.Context.Resources.DisplayMetrics.Density;
            }

            private class TrackElement
            {
                private readonly int _position;

                public TrackElement(int position)
                {
                    _position = position;
                }

                private Android.Views.View _trackedView;
                private int _trackedViewPrevPosition;
                private int _trackedViewPrevTop;

                public void SyncState(AbsListView view)
                {
                    if (view.ChildCount > 0)
                    {
                        _trackedView = GetChild(view);
                        _trackedViewPrevTop = GetY();
                        _trackedViewPrevPosition = view.GetPositionForView(_trackedView);
                    }
                }

                public void Reset()
                {
                    _trackedView = null;
                }

                /// <summary>
                /// A recycled view shows a different adapter position or has another parent, so its
                /// movement would not reflect scrolling.
                /// </summary>
                public bool IsSafeToTrack(AbsListView view)
                {
                    return _trackedView != null &&
                           _trackedView.Parent == view &&
                           view.GetPositionForView(_trackedView) == _trackedViewPrevPosition;
                }

                public int GetDeltaY()
                {
                    return GetY() - _trackedViewPrevTop;
                }

                private Android.Views.View GetChild(AbsListView view)
                {
                    switch (_position)
                    {
                        case 0:
                            return view.GetChildAt(0);
                        case 1:
                        case 2:
                            // Cases 1 and 2 share the middle child, e.g. index 3 of 7; GetY then
                            // reads its bottom for 1 and its top for 2.
                            return view.GetChildAt(view.ChildCount / 2);
                        case 3:
                            return view.GetChildAt(view.ChildCount - 1);
                        default:
                            return null;
                    }
                }

                private int GetY()
                {
                    // Positions 2 and 3 measure the top edge, 0 and 1 the bottom edge.
                    if (_position > 1)
                        return _trackedView.Top;
                    else
                        return _trackedView.Bottom;
                }
            }

            private readonly TrackElement[] _trackElements = {new TrackElement(0), new TrackElement(1), new TrackElement(2), new TrackElement(3)};

            public void OnScrollStateChanged(AbsListView view, [Android.Runtime.GeneratedEnum] Android.Widget.ScrollState scrollState)
            {
                // Idle transitions are ignored, so tracked views are refreshed only when a drag or
                // fling starts.
                if (scrollState == Android.Widget.ScrollState.Fling || scrollState == Android.Widget.ScrollState.TouchScroll)
                {
                    foreach (var trackedElement in _trackElements)
                    {
                        trackedElement.SyncState(view);
                    }
                }
            }

            private int _contentOffset;

            public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                // Reset on every callback, so the value sent is the movement since the last sync,
                // not a running total.
                _contentOffset = 0;

                var isFirst = false;
                
                foreach (var trackedElement in _trackElements)
                {
                    if (!isFirst)
                    {
                        if (trackedElement.IsSafeToTrack(view))
                        {
                            isFirst = true;

                            _contentOffset += trackedElement.GetDeltaY();
                            SendScrollEvent(_contentOffset);
                            trackedElement.SyncState(view);
                        }
                        else
                        {
                            // Reset trackers stay empty until a scroll state change, or until a
                            // tracker before them is safe.
                            trackedElement.Reset();
                        }
                    }
                    else
                    {
                        trackedElement.SyncState(view);
                    }
                }
            }

            private void SendScrollEvent(double y)
            {
                var listView = _element as EvletroListView;
                
                // Abs drops the direction, e.g. a delta of -40 px at density 2.0 is sent as 20.
                var pixelY = Math.Abs(y) / _density;

                // The horizontal offset is always 0.
                var newEvent = new ScrolledEventArgs(0, pixelY);

                listView?.OnScrolled(newEvent);
            }
        }
    }

}
