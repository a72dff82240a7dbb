using System;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Widget;
using Com.Evletro.Common.Droid.Common.ViewRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AView = Android.Views.View;

[assembly: ExportRenderer(typeof(Editor), typeof(AndroidEditorWithoutUnderlineViewRenderer))]
namespace Com.Evletro.Common.Droid.Common.ViewRenderers
{
    /// <summary>
    /// Applies to every Editor in the app, not only selected ones.
    /// </summary>
    public class AndroidEditorWithoutUnderlineViewRenderer : EditorRenderer
    {
        public AndroidEditorWithoutUnderlineViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control == null)
            {
                return;
            }
            // A null background removes the underline drawn by the default EditText background.
            Control.Background = null;

            SetCursorColor();
        }

        private void SetCursorColor()
        {
            // Sets the private mCursorDrawableRes field to 0 through reflection, which makes the
            // cursor follow the text colour. The field name must match the platform's TextView.
            // Where the platform blocks access to the field, the default cursor is kept.
            try
            {
                IntPtr cursorDrawableFieldId = JNIEnv.GetFieldID(JNIEnv.FindClass(typeof(TextView)), "mCursorDrawableRes", "I");
                JNIEnv.SetField(Control.Handle, cursorDrawableFieldId, 0);
            }
            catch (Exception)
            {
            }
        }
    }
}
