/*
 * Classifies the current trip event into a TripEventType from its own action and its
 * predecessor's, successor's or parent's action, and records the events each type covers in
 * AccordingTripEvents. It then maps that type to a drawing type and to a top margin for time
 * labels. It also builds Xamarin.Forms labels and small icon-plus-text grids for location names,
 * platforms, day changes, notes and reports, styled from fields and application resources and
 * tagged with automation properties. Which note text appears depends on counting notes against a
 * configured priority threshold. Tap recognizers open a context menu whose events are passed on to
 * the trip event listener. Several methods read the _tripEventType that SetTripEventType stores,
 * so their results depend on it having run first.
 */
using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.EvletroEventArgs;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public partial class TripEventVisualizer 
    {

        /// <summary>
        /// Blocks are tested in a fixed order and the first match returns, so reordering them
        /// changes which type a combination gets. Each match appends the event to
        /// AccordingTripEvents, plus the predecessor for paired types. Nothing here clears the
        /// list, so a second call appends again. Example: a WALK after EXIT_VEHICLE skips both
        /// start-walk blocks and becomes ExitVehicleAndWalk, adding two entries.
        /// </summary>
        protected void SetTripEventType()
        {
            // CONTINUE returns before any assignment, so _tripEventType keeps its earlier value
            // and nothing is added to AccordingTripEvents.
            if (_tripEvent.CurrentAction == TripEvent.Action.CONTINUE)
            {
                return;
            }

            // FORWARD ENTERVEHICLE
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.ENTER_VEHICLE))
            {
                _tripEventType = TripEventType.EnterVehicle;
                AccordingTripEvents.Add(_tripEvent);
                return;
            }

            // FORWARD PASSTHROUGH AND STOP
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.PASS_THROUGH_STOP))
            {
                _tripEventType = TripEventType.PassThroughStopVehicle;
                AccordingTripEvents.Add(_tripEvent);
                return;
            }

            // START WALK

            if ((_tripEvent.CurrentAction.Equals(TripEvent.Action.WALK) || _tripEvent.CurrentAction.Equals(TripEvent.Action.WALK_ARRIVE)) &&_tripEvent.Predecessor!=null)
            {
                // A walk counts as a start walk here only directly after STARTING_AT; the starting
                // event is added too, so one visualizer covers both.
                if (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.STARTING_AT))
                {
                    _tripEventType = TripEventType.StartWalk;
                    AccordingTripEvents.Add(_tripEvent);
                    AccordingTripEvents.Add(_tripEvent.Predecessor);
                    return;
                }
            }

            // START WALK AFTER WALK

            if ((_tripEvent.CurrentAction.Equals(TripEvent.Action.WALK) || _tripEvent.CurrentAction.Equals(TripEvent.Action.WALK_ARRIVE)) && _tripEvent.Predecessor != null)
            {
                // A walk that follows another walk is also treated as StartWalk, with the earlier
                // walk paired into AccordingTripEvents.
                if (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.WALK) || _tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.WALK_ARRIVE))
                {
                    _tripEventType = TripEventType.StartWalk;
                    AccordingTripEvents.Add(_tripEvent);
                    AccordingTripEvents.Add(_tripEvent.Predecessor);
                    return;
                }
            }
            


            // EXIT VEHICLE AND INTERCHANGE
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.WALK) || _tripEvent.CurrentAction.Equals(TripEvent.Action.WALK_ARRIVE))
            {
                // Only walks whose predecessor is neither STARTING_AT nor a walk reach this point.
                // A walk without a predecessor passes every walk block and ends as Unknown unless
                // a later check matches.
                if (_tripEvent.Predecessor != null)
                {
                    if (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.EXIT_VEHICLE) || _tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.EXIT_DRIVING))
                    {
                        _tripEventType = TripEventType.ExitVehicleAndWalk;
                        AccordingTripEvents.Add(_tripEvent);
                        AccordingTripEvents.Add(_tripEvent.Predecessor);
                        return;
                    }
                }
            }



            // EXIT VEHICLE FOLLOWED AND ENTER VEHICLE FOLLOWED BY INTERCHANGE
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.EXIT_VEHICLE) || _tripEvent.CurrentAction.Equals(TripEvent.Action.EXIT_DRIVING))
            {
                // An exit is an interchange only when the very next event boards again. Only the
                // exit itself is added, not the successor. With no successor, or with another
                // successor, the exit continues to the checks below.
                if (_tripEvent.Successor != null)
                {
                    if (_tripEvent.Successor.CurrentAction.Equals(TripEvent.Action.ENTER_VEHICLE) || _tripEvent.Successor.CurrentAction.Equals(TripEvent.Action.ENTER_DRIVING))
                    {
                        _tripEventType = TripEventType.ExitVehicleAndInterchange;
                        AccordingTripEvents.Add(_tripEvent);
                        return;
                    }
                }
            }

            // WALK INSTRUCTION
            if (_walkInstructions.Contains(_tripEvent.ActionName) && _tripEvent.ParentEvent!=null)
            {
                // Turn instructions are recognized by ActionName being in _walkInstructions, not
                // by CurrentAction. The parent's action then selects the variant, and a WALK
                // parent gives the walking one.
                if (_tripEvent.ParentEvent.CurrentAction.Equals(TripEvent.Action.WALK))
                {
                    _tripEventType = TripEventType.TurnInstructionWalk;
                    AccordingTripEvents.Add(_tripEvent);
                    return;
                }
            }

            // DRIVE INSTRUCTION
            if (_walkInstructions.Contains(_tripEvent.ActionName) && _tripEvent.ParentEvent != null)
            {
                // Uses the same _walkInstructions set as the block above, so only the parent's
                // ENTER_DRIVING action tells the driving variant apart.
                if (_tripEvent.ParentEvent.CurrentAction.Equals(TripEvent.Action.ENTER_DRIVING))
                {
                    _tripEventType = TripEventType.TurnInstructionDriving;
                    AccordingTripEvents.Add(_tripEvent);
                    return;
                }
            }

            // END WALK AND REACHES DESTINATION
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.REACHED_DESTINATION) && _tripEvent.Predecessor != null)
            {
                // The destination after a WALK is checked before the one after a vehicle exit.
                // With any other predecessor, it ends as Unknown.
                if (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.WALK) || _tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.WALK_ARRIVE))
                {
                    _tripEventType = TripEventType.EndWalkAndReachedDestination;
                    AccordingTripEvents.Add(_tripEvent);
                    AccordingTripEvents.Add(_tripEvent.Predecessor);
                    return;
                }
            }





            // EXIT VEHICLE AND REACHES DESTINATION
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.REACHED_DESTINATION) && _tripEvent.Predecessor != null)
            {
                // Reached only when the predecessor is not a walk. EXIT_VEHICLE and EXIT_DRIVING
                // both lead to the same type.
                if (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.EXIT_VEHICLE) || _tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.EXIT_DRIVING))
                {
                    _tripEventType = TripEventType.ExitVehicleAndReachedDestination;
                    AccordingTripEvents.Add(_tripEvent);
                    AccordingTripEvents.Add(_tripEvent.Predecessor);
                    return;
                }
            }

            // CONNECION INFO
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.CONNECTION_INFO_97))
            {
                // Info 97 is classified by its own action alone and needs no neighbour.
                _tripEventType = TripEventType.ConnectionInfo97;
                AccordingTripEvents.Add(_tripEvent);
                return;
            }
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.CONNECTION_INFO_98) && _tripEvent.Predecessor != null)
            {
                // Info 98 is accepted only directly after EXIT_VEHICLE. After EXIT_DRIVING or any
                // other predecessor it falls through and ends as Unknown.
                if (_tripEvent.Predecessor.CurrentAction.Equals(TripEvent.Action.EXIT_VEHICLE))
                {
                    _tripEventType = TripEventType.ConnectionInfo98;
                    AccordingTripEvents.Add(_tripEvent);
                    AccordingTripEvents.Add(_tripEvent.Predecessor);
                    return;
                }
            }

            // BACKWARD ENTERVEHICLE
            if (_tripEvent.CurrentAction.Equals(TripEvent.Action.ENTER_DRIVING))
            {
                // Here ENTER_DRIVING is the event's own action; the earlier ENTER_DRIVING test
                // looked only at a successor.
                _tripEventType = TripEventType.EnterDriving;
                AccordingTripEvents.Add(_tripEvent);
                return;
            }
    

            // Fallback for every combination not matched above. AccordingTripEvents is left
            // unchanged in this case.
            _tripEventType = TripEventType.Unknown;
        }

        /// <summary>
        /// Ranks the priority words from 0 to 4 in ascending order. Matching is exact and
        /// case-sensitive, so "High", "" or any other word gives -1. A null argument throws at the
        /// first Equals call.
        /// </summary>
        protected virtual int ConvertPriorityToInt(string priority)
        {
            if (priority.Equals("verylow"))
            {
                return 0;
            }

            if (priority.Equals("low"))
            {
                return 1;
            }

            if (priority.Equals("normal"))
            {
                return 2;
            }

            if (priority.Equals("high"))
            {
                return 3;
            }

            if (priority.Equals("veryhigh"))
            {
                return 4;
            }
            

            return -1;
        }

        /// <summary>
        /// Shows the event's location full name in the normal detail style and passes the same name
        /// as the accessible text. Location must be non-null.
        /// </summary>
        protected virtual Label GetLocationNameLabel()
        {
            Label label = new Label
            {
                Text = _tripEvent.Location.FullName
            };

            label.Style = _labelNormalStyleForTripDetails;
            label.TextColor = (Color)Application.Current.Resources["TripDetailPrimaryTextColor"];
            
            label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            label.SetAutomationProperties("TripEventVisualizer.Wrapper.LocationName", _tripEvent.Location.FullName);

            return label;
        }

        /// <summary>
        /// Same as the location label but reads the predecessor, so Predecessor must be set. The
        /// paired types from SetTripEventType guarantee that.
        /// </summary>
        protected virtual Label GetLocationNamePredecessorLabel()
        {
            Label label = new Label
            {
                Text = _tripEvent.Predecessor.Location.FullName
            };

            label.Style = _labelNormalStyleForTripDetails;
            label.TextColor = (Color)Application.Current.Resources["TripDetailPrimaryTextColor"];

            label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            label.SetAutomationProperties("TripEventVisualizer.Wrapper.LocationName", _tripEvent.Predecessor.Location.FullName);

            return label;
        }

        /// <summary>
        /// Uses the small style. The one-argument automation call is followed by the two-argument
        /// call with the same id, which also passes the platform string.
        /// </summary>
        protected virtual Label GetPlatformLabel()
        {
            Label label = new Label
            {
                Text = _tripEvent.Location.PlatformString
            };

            label.Style = _labelSmallStyleForTripDetails;
            label.TextColor = (Color)Application.Current.Resources["TripDetailPrimaryTextColor"];
            label.SetAutomationProperties("ContentView.Label.Platform");
            label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            label.SetAutomationProperties("ContentView.Label.Platform", _tripEvent.Location.PlatformString);

            return label;
        }

        /// <summary>
        /// Predecessor version of the platform label; it needs a non-null Predecessor with a
        /// Location.
        /// </summary>
        protected virtual Label GetPlatformPredecessorLabel()
        {
            Label label = new Label
            {
                Text = _tripEvent.Predecessor.Location.PlatformString
            };

            label.Style = _labelSmallStyleForTripDetails;
            label.TextColor = (Color)Application.Current.Resources["TripDetailPrimaryTextColor"];
            label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            label.SetAutomationProperties( "ContentView.Label.Platform", _tripEvent.Predecessor.Location.PlatformString);

            return label;
        }

        /// <summary>
        /// Successor version; it dereferences Successor, which is set for
        /// ExitVehicleAndInterchange. Only the automation id is set here, with no
        /// accessibility-tree flag or readable text.
        /// </summary>
        protected virtual Label GetPlatformSuccessorLabel()
        {
            Label label = new Label
            {
                Text = _tripEvent.Successor.Location.PlatformString
            };

            label.Style = _labelSmallStyleForTripDetails;
            label.TextColor = (Color)Application.Current.Resources["TripDetailPrimaryTextColor"];
            label.SetAutomationProperties("ContentView.Label.Platform" );

            return label;
        }


        /// <summary>
        /// Builds a two-column row: an auto-width icon, then a star-width date label, with 10 units
        /// of top padding. The date is the planned timestamp TripEventTimeHelper derives from the
        /// event and _tripEventType.
        /// </summary>
        protected virtual View GetDayChangeView()
        {
            TripEventTimeHelper tripEventTimeHelper =
                TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);

            Grid horizontalStackLayout = new Grid
            {
                Padding = new Thickness(0, 10, 0, 0)
            };

            horizontalStackLayout.SetAutomationProperties("ContentView.View.DayChange");
            horizontalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            horizontalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Image image = new Image
            {
                WidthRequest = 20,
                Source = GetDayChangeImageSource()
            };
            image.SetAutomationProperties("ContentView.View.DayChange.Image.DayChangeWarning");

            // Bottom alignment keeps the date text level with the lower edge of the 20-wide icon.
            Label label = new Label
            {
                Text = DateTimeHelper.GetDateString(tripEventTimeHelper.GetPlannedTimestamp()),
                Style = _labelSmallStyleForTripDetails,
                VerticalOptions = LayoutOptions.End,
                VerticalTextAlignment = TextAlignment.End,
                TextColor = (Color)Application.Current.Resources["TripDetailDayChangeTextColor"],
                Margin = _labelImageMargin
            };
            label.SetAutomationProperties("ContentView.View.DayChange.Label.DayChangeDate");

            // Children.Add(view, column, row) puts the icon in column 0 and the label in column 1
            // of the single row.
            horizontalStackLayout.Children.Add(image, 0, 0);
            horizontalStackLayout.Children.Add(label, 1, 0);

            // The grid itself is marked accessible and is read out as the date string.
            horizontalStackLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            horizontalStackLayout.SetAutomationProperties("ContentView.dayChangeGrid",
                DateTimeHelper.GetDateString(tripEventTimeHelper.GetPlannedTimestamp()));

            return horizontalStackLayout;
        }

        /// <summary>
        /// Prefers the dedicated next-day icon and falls back to the generic notify icon when the
        /// icon set lacks it.
        /// </summary>
        protected virtual ImageSource GetDayChangeImageSource()
        {
            if (ImageHelper.IconExists("notify_nextday"))
            {
                return ImageHelper.GetImageSource("notify_nextday", true);
            }
            return ImageHelper.GetImageSource("notify", true);
        }

        /// <summary>
        /// Same layout as the day-change row, plus one explicit auto-height row. The icon comes
        /// from GetNotifyPriorityImageSource and the word-wrapped text from GetNoteText.
        /// </summary>
        protected virtual Grid GetNoteIndicatorView()
        {
            Grid horizontalStackLayout = new Grid
            {
                Padding = new Thickness(0, 10, 0, 0)
            };
            horizontalStackLayout.SetAutomationProperties("ContentView.View.NoteIndicator");

            horizontalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto});
            horizontalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star});
            horizontalStackLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto});

            Image image = new Image {
                WidthRequest = 20,
                Source = GetNotifyPriorityImageSource()
            };
            image.SetAutomationProperties("ContentView.View.NoteIndicator.Image.Indicator");

            Label label = new Label
            {
                Style = _labelSmallStyleForTripDetails,
                TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                Margin = _labelImageMargin,
                LineBreakMode = LineBreakMode.WordWrap
            };

            horizontalStackLayout.Children.Add(image, 0, 0);
            horizontalStackLayout.Children.Add(label, 1, 0);

            // GetNoteText is called twice: once for the visible text and once for the accessible
            // text, which adds a comma and the localized double-tap hint.
            label.Text = GetNoteText();
            label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            label.SetAutomationProperties("ContentView.dayChangeGrid",
                GetNoteText() + ", " + I18n.Get("Accessibility_DoubleTapToShowNote"));

            return horizontalStackLayout;
        }

        /// <summary>
        /// Shows a real note header only when ShowNoteText allows it; otherwise it shows a
        /// localized hint. In that case the event has exactly one note, so Notes[0] is that note.
        /// Headers of 70 or more characters are cut to 69 plus "...". Example: a 75-character
        /// header becomes 72 characters, and a 70-character one also gets cut.
        /// </summary>
        protected virtual string GetNoteText()
        {
            if (ShowNoteText())
            {
                string result = Html.FromHTML(_tripEvent.Notes[0].Header).Trim();
                
                if (result.Length >= 70)
                {
                    result = result.Substring(0, 69) + "...";
                }
               return result;
            }
            
            return I18n.Get("HintsAvailableWarning");
        }

        /// <summary>
        /// True only for the counts (normal 0, high 1), that is one note in total that ranks at or
        /// above the threshold. Zero notes, two high notes or any below-threshold note give false.
        /// </summary>
        protected virtual bool ShowNoteText()
        {
            int[] notePrioCounter = GetNotePrioCounter();
            int normalPrioCounter = notePrioCounter[0];
            int highPrioCounter = notePrioCounter[1];

            if (highPrioCounter == 1 && normalPrioCounter == 0) // if there is only one high prio note, return text of high prio note
            {
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Each note's priority is lower-cased before ranking, but the threshold string from
        /// AppConfig is ranked as given. An unknown note priority ranks -1, so it counts as below
        /// any recognized threshold. If the threshold itself is unrecognized (-1), every note
        /// counts as at or above it. Example: with threshold "high" (3), notes "Normal" (2) and
        /// "VeryHigh" (4) give {1, 1}. A null Priority throws at ToLower.
        /// </summary>
        protected virtual int[] GetNotePrioCounter()
        {
            // index 0 is normal prio counter, index 1 is high prio counter
            int[] result = {0, 0};
            
            int threshold = ConvertPriorityToInt(AppConfig.Instance.TripDetailView_PriorityThreshold);
            
            foreach (Note note in _tripEvent.Notes)
            {
                int noteprio = ConvertPriorityToInt(note.Priority.ToLower());

                if (noteprio < threshold)
                {
                    result[0]++;
                }
                else
                {
                    result[1]++;
                }
            }

            return result;
        }

        /// <summary>
        /// Exactly one report shows its ViewDescription. Any other count, including zero, shows the
        /// localized reports-available text. Both the label and the grid are marked accessible.
        /// </summary>
        protected virtual View GetReportIndicatorView()
        {
            Grid horizontalStackLayout = new Grid
            {
                Padding = new Thickness(0, 10, 0, 0)
            };

            horizontalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            horizontalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Image image = new Image
            {
                WidthRequest = 20,
                Source = ImageHelper.GetImageSource("mobile_community", true)
            };
            image.SetAutomationProperties("ContentView.View.ReportIndicator.Image.Indicator");

            Label label = new Label
            {
                Style = _labelSmallStyleForTripDetails,
                TextColor = (Color)Application.Current.Resources["TripDetailSecondaryTextColor"],
                Margin = _labelImageMargin
            };

            label.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            label.SetAutomationProperties("ContentView.View.ReportIndicator.Label.ReportText");
            horizontalStackLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            if (_tripEvent.Reports.Count == 1)
            {
                label.Text = _tripEvent.Reports[0].ViewDescription;
                label.SetAutomationProperties("TripEventVisualizer.Wrapper.report", _tripEvent.Reports[0].ViewDescription);
            }
            else
            {
                label.Text = I18n.Get("MobileCommunity_ReportsAvailable");
                label.SetAutomationProperties("TripEventVisualizer.Wrapper.report", I18n.Get("MobileCommunity_ReportsAvailable"));
            }

            horizontalStackLayout.Children.Add(image, 0, 0);
            horizontalStackLayout.Children.Add(label, 1, 0);

            return horizontalStackLayout;
        }

        /// <summary>
        /// The recognizer is attached only when _isContextMenuEnabled is true; otherwise the view
        /// is left unchanged. This overload passes no type, so the menu is built with Unknown.
        /// </summary>
        protected virtual void AddTapGestureRecognizerToView(View view, TripEvent tripEvent)
        {
            if (_isContextMenuEnabled)
            {
                view.GestureRecognizers.Add(CreateTapGestureRecognizerForContextMenu(tripEvent));
            }

        }
        /// <summary>
        /// Same as the overload above, but passes the given type through to the context menu.
        /// </summary>
        protected virtual void AddTapGestureRecognizerToView(View view, TripEvent tripEvent, TripEventType tripEventType)
        {
            if (_isContextMenuEnabled)
            {
                view.GestureRecognizers.Add(CreateTapGestureRecognizerForContextMenu(tripEvent, tripEventType));
            }
        }

        /// <summary>
        /// Each tap builds a fresh context menu for the captured event, subscribes the forwarder,
        /// then initializes the menu. Because the lambda captures this, _tripPageFeaturesEnabled is
        /// read at tap time, not when the recognizer is created.
        /// </summary>
        protected virtual TapGestureRecognizer CreateTapGestureRecognizerForContextMenu(TripEvent tripEvent)
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped +=
                (s, e) =>
                {
                    TripDetailContextMenu tripDetailContextMenu = TripDetailContextMenu.CreateInstance(tripEvent, TripEventType.Unknown, _tripPageFeaturesEnabled);
                    tripDetailContextMenu.ContextMenuEventTriggered +=
                        OnContextMenuEventTriggered;
                    tripDetailContextMenu.InitializeContextMenu();
                };
            return tapGestureRecognizer;
        }

        /// <summary>
        /// Same flow as the overload above, but the menu gets the caller's tripEventType instead of
        /// Unknown.
        /// </summary>
        protected virtual TapGestureRecognizer CreateTapGestureRecognizerForContextMenu(TripEvent tripEvent, TripEventType tripEventType)
        {
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped +=
                (s, e) =>
                {
                    TripDetailContextMenu tripDetailContextMenu = TripDetailContextMenu.CreateInstance(tripEvent, tripEventType, _tripPageFeaturesEnabled);
                    tripDetailContextMenu.ContextMenuEventTriggered +=
                        OnContextMenuEventTriggered;
                    tripDetailContextMenu.InitializeContextMenu();
                };
            return tapGestureRecognizer;
        }

        /// <summary>
        /// Passes the menu's event on with this visualizer as the source in place of the menu. It
        /// does nothing when no listener is set.
        /// </summary>
        protected void OnContextMenuEventTriggered(object source, EvletroEventArgs args)
        {
            _tripEventListener?.OnContextMenuEventTriggered(this, args);
        }

        /// <summary>
        /// Today comes from the global DateTimeSetting when one is stored, otherwise from a local
        /// setting set to DateTimeHelper.Now(). A null setting or null Date falls back to
        /// DateTime.Now. Dividing Ticks (100 ns each) by 10000 gives milliseconds, so one day of
        /// 864,000,000,000 ticks becomes 86,400,000. A stored value that is not a DateTimeSetting
        /// makes the cast throw.
        /// </summary>
        protected virtual bool IsDayChange()
        {
            DateTimeSetting dateTimeSetting = new DateTimeSetting();
            dateTimeSetting.SetDateTime(DateTimeHelper.Now());

            long today = -1;
            if (GlobalDataManager.Instance.HasGlobalValue("DateTimeSetting"))
            {
                dateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
            }

            if (dateTimeSetting != null)
            {
                if (dateTimeSetting.Date != null)
                {
                    today = dateTimeSetting.Date.Value.Ticks/ 10000;
                }
                else
                {
                    today = DateTime.Now.Ticks / 10000;
                }
            }
            else
            {
                today = DateTime.Now.Ticks / 10000;
            }

            TripEventTimeHelper tripEventTimeHelper =
                TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);

            long dateOfTripEvent = tripEventTimeHelper.GetPlannedTimestamp();

            // tripEventTimeString holds today's date and todayString holds the event's date. The
            // inequality is symmetric, so the result is true whenever the two date strings differ.
            string tripEventTimeString = DateTimeHelper.GetDateString(today);
            string todayString = DateTimeHelper.GetDateString(dateOfTripEvent);

            return !tripEventTimeString.Equals(todayString);
        }

        /// <summary>
        /// Stores the drawing type in _tripVisualizationType as a side effect and returns true; on
        /// false that field keeps its old value. Of the types SetTripEventType assigns, only
        /// Unknown gives false. Interchange and ConnectionInfo98 share the ExitVehicleAndWalk
        /// drawing, and TurnInstructionDriving is drawn as a pass-through.
        /// </summary>
        protected bool CanConvertTripTypeToTripVisualizationType()
        {
            if (_tripEventType.Equals(TripEventType.EnterVehicle) ||
                _tripEventType.Equals(TripEventType.EnterDriving))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.EnterVehicle;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.PassThroughStopVehicle) ||
                _tripEventType.Equals(TripEventType.TurnInstructionDriving))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.PassThrough;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.ExitVehicleAndReachedDestination))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.ExitVehicleAndReachedDestination;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.ExitVehicleAndWalk))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.ExitVehicleAndWalk;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.ExitVehicleAndInterchange))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.ExitVehicleAndWalk;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.ConnectionInfo98))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.ExitVehicleAndWalk;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.StartWalk))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.StartWalk;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.EndWalkAndReachedDestination))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.EndWalkAndReachedDestination;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.TurnInstructionWalk))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.TurnInstructionWalk;
                return true;
            }

            if (_tripEventType.Equals(TripEventType.ConnectionInfo97))
            {
                _tripVisualizationType = TripEventDrawingHelper.TripEventDrawingType.ConnectionInfo97;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The top margin puts the label's vertical centre on the centre of the event's circle:
        /// margin = circle centre resource − labelHeight / 2. Example: a centre of 20 and a label
        /// height of 16 give a top margin of 12. Types without a branch, such as turn instructions
        /// and Unknown, keep a zero margin. Each resource must hold a boxed double or the cast
        /// throws.
        /// </summary>
        protected virtual Thickness GetThicknessForTimeLabelAligning(double labelHeight)
        {
            Thickness thickness = new Thickness(0, 0, 0, 0);
            if (_tripEventType.Equals(TripEventType.EnterVehicle)
                || _tripEventType.Equals(TripEventType.EnterDriving))
            {
                thickness = new Thickness(0, ((double) Application.Current.Resources[
                                                    "EnterVehicleCircleCenterY"] -
                                                labelHeight / 2), 0, 0);
            }
            else if (_tripEventType.Equals(TripEventType.ExitVehicleAndReachedDestination)
                || _tripEventType.Equals(TripEventType.ExitVehicleAndWalk)
                || _tripEventType.Equals(TripEventType.ExitVehicleAndInterchange)
                || _tripEventType.Equals(TripEventType.ConnectionInfo98))
            {
                thickness = new Thickness(0, (double)Application.Current.Resources[
                                                   "ExitVehicleCircleCenterY"] - labelHeight / 2, 0, 0);
            }
            else if (_tripEventType.Equals(TripEventType.StartWalk))
            {
                thickness = new Thickness(0, (double)Application.Current.Resources[
                                                   "StartAndEndWalkCircleCenterY"] - labelHeight / 2, 0, 0);
            }
            else if (_tripEventType.Equals(TripEventType.PassThroughStopVehicle))
            {
                thickness = new Thickness(0, (double)Application.Current.Resources[
                                                   "PassThroughStopVehicleCircleCenterY"] - labelHeight / 2, 0, 0);
            }
            else if (_tripEventType.Equals(TripEventType.EndWalkAndReachedDestination))
            {
                thickness = new Thickness(0, (double)Application.Current.Resources[
                                                   "StartAndEndWalkCircleCenterY"] - labelHeight / 2, 0, 0);
            }
            else if (_tripEventType.Equals(TripEventType.ConnectionInfo97))
            {
                // ConnectionInfo97 is aligned to the enter-vehicle circle centre, not to a centre
                // of its own.
                thickness = new Thickness(0, (double)Application.Current.Resources[
                                                   "EnterVehicleCircleCenterY"] - labelHeight / 2, 0, 0);
            }

            return thickness;
        }
    }
}
