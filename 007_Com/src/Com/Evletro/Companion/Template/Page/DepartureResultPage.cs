/*
 * Shows the departures for one stop as a grouped list, with a header view for choosing the stop,
 * filters and refresh. A DeparturePageController fills the list and a StopFinderPageController
 * resolves stops, and both report back through OnCommandTriggered. The page shares state with
 * other pages through GlobalDataManager: the current departure point, a backup of it, the line and
 * platform whitelists and the DateTimeSetting. The constructor taking an Odv opens a "more
 * departures" page: it backs up the shared point and replaces it, and leaving it by Back restores
 * the backup. OnNavigatedTo decides whether to reload the stop, and UpdateToolbar rebuilds the
 * refresh and favourite actions on each arrival.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Evletro.Companion.Template.Page;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.UserEngagement;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Utils;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Util;
using Com.Evletro.Companion.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
    /// <summary>
    /// Page listener for both controllers: commands from either arrive in OnCommandTriggered, told
    /// apart by their action and by the source's type.
    /// </summary>
    public class DepartureResultPage : EvletroAnchorPage, PageControllerListener
    {
        #region Class Fields

        /// <summary>
        /// The static factories build whatever type this field holds through Activator, so a
        /// subclass can be swapped in by assigning it here. Such a subclass needs both a
        /// parameterless constructor and one taking (Odv, bool).
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureResultPage);
        /// <summary>
        /// Stop finder used when the header's current-position button is tapped. Its listener is
        /// set to this page only in the parameterless constructor.
        /// </summary>
        private readonly StopFinderPageController _stopfinderPageController = new StopFinderPageController(false) { UsageType = StopFinderPageController.USAGETYPE_DEPARTUREPOINT, IgnoreLineAndPlatformFilter = false };
        public StopFinderPageController StopFinderPageController => _stopfinderPageController;
        /// <summary>
        /// The stop given to the "more departures" constructor; it stays null on a page built with
        /// the parameterless constructor. InitDeparturePoint prefers it over the shared point.
        /// </summary>
        protected Odv _departurePoint;
        protected DeparturePageController _departurePageController;
        /// <summary>
        /// Holds the previous-page type passed with the last Back arrival and stays null until one
        /// happens. OnNavigatedFrom reads it to choose between restoring the backed-up departure
        /// point and clearing the shared one.
        /// </summary>
        private System.Type _previousPageType;

        #endregion

        #region UI Fields
        private Grid _rootLayout;
        private DeparturePageHeaderView _departurePageHeaderView;
        private ContentView _departurePageHeaderContentPlaceholder;
        private Grid _listViewArea;
        private EvletroListView _departureList;
        private ContentView _errorAssistentView;
        private Label _titleLabel;
        #endregion

        #region Constructors

        /// <summary>
        /// Taken by the error-assistant and request-departures handlers so that showing and hiding
        /// the error view and the list are not interleaved between commands.
        /// </summary>
        private object _lockObject = new object();

        /// <summary>
        /// Rebuilt from scratch on each UpdateToolbar call, then handed to ToolbarHelper as a
        /// whole.
        /// </summary>
        protected List<EvletroToolbarItem> _toolbarItems = new List<EvletroToolbarItem>();

        /// <summary>
        /// Plain page: no own departure point, so the stop comes from the shared departure-point
        /// value when the page is navigated to.
        /// </summary>
        public DepartureResultPage()
        {
            Init(false);
            StopFinderPageController.ControllerListener = this;
        }

        /// <summary>
        /// Set only by the Odv constructor, before Init runs, because InitAdditionalControls reads
        /// it to hide the current-position image.
        /// </summary>
        private bool _isMoreDeparturePage;

        /// <summary>
        /// Makes departurePoint the shared departure point for the lifetime of this page. With
        /// clearLinePlatformFilters left true, the shared line and platform whitelists are also
        /// dropped, so the stop opens unfiltered.
        /// </summary>
        public DepartureResultPage(Odv departurePoint, bool clearLinePlatformFilters = true)
        {
            _departurePoint = departurePoint;
            _isMoreDeparturePage = true;

            // Keeps the point that was shared before this page replaced it. OnNavigatedFrom writes
            // it back on the way out.
            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT))
            {
                var OriginEvletroOdv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT);
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT_BACKUP, OriginEvletroOdv);
            }

            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, departurePoint);

            // Each whitelist is removed together with its select-all flag, and only when that
            // whitelist exists; a lone select-all flag is left in place.
            if (clearLinePlatformFilters)
            {
                if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines))
                {
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListLines);
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.Departures_LineFilterSelectAll);
                }
                if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListPlatforms))
                {
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.DepartureFilterWhiteListPlatforms);
                    GlobalDataManager.Instance.RemoveGlobalValue(Keys.Departures_PlatformFilterSelectAll);
                }
            }

            // Runs after _isMoreDeparturePage is set, so the header is built with the
            // current-position image already hidden.
            Init(true);
        }

        /// <summary>
        /// Builds a "more departures" page of type TEMPLATE_TYPE. The arguments go into the Odv
        /// constructor, so all its global-state side effects happen here.
        /// </summary>
        public static DepartureResultPage CreateInstance(Odv departurePoint, bool clearLinePlatformFilters = true)
        {
            return (DepartureResultPage)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { departurePoint, clearLinePlatformFilters });
        }

        public static DepartureResultPage CreateInstance()
        {
            return (DepartureResultPage)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        #endregion

        /// <summary>
        /// Builds three rows: an auto row, then the header placeholder in row 1 and the list area
        /// in row 2 taking the remaining height. A fourth auto row is added only for a footer. Init
        /// later fills the placeholder and binds the list, so both must exist by the time Init
        /// runs.
        /// </summary>
        protected override View CreatePageLayout()
        {
            _rootLayout = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Dummy Page Label for Accessibility
            _rootLayout.SetAutomationProperties("DepartureResult.Page", null);

            // Row 0 receives no child in this method.
            _rootLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _rootLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _rootLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            // Prepare PageHeader
            _departurePageHeaderContentPlaceholder = new ContentView();
            _departurePageHeaderContentPlaceholder.SetValue(Grid.RowProperty, 1);
            _rootLayout.Children.Add(_departurePageHeaderContentPlaceholder);

            _listViewArea = new Grid
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            _listViewArea.SetValue(Grid.RowProperty, 2);

            // Must run after _listViewArea exists because the list is inserted into it. Index 0
            // keeps the list beneath any error-assistant view added later to the same cell.
            CreateDepartureList();
            _rootLayout.Children.Add(_listViewArea);

            // The footer is added only when the config has a non-null entry for this page, in
            // column 0, row 3.
            if (AppConfig.Instance.Footers.ContainsKey(FooterLocation.DepartureResultPage) &&
                AppConfig.Instance.Footers[FooterLocation.DepartureResultPage] != null)
            {
                _rootLayout.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                _rootLayout.Children.Add(AppConfig.Instance.Footers[FooterLocation.DepartureResultPage].GetView(), 0, 3);
            }

            return _rootLayout;
        }

        /// <summary>
        /// Order matters: the header must be built first, because the controller takes its
        /// DepartureFilterLayout. The list is then bound to the controller's grouped view models,
        /// which the controller fills on each refresh.
        /// </summary>
        private void Init(bool fromMoreDepartures)
        {
            _analyticsPageName = "DepartureResultPage";
            InitAdditionalControls(fromMoreDepartures);

            // fromMoreDepartures is passed on as ActionFromMoreDepartures, which the
            // finished-request handler checks to decide whether to show the filter layout.
            _departurePageController = new DeparturePageController(DeparturePageController.DeparturePageControllerUsageType.DepartureResultPage)
            {
                ControllerListener = this,
                DepartureFilterLayout = _departurePageHeaderView.DepartureFilterLayout,
                ActionFromMoreDepartures = fromMoreDepartures
            };

            // DataSource
            _departureList.ItemsSource = _departurePageController.GroupedDepartureViewModels;
        }

        /// <summary>
        /// Chooses the title from the mode and the shared DateTimeSetting. A plain page gets
        /// "Title_DepartureResultPage". A "more departures" page gets the more-arrivals text only
        /// when a DateTimeSetting exists with IsDepart false; with no setting, or with IsDepart
        /// true, it gets the more-departures text.
        /// </summary>
        private void PageTitle()
        {
            string title = I18n.Get("Title_DepartureResultPage");

            if (_departurePoint != null)
            {
                DateTimeSetting dateTimeSetting = null;

                if (GlobalDataManager.Instance.HasGlobalValue("DateTimeSetting"))
                {
                    dateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
                }

                if (dateTimeSetting != null)
                {
                    title = dateTimeSetting.IsDepart
                        ? I18n.Get("Departure_MoreView_MoreDepartures")
                        : I18n.Get("Departure_MoreView_MoreArrivals");
                }
                else
                {
                    title = I18n.Get("Departure_MoreView_MoreDepartures");
                }
            }

            Title = title;
        }

        /// <summary>
        /// Creates the header for this page type and places it into the placeholder from
        /// CreatePageLayout, so the layout must already have been built.
        /// </summary>
        private void InitAdditionalControls(bool fromMoreDepartures)
        {
            _departurePageHeaderView = DeparturePageHeaderView.CreateInstance(DeparturePageHeaderView.DeparturePageType.DepartureResultPage, true);

            // Only switches the image off, never on: it is hidden when it was visible and this is
            // a "more departures" page, and left unchanged otherwise.
            if (_departurePageHeaderView.DeparturePointInput.CurrentPositionImageVisible)
            {
                _departurePageHeaderView.DeparturePointInput.CurrentPositionImageVisible = !_isMoreDeparturePage;
            }

            _departurePageHeaderView.Padding = new Thickness(0, 3, 0, 0);

            // Wires the header's settings, current-position, refresh and stop-input taps to the
            // handlers below.
            _departurePageHeaderView.OnChangedSettingsViewClick += ChangedSettingsView_OnClick;
            _departurePageHeaderView.OnCurrentPositionClick += OnCurrentPositionClicked;
            _departurePageHeaderView.OnRefreshClick += RefreshButton_Tapped;
            _departurePageHeaderView.OnPointInputClick += DeparturePointInput_Clicked;

            _departurePageHeaderContentPlaceholder.Content = _departurePageHeaderView;
        }

        /// <summary>
        /// Animated only on iOS. When the settings page is left, OnNavigatedTo sees SettingsPage as
        /// the previous page and refreshes if settings changed.
        /// </summary>
        private void ChangedSettingsView_OnClick(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsPage(), Device.RuntimePlatform == Device.iOS);
        }

        private void OnCurrentPositionClicked(object sender, EventArgs e)
        {
            // The analytics event is recorded right after the call, whatever the position lookup
            // yields.
            StopFinderPageController.ResolveCurrentEvletroPosition();

            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTURERESULTPAGE_CURRENT_LOCATION);
        }

        /// <summary>
        /// Returns this page's own stop if it has one, otherwise the shared departure point,
        /// otherwise null. Any point found is also shown in the header, so header and request stay
        /// in step.
        /// </summary>
        private Odv InitDeparturePoint()
        {
            Odv odv = null;

            if (_departurePoint != null)
            {
                odv = _departurePoint;
            }
            else if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT))
            {
                odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT);
            }

            if (odv != null)
            {
                _departurePageHeaderView.SetDeparturePoint(odv);
            }

            return odv;
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);
            // Only a Back arrival updates the remembered type. A New arrival leaves the value from
            // any earlier Back arrival in place.
            if(NavigationMode.Back == mode)
            {
                _previousPageType = previousPageType;
            }

            // Resumed on every arrival and paused again in OnNavigatedFrom and OnDisappearing.
            _departurePageHeaderView.Resume();
            _departurePageController.Resume();
            EvletroLogger.v("DepartureResultPage OnNavigatedTo" + mode.ToString());

            // A stop is (re)loaded when coming back, when arriving new from the stop finder or
            // the filter page, or when a new page has no stop yet (it takes the shared departure
            // point). Any other new arrival keeps the current results, apart from the settings
            // check below.
            if (
                mode == NavigationMode.Back ||
                (
                    mode == NavigationMode.New
                        &&
                        (
                            typeof(StopFinderPage).Equals(previousPageType) ||
                            typeof(global::Evletro.Companion.Template.Page.DepartureFilterPage).Equals(previousPageType) ||
                            _departurePageController.CurrentOrigin == null
                        )
                )
            )
            {
                // Note the header is set even when the request below is skipped, whenever a point
                // exists.
                var odv = InitDeparturePoint();
                // Coming back from a trip page always restores the generic title, even on a "more
                // departures" page.
                if (typeof(TripPage).Equals(previousPageType))
                {
                    Title = I18n.Get("Title_DepartureResultPage");
                }
                else
                {
                    PageTitle();
                }

                // A point of type "contact" is first resolved through the controller's stop finder
                // request; any other non-null point goes straight to a departure request. With no
                // point, nothing is requested.
                if (odv != null && odv.Type.Equals("contact"))
                {
                    _departurePageController.StartStopFinderRequestWithContact(odv);
                }
                else if (odv != null)
                {
                    RequestDepartures(odv);
                }
            }
            else if (mode == NavigationMode.New)
            {
                // Any other new arrival keeps the current results and resets the title to the
                // generic one.
                Title = I18n.Get("Title_DepartureResultPage");

                // Check for refresh after user has changed global settings on the settings page

                if (typeof(SettingsPage).Equals(previousPageType))
                {
                    // The header is reinitialised only when the controller reports that changed
                    // settings caused a refresh.
                    if (_departurePageController.RefreshDeparturesIfSettingsChanged())
                    {
                        _departurePageHeaderView.ReInit(true);
                    }
                }
            }

            // Runs for every mode, so the favourite star follows the origin and filters that are
            // now current.
            UpdateToolbar();
        }

        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);

            EvletroLogger.v("DepartureResultPage OnNavigatedFrom" + mode.ToString());
            // Stops the controller's periodic work whenever the page is left, whether by Back or
            // by a push over it.
            _departurePageController.Pause();

            // Only going back from this page resets or restores the shared point. A page pushed
            // over it leaves it untouched, so the results reload it when shown again.
            if (NavigationMode.Back.Equals(mode))
            {
                // Leaving after a Back arrival from another DepartureResultPage restores the
                // backup. In all other cases the shared point is cleared and the DateTimeSetting
                // reset to a new default, but only when departures are configured to start
                // automatically.
                if (_previousPageType == null || !_previousPageType.Equals(typeof(DepartureResultPage)))
                {
                    if (AppConfig.Instance.DepartureCalculation_StartAutomatically)
                    {
                        GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT);
                        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DateTimeSetting", new DateTimeSetting());
                    }
                }
                else if (_previousPageType.Equals(typeof(DepartureResultPage)))
                {
                    // The backup key is removed even when it held null. A null backup leaves the
                    // shared point as this page set it.
                    var originEvletroOdv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT_BACKUP);
                    GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT_BACKUP);
                    if (originEvletroOdv != null)
                    {
                        GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, originEvletroOdv);
                    }
                }
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Also paused in OnNavigatedFrom; the two can both run when the page is left.
            _departurePageController.Pause();
        }

        protected override void OnAppearing()
        {
            // Recomputes the relative times before the controller joins the main loop, so the
            // first shown times are current.
            _departurePageController.UpdateRelativeDepartureTime();
            _departurePageController.RegisterToMainLoop();
        }


        /// <summary>
        /// The filters are reset only when the origin changes, tested with Odv.Equals. Refreshing
        /// the same stop keeps the line and platform filters; switching to another stop clears them
        /// before the request.
        /// </summary>
        private void RequestDepartures(Odv odv)
        {
            if (!odv.Equals(_departurePageController.CurrentOrigin))
            {
                _departurePageController.ResetDepartureFilter();
            }

            _departurePageController.CurrentOrigin = odv;
            _departurePageController.RefreshDepartures();
        }

        /// <summary>
        /// Opens the stop finder for the departure point. Animated only on iOS.
        /// </summary>
        private void DeparturePointInput_Clicked(object sender, EventArgs e)
        {
            // The continuation runs once the push task ends, whatever its outcome, and moves to
            // the main thread because it changes the navigation stack.
            _ = Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_DEPARTUREPOINT), Device.RuntimePlatform == Device.iOS).ContinueWith(task =>
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // A "more departures" page removes itself, so going back from the finder skips
                    // it; a plain page stays on the stack.
                    if (_departurePoint != null)
                    {
                        Navigation.RemovePage(this);
                    }
                });
            });
        }

        /// <summary>
        /// Dispatches each controller command by its action. The first two branches also check the
        /// source type, because ITEM_SELECTED comes from both controllers with different
        /// parameters.
        /// </summary>
        public async void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED) && source is StopFinderPageController)
            {
                var odv = ((Odv)cmd.GetParameter(EvletroCommandParameter.ODV)).Copy();

                // The choice is written to the shared departure point only when the command's TYPE
                // parameter names departure-point usage. The header and the request are updated
                // either way.
                if (odv != null && cmd.HasParameter(EvletroCommandParameter.TYPE) &&
                    ((string)cmd.GetParameter(EvletroCommandParameter.TYPE)).Equals(StopFinderPageController.USAGETYPE_DEPARTUREPOINT))
                {
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, odv);
                }

                StopFinderPageController.HidePleaseWait();
                _departurePageHeaderView.DeparturePointInput.Odv = odv;

                RequestDepartures(odv);

                UpdateToolbar();
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED) && source is DeparturePageController)
            {
                // A chosen departure is passed to the engagement policy and then opens the map
                // detail page, with the departure as its constructor argument.
                var selectedDeparture = (Departure)cmd.GetParameter(EvletroCommandParameter.DEPARTURE);
                UserEngagementPolicy.CreateInstance().HandleDepartureSelectedFromDepartureResultPage(selectedDeparture);
                await NavigationManager.Instance.PushPageTypeAsync(MapDetailPage.TEMPLATE_TYPE, new object[] { selectedDeparture }, false);
            }
            else if(cmd.CommandAction.Equals(EvletroCommandAction.MORE_DEPARTURES))
            {
                // Uses the default clearLinePlatformFilters of true. The new page therefore backs
                // up the shared point, replaces it with this Odv and clears the line and platform
                // whitelists.
                Odv odv = (Odv)cmd.GetParameter(EvletroCommandParameter.ODV);
                await NavigationManager.Instance.PushAsync(CreateInstance(odv), true, false);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_ERROR_ASSISTANT))
            {
                // The error view replaces the list, so the header's loading indicator is stopped
                // first.
                _departurePageHeaderView?.HideActivityIndicator();

                lock (_lockObject)
                {
                    ErrorAssistantParameters errorAssistantParameters = (ErrorAssistantParameters)cmd.GetParameter(EvletroCommandParameter.ERRORASSISTANTPARAMETER);
                    // Unless the parameters ask to keep it, any button in the assistant hides it,
                    // shows the list again and, when GoBackAfterButtonClick is set, pops this
                    // page.
                    if (!errorAssistantParameters.DontHideErrorAssistantOnClick)
                    {
                        errorAssistantParameters.AnyButtonClickedAction = async () =>
                        {
                            lock (_lockObject)
                            {
                                if (_errorAssistentView != null)
                                {
                                    _errorAssistentView.IsVisible = false;
                                }

                                _departureList.IsVisible = true;
                            }

                            if (errorAssistantParameters.GoBackAfterButtonClick)
                            {
                                await Navigation.PopAsync(Device.RuntimePlatform == Device.iOS);
                            }
                        };
                    }

                    // Any earlier error view is removed before a new one is added, so the list
                    // area holds at most one. It is added after the list and therefore drawn above
                    // it.
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        _departureList.IsVisible = false;
                        if (_errorAssistentView != null)
                        {
                            _listViewArea.Children.Remove(_errorAssistentView);
                        }
                        _errorAssistentView = new ContentView();
                        _listViewArea.Children.Add(_errorAssistentView);
                        _errorAssistentView.Content = ErrorAssistant.GenerateErrorAssistantView(errorAssistantParameters);
                        _errorAssistentView.IsVisible = true;
                        _errorAssistentView.ForceLayout();

                        //Read Info- and Description-Text for Accessibility
                        TextToSpeechManager.Instance.ReadTextForAccessibility(errorAssistantParameters.Header);
                        TextToSpeechManager.Instance.ReadTextForAccessibility(errorAssistantParameters.Description);
                    });
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.REQUEST_DEPARTURES))
            {
                // Hide Error Page
                lock (_lockObject)
                {
                    // A new request hides any error view and shows the list again, on the main
                    // thread.
                    MainThreadHelper.InvokeOnMainThread(() =>
                    {
                        if (_errorAssistentView != null)
                        {
                            _errorAssistentView.IsVisible = false;
                        }
                        _departureList.IsVisible = true;
                    });
                }

                // A header in Summary mode is left as it is; any other header mode is
                // reinitialised.
                if (!_departurePageHeaderView.HeaderViewType.Equals(DeparturePageHeaderView.DepartureHeaderViewType.Summary))
                {
                    _departurePageHeaderView.ReInit(true);
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_MESSAGE))
            {
                // The alert is shown on the main thread, with the MESSAGE parameter as its text.
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await DisplayAlert(I18n.Get("Information"), cmd.GetParameter(EvletroCommandParameter.MESSAGE) as string, I18n.Get("Ok"));
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HANDLE_FINISHED_DEPARTURE_REQUEST))
            {
                _departurePageHeaderView?.HideActivityIndicator();

                if (_departurePageController != null)
                {
                    // Passes the lines found in the result to the header, which builds its line
                    // filter from them.
                    _departurePageHeaderView.LinesList = _departurePageController.LinesList;


                    // The filter layout is opened only when Departures_ForceNearbyStops is set,
                    // and then only for a "more departures" request or a result with exactly one
                    // group. For example, a plain page whose result has two groups keeps it
                    // closed.
                    if (_departurePageController.ActionFromMoreDepartures || _departurePageController.GroupedDepartureViewModels.Count == 1)
                    {
                        if (CompanionAppConfig.Instance.Departures_ForceNearbyStops)
                        {
                            _departurePageHeaderView?.ShowDepartureFilterLayout();
                        }

                    }

                    // The start station is the header's point's full name, or null when no point
                    // is set. The event is sent only when user-tracking events are enabled.
                    Dictionary<string, string> parameter = new Dictionary<string, string>();
                    parameter.Add(AnalyticsUserTrackingParameter.START_STATION, _departurePageHeaderView.DeparturePointInput.Odv?.FullName);
                    if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
                    {
                        AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.DEPARTURE_RESULTS, parameter);
                    }
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.HANDLE_RESET_DEPARTURE_MOT_FILTER))
            {
                // The loading indicator is shown only when at least one MOT filter is configured,
                // because only then does the reset change anything.
                if (HasDepartureMotFilter())
                {
                    _departurePageHeaderView?.ShowActivityIndicator();
                }
            }
        }

        /// <summary>
        /// Uses a grouped list with uneven row heights and no pull-to-refresh; refresh comes from
        /// the header or the toolbar. A ListViewStyle resource that is not a Style leaves Style
        /// null.
        /// </summary>
        private void CreateDepartureList()
        {
            _departureList = new EvletroListView(ListViewCachingStrategy.RetainElement)
            {
                ItemTemplate = global::Evletro.Companion.Util.DataTemplateManager.Instance.DepartureViewDataTemplate,
                GroupHeaderTemplate = global::Evletro.Companion.Util.DataTemplateManager.Instance.DepartureHeaderViewDataTemplate,
                HasUnevenRows = true,
                IsGroupingEnabled = true,
                IsPullToRefreshEnabled = false,
                Style = Xamarin.Forms.Application.Current.Resources["ListViewStyle"] as Style
            };

            // Dummy ListView for Accessibility
            _departureList.SetAutomationProperties("DepartureResultPage.ListView.Results", I18n.Get("Accessibility_ResultList"));
            // On the first layout the controller may not exist yet, in which case Init binds
            // ItemsSource later.
            if (_departurePageController != null)
            {
                _departureList.ItemsSource = _departurePageController.GroupedDepartureViewModels;
            }

            _listViewArea.Children.Insert(0, _departureList);
        }

        /// <summary>
        /// Refreshes from the shared departure point, not from this page's own stop, and does
        /// nothing when that value is missing or null. Analytics is recorded whenever the key
        /// exists, before the null check.
        /// </summary>
        private void RefreshButton_Tapped(object sender, EventArgs e)
        {
            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT))
            {
                UserEngagementManager.Instance.HitTag(UserEngagementTags.DEPARTURERESULTPAGE_REFRESH_CLICKED);
                AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTURERESULTPAGE_REFRESH_CLICKED);

                Odv odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT);
                if (odv != null)
                {
                    _departurePageHeaderView.DeparturePointInput.Odv = odv;
                    RequestDepartures(odv);
                }
            }
        }

        /// <summary>
        /// Always offers refresh when configured. The favourite action depends on config: a
        /// filter-aware star when stop filters apply, otherwise a plain favourite in the secondary
        /// menu. Each favourite action calls this method again so the item flips state.
        /// </summary>
        protected override void UpdateToolbar()
        {
            _toolbarItems.Clear();

            // Refresh
            if (AppConfig.Instance.DeparturesAndTrips_ShowRefreshInToolbar)
            {
                EvletroToolbarItem refresh = new EvletroToolbarItem(I18n.Get("Refresh"), ImageHelper.GetIconPath("toolbar_reload"), () =>
                {
                    UserEngagementManager.Instance.HitTag(UserEngagementTags.DEPARTURERESULTPAGE_REFRESH_CLICKED);
                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTURERESULTPAGE_REFRESH_CLICKED);
                    _departurePageController.RefreshDepartures();
                }, ToolbarItemOrder.Primary);
                refresh.SetAutomationProperties("DepartureResultPage.ActionMenuItemView.Refresh", I18n.Get("Refresh"));
                _toolbarItems.Add(refresh);
            }

            // Favourite Star
            if (EnableFilterFavStarOption())
            {
                // With no origin yet the method ends here, before ToolbarHelper is called, so the
                // items collected above are not applied on this call.
                if (_departurePageController.CurrentOrigin == null)
                {
                    return;
                }

                // A filled star removes the favourite saved with the current filters; an empty
                // star saves the stop together with those filters.
                if (IsFilterAlreadySavedAsFavourite())
                {
                    EvletroToolbarItem delete = new EvletroToolbarItem(I18n.Get("Favor"), ImageHelper.GetIconPath("toolbar_star_filled"), () =>
                    {
                        DefavorOdvWithCurrentFilterSetting();
                        UpdateToolbar();
                        this.SetSnackbar(I18n.Get("DepartureFilterSetting_DeletedFavourite"), EvletroSnackbar.SnackbarDuration.Long);
                    }, ToolbarItemOrder.Primary);
                    delete.SetAutomationProperties("DepartureResultPage.ActionMenuItemView.Favor", I18n.Get("Favor"));
                    _toolbarItems.Add(delete);
                }
                else
                {
                    EvletroToolbarItem favor = new EvletroToolbarItem(I18n.Get("Favor"), ImageHelper.GetIconPath("toolbar_star_empty"), () =>
                    {
                        FavorOdvWithCurrentFilterSettings();
                        UpdateToolbar();
                        this.SetSnackbar(I18n.Get("DepartureFilterSetting_SetAsFavourite"), EvletroSnackbar.SnackbarDuration.Long);
                    }, ToolbarItemOrder.Primary);
                    favor.SetAutomationProperties("DepartureResultPage.ActionMenuItemView.Favor", I18n.Get("Favor"));
                    _toolbarItems.Add(favor);
                }
            }
            else if (AppConfig.Instance.Departures_ShowFavouriteButtonInToolbar)
            {
                // Plain favourite: the stop without any filter settings, shown as a text item
                // without an icon.
                if (IsPointAlreadySavedAsFavourite())
                {
                    EvletroToolbarItem unfavourite = new EvletroToolbarItem(I18n.Get("Toolbar_Unfavorite_Departure"), "", () =>
                    {
                        ProfileManager.Instance.RemoveFavouriteOdv(GenerateFavouriteOdv());
                        UpdateToolbar();
                        this.SetSnackbar(I18n.Get("DepartureResultPage_DeletedFavourite"), EvletroSnackbar.SnackbarDuration.Long);
                    }, ToolbarItemOrder.Secondary);
                    unfavourite.SetAutomationProperties("DepartureResultPage_DeletedFavourite.ActionMenuItemView.Favor", I18n.Get("Favor"));
                    _toolbarItems.Add(unfavourite);
                }
                else
                {
                    EvletroToolbarItem favourite = new EvletroToolbarItem(I18n.Get("Toolbar_Favorite_Departure"), "", () =>
                    {
                        ProfileManager.Instance.UpdateFavouriteOdv(GenerateFavouriteOdv(), "");
                        UpdateToolbar();
                        this.SetSnackbar(I18n.Get("DepartureResultPage_SetAsFavourite"), EvletroSnackbar.SnackbarDuration.Long);
                    }, ToolbarItemOrder.Secondary);
                    favourite.SetAutomationProperties("DepartureResultPage.ActionMenuItemView.Favor", I18n.Get("Favor"));
                    _toolbarItems.Add(favourite);
                }
            }

            ToolbarHelper.UpdateToolbar(this, _toolbarItems);
        }

        /// <summary>
        /// Wraps the current origin alone, so it has no filter settings, unlike
        /// GetFavouriteOdvWithCurrentFilterSettings.
        /// </summary>
        private FavouriteOdv GenerateFavouriteOdv()
        {
            return new FavouriteOdv(_departurePageController.CurrentOrigin);
        }

        private bool IsPointAlreadySavedAsFavourite()
        {
            return ProfileManager.Instance.IsFavouriteOdv(GenerateFavouriteOdv());
        }

        /// <summary>
        /// True only when line or platform filtering is enabled and a shared departure point
        /// exists. Then either that point or this page's own stop must be of type "stop" or
        /// "any_stop". For example, a shared "address" point with an own "stop" point still returns
        /// true.
        /// </summary>
        private bool EnableFilterFavStarOption()
        {
            if (!AppConfig.Instance.Departures_EnableLineFilter && !AppConfig.Instance.Departures_EnablePlatformFilter)
            {
                return false;
            }

            Odv odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT);
            if(odv == null)
            {
                return false;
            }

            if (odv.Type.Equals("stop") || odv.Type.Equals("any_stop"))
            {
                return true;
            }

            if (_departurePoint != null)
            {
                if (_departurePoint.Type.Equals("stop") || _departurePoint.Type.Equals("any_stop"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// False when there is no current origin; otherwise asks the profile whether the origin
        /// with the current filters is already a favourite.
        /// </summary>
        private bool IsFilterAlreadySavedAsFavourite()
        {
            var odv = GetFavouriteOdvWithCurrentFilterSettings();
            if (odv == null)
            {
                return false;
            }

            return ProfileManager.Instance.IsFavouriteOdv(odv);
        }

        /// <summary>
        /// Saves the origin together with the current line and platform filters, and does nothing
        /// without an origin.
        /// </summary>
        private void FavorOdvWithCurrentFilterSettings()
        {
            var odv = GetFavouriteOdvWithCurrentFilterSettings();
            if (odv == null)
            {
                return;
            }

            ProfileManager.Instance.UpdateFavouriteOdv(odv, "");
        }

        /// <summary>
        /// Removes the favourite built from the origin and current filters; without an origin there
        /// is nothing to remove.
        /// </summary>
        private void DefavorOdvWithCurrentFilterSetting()
        {
            var odv = GetFavouriteOdvWithCurrentFilterSettings();
            if (odv == null)
            {
                return;
            }

            ProfileManager.Instance.RemoveFavouriteOdv(odv);
        }

        /// <summary>
        /// Builds the favourite from the current origin and copies of the shared platform and line
        /// whitelists. A whitelist that is missing leaves its filter at the value a new
        /// DepartureFilterSetting has. Returns null when there is no origin.
        /// </summary>
        private FavouriteOdv GetFavouriteOdvWithCurrentFilterSettings()
        {
            var odv = _departurePageController.CurrentOrigin;
            if (odv == null)
            {
                return null;
            }

            var favouriteOdv = new FavouriteOdv(odv);
            favouriteOdv.DepartureFilterSetting = new DepartureFilterSetting();

            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListPlatforms))
            {
                Dictionary<string, string> platformFilterDictionary = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListPlatforms);
                favouriteOdv.DepartureFilterSetting.PlatformFilter = DepartureFilterSetting.CopyDictionary(platformFilterDictionary);
            }

            if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines))
            {
                Dictionary<string, string> lineFilterDictionary = (Dictionary<string, string>)GlobalDataManager.Instance.GetGlobalValue(Keys.DepartureFilterWhiteListLines);
                favouriteOdv.DepartureFilterSetting.LineFilter = DepartureFilterSetting.CopyDictionary(lineFilterDictionary);
            }

            return favouriteOdv;
        }

        /// <summary>
        /// True only for a configured, non-empty MOT filter list.
        /// </summary>
        private bool HasDepartureMotFilter()
        {
            return CompanionAppConfig.Instance.Departures_MotFilters != null && CompanionAppConfig.Instance.Departures_MotFilters.Count > 0;
        }

    }
}
