/*
 * Builds the bindable state for one row of a departure list from a Departure and a
 * DepartureViewType, which selects either a normal departure row or a "more departures" row. Text,
 * colors, icons, visibility flags and accessibility strings are derived on each read from the
 * departure's planned and realtime times (in milliseconds), its cancellation, notes and reports,
 * and the realtime display settings in AppConfig. A static registry of weak references subscribes
 * once to AddInfoManager's reports-refreshed event and forwards it to every live instance, which
 * reloads its latest occupancy Report. A few values are cached on first read, and
 * UpdateRelativeDepartureTime refreshes the relative time and drops the cached accessibility name.
 * Clicks reach the ViewModelListener as EvletroCommand objects, and occupancy reporting is offered
 * only in a time window around the planned departure.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using System.Windows.Input;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.ViewModels;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Basic;
using Evletro.Companion.Util;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Views;
using Evletro.Companion.Template.Page;
using Com.Evletro.Companion.Util;

namespace Com.Evletro.Companion.ViewModels.Departures
{
    public class DepartureViewModel : ViewModel
    {
        /// <summary>
        /// CreateInstance instantiates whatever type is stored here, so a replacement must derive
        /// from DepartureViewModel and have a public constructor taking (DepartureViewType,
        /// Departure). Otherwise Activator throws or the cast in CreateInstance fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureViewModel);

        /// <summary>
        /// Set only in InitValues for DepartureView rows. It compares the request date with the
        /// departure's realtime date and stays false for every other view type.
        /// </summary>
        private bool _isDifferentDate;
        private string _moreViewLabel;
        private ImageSource _moreViewArrowImage;
        /// <summary>
        /// Backing value for RelativeDepartureTime. It stays null when relative times are hidden or
        /// Departure is null, because UpdateRelativeDepartureTime returns before assigning it.
        /// </summary>
        protected string _relativeDepartureTime;
        private ICommand _viewClickedCommand;
        private DepartureViewType _viewType;
        /// <summary>
        /// Cache for RealtimeHintImageSource. It is filled on the first read and kept from then on,
        /// so later changes to the departure or the config do not change the icon unless a subclass
        /// clears this field.
        /// </summary>
        protected ImageSource _realtimeHintImageSource;
        private ImageSource _motImageSource;

        /// <summary>
        /// Cached output of CreateAccesibilityName. UpdateRelativeDepartureTime sets it back to
        /// null so the next read rebuilds it with the current relative time.
        /// </summary>
        private string _accessibilityName;
        /// <summary>
        /// Cached once by AccessibilityNameOccupancy and never cleared here. It therefore keeps the
        /// occupancy availability that held at its first read.
        /// </summary>
        private string _accessibilityNameOccupancy;

        /// <summary>
        /// Shared by all instances and guarded by locking the list itself. Weak references let the
        /// row models that are registered here still be collected; dead entries are removed on
        /// every add and on every event.
        /// </summary>
        private static readonly List<WeakReference<DepartureViewModel>> _refreshListeners = new List<WeakReference<DepartureViewModel>>();
        /// <summary>
        /// Ensures the static handler is attached to the manager's event only once, however many
        /// instances register.
        /// </summary>
        private static bool _refreshSubscribed;

        /// <summary>
        /// Registers an instance for report refreshes. Pruning first keeps the list from growing
        /// with collected rows. The one-time subscription happens inside the same lock, so two
        /// constructors running at the same time cannot both attach the handler.
        /// </summary>
        private static void AddRefreshListener(DepartureViewModel vm)
        {
            lock (_refreshListeners)
            {
                _refreshListeners.RemoveAll(w => { DepartureViewModel t; return !w.TryGetTarget(out t); });
                _refreshListeners.Add(new WeakReference<DepartureViewModel>(vm));
                if (!_refreshSubscribed)
                {
                    AddInfoManager.Instance.OnMobileCommunityReportsRefreshed += OnReportsRefreshedStatic;
                    _refreshSubscribed = true;
                }
            }
        }

        /// <summary>
        /// Fans the manager's event out to live instances. Targets are copied inside the lock and
        /// called outside it, so a handler that creates new rows (and so calls AddRefreshListener)
        /// does not modify the list while it is being enumerated and does not run while holding the
        /// lock.
        /// </summary>
        private static void OnReportsRefreshedStatic(object sender, EventArgs e)
        {
            List<DepartureViewModel> targets = new List<DepartureViewModel>();
            lock (_refreshListeners)
            {
                _refreshListeners.RemoveAll(w => { DepartureViewModel t; return !w.TryGetTarget(out t); });
                foreach (var w in _refreshListeners)
                {
                    DepartureViewModel t;
                    if (w.TryGetTarget(out t))
                    {
                        targets.Add(t);
                    }
                }
            }
            foreach (var t in targets)
            {
                t.OnMobileCommunityReportsRefreshed(sender, e);
            }
        }

        /// <summary>
        /// The Departure is passed straight to the constructor. Any exception the constructor
        /// throws reaches the caller wrapped by Activator.
        /// </summary>
        public static DepartureViewModel CreateInstance(DepartureViewType viewType, Departure dep)
        {
            return (DepartureViewModel)Activator.CreateInstance(TEMPLATE_TYPE, viewType, dep);
        }

        public Departure Departure
        {
            get;
            private set;
        }

        /// <summary>
        /// Both MC occupancy values are recomputed from Report on each read, so they follow a
        /// Report that was reloaded after a refresh.
        /// </summary>
        public ImageSource MCOccupancyIcon { get { return OccupancyHelper.Instance.GetMCOccupancyImageSource(Report); } }
        public string MCOccupancyText { get { return OccupancyHelper.Instance.GetMCOccupancyText(Report); } }

        public ImageSource EFAOccupancyIcon { get { return OccupancyHelper.Instance.GetEFAOccupancyIconName(Departure.EFAOccupancy); } }

        /// <summary>
        /// An EFAOccupancy of -1 hides the icon. CreateAccesibilityName uses the same -1 test to
        /// leave occupancy out of the spoken text.
        /// </summary>
        public bool EFAOccupancyIconVisibility { get { return (Departure.EFAOccupancy == -1) ? false : true; } }
        public bool MCOccupancyTextVisibility { get { return Report != null; } }
        public string MCOccupancyUpdateText { get { return GetMCOccupancyUpdateText(); } }
        public bool MCOccupancyUpdateTextVisibility { get { return IsMCOccupancyUpdateTextVisible(); } }
        public Color MCOccupancyUpdateTextColor { get { return GetMCOccupancyUpdateTextColor(); } }

        /// <summary>
        /// The newest occupancy report from AddInfoManager for this departure, or null when there
        /// is none. It is distinct from Departure.Reports, which drives IsMCLayoutVisible and
        /// MCText.
        /// </summary>
        public Report Report { get; private set; }
        public ICommand OpenMCOccupancyPageCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Hint headers longer than this are cut in HintText. It is protected so that subclasses
        /// can change the limit.
        /// </summary>
        protected int _maximumHintChars = 99;

        /// <summary>
        /// ViewType and Departure must be assigned before InitValues, because InitValues branches
        /// on ViewType and reads the departure's times and arrival flag.
        /// </summary>
        public DepartureViewModel(DepartureViewType viewType, Departure dep)
        {
            ViewType = viewType;
            Departure = dep;
            OpenMCOccupancyPageCommand = new Command(ExecuteOpenMCOccupancyPageCommand, CanExecuteOpenMCOccupancyPageCommand);
            InitValues();
            // The manager's event reaches this instance only through a weak reference, so the row
            // does not stay reachable through that subscription.
            AddRefreshListener(this);
            // Loaded after registering, so the instance already receives refresh events by the
            // time it holds its first report.
            Report = AddInfoManager.Instance.GetLatestOccupancyReport(Departure);
        }

        /// <summary>
        /// Called through OnReportsRefreshedStatic. It swaps in the latest occupancy report and
        /// then calls the base NotifyContentChanged, since the occupancy properties are computed
        /// from Report and not stored.
        /// </summary>
        private void OnMobileCommunityReportsRefreshed(object sender, EventArgs e)
        {
            Report = AddInfoManager.Instance.GetLatestOccupancyReport(Departure);
            NotifyContentChanged();
        }

        /// <summary>
        /// When RealtimeStatus is Monitored the color is black. Otherwise the delay color is used
        /// only if colored time labels are enabled, the departure is realtime monitored and it is
        /// not canceled; every other case is black.
        /// </summary>
        public virtual Color DepTimeTextColor
        {
            get
            {
                if ((Departure.RealtimeStatus != null && Departure.RealtimeStatus == Odv.RealtimeStatus.Monitored))
                    return Color.Black;
                else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.UseColoredTimeLabel && IsRealTimeMonitored && AppConfig.Instance.Departures_RealtimeDisplayConfig.UseColoredTimeLabel && !Departure.IsCanceled)
                    return DelayLabelTextColor;

                return Color.Black;
            }
        }

        /// <summary>
        /// The sign of the realtime-minus-planned minutes picks the color. Example: planned 10:00,
        /// realtime 10:03 gives 3, the delayed color; 9:58 gives -2, the early color. With colored
        /// hints off, the ContentTextColor app resource is used.
        /// </summary>
        public virtual Color RealtimeHintTextColor
        {
            get
            {
                if (AppConfig.Instance.Departures_RealtimeDisplayConfig.UseColoredHintLabel)
                {
                    var time = DateTimeHelper.GetMinutes(Departure.RealtimeDepartureTime - Departure.PlannedDepartureTime);
                    if (time == 0)
                    {
                        return AppConfig.Instance.Departures_RealtimeDisplayConfig.DelayColorOnTime;
                    }
                    else if (time > 0)
                    {
                        return AppConfig.Instance.Departures_RealtimeDisplayConfig.DelayColorDelayed;
                    }
                    else
                    {
                        return AppConfig.Instance.Departures_RealtimeDisplayConfig.DelayColorEarly;
                    }
                }
                else
                {
                    return (Color)Application.Current.Resources["ContentTextColor"];
                }
            }
        }

        /// <summary>
        /// Two rows are equal when their departures are equal and their view types match. This lets
        /// the same departure appear as both a normal row and a "more" row without counting as a
        /// duplicate.
        /// </summary>
        public override bool Equals(System.Object obj)
        {
            if (obj == null || !(obj is DepartureViewModel))
            {
                return false;
            }
            var vm = (DepartureViewModel)obj;
            if (!Departure.Equals(vm.Departure))
            {
                return false;
            }
            if (ViewType != vm.ViewType)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Combines the same two values that Equals compares, so equal instances produce equal hash
        /// codes: (37*13 + departureHash)*13 + viewTypeHash.
        /// </summary>
        public override int GetHashCode()
        {
            return ((37 * 13 + Departure.GetHashCode()) * 13 + ViewType.GetHashCode());
        }

        public DepartureViewType ViewType
        {
            get
            {
                return _viewType;
            }
            // The setter is private, so the view type is fixed at construction. ViewTypeString
            // reads the same backing field as text.
            private set
            {
                _viewType = value;
                OnPropertyChanged(ViewType.ToString());
                OnPropertyChanged(ViewTypeString.ToString());
            }

        }

        public string ViewTypeString
        {
            get
            {
                return _viewType.ToString();
            }
        }

        /// <summary>
        /// DepartureView rows compute the relative time and the date-change flag. MoreView rows
        /// pick the label text by the arrival flag and load the down-arrow image. Any other view
        /// type leaves these fields unset.
        /// </summary>
        private void InitValues()
        {
            if (ViewType == DepartureViewType.DepartureView)
            {
                UpdateRelativeDepartureTime();


                // The request date is the Date of the global "DateTimeSetting" when it has one,
                // otherwise the current time. Both it and the departure time are turned into
                // milliseconds and formatted with GetDateString, and the date strings are then
                // compared.
                DateTimeSetting dts = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
                long milliseconds = (dts != null && dts.Date != null) ? dts.Date.Value.Ticks / System.TimeSpan.TicksPerMillisecond : System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
                String currentRequestDate = DateTimeHelper.GetDateString(milliseconds);
                String departureDate = DateTimeHelper.GetDateString(Departure.RealtimeDepartureTime);
                _isDifferentDate = (!currentRequestDate.Equals(departureDate));
            }
            else if (ViewType == DepartureViewType.MoreView)
            {
                _moreViewLabel = (Departure.IsArrival) ? I18n.Get("Departure_MoreView_MoreArrivals") : I18n.Get("Departure_MoreView_MoreDepartures");
                _moreViewArrowImage = ImageHelper.GetImageSource("arrow_down", false);
            }
        }

        /// <summary>
        /// Passes the realtime-minus-planned difference in minutes to the app's realtime
        /// customizer. Example: planned 10:00 and realtime 10:04 gives 4.
        /// </summary>
        public virtual string DelayLabelText
        {
            get
            {
                var time = DateTimeHelper.GetMinutes(Departure.RealtimeDepartureTime - Departure.PlannedDepartureTime);
                return CompanionAppConfig.Instance.RealtimeCustomizer.GetRealtimeString(time);
            }
        }

        public virtual Color DelayLabelTextColor
        {
            get
            {
                var time = DateTimeHelper.GetMinutes(Departure.RealtimeDepartureTime - Departure.PlannedDepartureTime);
                return CompanionAppConfig.Instance.RealtimeCustomizer.GetRealtimeColor(time);
            }
        }

        public virtual String DepartureDateString
        {
            get
            {
                return DateTimeHelper.GetDateString(Departure.RealtimeDepartureTime);
            }
        }

        public virtual bool IsHintLayoutVisible
        {
            get
            {
                // Visible only when the departure has at least one note at or above the minimum
                // alert priority.
                return Note.HasNotes(Departure.Notes, Note.MINIMUM_ALERT_PRIORITY);
            }
        }

        public virtual bool IsMCLayoutVisible
        {
            get
            {
                // Counts the reports attached to the departure itself, not the occupancy Report
                // loaded from AddInfoManager.
                return Departure.Reports.Count > 0;
            }
        }

        /// <summary>
        /// The branch order matches RealtimeHintText and RealtimeHintImageSource: cancellation,
        /// then planned-time hint, on-time hint, delay, and finally the generic realtime hint.
        /// Example: monitored with ShowPlannedTimeHint on, planned 10:00 and realtime 10:05 returns
        /// true through the planned-time branch.
        /// </summary>
        public virtual bool IsRealtimeHintLayoutVisible
        {
            get
            {
                // If every hint type is switched off, the layout stays hidden even for canceled
                // departures.
                if (!AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowOnTimeHint &&
                     !AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowPlannedTimeHint &&
                     !AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowRealtimeMonitoredHint &&
                     !AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowCancellationHint)
                {
                    // Nothing to be shown
                    return false;
                }
                else if (Departure.IsCanceled)
                {
                    return true;
                }
                else if (!Departure.IsRealtimeMonitored)
                {
                    // Departures without realtime monitoring show no hint unless they are
                    // canceled, which the branch above already handled.
                    return false;
                }
                else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowPlannedTimeHint &&
                          Departure.RealtimeDepartureTime > -1 && Departure.PlannedDepartureTime != Departure.RealtimeDepartureTime)
                {
                    return true;
                }
                else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowOnTimeHint
                  && Departure.IsRealtimeMonitored && Departure.PlannedDepartureTime != -1 && Departure.RealtimeDepartureTime > 0
                  && Departure.PlannedDepartureTime == Departure.RealtimeDepartureTime)
                {
                    return true;
                }
                else if ((AppConfig.Instance.Departures_RealtimeDisplayConfig.HandleEarlyDepartureAsDelay &&
                    Departure.RealtimeDepartureTime != Departure.PlannedDepartureTime)
                    || (Departure.RealtimeDepartureTime > Departure.PlannedDepartureTime && AppConfig.Instance.Departures_RealtimeDisplayConfig.Departures_ShowRealtimeTemplate))
                {
                    return true;
                }
                else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowRealtimeMonitoredHint && Departure.IsRealtimeMonitored)
                {
                    return true;
                }
                return false;
            }
        }

        public bool IsRealTimeMonitored
        {
            get
            {
                return Departure.IsRealtimeMonitored;
            }
        }

        public bool HasCustomLineIcon
        {
            get
            {
                return CustomLineIconHelper.HasCustomLineIconInformation(LineNumber);
            }
        }

        /// <summary>
        /// Subtracts the current time in milliseconds from the realtime departure time and divides
        /// by 60000. Integer division truncates toward zero, so 90 seconds ahead gives 1 and 30
        /// seconds past gives 0, not -1.
        /// </summary>
        public long TimeToDeparture { get { return (Departure.RealtimeDepartureTime - (System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond)) / 60000; } }

        /// <summary>
        /// A canceled departure never shows the delay label. A past departure hides it when
        /// Departures_ShowRealtimeForPast is off. In every other case the label follows
        /// IsRealtimeMonitored.
        /// </summary>
        public bool IsDelayLabelVisible
        {
            get
            {
                bool delayLabelVisible = true;
                if (Departure.IsCanceled)
                {
                    delayLabelVisible = false;
                }
                else if (!AppConfig.Instance.Departures_ShowRealtimeForPast && TimeToDeparture < 0)
                {
                    // Hide it for departures in the past if this is desired
                    delayLabelVisible = false;
                }
                else
                {
                    delayLabelVisible = Departure.IsRealtimeMonitored;
                }

                return delayLabelVisible;
            }
        }

        public bool IsDifferentDate
        {
            get
            {
                return _isDifferentDate;
            }
        }

        public virtual ImageSource DifferentDateImageSource
        {
            get
            {
                // Prefers the dedicated next-day icon and falls back to the generic notify icon
                // when the app does not ship it.
                if (ImageHelper.IconExists("notify_nextday"))
                {
                    return ImageHelper.GetImageSource("notify_nextday", true);
                }
                else
                {
                    return ImageHelper.GetImageSource("notify", true);
                }
            }
        }

        /// <summary>
        /// Builds new views on every read, without caching. Custom line icons get a single
        /// auto-sized cell. Otherwise the mot icon goes in column 0, the line number in column 1
        /// and an optional operator link in column 2; the last column is Star so it takes up the
        /// remaining width.
        /// </summary>
        public Layout<View> LineLayout
        {
            get
            {
                if (CustomLineIconHelper.HasCustomLineIconInformation(LineNumber))
                {
                    // Use custom mot type icon. Only used in special cases (see app.config)
                    var lineView = new CustomLineIconHelper(LineNumber);

                    var grid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.Start
                    };

                    grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

                    grid.Children.Add(lineView.GetCustomLineIcon());

                    return grid;
                }

                // Icons
                Grid outerLayout = new Grid()
                {
                    Margin = EvletroThickness.Thickness(0, 0, 0, 0),
                    HorizontalOptions = LayoutOptions.Fill
                };

                // The operator link is added only when the manager knows an operator for the line
                // and the line carries a non-empty operator name. The column count and the link
                // label depend on this one flag.
                bool hasClickableNetOperator = NetOperatorManager.Instance.HasLineNetOperator(Departure.Line) && !string.IsNullOrEmpty(Departure.Line.NetOperatorName);
                if (hasClickableNetOperator)
                {
                    outerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    outerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    outerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    outerLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
                else
                {
                    outerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                    outerLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                    outerLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                }
                Image typeImage = new Image
                {
                    HeightRequest = 20,
                    Aspect = Aspect.AspectFit,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = EvletroThickness.Thickness(0, 0, 4, 0),
                    IsOpaque = true,
                    Source = MotImageSource
                };
                typeImage.SetAutomationProperties("DepartureResultPage.View.DepartureView.Image.MotIcon");
                typeImage.SetValue(Grid.ColumnProperty, 0);
                typeImage.SetValue(Grid.RowProperty, 0);
                outerLayout.Children.Add(typeImage);


                Label lineLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.Fill,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    LineBreakMode = LineBreakMode.WordWrap,
                    Text = LineNumber
                };
                lineLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Label.LineNumber");
                lineLabel.SetValue(Grid.ColumnProperty, 1);
                lineLabel.SetValue(Grid.RowProperty, 0);
                outerLayout.Children.Add(lineLabel);

                if (hasClickableNetOperator)
                {
                    FormattedString str = new FormattedString();
                    str.Spans.Add(new Span
                    {
                        Text = " - ",
                        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                        TextColor = (Color)Application.Current.Resources["TripDetailLineNameTextColor"]
                    });
                    str.Spans.Add(new Span
                    {
                        Text = Departure.Line.NetOperatorName,
                        Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                        TextColor = Color.Blue,
                        TextDecorations = TextDecorations.Underline
                    });

                    Label linkLabel = new Label
                    { FormattedText = str, VerticalOptions = LayoutOptions.Center };

                    linkLabel.LineBreakMode = LineBreakMode.TailTruncation;
                    linkLabel.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
                    linkLabel.SetAutomationProperties("ContentView.View.EnterVehicleInstruction.View.WrapperWithoutExtenderView.View.LineAndDirection.Label.LineOperator");

                    TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
                    // The operator is looked up again at tap time, and its Url is parsed into a
                    // Uri and opened by the platform.
                    tapGestureRecognizer.Tapped += (s, e) =>
                    {
                        Device.OpenUri(new Uri(NetOperatorManager.Instance.GetLineNetOperator(Departure.Line).Url));
                    };
                    linkLabel.GestureRecognizers.Add(tapGestureRecognizer);
                    linkLabel.SetAutomationProperties("DepartureResultPage.View.DepartureView.Label.LineOperator");
                    linkLabel.SetValue(Grid.ColumnProperty, 2);
                    linkLabel.SetValue(Grid.RowProperty, 0);
                    outerLayout.Children.Add(linkLabel);
                }

                return outerLayout;
            }
        }

        public ImageSource MoreViewArrowImageSource
        {
            get
            {
                return _moreViewArrowImage;
            }
            set
            {
                _moreViewArrowImage = value;
                OnPropertyChanged("MoreViewArrowImageSource");
            }
        }

        public string MoreViewLabel
        {
            get
            {
                return _moreViewLabel;
            }
            set
            {
                _moreViewLabel = value;
                OnPropertyChanged("MoreViewLabel");
            }
        }


        /// <summary>
        /// Chooses one icon name using the same branch order as RealtimeHintText. Canceled
        /// departures use notify_veryhigh when that icon exists and notify otherwise, the
        /// planned-time case uses notify, and the later cases use the realtime icons.
        /// </summary>
        public virtual ImageSource RealtimeHintImageSource
        {
            get
            {
                if (_realtimeHintImageSource == null)
                {
                    String iconName = "";
                    if (Departure.IsCanceled)
                    {
                        if (ImageHelper.IconExists("notify_veryhigh"))
                        {
                            iconName = "notify_veryhigh";
                        }
                        else
                        {
                            iconName = "notify";
                        }
                    }
                    else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowPlannedTimeHint &&
                             Departure.RealtimeDepartureTime > -1 && Departure.PlannedDepartureTime != Departure.RealtimeDepartureTime)
                    {
                        iconName = "notify";
                    }
                    else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowOnTimeHint
                      && Departure.IsRealtimeMonitored && Departure.PlannedDepartureTime != -1 && Departure.RealtimeDepartureTime > 0
                      && Departure.PlannedDepartureTime == Departure.RealtimeDepartureTime)
                    {
                        iconName = "realtime_ontime";
                    }
                    else if ((AppConfig.Instance.Departures_RealtimeDisplayConfig.HandleEarlyDepartureAsDelay &&
                        Departure.RealtimeDepartureTime != Departure.PlannedDepartureTime)
                        || (Departure.RealtimeDepartureTime > Departure.PlannedDepartureTime))
                    {
                        iconName = "realtime_delayed";
                    }
                    else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowRealtimeMonitoredHint && Departure.IsRealtimeMonitored)
                    {
                        iconName = "realtime";
                    }

                    _realtimeHintImageSource = ImageHelper.GetImageSource(iconName, true);
                }
                return _realtimeHintImageSource;
            }
        }

        /// <summary>
        /// The icon is visible when ShowPlannedTimeHintIcon is on or the departure is canceled,
        /// whichever hint branch is active.
        /// </summary>
        public virtual bool RealtimeHintImageSourceVisibility
        {
            get
            {
                if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowPlannedTimeHintIcon
                    || Departure.IsCanceled)
                {
                    return true;
                }
                return false;
            }
        }


        /// <summary>
        /// Walks the same conditions as IsRealtimeHintLayoutVisible and returns the first matching
        /// text, or an empty string when none match. TranslateNumbers is applied to the result in
        /// every case.
        /// </summary>
        public virtual string RealtimeHintText
        {
            get
            {
                String realtimeHintText = "";
                if (Departure.IsCanceled)
                {
                    if (Departure.RealtimeStatus != null)
                    {
                        // A known RealtimeStatus supplies its own localized key. Without one, the
                        // generic cancellation text is used.
                        realtimeHintText = I18n.Get(Odv.RealtimeStatusKey(Departure.RealtimeStatus.Value));
                    }
                    else
                    {
                        realtimeHintText = I18n.Get("Departure_Cancellation");
                    }
                    // A mot-specific suffix is appended only when the lookup returns something
                    // other than the key itself; a result equal to the key is treated as having no
                    // translation.
                    String mot = "Departure_Realtime_Suffix_Mot" + Departure.Line.MotTypeOrCode.ToString();
                    String motCancelation = I18n.Get(mot);
                    if (!motCancelation.Equals(mot))
                    {
                        realtimeHintText = realtimeHintText + " " + motCancelation;
                    }
                }
                else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowPlannedTimeHint &&
                         Departure.RealtimeDepartureTime > -1 && Departure.PlannedDepartureTime != Departure.RealtimeDepartureTime)
                {
                    realtimeHintText = I18n.Get("PlannedTime");
                    realtimeHintText = realtimeHintText + " " + DateTimeHelper.GetTimeString(Departure.PlannedDepartureTime, true);
                    String branch = null;
                    // If reading the branch throws, an empty branch is used, giving a key ending
                    // in "_" for the suffix lookup.
                    try
                    {
                        branch = Departure.Line.Branch;
                    }
                    catch (Exception)
                    {
                        branch = "";
                    }
                    String mot = "Departure_Realtime_Suffix_Mot" + Departure.Line.MotTypeOrCode.ToString() + "_" + branch;
                    String motSuffix = I18n.Get(mot);
                    if (!motSuffix.Equals(mot))
                    {
                        realtimeHintText = realtimeHintText + " " + motSuffix;
                    }
                }
                else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowOnTimeHint
                  && Departure.IsRealtimeMonitored && Departure.PlannedDepartureTime != -1 && Departure.RealtimeDepartureTime > 0
                  && Departure.PlannedDepartureTime == Departure.RealtimeDepartureTime)
                {
                    realtimeHintText = I18n.Get("Realtime_OnTime");
                }
                else if ((AppConfig.Instance.Departures_RealtimeDisplayConfig.HandleEarlyDepartureAsDelay &&
                Departure.RealtimeDepartureTime != Departure.PlannedDepartureTime) ||
                (Departure.RealtimeDepartureTime > Departure.PlannedDepartureTime &&
                AppConfig.Instance.Departures_RealtimeDisplayConfig.Departures_ShowRealtimeTemplate))
                {
                    // The localized template holds a "-time-" placeholder that is replaced with
                    // the formatted realtime departure time.
                    String time = DateTimeHelper.GetTimeString(Departure.RealtimeDepartureTime, true);
                    realtimeHintText = I18n.Get("Realtime_Template");
                    realtimeHintText = realtimeHintText.Replace("-time-", time);
                }
                else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowRealtimeMonitoredHint && Departure.IsRealtimeMonitored)
                {
                    realtimeHintText = I18n.Get("Realtime");
                }
                return I18n.TranslateNumbers(realtimeHintText);
            }
        }

        public string DirectionText
        {
            get
            {
                if (Departure == null)
                {
                    return "";
                }

                // Arrivals show where they come from and departures show where they go, each after
                // its own localized prefix.
                return (Departure.IsArrival ? I18n.Get("Departure_DirectionLabel_Arrival") : I18n.Get("Departure_DirectionLabel_Departure")) + " " +
                            (Departure.IsArrival ? Departure.FromText : Departure.TowardsText);
            }
        }

        public virtual string HintText
        {
            get
            {
                if (Departure == null)
                {
                    return "";
                }

                // A single note of sufficient priority with no links is shown inline. Its HTML
                // header is converted to text and trimmed, then cut to _maximumHintChars plus
                // "...". Example: a 150-character header becomes 99 characters plus "..." (102 in
                // all). Any other non-empty note list, including one low-priority note, shows the
                // generic warning.
                if (Departure.Notes.Count == 1 && Note.HasMinimumPriority(Departure.Notes[0], Note.MINIMUM_ALERT_PRIORITY) && Departure.Notes[0].Links.Count == 0)
                {
                    String hint = Html.FromHTML(Departure.Notes[0].Header).Trim();
                    if (hint.Length > _maximumHintChars)
                    {
                        hint = hint.Substring(0, _maximumHintChars) + "...";
                    }

                    return hint;
                }
                else if (Departure.Notes.Count > 0)
                {
                    return I18n.Get("HintsAvailableWarning");
                }

                return "";
            }
        }

        public virtual ImageSource NotifyPriorityImageSource
        {
            get
            {
                if (Departure == null || Departure.Notes == null || Departure.Notes.Count == 0)
                {
                    return "";
                }
                // The indicator icon path comes from the notes. If no such icon exists, the
                // generic notify icon is used.
                String iconColor = Note.GetNoteIndicatorIconPath(Departure.Notes);
                if (ImageHelper.IconExists(iconColor))
                {
                    return ImageHelper.GetImageSource(iconColor, true);
                }
                return ImageHelper.GetImageSource("notify", true);
            }
        }

        public virtual string MCText
        {
            get
            {
                if (Departure == null)
                {
                    return "";
                }

                // Builds a new Report from the most important report's id, content, liability and
                // creator, assigns the same Lines, Stops and ReferencesList, and returns only its
                // ViewDescription. When there is no such report the text is empty.
                Report r = Departure.GetMostImportantReport();
                if (r != null)
                {
                    Report a = new Report(r.Id, r.Content, r.Liability, r.Creator, r.CreatorName);
                    a.Lines = r.Lines;
                    a.Stops = r.Stops;
                    a.ReferencesList = r.ReferencesList;
                    return a.ViewDescription;
                }
                return "";
            }
        }


        public ImageSource MotImageSource
        {
            get
            {
                if (Departure == null)
                {
                    return null;


                }
                // Resolved on first read from the line's number, net, mot type and branch, then
                // reused, including by LineLayout.
                if (_motImageSource == null)
                {
                    _motImageSource = ImageHelper.GetLineImageSource(Departure.Line.Number, Departure.Line.Net, Departure.Line.MotTypeOrCode, Departure.Line.Branch);
                }
                return _motImageSource;
            }
        }

        public virtual string PlatformText
        {
            get
            {
                if (Departure == null)
                {
                    return "";
                }

                return Departure.Platform;
            }
        }

        public string PlannedDepartureTime
        {
            get
            {
                if (Departure == null)
                {
                    return "";
                }

                return DateTimeHelper.GetTimeString(Departure.PlannedDepartureTime, true);
            }
        }

        public string RealtimeDepartureTime
        {
            get
            {
                if (Departure == null)
                {
                    return "";
                }

                return DateTimeHelper.GetTimeString(Departure.RealtimeDepartureTime, true);
            }
        }

        /// <summary>
        /// Virtual, so subclasses may format differently. The setter raises the change notification
        /// that bound labels listen for.
        /// </summary>
        public virtual string RelativeDepartureTime
        {
            get
            {
                return _relativeDepartureTime;
            }
            set
            {
                _relativeDepartureTime = value;
                OnPropertyChanged("RelativeDepartureTime");
            }

        }

        public string LineNumber
        {
            get
            {
                if (Departure == null)
                {
                    return "";
                }

                return Departure.Line.Number;
            }
        }

        public ICommand ViewClickCommand
        {
            get
            {
                // Created once on first access. Tapping sends ITEM_SELECTED with the departure as
                // parameter, and it does nothing when no listener is attached. The setter can
                // replace the command outright.
                if (_viewClickedCommand == null)
                {
                    _viewClickedCommand = new Command(() =>
                    {
                        // Inform the view model listener about the click
                        if (ViewModelListener != null)
                        {
                            EvletroCommand command = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                            command.SetParameter(EvletroCommandParameter.DEPARTURE, Departure);
                            ViewModelListener.OnCommandTriggered(this, command);
                        }
                    });
                }

                return _viewClickedCommand;
            }
            set
            {
                _viewClickedCommand = value;
            }
        }

        /// <summary>
        /// Asks the listener for more departures from this departure's DeparturePoint. It has no
        /// effect when no listener is set.
        /// </summary>
        public void ShowMoreDepartures()
        {
            // Inform the view model listener about the click
            if (ViewModelListener != null)
            {
                EvletroCommand command = new EvletroCommand(EvletroCommandAction.MORE_DEPARTURES);
                command.SetParameter(EvletroCommandParameter.ODV, Departure.DeparturePoint);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }

        /// <summary>
        /// Returns early, changing nothing, when there is no departure or relative times are hidden
        /// by config. Otherwise it re-raises IsDelayLabelVisible (which depends on the clock),
        /// updates the relative text, and clears the cached accessibility name so it is rebuilt
        /// with the new time.
        /// </summary>
        public void UpdateRelativeDepartureTime()
        {
            if (Departure == null)
            {
                return;
            }

            // Check if we don't want to display the "in xx minuten"- label
            if (AppConfig.Instance.Departures_HideRelativeTimes)
            {
                return;
            }

            // Adjust relative text
            string depInText = this.GetInMins();

            OnPropertyChanged("IsDelayLabelVisible");
            // The relative text is left unchanged only for departures that are both realtime
            // monitored and canceled.
            if (!Departure.IsRealtimeMonitored || !Departure.IsCanceled)
            {
                RelativeDepartureTime = I18n.TranslateNumbers(depInText);
            }
            _accessibilityName = null;
            OnPropertyChanged("AccessibilityName");
        }

        /// <summary>
        /// Maps the minutes until the realtime departure to text. Under 60 minutes ahead gives the
        /// "in x minutes" template, 0 gives "Now", and 1 to 59 minutes ago gives the "x minutes
        /// ago" template with the absolute value. Anything 60 or more away in either direction
        /// gives an empty string. Example: 45 becomes DepartureInMin with "-mins-" set to 45.
        /// </summary>
        public String GetInMins()
        {
            string depInText = "";
            long minutes = DateTimeHelper.GetMinutes(Departure.RealtimeDepartureTime - DateTimeHelper.Now());
            if (minutes < 0)
            {
                if (minutes > -60)
                {
                    // "in -x minutes"
                    depInText = I18n.Get("DepartureMinAgo");
                    depInText = depInText.Replace("-mins-", "" + Math.Abs(minutes));
                }
            }
            else if (minutes == 0)
            {
                depInText = I18n.Get("Now");
            }
            else if (minutes < 60)
            {
                // "in x minutes"
                depInText = I18n.Get("DepartureInMin");
                depInText = depInText.Replace("-mins-", "" + minutes);
            }
            return depInText;
        }


        public virtual Color PlatformLabelTextColor
        {
            get
            {
                return Color.Black;
            }
        }



        /// <summary>
        /// The base text is cached, but the localized button-role suffix is appended on every read.
        /// </summary>
        public string AccessibilityName
        {
            get
            {
                if (_accessibilityName == null)
                {
                    _accessibilityName = CreateAccesibilityName();
                }

                return _accessibilityName + I18n.Get("Accessibility_Role_Button");
            }
        }

        public string AccessibilityNameOccupancy
        {
            get
            {
                if (_accessibilityNameOccupancy == null)
                {
                    _accessibilityNameOccupancy = CreateAccesibilityOccupancyName();
                }

                return _accessibilityNameOccupancy;
            }
        }

        /// <summary>
        /// Opens the occupancy report page for this departure. Whether the command may run is
        /// decided by CanExecuteOpenMCOccupancyPageCommand.
        /// </summary>
        protected virtual void ExecuteOpenMCOccupancyPageCommand(object obj)
        {
            NavigationManager.Instance.PushAsync(MCReportOccupancyPage.CreateInstance(Departure), false, false);
        }

        /// <summary>
        /// Allows occupancy reporting from 10 minutes after to 30 minutes before the planned time,
        /// with both bounds inclusive. Example: planned 10:00 gives false at 9:25 (35 minutes
        /// ahead), true at 10:05 (-5) and false at 10:11 (-11). Any exception while converting the
        /// time also returns false. The parameter is ignored, so callers here pass null.
        /// </summary>
        protected virtual bool CanExecuteOpenMCOccupancyPageCommand(object obj)
        {
            try
            {
                if ((DateTimeHelper.GetDateTime(Departure.PlannedDepartureTime) - DateTime.Now).TotalMinutes > 30)
                    return false;
                if ((DateTimeHelper.GetDateTime(Departure.PlannedDepartureTime) - DateTime.Now).TotalMinutes < -10)
                    return false;
            }
            catch
            {  return false; }
            return true;
        }

        /// <summary>
        /// Fills the localized template's placeholders one by one. Each optional part (platform,
        /// occupancy, date change, departure time, cancellation, hint) is replaced by an empty
        /// string when it does not apply. MoreView rows use their label, and any other view type
        /// returns null.
        /// </summary>
        protected virtual String CreateAccesibilityName()
        {
            if (ViewType == DepartureViewType.MoreView)
            {
                return MoreViewLabel;
            }
            else if (ViewType == DepartureViewType.DepartureView)
            {
                String accessibilityName = I18n.Get("Accessibility_Template_DepartureView");

                String depArr = ((Departure.IsArrival) ? I18n.Get("DateTime_IsArrival") : I18n.Get("DateTime_IsDepart")) + ", ";
                depArr = depArr + GetInMins();
                accessibilityName = accessibilityName.Replace("-deparr-", depArr);

                accessibilityName = accessibilityName.Replace("-line-", Departure.Line.Name + " " + Departure.Line.Number);
                accessibilityName = accessibilityName.Replace("-direction-", DirectionText);
                String platform = "";
                if (!string.IsNullOrEmpty(PlatformText))
                {
                    platform = I18n.Get("Accessibility_Template_Platform");
                    platform = platform.Replace("-platform-", PlatformText);
                }
                accessibilityName = accessibilityName.Replace("-platform-", platform);

                // If relative times were never set, RelativeDepartureTime is null, and
                // string.Replace with a null value removes the placeholder.
                accessibilityName = accessibilityName.Replace("-reltime-", RelativeDepartureTime);

                String occupancy = "";
                if (Departure.EFAOccupancy != -1)
                {
                    occupancy = OccupancyHelper.Instance.GetEFAOccupancyText(Departure.EFAOccupancy);
                }

                accessibilityName = accessibilityName.Replace("-occupancy-", occupancy);

                String isNextDate = "";
                if (IsDifferentDate)
                {
                    isNextDate = I18n.Get("Accessibility_Template_DateChange");
                    isNextDate = isNextDate.Replace("-date-", DepartureDateString);
                }
                accessibilityName = accessibilityName.Replace("-newdate-", isNextDate);

                String depTime = "";
                if (!Departure.IsCanceled)
                {
                    depTime = I18n.Get("Accessibility_Template_DepTime");
                    depTime = depTime.Replace("-time-", RealtimeDepartureTime);
                }
                accessibilityName = accessibilityName.Replace("-deptime-", depTime);

                String cancellationText = "";
                if (Departure.IsCanceled)
                {
                    cancellationText = I18n.Get("Departure_Cancellation");
                }
                accessibilityName = accessibilityName.Replace("-canceledtext-", cancellationText);

                String hintText = "";
                if (IsHintLayoutVisible)
                {
                    hintText = HintText;
                }
                accessibilityName = accessibilityName.Replace("-hinttext-", hintText);

                return accessibilityName;
            }
            return null;
        }

        /// <summary>
        /// Tells screen readers whether the occupancy button can be used, based on the same time
        /// window as the command.
        /// </summary>
        protected virtual String CreateAccesibilityOccupancyName()
        {
            if (!CanExecuteOpenMCOccupancyPageCommand(null))
            {
                return I18n.Get("Accessibility_OccupancyNotAvailable");
            }
            return I18n.Get("Accessibility_Occupancy") + ", " + I18n.Get("Accessibility_Role_Button");
        }

        /// <summary>
        /// Outside the reporting window, a "not possible" text is returned. Inside it, the text
        /// invites a first report when none exists and an update otherwise.
        /// </summary>
        private string GetMCOccupancyUpdateText()
        {
            if (!CanExecuteOpenMCOccupancyPageCommand(null))
                return I18n.Get("MobileCommunity_Occupancy_Update_Not_Possible");
            return (Report == null) ? I18n.Get("MobileCommunity_Occupancy") : I18n.Get("MobileCommunity_Occupancy_Update");
        }

        /// <summary>
        /// Inside the reporting window, the text uses the MCOccupancyLinkColor resource. Outside
        /// it, light gray is used.
        /// </summary>
        private Color GetMCOccupancyUpdateTextColor()
        {
            if (CanExecuteOpenMCOccupancyPageCommand(null))
            {
                return (Color)Application.Current.Resources["MCOccupancyLinkColor"];
            }
            return Color.LightGray;
        }

        /// <summary>
        /// Hidden only when a report exists and the window is closed. Without a report the text
        /// stays visible and shows the "not possible" text from GetMCOccupancyUpdateText.
        /// </summary>
        private bool IsMCOccupancyUpdateTextVisible()
        {
            if (Report != null)
            {
                if (!CanExecuteOpenMCOccupancyPageCommand(null))
                    return false;
            }
            return true;
        }
    }
}
