/*
 * Posts {"Active": true or false} to the profile's update path. When the server answers exactly
 * "true", it records the new state in the profile's IsPushNotificationActive before raising the
 * finished event. Start aborts any request still active, disables caching and sends. Any other
 * answer fails with the enable or disable error matching the requested state.
 */
using System;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json.Linq;
using System.IO;
using Evletro.Companion.CloudMessaging.Model;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;

namespace Evletro.Companion.CloudMessaging.Http
{
	public class ChangeNotificationStatusRequest : NotificationServicePostRequest
	{
		public CompanionNotificationProfile NotificationProfile { get; }

		bool _enableNotification;

		public ChangeNotificationStatusRequest(CompanionNotificationProfile profile, bool enableNotification)
		{
			NotificationProfile = profile;
			_enableNotification = enableNotification;
		}

		protected override string GenerateUrl()
		{
			string url = CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl;
			// Always needs to end with /
			if (!url.EndsWith("/"))
			{
				url += "/";
			}
         
			if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 2)
			{
				// Version 2 uses the Service path, other versions the Notification path; the
				// profile's ProfileId is the last path segment, and the "?" added below precedes
				// the session string.
				url = url + "Service/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Update/" + NotificationProfile.ProfileId;
			}
			else
			{
				url = url + "Notification/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Update/" + NotificationProfile.ProfileId;
			}

            if (!url.Contains("?"))
            {
                url += "?";
            }
			url += GlobalDataManager.Instance.SessionAppIdAndCounter;

            return url;
        }




		protected override HttpContent GeneratePostData()
		{
			JObject obj = new JObject();
            obj.Add("Active", _enableNotification);



			return new StringContent(obj.ToString(), Encoding.UTF8, "application/json");
		}

		public override void Start()
		{
			// Abort if it's still active
			if (this.IsActive)
			{
				Abort();
			}

			this.IsNoCache = true;
			this.Request();
		}

		protected override void HandleResponse()
		{
			var reader = new StreamReader(InputStream);
			var result = reader.ReadToEnd();

			EvletroLogger.i("ChangeNotificationStatusRequest Response:" + result);

			reader.Dispose();


			// The comparison is exact and case-sensitive, so "True" or "true" with surrounding
			// whitespace counts as a failure, and the profile keeps its previous
			// IsPushNotificationActive.
			if ("true".Equals(result))
			{
				NotificationProfile.IsPushNotificationActive = _enableNotification;


				RequestFinished();
			}
			else
			{
                RequestFailed((_enableNotification) ? ServiceErrors.CannotEnableNotification : ServiceErrors.CannotDisableNotification);
			}
		}
	}
}
