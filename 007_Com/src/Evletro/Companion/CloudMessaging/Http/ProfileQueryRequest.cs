/*
 * Fetches a stored notification profile from the server by the id of the profile given at
 * construction. GenerateUrl picks a path by the configured internal version. Start clears any
 * earlier result and sends the GET. HandleResponse parses the JSON into
 * NotificationProfileFromServer before raising OnRequestFinished, and errors raise OnRequestFailed
 * with ServerProblem. It declares its own events and helpers because it derives from
 * HttpGetRequest.
 */
using Com.Evletro.Common.Http;
using Com.Evletro.Common.Util;
using Com.Evletro.Companion.Util;
using Evletro.Companion.CloudMessaging.Model;
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace Evletro.Companion.CloudMessaging.Http
{
	public class ProfileQueryRequest : HttpGetRequest
	{
		public bool DoesProfileExist;

		public event EventHandler OnRequestFinished;
		public event EventHandler<ServiceErrorArgs> OnRequestFailed;

		public CompanionNotificationProfile NotificationProfileFromServer { get; private set; }

		public CompanionNotificationProfile _notificationProfile;


		public ProfileQueryRequest(CompanionNotificationProfile profile)
		{
			_notificationProfile = profile;
		}

		protected override string GenerateUrl()
		{
			string url = CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl;

			if (!url.EndsWith("/"))
			{
				url += "/";
			}

			if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 2)
				url += "Service/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Data/" + _notificationProfile.ProfileId;
			else
				url += "Notification/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Data?id=" + _notificationProfile.ProfileId;

			// Version 1 paths already hold "?id=", so only "&" is added. A version 2 path such as
			// .../Data/abc gets "?&" before the session suffix.
			if (!url.Contains("?"))
			{
				url += "?";
			}

			if (!url.EndsWith("&"))
			{
				url += "&";
			}

			url += GlobalDataManager.Instance.SessionAppIdAndCounter;
			return url;
		}

		public void Start()
		{
			if (IsActive)
			{
				Abort();
			}
			// Cleared so a profile from an earlier run is not left in place while this one is
			// pending.
			NotificationProfileFromServer = null;
			IsNoCache = true;

			Request();
		}

		protected override void HandleResponse()
		{
			StreamReader reader = new StreamReader(InputStream);
			string data = reader.ReadToEnd();
			EvletroLogger.i("ProfileQuery Response:" + data);
			reader.Dispose();

			var result = JObject.Parse(data);
			NotificationProfileFromServer = new CompanionNotificationProfile();
			// The device token comes from the Token key, or from Reference when the response has
			// no Token key.
			NotificationProfileFromServer.DeviceToken = result.GetValue("Token") != null ? result.GetValue("Token").ToString() : result.GetValue("Reference").ToString();
			NotificationProfileFromServer.OsType = (int)result["Type"];
			NotificationProfileFromServer.IsPushNotificationActive = (bool)result["Active"];

			RequestFinished();
		}

		protected override void HandleError()
		{
			base.HandleError();

			RequestFailed(ServiceErrors.ServerProblem);
		}

		protected void RequestFinished()
		{
			OnRequestFinished?.Invoke(this, new System.EventArgs());
		}

		protected void RequestFailed(ServiceErrors error)
		{
			OnRequestFailed?.Invoke(this, new ServiceErrorArgs(error));
		}
	}
}
