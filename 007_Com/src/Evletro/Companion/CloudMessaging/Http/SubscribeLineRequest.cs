/*
 * Subscribes a profile to one line with a time window. CreateLineObject builds the JSON body, and
 * GenerateUrl targets the Subscribe path for the profile id. HandleResponse treats a non-empty
 * JSON array reply as success and an empty one as SubscriptionCannotBeAdded.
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
	public class SubscribeLineRequest : NotificationServicePostRequest
	{
		public CompanionNotificationProfile NotificationProfile { get; }

		public NotificationLineSubscription LineSubscription { get; }

		public SubscribeLineRequest(CompanionNotificationProfile profile, NotificationLineSubscription lineSub)
		{
			NotificationProfile = profile;
			LineSubscription = lineSub;
		}

		protected override HttpContent GeneratePostData()
		{
			JObject obj = CreateLineObject(LineSubscription);
			if (obj != null)
				EvletroLogger.i(obj.ToString());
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
				url += "Service/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Subscribe/Service/" + NotificationProfile.ProfileId;
			else
				url += "MessageBus/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/Subscribe/Service/" + NotificationProfile.ProfileId;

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
			EvletroLogger.i("SubscribeLineRequest - " + data);
			reader.Dispose();

			var result = JArray.Parse(data);

			if (result != null && result.Count > 0)
			{
				RequestFinished();
			}
			else
			{
				RequestFailed(ServiceErrors.SubscriptionCannotBeAdded);
			}
		}
		/// <summary>
		/// Builds {"Items":[lineId],"Filter":{"Times":[{From,To,DaysOfWeek}],"Items":[lineId]}}
		/// with a single time entry.
		/// </summary>
		private JObject CreateLineObject(NotificationLineSubscription lineSub)
		{
			JObject lines = new JObject();
			JArray times = new JArray();
			JObject innerTimes = new JObject();
			JObject filter = new JObject();
			// A From of -1 is sent as 0 and a To of -1 as 2400; for example, From -1 and To 1800
			// send From 0 and To 1800.
			if (lineSub.TimeFilter.From != -1)
				innerTimes.Add("From", lineSub.TimeFilter.From);
			else
				innerTimes.Add("From", 0);
			if (lineSub.TimeFilter.To != -1)
				innerTimes.Add("To", lineSub.TimeFilter.To);
			else
				innerTimes.Add("To", 2400);
			// DaysOfWeek is passed through unchanged, with no default.
			innerTimes.Add("DaysOfWeek", lineSub.TimeFilter.DaysOfWeek);

			times.Add(innerTimes);
			JArray items = new JArray();
			items.Add(lineSub.LineId);

			filter.Add("Times", times);
			filter.Add("Items", items);

			// The same line id list is used both at top level and inside the filter.
			lines.Add("Items", items);
			lines.Add("Filter", filter);

			return lines;
		}
	}
}
