// Stand-in for Mono.Android's Android.Content, Android.Content.PM, Android.Content.Res, Android.OS,
// Android.Net, Android.Database, Android.Provider, Android.Util and Android.Text: intents and bundles
// as extras bags, contexts over the device of ContextImpl, shared preferences kept in files, resources
// found through the app's generated Resource classes, assets read from a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Java.Lang;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string AccessibilityService = "accessibility";
		public const string BluetoothService = "bluetooth";
		public const string ConnectivityService = "connectivity";
		public const string InputMethodService = "input_method";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string SensorService = "sensor";

		protected Context() { }
		protected Context(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { }

		public abstract Context ApplicationContext { get; }
		public abstract AssetManager Assets { get; }
		public abstract ContentResolver ContentResolver { get; }
		public abstract PackageManager PackageManager { get; }
		public abstract string PackageName { get; }
		public abstract Resources Resources { get; }
		public abstract Java.IO.File GetExternalFilesDir(string type);
		public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);
		public abstract Java.Lang.Object GetSystemService(string name);
		public abstract Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter);
		public abstract void UnregisterReceiver(BroadcastReceiver receiver);
		public abstract void SendBroadcast(Intent intent);
		public abstract void StartActivity(Intent intent);
		public abstract ComponentName StartService(Intent service);
		public abstract bool StopService(Intent service);
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper(Context @base) { BaseContext = @base; }
		internal ContextWrapper() { BaseContext = ContextImpl.Instance; }
		protected ContextWrapper(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer) { BaseContext = ContextImpl.Instance; }

		public Context BaseContext { get; private set; }
		public override Context ApplicationContext => BaseContext.ApplicationContext;
		public override AssetManager Assets => BaseContext.Assets;
		public override ContentResolver ContentResolver => BaseContext.ContentResolver;
		public override PackageManager PackageManager => BaseContext.PackageManager;
		public override string PackageName => BaseContext.PackageName;
		public override Resources Resources => BaseContext.Resources;
		public override Java.IO.File GetExternalFilesDir(string type) => BaseContext.GetExternalFilesDir(type);
		public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => BaseContext.GetSharedPreferences(name, mode);
		public override Java.Lang.Object GetSystemService(string name) => BaseContext.GetSystemService(name);
		public override Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) => BaseContext.RegisterReceiver(receiver, filter);
		public override void UnregisterReceiver(BroadcastReceiver receiver) => BaseContext.UnregisterReceiver(receiver);
		public override void SendBroadcast(Intent intent) => BaseContext.SendBroadcast(intent);
		public override void StartActivity(Intent intent) => Instrumentation.Start(intent, -1, this as Activity);
		public override ComponentName StartService(Intent service) => BaseContext.StartService(service);
		public override bool StopService(Intent service) => BaseContext.StopService(service);
	}

	public sealed class ComponentName : Java.Lang.Object
	{
		public ComponentName(string packageName, string className) { PackageName = packageName; ClassName = className; }
		public string PackageName { get; }
		public string ClassName { get; }
	}

	public abstract class BroadcastReceiver : Java.Lang.Object
	{
		public abstract void OnReceive(Context context, Intent intent);
	}

	public class IntentFilter : Java.Lang.Object
	{
		readonly List<string> actions = new List<string>();
		public IntentFilter(string action) { actions.Add(action); }
		public bool HasAction(string action) => actions.Contains(action);
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class BroadcastReceiverAttribute : Attribute
	{
		public bool Enabled { get; set; }
	}

	public abstract class ContentProvider : Java.Lang.Object { }

	public class ClipDescription : Java.Lang.Object
	{
		internal ClipDescription(string label) { Label = label; }
		public string Label { get; }
	}

	public class ClipData : Java.Lang.Object
	{
		ClipData(string label, string text) { Description = new ClipDescription(label); Text = text; }
		public ClipDescription Description { get; }
		public string Text { get; }
		public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
	}

	public interface IDialogInterface : IJavaObject { }

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public enum FileCreationMode { Private = 0 }

	[Flags]
	public enum ActivityFlags
	{
		GrantReadUriPermission = 1, ClearWhenTaskReset = 524288, NewDocument = 524288, ClearTop = 67108864,
		MultipleTask = 134217728, NewTask = 268435456, SingleTop = 536870912, NoHistory = 1073741824
	}

	public enum IntentUriType { None = 0, Scheme = 1 }

	public class Intent : Java.Lang.Object
	{
		public const string ActionEdit = "android.intent.action.EDIT";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ActionMain = "android.intent.action.MAIN";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string CategoryHome = "android.intent.category.HOME";
		public const string CategoryLauncher = "android.intent.category.LAUNCHER";
		public const string ExtraEmail = "android.intent.extra.EMAIL";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraStream = "android.intent.extra.STREAM";
		public const string ExtraSubject = "android.intent.extra.SUBJECT";
		public const string ExtraText = "android.intent.extra.TEXT";
		public const string ExtraTitle = "android.intent.extra.TITLE";

		Bundle extras;

		public Intent() { }
		public Intent(string action) { Action = action; }
		public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
		/// <summary>
		/// Android builds Component from this context and class and leaves Package null. This stub
		/// instead sets ComponentType and Package and leaves Component null.
		/// </summary>
		public Intent(Context packageContext, Type type) { ComponentType = type; Package = packageContext.PackageName; }
		public Intent(Intent o)
		{
			Action = o.Action; Data = o.Data; Type = o.Type; Package = o.Package; Flags = o.Flags; ComponentType = o.ComponentType; Component = o.Component;
			foreach (var category in o.Categories) Categories.Add(category);
			if (o.extras != null) PutExtras(o.extras);
		}

		public string Action { get; set; }
		public Android.Net.Uri Data { get; set; }
		public string Type { get; set; }
		public string Package { get; set; }
		public ActivityFlags Flags { get; set; }
		public IList<string> Categories { get; } = new List<string>();
		/// <summary>The class the intent names, when it names one of this process.</summary>
		public Type ComponentType { get; set; }
		public ComponentName Component { get; set; }
		public Bundle Extras => extras;

		Bundle Bag => extras ??= new Bundle();
		Intent Put(string name, object value) { Bag.Put(name, value); return this; }

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
		public Intent SetPackage(string packageName) { Package = packageName; return this; }
		public Intent SetClassName(string packageName, string className) { Component = new ComponentName(packageName, className); return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
		public Intent AddCategory(string category) { Categories.Add(category); return this; }

		public Intent PutExtra(string name, bool value) => Put(name, value);
		public Intent PutExtra(string name, int value) => Put(name, value);
		public Intent PutExtra(string name, long value) => Put(name, value);
		public Intent PutExtra(string name, string value) => Put(name, value);
		public Intent PutExtra(string name, int[] value) => Put(name, value);
		public Intent PutExtra(string name, string[] value) => Put(name, value);
		public Intent PutExtra(string name, ICharSequence value) => Put(name, value);
		public Intent PutExtra(string name, Android.OS.IParcelable value) => Put(name, value);
		public Intent PutExtras(Bundle bundle) { foreach (var key in bundle.KeySet()) Put(key, bundle.Get(key)); return this; }
		public Intent PutParcelableArrayListExtra(string name, Android.OS.IParcelable[] value) => Put(name, value.ToList());

		public bool HasExtra(string name) => extras != null && extras.ContainsKey(name);
		public string GetStringExtra(string name) => extras?.GetString(name);
		public int GetIntExtra(string name, int defaultValue) => extras?.Get(name) is int v ? v : defaultValue;
		public int[] GetIntArrayExtra(string name) => extras?.Get(name) as int[];

		public static Intent CreateChooser(Intent target, string title) => new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);

		/// <summary>The intent: URI form, e.g. "intent:#Intent;action=a;component=p/c;i.id=5;end".</summary>
		public string ToUri(IntentUriType flags)
		{
			// Unlike Android's toUri, this stub writes no package= entry and takes component= only
			// from ComponentType and Package, so a component set through SetClassName is left out.
			// For example, an intent with action a and SetClassName("p", "c") gives
			// "#Intent;action=a;end".
			var sb = new System.Text.StringBuilder(flags == IntentUriType.Scheme ? "intent:" : "");
			sb.Append(Data?.ToString()).Append("#Intent;");
			if (Action != null) sb.Append("action=").Append(Uri.EscapeDataString(Action)).Append(';');
			foreach (var c in Categories) sb.Append("category=").Append(Uri.EscapeDataString(c)).Append(';');
			if (Type != null) sb.Append("type=").Append(Uri.EscapeDataString(Type)).Append(';');
			if (Flags != 0) sb.Append("launchFlags=0x").Append(((int)Flags).ToString("x")).Append(';');
			if (ComponentType != null) sb.Append("component=").Append(Package).Append('/').Append(ComponentType.FullName).Append(';');
			foreach (var key in extras?.KeySet() ?? Enumerable.Empty<string>())
			{
				var value = extras.Get(key);
				var prefix = value switch { string _ => "S", int _ => "i", long _ => "l", bool _ => "B", _ => null };
				var text = value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
				if (prefix != null) sb.Append(prefix).Append('.').Append(Uri.EscapeDataString(key)).Append('=').Append(Uri.EscapeDataString(text)).Append(';');
			}
			return sb.Append("end").ToString();
		}

		/// <summary>
		/// Android's Intent.toString gives a short act=, cat=, dat=, cmp= summary. This stub wraps
		/// the URI form instead, for example "Intent { #Intent;action=a;end }".
		/// </summary>
		public override string ToString() => "Intent { " + ToUri(IntentUriType.None) + " }";
	}

	public interface ISharedPreferences : IJavaObject
	{
		IDictionary<string, object> All { get; }
		bool Contains(string key);
		ISharedPreferencesEditor Edit();
		bool GetBoolean(string key, bool defValue);
		float GetFloat(string key, float defValue);
		int GetInt(string key, int defValue);
		long GetLong(string key, long defValue);
		string GetString(string key, string defValue);
	}

	public interface ISharedPreferencesEditor : IJavaObject
	{
		void Apply();
		bool Commit();
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
	}

	/// <summary>One preferences file, shared_prefs/NAME.json in the app's data folder. Values are
	/// strings, the only kind the app writes; reading one as another kind fails as in Java.</summary>
	sealed class SharedPreferencesImpl : Java.Lang.Object, ISharedPreferences
	{
		readonly string path;
		readonly Dictionary<string, string> values;

		public SharedPreferencesImpl(string path)
		{
			this.path = path;
			values = File.Exists(path) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
		}

		public IDictionary<string, object> All { get { lock (values) return values.ToDictionary(kv => kv.Key, kv => (object)kv.Value); } }
		public bool Contains(string key) { lock (values) return values.ContainsKey(key); }
		public string GetString(string key, string defValue) { lock (values) return values.TryGetValue(key, out var v) ? v : defValue; }
		public bool GetBoolean(string key, bool defValue) => Typed(key, defValue);
		public float GetFloat(string key, float defValue) => Typed(key, defValue);
		public int GetInt(string key, int defValue) => Typed(key, defValue);
		public long GetLong(string key, long defValue) => Typed(key, defValue);
		T Typed<T>(string key, T defValue) => Contains(key) ? throw new InvalidCastException("java.lang.String cannot be cast to " + typeof(T).Name) : defValue;
		public ISharedPreferencesEditor Edit() => new Editor(this);

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly SharedPreferencesImpl prefs;
			readonly List<(string key, string value, bool remove)> changes = new List<(string, string, bool)>();
			public Editor(SharedPreferencesImpl prefs) { this.prefs = prefs; }
			public ISharedPreferencesEditor PutString(string key, string value) { changes.Add((key, value, false)); return this; }
			public ISharedPreferencesEditor Remove(string key) { changes.Add((key, null, true)); return this; }
			/// <summary>
			/// Android's apply returns at once and writes to disk later. Here it runs Commit
			/// synchronously, so the file is written before Apply returns.
			/// </summary>
			public void Apply() => Commit();

			public bool Commit()
			{
				lock (prefs.values)
				{
					foreach (var (key, value, remove) in changes)
						if (remove) prefs.values.Remove(key); else prefs.values[key] = value;
					changes.Clear();
					Directory.CreateDirectory(Path.GetDirectoryName(prefs.path));
					File.WriteAllText(prefs.path, JsonSerializer.Serialize(prefs.values));
				}
				// This always returns true, whereas Android returns false when the write fails.
				// Here a failing write throws from File.WriteAllText instead.
				return true;
			}
		}
	}

	public class ContentResolver : Java.Lang.Object
	{
		internal ContentResolver() { }

		/// <summary>file: URIs and FileProvider content: URIs open their file.</summary>
		public Stream OpenInputStream(Android.Net.Uri uri)
		{
			var path = uri.Scheme == "file" ? uri.Path : AndroidX.Core.Content.FileProvider.PathOf(uri);
			if (path == null || !File.Exists(path))
				throw new Java.IO.FileNotFoundException(uri.ToString());
			return File.OpenRead(path);
		}

		/// <summary>The device's providers hold no rows (no contacts): an empty cursor.</summary>
		public ICursor Query(Android.Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder)
			=> new MatrixCursor(projection ?? new string[0]);
	}
}

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }

	[Flags]
	public enum PackageInfoFlags { None = 0 }

	public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

	public class ApplicationInfo : Java.Lang.Object { }

	public class PackageInfo : Java.Lang.Object
	{
		public string PackageName;
		public int VersionCode;
		public string VersionName;
	}

	public class ResolveInfo : Java.Lang.Object { }

	public abstract class PackageManager : Java.Lang.Object
	{
		public class NameNotFoundException : Java.Lang.Exception
		{
			public NameNotFoundException(string name) : base(name) { }
		}

		public abstract Intent GetLaunchIntentForPackage(string packageName);
		public abstract PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags);
		public abstract IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags);
	}

	/// <summary>The device has this app installed and no other; what the app hands to another app to
	/// view or send (a page, a document, a mail) the device itself takes and shows as a line.</summary>
	sealed class DevicePackageManager : PackageManager
	{
		public override Intent GetLaunchIntentForPackage(string packageName)
			=> packageName == ContextImpl.Instance.PackageName ? new Intent(Intent.ActionMain).SetPackage(packageName) : null;

		public override PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
			=> packageName == ContextImpl.Instance.PackageName
				? new PackageInfo { PackageName = packageName, VersionCode = ContextImpl.Instance.VersionCode, VersionName = ContextImpl.Instance.VersionName }
				: throw new NameNotFoundException(packageName);

		public override IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags)
			=> intent.Action == Intent.ActionView || intent.Action == Intent.ActionSend || intent.Action == Intent.ActionSendMultiple
				? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
	}
}

