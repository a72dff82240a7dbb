using Evletro.Companion.CloudMessaging.Model;

namespace Evletro.Companion.Util
{
    /// <summary>
    /// Used to migrate the old Notification System into the Cloud Notification service
    /// </summary>
    public interface ILegacyNotification
    {
        /// <summary>
        /// Gets the legacy notification profile from file system.
        /// </summary>
        /// <returns>The legacy notification profile.</returns>
        CompanionNotificationProfile GetLegacyNotificationProfile();

        /// <summary>
        /// Deletes the legacy notification profile.
        /// </summary>
        void DeleteLegacyNotificationProfile();
    }
}
