using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Companion.Droid.CustomViewRenderer
{
    /*!
     * \ingroup COMPANION
     *
     * \page COMPO_ACT_IND Custom Activity Indicator
     *
     * \section CAI_SECT_0 Android Instructions
     *
     * To change the default IndeterminateDrawable use:
     * @code
     * #!c#
     *      new CustomProgressBar(base.Context){Indeterminate = true};
     * @endcode
     * and change the style of the xamarin ProgressBar.
     */

    public class CustomActivityIndicatorRenderer : ActivityIndicatorRenderer
    {
        /// <summary>
        /// Xamarin.Forms passes the Android Context through this constructor when it creates the
        /// renderer.
        /// </summary>
        public CustomActivityIndicatorRenderer(Context context) : base(context)
        {
        }

        protected override Android.Widget.ProgressBar CreateNativeControl()
        {
            // Returning a CustomProgressBar replaces the default spinner drawable; Indeterminate
            // must be true, since the indicator shows no progress value.
            return new CustomProgressBar(base.Context) { Indeterminate = true };
        }
    }
}
