/*
 * Sets the text cursor drawable of each native Entry control to resource id 0. On Android Q and
 * later this goes through SetTextCursorDrawable; on older versions 0 is written into TextView's
 * private mCursorDrawableRes int field over JNI.
 */
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Com.Evletro.Common.Droid.Util;
using Java.Lang;
using Xamarin.Forms.Platform.Android;
using static Android.Graphics.Color;
using Exception = System.Exception;

namespace Com.Evletro.Common.Droid.ViewRenderer
{
    public class AndroidEvletroEntryRenderer : EntryRenderer
    {
        public AndroidEvletroEntryRenderer(Context context) : base(context) {}
        
        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Xamarin.Forms.Entry> e)
        {
            base.OnElementChanged(e);
            
            // java.lang.NoSuchFieldException: No field mCursorDrawableRes in class Landroid/widget/TextView; (declaration of 'android.widget.TextView' appears in /system/framework/framework.jar)
            var deviceAndAppInfo = new AndroidDeviceAndAppInfo();

            if (int.Parse(deviceAndAppInfo.OSVersionCode) >= (int)Android.OS.BuildVersionCodes.Q)
            {
                Control.SetTextCursorDrawable(0);
                // Returning here keeps newer versions away from the private field lookup below.
                return;
            }                
            var field = JNIEnv.FindClass(typeof(Android.Widget.TextView));
            // "I" is the JNI signature of an int field.
            var fieldId = JNIEnv.GetFieldID(field, "mCursorDrawableRes", "I");
            JNIEnv.SetField(Control.Handle, fieldId, 0);
        }
        
    }
}
