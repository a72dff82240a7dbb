/*
 * A ListView whose scrolling can be switched off: while IsScrollEnabled is false, move events are
 * consumed before ListView sees them, but down and up events still reach it.
 */
using Android.Content;
using Android.Widget;
using Android.Views;

namespace Com.Evletro.Companion.Droid.Views
{
    public class AndroidEvletroListView : ListView
    {
        public bool IsScrollEnabled { get; set; }

        public AndroidEvletroListView(Context context) : base(context)
        {
            IsScrollEnabled = true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Move && !IsScrollEnabled)
            {
                return true;
            }

            return base.OnTouchEvent(e);
        }
    }
}
