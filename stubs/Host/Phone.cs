// Stand-in for the Android device and its launcher: makes this thread the main thread, creates the
// app's Application class, starts the app's launcher activity (the one whose [Activity] says MainLauncher, as the manifest would) through
// stubs/Android with a launcher intent, runs its lifecycle and the main thread's queue, and passes the
// user's touches and keys on: a tap on a numbered element of the screen, typed text, the back key, the
// side menu, placing the app's widgets on the home screen (shown while no activity is in front), and quitting (the activity finishes: pause, stop, destroy).
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms;

namespace Evletro.Stubs.Host
{
    public sealed class Phone
    {
        /// <summary>The app's package: the assembly that holds the launcher activity.</summary>
        public const string AppAssembly = "ElbeZa.Droid";

        public Phone()
        {
            // On Android the personal folder is the app's files folder; .NET on Linux takes it
            // from XDG_DOCUMENTS_DIR.
            var files = System.IO.Directory.CreateDirectory(System.IO.Path.Combine(ContextImpl.Instance.DataDir, "files"));
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", files.FullName);
            Looper.PrepareMainLooper();
            // The app's process starts with its Application class, the one the manifest names.
            var application = Assembly.Load(new AssemblyName(AppAssembly)).GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
            if (application != null)
                Instrumentation.NewApplication(application);
            Dialogs = new Dialogs();
            Screen = new Screen(Dialogs);
        }

        public Dialogs Dialogs { get; }
        public Screen Screen { get; }
        public Activity Activity => Instrumentation.ResumedActivity ?? Instrumentation.Activities.LastOrDefault();

        public static Type FindLauncher()
        {
            return Assembly.Load(new AssemblyName(AppAssembly)).GetTypes()
                .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException(AppAssembly + " has no activity with MainLauncher = true");
        }

