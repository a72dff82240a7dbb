/*
 * Builds a vertical trip timeline for one departure: an optional occupancy bar, then one row per
 * stop in NextStops, each row a grid with a time column, a drawn trip visualization and a tappable
 * stop name. The constructor sets layout numbers, then container layout, then content. InitContent
 * stores each stop in _currentOdv before building its row, so the row builders read the stop from
 * that shared field, not from parameters. Each row's drawing is rebuilt whenever its grid resizes,
 * and labels are shifted after sizing so their vertical centers meet circle centers reported by
 * the drawing helper. Occupancy data comes from a report read at construction and re-read when the
 * report manager raises its refresh event.
 */
using System;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Realtime;
using Com.Evletro.Common.Efa.Views.Geometry;
using Com.Evletro.Common.Extensions;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Config;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Efa.Views.Trips;
using Com.Evletro.Companion.Util;
using Evletro.Companion.Template.Page;
using Xamarin.Forms;
using MobileCommunity = Com.Evletro.Common.Efa.MobileCommunity;
using EvletroEventArgs = Com.Evletro.Common.EvletroEventArgs;

namespace Com.Evletro.Companion.Efa.Views.Departures
{
    /// <summary>
    /// Subclasses can point TEMPLATE_TYPE at themselves so CreateInstance builds them; they need a
    /// public constructor taking (Departure, Odv).
    /// </summary>
    public class DepartureDetailContentView : StackLayout
    {

        /// <summary>
        /// Read by CreateInstance on every call, so changing it affects all later instances.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureDetailContentView);

        protected Departure _departure;
        /// <summary>
        /// The stop whose row is being built; the loop in InitContent overwrites it for each stop.
        /// </summary>
        protected Odv _currentOdv;
        protected Odv _nextStop;
        /// <summary>
        /// True only while the first row is built; it gates the fading offset.
        /// </summary>
        protected bool _isFirst;

        /// <summary>
        /// Latest occupancy report for this departure; may be null, and the views below stay null
        /// unless occupancy display is enabled.
        /// </summary>
        protected MobileCommunity.Basic.Report _report;
        protected View _mcOccupancyView;
        protected Label _mcOccupancyLabel;
        protected Image _mcOccupancyIcon;
        protected Label _mcOccupancyUpdateLabel;

        /// <summary>
        /// Replaced for every row; alignment handlers read this field when they run, not when they
        /// are attached.
        /// </summary>
        protected TripEventDrawingHelper _drawingHelper;

        public event EventHandler<EvletroEventArgs.EvletroEventArgs> ContextMenuEventTriggered;

        protected int _minRowHeight;

        /// <summary>
        /// Extra downward shift, in layout units, applied to the first row in fading mode.
        /// </summary>
        private int _fadingExtension;

        protected int _timeColumnWidth;


        /// <summary>
        /// Constructor arguments are passed through by position, so the target type must accept
        /// (Departure, Odv).
        /// </summary>
        public static DepartureDetailContentView CreateInstance(Departure departure, Odv nextStop = null)
        {
            return (DepartureDetailContentView)Activator.CreateInstance(TEMPLATE_TYPE, departure, nextStop);
        }

        /// <summary>
        /// Virtual methods run from here, so subclass overrides execute before the subclass
        /// constructor body.
        /// </summary>
        public DepartureDetailContentView(Departure departure, Odv nextStop = null)
        {
            _departure = departure;
            _nextStop = nextStop;
            // The report must be loaded before InitContent, because GetMCOccupancyView reads
            // _report to fill its icon and labels.
            if (AppConfig.Instance.MobileCommunity_ShowOccupancyInDepartures)
            {
                AddInfoManager.Instance.OnMobileCommunityReportsRefreshed += OnMobileCommunityReportsRefreshed;
                _report = AddInfoManager.Instance.GetLatestOccupancyReport(departure);
            }
            // Must precede InitContent, since rows read _timeColumnWidth and _fadingExtension.
            SetLayoutConfiguration();
            InitLayout();
            InitContent();
            // Set after InitLayout's Spacing of 0, so the final spacing is -1 and consecutive rows
            // overlap by one unit.
            this.Spacing = -1;
        }

