using Android.Widget;
using Com.Evletro.Common.Views.Effects;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Views.Effects
{
    /// <summary>
    /// Implementation specific for Android label effects.
    /// </summary>
    public class AndroidLabelEffect : PlatformEffect
    {
        /// <summary>
        /// Override method for when a element is attached.
        /// Will invoked ConfigureControl
        /// </summary>
        protected override void OnAttached()
        {
            ConfigureControl();
        }
        
        /// <summary>
        /// Override method for when a element is detached.
        /// </summary>
        protected override void OnDetached()
        {
        }
        
        /// <summary>
        /// Configure how the native control will behave.
        /// </summary>
        private void ConfigureControl()
        {
            TextView textView = (TextView) Control;
            // Default means no outline colour was set. In that case the label gets no shadow.
            if (LabelEffect.GetOutlineColor(Element) != Color.Default)
            {
                // A small shadow offset by 2,2 in the outline colour draws the outline around the
                // text.
                textView.SetShadowLayer(1.6f,2,2,LabelEffect.GetOutlineColor(Element).ToAndroid());
            }
		}
    }
}
