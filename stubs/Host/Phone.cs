// Stand-in for the Android device and its launcher: makes this thread the main thread, starts the
// app's launcher activity (the one whose [Activity] says MainLauncher, as the manifest would) through
// stubs/Android with a launcher intent, runs its lifecycle and the main thread's queue, and passes the
// user's touches and keys on: a tap on a numbered element of the screen, typed text, the back key, the
// side menu, and quitting (the activity finishes: pause, stop, destroy).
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
        /// intent filter takes MESSAGING_EVENT) gets it with the data "reference" and "message".</summary>
        public void Push(string reference, string message)
        {
            MessagingService().OnMessageReceived(new Firebase.Messaging.RemoteMessage(new System.Collections.Generic.Dictionary<string, string> { ["reference"] = reference, ["message"] = message }));
        }

        static Firebase.Messaging.FirebaseMessagingService MessagingService()
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .Where(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t)
                    && t.GetCustomAttributes<IntentFilterAttribute>(false).Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")))
                .OrderByDescending(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t.BaseType) ? 1 : 0).First();
            var service = (Firebase.Messaging.FirebaseMessagingService)Activator.CreateInstance(type);
            service.OnCreate();
            return service;
        }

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

        public void Tap(int number) => Screen.At(number).Tap();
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
                    Console.WriteLine("commands: tap N | tap text | type N text | back | menu | location LAT LON|off|on | open LINK | push REFERENCE TEXT | quit");
                    break;
            }
            return true;
        }
    }
}
