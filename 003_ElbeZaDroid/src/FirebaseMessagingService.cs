using Android.App;
using Com.Evletro.Companion.Droid;

namespace ElbeZa.Droid
{
    /// <summary>
    /// The brand's cloud messages: a message that comes while the app is in the background is
    /// posted in the tray, and its tap opens the main activity on the notice it names.
    /// </summary>
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseMessagingService : CompanionFirebaseMessagingService
    {
        public FirebaseMessagingService()
        {
            _mainActivityType = typeof(MainActivity);
            _contentTitle = "ElbeZa";
            _notificationChannel = "ElbeZa";
        }
    }
}
