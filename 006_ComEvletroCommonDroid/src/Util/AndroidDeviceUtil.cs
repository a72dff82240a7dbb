/*
 * Reads and sets the window brightness of the current Forms activity, where values are fractions
 * of full brightness.
 */
using Android.App;
using Android.Views;
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Util
{
    public class AndroidDeviceUtil : Com.Evletro.Common.Util.IDeviceUtil
    {
        public float GetScreenBrightness()
        {
            var activity = (Forms.Context as Activity);
            var layout   = activity.Window.Attributes;
            return layout.ScreenBrightness;
        }

        public void SetScreenBrightness(float percentage)
        {
            var activity = (Forms.Context as Activity);
            var layout   = activity.Window.Attributes;
            // Caps the value at 1, so 1.5 becomes 1; smaller values pass through. Reassigning
            // Attributes makes the window apply the change.
            layout.ScreenBrightness = Math.Min(1, percentage);
            activity.Window.Attributes = layout;
        }
    }
}
