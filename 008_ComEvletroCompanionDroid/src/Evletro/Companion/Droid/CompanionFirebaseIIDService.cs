/*
 * An Android service reacts to Firebase instance-ID refresh events by passing the current token to
 * the app config.
 */
using Android.App;
using Android.OS;

using Firebase.Iid;
using Evletro.Companion.CloudMessaging;
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Util;

namespace Evletro.Companion.Droid
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class CompanionFirebaseIIDService : FirebaseInstanceIdService
    {
        public override void OnTokenRefresh()
        {
            // The config is updated on every refresh, even when no notification base URL is set.
            CompanionAppConfig.Instance.OnFirebaseTokenRefresh(FirebaseInstanceId.Instance.Token);

            // The notification manager is updated and the token logged only when a notification
            // profile base URL is configured.
            if (CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl != null)
            {
                string refreshedToken = FirebaseInstanceId.Instance.Token;

                CompanionNotificationManager.Instance.UpdateToken(refreshedToken);

                EvletroLogger.i($"Set new token for firebase: " + refreshedToken);
            }
        }
    }
}
