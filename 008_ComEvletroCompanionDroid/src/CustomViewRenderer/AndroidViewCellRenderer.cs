/*
 * Keeps long presses on the cell from reaching base handling: the down time is recorded, and if an
 * up event comes more than 500 ms later it is consumed without being passed to the base renderer.
 * All other touches go to base as usual.
 */
using System;
using Android.Views;
using Com.Evletro.Companion.CustomControl;
using Com.Evletro.Companion.Droid.CustomViewRenderer;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomViewCell), typeof(AndroidViewCellRenderer))]
namespace Com.Evletro.Companion.Droid.CustomViewRenderer
{
	public class AndroidViewCellRenderer : ViewRenderer
	{
		/// <summary>
		/// Time of the last down event in milliseconds from MotionEvent.EventTime, compared against
		/// the matching up event.
		/// </summary>
		long _actionDownTimestamp = 0;
		
		public AndroidViewCellRenderer()
		{
		}
		
		public AndroidViewCellRenderer(Android.Content.Context context) : base(context){ }
		
		
		public override bool OnTouchEvent(MotionEvent e)
		{
			if (e.Action == MotionEventActions.Down)
			{
				_actionDownTimestamp = e.EventTime;
			}
			else if (e.Action == MotionEventActions.Up)
			{
				// For example, a down at 1000 and an up at 1600 differ by 600, so the up is
				// consumed; a gap of exactly 500 still reaches the base.
				if (e.EventTime - _actionDownTimestamp > 500)
				{
					return true;
				}
			}
			return base.OnTouchEvent(e);
		}

	}
}
