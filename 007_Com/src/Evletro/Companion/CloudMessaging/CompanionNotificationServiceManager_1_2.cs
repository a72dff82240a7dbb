using System;
using Evletro.Companion.CloudMessaging.Model;
using Xamarin.Essentials;

namespace Evletro.Companion.CloudMessaging
{
	/// <summary>
	/// This is the HTTP-Client for the Profile Management API for the Notification-Server stable version 1/2
	/// </summary>
	public class CompanionNotificationServiceManager_1_2 : ICompanionNotificationServiceManager
    {
        /// <summary>
        /// The &lt;CHANNEL&gt; placeholder must be replaced with the channel before these paths are
        /// used.
        /// </summary>
        public const string URL_PROFILE                 = "Registration/<CHANNEL>/Profile";
        public const string URL_SERVICES                = "Subscription/<CHANNEL>/Service";
        public const string URL_STOPS                   = "Subscription/<CHANNEL>/Stop";
        public const string URL_TRIPS                   = "Subscription/<CHANNEL>/Trip";
        
        
        /// <summary>
        /// here you can if needed the currnet http request. if we have a return function that might not get called (e.g. view gets removed from stack) then get the 
        /// request when actually using the request and clear the reference here again. if you forget, the return function will get executed even it shouldnt.
        /// </summary>
        public void AbortCurrentRequest()
        {

        }

        /// <summary>
        /// Every member of this class has an empty body, so no callback is ever invoked and callers
        /// waiting on onSuccess or onFailure will never be notified.
        /// </summary>
        public void CheckIfProfileExists(CompanionNotificationProfile profile, Action<CompanionNotificationProfile> onSucces, Action onFailure)
        {
        }

       
        public void RegisterUser(CompanionNotificationProfile profile, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {
        }

        public void EnableSubscriptionLine(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {
        }

        public void RemoveLineSubscription(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {
        }

        public void DisableLineSubscription(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, Action<CompanionNotificationProfile> onSuccess, Action onFailure)
        {
        }

        /// <summary>
        /// Here onFailure takes a profile, unlike the ServiceErrors callback in
        /// CompanionNotificationServiceManager.
        /// </summary>
        public void ChangeNotificationStatus(CompanionNotificationProfile profile, bool isEnabled, Action<CompanionNotificationProfile> onSuccess, Action<CompanionNotificationProfile> onFailure)
        {
        }
	}
}
