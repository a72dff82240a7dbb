/*
 * Posts the full set of time filters for one line to the notification service and serves both to
 * add a filter and to drop one. CreateFiltersObject gathers the filters already held in the
 * profile for the same line name, then appends the new one unless excludeNewLine is set, so the
 * body describes the whole resulting set rather than a change. GenerateUrl picks the path from the
 * configured internal version and appends the session query string. HandleResponse requires the
 * answer to parse as a JSON array before raising the finished event.
 */
using System;
using System.Text;
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
using Com.Evletro.Common.Http;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.IO;
using Evletro.Companion.CloudMessaging.Model;
using Xamarin.Essentials;

namespace Evletro.Companion.CloudMessaging.Http
{
	public class AddFiltersToSubscriptionRequest : NotificationServicePostRequest
    {
        public CompanionNotificationProfile NotificationProfile { get; }

        public NotificationLineSubscription LineSubscription { get; }

        private bool ExcludeNewLine { get; }

		public AddFiltersToSubscriptionRequest(CompanionNotificationProfile profile, NotificationLineSubscription lineSub, bool excludeNewLine)
		{
            NotificationProfile = profile;
            LineSubscription = lineSub;
            ExcludeNewLine = excludeNewLine;
		}

        protected override HttpContent GeneratePostData()
        {
            return new StringContent(CreateFiltersObject(LineSubscription, ExcludeNewLine).ToString(), Encoding.UTF8, "application/json");
        }

        protected override string GenerateUrl()
        {
            string url = CompanionAppConfig.Instance.Companion_Notification_Profile_BaseUrl;
            // Always needs to end with /
            if (!url.EndsWith("/"))
            {
                url += "/";
            }

            // Version 2 uses the Service path, every other version MessageBus; with base "B",
            // channel "C" and profile "P", version 2 gives "B/Service/C/AddFilter/Service/P?"
            // followed by the session string.
            if (CompanionAppConfig.Instance.Companion_Notification_Profile_InternalVersion == 2)
            {
                url = url + "Service/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/AddFilter/Service/" + NotificationProfile.ProfileId;
            }
            else
            {
                url = url + "MessageBus/" + CompanionAppConfig.Instance.Companion_Notification_Profile_Channel + "/AddFilter/Service/" + NotificationProfile.ProfileId;
            }
            
            if (!url.Contains("?"))
            {
                url += "?";
            }
			url += GlobalDataManager.Instance.SessionAppIdAndCounter;

			return url;
        }

        protected override void HandleResponse()
        {
            var reader = new StreamReader(InputStream);
            var result = reader.ReadToEnd();

            EvletroLogger.i("AddFiltersToSubscriptionRequest Response:" + result);

            reader.Dispose();


			// A body that is not a JSON array makes JArray.Parse throw before RequestFinished is
			// raised.
			var responsArray = JArray.Parse(result);


			RequestFinished();
        }

        JObject CreateFiltersObject(NotificationLineSubscription lineSub, bool excludeNewLine)
        {
            JObject obj = new JObject();




            //aleady enabled filters
            JArray times = new JArray();
            foreach (var subL in NotificationProfile.SubscriptionLines)
            {
                // Existing entries are matched by LineName; with excludeNewLine the entry equal to
                // lineSub (same LineId and TimeFilter) is skipped. Example: entries for line "S1"
                // from 600 to 900 and from 1700 to 1900, removing the second, send only the 600 to
                // 900 filter.
                if ((!excludeNewLine && subL.LineName.Equals(lineSub.LineName))
                    || (excludeNewLine && subL.LineName.Equals(lineSub.LineName) && !subL.Equals(lineSub)))
                {
			        JObject timeObj = new JObject();
                    // -1 marks an unset bound: From becomes 0 and To becomes 2400 in the body,
                    // while DaysOfWeek is sent as stored, -1 included.
                    if (subL.TimeFilter.From != -1)
                    {
				        timeObj.Add("From", subL.TimeFilter.From);
                    }
                    else
                    {
                        timeObj.Add("From", 0);
                    }

                    if (subL.TimeFilter.To != -1)
                    {
                        timeObj.Add("To", subL.TimeFilter.To);
                    }
                    else
                    {
                        timeObj.Add("To", 2400);
                    }

                    timeObj.Add("DaysOfWeek", subL.TimeFilter.DaysOfWeek);

                    times.Add(timeObj);
                }
            }

            // Only in add mode is lineSub's own filter appended, with the same -1 substitution as
            // above.
            if (!excludeNewLine)
            {
                //new filter
                JObject newTimeObj = new JObject();
                if (lineSub.TimeFilter.From != -1)
                {
                    newTimeObj.Add("From", lineSub.TimeFilter.From);
                }
                else
                {
                    newTimeObj.Add("From", 0);
                }

                if (lineSub.TimeFilter.To != -1)
                {
                    newTimeObj.Add("To", lineSub.TimeFilter.To);
                }
                else
                {
                    newTimeObj.Add("To", 2400);
                }

                newTimeObj.Add("DaysOfWeek", lineSub.TimeFilter.DaysOfWeek);

                times.Add(newTimeObj);
            }






			JArray items = new JArray();
            // Items holds only lineSub's LineId, even though Times was collected by LineName.
            items.Add(lineSub.LineId);


	        obj.Add("Times", times);
            obj.Add("Items", items);

	        return obj;
        }
	}
}
