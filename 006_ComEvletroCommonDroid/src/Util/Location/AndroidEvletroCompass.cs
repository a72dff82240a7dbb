/*
 * Turns the Android orientation sensor into heading events for the shared EvletroCompass. Start
 * registers a private listener with the sensor manager. The listener forwards the first value of
 * each reading, and the outer class re-raises it as OnHeadingChanged with itself as sender. Stop
 * unregisters and unhooks the listener. _listener tells Start and Stop whether a listener exists,
 * while _isRunning reports only whether registration succeeded.
 */
using Android.App;
using Android.Content;
using Android.Hardware;
using Android.Runtime;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;
using System;


namespace Com.Evletro.Common.Droid.Util.Location
{
    public class AndroidEvletroCompass : EvletroCompass
    {
        private SensorListener _listener;
        private bool _isRunning;


        /// <summary>
        /// True when the device has a default sensor of the orientation type; it is checked again
        /// on every read.
        /// </summary>
        public override bool IsSupported
        {
            get
            {
                var sensorManager = (SensorManager)Application.Context.GetSystemService(Context.SensorService);
                return sensorManager.GetDefaultSensor(SensorType.Orientation) != null;
            }
        }


        public override event EventHandler<double> OnHeadingChanged;


        public override void Start()
        {
            // Does nothing while a listener exists, so repeated Start calls never register twice.
            // If registration fails, the listener stays assigned and _isRunning stays false, so
            // later Start calls do nothing until Stop clears it.
            if (_listener == null && IsSupported)
            {
                var sensorManager = (SensorManager)Application.Context.GetSystemService(Context.SensorService);
                _listener = new SensorListener();
                _listener.OnHeadingChanged += Listener_OnHeadingChanged;

                if (!sensorManager.RegisterListener(_listener, sensorManager.GetDefaultSensor(SensorType.Orientation), SensorDelay.Game))
                {
                    EvletroLogger.d("Could not register sensor listener!");
                    return;
                }
                _isRunning = true;
            }
        }


        private void Listener_OnHeadingChanged(object sender, double e)
        {
            OnHeadingChanged?.Invoke(this, e);
        }


        public override void Stop()
        {
            if (_listener != null)
            {
                var sensorManager = (SensorManager)Application.Context.GetSystemService(Context.SensorService);
                sensorManager.UnregisterListener(_listener);
                _listener.OnHeadingChanged -= Listener_OnHeadingChanged;
                _listener = null;
            }
            // Cleared even when no listener was assigned, so calling Stop repeatedly is harmless.
            _isRunning = false;
        }

        public override bool IsRunning()
        {
            return _isRunning;
        }


        private class SensorListener : Java.Lang.Object, ISensorEventListener
        {
            public event EventHandler<double> OnHeadingChanged;


            public void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy)
            {
                // nothing
            }

            public void OnSensorChanged(SensorEvent e)
            {
                // Values[0] of an orientation sensor event is the azimuth; it arrives as a float
                // and is widened to double for the event.
                var heading = e.Values[0];
                OnHeadingChanged?.Invoke(this, Convert.ToDouble(heading));
            }
        }
    }
}
