/*
 * Switches off a profile on the legacy channel by posting {"Active": false} to its update path,
 * the same request shape ChangeNotificationStatusRequest uses for the regular channel. It needs
 * only the profile id, no profile object, and changes no local state. Start aborts an active run,
 * disables caching and sends.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Evletro.Companion.CloudMessaging.Model;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;

namespace Evletro.Companion.CloudMessaging.Http
{
	class DisableLegacyNotificationRequest : NotificationServicePostRequest
    {
		string _profileID;

		public DisableLegacyNotificationRequest(string profileID)
		{
			_profileID = profileID;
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
                // The channel is the legacy one from configuration, not
                // Companion_Notification_Profile_Channel.
                url = url + "Service/" + CompanionAppConfig.Instance.Companion_Legacy_Notification_Profile_Channel + "/Update/" + _profileID;
			}
			else
			{
				url = url + "Notification/" + CompanionAppConfig.Instance.Companion_Legacy_Notification_Profile_Channel + "/Update/" + _profileID;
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
            obj.Add("Active", false);

			return new StringContent(obj.ToString(), Encoding.UTF8, "application/json");
		}

		public override void Start()
		{
			// Abort if it's still active
			if (this.IsActive)
			{
                this.Abort();
			}

			this.IsNoCache = true;
			this.Request();
		}

		protected override void HandleResponse()
		{
			var reader = new StreamReader(InputStream);
			var result = reader.ReadToEnd();


			reader.Dispose();

            // Only an exact "true" counts as success. Any other body, an empty one included, is
            // reported as NotificationIsAlreadyDisabled, and unlike the other requests the body is
            // not logged.
            if ("true".Equals(result))
            {
				RequestFinished();
            }
            else
            {
                RequestFailed(ServiceErrors.NotificationIsAlreadyDisabled);
            }
		}
	}
}
