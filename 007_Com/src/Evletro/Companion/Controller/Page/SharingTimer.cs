/*
 * Repeating timer that runs an action every interval until cancelled.
 */
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Views;
using Evletro.Companion.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Evletro.Companion.Controller.Page
{
	public class SharingTimer
	{
		private bool _isRunning = true;
		
		public SharingTimer(System.TimeSpan timeSpan, System.Action action)
		{
			// Device.StartTimer keeps firing while the callback returns true; after Cancel the
			// next tick skips the action and returns false, ending the timer.
			Device.StartTimer(timeSpan, () =>
			{
				if (_isRunning)
				{
					action.Invoke();
					return true;
				}

				return false;
			});
		}

		public void Cancel()
		{
			_isRunning = false;
		}
	}

}
