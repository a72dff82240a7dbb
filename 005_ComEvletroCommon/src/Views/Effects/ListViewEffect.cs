/*
 * Adds a ListViewActualEffect to a ListView when IsEnabled becomes true, along with a tap handler
 * that hides the keyboard. Setting it to false removes the first such effect.
 */
using System.Linq;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	public static class ListViewEffect
	{
		public static readonly BindableProperty IsEnabledProperty =
		BindableProperty.CreateAttached("IsEnabled", typeof(bool), typeof(ListViewEffect), false, propertyChanged: OnEnabledChanged);

		public static bool GetIsEnabled(BindableObject view)
		{
			return (bool)view.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(BindableObject view, bool value)
		{
			view.SetValue(IsEnabledProperty, value);
		}

		static void OnEnabledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var view = bindable as ListView;
			if (view == null)
				return;

			if ((bool)newValue)
			{
				// Each enable attaches another handler. Disabling removes only the effect, so the
				// handler stays.
				view.ItemTapped += (sender, e) => {
					// NewInstance resolves a fresh keyboard helper on every tap.
					DependencyService.Get<IKeyboardHelper>(DependencyFetchTarget.NewInstance).HideKeyboard();
				};

				view.Effects.Add(new ListViewActualEffect());
			}
			else
			{
				var toRemove = view.Effects.FirstOrDefault(e => e is ListViewActualEffect);
				if (toRemove != null)
					view.Effects.Remove(toRemove);
			}
		}
	}
}
