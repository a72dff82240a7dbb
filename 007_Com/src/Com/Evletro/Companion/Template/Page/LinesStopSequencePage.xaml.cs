/*
 * Shows the stops of one transit line as a scrollable list under a header with the line's icon and
 * "number destination" text. The constructor hands the line to a LinesPageController. Results
 * arrive as commands in OnCommandTriggered, which can redraw the stop list, show or hide an error
 * assistant, or report that no reverse direction exists. When vehicle support is configured, a
 * 15-second timer asks the controller for vehicle positions, and each UPDATE redraws the stops
 * with vehicles placed on them. Navigation and app sleep/resume events pause, resume or dispose
 * that timer.
 */
using System;
using System.Collections.Generic;
using Evletro.Companion.Efa.Views.Lines;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.UserEngagement;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Efa.Views.Lines;
using Com.Evletro.Companion.Views;
using Evletro.Companion;
using Xamarin.Forms;
using Label = Xamarin.Forms.Label;
using LinesStopSequenceView = Evletro.Companion.Efa.Views.Lines.LinesStopSequenceView;
using LinesStopSequencePageHaderView = Evletro.Companion.Views.LinesStopSequencePageHaderView;

namespace Com.Evletro.Companion.Template.Page
{
	public partial class LinesStopSequencePage : EvletroAnchorPage , Com.Evletro.Common.Page.PageControllerListener
	{
		/// <summary>
		/// Starts hidden; OnCommandTriggered fills it with an error assistant view and shows it in
		/// place of the stop list.
		/// </summary>
		private StackLayout _errorAssistentLayout;
		/// <summary>
		/// Holds the disclaimer and one row per stop; DrawStopSequence puts it into _scrollView as
		/// the scroll view's content.
		/// </summary>
		private StackLayout _passedStopStackLayout;
		private LinesStopSequencePageHaderView _linesStopSequencePageHeaderView;
		private ContentView _linesStopSequencePageHeaderContentPlaceholder;

		private Line _line;
		private LinesPageController _linesPageController;
        /// <summary>
        /// Stops from the last SHOW_STOPSEQUENCE command, kept so vehicle updates and the map pages
        /// can reuse them.
        /// </summary>
        private List<Odv> _stops;
        /// <summary>
        /// Latest vehicle list from an UPDATE command; it stays null until the first one arrives.
        /// </summary>
        private List<Veloc> _vehicles;
        private ScrollView _scrollView;
        private LinesStopSequenceView _linesStopSequenceView;
        /// <summary>
        /// The reverse-direction row; it stays null when AppConfig disables the reverse button,
        /// hence the null check before hiding it.
        /// </summary>
        private Grid _wrapper;
        /// <summary>
        /// Polls vehicle positions while the page is shown; it is created only after a stop
        /// sequence arrives and only if vehicle support is configured.
        /// </summary>
        System.Timers.Timer _velocTimer;

        /// <summary>
        /// A null line returns at once, so the page gets no title, no header text and no controller
        /// request.
        /// </summary>
        public LinesStopSequencePage(Line line, string lineRequestType = null, DateTime? dateFilter = null) {
            if(line == null) {
                return;
            }

            this._line           = line;
            _analyticsPageName = "LinesStopSequencePage";

            _linesStopSequencePageHeaderView = LinesStopSequencePageHaderView.CreateInstance();
            _linesStopSequencePageHeaderView.OnShowMapButtonClicked += OnShowMapButtonClicked;
            // The header view is wrapped in a placeholder that CreatePageLayout adds at the top of
            // the page.
            _linesStopSequencePageHeaderContentPlaceholder.Content   = _linesStopSequencePageHeaderView;
            
            InitializeComponent();
            
            this.Title = I18n.Get("Title_LinesPage");
            SetLineDescription(_line);
            
            // The page passes itself as the controller's listener, so the request started on the
            // next line is answered through OnCommandTriggered.
            _linesPageController = new LinesPageController(this);
            _linesPageController.CreateGeoObjectRequest(_line, lineRequestType, dateFilter);
        }

