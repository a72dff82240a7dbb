/*
 * Converts a legacy notification profile into the current format once, guarded by the
 * "Notification_profile_converted_4x_to_5x" setting. It loads the old profile through a platform
 * service and asks the server to disable the old profile id. It then merges the device token and
 * saves the profile without its old id. Finally, it deletes the legacy data and sets the guard.
 */
using Evletro.Companion.CloudMessaging;
using Evletro.Companion.CloudMessaging.Http;
using Evletro.Companion.CloudMessaging.Model;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using System;
using Xamarin.Forms;

namespace Evletro.Companion.Util
{
    public class NotificationConverter
    {
        public NotificationConverter()
        {
        }
        public void ConvertNotificationProfile()
        {
            // Once the guard is set, later calls do nothing.
            if (!ProfileManager.Instance.HasAppSetting("Notification_profile_converted_4x_to_5x"))
            {
                try
                {
                    //Create a legacy profile manager to load the profile from phone storage.
                    ILegacyNotification legacyNotificationProfile;
                    legacyNotificationProfile = DependencyService.Get<ILegacyNotification>();

                    // Without a platform implementation it returns without setting the guard, so
                    // the conversion is tried again on the next call.
                    if (legacyNotificationProfile == null) return;

                    CompanionNotificationProfile legacyProfile = legacyNotificationProfile.GetLegacyNotificationProfile();

                    // With no legacy profile there is nothing to move, so the old setting is
                    // removed and the conversion counts as done.
                    if (legacyProfile == null)
                    {
                        ProfileManager.Instance.RemoveAppSetting("PREF_KEY_NOTIFICATION_PROFILE");
                        ProfileManager.Instance.AddAppSetting("Notification_profile_converted_4x_to_5x", "true");
                        return;
                    }

                    string legacyProfileId = legacyProfile.ProfileId;
                    // The success callback does nothing. On error the legacy id is kept under
                    // "Legacy_Notification_profile_to_delete".
                    CompanionNotificationManager.Instance.DisableLegacyNotification(legacyProfileId,
                        () => { },
                        (ServiceError) =>
                    {
                        ProfileManager.Instance.AddAppSetting("Legacy_Notification_profile_to_delete", legacyProfileId);
                    });

                    // A stored token takes precedence over the profile's token. Otherwise the
                    // legacy device token becomes the stored one.
                    string token = (string)ProfileManager.Instance.GetAppSetting("FIREBASE_CLOUD_MESSAGING_TOKEN", null);
                    if (!string.IsNullOrEmpty(token))
                    {
                        legacyProfile.DeviceToken = token;
                    }
                    else
                    {
                        ProfileManager.Instance.AddAppSetting("FIREBASE_CLOUD_MESSAGING_TOKEN", legacyProfile.DeviceToken);
                    }
                    // Blanked before saving, so the saved profile does not carry the legacy id.
                    legacyProfile.ProfileId = string.Empty;

                    CompanionNotificationManager.Instance.SaveProfile(legacyProfile);
                    DependencyService.Get<ILegacyNotification>().DeleteLegacyNotificationProfile();
                    ProfileManager.Instance.RemoveAppSetting("PREF_KEY_NOTIFICATION_PROFILE");
                    ProfileManager.Instance.AddAppSetting("Notification_profile_converted_4x_to_5x", "true");
                    
                }
                catch (Exception exception)
                {
                    // The guard stays unset after an exception, so the conversion runs again on
                    // the next call.
                    EvletroLogger.e("Error in ConvertFavouriteConnections: ", exception);
                }
            }
        }
    }
}
