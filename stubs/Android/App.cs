// Stand-in for Mono.Android's Android.App and Android.Appwidget, and for the device around them:
// ContextImpl is the device (package, data folder, assets, preferences, permissions, system services,
// receivers, running services); Instrumentation starts activities and drives their lifecycle the way
// the system would, with no window: views live in a decor FrameLayout nobody draws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	/// <summary>The device and the app's base context. Values a manifest or the phone would give
	/// (package, version, folders, screen, permission answers) are properties a host may set before
	/// starting anything.</summary>
	public class ContextImpl : Context
	{
		public static ContextImpl Instance { get; } = new ContextImpl();

		readonly Dictionary<string, ISharedPreferences> preferences = new Dictionary<string, ISharedPreferences>();
		readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>();
		readonly List<(BroadcastReceiver receiver, IntentFilter filter)> receivers = new List<(BroadcastReceiver, IntentFilter)>();
		readonly Dictionary<Type, Service> runningServices = new Dictionary<Type, Service>();
		readonly HashSet<string> granted = new HashSet<string>();
		readonly HashSet<string> denied = new HashSet<string>();
		Resources resources;
		Application application;

		ContextImpl()
		{
			var entry = System.Reflection.Assembly.GetEntryAssembly()?.GetName();
			packageName = (entry?.Name ?? "app").ToLowerInvariant();
			VersionName = entry?.Version?.ToString(3) ?? "1.0.0";
			var data = System.Environment.GetEnvironmentVariable("EVLETRO_DATA_DIR");
			if (string.IsNullOrEmpty(data))
			{
				var local = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
				data = Path.Combine(string.IsNullOrEmpty(local) ? Path.GetTempPath() : local, "evletro");
			}
			DataRoot = Path.Combine(data, "android");
			AssetsDir = Path.Combine(AppContext.BaseDirectory, "Assets");
		}

		string packageName;
		public override string PackageName => packageName;
		/// <summary>The package a manifest would name; the program's name in lower case until set.</summary>
		public string ManifestPackage { get => packageName; set => packageName = value; }
		public string VersionName { get; set; }
		public int VersionCode { get; set; } = 1;
		/// <summary>Root of the device's storage: "android" in the stand-in devices' data folder,
		/// $EVLETRO_DATA_DIR (default ~/.local/share/evletro), as Xamarin.Essentials' stand-in uses.</summary>
		public string DataRoot { get; set; }
		public string DataDir => Path.Combine(DataRoot, "data", PackageName);
		public string StorageDir => Path.Combine(DataRoot, "storage");
		/// <summary>The app's assets: "Assets" beside the program.</summary>
		public string AssetsDir { get; set; }
		/// <summary>Whether the user allows what the app asks for at run time.</summary>
		public bool GrantPermissionsOnRequest { get; set; } = true;

		public override Context ApplicationContext => Application;
		public Application Application
		{
			get { return application ??= new Application(); }
			internal set { application = value; }
		}

		public override AssetManager Assets => new AssetManager(AssetsDir);
		public override ContentResolver ContentResolver { get; } = new ContentResolver();
		public override PackageManager PackageManager { get; } = new DevicePackageManager();

		/// <summary>
		/// The screen is always a fixed 1080 by 2160 pixels at density 2.625, created once on first
		/// use. On Android these metrics come from the device and its configuration.
		/// </summary>
		public override Resources Resources => resources ??= new Resources(new DisplayMetrics
		{
			WidthPixels = 1080, HeightPixels = 2160, Density = 2.625f, ScaledDensity = 2.625f, Xdpi = 420, Ydpi = 420,
		});

		public override Java.IO.File GetExternalFilesDir(string type)
		{
			var dir = Path.Combine(StorageDir, "emulated", "Android", "data", PackageName, "files", type ?? "");
			Directory.CreateDirectory(dir);
			return new Java.IO.File(dir);
		}

		public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
		{
			lock (preferences)
			{
				if (!preferences.TryGetValue(name, out var prefs))
					preferences[name] = prefs = new SharedPreferencesImpl(Path.Combine(DataDir, "shared_prefs", name + ".json"));
				return prefs;
			}
		}

		public override Java.Lang.Object GetSystemService(string name)
		{
			lock (services)
			{
				if (!services.TryGetValue(name, out var service))
				{
					service = name switch
					{
						NotificationService => new NotificationManager(),
						LocationService => new Android.Locations.LocationManager(),
						SensorService => new Android.Hardware.SensorManager(),
						ConnectivityService => new Android.Net.ConnectivityManager(),
						InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
						AccessibilityService => new Android.Views.Accessibility.AccessibilityManager(),
						BluetoothService => new Android.Bluetooth.BluetoothManager(),
						_ => null,
					};
					services[name] = service;
				}
				return service;
			}
		}

		/// <summary>
		/// Always gives back null and only records the pair. Android instead returns the last
		/// sticky broadcast that matches the filter, and null only when there is none.
		/// </summary>
		public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
		{
			lock (receivers) receivers.Add((receiver, filter));
			return null;
		}

		/// <summary>
		/// Throws a plain Java.Lang.RuntimeException for a receiver that is not registered. Android
		/// throws IllegalArgumentException in that case, so a catch for that narrower type does not
		/// fire here.
		/// </summary>
		public override void UnregisterReceiver(BroadcastReceiver receiver)
		{
			lock (receivers)
				if (receivers.RemoveAll(r => r.receiver == receiver) == 0)
					throw new Java.Lang.RuntimeException("Receiver not registered: " + receiver);
		}

		/// <summary>Delivers on the main thread to the receivers registered for the action and, for an
		/// intent naming a receiver class, to a new instance of it (as for a manifest receiver).</summary>
		public override void SendBroadcast(Intent intent)
		{
			List<BroadcastReceiver> targets;
			lock (receivers)
				targets = receivers.Where(r => intent.Action != null && r.filter.HasAction(intent.Action)).Select(r => r.receiver).ToList();
			if (intent.ComponentType != null && typeof(BroadcastReceiver).IsAssignableFrom(intent.ComponentType) && !intent.ComponentType.IsAbstract)
				targets.Add((BroadcastReceiver)Activator.CreateInstance(intent.ComponentType));
			foreach (var receiver in targets)
				Looper.MainLooper.Post(() => receiver.OnReceive(Application, intent));
		}

		/// <summary>
		/// Starts the activity from this context with no check, unlike Android, which throws when a
		/// non-activity context starts an activity without the NewTask flag.
		/// </summary>
		public override void StartActivity(Intent intent) => Instrumentation.Start(intent, -1, null);

		/// <summary>Creates the service on first start (OnCreate), then hands it the intent.</summary>
		public override ComponentName StartService(Intent service)
		{
			if (service.ComponentType == null || !typeof(Service).IsAssignableFrom(service.ComponentType))
				return null;
			Service running;
			lock (runningServices)
				if (!runningServices.TryGetValue(service.ComponentType, out running))
					runningServices[service.ComponentType] = running = (Service)Activator.CreateInstance(service.ComponentType);
			Looper.MainLooper.Post(() =>
			{
				if (!running.Created) { running.Created = true; running.OnCreate(); }
				running.OnStartCommand(service, 0, 1);
			});
			return new ComponentName(PackageName, service.ComponentType.FullName);
		}

		public override bool StopService(Intent service)
		{
			Service running;
			lock (runningServices)
				if (service.ComponentType == null || !runningServices.Remove(service.ComponentType, out running))
					return false;
			Looper.MainLooper.Post(running.OnDestroy);
			return true;
		}

		internal void Stopped(Service service) { lock (runningServices) runningServices.Remove(service.GetType()); }
		public IReadOnlyList<Service> RunningServices { get { lock (runningServices) return runningServices.Values.ToList(); } }

		public Permission CheckSelfPermission(string permission) { lock (granted) return granted.Contains(permission) ? Permission.Granted : Permission.Denied; }
		public void Grant(string permission) { lock (granted) { granted.Add(permission); denied.Remove(permission); } }
		public void Revoke(string permission) { lock (granted) granted.Remove(permission); }
		internal bool WasDenied(string permission) { lock (granted) return denied.Contains(permission); }

		internal Permission Ask(string permission)
		{
			lock (granted)
			{
				if (GrantPermissionsOnRequest) { granted.Add(permission); denied.Remove(permission); }
				else if (!granted.Contains(permission)) denied.Add(permission);
				return granted.Contains(permission) ? Permission.Granted : Permission.Denied;
			}
		}
	}

	/// <summary>Starts activities and runs their lifecycle, as the system does. Intents for classes
	/// that aren't activities of this process (viewers, choosers, settings) are only recorded; a pick
	/// of an image is answered by the device's gallery.</summary>
	public static class Instrumentation
	{
		static readonly List<Activity> activities = new List<Activity>();
		static readonly List<ActivityRequest> requests = new List<ActivityRequest>();

		public sealed class ActivityRequest
		{
			internal ActivityRequest(Intent intent, int requestCode, Activity caller) { Intent = intent; RequestCode = requestCode; Caller = caller; }
			public Intent Intent { get; }
			public int RequestCode { get; }
			public Activity Caller { get; }
		}

		/// <summary>Every intent passed to StartActivity/StartActivityForResult, in order.</summary>
		public static IReadOnlyList<ActivityRequest> Requests { get { lock (requests) return requests.ToList(); } }
		/// <summary>Activities created and not yet destroyed, oldest first.</summary>
		public static IReadOnlyList<Activity> Activities { get { lock (activities) return activities.ToList(); } }
		public static Activity ResumedActivity { get { lock (activities) return activities.LastOrDefault(a => a.State == Activity.LifecycleState.Resumed); } }

		/// <summary>Creates the app's Application class (the one a manifest names) and runs its OnCreate;
		/// as on Android, a class with the peer constructor gets it with the new instance's handle.</summary>
		public static Application NewApplication(Type type)
		{
			var peer = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(IntPtr), typeof(JniHandleOwnership) }, null);
			var app = (Application)(peer != null ? peer.Invoke(new object[] { Java.Interop.JniHandles.Add(null), JniHandleOwnership.DoNotTransfer }) : Activator.CreateInstance(type, true));
			ContextImpl.Instance.Application = app;
			app.OnCreate();
			return app;
		}

		/// <summary>Starts an activity of this process at once: create, start, resume (pausing and
		/// stopping the one that was in front). Returns the activity.</summary>
		public static Activity StartActivitySync(Intent intent)
		{
			var type = intent.ComponentType ?? throw new ArgumentException("the intent names no activity class");
			Activity front = ResumedActivity;
			// An activity declared single-top that is on top takes the intent, as the SingleTop flag asks.
			bool singleTopOnTop = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop && Activities.LastOrDefault(a => !a.IsFinishing)?.GetType() == type;
			if (singleTopOnTop || (intent.Flags & (ActivityFlags.SingleTop | ActivityFlags.ClearTop)) != 0)
			{
				var existing = Activities.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
				if (existing != null)
				{
					if ((intent.Flags & ActivityFlags.ClearTop) != 0)
						foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
							above.Finish();
					if (existing.State == Activity.LifecycleState.Resumed) existing.PerformPause();
					existing.PerformNewIntent(intent);
					existing.PerformResume();
					return existing;
				}
			}
			var activity = (Activity)Activator.CreateInstance(type);
			activity.Intent = intent;
			if (front != null && front.State == Activity.LifecycleState.Resumed)
				front.PerformPause();
			activity.PerformCreate(null);
			if (activity.IsFinishing)
				return activity;
			activity.PerformStart();
			activity.PerformResume();
			if (front != null && front != activity && front.State == Activity.LifecycleState.Paused)
				front.PerformStop();
			return activity;
		}

		internal static void Add(Activity activity) { lock (activities) activities.Add(activity); }
		internal static void Remove(Activity activity) { lock (activities) activities.Remove(activity); }

		internal static void Start(Intent intent, int requestCode, Activity caller)
		{
			lock (requests) requests.Add(new ActivityRequest(intent, requestCode, caller));
			// An intent naming no class goes, as the system resolves it, to the activity of this process
			// whose intent filter takes its action and the scheme of its data.
			if (intent.ComponentType == null && intent.Action != null && intent.Data != null)
				intent.ComponentType = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
					.SelectMany(a => { try { return a.GetTypes(); } catch (System.Reflection.ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
					.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttributes(typeof(IntentFilterAttribute), false)
						.Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action) && f.DataScheme != null && f.DataScheme == intent.Data.Scheme));
			if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType) && !intent.ComponentType.IsAbstract)
				Looper.MainLooper.Post(() =>
				{
					var started = StartActivitySync(intent);
					if (requestCode >= 0) started.ResultTo = (caller, requestCode);
				});
			else if (requestCode >= 0 && caller != null && IsImagePick(intent))
				Looper.MainLooper.Post(() => AnswerImagePick(caller, requestCode));
		}

		/// <summary>A pick of an image from another app (GET_CONTENT of image/*, also through a chooser).</summary>
		static bool IsImagePick(Intent intent)
		{
			var target = intent.Action == Intent.ActionChooser ? intent.Extras?.Get(Intent.ExtraIntent) as Intent : intent;
			return target?.Action == Intent.ActionGetContent && target.Type != null && target.Type.StartsWith("image/");
		}

		/// <summary>The device's gallery: the user picks the image file EVLETRO_GALLERY_IMAGE names, handed
		/// back as a file: URI; without one (or with no such file) the pick is cancelled.</summary>
		static void AnswerImagePick(Activity caller, int requestCode)
		{
			var path = System.Environment.GetEnvironmentVariable("EVLETRO_GALLERY_IMAGE");
			if (caller.State == Activity.LifecycleState.Destroyed)
				return;
			if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
				caller.PerformActivityResult(requestCode, Result.Canceled, null);
			else
				caller.PerformActivityResult(requestCode, Result.Ok, new Intent().SetData(Android.Net.Uri.FromFile(new Java.IO.File(path))));
		}
	}

	public enum Result { Canceled = 0, FirstUser = 1, Ok = -1 }

	public class Activity : ContextThemeWrapper
	{
		public enum LifecycleState { Initialized, Created, Started, Resumed, Paused, Stopped, Destroyed }

		Window window;
		Result resultCode = Result.Canceled;
		Intent resultData;

		public Activity() { }
		protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public virtual Intent Intent { get; set; }
		public Application Application => ContextImpl.Instance.Application;
		public LifecycleState State { get; private set; }
		public bool IsFinishing { get; private set; }
		internal (Activity caller, int requestCode)? ResultTo { get; set; }
		public virtual Window Window => window ??= new PhoneWindow(this);
		/// <summary>
		/// Always null, unlike Android, which returns the view that currently holds focus in the
		/// window.
		/// </summary>
		public virtual View CurrentFocus => null;
		public virtual LayoutInflater LayoutInflater => LayoutInflater.From(this);

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnNewIntent(Intent intent) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() => Finish();
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

		// What the system calls; a host drives an activity through these.
		public void PerformCreate(Bundle savedInstanceState)
		{
			Instrumentation.Add(this);
			OnCreate(savedInstanceState);
			State = LifecycleState.Created;
			Application.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
		}

		public void PerformStart()
		{
			if (State == LifecycleState.Stopped) OnRestart();
			OnStart();
			State = LifecycleState.Started;
			Application.Dispatch(c => c.OnActivityStarted(this));
		}

		public void PerformResume()
		{
			if (State == LifecycleState.Stopped) PerformStart();
			OnResume();
			State = LifecycleState.Resumed;
			Application.Dispatch(c => c.OnActivityResumed(this));
		}

		public void PerformPause() { OnPause(); State = LifecycleState.Paused; Application.Dispatch(c => c.OnActivityPaused(this)); }
		public void PerformStop() { OnStop(); State = LifecycleState.Stopped; Application.Dispatch(c => c.OnActivityStopped(this)); }

		public void PerformDestroy()
		{
			OnDestroy();
			State = LifecycleState.Destroyed;
			Instrumentation.Remove(this);
			Application.Dispatch(c => c.OnActivityDestroyed(this));
		}

		public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
		public void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);

		public virtual void Finish()
		{
			if (IsFinishing) return;
			IsFinishing = true;
			Looper.MainLooper.Post(() =>
			{
				if (State == LifecycleState.Resumed) PerformPause();
				if (State == LifecycleState.Paused || State == LifecycleState.Started) PerformStop();
				if (State != LifecycleState.Destroyed) PerformDestroy();
				if (ResultTo is (Activity caller, int code) && caller.State != LifecycleState.Destroyed)
					caller.PerformActivityResult(code, resultCode, resultData);
				var next = Instrumentation.Activities.LastOrDefault(a => !a.IsFinishing);
				if (next != null && next.State != LifecycleState.Resumed)
					next.PerformResume();
			});
		}

		/// <summary>
		/// Finishes every live activity in the process, newest first. Android finishes only this
		/// activity and those directly below it in the same task that share its affinity.
		/// </summary>
		public virtual void FinishAffinity() { foreach (var a in Instrumentation.Activities.Reverse()) a.Finish(); }
		public void SetResult(Result resultCode) => SetResult(resultCode, null);
		public void SetResult(Result resultCode, Intent data) { this.resultCode = resultCode; resultData = data; }
		/// <summary>Stand-in only: the result last set, as the launcher reads a widget's configure activity's when it ends.</summary>
		public Result ResultCode => resultCode;
		public virtual void StartActivityForResult(Intent intent, int requestCode) => Instrumentation.Start(intent, requestCode, this);
		public override void StartActivity(Intent intent) => Instrumentation.Start(intent, -1, this);
		/// <summary>
		/// Always returns true and accepts any feature at any time. Android returns false for a
		/// feature it does not support, and throws if the call comes after content has been added.
		/// </summary>
		public bool RequestWindowFeature(WindowFeatures featureId) => true;
		public virtual void AddContentView(View view, ViewGroup.LayoutParams @params) { view.LayoutParameters = @params; ((ViewGroup)Window.DecorView).AddView(view); }
		public virtual void SetContentView(View view) { ((ViewGroup)Window.DecorView).RemoveAllViews(); ((ViewGroup)Window.DecorView).AddView(view); }
		public T FindViewById<T>(int id) where T : View => Window.DecorView.FindViewById<T>(id);

		/// <summary>
		/// Runs the action at once on any thread that has a looper, not only the main one. Android
		/// runs it at once only on the UI thread and posts it from every other thread.
		/// </summary>
		public void RunOnUiThread(Action action)
		{
			if (Looper.MyLooper() != null) action();
			else Looper.MainLooper.Post(action);
		}

		/// <summary>The user answers as ContextImpl.GrantPermissionsOnRequest says; the answer comes back
		/// through OnRequestPermissionsResult on the main thread.</summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			var results = permissions.Select(p => ContextImpl.Instance.Ask(p)).ToArray();
			Looper.MainLooper.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
		}

		public virtual bool ShouldShowRequestPermissionRationale(string permission) => ContextImpl.Instance.WasDenied(permission);

		sealed class PhoneWindow : Window
		{
			readonly FrameLayout decor;
			public PhoneWindow(Context context) { decor = new FrameLayout(context); }
			public override View DecorView => decor;
		}
	}

	public class ContextThemeWrapper : ContextWrapper
	{
		public ContextThemeWrapper() { }
		protected ContextThemeWrapper(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class Application : ContextWrapper
	{
		public interface IActivityLifecycleCallbacks : IJavaObject
		{
			void OnActivityCreated(Activity activity, Bundle savedInstanceState);
			void OnActivityDestroyed(Activity activity);
			void OnActivityPaused(Activity activity);
			void OnActivityResumed(Activity activity);
			void OnActivitySaveInstanceState(Activity activity, Bundle outState);
			void OnActivityStarted(Activity activity);
			void OnActivityStopped(Activity activity);
		}

		readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();

		public Application() { }
		protected Application(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

		public static Context Context => ContextImpl.Instance.Application;
		public override Context ApplicationContext => this;

		public virtual void OnCreate() { }
		public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Add(callback); }
		public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { lock (callbacks) callbacks.Remove(callback); }
		internal void Dispatch(Action<IActivityLifecycleCallbacks> call) { IActivityLifecycleCallbacks[] all; lock (callbacks) all = callbacks.ToArray(); foreach (var c in all) call(c); }
	}

	public abstract class Service : ContextWrapper
	{
		protected Service() { }
		internal bool Created { get; set; }
		/// <summary>The notification the service runs in the foreground with, if any.</summary>
		public Notification ForegroundNotification { get; private set; }

		public abstract IBinder OnBind(Intent intent);
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
		public virtual void OnDestroy() { }
		public virtual void OnTaskRemoved(Intent rootIntent) { }

		public void StartForeground(int id, Notification notification)
		{
			ForegroundNotification = notification;
			((NotificationManager)GetSystemService(NotificationService)).Notify(null, id, notification);
		}

		public void StopSelf()
		{
			ContextImpl.Instance.Stopped(this);
			Looper.MainLooper.Post(OnDestroy);
		}
	}

	public enum StartCommandResult { NotSticky = 2, Sticky = 1 }
	[Flags] public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		static readonly List<Dialog> showing = new List<Dialog>();
		/// <summary>Dialogs on screen, oldest first; a host reads and answers them.</summary>
		public static IReadOnlyList<Dialog> Showing { get { lock (showing) return showing.ToList(); } }
		public bool IsShowing { get { lock (showing) return showing.Contains(this); } }
		public void Show() { lock (showing) if (!showing.Contains(this)) showing.Add(this); }
		public void Dismiss() { lock (showing) showing.Remove(this); }
	}

	public class AlertDialog : Dialog
	{
		public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;
		readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> buttons;

		AlertDialog(string title, string message, Dictionary<int, (string, EventHandler<DialogClickEventArgs>)> buttons) { Title = title; Message = message; this.buttons = buttons; }

		public string Title { get; }
		public string Message { get; }
		/// <summary>The buttons' texts by which (ButtonPositive, ButtonNegative, ButtonNeutral).</summary>
		public IReadOnlyDictionary<int, string> Buttons => buttons.ToDictionary(b => b.Key, b => b.Value.text);

		/// <summary>A tap on a button: its handler runs and the dialog closes.</summary>
		public void PerformClick(int which)
		{
			Dismiss();
			buttons[which].handler?.Invoke(this, new DialogClickEventArgs(which));
		}

		public class Builder : Java.Lang.Object
		{
			readonly Dictionary<int, (string, EventHandler<DialogClickEventArgs>)> buttons = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
			string title, message;

			public Builder(Context context) { }
			public Builder SetTitle(string title) { this.title = title; return this; }
			public Builder SetMessage(string message) { this.message = message; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[ButtonPositive] = (text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[ButtonNegative] = (text, handler); return this; }
			public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { buttons[ButtonNeutral] = (text, handler); return this; }
			public AlertDialog Create() => new AlertDialog(title, message, new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>(buttons));
			public AlertDialog Show() { var dialog = Create(); dialog.Show(); return dialog; }
		}
	}

	/// <summary>The manifest entry of an activity; the launcher starts the one with MainLauncher.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }
		public string Name { get; set; }
		public string Label { get; set; }
		public string Theme { get; set; }
		public Android.Content.PM.LaunchMode LaunchMode { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class IntentFilterAttribute : Attribute
	{
		public IntentFilterAttribute(string[] actions) { Actions = actions; }
		public string[] Actions { get; }
		public string[] Categories { get; set; }
		public string DataScheme { get; set; }
	}

	/// <summary>A manifest meta-data entry of a component; Resource names an xml resource ("@xml/name").</summary>
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class MetaDataAttribute : Attribute
	{
		public MetaDataAttribute(string name) { Name = name; }
		public string Name { get; }
		public string Resource { get; set; }
	}

	/// <summary>The manifest's application entry: the app's Application class, created when its process starts.</summary>
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ApplicationAttribute : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public string Permission { get; set; }
		public bool Exported { get; set; }
	}

	public enum NotificationImportance { Default = 3 }

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
	}

	public class Notification : Java.Lang.Object
	{
		public const string CategoryService = "service";

		public string ChannelId { get; internal set; }
		public string ContentTitle { get; internal set; }
		public string ContentText { get; internal set; }
		public string BigText { get; internal set; }
		public int SmallIcon { get; internal set; }
		public PendingIntent ContentIntent { get; internal set; }
		public bool Ongoing { get; internal set; }
		public bool AutoCancel { get; internal set; }
		public string Category { get; internal set; }
		public string Group { get; internal set; }

		public class Builder : Java.Lang.Object
		{
			readonly Notification n = new Notification();
			public Builder(Context context) { }
			public Builder(Context context, string channelId) { n.ChannelId = channelId; }
			public Builder SetContentTitle(string title) { n.ContentTitle = title; return this; }
			public Builder SetContentText(string text) { n.ContentText = text; return this; }
			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			public Builder SetOngoing(bool ongoing) { n.Ongoing = ongoing; return this; }
			public Builder SetCategory(string category) { n.Category = category; return this; }
			public Builder SetContentIntent(PendingIntent intent) { n.ContentIntent = intent; return this; }
			public Notification Build() => n;
		}
	}

	/// <summary>The status bar: posted notifications by (tag, id), and the channels.</summary>
	public class NotificationManager : Java.Lang.Object
	{
		readonly Dictionary<(string, int), Notification> active = new Dictionary<(string, int), Notification>();
		readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

		public bool AreNotificationsEnabled { get; set; } = true;
		public IReadOnlyDictionary<(string tag, int id), Notification> ActiveNotifications { get { lock (active) return new Dictionary<(string, int), Notification>(active); } }
		public IReadOnlyCollection<NotificationChannel> NotificationChannels { get { lock (channels) return channels.Values.ToList(); } }

		public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels[channel.Id] = channel; }
		public void Notify(string tag, int id, Notification notification) { if (AreNotificationsEnabled) lock (active) active[(tag, id)] = notification; }
		public void Cancel(string tag, int id) { lock (active) active.Remove((tag, id)); }
	}

	[Flags]
	public enum PendingIntentFlags { UpdateCurrent = 134217728, Immutable = 67108864, Mutable = 33554432 }

	/// <summary>An intent handed to the system to send later (a tap on a notification or widget).</summary>
	public class PendingIntent : Java.Lang.Object
	{
		readonly Context context;
		readonly bool broadcast;

		PendingIntent(Context context, int requestCode, Intent intent, bool broadcast) { this.context = context; RequestCode = requestCode; Intent = intent; this.broadcast = broadcast; }

		public Intent Intent { get; }
		public int RequestCode { get; }

		/// <summary>
		/// The flags are ignored and each call makes a new object. On Android a matching earlier
		/// PendingIntent is reused, and UpdateCurrent replaces its extras.
		/// </summary>
		public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, false);
		public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, requestCode, intent, true);

		/// <summary>Sends a new copy of the intent each time, with the extras of fillIn added (as a list item's click does).</summary>
		public void Send(Intent fillIn = null)
		{
			// Only the extras of fillIn are copied. Android's fill-in also supplies the action,
			// data, type and categories when the stored intent leaves them unset.
			var intent = new Intent(Intent);
			if (fillIn?.Extras != null)
				intent.PutExtras(fillIn.Extras);
			if (broadcast) context.SendBroadcast(intent);
			else context.ApplicationContext.StartActivity(intent);
		}
	}
}

