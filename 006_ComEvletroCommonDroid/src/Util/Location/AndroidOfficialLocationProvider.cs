/*
 * Obtains device positions from Android's LocationManager and republishes them as EvletroPosition
 * events, either once or continuously. GetLocation registers a listener with the network provider
 * and, for FINE accuracy, also with GPS, asking for updates at 1000 ms and 1 m; a missing
 * permission or disabled providers are reported through OnPositionError instead. Both nested
 * listeners forward fixes to OnLocationChanged, which drops repeated timestamps and network fixes
 * that arrive within ten seconds of a GPS fix before raising OnPositionAquired. The one-time
 * listener unregisters itself on its first fix. The tracking listener is kept in a field, reused
 * by StartLocationTracking, and removed by StopLocationTracking, Cancel or Dispose.
 */
using Android.Locations;
using Android.OS;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using System;
using AndroidAppLocation = Android.Locations.Location;
using AppLocation = Com.Evletro.Common.Util.Location.EvletroPosition;
using Android.App;
using Android.Content;
using Android.Runtime;
using Com.Evletro.Common.EventArguments;
using Xamarin.Forms;
using Android.Provider;
using Com.Evletro.Common.Util;
using AndroidX.Core.Content;

namespace Com.Evletro.Common.Droid.Util.Location
{
    public class AndroidOfficialLocationProvider : Java.Lang.Object, IOfficialLocationProvider
    {
        /// <summary>
        /// Created on the first StartLocationTracking call and reused afterwards, so one tracking
        /// listener serves every tracking request.
        /// </summary>
        TrackingLocationListener _trackingListener;
        /// <summary>
        /// The last fix that was accepted, used to filter duplicates and network fixes that follow
        /// a GPS fix.
        /// </summary>
        AndroidAppLocation _lastLocation;

        public event EventHandler<AppLocation> OnPositionAquired;
        public event EventHandler<AppLocation> OnPositionError;

        public void Cancel()
        {
            StopLocationTracking();
        }

        /// <summary>
        /// Detaches every subscriber from both events before stopping tracking, so no handler is
        /// called after disposal.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (OnPositionAquired != null)
            {
                foreach (EventHandler<EvletroPosition> d in OnPositionAquired.GetInvocationList())
                {
                    OnPositionAquired -= d;
                }
            }
            if (OnPositionError != null)
            {
                foreach (EventHandler<EvletroPosition> d in OnPositionError.GetInvocationList())
                {
                    OnPositionError -= d;
                }
            }
            StopLocationTracking();
        }

