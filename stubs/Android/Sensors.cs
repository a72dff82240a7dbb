// Stand-in for Mono.Android's Android.Locations, Android.Hardware and Android.Bluetooth: the device's
// location providers, orientation sensor, camera and Bluetooth LE adapter. Nothing measures here: a
// fix, a sensor reading or an advertising beacon reaches the listeners when the host (or a test)
// reports one, through the same calls Android's test providers use.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Runtime;

namespace Android.Locations
{
	public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

	public interface ILocationListener : IJavaObject
	{
		void OnLocationChanged(Location location);
		void OnProviderDisabled(string provider);
		void OnProviderEnabled(string provider);
		void OnStatusChanged(string provider, [GeneratedEnum] Availability status, Bundle extras);
	}

	public class Location : Java.Lang.Object
	{
		public Location(string provider) { Provider = provider; }
		public string Provider { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public float Accuracy { get; set; }
		/// <summary>UTC milliseconds since 1970.</summary>
		public long Time { get; set; }
	}

	/// <summary>Providers are on while the secure setting location_mode is not Off.</summary>
	public class LocationManager : Java.Lang.Object
	{
		public const string GpsProvider = "gps";
		public const string NetworkProvider = "network";
		public const string ProvidersChangedAction = "android.location.PROVIDERS_CHANGED";

		readonly List<(string provider, ILocationListener listener, Looper looper)> listeners = new List<(string, ILocationListener, Looper)>();
		readonly Dictionary<string, Location> last = new Dictionary<string, Location>();

		public virtual bool IsProviderEnabled(string provider)
			=> (provider == GpsProvider || provider == NetworkProvider)
			   && Android.Provider.Settings.Secure.GetInt(null, Android.Provider.Settings.Secure.LocationMode, 0) != (int)Android.Provider.SecurityLocationMode.Off;

		/// <summary>Registers the listener; where the provider has a position, the listener gets a fix
		/// of it at once, taken now (a test provider's device stays where it was last put).</summary>
		public virtual void RequestLocationUpdates(string provider, long minTime, float minDistance, ILocationListener listener, Looper looper)
		{
			Location fix;
			lock (listeners)
			{
				listeners.Add((provider, listener, looper ?? Looper.MainLooper));
				last.TryGetValue(provider, out fix);
			}
			if (fix != null)
			{
				var now = new Location(fix.Provider) { Latitude = fix.Latitude, Longitude = fix.Longitude, Accuracy = fix.Accuracy, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() };
				(looper ?? Looper.MainLooper).Post(() => listener.OnLocationChanged(now));
			}
		}

		public virtual void RemoveUpdates(ILocationListener listener) { lock (listeners) listeners.RemoveAll(l => l.listener == listener); }

		public Location GetLastKnownLocation(string provider) { lock (listeners) return last.TryGetValue(provider, out var l) ? l : null; }

		/// <summary>A fix from a provider, as a mock location reaches the app on Android.</summary>
		public void SetTestProviderLocation(string provider, Location location)
		{
			List<(string provider, ILocationListener listener, Looper looper)> targets;
			lock (listeners)
			{
				last[provider] = location;
				targets = listeners.Where(l => l.provider == provider).ToList();
			}
			if (IsProviderEnabled(provider))
				foreach (var t in targets)
					t.looper.Post(() => t.listener.OnLocationChanged(location));
		}
	}
}

namespace Android.Hardware
{
	public enum SensorType { Orientation = 3 }
	public enum SensorDelay { Fastest = 0, Game = 1, Ui = 2, Normal = 3 }
	public enum SensorStatus { Unreliable = 0, AccuracyLow = 1, AccuracyMedium = 2, AccuracyHigh = 3 }

	public class Sensor : Java.Lang.Object
	{
		internal Sensor(SensorType type) { Type = type; }
		public SensorType Type { get; }
	}

	public class SensorEvent : Java.Lang.Object
	{
		internal SensorEvent(Sensor sensor, float[] values) { Sensor = sensor; Values = values; }
		public Sensor Sensor { get; }
		public IList<float> Values { get; }
	}

	public interface ISensorEventListener : IJavaObject
	{
		void OnAccuracyChanged(Sensor sensor, [GeneratedEnum] SensorStatus accuracy);
		void OnSensorChanged(SensorEvent e);
	}

	/// <summary>The device has an orientation sensor; its readings come from ReportReading.</summary>
	public class SensorManager : Java.Lang.Object
	{
		readonly Sensor orientation = new Sensor(SensorType.Orientation);
		readonly List<(ISensorEventListener listener, Sensor sensor)> listeners = new List<(ISensorEventListener, Sensor)>();

		public Sensor GetDefaultSensor(SensorType type) => type == SensorType.Orientation ? orientation : null;

		public bool RegisterListener(ISensorEventListener listener, Sensor sensor, SensorDelay samplingPeriodUs)
		{
			if (sensor == null) return false;
			lock (listeners) listeners.Add((listener, sensor));
			return true;
		}

		public void UnregisterListener(ISensorEventListener listener) { lock (listeners) listeners.RemoveAll(l => l.listener == listener); }

		/// <summary>Stand-in only: the sensor measured values (for orientation: azimuth, pitch, roll in degrees).</summary>
		public void ReportReading(SensorType type, params float[] values)
		{
			List<(ISensorEventListener listener, Sensor sensor)> targets;
			lock (listeners) targets = listeners.Where(l => l.sensor.Type == type).ToList();
			foreach (var t in targets)
				Looper.MainLooper.Post(() => t.listener.OnSensorChanged(new SensorEvent(t.sensor, values)));
		}
	}

	public class Camera : Java.Lang.Object
	{
		Camera(int id) { Id = id; }
		public int Id { get; }
		public bool Previewing { get; private set; }
		public bool Released { get; private set; }
		public static Camera Open(int cameraId) => new Camera(cameraId);
		public void StartPreview() => Previewing = true;
		public void StopPreview() => Previewing = false;
		public void Release() { Previewing = false; Released = true; }
	}
}

namespace Android.Bluetooth
{
	public class BluetoothDevice : Java.Lang.Object
	{
		public BluetoothDevice(string name) { Name = name; }
		public string Name { get; }
	}

	public class BluetoothManager : Java.Lang.Object
	{
		public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();
	}

	/// <summary>An enabled LE adapter; beacons in range are those the host reports.</summary>
	public class BluetoothAdapter : Java.Lang.Object
	{
		readonly List<ILeScanCallback> scans = new List<ILeScanCallback>();

		public bool IsEnabled { get; set; } = true;

		public bool StartLeScan(ILeScanCallback callback)
		{
			if (!IsEnabled) return false;
			lock (scans) scans.Add(callback);
			return true;
		}

		public void StopLeScan(ILeScanCallback callback) { lock (scans) scans.Remove(callback); }

		/// <summary>Stand-in only: a device advertised; every running scan sees it.</summary>
		public void ReportAdvertisement(BluetoothDevice device, int rssi, byte[] scanRecord)
		{
			ILeScanCallback[] targets;
			lock (scans) targets = scans.ToArray();
			foreach (var callback in targets)
				callback.OnLeScan(device, rssi, scanRecord);
		}

		public interface ILeScanCallback : IJavaObject
		{
			void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
		}
	}
}
