/*
 * Supplies the rows of a departure widget's list, with Android asking this factory for the row
 * count and for one RemoteViews per position. The departures come from GlobalDataManager under
 * DepartureWidgetDeparturesListKey plus the widget id. They are reloaded only in OnDataSetChanged,
 * and GetViewAt builds rows from that cached list.
 */
using System;
using System.Collections.Generic;
using Android.Appwidget;
using Android.Content;
using Android.Widget;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Realtime;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Droid;
using Com.Evletro.Companion.Util;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Companion.Droid.Widget
{
    public class WidgetDepartureListProvider : Java.Lang.Object, RemoteViewsService.IRemoteViewsFactory
    {
        Context _context;
        int _appWidgetId;
        /// <summary>
        /// Each departure widget's list is kept under this key followed by its widget id.
        /// </summary>
        public const string DepartureWidgetDeparturesListKey = "DepartureWidgetDeparturesListKey";

        List<Departure> _departures = new List<Departure>();

        public WidgetDepartureListProvider (Context context, Intent intent)
        {
            _context = context;
            // Falls back to 0 when the intent has no widget id, so the lookup key then ends in 0.
            _appWidgetId = intent.GetIntExtra (AppWidgetManager.ExtraAppwidgetId, 0);
        }

        public int Count {
            get {
                return _departures.Count;
            }
        }

        public bool HasStableIds {
            get {
                return true;
            }
        }

        public RemoteViews LoadingView {
            get {
                // Null lets Android show its default loading view.
                return null;
            }
        }

        public int ViewTypeCount {
            get {
                return 1;
            }
        }

        /// <summary>
        /// Item ids equal row positions, so a row's id follows its place in the list.
        /// </summary>
        public long GetItemId (int position)
        {
            return position;
        }

        public RemoteViews GetViewAt (int position)
        {
            // Each call builds a fresh view from the list item layout; a negative position returns
            // it unfilled.
            RemoteViews remoteViews = new RemoteViews (_context.PackageName, Resource.Layout.widget_departure_list_item);

            if (position < 0) {
                return remoteViews;
            }
            // Delay text is cleared first so that rows which set no delay show none.
            remoteViews.SetTextViewText(Resource.Id.departure_list_item_departure_delay_time, string.Empty);
            var departure = _departures [position];

            // Cases: not monitored gives the planned time only; cancelled gives the planned time
            // plus a fixed label in the RealtimeDelayColor resource; Realtime display type gives
            // the realtime time only; otherwise the planned time is shown with the delay as text
            // and colour from RealtimeCustomizer.
            if (!departure.IsRealtimeMonitored) {
                remoteViews.SetTextViewText (Resource.Id.departure_list_item_departure_time, DateTimeHelper.GetTimeString (departure.PlannedDepartureTime, true));
            } else if (departure.IsCanceled) {
                remoteViews.SetTextViewText (Resource.Id.departure_list_item_departure_time, DateTimeHelper.GetTimeString (departure.PlannedDepartureTime, true));
                remoteViews.SetTextViewText (Resource.Id.departure_list_item_departure_delay_time, "Ausf.");
				Color delayColor = (Color)Application.Current.Resources["RealtimeDelayColor"];
                remoteViews.SetTextColor(Resource.Id.departure_list_item_departure_delay_time, delayColor.ToAndroid());
            } else if (AppConfig.Instance.Trips_RealtimeDisplayConfig.TimeDisplayType.Equals (TimeDisplayType.Realtime)) {
                remoteViews.SetTextViewText (Resource.Id.departure_list_item_departure_time, DateTimeHelper.GetTimeString (departure.RealtimeDepartureTime, true));
            } else {
                remoteViews.SetTextViewText (Resource.Id.departure_list_item_departure_time, DateTimeHelper.GetTimeString (departure.PlannedDepartureTime, true));

                // Delay is realtime minus planned; for example, 10:00 planned and 10:03 realtime
                // hands a three-minute difference to GetMinutes.
                int minutes = DateTimeHelper.GetMinutes (departure.RealtimeDepartureTime - (departure.PlannedDepartureTime));
                RealtimeCustomizer realtimeCustomizer = Com.Evletro.Companion.Util.CompanionAppConfig.Instance.RealtimeCustomizer;
                string realtimeText = realtimeCustomizer.GetRealtimeString (minutes);
                if (departure.IsRealtimeMonitored) {
                    Color color = realtimeCustomizer.GetRealtimeColor(minutes);
                    remoteViews.SetTextViewText (Resource.Id.departure_list_item_departure_delay_time, realtimeText);
                    remoteViews.SetTextColor (Resource.Id.departure_list_item_departure_delay_time, color.ToAndroid());
                }
            }   

            // The icon drawable is found by name: MotTypeOrCode 5 uses "mot_5", and GetIdentifier
            // returns 0 when no such drawable exists.
            remoteViews.SetImageViewResource (Resource.Id.departure_list_item_departure_line_icon, _context.Resources.GetIdentifier ("mot_" + departure.Line.MotTypeOrCode.ToString (), "drawable", _context.PackageName));
            remoteViews.SetTextViewText (Resource.Id.departure_list_item_departure_line_text, departure.Line.Number);
            remoteViews.SetTextViewText (Resource.Id.departure_list_item_direction_text, departure.TowardsText);

            return remoteViews;
        }

        public void OnCreate ()
        {
        }

        public void OnDataSetChanged ()
        {
            // Replaces the cached list with this widget's stored list, or with an empty one when
            // nothing is stored, which makes Count 0.
            if (GlobalDataManager.Instance.HasGlobalValue (DepartureWidgetDeparturesListKey + _appWidgetId)) {
                _departures = (List<Departure>)GlobalDataManager.Instance.GetGlobalValue (DepartureWidgetDeparturesListKey + _appWidgetId);
            } else {
                _departures = new List<Departure>();
            }
        }

        public void OnDestroy ()
        {
        }
    }
}
