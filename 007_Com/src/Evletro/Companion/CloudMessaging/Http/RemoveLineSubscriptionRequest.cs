/*
 * Removes one line subscription from a registered profile. The body is a JSON array holding only
 * the line id, posted to the Unsubscribe path for the profile id. A non-empty JSON array in the
 * reply counts as success, and an empty one fails with SubscriptionCannotBeRemoved.
 */
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;
using Evletro.Companion.CloudMessaging.Model;
using Newtonsoft.Json.Linq;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Evletro.Companion.CloudMessaging.Http
{
	public class RemoveLineSubscriptionRequest : NotificationServicePostRequest
	{
		public CompanionNotificationProfile NotificationProfile { get; }

		public NotificationLineSubscription LineSubscription { get; }

		public RemoveLineSubscriptionRequest(CompanionNotificationProfile profile, NotificationLineSubscription lineSub)
		{
			NotificationProfile = profile;
			LineSubscription = lineSub;
		}

		protected override HttpContent GeneratePostData()
		{
			JArray obj = new JArray();
			obj.Add(LineSubscription.LineId);

			return new StringContent(obj.ToString(), Encoding.UTF8, "application/json");

		}

		protected override string GenerateUrl()
		{
			string url = CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl;

			if (!url.EndsWith("/"))
			{
				url += "/";
			}

			// Version 2 uses the Service prefix; every other version uses MessageBus.
			if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 2)
				url += "Service/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Unsubscribe/Service/" + NotificationProfile.ProfileId;
			else
				url += "MessageBus/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Unsubscribe/Service/" + NotificationProfile.ProfileId;


			if (!url.Contains("?"))
			{
				url += "?";
			}

			url += GlobalDataManager.Instance.SessionAppIdAndCounter;

			return url;
		}

		protected override void HandleResponse()
		{
			StreamReader reader = new StreamReader(InputStream);
			string data = reader.ReadToEnd();
			reader.Dispose();

			var result = JArray.Parse(data);

			// The first matching entry in the profile is marked disabled before the reply is
			// checked, so it is set even when the request then fails.
			foreach (var item in NotificationProfile.SubscriptionLines)
			{
				if (item.Equals(LineSubscription))
				{
					item.IsLineEnabled = false;
					break;
				}
			}

			// For example, a reply of [] fails, while ["x"] finishes.
			if (result != null && result.Count > 0)
			{
				RequestFinished();
			}
			else
			{
				RequestFailed(ServiceErrors.SubscriptionCannotBeRemoved);
			}

		}
	}
}
