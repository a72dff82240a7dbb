/*
 * Runs an action on the main UI thread. One helper always queues it; the other runs it inline when
 * already there and can block the caller until it finishes.
 */
using System;
using System.Threading;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    public class MainThreadHelper
    {
        public static void InvokeOnMainThread(Action action)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                action();
            });
        }

        public static void CheckedInvokeOnMainThread(Action action, bool snychronize = false)
        {
            if (MainThread.IsMainThread)
            {
                // Running inline here keeps the synchronous path below from blocking the main
                // thread while it waits for itself.
                action();
                return;
            }
            if (snychronize)
            {
                EventWaitHandle Wait = new AutoResetEvent(false);
                Device.BeginInvokeOnMainThread(() =>
                {
                    action();
                    Wait.Set();
                });
                Wait.WaitOne();
                return;
            }
            Device.BeginInvokeOnMainThread(() =>
            {
                action();
            });
        }
    }
}
