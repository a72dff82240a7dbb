/*
 * Builds the rows of a trip widget's list. Each row shows planned departure and arrival times,
 * optional delays, the duration, a strip of transport items, a notice icon, and a click fill-in
 * intent carrying the trip as JSON. OnDataSetChanged loads this widget's trips from
 * GlobalDataManager under "Widget_trips_" plus the widget id, and GetViewAt indexes that list by
 * position. The transport strip adds one nested RemoteViews per shown leg. MotTypeOrCode values
 * from 96 to 99 are handled specially, and code 97 gets its icon only when
 * TripView_ShowConnectionInfo97Icon is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Appwidget;
using Android.Content;
using Android.Widget;
using Com.Evletro.Companion.Droid;
using Com.Evletro.Companion.Util;
using Com.Evletro.Common.Droid;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Realtime;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Com.Evletro.Companion.Droid.Widget
{
    public class WidgetTripListProvider : Java.Lang.Object, RemoteViewsService.IRemoteViewsFactory
    {
        public const string TripWidgetTripsListKey = "TripWidgetTripsListKey";

        /// <summary>
        /// Storage key for a widget's trips; for example, widget 7 maps to "Widget_trips_7".
        /// </summary>
        public string KeyForTrips (int appWidgetId)
        {
            return "Widget_trips_" + appWidgetId;
        }

        Context _context;
        int _appWidgetId;
        List<Trip>_trips = new List<Trip>();

        public WidgetTripListProvider (Context context, Intent intent)
        {
            _context = context;
            // Without a widget id extra the id is 0.
            _appWidgetId = intent.GetIntExtra (AppWidgetManager.ExtraAppwidgetId, 0);
        }

        public int Count {
            get {
                return _trips.Count;
            }
        }

        public bool HasStableIds {
            get {
                return true;
            }
        }

        /// <summary>
        /// Null lets Android show its default loading view.
        /// </summary>
        public RemoteViews LoadingView {
            get {
                return null;
            }
        }

        public int ViewTypeCount {
            get {
                return 1;
            }
        }

        /// <summary>
        /// Item ids equal row positions.
        /// </summary>
        public long GetItemId (int position)
        {
            return position;
        }

        public RemoteViews GetViewAt (int position)
        {
            RemoteViews remoteViews = new RemoteViews (_context.PackageName, Resource.Layout.widget_trip_list_item);;
            // Position indexes directly into the list loaded by OnDataSetChanged.
            var trip = _trips [position];
            remoteViews.SetTextViewText (Resource.Id.trip_list_item_departuretime, DateTimeHelper.GetTimeString (trip.PlannedDepartureStamp));
            remoteViews.SetTextViewText (Resource.Id.trip_list_item_arrivaltime, DateTimeHelper.GetTimeString (trip.PlannedArrivalStamp));

            // Delays show only when the config enables them below the time and the trip is
            // possible. Departure delay comes from the first leg's origin and arrival delay from
            // the last leg's destination, each hidden when that leg is not realtime monitored.
            if (AppConfig.Instance.Trips_RealtimeDisplayConfig.ShowDelayBelowTime && !trip.TripImpossible) {                
                long realtimeDelay = 0, plannedTime;
                int minutes = 0;
                RealtimeCustomizer realtimeCustomizer = CompanionAppConfig.Instance.RealtimeCustomizer;
                if (trip.PartialTrips [0].IsRealtimeMonitored) {
                    long realtimeTime = trip.PartialTrips [0].Origin.RealTime;
                    plannedTime = trip.PartialTrips [0].Origin.PlannedTime;
                    // Realtime minus planned time; GetMinutes converts the difference, and
                    // RealtimeCustomizer maps the minutes to text and colour.
                    realtimeDelay = realtimeTime - plannedTime;
                    minutes = DateTimeHelper.GetMinutes (realtimeDelay);
                    remoteViews.SetTextColor (Resource.Id.trip_list_item_departuredelay, realtimeCustomizer.GetRealtimeColor (minutes).ToAndroid());                                   
                    remoteViews.SetTextViewText (Resource.Id.trip_list_item_departuredelay,realtimeCustomizer.GetRealtimeString (minutes));
                } else {
                    remoteViews.SetViewVisibility (Resource.Id.trip_list_item_departuredelay, Android.Views.ViewStates.Gone);
                }

                if (trip.PartialTrips [trip.PartialTrips.Count - 1].IsRealtimeMonitored) {
                    long realtimeTime = trip.PartialTrips [trip.PartialTrips.Count - 1].Destination.RealTime;
                    plannedTime = trip.PartialTrips [trip.PartialTrips.Count - 1].Destination.PlannedTime;
                    realtimeDelay = realtimeTime - plannedTime;
                    minutes = DateTimeHelper.GetMinutes (realtimeDelay);
                    remoteViews.SetTextColor (Resource.Id.trip_list_item_arrivaldelay, realtimeCustomizer.GetRealtimeColor (minutes).ToAndroid());             
                    remoteViews.SetTextViewText (Resource.Id.trip_list_item_arrivaldelay,realtimeCustomizer.GetRealtimeString (minutes));
                } else {
                    remoteViews.SetViewVisibility (Resource.Id.trip_list_item_arrivaldelay, Android.Views.ViewStates.Gone);
                }
            } else {
                remoteViews.SetViewVisibility (Resource.Id.trip_list_item_departuredelay, Android.Views.ViewStates.Gone);
                remoteViews.SetViewVisibility (Resource.Id.trip_list_item_arrivaldelay, Android.Views.ViewStates.Gone);
            }

            // Impossible trips show the planned duration; all others use the realtime stamps.
            if (trip.TripImpossible) {           
                remoteViews.SetTextViewText (Resource.Id.trip_list_duration_view, DateTimeHelper.GetDurationStringFromDepartureToArrival (trip.PlannedDepartureStamp, trip.PlannedArrivalStamp));
            } else { 
                remoteViews.SetTextViewText (Resource.Id.trip_list_duration_view, DateTimeHelper.GetDurationStringFromDepartureToArrival (trip.RealtimeDepartureStamp, trip.RealtimeArrivalStamp));
            }

            /* Setup mots */
            PartialTrip partialTrip = null;
            // Clears the strip before adding legs, so a row never keeps items from an earlier
            // build.
            remoteViews.RemoveAllViews(Resource.Id.trip_list_item_mots_layout);
            for (int partialtripIndex = 0; partialtripIndex < trip.PartialTripCount; partialtripIndex++) {
                partialTrip = trip.PartialTrips [partialtripIndex];
                // Artificial interchanges get no item, and a leg right after a code 97 leg is
                // skipped when the 97 icon is turned off.
                if (partialTrip.IsArtificialInterchange == true) { // do not show interchanges
                    continue;
                } else if (partialtripIndex > 0 && trip.PartialTrips [partialtripIndex - 1].Line.MotTypeOrCode == 97 && AppConfig.Instance.TripView_ShowConnectionInfo97Icon == false) { // do not show connections when not wanted
                    continue;
                } else {
                    // Upper bound for the special codes: first and last legs use 98, others 99, so
                    // code 99 passes the "> denominatorSpecialMot" test only in the first or last
                    // leg. For example, a middle leg with 99 is neither below 96 nor above 99, so
                    // it gets no icon.
                    int denominatorSpecialMot = 99;
                    if (partialtripIndex == 0 || partialtripIndex == trip.PartialTripCount - 1) {
                        // meaning this is not INTERMEDIATE, rather DEPARTURE or ARRIVAL mot
                        denominatorSpecialMot = 98;
                    }
                    bool showSeperator = false;     
                    RemoteViews remoteMotView = new RemoteViews (_context.PackageName, Resource.Layout.widget_trip_list_item_mot_item);
                    /* Mot image */
                    if (partialTrip.Line.MotTypeOrCode < 96 || partialTrip.Line.MotTypeOrCode > denominatorSpecialMot) { // uncheck, if generic transfer (96...99) is no mot
                        // The icon is looked up by name, for example code 2 uses "mot_2"; only
                        // this branch sets showSeperator, so only legs with a regular icon can get
                        // the ">" separator.
                        remoteMotView.SetImageViewResource (Resource.Id.trip_list_mot_item_mot_icon, _context.Resources.GetIdentifier ("mot_" + partialTrip.Line.MotTypeOrCode.ToString (), "drawable", _context.PackageName));
                        showSeperator = true;
                    } else if (partialTrip.Line.MotTypeOrCode == 97 && AppConfig.Instance.TripView_ShowConnectionInfo97Icon == true) {
                        remoteMotView.SetImageViewResource(Resource.Id.trip_list_mot_item_mot_icon, _context.Resources.GetIdentifier ("mot_97", "drawable", _context.PackageName));
                        // The code 97 icon gets a left padding of 22 on the item's main layout.
                        remoteMotView.SetViewPadding(Resource.Id.trip_list_item_main_linear, 22, 0, 0, 0);
                    } else { // Transfers (96...99) or connection to airport (97), hide images and names
                        remoteMotView.SetViewVisibility (Resource.Id.trip_list_item_main_linear, Android.Views.ViewStates.Gone);
                    }
                    /* Mot name */
                    if (partialTrip.Line.MotTypeOrCode < 96) {
                        var motDescription = "";
                        if (partialTrip.Line.Number != null) {
                            // The line number is cut to TripView_MaxMotDescriptionLength: with a
                            // limit of 4, "S123X" becomes "S123" while "S12" stays whole. An empty
                            // result hides the name but keeps its space (Invisible), whereas codes
                            // 96 and above remove it entirely (Gone).
                            motDescription = partialTrip.Line.Number.Length < AppConfig.Instance.TripView_MaxMotDescriptionLength ? partialTrip.Line.Number : partialTrip.Line.Number.Substring (0, AppConfig.Instance.TripView_MaxMotDescriptionLength);
                        }
                        if (!string.IsNullOrEmpty (motDescription)) {
                            remoteMotView.SetTextViewText (Resource.Id.trip_list_mot_item_mot_name, motDescription);
                        } else {
                            remoteMotView.SetViewVisibility (Resource.Id.trip_list_mot_item_mot_name, Android.Views.ViewStates.Invisible);
                        }
                    } else {
                        remoteMotView.SetViewVisibility (Resource.Id.trip_list_mot_item_mot_name, Android.Views.ViewStates.Gone);
                    }
                    /* Platform */
                    if (string.IsNullOrEmpty (partialTrip.Origin.PlatformStringShort) || partialTrip.Line.MotTypeOrCode >= 96) {
                        // Platform text stays empty for codes 96 and above and when the origin has
                        // no short platform.
                        remoteMotView.SetTextViewText(Resource.Id.trip_list_mot_item_platform, string.Empty);
                    } else {
                        remoteMotView.SetTextViewText(Resource.Id.trip_list_mot_item_platform, partialTrip.Origin.PlatformStringShort);
                    }
                    // add newly created layout
                    remoteViews.AddView (Resource.Id.trip_list_item_mots_layout, remoteMotView);
                    /* Arrow image */
                    if (showSeperator && AppConfig.Instance.TripView_ShowMotSeperator && (trip.PartialTripCount - 1) > partialtripIndex && trip.PartialTrips [partialtripIndex + 1].Line.MotTypeOrCode != 97 /* not airport connection */) {
                        /* Show separator when: not the last partial trip AND not ANYWHERE (AN), which must be the last PartialTrip or the penultimate if last is airport connection */
                        if (partialtripIndex != trip.PartialTripCount - 2 || !trip.PartialTrips.Last ().IsArtificialInterchange) {
                            // A visible ">" needs a leg with a regular icon, the separator config
                            // on, a following leg that is not code 97, and no final artificial
                            // interchange right after this leg. The continue then skips the
                            // placeholder logic below.
                            remoteMotView.SetViewVisibility (Resource.Id.trip_list_mot_item_separator, Android.Views.ViewStates.Visible);
                            remoteMotView.SetTextViewText (Resource.Id.trip_list_mot_item_separator, ">");
                            continue;
                        }
                    }
                    // Otherwise the separator becomes an invisible empty slot, either for a shown
                    // code 97 leg or when a following leg exists that is not code 97, keeping
                    // spacing aligned. For other legs the layout's own separator state is left as
                    // is.
                    if (partialTrip.Line.MotTypeOrCode == 97 && AppConfig.Instance.TripView_ShowConnectionInfo97Icon == true) {
                        remoteMotView.SetViewVisibility (Resource.Id.trip_list_mot_item_separator, Android.Views.ViewStates.Invisible);
                        remoteMotView.SetTextViewText (Resource.Id.trip_list_mot_item_separator, "");
                    /* Keep the separator's space if it is NOT the last entry in the list and not followed by the connection leg */
                    } else if ((trip.PartialTripCount - 1) > partialtripIndex && trip.PartialTrips[partialtripIndex + 1].Line.MotTypeOrCode != 97 /* not airport connection */) {
                        remoteMotView.SetViewVisibility (Resource.Id.trip_list_mot_item_separator, Android.Views.ViewStates.Invisible);
                        remoteMotView.SetTextViewText (Resource.Id.trip_list_mot_item_separator, "");
                    }
                }
            } //end for loop

            /* Set notify icon */
            if (trip.TripImpossible) {
                // Impossible trips always make the notice icon visible; the drawable is set only
                // if a "notify" icon exists.
                remoteViews.SetViewVisibility (Resource.Id.trip_list_item_notify_icon, Android.Views.ViewStates.Visible);
                if (ImageHelper.IconExists ("notify")) {
                    remoteViews.SetImageViewResource (Resource.Id.trip_list_item_notify_icon, _context.Resources.GetIdentifier ("notify", "drawable", _context.PackageName));
                }
            } else if (trip == null || (!trip.HasReports() && !trip.HasNotes() && !trip.IsExplanatoryTrip)) {
                // No reports, no notes and not explanatory hides the icon. Otherwise it is shown
                // only when a note indicator icon path exists and "notify" is available, else the
                // layout default stays.
                remoteViews.SetViewVisibility (Resource.Id.trip_list_item_notify_icon, Android.Views.ViewStates.Gone);
            } else if (!string.IsNullOrEmpty (Note.GetNoteIndicatorIconPath (trip.AllNotes)) && ImageHelper.IconExists ("notify")) {
                remoteViews.SetViewVisibility (Resource.Id.trip_list_item_notify_icon, Android.Views.ViewStates.Visible);
                remoteViews.SetImageViewResource (Resource.Id.trip_list_item_notify_icon, _context.Resources.GetIdentifier ("notify", "drawable", _context.PackageName));
            }

            Intent fillInIntent = new Intent ();
            // Android merges these extras into the list's click pending intent template when the
            // row's main layout is tapped.
            fillInIntent.PutExtra ("trip", trip.ToJSON ().ToString ());
            fillInIntent.PutExtra ("tripindex", position);
            remoteViews.SetOnClickFillInIntent (Resource.Id.trip_list_item_main_linear, fillInIntent);

            return remoteViews;
        }

        public void OnCreate ()
        {
        }

        public void OnDataSetChanged ()
        {
            // Before reloading, removes the "TripWidgetTrip_" global values for each index of the
            // current list; for example, three cached trips clear TripWidgetTrip_0 to
            // TripWidgetTrip_2.
            if (_trips != null) {
                for (int i = 0; i < _trips.Count; i++) {
                    GlobalDataManager.Instance.RemoveGlobalValue ("TripWidgetTrip_" + i.ToString());
                }
            }
            // Then loads this widget's trips, or an empty list when none are stored.
            if (GlobalDataManager.Instance.HasGlobalValue(KeyForTrips(_appWidgetId))) {
                _trips = (List<Trip>)GlobalDataManager.Instance.GetGlobalValue (KeyForTrips(_appWidgetId));
            } else {
                _trips = new List<Trip>();
            }
        }

        public void OnDestroy ()
        {
        }
    }
}