        public void GetLocation(EvletroDesiredAccuracy accuracy, ILocationListener listener)
        {
            Context context = Forms.Context;
            LocationManager locationManager = context.GetSystemService(Context.LocationService) as LocationManager;
            try
            {
                bool isProviderEnabled = false;
                // Permission is checked once and applies to both providers.
                bool appHasLocationPermission = DoesAppHaveLocationPermission(context);

                if (locationManager.IsProviderEnabled(LocationManager.NetworkProvider) && appHasLocationPermission)
                {
                    // Updates are delivered on the calling thread's looper, at most once per
                    // second and after at least one metre of movement.
                    locationManager.RequestLocationUpdates(LocationManager.NetworkProvider, 1000, 1, listener, Looper.MyLooper());
                    isProviderEnabled = true;
                }
                else
                {
                    EvletroLogger.v("Network Provider is not enabled");
                }

                // COARSE uses only the network provider. FINE adds GPS, so both providers can
                // deliver fixes to the same listener.
                if (accuracy == EvletroDesiredAccuracy.FINE)
                {
                    if (locationManager.IsProviderEnabled(LocationManager.GpsProvider) && appHasLocationPermission)
                    {
                        locationManager.RequestLocationUpdates(LocationManager.GpsProvider, 1000, 1, listener, Looper.MyLooper());
                        isProviderEnabled = true;
                    }
                    else
                    {
                        EvletroLogger.v("GPS Provider is not enabled");
                    }
                }
                // A missing permission takes precedence and is reported as LOCATION_DISABLED_APP,
                // even when the providers are also off.
                if (!appHasLocationPermission)
                {
                    AppLocation pos = new AppLocation() { PositionError = EvletroPositionError.LOCATION_DISABLED_APP };
                    if (OnPositionError != null)
                    {
                        OnPositionError(this, pos);
                    }
                }
                else if (!isProviderEnabled)
                {
                    AppLocation pos = new AppLocation() { PositionError = EvletroPositionError.LOCATION_DISABLED_SYSTEM };
                    if (OnPositionError != null)
                    {
                        OnPositionError(this, pos);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are only logged. No error event is raised for them.
                EvletroLogger.e("Error in getting location. Errorcode: " + ex);
            }
        }

        private bool DoesAppHaveLocationPermission(Context context)
        {
            // Before Android M, permissions are granted at install time, so no runtime check is
            // made.
            if ((int)Build.VERSION.SdkInt < (int)BuildVersionCodes.M)
            {
                return true;
            }
            else
            {
                // Both the coarse and the fine permission must be granted.
                return ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessCoarseLocation) == Android.Content.PM.Permission.Granted && ContextCompat.CheckSelfPermission(context, Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted;
            }
        }

        public void StartLocationTracking(EvletroDesiredAccuracy accuracy)
        {
            if (_trackingListener == null)
            {
                _trackingListener = new TrackingLocationListener(this);
            }
            GetLocation(accuracy, _trackingListener);
        }

        public void GetLocationOnce(EvletroDesiredAccuracy accuracy)
        {
            OneTimeLocationListener listener = new OneTimeLocationListener(this);
            GetLocation(accuracy, listener);
        }

        public void OnLocationChanged(AndroidAppLocation location)
        {
            // A fix with the same timestamp as the last accepted one is a repeat and is dropped.
            // On the first fix _lastLocation is null, so the comparison is false and the fix
            // continues.
            if (location.Time == _lastLocation?.Time)
            {
                return;
            }

            if ("network".Equals(location.Provider))
            {
                if (_lastLocation != null)
                {
                    if ("gps".Equals(_lastLocation.Provider))
                    {
                        // Worked example: after a GPS fix at 100000 ms, a network fix at 105000 ms
                        // (gap 5000) is dropped and one at 112000 ms is accepted. A network fix
                        // older than the GPS fix has a negative gap and is dropped too.
                        if ((location.Time - _lastLocation.Time) < 10000) //last gps position was less than ten seconds ago, so ignore this network position
                        {
                            return;
                        }
                    }
                }
            }
            // Only accepted fixes are stored here, so a dropped network fix does not restart the
            // ten-second window.
            _lastLocation = location;

            // Only the "gps" provider counts as FINE; network and any other provider are reported
            // as COARSE.
            AppLocation pos = new AppLocation()
            {
                Latitude = location.Latitude,
                Longitude = location.Longitude,
                AccuracyInMeters = location.Accuracy,
                PositionSource = "gps".Equals(location.Provider) ? EvletroPostionSource.FINE : EvletroPostionSource.COARSE,
            };

            if (OnPositionAquired != null)
            {
                OnPositionAquired(this, pos);
            }
        }

        /// <summary>
        /// Does nothing if tracking never started. The listener object is kept so that
        /// StartLocationTracking can reuse it.
        /// </summary>
        public void StopLocationTracking()
        {
            RemoveUpdates(_trackingListener);
        }

        /// <summary>
        /// Intended for a listener the caller registered directly through GetLocation.
        /// </summary>
        public void StopLocationTracking(ILocationListener listener)
        {
            RemoveUpdates(listener);
        }

        private void RemoveUpdates(ILocationListener listener)
        {
            if (listener != null)
            {
                // This cast requires Forms.Context to be an Activity.
                LocationManager locationManager = ((Activity)Forms.Context).GetSystemService(Context.LocationService) as LocationManager;
                EvletroLogger.v("OfficialLocationProvider_Android: removing updates for listener:" + listener.GetType().Name);
                locationManager.RemoveUpdates(listener);
            }
        }

        public LocationErrorType IsLocationEnabled()
        {
            // https://developer.android.com/training/location/check-location-settings.html
            Activity activity = Forms.Context as Activity;
            // Unlike DoesAppHaveLocationPermission, this check looks only at the fine-location
            // permission.
            bool permissionsOk = true;
            LocationErrorType locationErrorType = LocationErrorType.Ok;
            if ((int)Build.VERSION.SdkInt >= (int)BuildVersionCodes.M)
            {
                if (ContextCompat.CheckSelfPermission(activity, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                {
                    permissionsOk = false;
                    locationErrorType = LocationErrorType.LocationDisabledInApp;
                }
                else
                {
                    permissionsOk = true;
                }
            }
            // Before Android M permissionsOk stays true, so only the system setting is checked.
            if (!permissionsOk)
            {
                locationErrorType = LocationErrorType.LocationDisabledInApp;
            }
            else
            {
                // The mode defaults to Off if the setting cannot be read. Any mode other than Off,
                // including a network-only mode, counts as enabled.
                int mode = Settings.Secure.GetInt(activity.ContentResolver, Settings.Secure.LocationMode, (int)SecurityLocationMode.Off);
                if (mode == (int)SecurityLocationMode.Off)
                {
                    locationErrorType = LocationErrorType.LocationDisabledInSystem;
                }
            }
            return locationErrorType;
        }


        /// <summary>
        /// RemoveUpdates drops every registration of this listener, including those for both
        /// providers. Removing before forwarding means only the first fix is delivered.
        /// </summary>
        class OneTimeLocationListener : Java.Lang.Object, ILocationListener
        {
            AndroidOfficialLocationProvider _provider;

            public OneTimeLocationListener(AndroidOfficialLocationProvider provider)
            {
                _provider = provider;
            }

            public void OnLocationChanged(AndroidAppLocation location)
            {
                LocationManager locationManager = ContextCompat.GetSystemService(Forms.Context, Java.Lang.Class.FromType(typeof(LocationManager))) as LocationManager;
                EvletroLogger.v("OfficialLocationProvider_Android: removing updates for listener:" + GetType().Name);
                locationManager.RemoveUpdates(this);
                _provider.OnLocationChanged(location);
            }

            /// <summary>
            /// Provider and status changes are ignored; only fixes are forwarded.
            /// </summary>
            public void OnProviderDisabled(string provider)
            {
            }

            public void OnProviderEnabled(string provider)
            {
            }

            public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
            {
            }
        }

        /// <summary>
        /// Stays registered after each fix and keeps forwarding until it is removed through
        /// RemoveUpdates.
        /// </summary>
        class TrackingLocationListener : Java.Lang.Object, ILocationListener
        {
            AndroidOfficialLocationProvider _provider;

            public TrackingLocationListener(AndroidOfficialLocationProvider provider)
            {
                _provider = provider;
            }

            public void OnLocationChanged(AndroidAppLocation location)
            {
                ((Activity)Forms.Context).GetSystemService(Context.LocationService);
                // Every fix goes through the provider's filtering before it is published.
                _provider.OnLocationChanged(location);
            }

            public void OnProviderDisabled(string provider)
            {
            }

            public void OnProviderEnabled(string provider)
            {
            }

            public void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras)
            {
            }
        }

    }
}
