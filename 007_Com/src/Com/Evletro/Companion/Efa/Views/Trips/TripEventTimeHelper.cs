/*
 * Builds the time parts of a trip-detail view for one trip event: the time label, a delay label,
 * hint grids for planned time, on-time and realtime status, and the predicates that decide which
 * of them to show. All times come from the event's Time (realtime) and PlannedTime fields,
 * millisecond longs where -1 means unknown, or from its predecessor's when UseTimeOfPrecedessor
 * says so. The DateTime and timestamp getters are what every label and predicate reads, and the
 * text, colours and layout are further shaped by flags in AppConfig's Trips_RealtimeDisplayConfig.
 * CreateInstance instantiates whatever type TEMPLATE_TYPE holds, and most public members are
 * virtual.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using static Com.Evletro.Common.Efa.Basic.Odv;
using Com.Evletro.Common.Efa.Realtime;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Util;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    /// <summary>
    /// State is fixed at construction, but each call recomputes from the event and the app config,
    /// so results follow later changes to either.
    /// </summary>
    public class TripEventTimeHelper
    {
        /// <summary>
        /// The event whose times are shown; its Predecessor and Location.AdditionalStopInfo are
        /// also read by several methods.
        /// </summary>
        protected TripEvent _tripEvent;
        /// <summary>
        /// Role of the event in the layout; it decides whether times come from the predecessor and
        /// turns off realtime display for EndWalkAndReachedDestination.
        /// </summary>
        public TripEventVisualizer.TripEventType _tripEventType;

        /// <summary>
        /// Type built by CreateInstance; assigning a subclass changes every helper created
        /// afterwards. It needs a public constructor taking (TripEvent, TripEventType), or
        /// Activator.CreateInstance throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripEventTimeHelper);
        public static TripEventTimeHelper CreateInstance(TripEvent tripEvent, TripEventVisualizer.TripEventType tripEventType)
        {
            // The cast succeeds only when TEMPLATE_TYPE is this class or a subclass of it.
            return (TripEventTimeHelper)Activator.CreateInstance(TEMPLATE_TYPE, tripEvent, tripEventType);
        }

        public TripEventTimeHelper(TripEvent tripEvent, TripEventVisualizer.TripEventType tripEventType)
        {
            _tripEvent = tripEvent;
            _tripEventType = tripEventType;
        }

        //returns true if the trip event is monitored in realtime, e.g. when the bus is delayed
        public virtual bool IsRealtimeMonitored()
        {
            // Events that show their predecessor's time also report the predecessor's monitoring
            // state, which keeps this flag in step with the timestamps.
            if (UseTimeOfPrecedessor())
            {
                return _tripEvent.Predecessor.IsRealtimeMonitored;
            }
            return _tripEvent.IsRealtimeMonitored;
        }

        // return true if the time is known
        public virtual bool ShowTime()
        {
            // GetDateTime already falls back between planned and realtime, so tick zero here means
            // neither time was available.
            if (!GetDateTime().Equals(new DateTime(0)))
            {
                return true;
            }
            return false;
        }

        // return true if the extra realtime should be shown below the time
        public virtual bool ShowRealtimeBelowPlannedTime()
        {
            // The destination row never gets a second realtime line, even when the config asks for
            // one.
            if (_tripEventType.Equals(TripEventVisualizer.TripEventType.EndWalkAndReachedDestination))
            {
                return false;
            }
            // A realtime timestamp of -1 means none was delivered; when the predecessor's value is
            // used, its -1 is not replaced by the event's own time.
            if (
                AppConfig.Instance.Trips_RealtimeDisplayConfig.ShowDelayBelowTime
                &&
                GetRealtimeTimestamp() != -1
            )
            {
                return true;
            }
            return false;
        }

        // return the label for the event time or realtime
        public virtual Label GetTimeLabel()
        {
            // Visible text follows GetDateTime, which may be planned or realtime depending on
            // config and event kind; its digits are localised by TranslateNumbers.
            String time = GetDateTime().ToString("HH:mm");
            time = I18n.TranslateNumbers(time);
            String timeText = time;

            // When monitored, the screen-reader text switches to the raw realtime value. It can
            // then differ from the visible text, for instance when the config shows planned times,
            // and it is not passed through TranslateNumbers.
            if (IsRealtimeMonitored())
            {
                timeText = GetRealtimeDateTime().ToString("HH:mm");
            }

            Label timeLabel = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                HorizontalOptions = LayoutOptions.Center,
                
                TextColor = (Xamarin.Forms.Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                Text = time
            };

            timeLabel
                .SetAutomationProperties("ContentView.TimeView.Label.Time");

            // Colouring needs the config flag and a monitored, non-destination event. The
            // millisecond difference, for example 300000 for five minutes late, goes through
            // DateTimeHelper.GetMinutes to the customizer, which picks the colour.
            if (AppConfig.Instance.Trips_RealtimeDisplayConfig.UseColoredTimeLabel)
            {
                if(IsRealtimeMonitored() && !_tripEventType.Equals(TripEventVisualizer.TripEventType.EndWalkAndReachedDestination))
                {
                    long realtimeTimestamp = GetRealtimeTimestamp();
                    long plannedTimestamp = GetPlannedTimestamp();
                    int delayMinutes = DateTimeHelper.GetMinutes(realtimeTimestamp - plannedTimestamp);
                    RealtimeCustomizer customizer = CompanionAppConfig.Instance.RealtimeCustomizer;
                    timeLabel.TextColor = customizer.GetRealtimeColor(delayMinutes);
                }
            }

            // Done after text and colour are final, so the label is exposed to accessibility with
            // timeText as its description.
            timeLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            timeLabel.SetAutomationProperties("ContentView.TimeView.Label.Time", timeText);

            return timeLabel;
        }

        /// <summary>
        /// With no realtime the value is tick zero, so this returns 00:00 in localised digits.
        /// </summary>
        public virtual String GetRealtimeAsString()
        {
            return I18n.TranslateNumbers(GetRealtimeDateTime().ToString("HH:mm"));
        }

        // return the label for the event realtime
        public virtual Label GetRealtimeTimeLabel()
        {
            // Either value may be -1 when unknown; their difference is passed on as it is.
            long realtimeTimestamp = GetRealtimeTimestamp();
            long plannedTimestamp = GetPlannedTimestamp();

            string realTimeStatus = GetRealTimeStatus();
            RealtimeCustomizer customizer = CompanionAppConfig.Instance.RealtimeCustomizer;

            // A delay label is built only when no realtime status exists. Any status value,
            // RealtimeStatus_Unknown included, yields an empty Label.
            if (string.IsNullOrEmpty(realTimeStatus))
            {
                int delayMinutes = DateTimeHelper.GetMinutes(realtimeTimestamp - plannedTimestamp);
                return customizer.GetRealtimeLabel(delayMinutes);
            }
            else
            {
                return new Label();
            }
        }

        // return grid showing hint for planned time to signal realtime
        public virtual View GetPlannedTimeHint()
        {
            Grid grid = new Grid
            {
                Padding = new Thickness(0d, 10d, 0d, 0d)
            };
            grid.SetAutomationProperties("ContentView.View.PlannedTimeHint");

            Image image = new Image()
            {
                WidthRequest = 20d,
                Source = ImageHelper.GetImageSource("notify", true)
            };
            image.SetAutomationProperties("ContentView.View.RealtimeHint.Image.PlannedTimeNotify");

            // Text is the localised prefix plus the planned HH:mm; through GetPlannedDateTime this
            // may be the predecessor's planned time.
            Label label = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = (Xamarin.Forms.Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                Text = I18n.Get("TripDetail_PlannedTimeHint", null) + " " + GetPlannedDateTime().ToString("HH:mm"),
                Margin = EvletroThickness.Thickness(5, 0, 0, 0)
            };
            label.SetAutomationProperties("ContentView.View.PlannedTimeHint.Label.PlannedTimeNotify");

            // With coloured time labels on, the hint text takes the delay colour in place of the
            // secondary text colour set above.
            if (AppConfig.Instance.Trips_RealtimeDisplayConfig.UseColoredTimeLabel)
            {
                long realtimeTimestamp = GetRealtimeTimestamp();
                long plannedTimestamp = GetPlannedTimestamp();
                int delayMinutes = DateTimeHelper.GetMinutes(realtimeTimestamp - plannedTimestamp);
                RealtimeCustomizer customizer = CompanionAppConfig.Instance.RealtimeCustomizer;
                label.TextColor = customizer.GetRealtimeColor(delayMinutes);
            }

            // With the icon flag off, only the label is placed, in a single star-width column;
            // with it on, the icon takes an auto-width column to its left.
            if (AppConfig.Instance.Trips_RealtimeDisplayConfig.ShowPlannedTimeHintIcon)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(image, 0, 0);
                grid.Children.Add(label, 1, 0);
            }
            else
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(label, 0, 0);
            }

            // Exposes the grid as one accessible element whose description repeats the label text.
            grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            grid.SetAutomationProperties("TripEventVisualizer.Wrapper.TimeGrid", I18n.Get("TripDetail_PlannedTimeHint", null) + " " + GetPlannedDateTime().ToString("HH:mm"));

            return grid;
        }

        // return true if realtime supports PlannedTimeHint and PlannedTimeHint is activated
        public virtual bool ShowPlannedTimeHint()
        {
            // Reads the event's own Time and PlannedTime, not the predecessor-resolved values the
            // getters use.
            long time = _tripEvent.Time;
            RealtimeStatus? realtimeStatus = _tripEvent.Location.AdditionalStopInfo.RealtimeStatus;

            // Shown only when realtime differs from plan and no specific stop status is known. For
            // example, planned 10:00 and realtime 10:05 on a monitored event with a null status
            // qualify, while equal times go to ShowOnTimeHint.
            if (
                AppConfig.Instance.Trips_RealtimeDisplayConfig.ShowPlannedTimeHint
                &&
                time != -1
                && _tripEvent.IsRealtimeMonitored
                && _tripEvent.PlannedTime != time 
                && ( ( realtimeStatus == null) || (realtimeStatus == RealtimeStatus.RealtimeStatus_Unknown) )
            )
            {
                return true;
            }

            return false;
        }

        // return grid showing hint for on time 
        public virtual View GetOnTimeHint()
        {
            Grid grid = new Grid
            {
                Padding = new Thickness(0d, 10d, 0d, 0d)
            };
            grid.SetAutomationProperties("ContentView.View.PlannedTimeHint");

            Image image = new Image()
            {
                WidthRequest = 20d,
            };

            // Uses a dedicated on-time icon when ImageHelper reports one, otherwise the generic
            // notify icon.
            if(ImageHelper.IconExists("realtime_ontime")) {
                image.Source = ImageHelper.GetImageSource("realtime_ontime", true);
            } 
            else
            {
                image.Source = ImageHelper.GetImageSource("notify", true);
            }

            image.SetAutomationProperties("ContentView.View.RealtimeHint.Image.PlannedTimeNotify");

            Label label = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Text = I18n.Get("TripDetail_OnTimeHint"),
                Margin = EvletroThickness.Thickness(5, 0, 0, 0)
            };

            // Hint colour is the configured on-time colour when coloured hint labels are on, else
            // the secondary text colour.
            if (AppConfig.Instance.Trips_RealtimeDisplayConfig.UseColoredHintLabel)
            {
                label.TextColor = AppConfig.Instance.Trips_RealtimeDisplayConfig.DelayColorOnTime;
            }
            else
            {
                label.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["TripDetailSecondaryTextColor"];
            }

            label.SetAutomationProperties("ContentView.View.PlannedTimeHint.Label.PlannedTimeNotify");

            // When coloured time labels are also on, this overwrites the colour chosen just above
            // with the customizer's colour for the computed delay.
            if (AppConfig.Instance.Trips_RealtimeDisplayConfig.UseColoredTimeLabel)
            {
                long realtimeTimestamp = GetRealtimeTimestamp();
                long plannedTimestamp = GetPlannedTimestamp();
                int delayMinutes = DateTimeHelper.GetMinutes(realtimeTimestamp - plannedTimestamp);
                RealtimeCustomizer customizer = CompanionAppConfig.Instance.RealtimeCustomizer;
                label.TextColor = customizer.GetRealtimeColor(delayMinutes);
            }

            if (AppConfig.Instance.Trips_RealtimeDisplayConfig.ShowPlannedTimeHintIcon)
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(image, 0, 0);
                grid.Children.Add(label, 1, 0);
            }
            else
            {
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.Children.Add(label, 0, 0);
            }

            grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            grid.SetAutomationProperties("TripEventVisualizer.Wrapper.TimeGrid", I18n.Get("TripDetail_OnTimeHint"));

            return grid;
        }

        // return true if realtime supports OnTime and OnTimeHint is activated
        public virtual bool ShowOnTimeHint()
        {
            RealtimeStatus? realtimeStatus = _tripEvent.Location.AdditionalStopInfo.RealtimeStatus;

            // Excludes ShowPlannedTimeHint, which needs PlannedTime != Time, and
            // ShowRealTimeStatusHint, which needs a known status. Time must be positive, so a
            // missing (-1) or zero realtime never counts as on time.
            if (
                AppConfig.Instance.Trips_RealtimeDisplayConfig.ShowOnTimeHint
                && _tripEvent.IsRealtimeMonitored
                && _tripEvent.PlannedTime != -1
                && _tripEvent.Time > 0
                && _tripEvent.PlannedTime == _tripEvent.Time
                && ( ( realtimeStatus == null) || (realtimeStatus == RealtimeStatus.RealtimeStatus_Unknown) )
            )
            {
                return true;
            }

            return false;
        }

        // return true if a known realtime status is reported for the stop
        public virtual bool ShowRealTimeStatusHint()
        {
            RealtimeStatus? realtimeStatus = _tripEvent.Location.AdditionalStopInfo.RealtimeStatus;
            // Null and RealtimeStatus_Unknown both mean no status hint; every other value
            // qualifies.
            if (
                realtimeStatus != null 
                && realtimeStatus != RealtimeStatus.RealtimeStatus_Unknown
            )
            {
                return true;
            }

            return false;
        }

        // return grid showing hint for the realtime status
        public virtual View GetRealTimeStatusHint()
        {
            string a11yLabel = "";
            Grid grid = new Grid
            {
                Padding = new Thickness(0d, 10d, 0d, 0d)
            };
            grid.SetAutomationProperties("ContentView.View.RealTimeStatusHint");

            // Falls back to the notify icon when no notify_high image source is returned.
            ImageSource imageSource =
                ImageHelper.GetImageSource("notify_high", true);
            if (imageSource == null)
            {
                imageSource = ImageHelper.GetImageSource("notify", true);
            }

            Image image = new Image()
            {
                WidthRequest = 20d,
                Source = imageSource
            };
            image.SetAutomationProperties("ContentView.View.RealTimeStatusHint.Image.RealTimeStatusNotify");

            // The text is the cancellation string for every status ShowRealTimeStatusHint accepts;
            // the status value itself is not read here.
            Label label = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Text = I18n.Get("TripDetail_Cancellation"),
                Margin = EvletroThickness.Thickness(5, 0, 0, 0)
            };

            a11yLabel += I18n.Get("TripDetail_Cancellation");

            // Coloured hint labels use the configured delayed colour.
            if (AppConfig.Instance.Trips_RealtimeDisplayConfig.UseColoredHintLabel)
            {
                label.TextColor = AppConfig.Instance.Trips_RealtimeDisplayConfig.DelayColorDelayed;
            }
            else
            {
                label.TextColor = (Xamarin.Forms.Color)Application.Current.Resources["TripDetailSecondaryTextColor"];
            }

            label.SetAutomationProperties("ContentView.View.RealTimeStatusHint.Label.RealTimeStatusNotify");

            // Unlike the other hints, this one always has the icon column, whatever
            // ShowPlannedTimeHintIcon says.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.Children.Add(image, 0, 0);
            grid.Children.Add(label, 1, 0);
            

            grid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            grid.SetAutomationProperties("TripEventVisualizer.Wrapper.RealTime", a11yLabel);

            return grid;
        }
        /// <summary>
        /// Realtime is preferred when the config asks for realtime, for a CHECKIN right after a
        /// WALK, for a bike or car event when LastPTHasRealtime holds, and for an IT event after a
        /// border stop; otherwise planned is preferred. Each branch falls back to the other time
        /// when the preferred one is tick zero, so zero comes back only if both are missing.
        /// </summary>
        public virtual DateTime GetDateTime()
        {
            if (
                AppConfig.Instance.Trips_RealtimeDisplayConfig.TimeDisplayType.Equals(TimeDisplayType.Realtime)
                || (
                    _tripEvent.CurrentAction.Equals(TripEvent.Action.CHECKIN) && _tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.WALK)
                    || (_tripEvent.IsBikeOrCar() && LastPTHasRealtime(_tripEvent))
                )
            )
            {
                DateTime realtimeDateTime = GetRealtimeDateTime();

                if (realtimeDateTime.Ticks == 0)
                {
                    return GetPlannedDateTime();
                }
                else
                {
                    return realtimeDateTime;
                }
            }

            // Same realtime-first order as above, for an IT event whose predecessor is a border
            // stop.
            if (_tripEvent.IsITEvent && _tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.BORDERSTOP))
            {
                DateTime realtimeDateTime = GetRealtimeDateTime();
                if (realtimeDateTime.Ticks == 0)
                {
                    return GetPlannedDateTime();
                }
                else
                {
                    return realtimeDateTime;
                }
            }

            DateTime plannedDateTime = GetPlannedDateTime();
            if (plannedDateTime.Ticks == 0)
            {
                return GetRealtimeDateTime();
            }
            else
            {
                return plannedDateTime;
            }
        }

        /// <summary>
        /// Starting from the given event, skips IT events backwards through Predecessor and returns
        /// the IsRealtimeMonitored flag of the first event that is not IT; a null link gives false.
        /// GetDateTime passes the current event, so an event that is not IT answers with its own
        /// flag.
        /// </summary>
        private Boolean LastPTHasRealtime(TripEvent tripEvent)
        {
            if (tripEvent == null) return false;
            if (tripEvent.IsITEvent) return LastPTHasRealtime(tripEvent.Predecessor);
            return tripEvent.IsRealtimeMonitored;
        }

        // returns the realtime DateTime
        // Attn: DateTime if there is no realtime is 0, not the planned time
        public virtual DateTime GetRealtimeDateTime()
        {
            // Tick zero stands for no realtime. The predecessor's Time is used only when
            // UseTimeOfPrecedessor is true and that Time is known; otherwise the event's own Time
            // applies. Multiplying by 10000 turns milliseconds into 100-ns ticks counted from
            // 0001-01-01, e.g. 1000 ms becomes 10,000,000 ticks, one second.
            DateTime dateTime = new DateTime(0);

            if (UseTimeOfPrecedessor() && _tripEvent.Predecessor.Time != -1)
            {
                // use tick-constructor with GMT-offset 0
                dateTime = new DateTime(_tripEvent.Predecessor.Time * 10000);
            }
            else if (_tripEvent.Time != -1)
            {
                dateTime = new DateTime(_tripEvent.Time * 10000);
            }

            return dateTime;
        }

        public virtual DateTime GetPlannedDateTime()
        {
            // Same selection as GetRealtimeDateTime, applied to PlannedTime.
            DateTime dateTime = new DateTime(0);

            if (UseTimeOfPrecedessor() && _tripEvent.Predecessor.PlannedTime != -1)
            {
                // use tick-constructor with GMT-offset 0
                dateTime = new DateTime(_tripEvent.Predecessor.PlannedTime * 10000);
            }
            else if (_tripEvent.PlannedTime != -1)
            {
                dateTime = new DateTime(_tripEvent.PlannedTime * 10000);
            }

            return dateTime;
        }

        // returns the planned effective time as timestamp
        public long GetPlannedTimestamp()
        {
            // Unlike GetPlannedDateTime there is no fallback: with UseTimeOfPrecedessor true, a
            // predecessor PlannedTime of -1 is returned as -1 even if the event has its own
            // planned time.
            long plannedTimestamp;

            if (UseTimeOfPrecedessor())
            {
                plannedTimestamp = _tripEvent.Predecessor.PlannedTime;
            }
            else
            {
                plannedTimestamp = _tripEvent.PlannedTime;
            }

            return plannedTimestamp;
        }

        // returns the realtime status as string
        protected string GetRealTimeStatus()
        {
            // A missing AdditionalStopInfo or an empty status gives null; otherwise the result is
            // the enum member's name, which is never empty.
            AdditionalStopInformation stopInformation = _tripEvent.Location.AdditionalStopInfo;
            if (stopInformation == null || !stopInformation.RealtimeStatus.HasValue)
            {
                return null;
            }
            return _tripEvent.Location.AdditionalStopInfo.RealtimeStatus.Value.ToString();
        }

        // returns the effective realtime timestamp as timestamp
        public long GetRealtimeTimestamp()
        {
            long realtimeTimestamp;

            // No fallback here either: a predecessor Time of -1 is returned even when the event's
            // own Time is known.
            if (UseTimeOfPrecedessor())
            {
                realtimeTimestamp = _tripEvent.Predecessor.Time;
            }
            else
            {
                realtimeTimestamp = _tripEvent.Time;
            }

            return realtimeTimestamp;
        }

        // returns the delay in milliseconds
        public long GetDelay()
        {
            // Negative when early; unknown values of -1 are subtracted as they are.
            return GetRealtimeTimestamp() - GetPlannedTimestamp();
        }

        /// <summary>
        /// Exit and connection-info events show the time of the preceding event rather than their
        /// own. So does a walk that starts after a border stop, and a start walk given as
        /// WALK_ARRIVE, whose own time is the walk's arrival. Every timestamp getter and the
        /// monitored check route through this method, so changing it shifts all of them together.
        /// </summary>
        public virtual bool UseTimeOfPrecedessor()
        {
            // The first three types return true without looking at Predecessor, and callers such
            // as IsRealtimeMonitored and the timestamp getters then read it, so those events need
            // one; StartWalk checks for null first.
            if (_tripEventType.Equals(TripEventVisualizer.TripEventType.ExitVehicleAndWalk) ||
                _tripEventType.Equals(TripEventVisualizer.TripEventType.ConnectionInfo98) ||
                _tripEventType.Equals(TripEventVisualizer.TripEventType.ExitVehicleAndReachedDestination) ||
                (_tripEventType.Equals(TripEventVisualizer.TripEventType.StartWalk) &&
                (_tripEvent.Predecessor != null && (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.BORDERSTOP) || _tripEvent.CurrentAction.Equals(TripEvent.Action.WALK_ARRIVE)))))
            {
                return true;
            }

            return false;
        }

        protected Boolean IsWalkAfterWalk()
        {
            // True only for a StartWalk event whose predecessor is a WALK; a missing predecessor
            // or any other type gives false.
            if (_tripEventType.Equals(TripEventVisualizer.TripEventType.StartWalk)
                && _tripEvent.Predecessor != null)
            {
                if (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.WALK)) // WALK
                {
                    return true;
                }
            }

            return false;
        }
    }
}