namespace Android.Content.Res
{
	public class AssetManager : Java.Lang.Object
	{
		readonly string root;
		internal AssetManager(string root) { this.root = root; }

		public Stream Open(string fileName)
		{
			var path = Path.Combine(root, fileName);
			if (!File.Exists(path))
				throw new Java.IO.FileNotFoundException(fileName);
			return File.OpenRead(path);
		}
	}

	public class ColorStateList : Java.Lang.Object
	{
		public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
		public int[][] States { get; }
		public int[] Colors { get; }
	}

	public class Configuration : Java.Lang.Object
	{
		public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
	}

	/// <summary>Resource ids are those of the generated Resource classes of the loaded assemblies;
	/// layouts and other files are resources embedded as "Resources/&lt;type&gt;/&lt;name&gt;.xml" (images
	/// as ".png") in the assembly that holds the Resource class.</summary>
	public class Resources : Java.Lang.Object
	{
		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}

		static readonly Dictionary<string, string> typeNames = new Dictionary<string, string>
		{
			["attr"] = "Attribute", ["dimen"] = "Dimension", ["id"] = "Id", ["drawable"] = "Drawable", ["layout"] = "Layout",
			["string"] = "String", ["color"] = "Color", ["style"] = "Style", ["xml"] = "Xml", ["font"] = "Font", ["mipmap"] = "Mipmap",
		};

