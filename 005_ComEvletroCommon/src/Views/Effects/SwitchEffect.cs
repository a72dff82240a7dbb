/*
 * Adds a SwitchActualEffect to a View when IsEnabled becomes true, and removes the first one found
 * when it becomes false. The four colour properties store separate track and thumb colours for the
 * active and inactive states. Nothing here reacts when they change.
 */
using System.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	public static class SwitchEffect
	{
		/// <summary>
		/// All four colours default to Color.Default, so any state left unset keeps that value.
		/// </summary>
		public static readonly BindableProperty TrackColorActiveProperty =
			BindableProperty.CreateAttached("TrackColorActive", typeof(Color), typeof(SwitchEffect), Color.Default);

		public static readonly BindableProperty TrackColorInactiveProperty =
			BindableProperty.CreateAttached("TrackColorInactive", typeof(Color), typeof(SwitchEffect), Color.Default);

		public static readonly BindableProperty ThumbColorActiveProperty =
			BindableProperty.CreateAttached("ThumbColorActive", typeof(Color), typeof(SwitchEffect), Color.Default);

		public static readonly BindableProperty ThumbColorInactiveProperty =
			BindableProperty.CreateAttached("ThumbColorInactive", typeof(Color), typeof(SwitchEffect), Color.Default);

		/// <summary>
		/// Default false. The callback runs only when the stored value changes.
		/// </summary>
		public static readonly BindableProperty IsEnabledProperty =
			BindableProperty.CreateAttached("IsEnabled", typeof(bool), typeof(SwitchEffect), false, propertyChanged: OnEnabledChanged);

		public static bool GetIsEnabled(BindableObject view)
		{
			return (bool)view.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(BindableObject view, bool value)
		{
			view.SetValue(IsEnabledProperty, value);
		}

		public static Color GetTrackColorActive(BindableObject view)
		{
			return (Color)view.GetValue(TrackColorActiveProperty);
		}

		public static void SetTrackColorActive(BindableObject view, Color value)
		{
			view.SetValue(TrackColorActiveProperty, value);
		}

		public static Color GetTrackColorInactive(BindableObject view)
		{
			return (Color)view.GetValue(TrackColorInactiveProperty);
		}

		public static void SetTrackColorInactive(BindableObject view, Color value)
		{
			view.SetValue(TrackColorInactiveProperty, value);
		}

		public static Color GetThumbColorActive(BindableObject view)
		{
			return (Color)view.GetValue(ThumbColorActiveProperty);
		}

		public static void SetThumbColorActive(BindableObject view, Color value)
		{
			view.SetValue(ThumbColorActiveProperty, value);
		}

		public static Color GetThumbColorInactive(BindableObject view)
		{
			return (Color)view.GetValue(ThumbColorInactiveProperty);
		}

		public static void SetThumbColorInactive(BindableObject view, Color value)
		{
			view.SetValue(ThumbColorInactiveProperty, value);
		}

		static void OnEnabledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as View;
			// Any View is accepted, not only Switch; other bindables are ignored.
			if (view == null)
				return;

			if ((bool)newValue)
				{
					// Each switch to true adds another effect instance.
					view.Effects.Add(new SwitchActualEffect());
				}
				else
				{
					// Removes a single instance, so if several were added, the others remain.
					var toRemove = view.Effects.FirstOrDefault(e => e is SwitchActualEffect);
					if (toRemove != null)
						view.Effects.Remove(toRemove);
			}
		}
	}
}
