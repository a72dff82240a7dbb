// Stand-in for the Android libraries the app binds beside Mono.Android: AndroidX (activities, compat
// helpers, FileProvider, notifications, toolbar), Google Play services, Firebase messaging,
// Xamarin.Android.Net, the Android-only part of Xamarin.Essentials, and Android's own constants
// (Manifest, Android.Resource).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android
{
	public class Manifest : Java.Lang.Object
	{
		public class Permission : Java.Lang.Object
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string Camera = "android.permission.CAMERA";
			public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
		}
	}

	public class Resource : Java.Lang.Object
	{
		public class Attribute : Java.Lang.Object
		{
			public const int StateChecked = 16842912;
			public const int StateEnabled = 16842910;
			public const int StatePressed = 16842919;
		}
	}
}

namespace Android.App.Job
{
	public class JobScheduler : Java.Lang.Object { }
}

namespace AndroidX.Activity
{
	public class ComponentActivity : Android.App.Activity { }
}

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : AndroidX.Activity.ComponentActivity { }
}

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity { }
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : Android.Views.ViewGroup
	{
		public Toolbar(Context context) : base(context) { }
	}
}

namespace AndroidX.AppCompat.Graphics.Drawable
{
	/// <summary>The hamburger icon: Progress 0 is the three bars, 1 the back arrow.</summary>
	public class DrawerArrowDrawable : Android.Graphics.Drawables.Drawable
	{
		public DrawerArrowDrawable(Context context) { }
		public float Progress { get; set; }
	}
}

namespace AndroidX.Core.Content
{
	public class ContextCompat : Java.Lang.Object
	{
		/// <summary>
		/// Ignores the context passed in and asks the process-wide ContextImpl.Instance, whereas
		/// AndroidX checks the permission for the given context.
		/// </summary>
		public static Permission CheckSelfPermission(Context context, string permission) => ContextImpl.Instance.CheckSelfPermission(permission);

		public static Android.Graphics.Drawables.Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);

		/// <summary>The system service of the class asked for.</summary>
		public static Java.Lang.Object GetSystemService(Context context, Java.Lang.Class serviceClass)
			=> new[] { Context.NotificationService, Context.LocationService, Context.SensorService, Context.ConnectivityService, Context.InputMethodService, Context.AccessibilityService, Context.BluetoothService }
				.Select(context.GetSystemService).FirstOrDefault(s => s != null && serviceClass.Type.IsInstanceOfType(s));
	}

	/// <summary>Shares app files as content://AUTHORITY/files/PATH; the content resolver opens them again.</summary>
	public class FileProvider : ContentProvider
	{
		/// <summary>
		/// AndroidX throws IllegalArgumentException for a file outside the provider's configured
		/// paths and names it by its configured root; this stub accepts any file and always puts it
		/// under /files.
		/// </summary>
		public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
			=> Android.Net.Uri.Parse("content://" + authority + "/files" + new Uri(file.AbsolutePath).AbsolutePath);

		internal static string PathOf(Android.Net.Uri uri)
		{
			var path = uri.Scheme == "content" ? uri.Path : null;
			return path != null && path.StartsWith("/files/") ? path.Substring("/files".Length) : null;
		}
	}
}

namespace AndroidX.Core.OS
{
	public class LocaleListCompat : Java.Lang.Object
	{
		readonly Java.Util.Locale[] locales;
		internal LocaleListCompat(params Java.Util.Locale[] locales) { this.locales = locales; }
		public int Size() => locales.Length;
		public Java.Util.Locale Get(int index) => index >= 0 && index < locales.Length ? locales[index] : null;
	}

	public class ConfigurationCompat : Java.Lang.Object
	{
		/// <summary>
		/// Gives a list of one, the primary Configuration.Locale, where AndroidX returns every
		/// locale the configuration lists.
		/// </summary>
		public static LocaleListCompat GetLocales(Android.Content.Res.Configuration configuration) => new LocaleListCompat(configuration.Locale);
	}
}

namespace AndroidX.Core.App
{
	public class NotificationManagerCompat : Java.Lang.Object
	{
		NotificationManagerCompat() { }
		public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();
		public bool AreNotificationsEnabled() => ((NotificationManager)Application.Context.GetSystemService(Context.NotificationService)).AreNotificationsEnabled;
	}

	public class NotificationCompat : Java.Lang.Object
	{
		public abstract class Style : Java.Lang.Object
		{
			internal abstract void Apply(Notification notification);
		}

		public class BigTextStyle : Style
		{
			string text;
			public BigTextStyle BigText(string cs) { text = cs; return this; }
			internal override void Apply(Notification notification) => notification.BigText = text;
		}

