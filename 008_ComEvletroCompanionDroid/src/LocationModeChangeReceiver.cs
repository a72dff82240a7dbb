using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using Android.Provider;
using Com.Evletro.Companion.Droid;

namespace Com.Evletro.Companion.Droid
{
    [BroadcastReceiver(Enabled = true)]
    [IntentFilter(new string[]
    {
        LocationManager.ProvidersChangedAction
    })]

    //Receiver responsible for intents broadcasted when the location is toggled.
    //Notifies the view of the location toggle, if it is toggled and if it has changed.
    public class LocationModeChangeReceiver : BroadcastReceiver
    {
        private bool isLocationServicesEnabled;
        public CompanionActivity Activity { get; set; }

        public override void OnReceive(Context context, Intent intent)
        {
            if (Activity != null && intent.Action.Equals(LocationManager.ProvidersChangedAction))
            {
                // A missing setting counts as Off, so it reads as disabled.
                var isEnabled = Settings.Secure.GetInt(Activity.ContentResolver, Settings.Secure.LocationMode, (int)SecurityLocationMode.Off) != (int)SecurityLocationMode.Off;
                // The first broadcast notifies only when location is on, since the cached state
                // starts as false.
                if (isEnabled != isLocationServicesEnabled)
                {
                    isLocationServicesEnabled = isEnabled;
                    // Listeners fire only on a real change, not on every providers broadcast.
                    Activity.OnLocationModeChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }
    }
}