namespace Android.Appwidget
{
	using Android.App;

	/// <summary>The home screen's widget host: the views each widget was last given.</summary>
	public class AppWidgetManager : Java.Lang.Object
	{
		public const string ActionAppwidgetUpdate = "android.appwidget.action.APPWIDGET_UPDATE";
		public const string ActionAppwidgetDeleted = "android.appwidget.action.APPWIDGET_DELETED";
		public const string ActionAppwidgetEnabled = "android.appwidget.action.APPWIDGET_ENABLED";
		public const string ActionAppwidgetDisabled = "android.appwidget.action.APPWIDGET_DISABLED";
		public const string ExtraAppwidgetId = "appWidgetId";
		public const string ExtraAppwidgetIds = "appWidgetIds";
		public const int InvalidAppwidgetId = 0;

		static readonly AppWidgetManager instance = new AppWidgetManager();
		readonly Dictionary<int, RemoteViews> views = new Dictionary<int, RemoteViews>();
		readonly List<(int widgetId, int viewId)> changed = new List<(int, int)>();

		public static AppWidgetManager GetInstance(Context context) => instance;

		/// <summary>The home screen applies the views to the widget: with the layout it shows, onto the views
		/// as they are (as AppWidgetHostView reapplies them), so what an earlier update set and this one
		/// does not stays.</summary>
		public void UpdateAppWidget(int appWidgetId, RemoteViews views)
		{
			lock (this.views)
				this.views[appWidgetId] = this.views.TryGetValue(appWidgetId, out var shown) && shown.LayoutId == views.LayoutId ? shown.Reapplied(views) : views;
		}
		public void NotifyAppWidgetViewDataChanged(int appWidgetId, int viewId) { lock (changed) changed.Add((appWidgetId, viewId)); }

