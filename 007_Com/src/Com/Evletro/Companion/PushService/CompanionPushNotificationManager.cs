using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.PushService;
using Com.Evletro.Common.Util;
using System;
using Xamarin.Forms;

namespace Com.Evletro.Companion.PushService
{
    /// <summary>
    /// Class to handle settings and saving state regarding notifications toggle
    /// </summary>
    [Obsolete("Not used anymore, please use CompanionNotificationManager",true)]
    public class CompanionPushNotificationManager : EvletroPushNotificationManager
    {
        /// <summary>
        /// Lazily created by Instance; the getter has no locking, so concurrent first access can
        /// build two instances.
        /// </summary>
        private static CompanionPushNotificationManager _instance;

        private IPlatformSpecificPushService _pushService;

        /// <summary>
        /// Singleton to get an instance of the class.
        /// </summary>
        public static CompanionPushNotificationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new CompanionPushNotificationManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Private Constructor to make sure this is used as singleton class.
        /// </summary>
        private CompanionPushNotificationManager()
        {
            // A new platform push service is requested, so this manager does not share one with
            // other callers.
            _pushService = DependencyService.Get<IPlatformSpecificPushService>(DependencyFetchTarget.NewInstance);

            // The token is refreshed before stale lines are cleaned up, and only when the platform
            // reports it needs renewal.
            if (_pushService.RequiresTokenRenewal)
            {
                TryUpdateToken();
            }

            CleanUpSelectedLines();
        }

        private void TryUpdateToken()
        {
            // Without an active local profile there is no server registration to update, so the
            // token is left alone.
            if (!IsActivated())
            {
                return;
            }
            try
            {
                EvletroPushNotificationProfile profile = LoadCurrentPushNotificationProfile();
                if (profile != null)
                {
                    string newDeviceToken = _pushService.GetToken();
                    // A null token or an unchanged one does nothing, which avoids an unnecessary
                    // re-registration.
                    if (newDeviceToken != null && !newDeviceToken.Equals(profile.DeviceToken))
                    {
                        EvletroLogger.i($"Token changed! Old Profile is {profile.ToString()}");
                        profile.DeviceToken = newDeviceToken;
                        // The local profile is saved only after the server accepts the new token,
                        // so a failed update leaves the old token stored and it is retried on the
                        // next renewal.
                        if (UpdateRegistrationForPushNotification(profile))
                        {
                            SaveOrUpdateCurrentPushNotificationProfile(profile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EvletroLogger.e("Error while creating updating token.");
                EvletroLogger.e(ex);
            }
        }

        /// <summary>
        /// Checks if push-notification are activated (local profile is found and is activated).
        /// </summary>
        /// <returns>True for activated Push-notifications</returns>
        public bool IsActivated()
        {
            EvletroPushNotificationProfile profile = LoadCurrentPushNotificationProfile();
            return profile != null && profile.IsActive;
        }

        /// <summary>
        /// Activates push-notifications if not yet done or updates the already existing profile.
        /// Does also subscribe the lines a user is interested in.
        /// </summary>
        /// <returns>True on successfull opearation</returns>
        public bool Activate()
        {
            // With no token, nothing is registered and false is returned.
            string token = _pushService.GetToken();
            if (token != null)
            {
                EvletroPushNotificationProfile profile = new EvletroPushNotificationProfile
                {
                    DeviceToken = token,
                };
                if (RegisterForPushNotification(profile))
                {
                    SaveOrUpdateCurrentPushNotificationProfile(profile);
                    LoadSelectedLines();
                    // If subscribing the saved lines fails, the new registration is rolled back,
                    // so activation is all or nothing.
                    if (!SubscribeLines(SelectedLines))
                    {
                        Deactivate();
                        return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deactivates the push-notification-profile:
        /// deletes its activation state on the server
        /// and updates the local profile.
        /// </summary>
        public void Deactivate()
        {
            _pushService.DeactivateToken();
            // This expects a stored profile; a null profile would throw here.
            EvletroPushNotificationProfile profile = LoadCurrentPushNotificationProfile();
            profile.IsActive = false;
            // The local profile keeps its active state unless the server delete succeeds.
            if (DeletePushNotificationProfile(profile))
            {
                SaveOrUpdateCurrentPushNotificationProfile(profile);
            }
        }

        /// <summary>
        /// Subscribes the given line to the notifications.
        /// </summary>
        /// <param name="line">Line to subscribe</param>
        /// <returns>True when was successfully subscribed or when the user was not activated for notifications yet.</returns>
        public bool SubscribeLine(Line line)
        {
            // When notifications are inactive the line is only stored locally; it is sent to the
            // server on the next Activate.
            if (!IsActivated() || SubscribeLines(new System.Collections.Generic.HashSet<Line>() { line }))
            {
                // Lines are reloaded before the change so the in-memory set matches storage.
                LoadSelectedLines();
                SelectedLines.Add(line);
                if (SaveSelectedLines())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unsubscribes the given line to the notifications.
        /// </summary>
        /// <param name="line">Line to subscribe</param>
        /// <returns>True when was successfully unsubscribed or when the user was not activated for notifications yet.</returns>
        public bool UnsubscribeLine(Line line)
        {
            // Mirrors SubscribeLine; when notifications are inactive only the local selection
            // changes.
            if (!IsActivated() || UnsubscribeLines(new System.Collections.Generic.HashSet<Line>() { line }))
            {
                LoadSelectedLines();
                SelectedLines.Remove(line);
                if (SaveSelectedLines())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
