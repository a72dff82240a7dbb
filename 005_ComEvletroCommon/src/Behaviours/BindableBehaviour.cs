/*
 * Lets a Xamarin.Forms behaviour take on the binding context of the element it is attached to, so
 * that bindings on the behaviour resolve against that element's data and follow its later context
 * changes.
 */
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Behaviours
{
	public class BindableBehaviour<T> : Behavior<T> where T : BindableObject
	{
		public T AssociatedObject { get; private set; }
		protected override void OnAttachedTo(T visualElement)
		{
			base.OnAttachedTo(visualElement);

			AssociatedObject = visualElement;
			if (visualElement.BindingContext != null) //avoid early inheritance for robustness
				BindingContext = visualElement.BindingContext;

			visualElement.BindingContextChanged += OnBindingContextChanged;
		}

		private void OnBindingContextChanged(object sender, EventArgs e)
		{
			OnBindingContextChanged();
		}

		protected override void OnDetachingFrom(T view)
		{
			view.BindingContextChanged -= OnBindingContextChanged;
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// This copies the element's context again on each change, so it relies on
			// AssociatedObject having been set in OnAttachedTo first.
			BindingContext = AssociatedObject.BindingContext;
		}
	}
}