		internal Resources(DisplayMetrics metrics) { DisplayMetrics = metrics; }

		public DisplayMetrics DisplayMetrics { get; private set; }
		public Configuration Configuration { get; private set; } = new Configuration();

		public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
		{
			Configuration = config ?? Configuration;
			DisplayMetrics = metrics ?? DisplayMetrics;
		}

		static List<Type> resourceClasses;

		/// <summary>The generated Resource classes of the app's assemblies (all those beside the program,
		/// as an APK holds them) and Android's own.</summary>
		static IEnumerable<Type> ResourceClasses(string package)
		{
			if (resourceClasses == null)
			{
				foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
					try { Assembly.Load(AssemblyName.GetAssemblyName(file)); } catch (System.Exception) { }
				resourceClasses = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
					.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
					.Where(t => t.Name == "Resource" && !t.IsNested).ToList();
			}
			return resourceClasses.Where(t => (package == "android") == (t.Namespace == "Android"));
		}

		/// <summary>The id of "type/name" (or "package:type/name"); 0 when there is none.</summary>
		public int GetIdentifier(string name, string defType, string defPackage)
		{
			// Any package other than "android" searches the Resource class of every app assembly,
			// whereas Android looks only in the named package. A type missing from typeNames, such
			// as "raw" or "menu", gives 0 here even where Android would find the resource.
			var package = defPackage;
			if (name.Contains(':')) { package = name.Substring(0, name.IndexOf(':')); name = name.Substring(name.IndexOf(':') + 1); }
			if (name.Contains('/')) { defType = name.Substring(0, name.IndexOf('/')); name = name.Substring(name.IndexOf('/') + 1); }
			if (defType == null || !typeNames.TryGetValue(defType, out var nested))
				return 0;
			foreach (var resource in ResourceClasses(package))
				if (resource.GetNestedType(nested)?.GetField(name, BindingFlags.Public | BindingFlags.Static)?.GetValue(null) is int id)
					return id;
			return 0;
		}

