/*
 * Shows the trips calculated for the origin, destination and vias held by TripPageController,
 * either as a list or as a graphic, and keeps that display in step with the controller.
 * CreatePageLayout stacks a header view, an option view, an error-assistant area, the list area
 * and an optional footer; the graphic is built the first time the bar mode is chosen and is
 * appended at the end of the root layout. OnNavigatedTo and the header, option and toolbar
 * handlers decide when to call TryToCalculateTrip, and the controller answers through
 * OnCommandTriggered, which rebinds the list, redraws the graphic or swaps in the error assistant.
 * The shared string _currentMode ("LIST" or "BAR_VERTICAL") and the error layout's visibility
 * together decide whether the list area or the graphic is visible. All view changes made from
 * commands are wrapped in MainThreadHelper calls.
 */
using Com.Evletro.Common;
using Com.Evletro.Common.Accessibility;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Converters;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.EvletroEventArgs;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.TripGraphic;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Utils;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Efa.Views.Trips;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.ViewModels.Trips;
using Com.Evletro.Companion.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
    public class TripResultPage : TripBasePage
    {

        /* *
         * CONST
         * */
        /** The template type. */
        public static Type TEMPLATE_TYPE = typeof(TripResultPage);

        /* *
         * VISUAL
         * */

        /** The root layout. */
        protected StackLayout _rootLayout;
        /// <summary>
        /// Hosts the view built by ErrorAssistant; while it is visible the list area, the graphic
        /// and the footer are hidden, and switching to LIST mode will not reveal the list area.
        /// </summary>
        protected StackLayout _errorAssistentLayout;
        
        /** The trip list view. */
        protected ListView _tripListView;
        /// <summary>
        /// Grid that hosts the list view; its visibility, not the list view's, is what the mode
        /// switch and the error assistant toggle.
        /// </summary>
        protected Grid _tripListViewArea;
        /// <summary>
        /// Exists only when AppConfig registers a non-null footer for this page; every use checks
        /// it for null first.
        /// </summary>
        protected View _tripListFooter;

        /// <summary>
        /// Built lazily on the first BAR_VERTICAL selection and then reused; it is taken out of the
        /// root layout when the page is left and put back when the page is shown again.
        /// </summary>
        protected SkiaTripGraphic _tripGraphic;

        /// <summary>
        /// Its BindingContext is the list view (set in CreateTripResultListView), so its
        /// "ItemsSource.Count" binding follows the list's current results.
        /// </summary>
        protected TripResultOptionView _tripResultOptionView;

        public static TripResultPage CreateInstance()
        {
            // Goes through TEMPLATE_TYPE instead of calling the constructor, so a reassigned
            // TEMPLATE_TYPE yields the subtype.
            return (TripResultPage)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        /// <summary>
        /// Continue-journey sets this to false so that the next back navigation away from the page
        /// skips TripPageController.NewTrip; OnNavigatedFrom restores it to true after each back
        /// navigation.
        /// </summary>
        private bool _newTripOnBackNavigation = true;
        protected List<EvletroToolbarItem> _toolbarItems = new List<EvletroToolbarItem>();

        /// <summary>
        /// Only "LIST" and "BAR_VERTICAL" change which view is visible; it starts as LIST and is
        /// overwritten on every OnNavigatedTo.
        /// </summary>
        protected string _currentMode = "LIST";

        /** Instantiates a new trip result page. */
        public TripResultPage()
        {
            // All setup runs from the constructor, so a subclass's overrides of InitControls run
            // before the subclass constructor body.
            Init();
        }

        private void Init()
        {
            _analyticsPageName = "TripResultPage";
            // InitControls is empty here and only serves as a hook for subclasses.
            InitControls();

            // On UWP the navigation bar is hidden and CreatePageLayout draws its own title bar
            // instead; other platforms show the localized title in the regular bar.
            if(Device.RuntimePlatform == "UWP")
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
            else
            {
                Title = I18n.Get(I18n.Title_TripResultPage);
            }

            // Runs before FillOdvInformation, which reads the controller's current stops into the
            // page.
            TripPageController.SetCurrentChangedSettings();

            FillOdvInformation();
        }

        protected override View CreatePageLayout()
        {
            // Zero spacing so the header, option view, error area, list area and footer sit flush
            // against each other in that order.
            _rootLayout = new StackLayout
            {
                Spacing = 0
            };

            // Set accessiblity automation properties
            _rootLayout.SetAutomationProperties("TripResult.Page");

            // UWP-only title bar built from the PrimaryColor, LabelTitleStyle and
            // ToolbarElementColor application resources; the colour keys are read with the
            // resource indexer and cast, so they must exist, while a missing or non-Style
            // LabelTitleStyle just leaves Style null.
            if (Device.RuntimePlatform == "UWP")
            {
                // hack black title bar
                var blackTitleBarLayout = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"]
                };
                // Same localized title as the Title property used on other platforms.
                var titleLbl = new Label
                {
                    Text = I18n.Get(I18n.Title_TripResultPage),
                    Margin = EvletroThickness.Thickness(20, 12, 0, 10),
                    Style = Application.Current.Resources["LabelTitleStyle"] as Style,
                    TextColor = (Color)Application.Current.Resources["ToolbarElementColor"]
                };
                titleLbl.SetAutomationProperties("TripResultPage.Label.Title");
                blackTitleBarLayout.Children.Add(titleLbl);
                _rootLayout.Children.Add(blackTitleBarLayout);
                // hack black title bar
            }

            // The header owns the stop inputs and settings display; each of its events is routed
            // to a handler that changes controller state and, where needed, triggers
            // TryToCalculateTrip.
            _tripPageHeaderView = TripPageHeaderView.CreateInstance(TripPageHeaderView.TripPageType.TripResultPage);
            _tripPageHeaderView.OnChangedSettingsViewClick += ChangedSettingsView_Click;
            _tripPageHeaderView.OnCurrentPositionClick += OriginInputCurrentPosition_Click;
            _tripPageHeaderView.OnOriginInputClick += OriginInput_Click;
            _tripPageHeaderView.OnDestinationInputClick += DestinationInput_Click;
            _tripPageHeaderView.OnViaInputClick += ViaInput_Click;
            _tripPageHeaderView.OnReturnTripClick += ReturnTrip_Click;
            _tripPageHeaderView.OnRemoveViaClick += RemoveVia_Click;
            _tripPageHeaderView.OnRefreshClick += Refresh_Click;
            _tripPageHeaderView.OnEditClick += Edit_Click;
            _tripPageHeaderView.OnHeaderViewTypeChanged += HeaderViewTypeChanged;
            _rootLayout.Children.Add(_tripPageHeaderView);

            _tripResultOptionView = TripResultOptionView.CreateInstance();
            // Copied once here and again on every HeaderViewTypeChanged, so the option view always
            // matches the header's type.
            _tripResultOptionView.HeaderViewType = _tripPageHeaderView.HeaderViewType;
            // In the separated multimodal mode the option buttons keep their default visibility;
            // in other modes their visibility follows the result count through
            // NumberOfItemsIsVisibleConverter.
            if (!AppConfig.Instance.Trips_MultimodalViewMode.Equals(AppConfig.MultimodalViewMode.SEPERATED)) // in the seperated mode, we do not need the radiobuttons
            {
                // The binding path is resolved against the option view's BindingContext, which
                // CreateTripResultListView sets to the list view right after this.
                _tripResultOptionView.SetBinding(TripResultOptionView.AreButtonsVisibleProperty, new Binding("ItemsSource.Count", BindingMode.Default, new NumberOfItemsIsVisibleConverter()));
            }
            // Mode, earlier/later, first/last and multimodal tab events all end in controller
            // requests or in switching between list and graphic.
            _tripResultOptionView.OnTripModeSelected += TripDisplayModePullHandlerView_OnTripModeSelected;
            _tripResultOptionView.OnEarlierButtonClicked += TripEarlierLaterView_OnEarlierButtonClicked;
            _tripResultOptionView.OnLaterButtonClicked += TripEarlierLaterView_OnLaterButtonClicked;
            _tripResultOptionView.OnFirstButtonClicked += TripEarlierLaterView_OnFirstButtonClicked;
            _tripResultOptionView.OnLastButtonClicked += TripEarlierLaterView_OnLastButtonClicked;
            _tripResultOptionView.OnMultiModalTabChanged += TripOptionView_OnMultiModalTabChanged;
            _rootLayout.Children.Add(_tripResultOptionView);

            // Must exist before CreateTripResultListView runs, since that method returns without
            // building anything when the area is null.
            _tripListViewArea = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Also depends on _tripResultOptionView already being created, because it sets that
            // view's BindingContext.
            CreateTripResultListView();

            // Hidden until a SHOW_ERROR_ASSISTANT command fills it.
            _errorAssistentLayout = new StackLayout
            {
                IsVisible = false
            };

            // Added above the list area, so a shown error assistant appears in the same place the
            // results would.
            _rootLayout.Children.Add(_errorAssistentLayout);
            _rootLayout.Children.Add(_tripListViewArea);

            // Both the key and a non-null entry are required; GetView is called once and the
            // resulting view kept so its visibility can be toggled later.
            if (AppConfig.Instance.Footers.ContainsKey(FooterLocation.TripResultPage) && AppConfig.Instance.Footers[FooterLocation.TripResultPage] != null)
            {
                _tripListFooter = AppConfig.Instance.Footers[FooterLocation.TripResultPage].GetView();
                _rootLayout.Children.Add(_tripListFooter);
            }

            return _rootLayout;
        }

        /// <summary>
        /// Keeps the option view's header type in step whenever the header changes its own.
        /// </summary>
        protected void HeaderViewTypeChanged(object sender, EventArgs e)
        {
            _tripResultOptionView.HeaderViewType = _tripPageHeaderView.HeaderViewType;
        }

        /// <summary>
        /// Clears the vias in the controller and recalculates; if origin or destination is missing
        /// the calculation is skipped.
        /// </summary>
        protected void RemoveVia_Click(object sender, EventArgs e)
        {
            TripPageController.ResetVias();

            TryToCalculateTrip();
        }

        /// <summary>
        /// Virtual so subclasses can build a different list; it is a no-op when the list area has
        /// not been created.
        /// </summary>
        protected virtual void CreateTripResultListView()
        {
            if (_tripListViewArea == null)
            {
                return;
            }

            // RetainElement caching with uneven rows; the item template is chosen per view model
            // by TripViewTemplateSelector, and grouping, pull-to-refresh and scrolling are turned
            // off.
            _tripListView = new EvletroListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                IsScrollEnabled = false,
                GroupHeaderTemplate = global::Evletro.Companion.Util.DataTemplateManager.Instance.TripHeaderViewDataTemplate,
                ItemTemplate = new TripViewTemplateSelector(),
                Style = Application.Current.Resources["ListViewStyle"] as Style
            };
            // The automation id is fixed and the accessibility name is localized.
            _tripListView.SetAutomationProperties("TripResultPage.ListView.Results", I18n.Get(I18n.Accessibility_ResultList));

            // Results may not exist yet when the page is built; in that case ItemsSource stays
            // unset until a NEW_TRIP_RESULTS command assigns it.
            if (TripPageController != null && TripPageController.ActiveTripResults != null && TripPageController.ActiveTripResults.ObservableCollection != null)
            {
                _tripListView.ItemsSource = TripPageController.ActiveTripResults.ObservableCollection;
            }

            // Gives the option view's "ItemsSource.Count" binding its source.
            _tripResultOptionView.BindingContext = _tripListView;

            // Index 0 puts the list before any other child of the area grid, and Grid draws later
            // children above earlier ones.
            _tripListViewArea.Children.Insert(0, _tripListView);
        }

        /// <summary>
        /// Intentionally empty hook, called from Init.
        /// </summary>
        protected override void InitControls()
        {
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            // Resumes the controller before any calculation is triggered below; OnNavigatedFrom
            // pauses it again.
            TripPageController.Resume();

            // A new page always calculates, for the stops last chosen (a section switch shows this
            // page again for stops set elsewhere); coming back recalculates only after the changes
            // checked below.
            if (mode == NavigationMode.New)
            {
                if (HasOdvInformationChanged())
                {
                    FillOdvInformation();
                }
                // Runs whether or not the stops changed, so a freshly pushed page always asks for
                // trips when the stops are complete and viable.
                TryToCalculateTrip();
            }
            else if (mode == NavigationMode.Back)
            {
                // Returning from the date/time picker is reported as a TimeChanged parameter
                // change, together with the transport types of the trips currently shown.
                if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
                {
                    if (previousPageType.Equals(typeof(DateTimePickerPage)))
                    {
                        var userTrackingParameter = new Dictionary<string, string>();

                        // Collects each leg's mode of transport across all active trips; for two
                        // trips with legs of types x, y and z the string becomes "x,y,z," and the
                        // trailing comma is then removed to give "x,y,z".
                        string transportTypes = "";
                        if (TripPageController.GetActiveTripList() != null)
                        {
                            foreach (var trip in TripPageController.GetActiveTripList())
                            {
                                foreach (var partialTrip in trip.PartialTrips)
                                {
                                    transportTypes += partialTrip.Line.MotTypeOrCode.ToString() + ",";
                                }
                            }
                            // The check avoids calling Remove with index -1 when there were no
                            // trips or no legs, which would throw.
                            if (!string.IsNullOrEmpty(transportTypes))
                            {
                                transportTypes = transportTypes.Remove(transportTypes.Length - 1);
                            }
                        }

                        userTrackingParameter.Add(AnalyticsUserTrackingParameter.PARAMETER_CHANGED, "TimeChanged");
                        userTrackingParameter.Add(AnalyticsUserTrackingParameter.TRANSPORT_TYPE, transportTypes);
                        // A missing origin or destination is stored as a null value, which
                        // Dictionary allows for values.
                        userTrackingParameter.Add(AnalyticsUserTrackingParameter.START_STATION, TripPageController.CurrentOrigin != null ? TripPageController.CurrentOrigin.FullName : null);
                        userTrackingParameter.Add(AnalyticsUserTrackingParameter.END_STATION, TripPageController.CurrentDestination != null ? TripPageController.CurrentDestination.FullName : null);

                        AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.TRIP_PARAMETERS_CHANGED, userTrackingParameter);
                    }
                }

                // When this returns true the header is re-initialised and the stop and
                // excluded-line checks below are skipped for this navigation.
                bool forceOverview = TripPageController.RequestTripsIfSettingsChanged();
                if (forceOverview)
                {
                    _tripPageHeaderView.ReInit();
                }

                if (forceOverview == false)
                {
                    // Either changed stops or a differing excluded line in the global store causes
                    // the page to refresh the header and recalculate.
                    if (HasOdvInformationChanged() || DidExcludedLineChange())
                    {
                        // The excluded line is taken over only when the global store actually
                        // holds one, and the header's changed-settings view is given it as a
                        // one-element list.
                        if(GlobalDataManager.Instance.HasGlobalValue(EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE))
                        {
                            TripPageController.ExcludedLine = (Line)GlobalDataManager.Instance.GetGlobalValue(EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE);
                            _tripPageHeaderView.ChangedSettingsView.ExcludedLines = new List<Line>() { TripPageController.ExcludedLine };
                        }

                        _tripPageHeaderView.UpdateChangedSettings();

                        // FillOdvInformation runs before TryToCalculateTrip so the calculation
                        // uses the stops just read.
                        FillOdvInformation();
                        TryToCalculateTrip();
                    }
                }

                // Redraws with the current trips, because the active list may have changed while
                // another page was shown.
                if (_tripGraphic != null)
                {
                    _tripGraphic.UpdateTrips(TripPageController.GetActiveTripList(), SkiaTripGraphic.UpdateTripMode.Redraw);
                }

                // Coming back from the detail page in list mode, ItemsSource is cleared and
                // reassigned to the same collection so the list view rebuilds its cells.
                if (previousPageType.Equals(typeof(MapDetailPage)))
                {
                    if (_currentMode.Equals("LIST") && TripPageController.ActiveTripResults != null)
                    {
                        _tripListView.ItemsSource = null;
                        _tripListView.ItemsSource = TripPageController.ActiveTripResults.ObservableCollection;
                    }
                }
            }

            // OnNavigatedFrom removes the graphic from the layout; it is appended again here,
            // after the footer, whenever it exists and is missing.
            if (_tripGraphic != null && !_rootLayout.Children.Contains(_tripGraphic))
            {
                _rootLayout.Children.Add(_tripGraphic);
            }

            // Reapplies the display mode on every visit: with accessibility active the list is
            // forced, otherwise the stored TripOverViewMode app setting is used.
            TripDisplayModePullHandlerView_OnTripModeSelected(this,
            DependencyService.Get<IAccessibilityUtils>().IsActivated() ? "LIST" : ProfileManager.Instance.GetAppSetting("TripOverViewMode") as string);
            EvletroLogger.v("TripResultPage OnNavigatedTo" + mode.ToString());
        }

        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);
            // Pauses the controller while the page is not shown; OnNavigatedTo resumes it.
            TripPageController.Pause();

            if (mode == NavigationMode.Back)
            {
                // Leaving by back navigation starts a new trip only when automatic calculation is
                // configured and continue-journey has not cleared the flag; the flag is then reset
                // so the skip applies once.
                if (_newTripOnBackNavigation && AppConfig.Instance.TripCalculation_StartAutomatically)
                {
                    TripPageController.NewTrip();
                }
                _newTripOnBackNavigation = true;
            }

            if (_tripGraphic != null)
            {
                // Only removed from the layout; the field keeps the instance so the next visit can
                // reuse it.
                _rootLayout.Children.Remove(_tripGraphic);
            }

            EvletroLogger.v("TripResultPage OnNavigatedFrom" + mode.ToString());
        }

        protected override void OnDisappearing()
        {
            // Adds nothing to the base behaviour.
            base.OnDisappearing();
        }

        /**
         * Called by the page controller when an event was triggered.
         *
         * @param cmd
         *            The Command
         */
        public override void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            var controller = source;
            // New results and a changed category share one path; the view work is queued on the
            // main thread.
            if (cmd.CommandAction.Equals(EvletroCommandAction.NEW_TRIP_RESULTS) ||
                cmd.CommandAction.Equals(EvletroCommandAction.TRIP_CATEGORY_CHANGED))
            {
                MainThreadHelper.InvokeOnMainThread(()
                => {
                    // With no active results nothing is shown or hidden here, so an error
                    // assistant that is already visible stays visible.
                    if (TripPageController.ActiveTripResults != null && TripPageController.ActiveTripResults.Count > 0)
                    {
                        _errorAssistentLayout.IsVisible = false;
                        if (_tripListFooter != null)
                        {
                            _tripListFooter.IsVisible = true;
                        }

                        // Only the view matching the current mode is revealed; the other keeps its
                        // visibility.
                        if (_currentMode.Equals("BAR_VERTICAL") && _tripGraphic != null)
                        {
                            _tripGraphic.IsVisible = true;
                        }
                        else if (_currentMode.Equals("LIST"))
                        {
                            _tripListViewArea.IsVisible = true;
                        }

                        _tripListView.ItemsSource = TripPageController.ActiveTripResults.ObservableCollection;
                        if (_tripGraphic != null)
                        {
                            // A category switch redraws the graphic in Initial mode, while new
                            // results use Redraw.
                            _tripGraphic.UpdateTrips(TripPageController.GetActiveTripList(), cmd.CommandAction.Equals(EvletroCommandAction.TRIP_CATEGORY_CHANGED) ? SkiaTripGraphic.UpdateTripMode.Initial : SkiaTripGraphic.UpdateTripMode.Redraw);
                        }

                        // After a 200 ms delay the list is unbound and rebound on the main thread;
                        // the lambda reads ActiveTripResults at that later time, not the value
                        // captured now.
                        Task.Run(async () =>
                        {
                            await Task.Delay(200);
                            MainThreadHelper.InvokeOnMainThread(()
                                => {
                                    _tripListView.ItemsSource = null; // See Ticket 2678 for further details on this
                                    _tripListView.ItemsSource = TripPageController.ActiveTripResults.ObservableCollection;
                                });
                        });

                    }

                    // The overview analytics event is sent whether or not there were any results.
                    if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
                    {
                        var userTrackingParameter = new Dictionary<string, string>();

                        string transportTypes = "";
                        if (TripPageController.GetActiveTripList() != null)
                        {
                            foreach (var trip in TripPageController.GetActiveTripList())
                            {
                                foreach (var partialTrip in trip.PartialTrips)
                                {
                                    transportTypes += partialTrip.Line.MotTypeOrCode.ToString() + ",";
                                }
                            }
                            if (!string.IsNullOrEmpty(transportTypes))
                            {
                                transportTypes = transportTypes.Remove(transportTypes.Length - 1);
                            }
                        }

                        userTrackingParameter.Add(AnalyticsUserTrackingParameter.TRANSPORT_TYPE, transportTypes);
                        userTrackingParameter.Add(AnalyticsUserTrackingParameter.START_STATION, TripPageController.CurrentOrigin != null ? TripPageController.CurrentOrigin.FullName : null);
                        userTrackingParameter.Add(AnalyticsUserTrackingParameter.END_STATION, TripPageController.CurrentDestination != null ? TripPageController.CurrentDestination.FullName : null);

                        AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.TRIP_OVERVIEW, userTrackingParameter);
                    }
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                // A selected trip opens the detail page with the trip, all trip items of the
                // active results, the excluded line and true; the command is ignored when there
                // are no active results.
                if (cmd.HasParameter(EvletroCommandParameter.TRIP))
                {
                    if (TripPageController.ActiveTripResults == null)
                    {
                        return;    
                    }
                    var trip = (Trip)cmd.GetParameter(EvletroCommandParameter.TRIP);

                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        NavigationManager.Instance.PushPageTypeAsync(MapDetailPage.TEMPLATE_TYPE, new object[] { trip, TripPageController.ActiveTripResults.TripItems, TripPageController.ExcludedLine, true }, false);
                    });
                }
                else if (cmd.HasParameter(EvletroCommandParameter.ODV) && controller is StopFinderPageController && HasOdvInformationChanged())
                {
                    FillOdvInformation();
                    TryToCalculateTrip();
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_TICKETS))
            {
                // Tickets are listed only when the trip has at least one; the push is animated on
                // iOS only.
                Trip trip = (Trip)cmd.GetParameter(EvletroCommandParameter.TRIP);

                if (trip.Tickets.Count > 0)
                {
                    Navigation.PushAsync(TripTicketListPage.CreateInstance(trip), Device.RuntimePlatform == "iOS");
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ERROR_ASSISTANT))
            {
                var errorAssistantParameters = (ErrorAssistantParameters)cmd.GetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER);

                // While paging for earlier or later trips, an error is shown only as a short
                // snackbar with the assistant header, leaving the results already on screen
                // untouched.
                if (TripPageController.TripCalculationMode.Equals("earlier") ||
                    TripPageController.TripCalculationMode.Equals("later"))
                {
                    SetSnackbar(errorAssistantParameters.Header, EvletroSnackbar.SnackbarDuration.SHORT);
                }
                else
                {
                    // Unless the parameters ask to keep it shown, any assistant button hides the
                    // assistant again, restores the footer and the view chosen by _currentMode,
                    // and pops the page when GoBackAfterButtonClick is set.
                    if (!errorAssistantParameters.DontHideErrorAssistantOnClick)
                    {
                        errorAssistantParameters.AnyButtonClickedAction = () =>
                        {
                            MainThreadHelper.InvokeOnMainThread(() =>
                            {
                                _errorAssistentLayout.IsVisible = false;
                                if (_tripListFooter != null)
                                {
                                    _tripListFooter.IsVisible = true;
                                }

                                if (_currentMode.Equals("BAR_VERTICAL") && _tripGraphic != null)
                                {
                                    _tripGraphic.IsVisible = true;
                                }
                                else if (_currentMode.Equals("LIST"))
                                {
                                    _tripListViewArea.IsVisible = true;
                                }

                                if (errorAssistantParameters.GoBackAfterButtonClick)
                                {
                                    NavigationManager.Instance.PopAsync();
                                }
                            });
                        };
                    }

                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        if (_errorAssistentLayout != null)
                        {
                            // Only one assistant view is kept: the previous one is removed before
                            // the new one is generated from the parameters.
                            _errorAssistentLayout.Children.Clear();
                            _errorAssistentLayout.Children.Add(ErrorAssistant.GenerateErrorAssistantView(errorAssistantParameters));
                            _errorAssistentLayout.IsVisible = true;

                            if (_tripListFooter != null)
                            {
                                _tripListFooter.IsVisible = false;
                            }

                            // Forces a layout pass so the newly added content is measured at once.
                            _errorAssistentLayout.ForceLayout();
                        }
                        // Both result views are hidden while the assistant is shown, regardless of
                        // the current mode.
                        _tripListViewArea.IsVisible = false;

                        if (_tripGraphic != null)
                        {
                            _tripGraphic.IsVisible = false;
                        }
                    });
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.REQUEST_TRIPS))
            {
                // A new request hides any error assistant and shows the footer and the list view
                // itself; the list area's visibility is left as the mode set it.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _errorAssistentLayout.IsVisible = false;
                    if (_tripListFooter != null)
                    {
                        _tripListFooter.IsVisible = true;
                    }

                    _tripListView.IsVisible = true;
                });

                // Re-initialising the header happens outside the main-thread block and is skipped
                // when the header is in its Summary form.
                if (!_tripPageHeaderView.HeaderViewType.Equals(TripPageHeaderView.TripHeaderViewType.Summary))
                {
                    _tripPageHeaderView.ReInit();
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.TRIP_CALCULATION_FINISHED))
            {
                MainThreadHelper.CheckedInvokeOnMainThread(()
                =>
                {
                    // Stays empty when the command carries no controller key, so the multimodal
                    // and walk checks below do not match.
                    string controllerKey = "";
                    if (cmd.HasParameter(EvletroCommandParameter.CONTROLLER_KEY))
                    {
                        controllerKey = (string)cmd.GetParameter(EvletroCommandParameter.CONTROLLER_KEY);
                    }
                    // update SkiaTripGraphic
                    if (_tripGraphic != null)
                    {
                        // Calculation modes map to graphic updates: "earlier" and "first" give
                        // Earlier, "later" and "last" give Later, and anything else gives Redraw.
                        SkiaTripGraphic.UpdateTripMode mode = SkiaTripGraphic.UpdateTripMode.Redraw;
                        if (TripPageController.TripCalculationMode.Equals("earlier") || TripPageController.TripCalculationMode.Equals("first"))
                        {
                            mode = SkiaTripGraphic.UpdateTripMode.Earlier;
                        }
                        else if (TripPageController.TripCalculationMode.Equals("later") || TripPageController.TripCalculationMode.Equals("last"))
                        {
                            mode = SkiaTripGraphic.UpdateTripMode.Later;
                        }

                        _tripGraphic.UpdateTrips(TripPageController.GetActiveTripList(), mode);
                    }

                    // Any exception while scrolling is caught and ignored, so the walk-only check
                    // below still runs.
                    try
                    {
                        // Focusing on the first or last trip should only be happening if the results are already shown.

                        if (_tripListView.ItemsSource != null)
                        {
                            // Earlier results scroll the first item to the top with animation,
                            // later results scroll to the last item without it, and otherwise a
                            // finished multimodal calculation can scroll to the first alternative
                            // trip when configured.
                            string mode = (string)cmd.GetParameter(EvletroCommandParameter.MODE);
                            if ("earlier".Equals(mode))
                            {
                                var firstTrip = _tripListView.ItemsSource.Cast<TripViewModel>().FirstOrDefault();
                                if (firstTrip != null)
                                {
                                    _tripListView.ScrollTo(firstTrip, ScrollToPosition.Start, true);
                                }
                            }
                            else if ("later".Equals(mode))
                            {
                                var lastTrip = _tripListView.ItemsSource.Cast<TripViewModel>().LastOrDefault();
                                if (lastTrip != null)
                                {
                                    _tripListView.ScrollTo(lastTrip, ScrollToPosition.Start, false);
                                }
                            }
                            else if (controllerKey.Equals("Multimodal"))
                            {
                                if (AppConfig.Instance.Trips_AutoScrollToMultimodal == true)
                                {
                                    var firstMultimodalTrip = FindFirstMultimodalTripView();
                                    if (firstMultimodalTrip != null)
                                    {
                                        _tripListView.ScrollTo(firstMultimodalTrip, ScrollToPosition.Start, true);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // WORKAROUND: Open TripDetails directly (That most of the times would coincide with a single Walk trip event hence view cycle never occurs)
                    List<Trip> tripList = TripPageController.GetActiveTripList();
                    // Example: a single active trip made only of walking legs, finished for the
                    // category that is currently active, opens its detail page at once; a finish
                    // for another category key does not.
                    if (TripListContainsOnlyFootwalk(tripList) && TripPageController.GetActiveTripCategoryKey().Equals(controllerKey))
                    {
                        Navigation.PushAsync(MapDetailPage.CreateInstance(tripList[0], TripPageController.ActiveTripResults.TripItems, TripPageController.ExcludedLine, true), Device.RuntimePlatform == "iOS");
                    }
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_MESSAGE))
            {
                // Shows the message in an alert with localized Information and Ok texts.
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await DisplayAlert(I18n.Get(I18n.Information), cmd.GetParameter(EvletroCommandParameter.MESSAGE) as string, I18n.Get(I18n.Ok));
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_SNACKBAR))
            {
                string message = (string)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                // SHORT is used unless the command carries its own duration.
                EvletroSnackbar.SnackbarDuration duration = EvletroSnackbar.SnackbarDuration.SHORT;
                if (cmd.HasParameter(EvletroCommandParameter.DURATION))
                {
                    duration = (EvletroSnackbar.SnackbarDuration)cmd.GetParameter(EvletroCommandParameter.DURATION);
                }
                SetSnackbar(message, duration);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HIDE_SNACKBAR))
            {
                RemoveSnackbar();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE_DATE_TIME))
            {
                // Only refreshes the time shown in the header; no new calculation is requested
                // here.
                _tripPageHeaderView.UpdateTime();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATE_TAB_HEADER))
            {
                // Refreshes one tab with that category's trip items and tells the option view
                // whether it is the active category; the key must exist in TripResults.
                if (cmd.HasParameter(EvletroCommandParameter.CONTROLLER_KEY))
                {
                    string controllerKey = cmd.GetParameter(EvletroCommandParameter.CONTROLLER_KEY).ToString();
                    _tripResultOptionView.UpdateTabHeader(controllerKey, TripPageController.TripResults[controllerKey].TripItems, controllerKey.Equals(TripPageController.GetActiveTripCategoryKey()));
                }
            }
        }

        /// <summary>
        /// Returns the item right after the first AlternativesHeader. Example: for [trip, trip,
        /// header, trip] the loop counts 1, 2, then 3 at the header and stops, so ElementAt(3) is
        /// the last trip; with no header, or a header as the last item, index equals Count and null
        /// is returned.
        /// </summary>
        protected TripViewModel FindFirstMultimodalTripView()
        {
            int index = 0;
            foreach (TripViewModel tripViewModel in TripPageController.ActiveTripResults.ObservableCollection)
            {
                if (tripViewModel.ViewType == TripViewModel.TripViewType.AlternativesHeader)
                {
                    index++; // We offset the position by 1 to get the trip view, not the header view
                    break;
                }
                index++;
            }

            if (TripPageController.ActiveTripResults.ObservableCollection.Count > index)
            {
                return TripPageController.ActiveTripResults.ObservableCollection.ElementAt(index);
            }

            return null;
        }

        /// <summary>
        /// True only for exactly one trip with no public-transport leg; null, empty or multi-trip
        /// lists give false, and a single trip with no legs at all gives true.
        /// </summary>
        protected bool TripListContainsOnlyFootwalk(List<Trip> trips)
        {
            if (trips == null || trips.Count != 1)
            {
                return false;
            }

            foreach (var partialTrip in trips[0].PartialTrips)
            {
                if (partialTrip.IsPublicTransport)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true only when a request was sent; incomplete stops return false without any
        /// message.
        /// </summary>
        protected override bool TryToCalculateTrip()
        {
            if (AreAllOdvsSet())
            {
                bool isOdvSelectionViable = TripHelper.IsOdvSelectionViable(TripPageController.CurrentOrigin, TripPageController.CurrentDestination, TripPageController.CurrentVias);

                // The mode is reset to "normal" before the viability check, so later earlier/later
                // handling no longer sees a paging mode.
                TripPageController.TripCalculationMode = "normal";

                if (isOdvSelectionViable)
                {
                    TripPageController.RequestTrips();
                    return true;
                }
                else
                {
                    // Non-viable selections pick the message by the vias: without vias the results
                    // are cleared and an origin-equals-destination snackbar is shown; when the
                    // first via differs from the origin the same snackbar appears but results
                    // stay; otherwise results are cleared and the via variant is shown.
                    if (TripPageController.CurrentVias == null || TripPageController.CurrentVias.Count == 0)
                    {
                        MainThreadHelper.InvokeOnMainThread(() =>
                        {
                            TripPageController.ClearTripResults();
                            SetSnackbar(I18n.Get(I18n.Error_OriginAndDestinationIdentical), EvletroSnackbar.SnackbarDuration.MEDIUM);
                        });
                    }
                    else if (!TripPageController.CurrentVias.First().Point.EqualsForEFA(TripPageController.CurrentOrigin))
                    {
                        MainThreadHelper.InvokeOnMainThread(() =>
                        {
                            SetSnackbar(I18n.Get(I18n.Error_OriginAndDestinationIdentical), EvletroSnackbar.SnackbarDuration.MEDIUM);
                        });
                    }
                    else
                    {
                        MainThreadHelper.InvokeOnMainThread(() =>
                        {
                            TripPageController.ClearTripResults();
                            SetSnackbar(I18n.Get(I18n.Error_OriginAndDestinationAndViaIdentical), EvletroSnackbar.SnackbarDuration.MEDIUM);
                        });
                    }

                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Origin and destination are always required; a via list is required only while the header
        /// shows via input, and an empty list still passes.
        /// </summary>
        private bool AreAllOdvsSet()
        {
            if (TripPageController.CurrentOrigin == null)
            {
                return false;
            }
            if (TripPageController.CurrentDestination == null)
            {
                return false;
            }
            if (_tripPageHeaderView.IsViaShown && TripPageController.CurrentVias == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rebuilds the whole toolbar from the current config and favourite state; the favourite
        /// actions call it again so their item flips between add and remove.
        /// </summary>
        protected override void UpdateToolbar()
        {
            _toolbarItems.Clear();
            EvletroToolbarItem toolbarItem;


            if (AppConfig.Instance.DeparturesAndTrips_ShowRefreshInToolbar)
            {
                // Refresh updates the header time and clears the excluded line in both controller
                // and header before requesting trips directly, without the stop checks of
                // TryToCalculateTrip.
                toolbarItem = new EvletroToolbarItem(I18n.Get(I18n.Refresh), 
                ImageHelper.GetIconPath("toolbar_reload"), () => 
                {
                    _tripPageHeaderView.UpdateTime();
                    TripPageController.ResetExcludedLine();
                    _tripPageHeaderView.ChangedSettingsView.UpdateExcludedLine(null);
                    TripPageController.RequestTrips();
                }, ToolbarItemOrder.Primary);
                toolbarItem.SetAutomationProperties("TripResultPage.ActionMenuItemView.Refresh", I18n.Get(I18n.Refresh));
                _toolbarItems.Add(toolbarItem);
            }

            if (AppConfig.Instance.Trips_ShowSettingsInToolbar)
            {
                // Lock variable to prevent opening the settings multiple times
                bool maederLocked = false;

                // maederLocked is captured by the lambda, so taps while the settings page push is
                // awaited are ignored; each toolbar rebuild creates a fresh variable starting at
                // false.
                toolbarItem = new EvletroToolbarItem(I18n.Get(I18n.Toolbar_Settings), ImageHelper.GetIconPath("toolbar_settings"), async () =>
                {
                    if (maederLocked == false)
                    {
                        maederLocked = true;
                        await NavigationManager.Instance.PushAsync(new SettingsPage(), false, false);
                        maederLocked = false;
                    }
                }, ToolbarItemOrder.Primary);
                toolbarItem.SetAutomationProperties("TripResultPage.ActionMenuItemView.Settings", I18n.Get(I18n.Toolbar_Settings));
                _toolbarItems.Add(toolbarItem);
            }

            // Starts a new trip in the controller and then leaves the page.
            toolbarItem = new EvletroToolbarItem(I18n.Get(I18n.Toolbar_NewTrip), "", async () =>
            {
                TripPageController.NewTrip();
                await NavigationManager.Instance.PopAsync();
            }, ToolbarItemOrder.Secondary);
            toolbarItem.SetAutomationProperties("TripResultPage.ActionMenuItemView.NewTrip", I18n.Get(I18n.Toolbar_NewTrip));
            _toolbarItems.Add(toolbarItem);

            if (AppConfig.Instance.Trips_EnableJourneyContinuation)
            {
                // Clearing _newTripOnBackNavigation before popping keeps OnNavigatedFrom from
                // calling NewTrip, so the state set by ContinueJourney survives the back
                // navigation.
                toolbarItem = new EvletroToolbarItem(I18n.Get(I18n.Toolbar_ContinueJourney), "", async () =>
                {
                    TripPageController.ContinueJourney();
                    _newTripOnBackNavigation = false;

                    await NavigationManager.Instance.PopAsync();
                }, ToolbarItemOrder.Secondary);
                toolbarItem.SetAutomationProperties("TripResultPage.ActionMenuItemView.ContinueJourney", I18n.Get(I18n.Toolbar_ContinueJourney));
                _toolbarItems.Add(toolbarItem);
            }

            // First and last trip requests go straight to the controller with no walk-only check.
            if (AppConfig.Instance.Trips_EnableFirstLastTripInToolbar)
            {
                toolbarItem = new EvletroToolbarItem(I18n.Get(I18n.Toolbar_FirstTrip), "", () =>
                {
                    TripPageController.RequestFirstTrip();
                }, ToolbarItemOrder.Secondary);
                toolbarItem.SetAutomationProperties("TripResultPage.ActionMenuItemView.FirstTrip", I18n.Get(I18n.Toolbar_FirstTrip));
                _toolbarItems.Add(toolbarItem);

                toolbarItem = new EvletroToolbarItem(I18n.Get(I18n.Toolbar_LastTrip), "", () =>
                {
                    TripPageController.RequestLastTrip();
                }, ToolbarItemOrder.Secondary);
                toolbarItem.SetAutomationProperties("TripResultPage.ActionMenuItemView.LastTrip", I18n.Get(I18n.Toolbar_LastTrip));
                _toolbarItems.Add(toolbarItem);
            }

            if (AppConfig.Instance.Trips_ShowFavouriteButtonInToolbar)
            {
                // The favourite state is read once per rebuild; both variants share the same
                // automation id and accessibility name.
                if (IsTripAlreadySavedAsFavourite())
                {
                    EvletroToolbarItem toolbarFavouriteItem = new EvletroToolbarItem(I18n.Get(I18n.Toolbar_Unfavorite_Trip),
                    "", () =>
                    {
                        // Removal uses a connection built from the current origin, destination and
                        // vias, the same shape IsTripAlreadySavedAsFavourite checks.
                        ProfileManager.Instance.RemoveFavouriteTrips(GenerateFavouriteConnection());
                        UpdateToolbar();
                        SetSnackbar(I18n.Get(I18n.TripResultPage_DeletedFavourite), EvletroSnackbar.SnackbarDuration.MEDIUM);
                    }, ToolbarItemOrder.Secondary);
                    toolbarFavouriteItem.SetAutomationProperties("TripResultPage.ActionMenuItemView.Favor", I18n.Get(I18n.Favor));
                    _toolbarItems.Add(toolbarFavouriteItem);
                }
                else
                {
                    EvletroToolbarItem toolbarFavouriteItem = new EvletroToolbarItem(I18n.Get(I18n.Toolbar_Favorite_Trip),
                    "", () =>
                    {
                        // Saved with an empty string as the last argument.
                        ProfileManager.Instance.UpdateFavouriteTrip(TripPageController.CurrentOrigin, TripPageController.CurrentDestination, TripPageController.CurrentVias, "");
                        UpdateToolbar();
                        SetSnackbar(I18n.Get(I18n.TripResultPage_SetAsFavourite), EvletroSnackbar.SnackbarDuration.MEDIUM);
                    }, ToolbarItemOrder.Secondary);
                    toolbarFavouriteItem.SetAutomationProperties("TripResultPage.ActionMenuItemView.Favor", I18n.Get(I18n.Favor));
                    _toolbarItems.Add(toolbarFavouriteItem);
                }
            }

            // Hands the collected items to ToolbarHelper, which applies them to this page.
            ToolbarHelper.UpdateToolbar(this, _toolbarItems);
        }

        /// <summary>
        /// Builds the connection from the controller's current stops, so the result changes
        /// whenever origin, destination or vias change.
        /// </summary>
        private FavouriteConnection GenerateFavouriteConnection()
        {
            Odv origin = TripPageController.CurrentOrigin;
            Odv destination = TripPageController.CurrentDestination;
            List<ViaPoint> vias = TripPageController.CurrentVias;

            return new FavouriteConnection(origin, destination, vias);
        }

        private bool IsTripAlreadySavedAsFavourite()
        {
            return ProfileManager.Instance.IsFavouriteTrip(GenerateFavouriteConnection());
        }

        /// <summary>
        /// Stores any mode string; only BAR_VERTICAL and LIST change visibility and send an
        /// analytics event, which happens on every call, including each page visit.
        /// </summary>
        protected void TripDisplayModePullHandlerView_OnTripModeSelected(object sender, string mode)
        {
            _currentMode = mode;
            if (mode.Equals("BAR_VERTICAL")) // position based
            {
                // The graphic is built once from the trip list active at that moment, subscribed
                // to its click events and appended to the end of the root layout.
                if (_tripGraphic == null)
                {
                    _tripGraphic = new SkiaTripGraphic(TripPageController.GetActiveTripList());
                    _tripGraphic.OnTripClicked += TripGraphic_OnTripClicked;
                    _tripGraphic.OnTripTicketClicked += TripGraphic_OnTripTicketClicked;
                    _rootLayout.Children.Add(_tripGraphic);
                }
                _tripGraphic.IsVisible = true;

                if (_tripListViewArea != null)
                {
                    _tripListViewArea.IsVisible = false;
                }

                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPRESULTPAGE_VIEW_GRAPHIC);
            }
            else if (mode.Equals("LIST")) // list based
            {
                if (_tripGraphic != null)
                {
                    _tripGraphic.IsVisible = false;
                }

                if (_tripListViewArea != null)
                {
                    // The list area stays hidden while the error assistant is visible, so
                    // switching to LIST does not cover the assistant.
                    if (_errorAssistentLayout == null || !_errorAssistentLayout.IsVisible)
                    {
                        _tripListViewArea.IsVisible = true;
                    }
                }

                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPRESULTPAGE_VIEW_LIST);
            }
        }

        private void TripGraphic_OnTripTicketClicked(object sender, Trip trip)
        {
            // A trip can open the ticket flow when it has tickets or when the ticket list page
            // accepts empty lists.
            if (trip.Tickets.Count > 0 || TripTicketListPage.SUPPORTS_EMPTY_TICKETS)
            {
                // Direct purchase needs at least one ticket; it shows the wait indicator and
                // passes the first ticket and the trip to the ticketing manager.
                if (AppConfig.Instance.Ticket_DirectlyPurchaseTicket && AppConfig.Instance.TicketingManager != null)
                {
                    if (trip.Tickets.Count == 0)
                    {
                        return;
                    }

                    TripPageController.ShowPleaseWait();
                    AppConfig.Instance.TicketingManager.ShowProduct(trip.Tickets[0], trip);
                }
                else
                {
                    // Otherwise the ticket list page is pushed without animation.
                    NavigationManager.Instance.PushAsync(TripTicketListPage.CreateInstance(trip), false, false);
                }
            }
            else
            {
                // Reached only when the trip has no tickets and empty lists are not supported.
                SetSnackbar(I18n.Get(I18n.Ticket_NotAvailable_Information), EvletroSnackbar.SnackbarDuration.MEDIUM);
            }
        }

        private void TripGraphic_OnTripClicked(object sender, Trip trip)
        {
            // Opens the same detail page, with the same arguments, as a trip selected in the list.
            NavigationManager.Instance.PushPageTypeAsync(MapDetailPage.TEMPLATE_TYPE, new object[] { trip, TripPageController.ActiveTripResults.TripItems, TripPageController.ExcludedLine, true }, false);
        }

        protected void TripEarlierLaterView_OnEarlierButtonClicked(object sender, EventArgs e)
        {
            // A result that is a single walk-only trip gets a snackbar instead of an earlier
            // request.
            if (TripListContainsOnlyFootwalk(TripPageController.GetActiveTripList()))
            {
                SetSnackbar(I18n.Get(I18n.TripResultPage_OnlyFootWalkInTripResult_EalierClicked), EvletroSnackbar.SnackbarDuration.MEDIUM);
            }
            else
            {
                TripPageController.RequestEarlierTrips();
            }
        }

        protected void TripEarlierLaterView_OnLaterButtonClicked(object sender, EventArgs e)
        {
            // Same walk-only check as the earlier button, with the matching later message.
            if (TripListContainsOnlyFootwalk(TripPageController.GetActiveTripList()))
            {
                SetSnackbar(I18n.Get(I18n.TripResultPage_OnlyFootWalkInTripResult_LaterClicked), EvletroSnackbar.SnackbarDuration.MEDIUM);
            }
            else
            {
                TripPageController.RequestLaterTrips();
            }
        }

        /// <summary>
        /// First and last requests go straight to the controller.
        /// </summary>
        protected void TripEarlierLaterView_OnFirstButtonClicked(object sender, EventArgs e)
        {
            TripPageController.RequestFirstTrip();
        }

        protected void TripEarlierLaterView_OnLastButtonClicked(object sender, EventArgs e)
        {
            TripPageController.RequestLastTrip();
        }

        protected void Edit_Click(object sender, EventArgs e)
        {
            // Copies an excluded line from the global store into the controller and the header;
            // without one, nothing changes.
            if (GlobalDataManager.Instance.HasGlobalValue(EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE))
            {
                TripPageController.ExcludedLine = (Line)GlobalDataManager.Instance.GetGlobalValue(EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE);
                _tripPageHeaderView.ChangedSettingsView.UpdateExcludedLine(new List<Line>() { TripPageController.ExcludedLine });
            }
        }

        /// <summary>
        /// True when the store holds a line but the controller has none, or when the controller's
        /// line does not equal the stored value (including when that value is null); false when
        /// both are null or equal.
        /// </summary>
        private bool DidExcludedLineChange()
        {
            if (TripPageController.ExcludedLine == null && GlobalDataManager.Instance.GetGlobalValue(EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE) != null)
            {
                return true;
            }
            else if (TripPageController.ExcludedLine != null && !TripPageController.ExcludedLine.Equals(
                (Line)GlobalDataManager.Instance.GetGlobalValue(EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE)))
            {
                return true;
            }
            return false;
        }

        protected override void ReturnTrip()
        {
            // The controller changes its own stops first, then the page recalculates with them.
            TripPageController.ReturnTrip();

            TryToCalculateTrip();
        }

        protected void TripOptionView_OnMultiModalTabChanged(object sender, string key)
        {
            // The tab key becomes the controller's active category, which decides which results
            // the page shows and scrolls through.
            TripPageController.SetActiveTripCategoryKey(key);
        }
    }
}
