/*
 * A button renderer that strips the native Android button background from the Forms Button it
 * draws.
 */
using Android.Content;
using Com.Evletro.Common.Views;
using Java.Lang;
using Android.Graphics.Drawables;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Views
{
    public class AndroidDebugMenuLockGridRenderer : ButtonRenderer
    {
        public AndroidDebugMenuLockGridRenderer(Context context) : base(context)
        {
        }
        
        protected override void OnElementChanged (ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
            // Resource id 0 removes the background drawable, so the default Android button frame
            // and shading are not drawn.
            Control.SetBackgroundResource(0);
		}
        
    }
}
