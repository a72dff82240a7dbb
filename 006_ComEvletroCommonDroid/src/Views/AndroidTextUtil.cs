/*
 * Measures how wide a string is drawn at a given font size in sp, using a temporary TextView's
 * paint and the current activity's display metrics. The result is converted back from pixels into
 * scale-independent units.
 */
using Android.App;
using Android.Graphics;
using Android.Runtime;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Color = System.Drawing.Color;
using Rect = Android.Graphics.Rect;

namespace Com.Evletro.Common.Droid.Views
{
    /// <summary>
    /// Tool to measure text width.
    /// </summary>
    public class AndroidTextUtil : ITextUtil
    {
        public double CalculateTextWidth(string text, float fontSize)
        {
            // Forms.Context has to be an Activity here; a non-activity context makes this null.
            Activity activity = Forms.Context as Activity;

            Rect bounds = new Rect();

            Android.Widget.TextView textView = new Android.Widget.TextView(activity);
            // Setting the size in sp makes the paint use the same scaled pixel size that a label
            // of this font size would get.
            textView.SetTextSize(Android.Util.ComplexUnitType.Sp, fontSize);
            textView.Paint.GetTextBounds(text, 0, text.Length, bounds);

            // Example: bounds 90 px wide with a scaled density of 3 gives 30.
            return bounds.Width() / activity.Resources.DisplayMetrics.ScaledDensity;
        }
    }
}