		public class Builder : Java.Lang.Object
		{
			readonly Notification.Builder builder;
			readonly Notification n;
			bool autoCancel;
			string group;
			Style style;

			public Builder(Context context, string channelId) { builder = new Notification.Builder(context, channelId); n = builder.Build(); }
			public Builder SetContentTitle(string title) { builder.SetContentTitle(title); return this; }
			public Builder SetContentText(string text) { builder.SetContentText(text); return this; }
			public virtual Builder SetSmallIcon(int icon) { builder.SetSmallIcon(icon); return this; }
			public virtual Builder SetContentIntent(PendingIntent intent) { builder.SetContentIntent(intent); return this; }
			public virtual Builder SetAutoCancel(bool autoCancel) { this.autoCancel = autoCancel; return this; }
			public virtual Builder SetGroup(string groupKey) { group = groupKey; return this; }
			public virtual Builder SetStyle(Style style) { this.style = style; return this; }

			public virtual Notification Build()
			{
				var built = builder.Build();
				built.AutoCancel = autoCancel;
				built.Group = group;
				style?.Apply(built);
				return built;
			}
		}
	}
}

namespace Android.Gms.Common
{
	public class GooglePlayServicesNotAvailableException : Java.Lang.Exception { }
	public class GooglePlayServicesRepairableException : Java.Lang.Exception { }
}

namespace Android.Gms.Security
{
	/// <summary>The platform's TLS provider is current: nothing to install.</summary>
	public class ProviderInstaller : Java.Lang.Object
	{
		/// <summary>
		/// Empty body: Google Play services updates the security provider here and can throw
		/// GooglePlayServicesNotAvailableException or GooglePlayServicesRepairableException; this
		/// stub never throws.
		/// </summary>
		public static void InstallIfNeeded(Context context) { }
	}
}

namespace Android.Gms.Location
{
	public class LocationServices : Java.Lang.Object { }
}

namespace Android.Gms.Extensions
{
	public static class TasksExtensions { }
}

namespace Firebase
{
	public class FirebaseApp : Java.Lang.Object { }
}

namespace Firebase.Messaging.Implementation
{
	public class EnhancedIntentService : Service
	{
		public override IBinder OnBind(Intent intent) => null;
	}
}

namespace Firebase.Messaging
{
	/// <summary>Messages reach the service through OnMessageReceived, as the messaging library delivers
	/// them; a host hands them in.</summary>
	public class FirebaseMessagingService : Firebase.Messaging.Implementation.EnhancedIntentService
	{
		public virtual void OnMessageReceived(RemoteMessage message) { }
		public virtual void OnNewToken(string token) { }
	}

	public class RemoteMessage : Java.Lang.Object
	{
		readonly Notification notification;

		public RemoteMessage(IDictionary<string, string> data, Notification notification = null)
		{
			Data = new Dictionary<string, string>(data ?? new Dictionary<string, string>());
			this.notification = notification;
		}

		public IDictionary<string, string> Data { get; }
		public Notification GetNotification() => notification;

		public class Notification : Java.Lang.Object
		{
			public Notification(string title, string body) { Title = title; Body = body; }
			public string Title { get; }
			public string Body { get; }
		}
	}
}

namespace Firebase.Iid
{
	/// <summary>The install's token: made once and kept in the app's data folder.</summary>
	public class FirebaseInstanceId : Java.Lang.Object
	{
		public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

		public string Token
		{
			get
			{
				// Firebase gets the token from its servers and can give null until one exists;
				// this stub makes a random 32-hex-digit id locally on first read and keeps it in
				// shared preferences.
				var prefs = ContextImpl.Instance.GetSharedPreferences("com.google.firebase.iid", FileCreationMode.Private);
				if (!prefs.Contains("token"))
				{
					var editor = prefs.Edit();
					editor.PutString("token", Guid.NewGuid().ToString("N"));
					editor.Commit();
				}
				return prefs.GetString("token", null);
			}
		}
	}

	public class FirebaseInstanceIdService : Service
	{
		public override IBinder OnBind(Intent intent) => null;
		public virtual void OnTokenRefresh() { }
	}
}

namespace Xamarin.Android.Net
{
	public class AndroidClientHandler : System.Net.Http.HttpClientHandler { }
}

namespace Xamarin.Essentials
{
	/// <summary>The Android-only start of Xamarin.Essentials: it keeps the activity in front.</summary>
	public static class Platform
	{
		public static Activity CurrentActivity { get; private set; }
		/// <summary>
		/// Only stores the activity given; Xamarin.Essentials also tracks the activity lifecycle so
		/// CurrentActivity follows later activities, which this stub does not.
		/// </summary>
		public static void Init(Activity activity, Bundle bundle) => CurrentActivity = activity;
	}
}
