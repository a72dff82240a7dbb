/*
 * Renders Xamarin.Forms labels on Android at a fixed size that ignores the system font-scale
 * setting, re-applying the label's font size in density-independent units after each element
 * change and property change.
 */
using Android.Content;
using Android.Widget;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Companion.Droid.CustomViewRenderer
{
    public class AndroidEvletroUnscaleableLabelRenderer : LabelRenderer
    {
        public AndroidEvletroUnscaleableLabelRenderer(Context context) : base(context)
        {
            AutoPackage = false;
        }

        protected void SetFontSizeAgain()
        {
            TextView text = this.Control;
            Label label = this.Element;
            if(text != null && label != null)
            {
                // Dip units follow screen density but not the user's font scale, which applies to
                // SP sizes.
                text.SetTextSize(Android.Util.ComplexUnitType.Dip, label.Font.ToScaledPixel());
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            SetFontSizeAgain();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The base handler runs first, so any text size it sets is overwritten here.
            SetFontSizeAgain();
        }
    }
}
