/*
 * Hides the soft keyboard for the focused window of the current Activity and reports whether the
 * input method is accepting text.
 */
using Android.App;
using Android.Content;
using Android.Views.InputMethods;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Common.Util
{
    public class DroidKeyboardHelper : IKeyboardHelper
    {

        public void HideKeyboard()
        {
            var context = global::Xamarin.Forms.Forms.Context;
            if (context.GetSystemService(global::Android.Content.Context.InputMethodService) is InputMethodManager inputMethodManager && context is Activity activity) 
            {
                var token = (context as Activity)?.CurrentFocus?.WindowToken;
                inputMethodManager.HideSoftInputFromWindow(token, HideSoftInputFlags.None);

                // Clearing focus from the decor view leaves no view focused once the keyboard is
                // hidden.
                activity.Window.DecorView.ClearFocus();
            }
        }

        public bool KeyboardIsShown()
        {
            var inputMethodManager = Xamarin.Forms.Forms.Context.GetSystemService(global::Android.Content.Context.InputMethodService) as InputMethodManager;
            // IsAcceptingText reports whether a view is currently connected for text input, and it
            // serves here as the keyboard-shown signal.
            return inputMethodManager.IsAcceptingText;
        }
    }
}
