/*
 * Runs navigation as an Android foreground service that owns a single NavigationController and a
 * NavigationLocationManager. On creation, it builds the location manager, starts itself in the
 * foreground with an ongoing notification, creates the controller and subscribes to
 * MessagingCenter messages. Most messages come from AndroidNavigationController, and each one is
 * routed to a controller method. After subscribing, it announces itself by sending the location
 * manager. A stop message halts the controller and removes the subscriptions listed in
 * Unsubscribe. MAIN_ACTIVITY_TYPE must be assigned before the service is created, because the
 * notification's tap intent is built from it.
 */
using Android.Content;
using Android.OS;
using Android.App;
using Xamarin.Forms;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Navigation.Views;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Efa.Basic;
using System;
using Com.Evletro.Common.Util;
using static Com.Evletro.Common.Util.Keys;
using Com.Evletro.Common.I18n;
using static Com.Evletro.Common.Navigation.NavigationController;

namespace Com.Evletro.Companion.Droid.Navigation
{
    /// <summary>
    /// The explicit Name fixes the Java class name under which Android registers this service,
    /// instead of a generated one.
    /// </summary>
    [Service(Name = "com.evletro.companion.droid.navigation.AndroidNavigationService")]
    public class AndroidNavigationService : Service
    {
        /// <summary>
        /// Notification ID passed to StartForeground for the ongoing navigation notification;
        /// Android rejects zero here.
        /// </summary>
        private const int SERVICE_RUNNING_FOREGROUND_ID = 10000;

        /// <summary>
        /// Used both to create the channel and to build the notification on Android 8 and later, so
        /// both uses must match.
        /// </summary>
        private const string NOTIFICATION_CHANNEL_ID = "NavigationServiceID";
        private const string NOTIFICATION_CHANNEL_NAME = "NavigationService";

        /// <summary>
        /// Source of PendingIntent request codes in StartService.
        /// </summary>
        private Random _generator = new Random();

        /// <summary>
        /// Replaced on every Init call; the message handlers read this field when they run, so they
        /// always reach the current controller.
        /// </summary>
        private NavigationController _navigationController;
        /// <summary>
        /// Created once in OnCreate, handed to every Start/StartPlayback call and broadcast when
        /// the service starts.
        /// </summary>
        private NavigationLocationManager _locationManager;

        /// <summary>
        /// Activity opened by tapping the notification; if it is still null when the service
        /// starts, the notification intent has no target class.
        /// </summary>
        public static Type MAIN_ACTIVITY_TYPE;

        /// <summary>
        /// The service does not support binding; callers talk to it through MessagingCenter
        /// instead.
        /// </summary>
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // The location manager must exist before Init, because Init broadcasts it and the
            // handlers pass it to the controller.
            _locationManager = new NavigationLocationManager(new Common.Util.Location.Providers.OfficialAndLEBeaconLocationProvider());
            StartService();
            this.Init();
        }

        private void StartService()
        {
            NotificationManager manager = (NotificationManager)this.GetSystemService(NotificationService);
            // Notification channels exist only from Android 8 (API 26), and the channel must be
            // registered before a notification that names it is posted.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channelService = new NotificationChannel(NOTIFICATION_CHANNEL_ID, NOTIFICATION_CHANNEL_NAME, NotificationImportance.Default);
                manager.CreateNotificationChannel(channelService);
            }

            var notificationIntent = new Intent(this, MAIN_ACTIVITY_TYPE);
            // ClearTop with SingleTop makes a tap bring an existing instance of the activity
            // forward instead of stacking a new one.
            notificationIntent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            // The key is stored as its own value, which marks the launch as coming from the
            // navigation notification.
            notificationIntent.PutExtra(NavigationKeys.NavigationStartingIntent, NavigationKeys.NavigationStartingIntent);

