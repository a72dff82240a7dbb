using System;
using Evletro.Companion.CloudMessaging.Model;

namespace Evletro.Companion.CloudMessaging
{
    /// <summary>
    /// Manages the rest service calls to the companion notification service
    /// </summary>
    public interface ICompanionNotificationServiceManager
    {
        /// <summary>
        /// Aborts the current request.
        /// </summary>
        void AbortCurrentRequest();

        /// <summary>
        /// Checks if a profile exists on server
        /// </summary>
        /// <param name="profile">CompanionNotificationProfile.</param>
        /// <param name="onSucces">Callback</param>
        /// <param name="onFailure">Callback</param>
        void CheckIfProfileExists(CompanionNotificationProfile profile, Action<CompanionNotificationProfile> onSucces, Action onFailure);

        /// <summary>
        /// Registers the user.
        /// </summary>
        /// <param name="profile">CompanionNotificationProfile.</param>
        /// <param name="onSuccess">Callback</param>
        /// <param name="onFailure">Callback</param>
        void RegisterUser(CompanionNotificationProfile profile, Action<CompanionNotificationProfile> onSuccess, Action onFailure);

        /// <summary>
        /// Removes a given NotificationLineSubscription from the profile.
        /// </summary>
        /// <param name="profile">CompanionNotificationProfile.</param>
        /// <param name="lineSub">NotificationLineSubscription to delete.</param>
        /// <param name="onSuccess">Callback.</param>
        /// <param name="onFailure">Callback</param>
        void RemoveLineSubscription(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure);

        /// <summary>
        /// Enables the given NotificationLineSubscription.
        /// Only affects the given lineSub.
        /// </summary>
        /// <param name="profile">CompanionNotificationProfile.</param>
        /// <param name="lineSub">NotificationLineSubscription to modify.</param>
        /// <param name="onSuccess">Callback</param>
        /// <param name="onFailure">Callback.</param>
        void EnableSubscriptionLine(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure);

        /// <summary>
        /// Disables the given NotificationLineSubscription.
        /// Only affects the given lineSub.
        /// </summary>
        /// <param name="profile">CompanionNotificationProfile.</param>
        /// <param name="lineSub">NotificationLineSubscription to modify.</param>
        /// <param name="onSuccess">Callback</param>
        /// <param name="onFailure">Callback.</param>
        void DisableLineSubscription(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure);

        /// <summary>
        /// Changes the notification status.
        /// This changes the generic notification status.
        /// Subscriptions, filters etc. can still exist
        /// but should no longer receive notifications.
        /// </summary>
        /// <param name="profile">CompanionNotificationProfile.</param>
        /// <param name="isEnabled">If set to <c>true</c> the notification status becomes <c>enabled</c>.</param>
        /// <param name="onSuccess">Callback</param>
        /// <param name="onFailure">Callback.</param>
        void ChangeNotificationStatus(CompanionNotificationProfile profile, bool isEnabled, Action<CompanionNotificationProfile> onSuccess, Action<CompanionNotificationProfile> onFailure);
    }
}
