using Android.Content;
using Android.OS;
using Android.Webkit;
using Com.Evletro.Common.Views;
using Xamarin.Forms.Platform.Android;
using View = Android.Views.View;

namespace Com.Evletro.Common.Droid.ViewRenderers
{
    /// <summary>
    /// Anpassungen am WebView-Renderer.
    /// </summary>
    public class AndroidEvletroWebViewRenderer : WebViewRenderer
    {
        /// <summary>
        /// Konstruktor.
        /// </summary>
        /// <param name="context"></param>
        public AndroidEvletroWebViewRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Nativen WebView nach den eigenen Wünschen anpassen.
        /// <note>Wird nur aufgerufen, wenn die Ansicht erstellt wird.</note>
        /// </summary>
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (Control != null)
            {
                // With multiple windows off, links that ask for a new window load in this same
                // view.
                Control.Settings.SetSupportMultipleWindows(false);
                // Lets pages load file and content URIs.
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowContentAccess = true;
            }
        }
    }
}