		/// <summary>The type, name and declaring assembly of a resource id.</summary>
		internal static (string type, string name, Assembly assembly) Find(int id)
		{
			foreach (var resource in ResourceClasses(null))
				foreach (var kv in typeNames)
					foreach (var field in resource.GetNestedType(kv.Value)?.GetFields(BindingFlags.Public | BindingFlags.Static) ?? new FieldInfo[0])
						if (field.FieldType == typeof(int) && (int)field.GetValue(null) == id)
							return (kv.Key, field.Name, resource.Assembly);
			return (null, null, null);
		}

		internal static Stream Open(int id, string type)
		{
			var (t, name, assembly) = Find(id);
			var stream = t == type ? assembly.GetManifestResourceStream("Resources/" + type + "/" + name + ".xml") : null;
			return stream ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		}

		public string GetResourceEntryName(int resid) => Find(resid).name ?? throw new NotFoundException("Unable to find resource ID #0x" + resid.ToString("x"));
		/// <summary>
		/// Android returns the value of a color resource, but this stub throws NotFoundException
		/// for every id.
		/// </summary>
		public Android.Graphics.Color GetColor(int id) => throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		/// <summary>
		/// This also always throws, where Android returns the dimension in pixels.
		/// </summary>
		public int GetDimensionPixelSize(int id) => throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
		/// <summary>An image file "Resources/drawable/&lt;name&gt;.png" of the declaring assembly gives its bitmap.</summary>
		public Android.Graphics.Drawables.Drawable GetDrawable(int id)
		{
			var (type, name, assembly) = Find(id);
			if (type != "drawable")
				throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
			using var png = assembly.GetManifestResourceStream("Resources/drawable/" + name + ".png");
			return png != null ? new Android.Graphics.Drawables.BitmapDrawable(Android.Graphics.BitmapFactory.DecodeStream(png)) : new Android.Graphics.Drawables.ResourceDrawable(id);
		}
	}
}

