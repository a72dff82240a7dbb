namespace Evletro.Companion.CloudMessaging.Http
{
    /// <summary>
    /// Error codes for the companion notification service
    /// </summary>
    public enum ServiceErrors
    {
        /// <summary>
        /// The server had a problem.
        /// </summary>
        ServerProblem = 0,

        /// <summary>
        /// The notification is already enabled.
        /// </summary>
        NotificationIsAlreadyEnabled,

        /// <summary>
        /// The notification is already disabled.
        /// </summary>
        NotificationIsAlreadyDisabled,

        /// <summary>
        /// The subscription cannot be added.
        /// </summary>
        SubscriptionCannotBeAdded,

        /// <summary>
        /// The subscription cannot be removed.
        /// </summary>
        SubscriptionCannotBeRemoved,

        /// <summary>
        /// A filter was added twice or more often.
        /// </summary>
        NotificationFilterDuplicate,

        /// <summary>
        /// There is no device token assigned to this profile.
        /// </summary>
        NoDeviceToken,

        /// <summary>
        /// The device token could not be updated (in case it changed).
        /// </summary>
        CannotUpdateDeviceToken,

        /// <summary>
        /// The profile cannot be deleted.
        /// </summary>
        CannotDeleteProfile,

        /// <summary>
        /// The notification could not be enabled.
        /// </summary>
        CannotEnableNotification,

        /// <summary>
        /// The notification could not be disabled.
        /// </summary>
        CannotDisableNotification
    }
}
