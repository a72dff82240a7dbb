/*
 * A ProgressBar that offers the standard Android constructors, including the JNI handle
 * constructor used when wrapping an existing Java instance. Its only change in behaviour is how it
 * handles a failure while restoring saved state.
 */
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Widget;

namespace Com.Evletro.Companion.Droid.CustomViewRenderer
{
    public class CustomProgressBar : ProgressBar
    {
        public CustomProgressBar(Context context) : base(context)
        {
        }

        public CustomProgressBar(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomProgressBar(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
        {
        }

        public CustomProgressBar(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : base(context, attrs, defStyleAttr, defStyleRes)
        {
        }

        protected CustomProgressBar(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        /// <summary>
        /// If restoring the saved state throws, the bar restores the state it currently saves
        /// instead, so the exception does not propagate and the bar keeps its current values.
        /// </summary>
        public override void OnRestoreInstanceState(IParcelable state)
        {
            try
            {
                base.OnRestoreInstanceState(state);
            }
            catch
            {
                base.OnRestoreInstanceState(OnSaveInstanceState());
            }
        }
    }
}