namespace Android.OS
{
	public interface IBinder : IJavaObject { }
	public interface IParcelable : IJavaObject { }
	public interface IParcelableCreator : IJavaObject { }
	public class Parcel : Java.Lang.Object { }

	public enum BuildVersionCodes { Lollipop = 21, M = 23, O = 26, Q = 29, R = 30 }

	/// <summary>The device's build: this machine, with the settings Xamarin.Essentials' stand-in reads
	/// (EVLETRO_DEVICE_MODEL, EVLETRO_DEVICE_MANUFACTURER, EVLETRO_DEVICE_OS_VERSION, default 14).</summary>
	public class Build : Java.Lang.Object
	{
		static string Setting(string name, string fallback) { var v = System.Environment.GetEnvironmentVariable(name); return string.IsNullOrEmpty(v) ? fallback : v; }

		public static string Brand => Manufacturer;
		public static string Device => Product;
		public static string Manufacturer => Setting("EVLETRO_DEVICE_MANUFACTURER", System.Runtime.InteropServices.RuntimeInformation.OSDescription);
		public static string Model => Setting("EVLETRO_DEVICE_MODEL", System.Environment.MachineName);
		public static string Product => Model.ToLowerInvariant().Replace(' ', '_');
		public static string Fingerprint => Brand + "/" + Product + "/" + Device + ":" + VERSION.Release + "/" + VERSION.Sdk + ":user/release-keys";