        /// <summary>A link opened in another app: the app's activity whose intent filter takes the
        /// link's scheme gets it as a view intent.</summary>
        public void Open(string link)
        {
            var uri = Android.Net.Uri.Parse(link);
            var type = Assembly.Load(new AssemblyName(AppAssembly)).GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(Intent.ActionView) && f.DataScheme == link.Split(':')[0]));
            if (type == null)
                Console.WriteLine("(no app opens " + link + ")");
            else
                Instrumentation.StartActivitySync(new Intent(ContextImpl.Instance, type).SetAction(Intent.ActionView).SetData(uri));
        }

        /// <summary>A cloud message reaching the device: the app's messaging service (the one whose
        /// intent filter takes MESSAGING_EVENT, the app's own before a library's) gets it with the data "reference" and "message".</summary>
        public void Push(string reference, string message)
        {
            MessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(new System.Collections.Generic.Dictionary<string, string> { ["reference"] = reference, ["message"] = message }));
        }

        static Firebase.Messaging.FirebaseMessagingService MessagingService()
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t)
                    && t.GetCustomAttributes<IntentFilterAttribute>(false).Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")))
                .OrderByDescending(t => t.Assembly.GetName().Name == AppAssembly).First();
            var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type);
            service.OnCreate();
            return service;
        }

        readonly System.Collections.Generic.List<(int id, Type provider)> widgets = new System.Collections.Generic.List<(int, Type)>();

        /// <summary>A widget dragged onto the home screen, as the launcher places it: the app's widget
        /// provider whose name starts with the word gets a new widget id, and the configure activity
        /// its provider info (the "android.appwidget.provider" meta-data) names is started with it.</summary>
        public void PlaceWidget(string word)
        {
            var app = Assembly.Load(new AssemblyName(AppAssembly));
            var provider = app.GetTypes().FirstOrDefault(t => typeof(Android.Appwidget.AppWidgetProvider).IsAssignableFrom(t)
                && t.Name.StartsWith(word.TrimEnd('s'), StringComparison.OrdinalIgnoreCase));
            var info = provider?.GetCustomAttributes<MetaDataAttribute>().FirstOrDefault(m => m.Name == "android.appwidget.provider");
            if (info == null)
            {
                Console.WriteLine("(the app has no " + word + " widget)");
                return;
            }
            using var xml = app.GetManifestResourceStream("Resources/" + info.Resource.TrimStart('@') + ".xml");
            string configure = System.Xml.Linq.XElement.Load(xml).Attribute(System.Xml.Linq.XName.Get("configure", "http://schemas.android.com/apk/res/android"))?.Value;
            int id = widgets.Count + 1;
            widgets.Add((id, provider));
            var activity = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.Name == configure);
            if (activity != null)
                Instrumentation.StartActivitySync(new Intent(ContextImpl.Instance, activity).SetAction("android.appwidget.action.APPWIDGET_CONFIGURE")
                    .PutExtra(Android.Appwidget.AppWidgetManager.ExtraAppwidgetId, id));
            else
                ContextImpl.Instance.SendBroadcast(new Intent(ContextImpl.Instance, provider).SetAction(Android.Appwidget.AppWidgetManager.ActionAppwidgetUpdate)
                    .PutExtra(Android.Appwidget.AppWidgetManager.ExtraAppwidgetIds, new[] { id }));
        }

        public bool HasWidgets => widgets.Count > 0;
        /// <summary>No activity of the app is in front: the home screen shows.</summary>
        public bool AtHome => Instrumentation.ResumedActivity == null;

        /// <summary>The home key: the activity in front goes to the background (pause, stop).</summary>
        public void HomeKey()
        {
            var front = Instrumentation.ResumedActivity;
            front?.PerformPause();
            front?.PerformStop();
        }

        static System.Collections.Generic.List<Notification> Tray()
            => ((NotificationManager)ContextImpl.Instance.GetSystemService(Context.NotificationService)).ActiveNotifications.Values.ToList();

        /// <summary>The home screen: the notifications in the tray, numbered for a tap; each placed
        /// widget's texts, as its views were last told, and the rows its list views get from their
        /// remote views service.</summary>
        public string HomeScreen()
        {
            var text = new System.Text.StringBuilder("[home screen]" + System.Environment.NewLine);
            var tray = Tray();
            for (int i = 0; i < tray.Count; i++)
                text.AppendLine("  " + (i + 1) + "  notification: " + tray[i].ContentTitle + ": " + tray[i].ContentText);
            foreach (var (id, provider) in widgets)
            {
                var views = Android.Appwidget.AppWidgetManager.GetInstance(ContextImpl.Instance).GetViews(id);
                if (views == null)
                    continue;
                text.AppendLine("widget " + id + " (" + provider.Name + ")");
                foreach (var viewId in views.Actions.Select(a => a.viewId).Distinct().Where(v => Shown(views, v)))
                {
                    if (views.Get(viewId, "setText") is string label && label.Length > 0)
                        text.AppendLine("  " + label);
                    if (views.Get(viewId, "setRemoteAdapter") is Intent adapter)
                    {
                        var list = ((Android.Widget.RemoteViewsService)Activator.CreateInstance(adapter.ComponentType)).OnGetViewFactory(adapter);
                        list.OnCreate();
                        list.OnDataSetChanged();
                        for (int i = 0; i < list.Count; i++)
                            text.AppendLine("  row: " + string.Join(" | ", Texts(list.GetViewAt(i))));
                    }
                }
            }
            return text.ToString();
        }

        static bool Shown(Android.Widget.RemoteViews views, int viewId)
            => !(views.Get(viewId, "setVisibility") is Android.Views.ViewStates state) || state == Android.Views.ViewStates.Visible;

        static System.Collections.Generic.IEnumerable<string> Texts(Android.Widget.RemoteViews views)
            => views.Actions.Select(a => a.viewId).Distinct().Where(v => Shown(views, v))
                .SelectMany(v => new[] { views.Get(v, "setText") as string }.Concat(views.Children(v).SelectMany(Texts)))
                .Where(t => !string.IsNullOrEmpty(t));

        /// <summary>A tap on the app's icon: the launcher activity is created, started and resumed.</summary>
        public Activity Launch()
        {
            var intent = new Intent(ContextImpl.Instance, FindLauncher())
                .SetAction(Intent.ActionMain).AddCategory(Intent.CategoryLauncher).AddFlags(ActivityFlags.NewTask);
            var activity = Instrumentation.StartActivitySync(intent);
            // The messaging library hands the install's token to the app once it runs.
            MessagingService().OnNewToken(Firebase.Iid.FirebaseInstanceId.Instance.Token);
            Pump();
            return activity;
        }

        /// <summary>Runs the main thread's queue until it stays empty for idleMilliseconds.</summary>
        public void Pump(int idleMilliseconds = 50)
        {
            while (true)
            {
                try
                {
                    Looper.RunPending(idleMilliseconds);
                    return;
                }
                catch (Exception e)
                {
                    // Android would end the app here; the device says so and goes on.
                    Console.WriteLine("[crash] " + e);
                }
            }
        }

        int requestsSeen, toastsSeen;

        /// <summary>What the app showed or handed on since the last look, one line each: its toasts, and
        /// the activities it asked for that no class of the app is (another app's viewer, browser, mail).</summary>
        public System.Collections.Generic.IEnumerable<string> News()
        {
            var toasts = Android.Widget.Toast.Shown;
            for (; toastsSeen < toasts.Count; toastsSeen++)
                yield return "[toast: " + toasts[toastsSeen] + "]";
            var requests = Instrumentation.Requests;
            for (; requestsSeen < requests.Count; requestsSeen++)
                if (requests[requestsSeen].Intent is Intent asked && asked.ComponentType == null)
                    yield return "[opens in another app: " + string.Join(" ", new[] { asked.Action, asked.Data?.ToString(), asked.Type }.Where(t => t != null)) + "]";
        }

        /// <summary>A tap on a numbered element; on the home screen, on a notification in the tray,
        /// which sends its intent (and goes, if it cancels itself).</summary>
        public void Tap(int number)
        {
            if (!AtHome)
            {
                Screen.At(number).Tap();
                return;
            }
            var notification = Tray()[number - 1];
            var manager = (NotificationManager)ContextImpl.Instance.GetSystemService(Context.NotificationService);
            if (notification.AutoCancel)
                foreach (var posted in manager.ActiveNotifications.Where(n => n.Value == notification))
                    manager.Cancel(posted.Key.tag, posted.Key.id);
            notification.ContentIntent?.Send();
        }
        public void Type(int number, string text) => Screen.At(number).Type(text);

        /// <summary>The back key: an open dialog is cancelled, else the activity in front handles it.</summary>
        public void Back()
        {
            if (!Dialogs.Cancel())
                Activity?.OnBackPressed();
        }

        /// <summary>Opens the side menu (the master of the master-detail page on screen).</summary>
        public bool Menu()
        {
            var page = Xamarin.Forms.Application.Current?.MainPage;
            while (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            if (!(page is FlyoutPage flyout))
                return false;
            flyout.IsPresented = true;
            return true;
        }

        public void Quit()
        {
            foreach (var activity in Instrumentation.Activities.Reverse())
                activity.Finish();
            Pump();
        }

        /// <summary>The device's location, as a developer sets it: "LAT LON" is a fix from the GPS and
        /// network test providers; "off" and "on" switch the location mode in the system settings,
        /// which then sends PROVIDERS_CHANGED.</summary>
        public void Location(string args)
        {
            var words = args.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var manager = (Android.Locations.LocationManager)ContextImpl.Instance.GetSystemService(Context.LocationService);
            if (words.Length == 1 && (words[0] == "off" || words[0] == "on"))
            {
                Android.Provider.Settings.Secure.PutInt(null, Android.Provider.Settings.Secure.LocationMode,
                    (int)(words[0] == "on" ? Android.Provider.SecurityLocationMode.HighAccuracy : Android.Provider.SecurityLocationMode.Off));
                ContextImpl.Instance.SendBroadcast(new Intent(Android.Locations.LocationManager.ProvidersChangedAction));
            }
            else if (words.Length == 2 && double.TryParse(words[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon))
            {
                foreach (var provider in new[] { Android.Locations.LocationManager.GpsProvider, Android.Locations.LocationManager.NetworkProvider })
                    manager.SetTestProviderLocation(provider, new Android.Locations.Location(provider)
                    {
                        Latitude = lat, Longitude = lon, Accuracy = 10, Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    });
            }
            else
                Console.WriteLine("(location LAT LON | location off | location on)");
        }

        /// <summary>One typed command; false for quit.</summary>
        public bool Execute(string line)
        {
            var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return true;
            int number = 0;
            bool numbered = parts.Length > 1 && int.TryParse(parts[1], out number);
            switch (parts[0].ToLowerInvariant())
            {
                case "tap" when numbered:
                    Tap(number);
                    break;
                case "tap" when parts.Length > 1:
                    Tap(Screen.Find(line.Trim().Substring(4).Trim()));
                    break;
                case "type" when numbered:
                    Type(number, parts.Length > 2 ? parts[2] : "");
                    break;
                case "back":
                    Back();
                    break;
                case "location":
                    Location(parts.Length > 1 ? line.Trim().Substring(8) : "");
                    break;
                case "open" when parts.Length > 1:
                    Open(parts[1]);
                    break;
                case "home":
                    HomeKey();
                    break;
                case "widget" when parts.Length > 1:
                    PlaceWidget(parts[1]);
                    break;
                case "push" when parts.Length > 1:
                    Push(parts[1], parts.Length > 2 ? parts[2] : "");
                    break;
                case "menu":
                    if (!Menu())
                        Console.WriteLine("(this page has no side menu)");
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("commands: tap N | tap text | type N text | back | menu | location LAT LON|off|on | open LINK | push REFERENCE TEXT | home | widget NAME | quit");
                    break;
            }
            return true;
        }
    }
}