        void OnShowMapButtonClicked(object sender, EventArgs e)
        {
            // The map page gets the current line and the last stop list; the push is animated only
            // on iOS.
            Navigation.PushAsync(MapDetailPage.CreateInstance(_line, _stops), Device.RuntimePlatform == Device.iOS);
           
        }

        /// <summary>
        /// Stacks, top to bottom, the header placeholder, the hidden error area, the optional
        /// reverse-direction row and the scroll view, with zero spacing between them.
        /// </summary>
        protected override View CreatePageLayout()
        {
            var wrapper = new StackLayout
            {
                Spacing = 0,
            };
            wrapper.SetAutomationProperties("LinesStopSequence.Page");
            
            _passedStopStackLayout = new StackLayout()
            {
                IsVisible = false,
                Spacing = 0
            };
            
            _scrollView = new ScrollView(){ Padding = new Thickness(20,0,20,20) };

            _linesStopSequencePageHeaderContentPlaceholder = new ContentView();
            wrapper.Children.Add(_linesStopSequencePageHeaderContentPlaceholder);

            _errorAssistentLayout = new StackLayout
            {
                IsVisible = false
            };
            wrapper.Children.Add(_errorAssistentLayout);

            if (AppConfig.Instance.LinesStopSequencePage_ShowReverseButton)
            {
                wrapper.Children.Add(GetReverseDirectionView());
            }

            wrapper.Children.Add(_scrollView);
            

            return wrapper;
        }

        /// <summary>
        /// Builds a one-row grid with an auto-width column for the 25x25 icon and a star column for
        /// the localized label. A tap anywhere on the row calls OnTappedReverseDirection.
        /// </summary>
        private View GetReverseDirectionView()
        {
            _wrapper = new Grid
            {
                Padding = new Thickness(16, 12, 8, 12)
            };

            _wrapper.SetAutomationProperties("LinesStopSequencePage.View.ReverseDirection");

            _wrapper.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });

