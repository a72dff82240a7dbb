/*
 * Connects the Forms PullHandlerView to a native AndroidPullHandlerView. Native clicks are
 * forwarded to the element's InvokeClick, and changes to the element's FillColor and
 * ForegroundColor are pushed onto the native view. The renderer keeps handlers on both objects and
 * removes them when the element changes and on Dispose. The native view is created on the first
 * non-null element and reused after that, and OnLayout sizes it to fill the renderer.
 */
using Android.Content;
using Android.Views;
using Com.Evletro.Companion.Droid.CustomViewRenderer;
using Com.Evletro.Companion.Droid.Views;
using Com.Evletro.Companion.Views;
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(PullHandlerView), typeof(AndroidPullHandlerViewRenderer))]
namespace Com.Evletro.Companion.Droid.CustomViewRenderer
{
	public class AndroidPullHandlerViewRenderer : Xamarin.Forms.Platform.Android.AppCompat.ViewRenderer<PullHandlerView, Android.Views.View>
	{
		Android.Views.View _pullHandlerView;
		/// <summary>
		/// Element whose PropertyChanged is subscribed and whose InvokeClick receives native
		/// clicks; it is replaced on every element change.
		/// </summary>
		PullHandlerView _originalView;

		public AndroidPullHandlerViewRenderer(Context context) : base(context)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (_pullHandlerView != null)
				{
					_pullHandlerView.Click -= PullHandlerView_Click;
				}

				if (_originalView != null)
				{
					_originalView.PropertyChanged -= OriginalView_PropertyChanged;
				}
			}

			base.Dispose(disposing);
		}

		protected override void OnElementChanged(ElementChangedEventArgs<PullHandlerView> e)
		{
			base.OnElementChanged(e);

			// The old element's handler is removed before the new one is stored, so swapping
			// elements does not leave stale or duplicate colour updates.
			if (_originalView != null)
			{
				_originalView.PropertyChanged -= OriginalView_PropertyChanged;
			}

			// Stored before CreateNativeControl runs so that the native view starts with this
			// element's colours.
			_originalView = e.NewElement;

			if (_originalView != null)
			{
				_originalView.PropertyChanged += OriginalView_PropertyChanged;
			}

			if (e.OldElement != null)
			{
				// Assumes the native view already exists whenever an old element is present, since
				// it is created on the first non-null element.
				_pullHandlerView.Click -= PullHandlerView_Click;
			}

			if (e.NewElement != null)
			{
				if (Control == null)
				{
					_pullHandlerView = CreateNativeControl();
					SetNativeControl(_pullHandlerView);
				}

				// The click handler is added once per new element, after any earlier one has been
				// removed above.
				_pullHandlerView.Click += PullHandlerView_Click;
			}
		}

		void OriginalView_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_pullHandlerView != null)
			{
				// Only these two property names are acted on; every other change is ignored. The
				// cast holds because CreateNativeControl always builds an AndroidPullHandlerView.
				if (e.PropertyName.Equals("FillColor"))
				{
					((AndroidPullHandlerView)_pullHandlerView).SetFillColor(_originalView.FillColor.ToAndroid());
				}
				else if (e.PropertyName.Equals("ForegroundColor"))
				{
					((AndroidPullHandlerView)_pullHandlerView).SetForegroundColor(_originalView.ForegroundColor.ToAndroid());
				}
			}
		}

		void PullHandlerView_Click(object sender, EventArgs e)
		{
			if (_originalView != null)
			{
				_originalView.InvokeClick();
			}
		}

		protected override Android.Views.View CreateNativeControl()
		{
			AndroidPullHandlerView androidPullHandlerView = new AndroidPullHandlerView(Context);
			if (_originalView != null)
			{
				androidPullHandlerView.SetForegroundColor(_originalView.ForegroundColor.ToAndroid());
				androidPullHandlerView.SetFillColor(_originalView.FillColor.ToAndroid());
			}

			return androidPullHandlerView;
		}

		protected override void OnLayout(bool changed, int l, int t, int r, int b)
		{
			if (_pullHandlerView != null)
			{
				// Exact measure specs force the native view to the renderer's size; for example, l
				// 10 and r 110 give a width of 100, laid out from 0,0 in the renderer's own
				// coordinates.
				var msw = MeasureSpec.MakeMeasureSpec(r - l, MeasureSpecMode.Exactly);
				var msh = MeasureSpec.MakeMeasureSpec(b - t, MeasureSpecMode.Exactly);

				_pullHandlerView.Measure(msw, msh);
				_pullHandlerView.Layout(0, 0, r - l, b - t);
			}
		}
	}
}
