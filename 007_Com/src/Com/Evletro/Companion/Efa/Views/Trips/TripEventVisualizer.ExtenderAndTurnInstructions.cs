/*
 * Builds the collapsible summary row and the turn-instruction row that this visualizer shows for
 * its `_tripEvent`. `GetExtenderView` puts an arrow icon and the summary from
 * `GetExtenderViewLabel` into a grid. For walks that pass
 * `DisplayFootwalkWaitingMinutesInExtenderView` it adds a waiting-time line, and it wires a tap to
 * `ToggleExtenderViewState`. The toggle shows or hides `ChildViews` and swaps the arrow and the
 * spoken hint. `GetExtenderViewLabel` resets the shared `_extenderAccessibilityText`, which
 * `GetExtenderView` then extends and reads, so the label must be built before the waiting text is
 * appended. `GetTurnInstructionView` builds a separate icon-and-text row for a walk turn
 * instruction.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using I18n = Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
	#region Initialization 
	public partial class TripEventVisualizer                                 
	{
		#region Protected

        /// <summary>
        /// Returns a grid with the arrow in column 0 and the summary in column 1, plus an optional
        /// second row for waiting time; the grid and image are kept in fields so the toggle can
        /// update them later.
        /// </summary>
        protected virtual View GetExtenderView()
        {
            // Stores the expand hint, which matches the `arrow_down` icon set below; the toggle
            // uses that icon for the collapsed state.
            _extenderState = getExtendString();

            _extenderGrid = new Grid
            {
                Padding = new Thickness(       0,  // left
                                             _spacerInsructionViewLarge, // top
                                               0,  // right
                                             _spacerInsructionViewSmall) // bottom
            };

            _extenderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			_extenderGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Exposes the grid as one accessible element, so a screen reader announces the
            // combined name set at the end of this method.
            _extenderGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            _extenderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			_extendImage = new Image() { VerticalOptions = LayoutOptions.Center, HeightRequest = 10, WidthRequest = 10 };
			_extendImage.SetAutomationProperties("ContentView.View.Extender.Image.ExtenderIcon");
			_extendImage.Source = ImageHelper.GetImageSource("arrow_down", true);

			// Must run before the waiting text is appended, because it overwrites
			// `_extenderAccessibilityText` with the summary text (unless `ActionName` is null).
			var labelView = GetExtenderViewLabel();
			labelView.Margin = _labelImageMargin;

			_extenderGrid.Children.Add(_extendImage, 0, 0);
            _extenderGrid.Children.Add(labelView, 1, 0);

            if (DisplayFootwalkWaitingMinutesInExtenderView())
            {
                _extenderGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                // Waiting time is the gap between predecessor and successor minus the walk's own
                // duration; when walking afterwards the successor's planned time replaces its
                // actual time, e.g. predecessor 100, successor 130, duration 10 gives 20.
                long footWalkWaitingMinutes = IsWalkAfterwards() ? _tripEvent.Successor.PlannedTime - _tripEvent.Predecessor.Time - _tripEvent.Duration
                                                                    : _tripEvent.Successor.Time - _tripEvent.Predecessor.Time - _tripEvent.Duration;
                string durationString = DateTimeHelper.GetDurationStringFromDuration(footWalkWaitingMinutes);

                Label waitingMinutesLabel = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
					Margin = _labelImageMargin
				};

                waitingMinutesLabel.SetAutomationProperties("ContentView.View.Extender.Label.Waiting");

                string text = I18n.I18n.Get("TripDetail_WaitingDurationTemplate");
                text = text.Replace("-Duration-", durationString);

				waitingMinutesLabel.Text = text;
                // The waiting text is appended to the spoken name here, before the sign check
                // below decides whether the label is shown.
                _extenderAccessibilityText = _extenderAccessibilityText + ",    " +text;

                // Negative waiting times are not shown
                if (footWalkWaitingMinutes >= 0)
                {
                    // Placed under the summary in row 1; for a negative gap the second row stays
                    // defined but empty.
                    _extenderGrid.Children.Add(waitingMinutesLabel, 1, 1);
                }
            }

            // The recognizer sits on the whole grid, so a tap on the icon, the summary or the
            // waiting line all toggle the child views.
            TapGestureRecognizer extenderTapGestureRecognizer = new TapGestureRecognizer();
            extenderTapGestureRecognizer.Tapped += (s, e) =>
            {
                ToggleExtenderViewState();
            };

            _extenderGrid.GestureRecognizers.Add(extenderTapGestureRecognizer);
            // Spoken name is the summary (plus any waiting text) followed by the expand hint,
            // matching the initially collapsed arrow.
            _extenderGrid.SetAutomationProperties("TripEventVisualizer.Label.Extender",
                                                _extenderAccessibilityText + ", " +
                                                getExtendString());

            return _extenderGrid;
        }

        /// <summary>
        /// Does nothing until `GetExtenderView` has created `_extendImage`. The direction is chosen
        /// from the visibility of the first child only, and then every child is set to the same
        /// state. With null or empty `ChildViews`, neither branch runs and nothing changes.
        /// </summary>
        protected void ToggleExtenderViewState()
        {
            if (_extendImage == null)
            {
                return;
            }

            // Runs the view changes on the main thread whichever thread the call comes from.
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                // Collapse case: hides all children, restores the down arrow and switches the
                // spoken hint back to expand.
                if ((ChildViews?.Count > 0) && (ChildViews[0].IsVisible))
                {
                    foreach (View childView in ChildViews)
                    {
                        childView.IsVisible = false;
                    }

                    _extendImage.Source = ImageHelper.GetImageSource("arrow_down", true);
                    _extenderGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    _extenderGrid.SetValue(AutomationProperties.NameProperty,
                                                _extenderAccessibilityText + ", " +
                                                getExtendString());
                }
                else if ((ChildViews?.Count > 0) && (!ChildViews[0].IsVisible))
                {
                    // The counter lets only the first revealed child take focus, moving focus into
                    // the newly shown content.
                    int i = 0;
                    foreach (View childView in ChildViews)
                    {
                        childView.IsVisible = true;
                        if (i == 0)
                        {
                            childView.Focus();
                        }
                        i++;
                    }

                    // Expand case: the up arrow and the collapse hint mirror the collapse branch.
                    _extendImage.Source = ImageHelper.GetImageSource("arrow_up", true);
                    _extenderGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                    _extenderGrid.SetValue(AutomationProperties.NameProperty,
                                                _extenderAccessibilityText + ", " +
                                                getCollapseString());
                }
            });
        }

        /// <summary>
        /// Walk events speak a hint about hints; every other action speaks one about stops,
        /// matching `getExtendString`.
        /// </summary>
        private string getCollapseString()
        {
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.WALK))
            {
                return I18n.I18n.Get("Accessibility_DoubleTapToCollapseHints");
            }
            return I18n.I18n.Get("Accessibility_DoubleTapToCollapseStops");
        }

        private string getExtendString()
        {
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.WALK))
            {
                return I18n.I18n.Get("Accessibility_DoubleTapToExpandHints");
            }
            return I18n.I18n.Get("Accessibility_DoubleTapToExpandStops");
        }

        /// <summary>
        /// Returns true only for a walk that does not follow another walk and does not lead to
        /// `REACHED_DESTINATION`. It also needs a known duration (not -1), predecessor and
        /// successor times that are neither -1 nor 0, and a gap strictly greater than the duration.
        /// For example, predecessor 100, successor 130 and duration 10 give a gap of 30, so true;
        /// duration 30 gives false.
        /// </summary>
        private bool DisplayFootwalkWaitingMinutesInExtenderView()
        {
            //If there are successive footwalks, only the last footwalk displays the waiting time, so in this case false
            if (IsWalkAfterAnotherWalk())
            {
                return false;
            }
            // No WaitingDuration at JourneyEnd if last event walk
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.WALK))
            {
                if (_tripEvent.Successor.CurrentAction.Equals(TripEvent.Action.REACHED_DESTINATION))
                {
                    return false;
                }
            }
            // Show waiting duration only if trip event is a leg walk 
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.WALK))
            {
                // Check for minute  times (not -1) 
                if (_tripEvent.Duration != -1)
                {
                    // A null predecessor yields null, which passes both inequality tests; the
                    // subtraction below then yields null, the `>` comparison is false, and the
                    // method returns false.
                    if (_tripEvent.Predecessor?.Time != -1 && _tripEvent.Predecessor?.Time != 0)
                    {
                        if (_tripEvent.Successor?.Time != -1 && _tripEvent.Successor?.Time != 0)
                        {
                            // Time available between predecessor and successor
                            long? reducedDuration = _tripEvent.Successor.Time - _tripEvent.Predecessor?.Time;

                            // Check whether time is sufficient to walk
                            if (reducedDuration > _tripEvent.Duration)
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the summary text from one of three templates: walk (distance and duration),
        /// `ENTER_DRIVING` (car or bike distance and duration), or any other action (count and
        /// duration). The label shows the `TranslateNumbers` form, while
        /// `_extenderAccessibilityText` keeps the untranslated text. A null `ActionName` returns an
        /// empty `Label` and leaves the shared text untouched.
        /// </summary>
        protected virtual View GetExtenderViewLabel()
        {
            if (_tripEvent.ActionName == null)
            {
                return new Label();
            }

            ContentView extenderContentView = new ContentView()
            {
                VerticalOptions = LayoutOptions.Center,
            };

            Label descriptionLabel;

            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.WALK))
            {
                // Walks use the event's own `Duration`; the other branches derive duration from
                // the successor's planned time minus this event's planned time.
                string durationString = DateTimeHelper.GetDurationStringFromDuration(_tripEvent.Duration);

                descriptionLabel = new Label
                {
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                };

                descriptionLabel.SetAutomationProperties("ContentView.View.Extender.Label.ExtenderDescription");

                string text = I18n.I18n.Get("TripDetail_ExtenderView_DistanceAndDurationTemplate_Walking");
                text = text.Replace("-Distance-", _tripEvent.GetFormattedDistance());
                text = text.Replace("-Duration-", durationString);

                _extenderAccessibilityText = text;
                descriptionLabel.Text = I18n.I18n.TranslateNumbers(text);
            }
            else if (_tripEvent.ActionName.Equals("ENTER_DRIVING"))
            {
                string durationString = DateTimeHelper.GetDurationStringFromDuration(_tripEvent.Successor.PlannedTime - _tripEvent.PlannedTime);

                descriptionLabel = new Label
                {
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                };

                descriptionLabel.SetAutomationProperties("ContentView.View.Extender.Label.ExtenderDescription");

                string text = "";
                // Codes 106 and 103 select the car template; any other code falls through to the
                // bike template.
                if (_tripEvent.Line.MotTypeOrCode == 106 || _tripEvent.Line.MotTypeOrCode == 103)
                {
                    text = I18n.I18n.Get("TripDetail_ExtenderView_DistanceAndDurationTemplate_Car");
                }
                else
                {
                    text = I18n.I18n.Get("TripDetail_ExtenderView_DistanceAndDurationTemplate_Bike");
                }

                text = text.Replace("-Distance-", _tripEvent.GetFormattedDistance());
                text = text.Replace("-Duration-", durationString);

                descriptionLabel.Text = I18n.I18n.TranslateNumbers(text);

                _extenderAccessibilityText = text;
            }
            else
            {
                string durationString = DateTimeHelper.GetDurationStringFromDuration(_tripEvent.Successor.PlannedTime - _tripEvent.PlannedTime);

                descriptionLabel = new Label
                {
                    Style = _labelSmallStyleForTripDetails,
                    TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                };

                descriptionLabel.SetAutomationProperties("ContentView.View.Extender.Label.ExtenderDescription");

                string text = I18n.I18n.Get("TripDetail_ExtenderView_CountAndDurationTemplate");
                // The count is the number of child events plus one, e.g. three child events give
                // 4.
                text = text.Replace("-Count-", (_tripEvent.ChildEvents.Count + 1).ToString());
                text = text.Replace("-Duration-", durationString);

                descriptionLabel.Text = I18n.I18n.TranslateNumbers(text);

                _extenderAccessibilityText = text;
            }

            // No automation id is given; the spoken name is the displayed label text followed by
            // the localized button role word.
            extenderContentView.SetAutomationProperties(null,
                                descriptionLabel.Text + " " +
                                I18n.I18n.Get("Accessibility_Role_Button"));

            extenderContentView.Content = descriptionLabel;

            return extenderContentView;
        }

        /// <summary>
        /// Builds a row with an auto-width icon column and a star-width text column, so long
        /// instructions wrap beside the icon. Highlighted events get the highlight background, and
        /// taps are handled by `AddTapGestureRecognizerToView` for this event.
        /// </summary>
        protected virtual View GetTurnInstructionView()
        {
            var turnInstructionView = new Grid
            {
               
                // left,  top,  right, bottom
                Margin = EvletroThickness.Thickness(_spacerInstructionViewLeft,_TurnInstructionThicknessTop,_spacerInstructionViewRight, _spacerInsructionViewLarge)
            };

            turnInstructionView.SetAutomationProperties("ContentView.View.PassThroughStopWalkInstruction");

            if (IsHighlighted())
            {
                turnInstructionView.BackgroundColor = _highlightParameters.HighlightColor;
            }

            AddTapGestureRecognizerToView(turnInstructionView, _tripEvent);
            turnInstructionView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            turnInstructionView.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Image image = new Image() { VerticalOptions = LayoutOptions.Start, HeightRequest = 20, WidthRequest = 20 };
            image.SetAutomationProperties("ContentView.View.PassThroughStopWalkInstruction.Image.TurnDirection");
            image.Source = GetTurnInstructionImageSource();

            var instructionString = GetWalkInstructionString();
            var instructionStringLabel = new Label()
            {
                Style = _labelSmallStyleForTripDetails,
                VerticalOptions = LayoutOptions.Start,
                Text = instructionString,
                Margin = EvletroThickness.Thickness(5,0,0,5)
            };
            // With the debug config flag on, indoor events are drawn in brown and events on a
            // nonzero level get a level prefix on the visible text.
            if (AppConfig.Instance.TripEvents_AddTurnInstructionsDebugInfo)
            {
                if (_tripEvent.IsIndoor()) {
                    instructionStringLabel.TextColor = Color.SaddleBrown;
                }
                if (_tripEvent.Location.Level != 0) {
                    instructionStringLabel.Text =  "[E. "+_tripEvent.Location.Level+"] "  + instructionStringLabel.Text;
                }
            }
            instructionStringLabel.SetAutomationProperties("ContentView.View.PassThroughStopWalkInstruction.Label.TurnInstruction");

            turnInstructionView.Children.Add(image, 0, 0);
            turnInstructionView.Children.Add(instructionStringLabel, 1, 0);
            
            turnInstructionView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            // The spoken name uses the original `instructionString`, so any debug prefix added
            // above is not read out.
            turnInstructionView.SetAutomationProperties("TripEventVisualizer.Wrapper.StartWalk", instructionString);

            return turnInstructionView;
        }

        /// <summary>
        /// Delegates to `ImageHelper` with the whole event, which picks the icon for this turn.
        /// </summary>
        private ImageSource GetTurnInstructionImageSource()
        {
            return ImageHelper.GetTurnInstructionImageSource(_tripEvent);
        }
        #endregion
        #endregion
    }
}