        /// <summary>
        /// The report is re-read on whatever thread raises the event; only the view updates are
        /// posted to the main thread.
        /// </summary>
        private void OnMobileCommunityReportsRefreshed(object sender, EventArgs e)
        {
            _report = AddInfoManager.Instance.GetLatestOccupancyReport(_departure);
            MainThreadHelper.InvokeOnMainThread(
                async () =>
                {
                    RefreshMCOccupancyView();
                }
            );
        }

        /// <summary>
        /// Defaults: minimum row height 50, fading shift 20, time column 52; overrides can change
        /// any of them.
        /// </summary>
        protected virtual void SetLayoutConfiguration()
        {
            _minRowHeight = 50;
            _fadingExtension = 20;
            _timeColumnWidth = 52;
        }

        protected void InitLayout()
        {
            BackgroundColor = Color.White;
            Padding = new Thickness(16, 16, 16, 16);
            VerticalOptions = LayoutOptions.FillAndExpand;
            Spacing = 0;
        }

        /// <summary>
        /// Leaves the view empty when there is no departure or no stop list.
        /// </summary>
        protected virtual void InitContent()
        {

            if (_departure == null || _departure.NextStops == null)
            {
                return;
            }

            _isFirst = true;

            // Added before the stop rows so the occupancy bar sits at the top.
            if (AppConfig.Instance.MobileCommunity_ShowOccupancyInDepartures)
            {
                _mcOccupancyView = GetMCOccupancyView();
                Children.Add(_mcOccupancyView);
            }

            // _currentOdv must be set first: AccessibilityText, GetTimeView, GetStopLabel and
            // GetTripEventDrawingType all read it.
            foreach (Odv odv in _departure.NextStops)
            {
                _currentOdv = odv;
                AddSingleDepartureEventView(GetTripEventDrawingType());
            }

        }

        /// <summary>
        /// Spoken text for a row. Canceled gives just the name; with real time above 0 on a
        /// monitored departure and a different planned time, e.g. real 10:05 and planned 10:02, it
        /// gives "10:05  Name  " then the planned-time prefix, "10:02  " and the button role, using
        /// double spaces.
        /// </summary>
        protected virtual string AccessibilityText()
        {
            string drawingName = _currentOdv.FullName;

            if (_departure.IsCanceled)
            {
                return drawingName;
            }

            if (_departure.IsRealtimeMonitored && _currentOdv.RealTime > 0)
            {

                if (_currentOdv.PlannedTime > 0 && _currentOdv.PlannedTime != _currentOdv.RealTime)
                {
                    return DateTimeHelper.GetTimeString(_currentOdv.RealTime, true) + "  "
                        + drawingName + "  "
                        + I18n.I18n.Get(I18nKeysCompanion.Planned_Time)
                        + DateTimeHelper.GetTimeString(_currentOdv.PlannedTime, true) + "  "
                        + I18n.I18n.Get(I18nKeysCompanion.Accessibility_Role_Button);
                }

                return DateTimeHelper.GetTimeString(_currentOdv.RealTime, true) + " " + drawingName + " "
                        + I18n.I18n.Get(I18nKeysCompanion.Accessibility_Role_Button);
            }

            // A real time of 0 or less counts as absent, so the planned time is used when it is
            // above 0.
            if (_currentOdv.PlannedTime > 0)
            {
                return DateTimeHelper.GetTimeString(_currentOdv.PlannedTime, true) + " " + drawingName + " "
                        + I18n.I18n.Get(I18nKeysCompanion.Accessibility_Role_Button);
            }

            return drawingName + " "
                    + I18n.I18n.Get(I18nKeysCompanion.Accessibility_Role_Button);
        }

