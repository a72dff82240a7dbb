/*
 * Replaces the device token stored for a registered profile. The new token is posted as {"Token":
 * ...} to the Update path for the profile id. Only a response body of exactly "true" copies the
 * token onto the profile and raises OnRequestFinished. Any other body fails with
 * CannotUpdateDeviceToken.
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
	public class UpdateTokenRequest : NotificationServicePostRequest
	{
		/// <summary>
		/// Held apart from the profile so the profile keeps its old token until the server confirms
		/// the change.
		/// </summary>
		private readonly string _updatedDeviceToken;

		public CompanionNotificationProfile NotificationProfile { get; }

		public UpdateTokenRequest(CompanionNotificationProfile profile, string updatedDeviceToken)
		{
			NotificationProfile = profile;
			_updatedDeviceToken = updatedDeviceToken;
		}

		protected override string GenerateUrl()
		{
			string url = CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl;
			if (!url.EndsWith("/"))
			{
				url += "/";
			}

			if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 2)
				url += "Service/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Update/" + NotificationProfile.ProfileId;
			else
				url += "Notification/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Update/" + NotificationProfile.ProfileId;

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
			obj.Add("Token", _updatedDeviceToken);

			return new StringContent(obj.ToString(), Encoding.UTF8, "application/json");
		}

		/// <summary>
		/// Performs the same steps as the base Start: abort if active, set IsNoCache, then send.
		/// </summary>
		public override void Start()
		{
			if (IsActive)
			{
				Abort();
			}
			IsNoCache = true;

			Request();
		}

		protected override void HandleResponse()
		{
			StreamReader reader = new StreamReader(InputStream);
			string data = reader.ReadToEnd();
			reader.Dispose();

			// The comparison is exact and case-sensitive, so "True", or "true" with a trailing
			// newline, counts as failure.
			if ("true".Equals(data))
			{
				NotificationProfile.DeviceToken = _updatedDeviceToken;
				RequestFinished();
			}
			else
			{
				RequestFailed(ServiceErrors.CannotUpdateDeviceToken);
			}
		}
	}
}
