/*
 * Debounces map viewport changes. Every change is forwarded at once as RegularViewportChangeEvent
 * and restarts a one-shot timer. SignificantViewportChangeEvent fires on the main thread, with the
 * latest sender and args, only after no change has arrived for the interval (500 ms by default).
 */
using System;
using System.Timers;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Common.Maps.Basic
{
    public class EvletroMapViewportChangedHelper
    {
        public event EventHandler<ViewportChangedEventArgs> SignificantViewportChangeEvent;
        public event EventHandler<ViewportChangedEventArgs> RegularViewportChangeEvent;

        private Timer _timer;
        private ViewportChangedEventArgs _lastEventArgs;
        private object _lastSender;
        

        public EvletroMapViewportChangedHelper(int ms = 500)
        {
            _timer = new Timer(ms);
            _timer.Elapsed += OnTimerElapsed;
            _timer.AutoReset = false;
        }

        public void OnHandleViewportChanged(object sender, ViewportChangedEventArgs e)
        {
            _lastSender = sender;
            _lastEventArgs = e;

            _timer.Stop();
            // Stopping before starting resets the countdown, so a burst of changes produces one
            // significant event.
            _timer.Start();

            RegularViewportChangeEvent?.Invoke(sender, e);
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // The timer fires on a pool thread, so the event is marshalled to the main thread.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                SignificantViewportChangeEvent?.Invoke(_lastSender, _lastEventArgs);
            });
        }
    }
}