        /// <summary>
        /// Builds one stop row and appends it to this layout; the drawing helper is created here,
        /// before any size change can trigger alignment.
        /// </summary>
        protected virtual void AddSingleDepartureEventView(TripEventDrawingHelper.TripEventDrawingType drawingType)
        {

            var wrapperGrid = new Grid();
            wrapperGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            AutomationProperties.SetHelpText(wrapperGrid, AccessibilityText());

            SetLayoutDefinitionForDepartureEventView(wrapperGrid);

            View timeView = GetTimeView(drawingType);
            View stopNameLabel = GetStopLabel();
            View labelGestureRecognizer = GetStopLabelGestureRecognizer(stopNameLabel);
            InitDrawingHelper();

            // Stays 0 except for the first row in fading mode, where the drawing is offset too.
            var translation = 0;
            if (AppConfig.Instance.DepartureDetailVisualization_IsFadingModeEnabled && _isFirst)
            {
                translation = _fadingExtension;
                // The shift moves the label down, and the added bottom margin grows the row by the
                // same amount, so the shifted label is not clipped.
                labelGestureRecognizer.TranslationY += _fadingExtension;
                labelGestureRecognizer.Margin = EvletroThickness.Thickness(
                    labelGestureRecognizer.Margin.Left, 
                    labelGestureRecognizer.Margin.Top, 
                    labelGestureRecognizer.Margin.Right, 
                    labelGestureRecognizer.Margin.Bottom + _fadingExtension
                );
                timeView.TranslationY += _fadingExtension;
            }
            // Measures the inner label but moves its wrapper, so the tap area moves with the text.
            SetViewAlignment(stopNameLabel, drawingType, labelGestureRecognizer);

            EvletroGeometry drawing = null;
            // The drawing depends on the grid's height, so it is removed and rebuilt at column 1
            // on each resize instead of being built once.
            wrapperGrid.SizeChanged += (s, e) =>
            {
                if (drawing != null)
                {
                    wrapperGrid.Children.Remove(drawing);
                }

                drawing = GetEvletroGeometry(wrapperGrid.Height, drawingType, translation);
                drawing.SetAutomationProperties("DepartureDetailContentView.View.Drawing");
                wrapperGrid.Children.Add(drawing, 1, 0); // Start visualization

            };

            wrapperGrid.Children.Add(timeView, 0, 0);
            wrapperGrid.Children.Add(labelGestureRecognizer, 2, 0);
            Children.Add(wrapperGrid);

            // Only the first row gets the fading shift.
            if (_isFirst)
            {
                _isFirst = false;
            }

        }

