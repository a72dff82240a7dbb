/*
 * Builds the view for one trip event in the trip detail screen: a three-column grid with the time,
 * the route geometry and an instruction block chosen by the event type. GetTripEventView is the
 * entry point; it works out the event type, then builds the grid, then fills it, in that order,
 * because the accessibility text and every view builder read that type. Child events are turned
 * into their own visualizers through CreateInstance and wrapped in hidden content views, so a
 * caller can show them later. The geometry column is rebuilt each time the grid changes size.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Views;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public partial class TripEventVisualizer
    {
        /// <summary>
        /// Column positions in the parent grid; they hold their values only after InitParentLayout
        /// has run, and AddContentToParentLayout relies on that.
        /// </summary>
        protected int _columnIndexTime;
        protected int _columnIndexEvletroGeometry;
        protected int _columnIndexText;
        protected TripEventDrawingHelper.TripEventDrawingType _tripVisualizationType;

        protected TripEvent _tripEvent;
        protected Grid _wrapperGridParent;
        protected TripEventType _tripEventType;
        protected ITripEventListener _tripEventListener;
        protected HighlightParameters _highlightParameters;

        /// <summary>
        /// Extender state; the extender view itself is built by GetExtenderView, which this file
        /// calls only for events with child events.
        /// </summary>
        protected Image _extendImage;
        protected string _extenderState;
        protected string _extenderAccessibilityText = "";
        protected Grid _extenderGrid;

        protected TripEventVisualizerParameters _parameters;



        /// <summary>
        /// Horizontal and vertical spacings, in layout units, used for the margins of the
        /// instruction blocks.
        /// </summary>
        protected int _spacerInstructionViewLeft = 15;
        protected int _spacerInstructionViewRight = 15;
        protected int _spacerInsructionViewSmall = 5;
        protected int _spacerInsructionViewMedium = 10;
        protected int _spacerInsructionViewLarge = 15;

        /// <summary>
        /// Top margins per instruction kind; the negative values pull a block upward so its first
        /// line sits closer to the time and geometry in the other columns.
        /// </summary>
        protected int _StartEndWalkThicknessTop = -3;
        protected int _ExitEnterVehicleThicknessTop = 2;
        protected int _TurnInstructionThicknessTop = -5;
        protected int _PassThroughThicknessTop = -2;

        /// <summary>
        /// Field initializers run on every construction, so Application.Current and these resource
        /// keys must be available before any visualizer is created; the 'as' cast leaves the style
        /// null if the resource is not a Style.
        /// </summary>
        protected Style _labelNormalStyleForTripDetails = Application.Current.Resources["LabelMediumStyle"] as Style;
        protected Style _labelSmallStyleForTripDetails = Application.Current.Resources["LabelSmallStyle"] as Style;

        protected Thickness _labelImageMargin = EvletroThickness.Thickness(5, 0, 0, 0);
        /// <summary>
        /// Fixed width of the time column, used as the first column definition in InitParentLayout.
        /// </summary>
        protected int _timeViewWidth = 44;

        /// <summary>
        /// The set of turn instruction codes, kept as plain strings.
        /// </summary>
        private List<string> _walkInstructions = new List<string>
        {
           "RIGHT", "LEFT", "STRAIGHT", "SHARP_LEFT", "SHARP_RIGHT", "SLIGHT_LEFT", "SLIGHT_RIGHT", "ENTER", "LEAVE", "CONTINUE", "CUSTOM"
        };

        /// <summary>
        /// Per-event output lists; the child list below is filled by AddContentToParentLayout, one
        /// entry for each child event that produced a view.
        /// </summary>
        public List<TripEvent> AccordingTripEvents { get; private set; } = new List<TripEvent>();
        public List<TripDetailContentView.TripEventToViewAssignment> TripEventToViewAssignmentsForChilds { get; set; } = new List<TripDetailContentView.TripEventToViewAssignment>();
        /// <summary>
        /// These flags default to true but are always replaced from the parameters in the
        /// constructor.
        /// </summary>
        protected bool _isContextMenuEnabled = true;
        protected bool _tripPageFeaturesEnabled = true;
        protected bool _showBookingOnDemandButton = true;
        /// <summary>
        /// Null until the event turns out to have child events; then it holds one hidden
        /// ContentView per child that produced a view.
        /// </summary>
        public List<View> ChildViews { get; set; }

        /// <summary>
        /// Creates a visualizer of the type held in TEMPLATE_TYPE through reflection, so child
        /// events get the same visualizer type as their parent; that type must have a public
        /// constructor taking exactly these three arguments, or Activator throws.
        /// </summary>
        public static TripEventVisualizer CreateInstance(TripEvent tripEvent, ITripEventListener tripEventListener, TripEventVisualizerParameters parameters)
        {
            return (TripEventVisualizer)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { tripEvent, tripEventListener, parameters });
        }

        /// <summary>
        /// Copies the options it needs out of the parameters; parameters must not be null, since
        /// its members are read here, and it is kept whole so child visualizers receive the same
        /// options.
        /// </summary>
        public TripEventVisualizer(TripEvent tripEvent, ITripEventListener tripEventListener, TripEventVisualizerParameters parameters)
        {
            this._tripEvent = tripEvent;
            this._tripEventListener = tripEventListener;
            this._parameters = parameters;
            _showBookingOnDemandButton = parameters.ShowBookingOnDemandButton;
            _highlightParameters = parameters.HighlightParameters;
            _isContextMenuEnabled = parameters.EnableContextMenu;
            _tripPageFeaturesEnabled = parameters.EnableTripPageFeatures;
        }

        /// <summary>
        /// Returns the finished grid, or null when there is no event or its type cannot be
        /// resolved; callers must handle null.
        /// </summary>
        public View GetTripEventView()
        {

            if (_tripEvent == null)
            {
                return null;
            }
            // Must run first: the Unknown check, the automation text made in InitParentLayout and
            // every instruction builder depend on _tripEventType.
            SetTripEventType();

            if (_tripEventType.Equals(TripEventType.Unknown))
            {
                return null;
            }

            InitParentLayout();
            AddContentToParentLayout();

            return _wrapperGridParent;
        }

        /// <summary>
        /// Fills the grid built by InitParentLayout: time in column 0, instruction in column 2,
        /// geometry in column 1 once the grid has a size, then hidden views for any child events.
        /// </summary>
        protected virtual void AddContentToParentLayout()
        {
            if (ShowTimeView())
            {
                _wrapperGridParent.Children.Add(GetTimeView(), _columnIndexTime, 0);
            }

            View instructionView = GetInstructionView();
            if (instructionView != null)
            {
                _wrapperGridParent.Children.Add(instructionView, _columnIndexText, 0);
            }
               // Holds the geometry view added last, shared with the handler below so each size
               // change can replace it instead of stacking another view in the same cell.
               View addedGeometryView = null;
               _wrapperGridParent.SizeChanged += new EventHandler((o, e) =>
               {
                   // The geometry is drawn only when the event type maps to a drawing type;
                   // otherwise column 1 stays empty.
                   if (CanConvertTripTypeToTripVisualizationType())
                   {
                       if (addedGeometryView != null)
                       {
                           // Without this removal, every size change would add one more geometry
                           // view on top of the previous ones.
                           _wrapperGridParent.Children.Remove(addedGeometryView);
                       }
                       View evletroGeometryView = GetEvletroGeometryView();
                       _wrapperGridParent.Children.Add(evletroGeometryView, _columnIndexEvletroGeometry, 0);
                       addedGeometryView = evletroGeometryView;
                   }
               });

            if (HasChildEvents())
            {
                ChildViews = new List<View>();

                // Each child gets its own visualizer from CreateInstance with the same listener
                // and parameters, and its view starts invisible; children whose view comes back
                // null are skipped, so ChildViews and the assignment list can be shorter than
                // ChildEvents.
                for (int i = 0; i < this._tripEvent.ChildEvents.Count; i++)
                {
                    TripEvent childEvent = this._tripEvent.ChildEvents[i];

                    TripEventVisualizer childTripEventVisualizer = CreateInstance(childEvent, this._tripEventListener, this._parameters);
                    ContentView contentView = new ContentView
                    {
                        IsVisible = false
                    };
                    contentView.Content = childTripEventVisualizer.GetTripEventView();

                    if (contentView.Content != null)
                    {
                        this.ChildViews.Add(contentView);
                        TripEventToViewAssignmentsForChilds.Add(new TripDetailContentView.TripEventToViewAssignment()
                        {
                            TripEvents = new List<TripEvent>() { this._tripEvent.ChildEvents[i] },
                            ContentView = contentView,
                            TripEventVisualizer = childTripEventVisualizer
                        });
                    }
                }
            }
            else
            {
               // For an event with no children the grid gets the same automation id and name
               // again, now that its content has been added.
               this._wrapperGridParent.SetAutomationProperties("ContentView.View.SingleTripEvent", CreateAutomationNameText());
            }
        }

        /// <summary>
        /// Three columns: fixed time width, geometry width from the "DrawingWidth" resource, which
        /// must be a boxed double for the cast to succeed, and the text column taking the remaining
        /// space.
        /// </summary>
        protected virtual void InitParentLayout()
        {
            _wrapperGridParent = new Grid();
            // The grid itself is hidden from the accessibility tree; the instruction views mark
            // themselves as accessible and carry the spoken text.
            _wrapperGridParent.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            _wrapperGridParent.SetAutomationProperties("ContentView.View.SingleTripEvent", CreateAutomationNameText());
            _wrapperGridParent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(_timeViewWidth) });
            _wrapperGridParent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength((double)Application.Current.Resources["DrawingWidth"]) });
            _wrapperGridParent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            _columnIndexTime = 0;
            _columnIndexEvletroGeometry = 1;
            _columnIndexText = 2;
        }

        /// <summary>
        /// Builds the spoken text for the event by taking a localized template for its type and
        /// replacing placeholders such as -time-, -name-, -lineName- and -direction- with the
        /// event's values. For example, with a template "-time- -name-", realtime "10:05" and
        /// location "Main St" the result is "10:05 Main St". Note text is appended when notes
        /// exist, and a button role word when the context menu is on. Unsupported types and any
        /// exception give null.
        /// </summary>
        protected virtual string CreateAutomationNameText()
        {
            try
            {
                string automationName = "";
                // Time values always come from this helper, so the spoken time is the realtime
                // string for the event type.
                TripEventTimeHelper tripEventTimeHelper = TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);

                if (_tripEventType.Equals(TripEventType.StartWalk))
                {
                    automationName = I18n.Get("Accessibility_Template_TripDetails_StartWalk");
                    automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    // Start and exit-with-walk style events name the predecessor's location, since
                    // the place they describe is where the previous leg ended.
                    automationName = automationName.Replace("-name-", _tripEvent.Predecessor.Location.FullNameWithPlatform);

                }
                else if (_tripEventType.Equals(TripEventType.TurnInstructionWalk) || _tripEventType.Equals(TripEventType.TurnInstructionDriving))
                {
                    automationName = GetWalkInstructionString();

                }
                else if (_tripEventType.Equals(TripEventType.EnterVehicle))
                {
                    // Line and direction are spoken only when both are present and non-empty;
                    // otherwise the shorter template with name and time is used.
                    if (_tripEvent.Line.Name != null && _tripEvent.Line.Name != "" && _tripEvent.TowardsText != null && _tripEvent.TowardsText != "")
                    {
                        automationName = I18n.Get("Accessibility_Template_TripDetails_EnterVehicleWithLineAndDirection");
                        automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                        automationName = automationName.Replace("-name-", _tripEvent.Location.FullNameWithPlatform);
                        automationName = automationName.Replace("-lineName-", _tripEvent.Line.Name);
                        automationName = automationName.Replace("-direction-", _tripEvent.TowardsText);
                    }
                    else
                    {
                        automationName = I18n.Get("Accessibility_Template_TripDetails_EnterVehicle");
                        automationName = automationName.Replace("-name-", _tripEvent.Location.FullNameWithPlatform);
                        automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    }

                }
                else if (_tripEventType.Equals(TripEventType.ExitVehicleAndReachedDestination))
                {
                    automationName = I18n.Get("Accessibility_Template_TripDetails_ExitVehicleAndReachedDestination");
                    automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    automationName = automationName.Replace("-name-", _tripEvent.Predecessor.Location.FullNameWithPlatform);

                }
                else if (_tripEventType.Equals(TripEventType.ExitVehicleAndWalk))
                {
                    automationName = I18n.Get("Accessibility_Template_TripDetails_ExitVehicleAndWalk");
                    automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    automationName = automationName.Replace("-name-", _tripEvent.Predecessor.Location.FullNameWithPlatform);

                }
                else if (_tripEventType.Equals(TripEventType.ExitVehicleAndInterchange))
                {
                    automationName = I18n.Get("Accessibility_Template_TripDetails_ExitVehicleAndInterchange");
                    automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    automationName = automationName.Replace("-name-", _tripEvent.Location.FullNameWithPlatform);

                }
                else if (_tripEventType.Equals(TripEventType.ConnectionInfo98))
                {
                    automationName = I18n.Get("Accessibility_Template_TripDetails_ConnectionInfo98");
                    automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    automationName = automationName.Replace("-name-", _tripEvent.Predecessor.Location.FullNameWithPlatform);

                }
                else if (_tripEventType.Equals(TripEventType.EndWalkAndReachedDestination))
                {
                    automationName = I18n.Get("Accessibility_Template_TripDetails_EndWalkAndReachedDestination");
                    automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    // This template uses the -destination- placeholder rather than -name-.
                    automationName = automationName.Replace("-destination-", _tripEvent.Predecessor.Location.FullNameWithPlatform);

                }
                else if (_tripEventType.Equals(TripEventType.PassThroughStopVehicle))
                {
                    automationName = I18n.Get("Accessibility_Template_TripDetails_PassThroughStopVehicle");
                    automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    automationName = automationName.Replace("-stopName-", _tripEvent.Location.FullNameWithPlatform);

                }
                else if (_tripEventType.Equals(TripEventType.ConnectionInfo97))
                {
                    // Both line name and towards text must be non-empty to choose the template
                    // with the line number.
                    if (_tripEvent.Line.Name != null && _tripEvent.Line.Name != "" && _tripEvent.TowardsText != null && _tripEvent.TowardsText != "")
                    {
                        automationName = I18n.Get("Accessibility_Template_TripDetails_ConnectionInfo97WithLineNumber");
                        automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                        automationName = automationName.Replace("-name-", _tripEvent.Location.FullNameWithPlatform);
                        automationName = automationName.Replace("-lineName-", _tripEvent.Line.Name);
                    }
                    else
                    {
                        automationName = I18n.Get("Accessibility_Template_TripDetails_ConnectionInfo97");
                        automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                        automationName = automationName.Replace("-name-", _tripEvent.Location.FullNameWithPlatform);
                    }

                }
                else if (_tripEventType.Equals(TripEventType.EnterDriving))
                {
                    automationName = I18n.Get("Accessibility_Template_TripDetails_EnterDriving");
                    automationName = automationName.Replace("-time-", tripEventTimeHelper.GetRealtimeAsString());
                    automationName = automationName.Replace("-name-", _tripEvent.Location.FullNameWithPlatform);

                }
                else
                {
                    // Any type not listed above has no spoken text.
                    return null;
                }

                // event with note
                if (_tripEvent.Notes != null && _tripEvent.Notes.Count > 0)
                {
                    // Notes are appended after a single space to the type-specific text.
                    automationName = automationName + " " + GetNoteText();
                }

                if (_isContextMenuEnabled)
                {
                    automationName = automationName + " " + I18n.Get("Accessibility_Role_Button");
                }

                return automationName;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Stacks the time label, an optional realtime label and an optional mode-of-transport icon
        /// in column 0.
        /// </summary>
        protected virtual View GetTimeView()
        {
            TripEventTimeHelper tripEventTimeHelper = TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);
            StackLayout timeViewWrapperLayout = new StackLayout { Spacing = 0.0 };
            timeViewWrapperLayout.SetAutomationProperties("ContentView.View.Time");

            if (tripEventTimeHelper.ShowTime())
            {
                Label timeLabel = tripEventTimeHelper.GetTimeLabel();
                if (this.IsHighlighted())
                {
                    timeLabel.BackgroundColor = _highlightParameters.HighlightColor;
                }

                // The margin depends on the measured label height, so it can only be set once
                // layout has given the label its size, and it is recomputed on each change.
                timeLabel.SizeChanged += new EventHandler((s, e) =>
                {
                    var tripEventTimeLabelHeight = timeLabel.Height;
                    timeViewWrapperLayout.Margin = this.GetThicknessForTimeLabelAligning(tripEventTimeLabelHeight);
                });
                timeViewWrapperLayout.Children.Add(timeLabel);
            }

            // The realtime label appears only when the helper wants it below the planned time and
            // realtime data is monitored.
            if (tripEventTimeHelper.ShowRealtimeBelowPlannedTime() && tripEventTimeHelper.IsRealtimeMonitored())
            {
                // For events flagged IsITEvent the realtime label is shown only if
                // HasPTEventBefore is set; every other event shows it.
                if (!_tripEvent.IsITEvent || _tripEvent.HasPTEventBefore)
                {
                    timeViewWrapperLayout.Children.Add(tripEventTimeHelper.GetRealtimeTimeLabel());
                }
            }
            if (ShowMotIcon())
            {
                timeViewWrapperLayout.Children.Add(GetMotIcon());
            }
            return timeViewWrapperLayout;
        }

        /// <summary>
        /// Dispatches on the event type to the matching instruction builder; types without a
        /// builder return null, and AddContentToParentLayout then leaves column 2 empty.
        /// </summary>
        protected virtual View GetInstructionView()
        {
            if (_tripEventType.Equals(TripEventType.StartWalk))
            {
                return GetStartWalkInstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.TurnInstructionWalk) || _tripEventType.Equals(TripEventType.TurnInstructionDriving))
            {
                return GetTurnInstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.EnterVehicle))
            {
                return GetEnterVehicleInstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.ExitVehicleAndReachedDestination))
            {
                return GetExitVehicleAndReachedDestinationInstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.ExitVehicleAndWalk))
            {
                return GetExitVehicleAndWalkInstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.ExitVehicleAndInterchange))
            {

               // In the case where the interchange is going to occur at the same platform, the 'exit vehicle and walk' instruction should not be displayed
                if (_tripEvent.Successor != null && _tripEvent.Location.Equals(_tripEvent.Successor.Location) && string.Equals(_tripEvent.Location.PlatformString, _tripEvent.Successor.Location.PlatformString))
                {
                    return GetExitVehicleInstructionView();
                }
                else
                {
                    return GetExitVehicleAndWalkInstructionView();
                } 
            }
            else if (_tripEventType.Equals(TripEventType.ConnectionInfo98))
            {
                return GetConnectionInfo98InstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.EndWalkAndReachedDestination))
            {
                return GetEndWalkAndReachedDestinationInstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.PassThroughStopVehicle))
            {
                return GetPassThroughStopVehicleInstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.ConnectionInfo97))
            {
                return GetConnectionInfo97InstructionView();
            }
            else if (_tripEventType.Equals(TripEventType.EnterDriving))
            {
                return GetEnterDrivingInstructionView();
            }
            return null;
        }
        
        /// <summary>
        /// Nests three layouts: the outer one takes the tap gesture, the extender and the margin;
        /// the middle one adds note and report indicators; the inner one takes the highlight
        /// background and the location, description, line and direction labels.
        /// </summary>
        protected virtual View GetConnectionInfo97InstructionView()
        {
            StackLayout wrapperLayout = new StackLayout
            {
                Spacing = 0.0
            };

          
            wrapperLayout.SetAutomationProperties("ContentView.View.ConnectionInfo97Instruction");
            StackLayout wrapperLayoutForHighlights = new StackLayout
            {
                Spacing = 0.0
            };

            wrapperLayout.Children.Add(wrapperLayoutForHighlights);
            // The tap is bound to this event itself, unlike the end walk view, which binds it to
            // the predecessor.
            this.AddTapGestureRecognizerToView(wrapperLayout, _tripEvent);
           
            StackLayout wrapperLayoutForHighlighting = new StackLayout
            {
                Spacing = 0.0,
                HorizontalOptions = LayoutOptions.Start
            };
            wrapperLayoutForHighlighting.SetAutomationProperties("ContentView.View.ConnectionInfo97Instruction.View.WrapperLayoutForHighlighting");

            wrapperLayoutForHighlights.Children.Add(wrapperLayoutForHighlighting);

            if (IsHighlighted())
            {
                wrapperLayoutForHighlighting.BackgroundColor = _highlightParameters.HighlightColor;
            }

            Label locationName = GetLocationNameLabel();
            wrapperLayoutForHighlighting.Children.Add(locationName);
            // The margin is applied once the location label has been laid out: 15 left, 0 top, 15
            // right and 5 bottom with the default spacings.
            locationName.SizeChanged += new EventHandler((s, e) =>
            {
                var height = locationName.Height;
                wrapperLayout.Margin = EvletroThickness.Thickness(this._spacerInstructionViewLeft, 0, this._spacerInstructionViewRight, this._spacerInsructionViewSmall);
            });

            Label labelDescription = new Label
            {
                Text = I18n.Get("TripDetail_ConnectionInfo97"),
                Style = _labelSmallStyleForTripDetails
            };

            labelDescription.SetAutomationProperties("ContentView.View.ConnectionInfo97Instruction.Label.Description");

            wrapperLayoutForHighlighting.Children.Add(labelDescription);

            WrapLayout wrapperLayoutForLineAndDirection = new WrapLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalSpacing = 0,
                Margin = EvletroThickness.Thickness(0, 5, 0, 0)
            };
            wrapperLayoutForLineAndDirection.SetAutomationProperties("ContentView.View.ConnectionInfo97Instruction.View.LineAndDirection");

            // Line name and direction are each optional; the wrapping row is added only if at
            // least one of them produced a label.
            if (_tripEvent.Line.Name != null && _tripEvent.Line.Name != "")
            {
                Label labelLineName = new Label
                {
                    Text = _tripEvent.Line.Name,
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailLineNameTextColor"],
                    FontAttributes = FontAttributes.Bold
                };
                labelLineName.SetAutomationProperties("ContentView.View.ConnectionInfo97Instruction.View.LineAndDirection.Label.LineName");
                wrapperLayoutForLineAndDirection.Children.Add(labelLineName);
            }

            if (_tripEvent.TowardsText != null && _tripEvent.TowardsText != "")
            {
                Label labelTowards = new Label
                {
                    Text = I18n.Get("TripDetail_Direction") + " " + _tripEvent.TowardsText,
                    Style = _labelSmallStyleForTripDetails
                };
                labelTowards.SetAutomationProperties("ContentView.View.ConnectionInfo97Instruction.View.LineAndDirection.Label.Towards");
                wrapperLayoutForLineAndDirection.Children.Add(labelTowards);
            }

            if (wrapperLayoutForLineAndDirection.Children.Count > 0)
            {
                wrapperLayoutForHighlighting.Children.Add(wrapperLayoutForLineAndDirection);
            }

            // add notes view if event has messages
            if (_tripEvent.Notes != null && _tripEvent.Notes.Count > 0)
            {
                // Indicators go into the middle layout, so they sit below the highlighted block
                // and outside its background.
                wrapperLayoutForHighlights.Children.Add(GetNoteIndicatorView());
            }

            if (_tripEvent.Reports != null && _tripEvent.Reports.Count > 0)
            {
                wrapperLayoutForHighlights.Children.Add(GetReportIndicatorView());
            }

            // add extender view
            if (HasChildEvents())
            {
                // On iOS the middle layout also gets the full spoken text when an extender
                // follows.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    wrapperLayoutForHighlights.SetAutomationProperties(null, CreateAutomationNameText());
                }
                wrapperLayout.Children.Add(GetExtenderView());
            }

            // The outer layout is the accessible element and carries the text from
            // CreateAutomationNameText, which can be null when that method fails.
            wrapperLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            wrapperLayout.SetAutomationProperties("TripEventVisualizer.Wrapper.StartWalk", CreateAutomationNameText());
            return wrapperLayout;
        }

        /// <summary>
        /// Shows only the predecessor's location name, since the walk ends where the previous leg's
        /// location lies; the negative top margin pulls it up toward the time column.
        /// </summary>
        protected virtual View GetEndWalkAndReachedDestinationInstructionView()
        {
            StackLayout endWalkReachedDestinationWrapperLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(this._spacerInstructionViewLeft, this._StartEndWalkThicknessTop, _spacerInstructionViewRight, _spacerInsructionViewSmall)
            };

            if (this.IsHighlighted())
            {
                endWalkReachedDestinationWrapperLayout.BackgroundColor = _highlightParameters.HighlightColor;
            }

            // The tap hands over the predecessor event, not this one.
            AddTapGestureRecognizerToView(endWalkReachedDestinationWrapperLayout, _tripEvent.Predecessor);

            Label labelLocationNamePrefix = GetLocationNamePredecessorLabel();


            endWalkReachedDestinationWrapperLayout.Children.Add(labelLocationNamePrefix);

            endWalkReachedDestinationWrapperLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // The spoken text is the visible location label text rather than the template text
            // from CreateAutomationNameText.
            endWalkReachedDestinationWrapperLayout.SetAutomationProperties("TripEventVisualizer.Wrapper.StartWalk", labelLocationNamePrefix.Text);

            return endWalkReachedDestinationWrapperLayout;
        }

        /// <summary>
        /// Shows the predecessor's location, its platform if it has one and the connection text,
        /// and builds the spoken text from the same label texts joined by commas; with a name, a
        /// platform and the text it becomes "name,platform,text," with a trailing comma.
        /// </summary>
        protected virtual View GetConnectionInfo98InstructionView()
        {
            string automationLabel = "";
            string textDelimiter = ",";
            StackLayout wrapperLayout = new StackLayout
            {
                Spacing = 0.0,
                Margin = EvletroThickness.Thickness(this._spacerInstructionViewLeft, this._ExitEnterVehicleThicknessTop, this._spacerInstructionViewRight, this._spacerInsructionViewLarge)
            };
            wrapperLayout.SetAutomationProperties("ContentView.View.ConnectionInfo98Instruction");
            // The context-menu gesture is attached only when the context menu is enabled in the
            // parameters.
            if (_isContextMenuEnabled)
            {
                wrapperLayout.GestureRecognizers.Add(GetGestureRecognizerForConnectionInfo98());
            }

            StackLayout wrapperLayoutForHighlighting = new StackLayout
            {
                Spacing = 0.0,
                HorizontalOptions = LayoutOptions.Start
            };
            wrapperLayoutForHighlighting.SetAutomationProperties("ContentView.View.ConnectionInfo98Instruction.View.WrapperLayoutForHighlighting");
            wrapperLayout.Children.Add(wrapperLayoutForHighlighting);

            if (IsHighlighted())
            {
                wrapperLayoutForHighlighting.BackgroundColor = _highlightParameters.HighlightColor;
            }

            Label predecessorLocationName = GetLocationNamePredecessorLabel();
            automationLabel = automationLabel + predecessorLocationName.Text + textDelimiter;
            wrapperLayoutForHighlighting.Children.Add(predecessorLocationName);

            // The platform label is added only for a non-null, non-empty platform string, so the
            // spoken text then has one part fewer.
            if (_tripEvent.Predecessor.Location.PlatformString != null && !_tripEvent.Predecessor.Location.PlatformString.Equals(""))
            {
                Label platformPredecessor = GetPlatformPredecessorLabel();
                automationLabel = automationLabel + platformPredecessor.Text + textDelimiter;
                platformPredecessor.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                platformPredecessor.SetAutomationProperties("ContentView.Label.Platform", _tripEvent.Predecessor.Location.PlatformString);

                wrapperLayoutForHighlighting.Children.Add(platformPredecessor);
            }

            Label labelTransferToConnectionValue = new Label
            {
                Margin = EvletroThickness.Thickness(0, 5, 0, 0),
                Text = I18n.Get("TripDetail_ConnectionInfo98"),
                Style = _labelSmallStyleForTripDetails
            };


            Label labelTransferToConnection = labelTransferToConnectionValue;
            automationLabel = automationLabel + labelTransferToConnection.Text + textDelimiter;
            labelTransferToConnection.SetAutomationProperties("ContentView.View.ExitVehicleAndWalkInstruction.Label.ConnectionInfo98");
            wrapperLayoutForHighlighting.Children.Add(labelTransferToConnection);

            wrapperLayoutForHighlighting.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // The highlighted inner layout is the accessible element, with the comma-joined text
            // built above.
            wrapperLayoutForHighlighting.SetAutomationProperties("", automationLabel);

            //add walking time and waiting time
            if (_tripEvent.Successor.ActionName.Equals("ENTER_VEHICLE") && _tripEvent.Duration > 0)
            {
                wrapperLayout.Children.Add(GetFootwalkLengthAndWaitingTimeView());

            }

            return wrapperLayout;
        }
    }

}