		public class VERSION : Java.Lang.Object
		{
			static readonly Dictionary<int, int> apiLevels = new Dictionary<int, int> { [9] = 28, [10] = 29, [11] = 30, [12] = 31, [13] = 33, [14] = 34, [15] = 35 };
			public static string Release => Setting("EVLETRO_DEVICE_OS_VERSION", "14");
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)(int.TryParse(Release.Split('.')[0], out var major) && apiLevels.TryGetValue(major, out var api) ? api : 34);
			public static string Sdk => ((int)SdkInt).ToString();
		}
	}

	public class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();
		public void Put(string key, object value) => values[key] = value;
		public object Get(string key) => values.TryGetValue(key, out var v) ? v : null;
		public bool ContainsKey(string key) => values.ContainsKey(key);
		public ICollection<string> KeySet() => values.Keys;
		/// <summary>
		/// Android's getString gives null for a value that is not a String. This stub also turns an
		/// ICharSequence into its text.
		/// </summary>
		public string GetString(string key) => Get(key) as string ?? (Get(key) is ICharSequence cs ? cs.ToString() : null);
	}

	public class Environment : Java.Lang.Object
	{
		public static string DirectoryDownloads => "Download";

		public static Java.IO.File GetExternalStoragePublicDirectory(string type)
		{
			// Android returns this folder without creating it. This stub creates it, as
			// emulated/<type> under ContextImpl's storage folder.
			var dir = Path.Combine(ContextImpl.Instance.StorageDir, "emulated", type);
			Directory.CreateDirectory(dir);
			return new Java.IO.File(dir);
		}
	}

	/// <summary>The main thread's message queue. Until a thread calls PrepareMainLooper, every thread
	/// counts as the main one and posts run at once on the poster's thread; after it, posts from
	/// anywhere queue up and run when that thread calls Loop or RunPending.</summary>
	public sealed class Looper : Java.Lang.Object
	{
		readonly System.Collections.Concurrent.BlockingCollection<Action> queue = new System.Collections.Concurrent.BlockingCollection<Action>();
		bool quit;

		Looper() { }

		public static Looper MainLooper { get; } = new Looper();
		public System.Threading.Thread Thread { get; private set; }
		internal bool IsCurrent => Thread == null || Thread == System.Threading.Thread.CurrentThread;

		/// <summary>Makes the calling thread the main thread; awaits on it continue on it, as on Android.</summary>
		public static void PrepareMainLooper()
		{
			MainLooper.Thread = System.Threading.Thread.CurrentThread;
			System.Threading.SynchronizationContext.SetSynchronizationContext(new MainContext());
		}

		sealed class MainContext : System.Threading.SynchronizationContext
		{
			public override void Post(System.Threading.SendOrPostCallback d, object state) => MainLooper.Post(() => d(state));
			public override System.Threading.SynchronizationContext CreateCopy() => this;
		}
		public static Looper MyLooper() => MainLooper.IsCurrent ? MainLooper : null;

		internal void Post(Action action)
		{
			if (Thread == null)
				action();
			else
				queue.Add(action);
		}

		/// <summary>Runs the queue until Quit.</summary>
		public static void Loop()
		{
			while (!MainLooper.quit && MainLooper.queue.TryTake(out var action, System.Threading.Timeout.Infinite))
				action();
		}

		/// <summary>
		/// Android's quit drops the pending messages. Here they stay queued, and a later RunPending
		/// still runs them.
		/// </summary>
		public void Quit() { quit = true; queue.Add(() => { }); }

		/// <summary>Stand-in only: runs what is queued, and what that queues, until the queue stays
		/// empty for idleMilliseconds; for a host that reads its own input between turns.</summary>
		public static void RunPending(int idleMilliseconds = 50)
		{
			while (MainLooper.queue.TryTake(out var action, idleMilliseconds))
				action();
		}
	}

	public class Handler : Java.Lang.Object
	{
		readonly Looper looper;
		/// <summary>
		/// Android's parameterless Handler throws on a thread that has no looper. This stub falls
		/// back to the main looper, so a Handler made on a worker thread after PrepareMainLooper
		/// posts to the main queue.
		/// </summary>
		public Handler() { looper = Looper.MyLooper() ?? Looper.MainLooper; }
		public Handler(Looper looper) { this.looper = looper; }

		/// <summary>
		/// This always returns true, where Android returns false once the looper is quitting.
		/// </summary>
		public bool Post(Action action) { looper.Post(action); return true; }

		public bool PostDelayed(Action action, long delayMillis)
		{
			System.Threading.Timer timer = null;
			timer = new System.Threading.Timer(_ => { timer.Dispose(); looper.Post(action); }, null, delayMillis, System.Threading.Timeout.Infinite);
			return true;
		}
	}
}

