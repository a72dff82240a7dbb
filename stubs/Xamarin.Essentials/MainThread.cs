// Stand-in for Xamarin.Essentials.MainThread: the main thread is the one of Xamarin.Forms' platform
// stand-in; without one, work runs synchronously on the calling thread.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static bool IsMainThread => !StandInDevice.FormsRunning || !Device.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (IsMainThread)
            {
                action();
            }
            else
            {
                Device.BeginInvokeOnMainThread(action);
            }
        }
    }
}
