/*
 * Builds the Xamarin.Forms rows of the trip detail view that describe getting off a vehicle,
 * walking on, and reaching the destination. Every builder reads the shared visualizer state: the
 * current `_tripEvent` with its `Predecessor` and `Successor`, the `_tripEventType`, and
 * `_highlightParameters`. Most rows follow one pattern. An outer `StackLayout` carries margins and
 * a tap recognizer. Inside it sit a merge layout and a highlight wrapper holding the location and
 * platform labels. Time hints from `TripEventTimeHelper` follow, then walk, note and day-change
 * elements. Some rows gather their visible texts into a single accessibility description on the
 * container, so screen readers announce the row as one unit.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public partial class TripEventVisualizer
    {

        /// <summary>
        /// Returns a tap recognizer for the connection info context menu. The choice depends only
        /// on the successor's action, and `Successor` is read without a null check, so this needs
        /// an event that has a successor.
        /// </summary>
        protected TapGestureRecognizer GetGestureRecognizerForConnectionInfo98()
        {
            //This is the case, when the TopSheet is for the footwalk, even when this footwalk is not physically available in the current tripEvent.
            //In other words, we are using the same connection info TopSheet for the footwalk away from the currently selected tripEvent, or, when it is not physically there.
            if (_tripEvent.Successor.CurrentAction.Equals(TripEvent.Action.WALK))
            {
                return CreateTapGestureRecognizerForContextMenu(_tripEvent.Successor);
            }

            // Any successor action other than `WALK` falls back to the predecessor event.
            return CreateTapGestureRecognizerForContextMenu(_tripEvent.Predecessor);
        }

        /// <summary>
        /// Builds the combined "exit vehicle, then walk" row: the exit location and platform, the
        /// time hints, then either an extender for child events or the walk duration or a plain
        /// footwalk label, and finally a day-change marker.
        /// </summary>
        protected virtual View GetExitVehicleAndWalkInstructionView()
        {
            // Outer container. It holds the merge layout and, only when there are child events,
            // the extender view stacked below that merge layout.
            var exitVehicleAndStartWalkInstructionView = new StackLayout
            {
                Spacing = 0,
                Margin = EvletroThickness.Thickness(_spacerInstructionViewLeft, _ExitEnterVehicleThicknessTop, _spacerInstructionViewRight, _spacerInsructionViewLarge)
            }
            .SetAutomationProperties("ContentView.View.ExitVehicleAndWalkInstruction");

            var exitVehicleAndStartWalkInstructionMergeView = new StackLayout
            {
                Spacing = 0
            };

            exitVehicleAndStartWalkInstructionView.Children.Add(exitVehicleAndStartWalkInstructionMergeView);

            // With `HorizontalOptions.Start` the wrapper sizes to its labels, so a highlight
            // background covers only the location name and platform, not the full row width.
            var wrapperLayoutForHighlightingView = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Start
            }
            .SetAutomationProperties("ContentView.View.ExitVehicleAndWalkInstruction.View.WrapperLayoutForHighlighting");

            exitVehicleAndStartWalkInstructionMergeView.Children.Add(wrapperLayoutForHighlightingView);

            // The exit part is tinted only when the highlighted event is an `EXIT_VEHICLE` action.
            // The walk part below checks for `WALK` on its own, so at most one of the two parts
            // gets the colour.
            if (IsHighlighted() && _highlightParameters.HighlightedTripEvent != null)
            {
                if (TripEvent.Action.EXIT_VEHICLE.Equals(_highlightParameters.HighlightedTripEvent.CurrentAction))
                {
                    wrapperLayoutForHighlightingView.BackgroundColor = _highlightParameters.HighlightColor;
                }
            }

            // Tapping anywhere in the row opens the context menu for the predecessor event,
            // treated as `StartWalk`.
            AddTapGestureRecognizerToView(exitVehicleAndStartWalkInstructionView, _tripEvent.Predecessor, TripEventType.StartWalk);

            Label locationNameLabel;
            // For an interchange the row names this event's own location. For every other type it
            // names the predecessor's location.
            if (_tripEventType.Equals(TripEventType.ExitVehicleAndInterchange))
            {
                locationNameLabel = GetLocationNameLabel();
            }
            else
            {
                locationNameLabel = GetLocationNamePredecessorLabel();
            }
            wrapperLayoutForHighlightingView.Children.Add(locationNameLabel);

            if (_tripEventType.Equals(TripEventType.ExitVehicleAndInterchange))
            {
                // A null or empty platform string adds no platform label at all.
                if (_tripEvent.Location.PlatformString != null && !_tripEvent.Location.PlatformString.Equals(""))
                {
                    // When `MotTypeOrCode` equals 101, the platform is shown through
                    // `GetPlatformSuccessorLabel`. Any other value uses `GetPlatformLabel`. Both
                    // read the platform from this event's location.
                    if (_tripEvent.Line.MotTypeOrCode.Equals(101))
                    {
                        Label platformSuccessorLabel = GetPlatformSuccessorLabel();
                        // Putting the label in the accessibility tree, with the platform string as
                        // its description, lets screen readers announce the platform separately.
                        platformSuccessorLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                        platformSuccessorLabel.SetAutomationProperties("ContentView.Label.Platform", _tripEvent.Location.PlatformString);
                        wrapperLayoutForHighlightingView.Children.Add(platformSuccessorLabel);
                    }
                    else
                    {
                        Label platformLabel = GetPlatformLabel();
                        platformLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                        platformLabel.SetAutomationProperties("ContentView.Label.Platform", _tripEvent.Location.PlatformString);
                        wrapperLayoutForHighlightingView.Children.Add(platformLabel);
                    }
                }
            }
            else
            {
                // Outside interchanges the platform comes from the predecessor, matching the
                // predecessor location name chosen above.
                if (_tripEvent.Predecessor.Location.PlatformString != null && !_tripEvent.Predecessor.Location.PlatformString.Equals(""))
                {
                    Label platformPredecessorLabel = GetPlatformPredecessorLabel();
                    platformPredecessorLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    platformPredecessorLabel.SetAutomationProperties("ContentView.Label.Platform", _tripEvent.Predecessor.Location.PlatformString);
                    wrapperLayoutForHighlightingView.Children.Add(platformPredecessorLabel);
                }
            }

            // The helper is built for this event and type. Its three hints are appended in a fixed
            // order (planned, on time, real-time status), and each one only when the helper
            // reports it should be shown.
            var timeHelper = TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);

            if (timeHelper.ShowPlannedTimeHint())
            {
                exitVehicleAndStartWalkInstructionMergeView.Children.Add(timeHelper.GetPlannedTimeHint());
            }

            if (timeHelper.ShowOnTimeHint())
            {
                exitVehicleAndStartWalkInstructionMergeView.Children.Add(timeHelper.GetOnTimeHint());
            }

            if (timeHelper.ShowRealTimeStatusHint())
            {
                exitVehicleAndStartWalkInstructionMergeView.Children.Add(timeHelper.GetRealTimeStatusHint());
            }

            // With child events, the walk duration and the footwalk label are not shown. A note
            // indicator may go into the merge layout, and the extender goes into the outer
            // container under it.
            if (HasChildEvents())
            {
                if (_tripEvent.Notes != null && _tripEvent.Notes.Count > 0)
                {
                    exitVehicleAndStartWalkInstructionMergeView.Children.Add(GetNoteIndicatorView());
                }

                exitVehicleAndStartWalkInstructionView.Children.Add(GetExtenderView());
            }
            else
            {
                // A positive duration shows the walk length, and possibly the waiting time. A zero
                // or negative duration falls back to the generic localized "Footwalk" text.
                if (_tripEvent.Duration > 0)
                {
                    var footwalkLengthAndWaitingTimeView = GetFootwalkLengthAndWaitingTimeView();

                    // The walk block is tinted only when the highlighted event's action is `WALK`,
                    // which separates it from the exit highlight above.
                    if (IsHighlighted() && _highlightParameters.HighlightedTripEvent != null)
                    {
                        if (TripEvent.Action.WALK.Equals(_highlightParameters.HighlightedTripEvent.CurrentAction))
                        {
                            footwalkLengthAndWaitingTimeView.BackgroundColor = _highlightParameters.HighlightColor;
                        }
                    }

                    exitVehicleAndStartWalkInstructionMergeView.Children.Add(footwalkLengthAndWaitingTimeView);

                    // In both walk branches the note indicator comes after the walk information.
                    if (_tripEvent.Notes != null && _tripEvent.Notes.Count > 0)
                    {
                        exitVehicleAndStartWalkInstructionMergeView.Children.Add(GetNoteIndicatorView());
                    }
                }
                else
                {
                    // Fallback label used when no walk duration is known. Its style, colour and
                    // top offset are set directly rather than taken from a helper.
                    var startWalkLabel = new Label { Text = I18n.Get("Footwalk") };
                    startWalkLabel.Style = _labelSmallStyleForTripDetails;
                    startWalkLabel.VerticalOptions = LayoutOptions.Center;
                    startWalkLabel.HorizontalOptions = LayoutOptions.Start;
                    startWalkLabel.Margin = EvletroThickness.Thickness(0, 5, 0, 0);
                    startWalkLabel.TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"];
                    startWalkLabel.SetAutomationProperties("ContentView.View.startWalkLabel");

                    if (IsHighlighted() && _highlightParameters.HighlightedTripEvent != null)
                    {
                        if (TripEvent.Action.WALK.Equals(_highlightParameters.HighlightedTripEvent.CurrentAction))
                        {
                            startWalkLabel.BackgroundColor = _highlightParameters.HighlightColor;
                        }
                    }

                    exitVehicleAndStartWalkInstructionMergeView.Children.Add(startWalkLabel);

                    if (_tripEvent.Notes != null && _tripEvent.Notes.Count > 0)
                    {
                        exitVehicleAndStartWalkInstructionMergeView.Children.Add(GetNoteIndicatorView());
                    }
                }
            }

            // The day-change marker is always the last element in the merge layout, after any walk
            // or note elements.
            if (IsDayChange())
            {
                exitVehicleAndStartWalkInstructionMergeView.Children.Add(GetDayChangeView());
            }

            return exitVehicleAndStartWalkInstructionView;
        }

        /// <summary>
        /// Builds the "exit vehicle" row without a walk part: the location, platform, time hints
        /// and day change. When the next event is at the same place, it also shows the waiting time
        /// until that next event.
        /// </summary>
        protected virtual View GetExitVehicleInstructionView()
        {
            var exitVehicleInstructionView = new StackLayout
            {
                Spacing = 0,
                Margin = EvletroThickness.Thickness(_spacerInstructionViewLeft, _ExitEnterVehicleThicknessTop, _spacerInstructionViewRight, _spacerInsructionViewLarge)
            }
            .SetAutomationProperties("ContentView.View.ExitVehicleInstruction");

            var exitVehicleInstructionMergeView = new StackLayout
            {
                Spacing = 0,
            };

            exitVehicleInstructionView.Children.Add(exitVehicleInstructionMergeView);

            var wrapperLayoutForHighlightingView = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Start
            }
            .SetAutomationProperties("ContentView.View.ExitVehicleInstruction.View.WrapperLayoutForHighlighting");

            exitVehicleInstructionMergeView.Children.Add(wrapperLayoutForHighlightingView);

            if (IsHighlighted() && _highlightParameters.HighlightedTripEvent != null)
            {
                if (TripEvent.Action.EXIT_VEHICLE.Equals(_highlightParameters.HighlightedTripEvent.CurrentAction))
                {
                    wrapperLayoutForHighlightingView.BackgroundColor = _highlightParameters.HighlightColor;
                }
            }

            // Uses the same tap target as the combined exit-and-walk row: the predecessor event as
            // `StartWalk`.
            AddTapGestureRecognizerToView(exitVehicleInstructionView, _tripEvent.Predecessor, TripEventType.StartWalk);

            Label locationNameLabel;
            if (_tripEventType.Equals(TripEventType.ExitVehicleAndInterchange))
            {
                locationNameLabel = GetLocationNameLabel();
            }
            else
            {
                locationNameLabel = GetLocationNamePredecessorLabel();
            }
            wrapperLayoutForHighlightingView.Children.Add(locationNameLabel);

            // Unlike the combined row, there is no `MotTypeOrCode` distinction here. An
            // interchange always uses `GetPlatformLabel`.
            if (_tripEventType.Equals(TripEventType.ExitVehicleAndInterchange))
            {
                if (_tripEvent.Location.PlatformString != null && !_tripEvent.Location.PlatformString.Equals(""))
                {
                    Label platformLabel = GetPlatformLabel();
                    platformLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    platformLabel.SetAutomationProperties("ContentView.Label.Platform", _tripEvent.Location.PlatformString);
                    wrapperLayoutForHighlightingView.Children.Add(platformLabel);
                }
            }
            else
            {
                if (_tripEvent.Predecessor.Location.PlatformString != null && !_tripEvent.Predecessor.Location.PlatformString.Equals(""))
                {
                    Label platformPredecessorLabel = GetPlatformPredecessorLabel();
                    platformPredecessorLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    platformPredecessorLabel.SetAutomationProperties("ContentView.Label.Platform", _tripEvent.Predecessor.Location.PlatformString);
                    wrapperLayoutForHighlightingView.Children.Add(platformPredecessorLabel);
                }
            }

            var timeHelper = TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);

            if (timeHelper.ShowPlannedTimeHint())
            {
                exitVehicleInstructionMergeView.Children.Add(timeHelper.GetPlannedTimeHint());
            }

            if (timeHelper.ShowOnTimeHint())
            {
                exitVehicleInstructionMergeView.Children.Add(timeHelper.GetOnTimeHint());
            }

            if (timeHelper.ShowRealTimeStatusHint())
            {
                exitVehicleInstructionMergeView.Children.Add(timeHelper.GetRealTimeStatusHint());
            }

            // In this row the day-change marker comes before the waiting-time line, so the waiting
            // line is the last element.
            if (IsDayChange())
            {
                exitVehicleInstructionMergeView.Children.Add(GetDayChangeView());
            }

            // The waiting line needs three things: a successor, a successor at the same location
            // according to `EqualsForEFA`, and the `TripDetails_ShowWaitingTimeOnInterchanges`
            // setting switched on. If any is missing, no waiting line is added.
            if (_tripEvent.Successor != null && _tripEvent.Location.EqualsForEFA(_tripEvent.Successor.Location) && AppConfig.Instance.TripDetails_ShowWaitingTimeOnInterchanges)
            {
                var footwalkWaitingTimeString = I18n.Get("TripDetail_WaitingDurationTemplate");
                // The waiting time is the successor time minus this event's time. For example,
                // times of 1000 and 700 give 300, which `GetDurationStringFromDuration` formats
                // and which replaces the "-Duration-" placeholder in the template.
                footwalkWaitingTimeString = footwalkWaitingTimeString.Replace("-Duration-", DateTimeHelper.GetDurationStringFromDuration(_tripEvent.Successor.Time - _tripEvent.Time));

                var footwalkWaitingTimeLabel = new Label
                {
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                    Text = footwalkWaitingTimeString
                };
                // The label joins the accessibility tree with its own text as the description.
                footwalkWaitingTimeLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                footwalkWaitingTimeLabel.SetAutomationProperties("ContentView.View.FootwalkLengthAndWaitingTime.Label.Waiting", footwalkWaitingTimeLabel.Text);

                exitVehicleInstructionMergeView.Children.Add(footwalkWaitingTimeLabel);
            }
            return exitVehicleInstructionView;
        }

        /// <summary>
        /// Builds a small vertical block with the walk duration and, when
        /// `ShowWaitingTimeInFootwalkInstruction` allows it, the waiting time. It returns the block
        /// as one accessible element.
        /// </summary>
        protected virtual StackLayout GetFootwalkLengthAndWaitingTimeView()
        {
            // Gathers the texts shown in the block so the container can carry them as one
            // accessibility description.
            var valid = "";

            var footwalkLengthAndWaitingTimeView = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Spacing = 0,
                Margin = EvletroThickness.Thickness(0, 10, 0, 0)
            }
            .SetAutomationProperties("ContentView.View.FootwalkLengthAndWaitingTime");

            var footwalkLengthOutput = I18n.Get("TripDetail_FootwalkDurationTemplate");
            footwalkLengthOutput = footwalkLengthOutput.Replace("-Duration-", DateTimeHelper.GetDurationStringFromDuration(_tripEvent.Duration));
            // After this step `valid` is the formatted footwalk text followed by ", ".
            valid += footwalkLengthOutput + ", ";

            var footwalkLengthLabel = new Label
            {
                Style = _labelSmallStyleForTripDetails,
                TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                Text = footwalkLengthOutput
            }
            .SetAutomationProperties("ContentView.View.FootwalkLengthAndWaitingTime.Label.Footwalk");

            footwalkLengthAndWaitingTimeView.Children.Add(footwalkLengthLabel);

            // The waiting line appears only when the waiting time computed from the predecessor
            // and successor times is positive, and the walk does not directly follow another walk.
            if (ShowWaitingTimeInFootwalkInstruction())
            {
                var footwalkWaitingTimeString = I18n.Get("TripDetail_WaitingDurationTemplate");
                footwalkWaitingTimeString = footwalkWaitingTimeString.Replace("-Duration-", DateTimeHelper.GetDurationStringFromDuration(GetWaitingTimeForFootwalkInstruction()));

                var footwalkWaitingTimeLabel = new Label
                {
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                    Text = footwalkWaitingTimeString
                };

                // With a waiting line, `valid` becomes the footwalk text, a comma, then the
                // waiting text. Without one it keeps its trailing ", ".
                valid += footwalkWaitingTimeString;

                // The label gets only an automation id here. Its text reaches screen readers
                // through the container description set below.
                footwalkWaitingTimeLabel.SetAutomationProperties("ContentView.View.FootwalkLengthAndWaitingTime.Label.Waiting");
                footwalkLengthAndWaitingTimeView.Children.Add(footwalkWaitingTimeLabel);
            }

            // The whole block is one accessible element whose description is the combined footwalk
            // and waiting text.
            footwalkLengthAndWaitingTimeView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            footwalkLengthAndWaitingTimeView.SetAutomationProperties("TripEventVisualizer.Wrapper.StartWalk", valid);

            return footwalkLengthAndWaitingTimeView;
        }

        /// <summary>
        /// Returns false for a walk that directly follows another walk, whatever the waiting time.
        /// Otherwise it returns true only when the computed waiting time is strictly positive, so
        /// zero and negative results hide the line.
        /// </summary>
        protected bool ShowWaitingTimeInFootwalkInstruction()
        {
            if (IsWalkAfterAnotherWalk())
            {
                return false;
            }

            if (GetWaitingTimeForFootwalkInstruction() > 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when this event is of type `StartWalk`, has a predecessor, and that
        /// predecessor's action is `WALK`. A missing predecessor gives false.
        /// </summary>
        private bool IsWalkAfterAnotherWalk()
        {
            if (_tripEventType.Equals(TripEventType.StartWalk) && _tripEvent.Predecessor != null)
            {
                if (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.WALK))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when a successor exists and its action is `WALK`. A missing successor gives false.
        /// </summary>
        private bool IsWalkAfterwards()
        {
            if (_tripEvent.Successor != null)
            {
                if (_tripEvent.Successor.CurrentAction.Equals(TripEvent.Action.WALK))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Waiting time is the gap between the predecessor and successor times, minus the walk
        /// duration. For example, with predecessor time 100, successor time 400 and duration 120
        /// the result is 180. Both neighbours must be set, since neither is null-checked here.
        /// </summary>
        protected long GetWaitingTimeForFootwalkInstruction()
        {
            return _tripEvent.Successor.Time - _tripEvent.Predecessor.Time - _tripEvent.Duration;
        }

        /// <summary>
        /// Builds the "start walk" row: the predecessor location name, a note indicator, then
        /// either an extender for child walk events, the walk duration block, or the generic
        /// footwalk label.
        /// </summary>
        protected virtual View GetStartWalkInstructionView()
        {
            var valid = "";

            var startWalkInstructionView = new StackLayout
            {
                Spacing = 0,
                Margin = EvletroThickness.Thickness(_spacerInstructionViewLeft, _StartEndWalkThicknessTop, _spacerInstructionViewRight, _spacerInsructionViewSmall)
            }.SetAutomationProperties("ContentView.View.StartWalkInstruction");

            var startWalkInstructionMergeView = new StackLayout
            {
                Spacing = 0
            };

            startWalkInstructionView.Children.Add(startWalkInstructionMergeView);

            // Each tap builds a new context menu for the predecessor event as `StartWalk`, passing
            // the page's enabled features.
            var tapGestureRecognizerStartWalk = new TapGestureRecognizer();
            tapGestureRecognizerStartWalk.Tapped += (s, e) =>
            {
                TripDetailContextMenu tripDetailContextMenuForStartWalk = TripDetailContextMenu.CreateInstance(_tripEvent.Predecessor, TripEventType.StartWalk, _tripPageFeaturesEnabled);
                // The handler is attached before `InitializeContextMenu` runs, so the menu is
                // already wired to this visualizer when it initialises.
                tripDetailContextMenuForStartWalk.ContextMenuEventTriggered += OnContextMenuEventTriggered; ;
                tripDetailContextMenuForStartWalk.InitializeContextMenu();
            };
            startWalkInstructionView.GestureRecognizers.Add(tapGestureRecognizerStartWalk);

            var wrapperLayoutForHighlightingView = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Start
            }
            .SetAutomationProperties("ContentView.View.StartWalkInstruction.View.WrapperLayoutForHighlighting");

            startWalkInstructionMergeView.Children.Add(wrapperLayoutForHighlightingView);

            // Unlike the exit rows, this highlight does not check the highlighted event's action.
            // Any highlight of this visualizer tints the location label.
            if (IsHighlighted())
            {
                wrapperLayoutForHighlightingView.BackgroundColor = _highlightParameters.HighlightColor;
            }

            var locationLabel = GetLocationNamePredecessorLabel();

            wrapperLayoutForHighlightingView.Children.Add(locationLabel);

            valid += GetLocationNamePredecessorLabel() + ", ";

            // Here the note indicator comes before the walk information. In the combined
            // exit-and-walk row it comes after.
            if (_tripEvent.Notes != null && _tripEvent.Notes.Count > 0)
            {
                startWalkInstructionMergeView.Children.Add(GetNoteIndicatorView());
            }

            // The extender is used only when there are child events and this event's own action is
            // `WALK`. Otherwise the duration decides between the duration block and the plain
            // label.
            if (_tripEvent.ChildEvents.Count > 0 && _tripEvent.CurrentAction.Equals(TripEvent.Action.WALK))
            {
                startWalkInstructionMergeView.Children.Add(GetExtenderView());
            }
            else
            {
                // This reuses the shared duration block, so the waiting-time rule in
                // `ShowWaitingTimeInFootwalkInstruction` also applies to start-walk rows.
                if (_tripEvent.Duration > 0)
                {
                    startWalkInstructionMergeView.Children.Add(GetFootwalkLengthAndWaitingTimeView());
                }
                else
                {
                    var startWalkLabel = new Label { Text = I18n.Get("Footwalk") };
                    startWalkLabel.Style = _labelSmallStyleForTripDetails;
                    startWalkLabel.VerticalOptions = LayoutOptions.Center;
                    startWalkLabel.Margin = EvletroThickness.Thickness(0, 5, 0, 0);
                    startWalkLabel.TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"];
                    startWalkLabel.SetAutomationProperties("ContentView.View.startWalkLabel");
                    startWalkInstructionMergeView.Children.Add(startWalkLabel);
                }
            }

            return startWalkInstructionView;
        }

        /// <summary>
        /// Builds the row for leaving the vehicle at the trip's end: the predecessor location and
        /// platform, the time hints and a day change. All its texts are folded into one
        /// accessibility description on the outer container.
        /// </summary>
        protected virtual StackLayout GetExitVehicleAndReachedDestinationInstructionView()
        {
            var valid = "";
            // Separator appended after every collected text, so the final description always ends
            // with a comma.
            var comma = ",";

            var exitVehicleAndReachedDestinationInstructionView = new StackLayout
            {
                Spacing = 0,
                Margin = EvletroThickness.Thickness(_spacerInstructionViewLeft, _ExitEnterVehicleThicknessTop, _spacerInstructionViewRight, _spacerInsructionViewLarge)
            }
            .SetAutomationProperties("ContentView.View.ExitVehicleAndReachedDestinationInstruction");

            // Here the merge layout is itself the highlight wrapper, so only the name and platform
            // are tinted. The time hints and day change are added to the outer container, outside
            // the highlight.
            var exitVehicleAndReachedDestinationMergeView = new StackLayout
            {
                Spacing = 0,
                HorizontalOptions = LayoutOptions.Start
            }
            .SetAutomationProperties("ContentView.View.ExitVehicleAndReachedDestinationInstruction.View.WrapperLayoutForHighlighting");

            exitVehicleAndReachedDestinationInstructionView.Children.Add(exitVehicleAndReachedDestinationMergeView);

            if (IsHighlighted())
            {
                exitVehicleAndReachedDestinationMergeView.BackgroundColor = _highlightParameters.HighlightColor;
            }
            // No event type is passed here, unlike the other exit rows, which pass `StartWalk`.
            AddTapGestureRecognizerToView(exitVehicleAndReachedDestinationInstructionView, _tripEvent.Predecessor);

            var locationNameLabel = GetLocationNamePredecessorLabel();
            // The description starts with the location text. For example, a location "Central"
            // with platform text "Pl. 3" gives "Central,Pl. 3," after the platform step.
            valid += locationNameLabel.Text + comma;
            exitVehicleAndReachedDestinationMergeView.Children.Add(locationNameLabel);

            // The platform is taken from the predecessor and is skipped when null or empty, so the
            // description then holds no platform part.
            if (_tripEvent.Predecessor.Location.PlatformString != null && !_tripEvent.Predecessor.Location.PlatformString.Equals(""))
            {
                var platformPredecessorLabel = GetPlatformPredecessorLabel();
                valid += platformPredecessorLabel.Text + comma;
                exitVehicleAndReachedDestinationMergeView.Children.Add(platformPredecessorLabel);
            }

            var timeHelper = TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);

            // Each shown time hint adds its text, read through `GetGridViewText`, to the
            // description, and its view to the outer container, in the order planned, on time,
            // real-time status.
            if (timeHelper.ShowPlannedTimeHint())
            {
                valid += GetGridViewText(timeHelper.GetPlannedTimeHint()) + comma;
                exitVehicleAndReachedDestinationInstructionView.Children.Add(timeHelper.GetPlannedTimeHint());
            }

            if (timeHelper.ShowOnTimeHint())
            {
                valid += GetGridViewText(timeHelper.GetOnTimeHint()) + comma;
                exitVehicleAndReachedDestinationInstructionView.Children.Add(timeHelper.GetOnTimeHint());
            }

            if (timeHelper.ShowRealTimeStatusHint())
            {
                valid += GetGridViewText(timeHelper.GetRealTimeStatusHint()) + comma;
                exitVehicleAndReachedDestinationInstructionView.Children.Add(timeHelper.GetRealTimeStatusHint());
            }

            // The day-change text is the last part of the description, and its view the last child
            // of the row.
            if (IsDayChange())
            {
                valid += GetGridViewText(GetDayChangeView()) + comma;
                exitVehicleAndReachedDestinationInstructionView.Children.Add(GetDayChangeView());
            }

            // The row becomes one accessible element carrying the collected texts. Its child
            // labels are not individually placed in the accessibility tree by this method.
            exitVehicleAndReachedDestinationInstructionView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            exitVehicleAndReachedDestinationInstructionView.SetAutomationProperties("", valid);
            return exitVehicleAndReachedDestinationInstructionView;
        }
    }
}
