/*
 * Turns Firebase push messages into in-app or system notifications and passes refreshed Firebase
 * tokens on to the app's config and notification manager. OnMessageReceived reads an id from a
 * "reference"/"Reference" data key and a text from "message"/"Message" or the notification body.
 * Messages without a usable id go to TryToHandleFirebaseMessage, which uses the notification
 * payload's title and body instead. On both paths a foreground app hands the message to
 * NotificationHandler; otherwise CreateIntent posts a system notification that opens
 * _mainActivityType.
 */
using System;
using Android.App;
using Firebase.Messaging;
using Android.Content;
using Android.Graphics;
using AndroidX.Core.App;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;
using LifecycleState = Com.Evletro.Common.Util.Lifecycle;
using Firebase;
using Android.Gms.Extensions;
using Firebase.Messaging.Implementation;
using Android.App.Job;
using Android.OS;
using Com.Evletro.Common.Profile;
using Evletro.Companion.Efa.Views.Notification;
using Evletro.Companion.CloudMessaging;



namespace Com.Evletro.Companion.Droid
{
    /// <summary>
    /// This class handles the events for new Firebase messages
    /// </summary>

    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class CompanionFirebaseMessagingService : FirebaseMessagingService
    {
        // Activity class that tapping a posted notification launches.
        protected Type _mainActivityType;
        // Title used by CreateIntent when the message supplies none.
        protected string _contentTitle;
        // Display name of notification channel "1" on Android 8.0 and later.
        protected string _notificationChannel;
        // Tag passed with the random id to Notify; tag and id together identify a posted
        // notification.
        protected string _notificationManagerTag;

        /// <summary>
        /// Random used to determine new notification IDs
        /// </summary>
        protected Random _generator = new Random();

      


        /// <summary>
        /// Called when the Firebase token is refreshed
        /// </summary>
        public override void OnNewToken(string firebaseToken)
        {
            // The config is told of every new token, whatever the base URL holds.
            CompanionAppConfig.Instance.OnFirebaseTokenRefresh(firebaseToken);

            // The notification manager gets the token only when a notification profile base URL is
            // configured.
            if (CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl != null)
            {                
                CompanionNotificationManager.Instance.UpdateToken(firebaseToken);
                EvletroLogger.i("Set new token for firebase");
            }
        }



        /// <summary>
        /// Called after a new Firebase message is received. This is the handler for the message
        /// </summary>
        public override void OnMessageReceived(RemoteMessage message)
        {          
            EvletroLogger.i("New RemoteMessage received: " + message.ToString());
            // Nothing is handled at all if the user has turned off notifications for the app at
            // system level.
            if (!NotificationManagerCompat.From(Android.App.Application.Context).AreNotificationsEnabled()) return;

            // Messages without a reference key in either casing take the generic title/body path.
            if (message == null || message.Data == null || ((!message.Data.ContainsKey("reference") && !message.Data.ContainsKey("Reference"))))
            {
                TryToHandleFirebaseMessage(message);
                return;
            }

            string infoId = null;
            if (message.Data.ContainsKey("reference"))
            {
                // The id is the text before the first colon, so "1234:abc" gives "1234"; if both
                // keys exist, "Reference" wins because it is checked second.
                infoId = message.Data["reference"].Split(':')[0];
            }
            if (message.Data.ContainsKey("Reference"))
            {
                infoId = message.Data["Reference"].Split(':')[0];
            }

            // A reference such as ":abc" yields an empty id and falls back to the generic path.
            if (string.IsNullOrEmpty(infoId))
            {
                TryToHandleFirebaseMessage(message);
                return;
            }

            // Leading colons, then leading spaces, are stripped, so ": hello" becomes "hello";
            // "Message" overrides "message", and an empty result falls back to the notification
            // body.
            var infoMessage = message.Data.ContainsKey("message") ? message.Data["message"].TrimStart(':').TrimStart(' ') : "";
            if (message.Data.ContainsKey("Message"))
            {
                infoMessage = message.Data["Message"].TrimStart(':').TrimStart(' ');
            }
            if (string.IsNullOrEmpty(infoMessage) && message.GetNotification() != null)
            {
                infoMessage = message.GetNotification().Body;
            }
           

            // In the foreground the app shows the message itself and no system notification is
            // posted.
            if (LifecycleState.Current.IsInForeground)
            {
                // collect message and handle the notification                         
                NotificationMessage notif = new NotificationMessage();
                notif.Body = infoMessage;
                notif.ID = infoId;
                new NotificationHandler().HandleNewNotificationFromForeground(notif);
            }
            else
            {
                // A random id keeps each system notification from replacing an earlier one under
                // the same tag.
                CreateIntent(infoMessage, _generator.Next(Int32.MaxValue), infoId);
            }
        }

        private void TryToHandleFirebaseMessage(RemoteMessage message)
        {
            // An unset setting counts as "1"; any other stored value suppresses these messages.
            var notificationsEnabled = ProfileManager.Instance.GetAppSetting("NotificationsEnabled", "1");                   
                
            if (!"1".Equals(notificationsEnabled)) return;

            // Data-only messages without a notification payload are dropped here.
            if (message == null || message.GetNotification() == null) return;

            var title = message.GetNotification().Title;
            var body = message.GetNotification().Body;

            if (LifecycleState.Current.IsInForeground)
            {
                // collect message and handle the notification                         
                NotificationMessage notif = new NotificationMessage();
                notif.Body = body;
                notif.Title = title;

                new NotificationHandler().HandleNewGeneralNotificationFromForeground(notif);
            }
            else
            {
                // With a null id there is no INFO_ID extra and no grouping.
                CreateIntent(body, _generator.Next(Int32.MaxValue), null, title);
            }
        }


        /// <summary>
        /// Creates an intent for the message
        /// </summary>
       protected void CreateIntent(string messageBody, int wakelockId, string infoId, string title = null)
        {
            NotificationManager notificationManager = (NotificationManager)GetSystemService(Context.NotificationService);

            Intent intent = new Intent(this, _mainActivityType);
            // ClearTop with SingleTop reuses a running instance of the activity instead of
            // stacking a new copy.
            intent.AddFlags(ActivityFlags.ClearTop | ActivityFlags.SingleTop);
            if (infoId != null)
            {
                intent.PutExtra("INFO_ID", infoId);
            }

            // A random request code makes each PendingIntent distinct, so UpdateCurrent cannot
            // overwrite the INFO_ID extra of an earlier notification's intent.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this,_generator.Next(Int32.MaxValue), intent,  PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);

            // Channel id "1" must match the channel created below for Android 8.0 and later.
            var builder = new NotificationCompat.Builder(this, "1")
                            .SetSmallIcon(Resource.Drawable.icon_push_notification)                            
                            .SetContentTitle(title != null ? title : _contentTitle)
                            .SetStyle(new NotificationCompat.BigTextStyle().BigText(messageBody))
                            .SetContentText(messageBody);

            if (infoId != null)
            {
                // Notifications with the same id are grouped together.
                builder = builder.SetGroup(infoId);
            }            

            builder.SetContentIntent(pendingIntent);
            // Tapping the notification also dismisses it.
            builder.SetAutoCancel(true);

            Android.App.Notification notification = builder.Build();

            // Notification channels exist only from API 26; creating an existing channel again
            // does not duplicate it.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                NotificationChannel channel = new NotificationChannel(
                            "1",
                            _notificationChannel,
                        NotificationImportance.Default);
                notificationManager.CreateNotificationChannel(channel);
            }

            notificationManager.Notify(_notificationManagerTag, wakelockId, notification);
        }
    }
}