		/// <summary>Stand-in only: what the widget shows, as the home screen would draw it.</summary>
		public RemoteViews GetViews(int appWidgetId) { lock (views) return views.TryGetValue(appWidgetId, out var v) ? v : null; }
		/// <summary>Stand-in only: the list views whose data the app said changed.</summary>
		public IReadOnlyList<(int widgetId, int viewId)> DataChanged { get { lock (changed) return changed.ToList(); } }
	}

	/// <summary>Dispatches the widget broadcasts to the callbacks, as Android's AppWidgetProvider does.</summary>
	public class AppWidgetProvider : BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			var ids = intent.GetIntArrayExtra(AppWidgetManager.ExtraAppwidgetIds);
			// Handles only the update, deleted, enabled and disabled actions. Android's
			// AppWidgetProvider also dispatches the options-changed and restored broadcasts to
			// their own callbacks, which this stub lacks.
			switch (intent.Action)
			{
				case AppWidgetManager.ActionAppwidgetUpdate:
					if (ids != null && ids.Length > 0) OnUpdate(context, AppWidgetManager.GetInstance(context), ids);
					break;
				case AppWidgetManager.ActionAppwidgetDeleted:
					var id = intent.GetIntExtra(AppWidgetManager.ExtraAppwidgetId, AppWidgetManager.InvalidAppwidgetId);
					if (id != AppWidgetManager.InvalidAppwidgetId) OnDeleted(context, new[] { id });
					break;
				case AppWidgetManager.ActionAppwidgetEnabled: OnEnabled(context); break;
				case AppWidgetManager.ActionAppwidgetDisabled: OnDisabled(context); break;
			}
		}

		public virtual void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds) { }
		public virtual void OnDeleted(Context context, int[] appWidgetIds) { }
		public virtual void OnEnabled(Context context) { }
		public virtual void OnDisabled(Context context) { }
	}
}
