/*
 * The assembly attribute makes Xamarin.Forms render every EvletroLabel with the stock Android
 * label renderer.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Com.Evletro.Common.Droid.Common.ViewRenderers;
using Com.Evletro.Common.TextHelper;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(EvletroLabel), typeof(AndroidLabelRenderer))]
namespace Com.Evletro.Common.Droid.Common.ViewRenderers
{
    /// <summary>
    /// Registered for EvletroLabel; it adds no behaviour beyond the Xamarin LabelRenderer.
    /// </summary>
    public class AndroidLabelRenderer : Xamarin.Forms.Platform.Android.LabelRenderer
    {
        /// <summary>
        /// Constructor Xamarin.Forms uses to create the renderer with the current Android context.
        /// </summary>
        public AndroidLabelRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Marked Obsolete; it has the JNI handle and ownership signature the Android runtime uses
        /// to wrap an existing Java instance.
        /// </summary>
        [Obsolete]
        public AndroidLabelRenderer(IntPtr handle, JniHandleOwnership transfer)
        {
        }
    }
}
