/*
 * Registers a device profile with the notification service and stores the returned profile id on
 * it. GeneratePostData sends the OS type, the token and Active set to true as JSON. GenerateUrl
 * targets the Register path for the configured channel. HandleResponse takes the whole response
 * body as the id.
 */
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;
using Evletro.Companion.CloudMessaging.Model;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace Evletro.Companion.CloudMessaging.Http
{
	public class RegisterUserRequest : NotificationServicePostRequest
	{
		public CompanionNotificationProfile NotificationProfile { get; }

		public RegisterUserRequest(CompanionNotificationProfile profile)
		{
			NotificationProfile = profile;
		}

		protected override HttpContent GeneratePostData()
		{
			JObject obj = new JObject();
			// Only internal version 1 sends the key OsType; any other version, including 2, sends
			// Type.
			if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 1)
				obj.Add("OsType", NotificationProfile.OsType);
			else
				obj.Add("Type", NotificationProfile.OsType);
			obj.Add("Active", true);
			obj.Add("Token", NotificationProfile.DeviceToken);

			return new StringContent(obj.ToString(), Encoding.UTF8, "application/json");
		}

		protected override string GenerateUrl()
		{
			string url = CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl;

			if (!url.EndsWith("/"))
			{
				url += "/";
			}

			if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 2)
				url += "Service/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Register";
			else
				url += "Notification/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Register";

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
			string id = reader.ReadToEnd();
			reader.Dispose();
			// The body is used as is, without JSON parsing, and the profile is marked active
			// before listeners are told.
			NotificationProfile.ProfileId = id;
			NotificationProfile.IsPushNotificationActive = true;
			RequestFinished();
		}


	}
}
