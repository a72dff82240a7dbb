/*
 * Holds a device's notification profile: its id, device token, OS data, push state and list of
 * line subscriptions. The constructor fixes OsType from the configured internal version. The
 * manager and the request classes edit SubscriptionLines through AddSubscriptionLine and
 * RemoveSubscriptionLine after server calls succeed.
 */
using Com.Evletro.Companion.Util;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;


namespace Evletro.Companion.CloudMessaging.Model
{
	/// <summary>
	/// Is our model for the notification profile that we want to display on the server and/or get from.
	/// </summary>
	public class CompanionNotificationProfile
    {
        public const int V1_OS_TYPE_ANDROID						= 33024;
        public const int V1_OS_TYPE_IOS							= 34560;

        public const int V2_OS_TYPE_FIREBASE                    = 1;

        public int OsType { get; set; }

        public bool IsPushNotificationActive { get; set; }

        public List<NotificationLineSubscription> SubscriptionLines { get; set; } = new List<NotificationLineSubscription>();

        public string ProfileId { get; set; } = "";

        public string DeviceToken { get; set; } = "";

        public string OsVersion { get; set; } = "";

        public CompanionNotificationProfile()
		{
            // Version 1 uses a per-platform code, and on any platform other than iOS or Android
            // OsType stays 0. Every other version gets V2_OS_TYPE_FIREBASE.
            if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 1)
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    OsType = CompanionNotificationProfile.V1_OS_TYPE_IOS;
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    OsType = CompanionNotificationProfile.V1_OS_TYPE_ANDROID;
                }
            }
            else
            {
                OsType = V2_OS_TYPE_FIREBASE;
            }
		}

		public void AddSubscriptionLine(NotificationLineSubscription subLine)
        {
            SubscriptionLines.Add(subLine);
        }

        public void RemoveSubscriptionLine(NotificationLineSubscription subLine)
        {
            // List.Remove uses NotificationLineSubscription.Equals, so the first entry with the
            // same LineId and TimeFilter goes; nothing happens if none matches.
            SubscriptionLines.Remove(subLine);
        }
    }
}
