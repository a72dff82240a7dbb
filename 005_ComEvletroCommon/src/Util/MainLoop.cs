/*
 * Provides a single shared heartbeat that calls every registered listener from a repeating Device
 * timer, passing the milliseconds since the previous heartbeat. Adding a listener to an empty list
 * switches the loop on; StopLoop switches it off, and Revive switches it back on if listeners
 * remain. The timer itself never stops: while switched off, each tick returns at once. Listener
 * calls are made under a lock on the list, which AddListener and RemoveListener also take.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace Com.Evletro.Common.Util
{
    public class MainLoop : IMainLoop
    {
        public interface HeartbeatListener
        { 
            void OnHeartbeat(long sinceLastHeartbeat);
        }

        private static MainLoop instance = null;

        public static MainLoop Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MainLoop();
                }
                return instance;
            }
            
        }

        private List<HeartbeatListener> _listeners = new List<HeartbeatListener>();
        private bool _isRunning = false;
        private long _lastHeartbeat = 0;
        /// <summary>
        /// Only GetPeriod reports this value; the timer interval is fixed when the constructor
        /// runs.
        /// </summary>
        private int _period = 10000;

        public const int HEARTBEAT_PERIOD = 10000;

        private MainLoop()
        {
            // FromTicks(10000 * 10000) is 100,000,000 ticks of 100 ns, so the timer fires every 10
            // seconds, and later SetPeriod calls do not change this.
            Device.StartTimer(TimeSpan.FromTicks(_period * HEARTBEAT_PERIOD), () => RunMainLoop());
        }

        private bool RunMainLoop()
        {
            // While stopped, the Device timer keeps ticking but no heartbeat is sent.
            if (!_isRunning) { return true; }
            // On the first heartbeat _lastHeartbeat is 0, so delta is the whole current time in
            // milliseconds from DateTime's zero point; after StopLoop and Revive, it also spans
            // the stopped time.
            var delta = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond - _lastHeartbeat;
            try
            {
                lock (_listeners)
                {
                    // Iterates a copy, so a listener that adds or removes listeners inside
                    // OnHeartbeat on this thread, where the lock is re-entrant, does not disturb
                    // the iteration.
                    foreach (var item in _listeners.ToArray())
                    {
                        try
                        {
                            // One throwing listener is logged, and the rest still run.
                            item.OnHeartbeat(delta);
                        }
                        catch (Exception ex)
                        {
                            EvletroLogger.e("Problem in OnHeartbeat for listener: " + item.ToString());
                            EvletroLogger.e(ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EvletroLogger.e("Exception while accessing listener array.");
                EvletroLogger.e(ex);
            }
            // Stamped after all listeners return, so the next delta excludes the time spent in
            // them.
            _lastHeartbeat = DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond;
            // Returning true keeps the Device timer repeating.
            return true;
        } 

        public void AddListener(HeartbeatListener listener)
        {
            lock(_listeners)
            {
                // Null and already-registered listeners are ignored.
                if (listener != null && !_listeners.Contains(listener))
                {
                    // Adding to an empty list restarts the loop; if listeners are already present,
                    // a stopped loop stays stopped until Revive.
                    if (_listeners.Count == 0 && !_isRunning)
                    {
                        _isRunning = true;
                    }
                    EvletroLogger.v("Adding listener: " + listener.ToString());
                    _listeners.Add(listener);
                    string str = "";
                    foreach (var item in _listeners)
                    {
                        str += item.ToString() + ",";
                    }
                    EvletroLogger.v("Now having " + _listeners.Count + " listener(s): " + str);
                }
            }
        }

        public long GetPeriod()
        {
            return _period;
        }

        public bool HasListener(HeartbeatListener listener)
        {
            return _listeners.Contains(listener);
        }

        public void RemoveListener(HeartbeatListener listener)
        {
            if (listener == null) { return; }
            lock (_listeners)
            {
                EvletroLogger.v("Removing listener: " + listener.ToString());
                // Removing the last listener does not stop the loop; ticks keep running with
                // nothing to call until StopLoop.
                _listeners.Remove(listener);
                string str = "";
                foreach (var item in _listeners)
                {
                    str += item.ToString() + ",";
                }
                EvletroLogger.v("Now having " + _listeners.Count + " listener(s): " + str);
            }
        }

        public void Revive()
        {
            // Does nothing when no listeners remain; AddListener restarts the loop in that case.
            if (!_isRunning && _listeners.Count > 0)
            {
                _isRunning = true;            
            }
        }

        public void SetPeriod(int period)
        {
            _period = period;
        }

        public void StopLoop()
        {
            _isRunning = false;
        }
    }
}