            _wrapper.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Auto
            });

            _wrapper.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = GridLength.Star
            });
            

            Image image = new Image
            {
                Source = ImageHelper.GetImageSource("reverse_direction", true),
                WidthRequest = 25,
                HeightRequest = 25,
                VerticalOptions = LayoutOptions.Center
            };
            image.SetAutomationProperties("LinesStopSequencePage.Image.ReverseDirection");

            Label label = new Label()
            {
                Text = I18n.Get("LineStopSequence_Reverse_Direction"),
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                HorizontalOptions = LayoutOptions.Start,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0)
            };
            label.SetAutomationProperties("LinesStopSequencePage.Label.ReverseDirection");
            
            _wrapper.Children.Add(image, 0, 0);
            _wrapper.Children.Add(label, 1, 0);

            TapGestureRecognizer reverseDirectionTapGestureRecognizer = new TapGestureRecognizer();
            reverseDirectionTapGestureRecognizer.Tapped += OnTappedReverseDirection;
            _wrapper.GestureRecognizers.Add(reverseDirectionTapGestureRecognizer);

            return _wrapper;
        }

        /// <summary>
        /// Leaving by Back disposes the timer, because the page is being left; any other navigation
        /// only stops it, so returning can restart it.
        /// </summary>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);

            // These subscriptions are renewed in OnNavigatedTo, so sleep and resume only affect
            // the timer while this page is current.
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppSleep");
            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppResume");

            if (mode == NavigationMode.Back)
            {
                DestroyVelocTimer();
            }
            else
            {
                PauseVelocTimer();
            }
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppSleep", (sender) =>
            {
                PauseVelocTimer();
            });

            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppResume", (sender) =>
            {
                ResumeVelocTimer();
            });

            // Only a Back return restarts the timer; ResumeVelocTimer does nothing if no timer
            // exists yet.
            if (mode == NavigationMode.Back)
            {
                ResumeVelocTimer();
            }
        }

        /// <summary>
        /// The icon comes from an image named "mot_" plus the line's MotTypeOrCode. The text joins
        /// number and destination with a space, so number "12" and destination "Central" give "12
        /// Central".
        /// </summary>
        private void SetLineDescription(Line line)
        {
            _linesStopSequencePageHeaderView.LineIcon.Source = ImageHelper.GetImageSource("mot_" + line.MotTypeOrCode, true);
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                _linesStopSequencePageHeaderView.LineDescription.Text = line.Number + " " + line.DestinationText;
            });

        }

        private void OnTappedReverseDirection(object sender, EventArgs e)
        {
            UserEngagementManager.Instance.HitTag(UserEngagementTags.LINESSSTOPSEQUENCEPAGE_REVERSE_DIRECTION_CLICKED);
            // If no reverse line exists, the controller's answer comes back as
            // LINE_NO_REVERSE_DIRECTION and shows a snackbar.
            _linesPageController.ReverseLineDirection();
        }

        /// <summary>
        /// Runs all handling on the main thread, since commands may come from the controller's
        /// requests or from the timer thread. A null command is ignored, and unknown actions fall
        /// through with no effect.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                if (cmd == null)
                {
                    return;
                }

                if (cmd.CommandAction.Equals(EvletroCommandAction.LINE_NO_REVERSE_DIRECTION))
                {
                    _linesPageController?.HidePleaseWait();

                    SetSnackbar(I18n.Get("LineStopSequence_Reverse_Direction_NotAvailable"), EvletroSnackbar.SnackbarDuration.MEDIUM);
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_STOPSEQUENCE))
                {
                    var line = (Line)cmd.GetParameter(EvletroCommandParameter.LINE);
                    // The line is wrapped in a FavouriteLine, and its stop sequence is set from
                    // the command's line.
                    var newLine = new FavouriteLine((Line)cmd.GetParameter(EvletroCommandParameter.LINE));
                    newLine.LineStopSequence = line.LineStopSequence;

                    // Lines tagged TAG_DONT_SAVE_IN_PROFILE are shown but not added to history.
                    if (!newLine.Tags.Contains(Line.TAG_DONT_SAVE_IN_PROFILE))
                    {
                        _linesPageController.UpdateHistory(newLine);
                    }

                    // From here on, _line is the new line, so the map button, stop rows and
                    // context actions use the line just received, for example after a reverse.
                    _line = newLine;
                    SetLineDescription(newLine);
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        _linesStopSequencePageHeaderView.ShowOnMapView.IsVisible = true;
                        DrawStopSequence((List<Odv>)cmd.GetParameter(EvletroCommandParameter.STOPSEQUENCE));
                    });


                    if (AppConfig.Instance.LinesStopSequencePage_VelocSupport)
                    {
                        // Disposing the old timer first keeps only one timer polling, even after
                        // several SHOW_STOPSEQUENCE commands such as repeated reverses.
                        DestroyVelocTimer();

                        // System.Timers.Timer repeats by default, so this fires every 15 seconds
                        // until stopped; Elapsed runs on a thread-pool thread.
                        _velocTimer = new System.Timers.Timer(15000);

                        _velocTimer.Elapsed += (sender, e) =>
                        {
                            // The closure captures newLine, so this timer keeps polling for that
                            // line even if _line changes later.
                            _linesPageController.CreateVelocRequest(newLine);
                        };

                        _velocTimer.Start();
                    }
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ERROR_ASSISTANT))
                {
                    var errorAssistantParameters = (ErrorAssistantParameters)cmd.GetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER);

                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        _linesPageController.HidePleaseWait();

                        _errorAssistentLayout.Children.Clear();
                        _errorAssistentLayout.IsVisible = true;
                        // The stop list and the reverse row are hidden while the error assistant
                        // is visible; HIDE_ERROR_ASSISTANT shows the stop list again but not the
                        // reverse row.
                        _passedStopStackLayout.IsVisible = false;

                        if (_wrapper != null)
                        {
                            _wrapper.IsVisible = false;
                        }

                        _errorAssistentLayout.Children.Add(ErrorAssistant.GenerateErrorAssistantView(errorAssistantParameters));
                    });

                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_ERROR_ASSISTANT))
                {
                    _errorAssistentLayout.IsVisible = false;
                    _passedStopStackLayout.IsVisible = true;
                }
                else if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE) && cmd.HasParameter(EvletroCommandParameter.VEHICLES))
                {
                    _vehicles = (List<Veloc>)cmd.GetParameter(EvletroCommandParameter.VEHICLES);

                    // Redraws with the stored stops; if no stop sequence has arrived yet,
                    // DrawStopSequence returns without drawing.
                    DrawStopSequence(_stops);
                }
            });

        }

        /// <summary>
        /// A null list returns early and keeps the current content. An empty list is stored, but
        /// the rebuild is skipped, so earlier rows stay. Either way, a non-null list makes the stop
        /// layout visible and puts it in the scroll view.
        /// </summary>
        private void DrawStopSequence(List<Odv> stops)
        {

            if (stops == null)
            {
                return;
            }

            _stops = stops;
            
            if (stops != null && stops.Count > 0)
            {
                _passedStopStackLayout.Children.Clear();

                Label eventuallyDisclaimer = new Label()
                {
                    Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                    Text = I18n.Get("LineStopSequence_Disclaimer"),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    Margin = EvletroThickness.Thickness(0,10,0,15)
                };
				_passedStopStackLayout.Children.Add( eventuallyDisclaimer );

				foreach (var odv in stops)
                {
                    // Each stop gets the first vehicle whose CurrentStop id equals the stop's id,
                    // or null when no vehicle list exists or none matches.
                    AddSingleStop(odv, _vehicles?.Find(obj => obj.CurrentStop?.Id != null && obj.CurrentStop.Id.Equals(odv.Id)));
                }
            }

            _passedStopStackLayout.IsVisible = true;
            _scrollView.Content = _passedStopStackLayout;
        }

        /// <summary>
        /// A new view is created for each stop; _linesStopSequenceView ends up pointing only at the
        /// last row built.
        /// </summary>
        private void AddSingleStop(Odv odv, Veloc vehicle = null)
        {
            _linesStopSequenceView = LinesStopSequenceView.CreateInstance();
            _linesStopSequenceView.Init(odv, _vehicles, _line, _stops, vehicle);

            _passedStopStackLayout.Children.Add(_linesStopSequenceView.GetGridView());
        }

        /// <summary>
        /// The chosen action is compared with localized action-sheet texts, so these keys must
        /// match the texts offered to the user. Null, empty or unknown actions do nothing.
        /// </summary>
        private void HandleContextMenuResponse(string action, Odv odv)
        {
            if (string.IsNullOrEmpty(action))
                return;

            if (action.Equals(I18n.Get("ActionSheetEntry_AsDeparture")))
            {
                // The stop is stored under the departure-point key, and the navigation stack is
                // cleared before switching to the departures section; origin and destination do
                // the same with the trips section.
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, odv);

                NavigationManager.Instance.ClearNavigationStack();
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.DEPARTURES);
            } else if (action.Equals(I18n.Get("ActionSheetEntry_FromHere"))) {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_ORIGIN, odv);

                NavigationManager.Instance.ClearNavigationStack();
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
            } else if (action.Equals(I18n.Get("ActionSheetEntry_ToHere"))) {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DESTINATION, odv);

                NavigationManager.Instance.ClearNavigationStack();
                NavigationManager.Instance.SwitchToSection(AppConfig.SidebarMenuEntry.TRIPS);
            } else if (action.Equals(I18n.Get("ActionSheetEntry_ShownOnMap"))) {
                // The stop takes the line's MOT code and type before it is passed with the line
                // and stops to the map page.
                odv.CorrespondingLineMotCode = _line.MotCode;
                odv.CorrespondingLineMotType = _line.MotType;
                NavigationManager.Instance.PushAsync(MapDetailPage.CreateInstance(odv, _line, _stops), false, false);
            }
        }

        private void ResumeVelocTimer()
        {
            if (_velocTimer != null)
            {
                _velocTimer.Start();
            }
        }

        private void PauseVelocTimer()
        {
            if (_velocTimer != null)
            {
                _velocTimer.Stop();
            }
        }

        /// <summary>
        /// Stopping before disposing ends the polling, and nulling the field lets the pause and
        /// resume methods skip it afterwards.
        /// </summary>
        private void DestroyVelocTimer()
        {
            if (_velocTimer != null)
            {
                _velocTimer.Stop();
                _velocTimer.Dispose();
                _velocTimer = null;
            }
        }
    }
}
