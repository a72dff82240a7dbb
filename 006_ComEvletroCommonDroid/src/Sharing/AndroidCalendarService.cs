/*
 * Opens the device's calendar editor pre-filled with an event's title, description, start time and
 * end time; the user still saves the event.
 */
using System;
using Android.Content;
using Android.Provider;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Sharing;
using Xamarin.Forms;

namespace Com.Evletro.Common.Droid.Sharing
{
    public class AndroidCalendarService : ICalendarService
    {
        public void AddToCalendar(string subject, string detailText, DateTime startTime, TimeSpan duration, string url)
        {
            long timestamp = startTime.GetUnixTimeStamp();

            Intent intent = new Intent(Intent.ActionEdit);
            intent.SetType("vnd.android.cursor.item/event");
            intent.PutExtra("title", subject);
            intent.PutExtra("description", detailText);
            intent.PutExtra("beginTime", timestamp);
            // The end time is the start plus the duration: a 10:00 start with 90 minutes gives
            // 11:30.
            intent.PutExtra("endTime", startTime.AddMilliseconds(duration.TotalMilliseconds).GetUnixTimeStamp()); 
            Context context = Forms.Context as Android.App.Activity;
            context.StartActivity(intent);   
        }
    }
}
