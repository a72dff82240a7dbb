/*
 * Tints the native switch thumb and track to match its checked state, using colors from the
 * SwitchEffect attached properties. The tint is applied once when an element is attached and again
 * on every Toggled event. An unset active thumb color falls back to the application's PrimaryColor
 * resource, and an unset inactive thumb color falls back to gray. An unset track color leaves the
 * track filter untouched. The thumb uses Multiply, which darkens the drawable's own shading by the
 * color. The track uses Src, which replaces its pixels with the solid color.
 */
using Android.Content;
using Android.Graphics;
using Com.Evletro.Common.Views.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;

namespace Com.Evletro.Companion.Droid.CustomViewRenderer
{
    public class AndroidSwitchRenderer : Xamarin.Forms.Platform.Android.SwitchRenderer
    {
        /// <summary>
        /// Keeps the element whose Toggled event is subscribed so the handler can be removed when
        /// the element changes or the renderer is disposed.
        /// </summary>
        private Switch _view;

        public AndroidSwitchRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);

            // On detach nothing is tinted or subscribed here; removing the handler for this case
            // is left to Dispose.
            if (e.NewElement == null)
            {
                return;
            }

            // Removing the handler from the previous element keeps one renderer from holding
            // several subscriptions.
            if (_view != null)
            {
                _view.Toggled -= OnCheckedChange;
            }

            _view = Element;
            // The handler is attached only when a native control exists, so without one neither
            // tinting nor toggle tracking happens.
            if (Control != null)
            {
                if (Control.Checked)
                {
                    if (SwitchEffect.GetThumbColorActive(Element) != Color.Default)
                    {
                        Control.ThumbDrawable.SetColorFilter(SwitchEffect.GetThumbColorActive(Element).ToAndroid(), PorterDuff.Mode.Multiply);
                    }
                    else
                    {
                        // Expects an application resource named PrimaryColor that holds a
                        // Xamarin.Forms Color, since the cast requires that type.
                        Control.ThumbDrawable.SetColorFilter(((Color)Application.Current.Resources["PrimaryColor"]).ToAndroid(), PorterDuff.Mode.Multiply);
                    }

                    if (SwitchEffect.GetTrackColorActive(Element) != Color.Default)
                    {
                        // With no active track color, whatever filter the track already had stays
                        // in place.
                        Control.TrackDrawable.SetColorFilter(SwitchEffect.GetTrackColorActive(Element).ToAndroid(), PorterDuff.Mode.Src);
                    }
                }
                else
                {
                    if (SwitchEffect.GetThumbColorInactive(Element) != Color.Default)
                    {
                        Control.ThumbDrawable.SetColorFilter(SwitchEffect.GetThumbColorInactive(Element).ToAndroid(), PorterDuff.Mode.Multiply);
                    }
                    else
                    {
                        Control.ThumbDrawable.SetColorFilter(Color.Gray.ToAndroid(), PorterDuff.Mode.Multiply);
                    }

                    if (SwitchEffect.GetTrackColorInactive(Element) != Color.Default)
                    {
                        Control.TrackDrawable.SetColorFilter(SwitchEffect.GetTrackColorInactive(Element).ToAndroid(), PorterDuff.Mode.Src);
                    }
                }


                _view.Toggled += OnCheckedChange;
            }
        }
        /// <summary>
        /// _view is assigned only after an element with a control has been attached.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _view.Toggled -= OnCheckedChange;

            base.Dispose(disposing);
        }

        /// <summary>
        /// Reads the state from Control.Checked rather than e.Value and repeats the same color
        /// choice as OnElementChanged.
        /// </summary>
        private void OnCheckedChange(object sender, ToggledEventArgs e)
        {
            if (Control.Checked)
            {
                if (SwitchEffect.GetThumbColorActive(Element) != Color.Default)
                {
                    Control.ThumbDrawable.SetColorFilter(SwitchEffect.GetThumbColorActive(Element).ToAndroid(), PorterDuff.Mode.Multiply);
                }
                else
                {
                    Control.ThumbDrawable.SetColorFilter(((Color)Application.Current.Resources["PrimaryColor"]).ToAndroid(), PorterDuff.Mode.Multiply);
                }

                if (SwitchEffect.GetTrackColorActive(Element) != Color.Default)
                {
                    Control.TrackDrawable.SetColorFilter(SwitchEffect.GetTrackColorActive(Element).ToAndroid(), PorterDuff.Mode.Src);
                }
            }
            else
            {
                if (SwitchEffect.GetThumbColorInactive(Element) != Color.Default)
                {
                    Control.ThumbDrawable.SetColorFilter(SwitchEffect.GetThumbColorInactive(Element).ToAndroid(), PorterDuff.Mode.Multiply);
                }
                else
                {
                    Control.ThumbDrawable.SetColorFilter(Color.Gray.ToAndroid(), PorterDuff.Mode.Multiply);
                }

                if (SwitchEffect.GetTrackColorInactive(Element) != Color.Default)
                {
                    Control.TrackDrawable.SetColorFilter(SwitchEffect.GetTrackColorInactive(Element).ToAndroid(), PorterDuff.Mode.Src);
                }
            }
        }
    }
}
