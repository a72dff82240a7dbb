using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;

namespace Com.Evletro.Common
{
    /// <summary>
    /// Base of the app's Android Application class: it follows the activities' lifecycle and keeps
    /// the activity in front as ActivityContext, for services that need an activity rather than the
    /// application context.
    /// </summary>
    public class CommonApplication : Application, Application.IActivityLifecycleCallbacks
    {
        public static Context ActivityContext { get; set; }

        public CommonApplication()
        {
        }

        protected CommonApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public override void OnCreate()
        {
            base.OnCreate();
            RegisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            ActivityContext = activity;
        }

        public void OnActivityResumed(Activity activity)
        {
            ActivityContext = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            if (ActivityContext == activity)
            {
                ActivityContext = null;
            }
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
        }

        public void OnActivityStopped(Activity activity)
        {
        }
    }
}
