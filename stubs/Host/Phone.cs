// Stand-in for the Android device and its launcher: makes this thread the main thread, creates the
// app's Application class, starts the app's launcher activity (the one whose [Activity] says MainLauncher, as the manifest would) through
// stubs/Android with a launcher intent, runs its lifecycle and the main thread's queue, and passes the
// user's touches and keys on: a tap, long press or drag on numbered elements of the screen, typed text, the back key, the
// side menu, placing the app's widgets on the home screen (shown while no activity is in front), the app's icon, and quitting (the activity finishes: pause, stop, destroy).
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

        /// <summary>The widgets given an id, in order; one whose configure activity has not yet ended
        /// holds that activity and isn't shown.</summary>
        readonly System.Collections.Generic.List<(int id, Type provider, Activity configure)> widgets = new System.Collections.Generic.List<(int, Type, Activity)>();
        int lastWidgetId;

        /// <summary>A widget dragged onto the home screen, as the launcher places it: the app's widget
        /// provider whose name starts with the word gets a new widget id, and the configure activity
        /// its provider info (the "android.appwidget.provider" meta-data) names is started with it; the
        /// widget is placed once that activity ends with OK (see Configured).</summary>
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
            int id = ++lastWidgetId;
            var activity = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.Name == configure);
            if (activity != null)
                widgets.Add((id, provider, Instrumentation.StartActivitySync(new Intent(ContextImpl.Instance, activity).SetAction("android.appwidget.action.APPWIDGET_CONFIGURE")
                    .PutExtra(Android.Appwidget.AppWidgetManager.ExtraAppwidgetId, id))));
            else
            {
                widgets.Add((id, provider, null));
                ContextImpl.Instance.SendBroadcast(new Intent(ContextImpl.Instance, provider).SetAction(Android.Appwidget.AppWidgetManager.ActionAppwidgetUpdate)
                    .PutExtra(Android.Appwidget.AppWidgetManager.ExtraAppwidgetIds, new[] { id }));
            }
        }

        /// <summary>As the launcher does when a widget's configure activity has ended: with OK the widget
        /// is placed, else its id is deleted through its provider and the widget is not placed.</summary>
        void Configured()
        {
            for (int i = widgets.Count - 1; i >= 0; i--)
                if (widgets[i].configure?.State == Activity.LifecycleState.Destroyed)
                {
                    var (id, provider, configure) = widgets[i];
                    if (configure.ResultCode == Result.Ok)
                        widgets[i] = (id, provider, null);
                    else
                    {
                        widgets.RemoveAt(i);
                        ContextImpl.Instance.SendBroadcast(new Intent(ContextImpl.Instance, provider).SetAction(Android.Appwidget.AppWidgetManager.ActionAppwidgetDeleted)
                            .PutExtra(Android.Appwidget.AppWidgetManager.ExtraAppwidgetId, id));
                    }
                }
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

        /// <summary>The widgets' numbered controls, as the home screen last showed them (numbered after the
        /// tray's notifications): their text and what they send when tapped.</summary>
        readonly System.Collections.Generic.List<(string text, Action tap)> widgetControls = new System.Collections.Generic.List<(string, Action)>();

        /// <summary>The home screen: the notifications in the tray, numbered for a tap; each placed
        /// widget's views in the order of its layout, as its views were last told: texts, the rows its
        /// list views get from their remote views service, and, numbered for a tap, the views given a
        /// click intent and the rows whose fill-in intent their list's intent template takes.</summary>
        public string HomeScreen()
        {
            var text = new System.Text.StringBuilder("[home screen]" + System.Environment.NewLine);
            var tray = Tray();
            for (int i = 0; i < tray.Count; i++)
                text.AppendLine("  " + (i + 1) + "  notification: " + tray[i].ContentTitle + ": " + tray[i].ContentText);
            widgetControls.Clear();
            foreach (var (id, provider, configure) in widgets)
            {
                var views = Android.Appwidget.AppWidgetManager.GetInstance(ContextImpl.Instance).GetViews(id);
                if (views == null || configure != null)
                    continue;
                text.AppendLine("widget " + id + " (" + provider.Name + ")");
                var layout = Android.Views.LayoutInflater.From(ContextImpl.Instance).Inflate(views.LayoutId, null, false);
                WidgetView(views, layout, false, text, tray.Count);
            }
            return text.ToString();
        }

        void WidgetView(Android.Widget.RemoteViews views, Android.Views.View view, bool inControl, System.Text.StringBuilder text, int trayCount)
        {
            if (!Shown(views, view.Id))
                return;
            if (views.Get(view.Id, "setOnClickPendingIntent") is PendingIntent click)
            {
                string label = string.Join(" | ", ControlTexts(views, view));
                widgetControls.Add((label.Length > 0 ? label : "[" + ContextImpl.Instance.Resources.GetResourceEntryName(view.Id) + "]", () => click.Send()));
                text.AppendLine("  " + (trayCount + widgetControls.Count) + "  " + widgetControls.Last().text);
                inControl = true;
            }
            else if (!inControl && views.Get(view.Id, "setText") is string label && label.Length > 0)
                text.AppendLine("  " + label);
            if (views.Get(view.Id, "setRemoteAdapter") is Intent adapter)
            {
                var template = views.Get(view.Id, "setPendingIntentTemplate") as PendingIntent;
                var list = ((Android.Widget.RemoteViewsService)Activator.CreateInstance(adapter.ComponentType)).OnGetViewFactory(adapter);
                list.OnCreate();
                list.OnDataSetChanged();
                for (int i = 0; i < list.Count; i++)
                {
                    var row = list.GetViewAt(i);
                    var fillIn = row.Actions.Where(a => a.method == "setOnClickFillInIntent").Select(a => a.value as Intent).LastOrDefault();
                    string number = "  ", shown = "row: " + string.Join(" | ", Texts(row));
                    if (template != null && fillIn != null)
                    {
                        widgetControls.Add((shown, () => template.Send(fillIn)));
                        number += (trayCount + widgetControls.Count) + "  ";
                    }
                    text.AppendLine(number + shown);
                }
            }
            if (view is Android.Views.ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    WidgetView(views, group.GetChildAt(i), inControl, text, trayCount);
        }

        /// <summary>The texts shown inside a control, but not those of the controls within it.</summary>
        static System.Collections.Generic.IEnumerable<string> ControlTexts(Android.Widget.RemoteViews views, Android.Views.View view)
        {
            if (!Shown(views, view.Id))
                yield break;
            if (views.Get(view.Id, "setText") is string label && label.Length > 0)
                yield return label;
            if (view is Android.Views.ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    if (!(views.Get(group.GetChildAt(i).Id, "setOnClickPendingIntent") is PendingIntent))
                        foreach (var inner in ControlTexts(views, group.GetChildAt(i)))
                            yield return inner;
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

        /// <summary>A tap on the app's icon on the home screen: the app's task in the background comes to
        /// the front (its top activity restarts and resumes), else the app starts.</summary>
        public void AppIcon()
        {
            var top = Instrumentation.Activities.LastOrDefault(a => !a.IsFinishing);
            if (top == null)
                Launch();
            else if (AtHome)
                top.PerformResume();
        }

        /// <summary>Runs the main thread's queue until it stays empty for idleMilliseconds.</summary>
        public void Pump(int idleMilliseconds = 50)
        {
            while (true)
            {
                try
                {
                    Looper.RunPending(idleMilliseconds);
                    Configured();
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
                    yield return "[opens in another app: " + Handed(asked.Action == Intent.ActionChooser ? asked.Extras.Get(Intent.ExtraIntent) as Intent : asked) + "]";
        }

        /// <summary>An intent another app gets (a chooser's: the one it offers), as one line: action,
        /// data, type and its texts (a mail's recipients, subject and body).</summary>
        static string Handed(Intent intent)
        {
            var extras = intent.Extras?.KeySet().Select(key => (key, value: intent.Extras.Get(key))).Where(e => e.value is string || e.value is string[])
                .Select(e => e.key.Substring(e.key.LastIndexOf('.') + 1).ToLowerInvariant() + ": "
                    + System.Text.RegularExpressions.Regex.Replace((e.value is string[] list ? string.Join(", ", list) : (string)e.value).Trim(), @"\s*\n\s*", " / "));
            return string.Join(" ", new[] { intent.Action, intent.Data?.ToString(), intent.Type }.Where(t => t != null).Concat(extras ?? Enumerable.Empty<string>()));
        }

        /// <summary>A tap on a numbered element; on the home screen, on a notification in the tray,
        /// which sends its intent (and goes, if it cancels itself), or on a widget's control, which
        /// sends its intent as the launcher does.</summary>
        public void Tap(int number)
        {
            if (!AtHome)
            {
                Screen.At(number).Tap();
                return;
            }
            var tray = Tray();
            if (number < 1 || number > tray.Count + widgetControls.Count)
            {
                Screen.NoElement(number);
                return;
            }
            if (number > tray.Count)
            {
                widgetControls[number - tray.Count - 1].tap();
                return;
            }
            var notification = tray[number - 1];
            var manager = (NotificationManager)ContextImpl.Instance.GetSystemService(Context.NotificationService);
            if (notification.AutoCancel)
                foreach (var posted in manager.ActiveNotifications.Where(n => n.Value == notification))
                    manager.Cancel(posted.Key.tag, posted.Key.id);
            notification.ContentIntent?.Send();
        }
        /// <summary>The number of the first element whose text holds the given words, or 0; on the home screen,
        /// of a notification in the tray or a widget's control.</summary>
        public int Find(string words) => !AtHome ? Screen.Find(words)
            : Tray().Select(n => n.ContentTitle + ": " + n.ContentText).Concat(widgetControls.Select(c => c.text)).ToList().FindIndex(t => t.Contains(words)) + 1;
        public void Type(int number, string text) => Screen.At(number).Type(text);

        /// <summary>The back key: an open dialog is cancelled, an open side menu closes (the drawer takes
        /// the key before the activity), else the activity in front handles it.</summary>
        public void Back()
        {
            if (Dialogs.Cancel())
                return;
            if (SideMenu() is FlyoutPage open && open.IsPresented)
                open.IsPresented = false;
            else
                Activity?.OnBackPressed();
        }

        /// <summary>The master-detail page on screen, whose master is the side menu.</summary>
        static FlyoutPage SideMenu()
        {
            var page = Xamarin.Forms.Application.Current?.MainPage;
            while (page is NavigationPage navigation)
                page = navigation.CurrentPage;
            return page as FlyoutPage;
        }

        /// <summary>Opens the side menu (the master of the master-detail page on screen).</summary>
        public bool Menu()
        {
            if (!(SideMenu() is FlyoutPage flyout))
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

        /// <summary>What the device's camera sees: the image file named, or nothing for "off".</summary>
        public void Camera(string file) => System.Environment.SetEnvironmentVariable("EVLETRO_CAMERA_IMAGE", file == "off" ? null : file);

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
                    Tap(Find(line.Trim().Substring(4).Trim()));
                    break;
                case "hold" when numbered:
                    Screen.Hold(number);
                    break;
                case "drag" when numbered && parts.Length > 2 && int.TryParse(parts[2], out var to):
                    Screen.Drag(number, to);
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
                case "camera" when parts.Length > 1:
                    Camera(line.Trim().Substring(6).Trim());
                    break;
                case "open" when parts.Length > 1:
                    Open(parts[1]);
                    break;
                case "home":
                    HomeKey();
                    break;
                case "app":
                    AppIcon();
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
                    Console.WriteLine("commands: tap N | tap text | type N text | hold N | drag N M | back | menu | location LAT LON|off|on | camera FILE|off | open LINK | push REFERENCE TEXT | home | app | widget NAME | quit");
                    break;
            }
            return true;
        }
    }
}