namespace Android.Net
{
	public abstract class Uri : Java.Lang.Object, Android.OS.IParcelable
	{
		public abstract string Scheme { get; }
		public abstract string Path { get; }

		public static Uri Parse(string uriString) => new StringUri(uriString);
		public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);
		public static Uri FromParts(string scheme, string ssp, string fragment)
			=> new StringUri(scheme + ":" + System.Uri.EscapeDataString(ssp) + (fragment == null ? "" : "#" + System.Uri.EscapeDataString(fragment)));

		public override bool Equals(object o) => o is Uri u && u.ToString() == ToString();
		public override int GetHashCode() => ToString().GetHashCode();

		sealed class StringUri : Uri
		{
			readonly string value;
			public StringUri(string value) { this.value = value; }
			public override string Scheme => value.Contains(':') ? value.Substring(0, value.IndexOf(':')) : null;
			public override string Path => System.Uri.TryCreate(value, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : null;
			public override string ToString() => value;
		}
	}

	public class NetworkInfo : Java.Lang.Object
	{
		public bool IsConnectedOrConnecting { get; set; } = true;
	}

	public class ConnectivityManager : Java.Lang.Object
	{
		/// <summary>The device is on a network until the host sets this to null.</summary>
		public virtual NetworkInfo ActiveNetworkInfo { get; set; } = new NetworkInfo();
	}
}

