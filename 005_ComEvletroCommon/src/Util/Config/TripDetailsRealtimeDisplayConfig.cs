/*
 * Holds display switches for realtime trip times. The three colour properties read the current
 * application's resources by key on each access. DelayColorEarly returns the delayed colour
 * instead whenever MarkEarlyDepsAsDelay is set.
 */
using System;
using Xamarin.Forms;
namespace Com.Evletro.Common.Util.Config
{





	public struct TripDetailsRealtimeDisplayConfig
	{
		public TimeDisplayType TimeDisplayType { get; set; }

		public Boolean ShowPlannedTimeHint { get; set; }
		public Boolean ShowPlannedTimeHintIcon { get; set; }
		public Boolean ShowOnTimeHint { get; set; }

		public Boolean ShowDelayBelowTime { get; set; }
		public Color DelayColorOnTime { get { return (Color)Xamarin.Forms.Application.Current.Resources["RealtimeOnTimeColor"]; } }
		public Color DelayColorDelayed { get { return (Color)Xamarin.Forms.Application.Current.Resources["RealtimeDelayColor"]; } }

		public Color DelayColorEarly
		{
			get
			{
				if (MarkEarlyDepsAsDelay)
					return DelayColorDelayed;
				return (Color)Xamarin.Forms.Application.Current.Resources["RealtimeEarlyColor"];

			}
		}



		public Boolean UseColoredTimeLabel { get; set; }
		public Boolean UseColoredHintLabel { get; set; }

		public Boolean MarkEarlyDepsAsDelay { get; set; }
	}

}
