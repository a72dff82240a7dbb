using System;
using Android.App;
using Android.Runtime;
using Com.Evletro.Common;

namespace ElbeZa.Droid
{
    /// <summary>
    /// The app's Application class: keeps the activity in front for the services of the shared
    /// code that need one (icons of the app's resources, dialogs).
    /// </summary>
    [Application]
    public class MainApplication : CommonApplication
    {
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }
    }
}