namespace Android.Database
{
	public interface ICursor : IJavaObject
	{
		int Count { get; }
		void Close();
		int GetColumnIndex(string columnName);
		string GetString(int columnIndex);
		bool MoveToNext();
	}

	public class MatrixCursor : Java.Lang.Object, ICursor
	{
		readonly string[] columns;
		readonly List<object[]> rows = new List<object[]>();
		int position = -1;

		public MatrixCursor(string[] columnNames) { columns = columnNames; }
		public int Count => rows.Count;
		public void Close() { }
		public int GetColumnIndex(string columnName) => Array.IndexOf(columns, columnName);
		public string GetString(int columnIndex) => rows[position][columnIndex]?.ToString();
		public bool MoveToNext() => ++position < rows.Count;
	}
}

namespace Android.Provider
{
	public enum SecurityLocationMode { Off = 0, SensorsOnly = 1, BatterySaving = 2, HighAccuracy = 3 }

	public class Settings : Java.Lang.Object
	{
		public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
		public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";

		/// <summary>The device's secure settings; location is on (high accuracy) until changed.</summary>
		public class Secure : Java.Lang.Object
		{
			public const string LocationMode = "location_mode";
			static readonly Dictionary<string, int> values = new Dictionary<string, int> { [LocationMode] = (int)SecurityLocationMode.HighAccuracy };

			/// <summary>
			/// The ContentResolver argument is ignored. The values live in one in-memory table for
			/// the process and are lost when it exits.
			/// </summary>
			public static int GetInt(Android.Content.ContentResolver cr, string name, int def) { lock (values) return values.TryGetValue(name, out var v) ? v : def; }
			/// <summary>
			/// Android lets only apps that hold WRITE_SECURE_SETTINGS write here and throws
			/// SecurityException for others. This stub stores any value and returns true.
			/// </summary>
			public static bool PutInt(Android.Content.ContentResolver cr, string name, int value) { lock (values) values[name] = value; return true; }
		}
	}

	public class ContactsContract : Java.Lang.Object
	{
		public class Contacts : Java.Lang.Object
		{
			public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/contacts");
			public static class InterfaceConsts
			{
				public const string DisplayName = "display_name";
				public const string Id = "_id";
			}
		}

		public class Data : Java.Lang.Object
		{
			public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://com.android.contacts/data");
			public static class InterfaceConsts
			{
				public const string ContactId = "contact_id";
				public const string Mimetype = "mimetype";
			}
		}

		public class CommonDataKinds : Java.Lang.Object
		{
			public class StructuredPostal : Java.Lang.Object
			{
				public const string City = "data7";
				public const string ContentItemType = "vnd.android.cursor.item/postal-address_v2";
				public const string Postcode = "data9";
				public const string Street = "data4";
			}
		}
	}
}

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2 }

	public interface IAttributeSet : IJavaObject { }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; }
		public float ScaledDensity { get; set; }
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
		public float Xdpi { get; set; }
		public float Ydpi { get; set; }
	}

	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
			=> unit switch { ComplexUnitType.Dip => value * metrics.Density, ComplexUnitType.Sp => value * metrics.ScaledDensity, _ => value };
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes { TextFlagNoSuggestions = 524288 }

	public class Html : Java.Lang.Object
	{
		/// <summary>The text of the markup: tags dropped (br and p as line breaks), entities decoded.</summary>
		public static ICharSequence FromHtml(string source)
		{
			// Android returns a styled Spanned, but this stub gives a plain Java string, so bold,
			// links and other markup leave no trace. Text between tags also keeps its own
			// whitespace and line breaks, which Android collapses.
			var text = System.Text.RegularExpressions.Regex.Replace(source ?? "", @"<\s*(br|/p)\s*/?>", "\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
			return new Java.Lang.String(System.Net.WebUtility.HtmlDecode(System.Text.RegularExpressions.Regex.Replace(text, "<[^>]*>", "")));
		}
	}

	public class TextPaint : Android.Graphics.Paint { }
}
