/*
 * Defines attached properties for Entry controls. Setting IsEnabled to true adds an
 * EntryActualEffect; setting it to false removes the first one found. HasClearTextIcon,
 * HasUnderline and IsAutoComplete only store values on the view, and nothing here reacts when they
 * change.
 */
using System.Linq;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	public static class EntryEffect
	{
		public static readonly BindableProperty HasClearTextIconProperty =
			BindableProperty.CreateAttached("HasClearTextIcon", typeof(bool), typeof(EntryEffect), false);

		/// <summary>
		/// The underline defaults to true; the other stored flags default to false.
		/// </summary>
		public static readonly BindableProperty HasUnderlineProperty =
			BindableProperty.CreateAttached("HasUnderline", typeof(bool), typeof(EntryEffect), true);

		public static readonly BindableProperty IsAutoCompleteProperty =
			BindableProperty.CreateAttached("IsAutoComplete", typeof(bool), typeof(EntryEffect), false);

		public static readonly BindableProperty IsEnabledProperty =
			BindableProperty.CreateAttached("IsEnabled", typeof(bool), typeof(EntryEffect), false, propertyChanged: OnEnabledChanged);

		public static bool GetIsEnabled(BindableObject view)
		{
			return (bool)view.GetValue(IsEnabledProperty);
		}

		public static void SetIsEnabled(BindableObject view, bool value)
		{
			view.SetValue(IsEnabledProperty, value);
		}

		public static bool GetIsAutoComplete(BindableObject view)
		{
			return (bool)view.GetValue(IsAutoCompleteProperty);
		}

		public static void SetIsAutoComplete(BindableObject view, bool value)
		{
			view.SetValue(IsAutoCompleteProperty, value);
		}

		public static bool GetHasClearTextIcon(BindableObject view)
		{
			return (bool)view.GetValue(HasClearTextIconProperty);
		}

		public static void SetHasClearTextIcon(BindableObject view, bool value)
		{
			view.SetValue(HasClearTextIconProperty, value);
		}

		public static bool GetHasUnderline(BindableObject view)
		{
			return (bool)view.GetValue(HasUnderlineProperty);
		}

		public static void SetHasUnderline(BindableObject view, bool value)
		{
			view.SetValue(HasUnderlineProperty, value);
		}

		static void OnEnabledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var entry = bindable as Entry;
			// Non-Entry targets keep the stored value but get no effect.
			if (entry == null)
				return;

			if ((bool)newValue)
			{
				// Each switch to true adds a new effect instance.
				entry.Effects.Add(new EntryActualEffect());
			}
			else
			{
				// Only the first matching effect is removed.
				var toRemove = entry.Effects.FirstOrDefault(e => e is EntryActualEffect);
				if (toRemove != null)
					entry.Effects.Remove(toRemove);
			}
		}
	}
}
