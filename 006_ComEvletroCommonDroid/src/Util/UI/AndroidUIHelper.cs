using Android.Content;
using Android.Widget;
using Android.Views;

namespace Com.Evletro.Common.Droid.Util.UI
{
    public class AndroidUIHelper
    {
        public static bool UI_DEBUGGING_ENABLED = false;

        /// <summary>
        /// Converts device independant pixels into real pixels.
        /// </summary>
        public static double ConvertDpToPixel(double dp, Context context)
        {
            // Density is the scale from dp to physical pixels, e.g. 10 dp at density 2.625 gives
            // 26.25 px.
            return dp * context.Resources.DisplayMetrics.Density;
        }

        /// <summary>
        /// Converts device independant pixels into real pixels.
        /// </summary>
        public static float ConvertDpToPixelF(float dp, Context context)
        {
            return dp * context.Resources.DisplayMetrics.Density;
        }

        /// <summary>
        /// Converts device independant pixels into real pixels.
        /// </summary>
        public static int ConvertDpToPixelAsInt(double dp, Context context)
        {
            // The cast truncates toward zero rather than rounding, so 26.25 becomes 26 and 26.9
            // also becomes 26.
            return (int)ConvertDpToPixel(dp, context);
        }

        /// <summary>
        /// Converts device independant pixels into real pixels.
        /// </summary>
        public static int ConvertDpToPixelAsIntF(float dp, Context context)
        {
            return (int)ConvertDpToPixelF(dp, context);
        }

        /// <summary>
        /// Converts real pixels into device independant pixels.
        /// </summary>
        public static double ConvertPixelsToDp(double px, Context context)
        {
            // This is the inverse of the dp conversion, e.g. 30 px at density 3 gives 10 dp.
            return px / context.Resources.DisplayMetrics.Density;
        }

        /// <summary>
        /// Converts real pixels into device independant pixels.
        /// </summary>
        public static float ConvertPixelsToDpF(float px, Context context)
        {
            return px / context.Resources.DisplayMetrics.Density;
        }

        /// <summary>
        /// Converts real pixels into device independant pixels.
        /// </summary>
        public static int ConvertPixelsToDpAsInt(double px, Context context)
        {
            return (int)ConvertPixelsToDp(px, context);
        }

        /// <summary>
        /// Converts real pixels into device independant pixels.
        /// </summary>
        public static int ConvertPixelsToDpAsIntF(float px, Context context)
        {
            return (int)ConvertPixelsToDpF(px, context);
        }

        /// <summary>
        /// Converts platform independant pixels into real pixels.
        /// </summary>
        public static double ConvertSpToPixel(double dp, Context context)
        {
            // ScaledDensity also includes the user's font size setting, so it can differ from
            // Density; it is used for text sizes.
            return dp * context.Resources.DisplayMetrics.ScaledDensity;
        }

        /// <summary>
        /// Converts platform independant pixels into real pixels.
        /// </summary>
        public static float ConvertSpToPixelF(float dp, Context context)
        {
            return dp * context.Resources.DisplayMetrics.ScaledDensity;
        }

        /// <summary>
        /// Search for an unused ID. Unused meaning not in the tree of the given viewgroup currently.
        /// </summary> 
        /// <param name="viewGroup">Starting point of the new ID search.</param>
        public static int FindUnusedId(ViewGroup viewGroup)
        {
            // Counting down from int.MaxValue, the first value tried is MaxValue - 1. The result
            // is unused only within this view tree right now, not across the whole app.
            var newId = int.MaxValue;

            do newId--; while (viewGroup.FindViewById(newId) != null);

            return newId;
        }

        public static LinearLayout.LayoutParams GenerateLLParamsMatchParentWrapContent()
        {
            // -1 is MATCH_PARENT and -2 is WRAP_CONTENT, given as width then height.
            return new LinearLayout.LayoutParams(-1, -2);
        }

        public static LinearLayout.LayoutParams GenerateLLParamsWrapContentMatchParent()
        {
            return new LinearLayout.LayoutParams(-2, -1);
        }

        public static LinearLayout.LayoutParams GenerateLLParamsWrapContentWrapContent()
        {
            return new LinearLayout.LayoutParams(-2, -2);
        }

        public static RelativeLayout.LayoutParams GenerateRLParamsMatchParentMatchParent()
        {
            return new RelativeLayout.LayoutParams(-1, -1);
        }

        public static RelativeLayout.LayoutParams GenerateRLParamsMatchParentWarpContent()
        {
            return new RelativeLayout.LayoutParams(-1, -2);
        }

        public static RelativeLayout.LayoutParams GenerateRLParamsWrapContentWarpContent()
        {
            return new RelativeLayout.LayoutParams(-2, -2);
        }
    }
}
