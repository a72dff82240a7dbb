/*
 * Adds a ScrollViewActualEffect to a View when IsEnabled becomes true, and removes the first one
 * found when it becomes false. IsOverscrollEnabled is only stored on the view for other code to
 * read.
 */
using System.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	public static class ScrollViewEffect
	{
		/// <summary>
		/// Defaults to true, unlike IsEnabled, so overscroll stays on unless it is set explicitly.
		/// </summary>
		public static readonly BindableProperty IsOverscrollEnabledProperty =
			BindableProperty.CreateAttached("IsOverscrollEnabled", typeof(bool), typeof(ScrollViewEffect), true);

		public static readonly BindableProperty IsEnabledProperty =
			BindableProperty.CreateAttached("IsEnabled", typeof(bool), typeof(ScrollViewEffect), false, propertyChanged: OnEnabledChanged);

		public static bool GetIsEnabled(BindableObject view)
		{
			return (bool)view.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(BindableObject view, bool value)
		{
			view.SetValue(IsEnabledProperty, value);
		}

		public static bool GetIsOverscrollEnabled(BindableObject view)
		{
			return (bool)view.GetValue(IsOverscrollEnabledProperty);
		}

		public static void SetIsOverscrollEnabled(BindableObject view, bool value)
		{
			view.SetValue(IsOverscrollEnabledProperty, value);
		}

		static void OnEnabledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as View;
			// Any View is accepted, not only ScrollView; other bindables are ignored.
			if (view == null)
				return;

			if ((bool)newValue)
			{
				view.Effects.Add(new ScrollViewActualEffect());
			}
			else
			{
				var toRemove = view.Effects.FirstOrDefault(e => e is ScrollViewActualEffect);
				if (toRemove != null)
					view.Effects.Remove(toRemove);
			}
		}
	}
}
