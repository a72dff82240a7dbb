/*
 * Adds a LabelActualEffect to any View when IsEnabled becomes true, and removes the first one
 * found when it becomes false. OutlineColor, which defaults to Color.Default, is only stored here.
 */
using System.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	public static class LabelEffect
	{
		public static readonly BindableProperty OutlineColorProperty =
			BindableProperty.CreateAttached("OutlineColor", typeof(Color), typeof(LabelEffect), Color.Default);

		public static readonly BindableProperty IsEnabledProperty =
			BindableProperty.CreateAttached("IsEnabled", typeof(bool), typeof(LabelEffect), false, propertyChanged: OnEnabledChanged);

		public static bool GetIsEnabled(BindableObject view)
		{
			return (bool)view.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(BindableObject view, bool value)
		{
			view.SetValue(IsEnabledProperty, value);
		}

		public static Color GetOutlineColor(BindableObject view)
		{
			return (Color)view.GetValue(OutlineColorProperty);
		}

		public static void SetOutlineColor(BindableObject view, Color value)
		{
			view.SetValue(OutlineColorProperty, value);
		}

		static void OnEnabledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			// Accepts any View, not just Label; other bindables are ignored.
			var view = bindable as View;
			if (view == null)
				return;

			if ((bool)newValue)
			{
				view.Effects.Add(new LabelActualEffect());
			}
			else
			{
				var toRemove = view.Effects.FirstOrDefault(e => e is LabelActualEffect);
				if (toRemove != null)
					view.Effects.Remove(toRemove);
			}
		}
	}
}