        /// <summary>
        /// Three columns (icon, text, update link) over two rows; the second row holds a one-unit
        /// separator spanning columns 0 to 2.
        /// </summary>
        protected virtual View GetMCOccupancyView()
        {
            // Falls back to light gray when the resource is missing; a resource of another type
            // would fail at the (Color) cast below.
            if (!Application.Current.Resources.TryGetValue("SeperatorColor", out object color))
            {
                color = Color.LightGray;
            }
            var stack = new Grid();
            stack.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            stack.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            stack.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            stack.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });
            stack.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            _mcOccupancyIcon = new Image
            {
                Margin = new Thickness(5, 0, 5, 5),
                Source = OccupancyHelper.Instance.GetMCOccupancyImageSource(_report),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 20
            };
            _mcOccupancyLabel = new Label()
            {
                Margin = new Thickness(5, 0, 5, 5),
                Text = OccupancyHelper.Instance.GetMCOccupancyText(_report),
                IsVisible = _report != null,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            _mcOccupancyUpdateLabel = new Label()
            {
                Margin = new Thickness(5, 0, 5, 5),
                Text = GetMCOccupancyUpdateText(),
                IsVisible = IsMCOccupancyUpdateTextVisible(),
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                TextColor = GetMCOccupancyUpdateTextColor()
            };
            stack.Children.Add(_mcOccupancyIcon, 0, 0);
            stack.Children.Add(_mcOccupancyLabel, 1, 0);
            stack.Children.Add(_mcOccupancyUpdateLabel, 2, 0);
            stack.Children.Add(new BoxView {HeightRequest = 1, Margin = new Thickness(0, 0, 0, 5), HorizontalOptions = LayoutOptions.Fill, BackgroundColor = (Color)color}, 0, 3, 1, 2);

            // The command's CanExecute limits opening the report page to the time window in
            // CanExecuteOpenMCOccupancyPageCommand.
            stack.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(ExecuteOpenMCOccupancyPageCommand, CanExecuteOpenMCOccupancyPageCommand)
            });

            return stack;
        }

        /// <summary>
        /// The icon and labels are created together, so checking the icon alone tells whether the
        /// occupancy bar was built.
        /// </summary>
        private void RefreshMCOccupancyView()
        {
            if (_mcOccupancyIcon == null)
            {
                return;
            }
            _mcOccupancyIcon.Source = OccupancyHelper.Instance.GetMCOccupancyImageSource(_report);
            _mcOccupancyLabel.Text = OccupancyHelper.Instance.GetMCOccupancyText(_report);
            _mcOccupancyLabel.IsVisible = _report != null;
            _mcOccupancyUpdateLabel.Text = GetMCOccupancyUpdateText();
            _mcOccupancyUpdateLabel.IsVisible = IsMCOccupancyUpdateTextVisible();
            _mcOccupancyUpdateLabel.TextColor = GetMCOccupancyUpdateTextColor();
        }

        /// <summary>
        /// Outside the time window the text says an update is not possible; inside it, no report
        /// gives the plain occupancy prompt and an existing report gives the update prompt with "
        /// &gt;".
        /// </summary>
        private string GetMCOccupancyUpdateText()
        {
            if (!CanExecuteOpenMCOccupancyPageCommand(null))
            {
                return I18n.I18n.Get(I18nKeysCompanion.MobileCommunity_Occupancy_Update_Not_Possible);
            }

            if (_report == null)
            {
                return I18n.I18n.Get(I18nKeysCompanion.MobileCommunity_Occupancy);
            }

            return I18n.I18n.Get(I18nKeysCompanion.MobileCommunity_Occupancy_Update) + " >";
        }

        /// <summary>
        /// Blue marks the link as usable; gray matches the out-of-window text.
        /// </summary>
        private Color GetMCOccupancyUpdateTextColor()
        {
            if (CanExecuteOpenMCOccupancyPageCommand(null))
            {
                return Color.Blue;
            }

            return Color.LightGray;
        }

        /// <summary>
        /// Hidden only when a report exists and the window is closed; with no report it stays
        /// visible so the "not possible" text can show.
        /// </summary>
        private bool IsMCOccupancyUpdateTextVisible()
        {
            if (_report != null)
            {
                if (!CanExecuteOpenMCOccupancyPageCommand(null))
                {
                    return false;
                }
                return true;
            }

            return true;
        }

        /// <summary>
        /// Pushes a new occupancy report page for this departure.
        /// </summary>
        private void ExecuteOpenMCOccupancyPageCommand(object obj)
        {
            NavigationManager.Instance.PushAsync(MCReportOccupancyPage.CreateInstance(_departure));
        }

        /// <summary>
        /// Window runs from 30 minutes before to 10 minutes after the planned departure, against
        /// local DateTime.Now. With planned 10:00: at 9:25 the gap is 35 and it returns false; at
        /// 10:05 the gap is -5 and it returns true; at 10:11 the gap is -11 and it returns false.
        /// The argument is ignored.
        /// </summary>
        private bool CanExecuteOpenMCOccupancyPageCommand(object obj)
        {
            var departureDateTime = DateTimeHelper.GetDateTime(_departure.PlannedDepartureTime);
            if ((departureDateTime - DateTime.Now).TotalMinutes > 30)
            {
                return false;
            }

            if ((departureDateTime - DateTime.Now).TotalMinutes < -10)
            {
                return false;
            }

            return true;
        }

        protected virtual void SetLayoutDefinitionForDepartureEventView(Grid grid)
        {
            // One auto-height row holds time, drawing and stop name side by side.
            grid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto }); // Time, Stop name, Visualization

            grid.ColumnDefinitions.Add(new ColumnDefinition() // Time
            {
                Width = new GridLength(_timeColumnWidth)
            });

            // DrawingWidth must be a double resource. The same value sizes the drawing in
            // GetEvletroGeometry, so the column and the drawing stay the same width.
            grid.ColumnDefinitions.Add(new ColumnDefinition() // Visualization
            {
                Width = new GridLength((double)Application.Current.Resources["DrawingWidth"])
            });

            grid.ColumnDefinitions.Add(new ColumnDefinition() // Stop name
            {
                Width = GridLength.Star
            });
        }

        /// <summary>
        /// On each size change, shifts a view so its vertical center meets a circle center from the
        /// current drawing helper. The view measured and the view moved can differ: the height
        /// comes from view, the shift goes to viewToBeAligned when given. appliedTranslation
        /// records what this handler added, so later resizes replace the earlier shift instead of
        /// stacking it. Example for a pass-through row: circle center 25 and label height 20 give a
        /// shift of 15; if the height becomes 30, the shift becomes 10 and the handler adds -5.
        /// </summary>
        protected virtual void SetViewAlignment(View view, TripEventDrawingHelper.TripEventDrawingType type, View viewToBeAligned = null)
        {
            double appliedTranslation = 0;
            view.SizeChanged += delegate 
            {
                double alignmentDifference = view.Height / 2;
                double ownTranslationY = viewToBeAligned == null ? view.TranslationY - appliedTranslation : view.TranslationY;
                // double.MaxValue marks drawing types with no alignment rule, such as the
                // single-stop type; those views are left untouched.
                double yTranslation = double.MaxValue;

                if (type.Equals(TripEventDrawingHelper.TripEventDrawingType.PassThroughStopVehicleFading) ||
                    type.Equals(TripEventDrawingHelper.TripEventDrawingType.PassThrough))
                {
                    yTranslation = _drawingHelper.PassThroughStopVehicleCircleCenterY - alignmentDifference;
                }
                else if (type.Equals(TripEventDrawingHelper.TripEventDrawingType.EnterVehicle))
                {
                    yTranslation = ownTranslationY + (_drawingHelper.EnterVehicleCircleCenterY - alignmentDifference);
                }
                else if (type.Equals(TripEventDrawingHelper.TripEventDrawingType.ExitVehicleAndReachedDestination))
                {
                    yTranslation = ownTranslationY + (_drawingHelper.ExitVehicleCircleCenterY - alignmentDifference);
                }

                if (yTranslation != double.MaxValue)
                {
                    if (viewToBeAligned != null)
                    {
                        viewToBeAligned.TranslationY += yTranslation - appliedTranslation;
                    }
                    else
                    {
                        view.TranslationY += yTranslation - appliedTranslation;
                    }
                    appliedTranslation = yTranslation;
                }
            };


        }

        /// <summary>
        /// Translation must be set before the view is built so the fading offset reaches the
        /// drawing; the width comes from the same DrawingWidth resource as the grid column.
        /// </summary>
        private EvletroGeometry GetEvletroGeometry(double height, TripEventDrawingHelper.TripEventDrawingType drawingType, int translation)
        {

            _drawingHelper.Translation = translation;
            return _drawingHelper.GetTripVisualizationView((double)Application.Current.Resources["DrawingWidth"], height, drawingType);
        }

        /// <summary>
        /// A fresh helper per row, with customization applied before any drawing is requested from
        /// it.
        /// </summary>
        private void InitDrawingHelper()
        {
            _drawingHelper = new TripEventDrawingHelper();

            CustomizeDrawingHelper();
        }

        /// <summary>
        /// When color customization is on and MotColors has an entry for the line's MotTypeOrCode,
        /// that entry replaces the primary color; otherwise the helper keeps its own.
        /// </summary>
        protected virtual void CustomizeDrawingHelper()
        {
            if (AppConfig.Instance.Drawing_CustomizeColors)
            {
                if (AppConfig.Instance.MotColors.TryGetValue(_departure.Line.MotTypeOrCode, out var color))
                {
                    var newPrimaryColor = Color.FromRgb(color.Red, color.Green, color.Blue);
                    _drawingHelper.ColorMotPrimary = newPrimaryColor;
                }
            }
        }

        /// <summary>
        /// One stop gives FirstAndLastAtOnce; the first of several gives the fading pass-through
        /// type in fading mode, else EnterVehicle; the last gives ExitVehicleAndReachedDestination;
        /// all others give PassThrough. Stops are matched to first and last with ==.
        /// </summary>
        protected virtual TripEventDrawingHelper.TripEventDrawingType GetTripEventDrawingType()
        {
            // Type
            TripEventDrawingHelper.TripEventDrawingType drawingType;

            if (_departure.NextStops.First() == _currentOdv)
            {
                if (_departure.NextStops.Last() == _currentOdv)
                {
                    drawingType = TripEventDrawingHelper.TripEventDrawingType.DepartureDetailFirstAndLastAtOnce;
                }
                else if (AppConfig.Instance.DepartureDetailVisualization_IsFadingModeEnabled)
                {
                    drawingType = TripEventDrawingHelper.TripEventDrawingType.PassThroughStopVehicleFading;
                }
                else
                {
                    drawingType = TripEventDrawingHelper.TripEventDrawingType.EnterVehicle;
                }
            }
            else if (_departure.NextStops.Last() == _currentOdv)
            {
                drawingType = TripEventDrawingHelper.TripEventDrawingType.ExitVehicleAndReachedDestination;
            }
            else
            {
                drawingType = TripEventDrawingHelper.TripEventDrawingType.PassThrough;
            }

            return drawingType;
        }

        protected virtual View GetTimeView(TripEventDrawingHelper.TripEventDrawingType drawingType)
        {
            // Real time is shown only for a monitored, not canceled departure whose real and
            // planned times are both set, meaning neither -1 nor 0.
            if (_departure.IsRealtimeMonitored
                    && !_departure.IsCanceled
                    && _currentOdv.RealTime != -1
                    && _currentOdv.PlannedTime != -1
                    && _currentOdv.RealTime != 0
                    && _currentOdv.PlannedTime != 0)
            {
                RealtimeCustomizer realtimeCustomizer = CompanionAppConfig.Instance.RealtimeCustomizer;
                // Delay passed to the customizer for the delay label and time color.
                var minutes = DateTimeHelper.GetMinutes(_currentOdv.RealTime - _currentOdv.PlannedTime);

                var container = new StackLayout();

                // If the configured display type is neither planned nor realtime, this empty label
                // stays in place.
                View timeLabel = new Label();
                if (AppConfig.Instance.Departures_RealtimeDisplayConfig.TimeDisplayType
                    .Equals(TimeDisplayType.PlannedTime))
                {
                    timeLabel = GetPlannedTimeView();
                }
                else if (AppConfig.Instance.Departures_RealtimeDisplayConfig.TimeDisplayType
                    .Equals(TimeDisplayType.Realtime))
                {
                    timeLabel = GetRealTimeView(minutes, realtimeCustomizer);
                }
                container.Children.Add(timeLabel);

                if (AppConfig.Instance.Departures_RealtimeDisplayConfig.ShowDelayBelowTime)
                {
                    var delayLabel = realtimeCustomizer.GetRealtimeLabel(minutes);
                    container.Children.Add(delayLabel);
                }

                // Aligns by the time label's height but moves the whole container, so the delay
                // label moves with it.
                SetViewAlignment(timeLabel, drawingType, container);
                return container;
            }

            // Fallback shows the planned time and aligns the label itself.
            View realTimeLabel = GetPlannedTimeView();
            SetViewAlignment(realTimeLabel, drawingType);
            return realTimeLabel;
        }

        protected virtual View GetRealTimeView(int minutes, RealtimeCustomizer realtimeCustomizer)
        {
            // -1 means no real time, giving an empty label.
            if (_currentOdv.RealTime == -1)
            {
                return new Label();
            }
            Label timeLabel = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Text = DateTimeHelper.GetTimeString(_currentOdv.RealTime, true),
                Margin = EvletroThickness.Thickness(0, 0, 10, 0)
            };
            var timeLabelView = timeLabel;
            // When enabled, the realtime customizer picks the text color from the delay.
            if (AppConfig.Instance.Departures_RealtimeDisplayConfig.UseColoredTimeLabel)
            {
                timeLabelView.SetValue(Label.TextColorProperty, realtimeCustomizer.GetRealtimeColor(minutes));
            }
            AccessibilityExtension.SetAutomationProperties(timeLabel, "DepartureDetailView.View.DetailView.Label.Time");
            return timeLabelView;
        }

        protected virtual View GetPlannedTimeView()
        {
            // -1 means no planned time, giving an empty label.
            if (_currentOdv.PlannedTime == -1)
            {
                return new Label();
            }
            Label plannedTimeLabel = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Start,
                Text = DateTimeHelper.GetTimeString(_currentOdv.PlannedTime, true),
                Margin = EvletroThickness.Thickness(0, 0, 10, 0)
            };
            AccessibilityExtension.SetAutomationProperties(plannedTimeLabel, "DepartureDetailView.View.DetailView.Label.Time");
            return plannedTimeLabel;
        }

        protected virtual View GetStopLabel()
        {
            // The bottom margin of 15 adds vertical space below each stop name.
            Label nameLabel = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Text = _currentOdv.FullName,
                VerticalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(10, 0, 10, 15),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            AccessibilityExtension.SetAutomationProperties(nameLabel, "DepartureDetailView.View.DetailView.Label.StopName");

            return nameLabel;
        }

        /// <summary>
        /// Wraps the stop label in a tappable container that opens a context menu for that stop.
        /// </summary>
        private View GetStopLabelGestureRecognizer(View stopName)
        {
            var stopNameWrapper = new ContentView()
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(0, 0, 0, 15)
            };

            // Copied to a local because _currentOdv changes as later rows are built, while the tap
            // handler runs later and must see this row's stop.
            Odv currentOdv = _currentOdv;

            var tapGestureRecognizer = new TapGestureRecognizer();
            // Each tap creates a new context menu and forwards its events as raised by this view.
            tapGestureRecognizer.Tapped += (s1, e1) =>
            {
                var contextMenu = DepartureDetailContextMenu.CreateInstance(currentOdv, _departure);

                contextMenu.ContextMenuEventTriggered += (s2, e2) =>
                {
                    ContextMenuEventTriggered?.Invoke(this, e2);
                };
            };



            stopNameWrapper.Content = stopName;
            stopNameWrapper.GestureRecognizers.Add(tapGestureRecognizer);
            return stopNameWrapper;
        }

        /// <summary>
        /// Re-raises a context menu event with this view as the sender.
        /// </summary>
        public void OnContextMenuEventTriggered(Object source, EvletroEventArgs.EvletroEventArgs args)
        {
            ContextMenuEventTriggered?.Invoke(this, args);
        }
    }
}