            // Uses a random request code in [0, Int32.MaxValue) to make this PendingIntent
            // distinct. UpdateCurrent refreshes the extras of a matching intent, and an explicit
            // mutability flag is required for apps targeting Android 12 or later.
            var pendingIntent = PendingIntent.GetActivity(this, this._generator.Next(Int32.MaxValue), notificationIntent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            Notification notification;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                // On API 26 and later, the builder must be given the channel ID. SetOngoing stops
                // the user from swiping the notification away while navigation runs.
                notification = new Notification.Builder(this, NOTIFICATION_CHANNEL_ID)
                        .SetContentTitle(I18n.Get("Navigation_NotificationTitle"))
                        .SetContentText(I18n.Get("Navigation_NotificationContent"))
                        .SetSmallIcon(Resource.Drawable.icon_navigation)
                        .SetOngoing(true)
                        .SetCategory(Notification.CategoryService)
                        .SetContentIntent(pendingIntent)
                        .Build();
                this.StartForeground(SERVICE_RUNNING_FOREGROUND_ID, notification);
            }
            else
            {
                // Before API 26 there are no channels, so the builder has no channel ID; the
                // content matches the branch above.
                notification = new Notification.Builder(this)
                        .SetContentTitle(I18n.Get("Navigation_NotificationTitle"))
                        .SetContentText(I18n.Get("Navigation_NotificationContent"))
                        .SetSmallIcon(Resource.Drawable.icon_navigation)
                        .SetOngoing(true)
                        .SetCategory(Notification.CategoryService)
                        .SetContentIntent(pendingIntent)
                        .Build();
                this.StartForeground(SERVICE_RUNNING_FOREGROUND_ID, notification);
            }
        }

        /// <summary>
        /// Called when the user removes the app's task from recents; the service then stops itself
        /// and stays down rather than running without its UI.
        /// </summary>
        public override void OnTaskRemoved(Intent rootIntent)
        {
            base.OnTaskRemoved(rootIntent);
            this.StopSelf();
        }

        /// <summary>
        /// Initialises this instance. Can be used to reset the service for a new navigation.
        /// </summary>
        private void Init()
        {
            // A new controller replaces the old one, so a later Init starts a clean navigation
            // while keeping the same location manager.
            _navigationController = new NavigationController();
            this.Subscribe();
            // Listeners receive the same location manager instance that the controller uses.
            MessagingCenter.Send<AndroidNavigationService, NavigationLocationManager>(this, NavigationKeys.NavigationSeviceStarted, _locationManager);
        }

        /// <summary>
        /// Subscribes to navigation related messages of the MessagingCenter
        /// </summary>
        private void Subscribe()
        {
            // Each handler only fires for messages whose sender is an AndroidNavigationController
            // and whose argument type matches, so the same key sent with other types is ignored.
            MessagingCenter.Subscribe<AndroidNavigationController, NavigationStartDefaultParameters>(this, NavigationKeys.NavigationStartDefault, (sender, parameters) =>
            {
                _navigationController.Start(parameters.Trip, parameters.Destination, _locationManager, parameters.StartType);
            });
            
            MessagingCenter.Subscribe<AndroidNavigationController, NavigationStartStateParameters>(this, NavigationKeys.NavigationStartWithState, (sender, parameters) =>
            {
                _navigationController.Start(parameters.InitialState, _locationManager);
            });

            MessagingCenter.Subscribe<AndroidNavigationController, NavigationStartPlaybackParameters>(this, NavigationKeys.NavigationStartPlayback, (sender, parameters) =>
            {
                _navigationController.StartPlayback(parameters.Filename, _locationManager);
            });

            // The bool payload is passed straight to Stop. Afterwards the handlers in Unsubscribe
            // are removed, so those messages are ignored until Init runs again.
            MessagingCenter.Subscribe<AndroidNavigationController, bool>(this, NavigationKeys.NavigationStop, (sender, shouldStopNavigationProcesses) =>
            {
                _navigationController.Stop(shouldStopNavigationProcesses);
                this.Unsubscribe();
            });

            MessagingCenter.Subscribe<AndroidNavigationController, OnNavigationActionDelegate>(this, NavigationKeys.NavigationSetActionDelegate, (sender, actionDelegate) =>
            {
                _navigationController.OnNavigationAction = actionDelegate;
            });

            // Tuple payload holding the new trip and an optional start type; a null start type is
            // passed through unchanged.
            MessagingCenter.Subscribe<AndroidNavigationController, (Trip, NavigationStartType?)>(this, NavigationKeys.NavigationUpdateTrip, (sender, values) =>
            {
                _navigationController.UpdateTrip(values.Item1, values.Item2);
            });

            MessagingCenter.Subscribe<AndroidNavigationController, UserKnowsBetterParameters>(this, NavigationKeys.NavigationUserKnowsBetter, (sender, parameters) =>
            {
                _navigationController.UserInput.SetUserKnowsBetterStatus(parameters.Delay, parameters.Reason);
            });

            MessagingCenter.Subscribe<AndroidNavigationController>(this, NavigationKeys.NavigationForceNextChildTripEvent, (sender) =>
            {
                _navigationController.UserInput.ForceNextChildTripEvent();
            });

            MessagingCenter.Subscribe<AndroidNavigationController>(this, NavigationKeys.NavigationForceNextTripEvent, (sender) =>
            {
                _navigationController.UserInput.ForceNextTripEvent();
            });

            MessagingCenter.Subscribe<AndroidNavigationController>(this, NavigationKeys.NavigationForcePreviousChildTripEvent, (sender) =>
            {
                _navigationController.UserInput.ForcePreviousChildTripEvent();
            });

            MessagingCenter.Subscribe<AndroidNavigationController>(this, NavigationKeys.NavigationForcePreviousTripEvent, (sender) =>
            {
                _navigationController.UserInput.ForcePreviousTripEvent();
            });

            // Takes a snapshot of the controller's current state into global storage, under the
            // same key as the message.
            MessagingCenter.Subscribe<AndroidNavigationController>(this, NavigationKeys.SaveNavigationCurrentNavigationControllerState, (sender) =>
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NavigationKeys.SaveNavigationCurrentNavigationControllerState, _navigationController.CurrentState);
            });

            // Overwrites the controller's state directly, without restarting navigation.
            MessagingCenter.Subscribe<AndroidNavigationController, NavigationControllerState>(this, NavigationKeys.SetNavigationCurrentNavigationControllerState, (sender, state) =>
            {
                _navigationController.CurrentState = state;
            });

            // The key is a string literal rather than a NavigationKeys constant, so senders must
            // use exactly this text.
            MessagingCenter.Subscribe<AndroidNavigationController, NavigationAvatarViewParameters>(this, "LogAvatarDialog", (sender, parameters) =>
            {
                _navigationController.LogAvatarDialog(parameters);
            });

            // Request/response pair: a request from CompanionActivity is answered by a message
            // sent from this service under a different key, carrying the current trip.
            MessagingCenter.Subscribe<CompanionActivity>(this, NavigationKeys.NavigationGetCurrentTripParameters, (sender) =>
            {
                MessagingCenter.Send(this, NavigationKeys.NavigationSendCurrentTripParameters, _navigationController.GetCurrentTrip());
            });
        }

        /// <summary>
        /// Unsubscribes from the MessagingCenter
        /// </summary>
        private void Unsubscribe()
        {
            // Unsubscribing must repeat the sender and argument types used when subscribing, or
            // the matching handler stays registered.
            MessagingCenter.Unsubscribe<AndroidNavigationController, NavigationStartDefaultParameters>(this, NavigationKeys.NavigationStartDefault);
            MessagingCenter.Unsubscribe<AndroidNavigationController, NavigationStartStateParameters>(this, NavigationKeys.NavigationStartWithState);
            MessagingCenter.Unsubscribe<AndroidNavigationController, bool>(this, NavigationKeys.NavigationStop);
            MessagingCenter.Unsubscribe<AndroidNavigationController, OnNavigationActionDelegate>(this, NavigationKeys.NavigationSetActionDelegate);
            MessagingCenter.Unsubscribe<AndroidNavigationController, (Trip, NavigationStartType?)>(this, NavigationKeys.NavigationUpdateTrip);
            MessagingCenter.Unsubscribe<AndroidNavigationController, UserKnowsBetterParameters>(this, NavigationKeys.NavigationUserKnowsBetter);
            MessagingCenter.Unsubscribe<AndroidNavigationController>(this, NavigationKeys.NavigationForceNextChildTripEvent);
            MessagingCenter.Unsubscribe<AndroidNavigationController>(this, NavigationKeys.NavigationForceNextTripEvent);
            MessagingCenter.Unsubscribe<AndroidNavigationController>(this, NavigationKeys.NavigationForcePreviousChildTripEvent);
            MessagingCenter.Unsubscribe<AndroidNavigationController>(this, NavigationKeys.NavigationForcePreviousTripEvent);
            MessagingCenter.Unsubscribe<AndroidNavigationController>(this, NavigationKeys.SaveNavigationCurrentNavigationControllerState);
            MessagingCenter.Unsubscribe<AndroidNavigationController, NavigationControllerState>(this, NavigationKeys.SetNavigationCurrentNavigationControllerState);
            MessagingCenter.Unsubscribe<CompanionActivity>(this, NavigationKeys.NavigationGetCurrentTripParameters);
        }
    }
}
