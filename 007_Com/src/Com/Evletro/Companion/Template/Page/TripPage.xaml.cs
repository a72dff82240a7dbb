/*
 * Implements a trip-search page. A header holds the origin, destination and via inputs, and a
 * pull-handler view switches between three tabs: connection history, point (Odv) history, and a
 * map. CreatePageLayout wires the header events and builds the view tree. It picks the first tab
 * from a saved app setting or from a one-shot global value. The navigation callbacks apply values
 * passed in the Bundle, put the map back, and may start a trip calculation. TryToCalculateTrip
 * checks the chosen points and pushes the result page. OnCommandTriggered handles controller
 * commands such as history refreshes, item picks, renames and snackbars. The map view and its
 * handler are created only on first use, so every later user checks them for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Maps.Basic;
using Com.Evletro.Companion.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Com.Evletro.Common.Views.Utils;
using Com.Evletro.Common.Efa.Content;
using System.Threading.Tasks;
using Com.Evletro.Common.Commands;
using Evletro.Companion.Util;
using Com.Evletro.Common.Profile;
using Evletro.Companion.Template.Page;
using Com.Evletro.Common.EvletroEventArgs;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Analytics;
using I18n = Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.Template.Page
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripPage
    {

        /// <summary>
        /// One shared list that shows either the connection history or the Odv history. Only
        /// ItemsSource and ItemTemplate are swapped, and the list is a child of the wrapper only
        /// while a history tab is active.
        /// </summary>
        private ListView _historyList;
        /// <summary>
        /// Shown in place of the history list when the selected history is empty.
        /// RefreshHistoryListVisibility sets its text to the matching hint.
        /// </summary>
        private Label _historyListEmptyLabel;
        private StackLayout _rootLayout;
        private TripSelectionPullHandlerView _pullHandlerView;
        /// <summary>
        /// Always holds the pull handler as its first child. It holds the history list and empty
        /// label only on a history tab, and AddHistoryContent reads a child count of one as "pull
        /// handler only".
        /// </summary>
        private StackLayout _pullHandlerAndHistoryWrapper;
        /// <summary>
        /// Stays null until the map tab is first selected. Every user other than
        /// TripSelectionPullHandlerView_OnMapSelected must check it before use.
        /// </summary>
        private EvletroMapHandler _mapHandler;
        /// <summary>
        /// Created together with the map handler on first map selection. Once created, it is reused
        /// each time the map tab is entered again.
        /// </summary>
        private EvletroSkiaMapView _mapView;
        /// <summary>
        /// Has one row, so the map view and the wrapper stack share a single cell. The map is
        /// inserted at index zero so the wrapper is drawn on top of it.
        /// </summary>
        private Grid _wrapperGrid;

        private Com.Evletro.Common.Accessibility.IAccessibilityUtils accessibilityUtils;

        /// <summary>
        /// Holds the layers that DisplayOdvs returned for the last origin, via and destination
        /// points. The next refresh removes exactly these layers before adding new ones.
        /// </summary>
        private List<IEvletroSkiaMapLayer> _odvMapLayers = new List<IEvletroSkiaMapLayer>();
        /// <summary>
        /// The analytics page name is set before the component is built. UpdateHistory is called
        /// before ShowConnectionHistory so the list starts with current connection history, and
        /// ShowConnectionHistory does nothing while _historyList is still null.
        /// </summary>
        public TripPage()
        {
            _analyticsPageName = "TripPage";

            InitializeComponent();
            InitControls();

            TripPageController.UpdateHistory();
            ShowConnectionHistory();
        }

        /// <summary>
        /// Clears the selection as soon as a row is picked, so the row doesn't stay highlighted and
        /// can be tapped again. Clearing it raises ItemSelected again with a null item, which the
        /// early return ends.
        /// </summary>
        private void HistoryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            var source = sender as ListView;
            source.SelectedItem = null;

        }

        #region PageActions
        /// <summary>
        /// Builds the view tree: a root stack holding the header and then the grid, and the grid
        /// holding the wrapper stack with the pull handler and, on history tabs, the list. The
        /// accessibility service resolved here is used later by UpdateToolbar to decide whether the
        /// map/list toolbar item is added.
        /// </summary>
        protected override View CreatePageLayout()
        {

            accessibilityUtils = Xamarin.Forms.DependencyService.Get<Common.Accessibility.IAccessibilityUtils>();

            _rootLayout = new StackLayout
            {
                Spacing = 0
            };
            _rootLayout.SetAutomationProperties("Trip.Page");

            _pullHandlerAndHistoryWrapper = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            _wrapperGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // A single star row gives all remaining height to the one cell that the map and the
            // wrapper share.
            _wrapperGrid.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = GridLength.Star
                });


            _tripPageHeaderView = TripPageHeaderView.CreateInstance(TripPageHeaderView.TripPageType.TripPage);

            // Controls button clicks
            _tripPageHeaderView.OnClearClick += Clear_Click;
            _tripPageHeaderView.OnChangedSettingsViewClick += ChangedSettingsView_Click;
            _tripPageHeaderView.OnCurrentPositionClick += OriginInputCurrentPosition_Click;
            _tripPageHeaderView.OnOriginInputClick += OriginInput_Click;
            _tripPageHeaderView.OnDestinationInputClick += DestinationInput_Click;
            _tripPageHeaderView.OnViaInputClick += ViaInput_Click;
            _tripPageHeaderView.OnReturnTripClick += ReturnTrip_Click;
            _tripPageHeaderView.OnRemoveViaClick += RemoveVia_Click;
            _tripPageHeaderView.OnRefreshClick += Refresh_Click;

            // The search button first shows a snackbar on the main thread when origin, destination
            // or a shown via is missing. History is refreshed only when TryToCalculateTrip returns
            // true, meaning the result page was pushed.
            _tripPageHeaderView.OnSearchClick += (s, e) =>
            {
                if (!AreAllOdvsSet())
                {
                    MainThreadHelper.InvokeOnMainThread(() =>
                        SetSnackbar(I18n.I18n.Get("Error_OriginAndDestinationNotSet")));
                    return;
                }

                if (TryToCalculateTrip())
                {
                    TripPageController.UpdateHistory();
                }
            };

            _rootLayout.Children.Add(_tripPageHeaderView);

            _pullHandlerView = TripSelectionPullHandlerView.CreateInstance();
            _pullHandlerView.SetAutomationProperties("TripPage.View.PullHandler");

            // Whether the tab switcher is shown comes only from app configuration.
            _pullHandlerView.IsVisible = AppConfig.Instance.Trips_ShowHistoryPullHandlerView;
            if (_pullHandlerView.IsVisible)
            {
                _pullHandlerView.RemoveAccessibilityItems();
            }
            else 
            {
                _pullHandlerView.RemoveAccessibilityItems();
            }
            // Keeps the pull handler at its natural height at the top of the wrapper, so the
            // history list below takes the rest.
            _pullHandlerView.VerticalOptions = LayoutOptions.Start;
            _pullHandlerView.OnMapSelected += TripSelectionPullHandlerView_OnMapSelected;
            _pullHandlerView.OnOdvsSelected += TripSelectionPullHandlerView_OnOdvsSelected;
            _pullHandlerView.OnConnectionsSelected += TripSelectionPullHandlerView_OnConnectionsSelected;

            // RetainElement keeps one cell per item, and HasUnevenRows lets the connection and Odv
            // templates use different row heights.
            _historyList = new ListView(ListViewCachingStrategy.RetainElement)
            {
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _historyList.SetAutomationProperties("TripPage.ListView.History");
            _historyList.ItemSelected += HistoryList_ItemSelected;

            _historyListEmptyLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                Margin = EvletroThickness.Thickness(16, 16, 16, 0),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            // Keeps the empty-list hint in the accessibility tree so screen readers announce it.
            _historyListEmptyLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _historyListEmptyLabel.SetAutomationProperties("TripPage.Label.HistoryListEmpty");

            _pullHandlerAndHistoryWrapper.Children.Add(_pullHandlerView);

            // Restores the starting tab. The saved index exists only if an earlier visit left on
            // the map tab. A one-shot global "TripOpeningPage" of "Map" forces the map, and that
            // global is removed after it is read. For example, saved ODVS with no global adds the
            // history controls and selects ODVS. Saved MAP selects the map without adding them.
            if (ProfileManager.Instance.HasAppSetting(Keys.PullHandler.TripPagePullHandlerIndex))
            {
                // The setting is stored as a string and parsed back to an int here, so a
                // non-numeric stored value would throw at this point.
                int restoredIndex = int.Parse((string)ProfileManager.Instance.GetAppSetting(Keys.PullHandler.TripPagePullHandlerIndex));
                if (GlobalDataManager.Instance.HasGlobalValue("TripOpeningPage"))
                {
                    if (GlobalDataManager.Instance.GetGlobalValue("TripOpeningPage").Equals("Map")) {
                        restoredIndex = TripSelectionPullHandlerView.MAP;
                    }

                    GlobalDataManager.Instance.RemoveGlobalValue("TripOpeningPage");
                }
                if (restoredIndex == TripSelectionPullHandlerView.MAP)
                {
                    _pullHandlerView.SelectIndex(TripSelectionPullHandlerView.MAP);
                    // The toolbar is rebuilt so its map/list item matches the map tab that was
                    // just selected.
                    UpdateToolbar();
                }
                else 
                {
                    // The history controls are added only when the start tab isn't the map. The
                    // map branch leaves the wrapper holding just the pull handler.
                    _pullHandlerAndHistoryWrapper.Children.Add(_historyListEmptyLabel);
                    _pullHandlerAndHistoryWrapper.Children.Add(_historyList);
                    if (restoredIndex == TripSelectionPullHandlerView.ODVS) {
                        _pullHandlerView.SelectIndex(TripSelectionPullHandlerView.ODVS);
                    }
                }
            }
            else if (GlobalDataManager.Instance.HasGlobalValue("TripOpeningPage"))
            {
                if (GlobalDataManager.Instance.GetGlobalValue("TripOpeningPage").Equals("Map"))
                {
                    _pullHandlerView.SelectIndex(TripSelectionPullHandlerView.MAP);
                    UpdateToolbar();
                }
                else
                {
                    _pullHandlerAndHistoryWrapper.Children.Add(_historyListEmptyLabel);
                    _pullHandlerAndHistoryWrapper.Children.Add(_historyList);
                }

                GlobalDataManager.Instance.RemoveGlobalValue("TripOpeningPage");
            }
            else
            {
                _pullHandlerAndHistoryWrapper.Children.Add(_historyListEmptyLabel);
                _pullHandlerAndHistoryWrapper.Children.Add(_historyList);
            }

            _wrapperGrid.Children.Add(_pullHandlerAndHistoryWrapper);

            _rootLayout.Children.Add(_wrapperGrid);

            return _rootLayout;
        }

        /// <summary>
        /// Clears all vias in the controller. It then recalculates only when the
        /// DepartureCalculation_StartAutomatically flag is set.
        /// </summary>
        private void RemoveVia_Click(object sender, EventArgs e)
        {
            TripPageController.ResetVias();
            if (AppConfig.Instance.DepartureCalculation_StartAutomatically)
            {
                TryToCalculateTrip();
            }
        }

        /// <summary>
        /// The map/list toolbar icon depends on the bottom view's anchor position, so the toolbar
        /// is rebuilt whenever that position is set.
        /// </summary>
        protected override void OnBottomViewPositionSet(object sender, EventArgs e)
        {
            UpdateToolbar();
        }

        /// <summary>
        /// Switching to connections pauses the map and hides its bottom view if the map exists,
        /// removes the map from the grid, and re-adds the history controls. It then binds the
        /// connection history and records two analytics events.
        /// </summary>
        protected void TripSelectionPullHandlerView_OnConnectionsSelected(object sender, EventArgs e)
        {
            _pullHandlerAndHistoryWrapper.VerticalOptions = LayoutOptions.FillAndExpand;

            if (_mapHandler != null)
            {
                _mapHandler.OnMapViewPause(true, false);
                _mapHandler.HideBottomView();
            }

            if (_mapView != null)
            {
                RemoveMapViewLayout(_mapView);
            }

            AddHistoryContent();
            ShowConnectionHistory();

            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_TAB_CONNECTION);
            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.RECENT_JOURNEY);
        }

        /// <summary>
        /// Passes the visible bottom-view height to the map handler so its extra elements sit above
        /// the bottom view.
        /// </summary>
        protected override void OnBottomView_VisibleHeightChanged(object sender, double height)
        {
            if (_mapHandler != null)
            {
                _mapHandler.SetAdditionalElementsBottomMargin(height);
            }
        }

        /// <summary>
        /// After the bottom view closes, both margins are reset to zero so the map and its elements
        /// use the full height again.
        /// </summary>
        private void mapHandler_OnBottomViewClosed(object sender, EventArgs e)
        {
            _mapHandler.SetMapViewBottomMargin(0d);
            _mapHandler.SetAdditionalElementsBottomMargin(0d);
        }

        /// <summary>
        /// Removing the history first shrinks the wrapper to its top, leaving only the pull handler
        /// over the map. The map view and handler are built once, so their event handlers and the
        /// optional QR button are attached only once. Resuming and redrawing the points run on
        /// every entry.
        /// </summary>
        protected void TripSelectionPullHandlerView_OnMapSelected(object sender, EventArgs e)
        {
            RemoveHistoryContent();
            if (_mapView == null)
            {
                _mapView = new EvletroSkiaMapView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                _mapHandler = EvletroMapHandler.CreateInstance(_mapView, this, true);
                _mapHandler.OnOpAreaChanged += mapHandler_OnOpAreaChanged;
                _mapHandler.OnBottomViewClosed += mapHandler_OnBottomViewClosed;

                if (AppConfig.Instance.Connections_ShowQRScanButton) {
                    _mapHandler.AddQRScanButton();
                }
            }

            // AddMapViewLayout does nothing if the map is already in the grid, so entering the tab
            // again never adds it twice.
            AddMapViewLayout(_mapView);

            if (_mapHandler != null)
            {
                _mapHandler.OnMapViewResume(true);
            }

            UpdateCurrentPointsOnMap();
            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_TAB_MAP);
        }

        /// <summary>
        /// Requires _mapView and _mapHandler to exist; both callers only reach here after the map
        /// was created. Old point layers are removed and forgotten before new ones are drawn.
        /// </summary>
        private void UpdateCurrentPointsOnMap()
        {
            if (_odvMapLayers.Count > 0)
            {
                _mapView.RemoveLayers(_odvMapLayers); _odvMapLayers.Clear();
            }

            // The points are collected in route order: origin, vias, destination, with nulls
            // skipped. For example, origin A, one via B and no destination give [A, B]. With a
            // count of two, the fourth argument is true and the fifth false. With a single point
            // those two flags are reversed.
            List<Odv> temp = TripPageController?.CurrentVias?.Select(via => via.Point).ToList();
            Odv origin = TripPageController?.CurrentOrigin;
            Odv destination = TripPageController?.CurrentDestination;
            List<Odv> odvs = new List<Odv>();
            if (origin != null)
            {
                odvs.Add(origin);
            }
            if (temp != null)
            {
                odvs.AddRange(temp);
            }
            if (destination != null)
            {
                odvs.Add(destination);
            }
            // When nothing is set, no layers are drawn and _odvMapLayers stays empty.
            if (odvs.Count > 0){
                _odvMapLayers.AddRange(_mapHandler.DisplayOdvs(odvs, true, odvs.Count > 1, odvs.Count == 1));
            }
        }

        /// <summary>
        /// Same steps as the connections tab, but binds the Odv history and records the point-tab
        /// analytics events.
        /// </summary>
        protected void TripSelectionPullHandlerView_OnOdvsSelected(object sender, EventArgs e)
        {
            _pullHandlerAndHistoryWrapper.VerticalOptions = LayoutOptions.FillAndExpand;

            if (_mapHandler != null)
            {
                _mapHandler.OnMapViewPause(true, false);
                _mapHandler.HideBottomView();
            }

            if (_mapView != null)
            {
                RemoveMapViewLayout(_mapView);
            }

            AddHistoryContent();
            ShowOdvHistory();

            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_TAB_POINT);
            AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.RECENT_DESTINATION);
        }

        /// <summary>
        /// Grid children added later are drawn on top. Inserting at index zero keeps the map
        /// beneath the pull handler and history, and the Contains check prevents a second insert.
        /// </summary>
        private void AddMapViewLayout(View view)
        {
            if (!_wrapperGrid.Children.Contains(view))
            {
                _wrapperGrid.Children.Insert(0, view);
            }
        }

        private void RemoveMapViewLayout(View view)
        {
            _wrapperGrid.Children.Remove(view);
        }

        /// <summary>
        /// A count of one means only the pull handler is present. Adding only then keeps the list
        /// and label from being added twice when a history tab is selected again.
        /// </summary>
        private void AddHistoryContent()
        {
            if (_pullHandlerAndHistoryWrapper.Children.Count == 1) {
                _pullHandlerAndHistoryWrapper.VerticalOptions = LayoutOptions.FillAndExpand;
                _pullHandlerAndHistoryWrapper.Children.Add(_historyList);
                _pullHandlerAndHistoryWrapper.Children.Add(_historyListEmptyLabel);
            }
        }

        /// <summary>
        /// The wrapper stops filling so it sits at the top of the map. Removing a child that isn't
        /// present has no effect, so this is harmless on repeated map selection.
        /// </summary>
        private void RemoveHistoryContent()
        {
            _pullHandlerAndHistoryWrapper.VerticalOptions = LayoutOptions.Start;

            _pullHandlerAndHistoryWrapper.Children.Remove(_historyList);
            _pullHandlerAndHistoryWrapper.Children.Remove(_historyListEmptyLabel);
        }

        /// <summary>
        /// Binds the connection template and the controller's connection history, then updates the
        /// accessibility name and the empty-state display. The null check covers calls made before
        /// the list exists, such as from the constructor.
        /// </summary>
        protected void ShowConnectionHistory()
        {
            if (_historyList != null)
            {
                _historyList.ItemTemplate = DataTemplateManager.Instance.FavouriteConnectionViewDataTemplate;
                _historyList.ItemsSource = TripPageController.ConnectionHistory;
                _historyList.SetAutomationProperties(_historyList.AutomationId, I18n.I18n.Get("Accessibility_History_Connections"));
                RefreshHistoryListVisibility();
            }
        }

        /// <summary>
        /// Binds the Odv template and the stop-finder controller's Odv history, then updates the
        /// accessibility name and the empty-state display.
        /// </summary>
        protected void ShowOdvHistory()
        {
            if (_historyList != null)
            {
                _historyList.ItemTemplate = DataTemplateManager.Instance.FavouriteOdvViewDataTemplate;

                // Reset to get a transition effect between two lists
                _historyList.ItemsSource = null;

                _historyList.ItemsSource = StopFinderPageController.OdvHistory;
                _historyList.SetAutomationProperties(_historyList.AutomationId, I18n.I18n.Get("Accessibility_History_Odv"));
                RefreshHistoryListVisibility();
            }
        }

        /// <summary>
        /// Acts only for the ODVS and CONNECTIONS tabs; on the map tab it changes nothing. In the
        /// empty case ItemsSource is cleared, so showing items again needs ShowOdvHistory or
        /// ShowConnectionHistory to rebind it. Both do that before calling this method.
        /// </summary>
        protected void RefreshHistoryListVisibility()
        {
            if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.ODVS)
            {
                if (StopFinderPageController.OdvHistory.Count > 0)
                {
                    if (!_historyList.IsVisible)
                    {
                        _historyList.IsVisible = true;
                    }
                    _historyListEmptyLabel.IsVisible = false;
                }
                else
                {
                    _historyList.ItemsSource = null; // to avoid data flashing while switching the list
                    _historyList.IsVisible = false;
                    _historyListEmptyLabel.Text = I18n.I18n.Get("EmptyOdvList_Hint");
                    _historyListEmptyLabel.IsVisible = true;
                }
            }
            else if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.CONNECTIONS)
            {
                if (TripPageController.ConnectionHistory.Count > 0)
                {
                    _historyList.IsVisible = true;
                    _historyListEmptyLabel.IsVisible = false;
                }
                else
                {
                    _historyList.ItemsSource = null; // to avoid data flashing while switching the list
                    _historyList.IsVisible = false;
                    _historyListEmptyLabel.Text = I18n.I18n.Get("EmptyTripList_Hint");
                    _historyListEmptyLabel.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Runs on every arrival at the page. Bundle values are applied once and then the Bundle is
        /// cleared, so returning later doesn't reapply them. A single via from the Bundle is
        /// wrapped in a one-item list.
        /// </summary>
        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            StopFinderPageController.UpdateHistory();
            FillOdvInformation();

            if (Bundle != null)
            {
                if (Bundle.HasValue("Origin"))
                {
                    SetOrigin((Odv)Bundle.GetObject("Origin", null));
                }
                if (Bundle.HasValue("Destination"))
                {
                    SetDestination((Odv)Bundle.GetObject("Destination", null));
                }
                if (Bundle.HasValue("Via"))
                {
                    var via = new List<ViaPoint>();
                    via.Add(new ViaPoint((Odv)Bundle.GetObject("Via", null), -1, 0));
                    SetVias(via);
                }
                if (Bundle.HasValue("DateTimeSetting"))
                {
                    // A passed date/time setting goes into the global store, where the calculation
                    // check below reads it.
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DateTimeSetting", Bundle.GetObject("DateTimeSetting", null));
                }
                Bundle = null;
            }

            // OnNavigatedFrom removed the map from the grid, so it is put back and resumed here,
            // but only if the map tab is still selected.
            if (_mapView != null && _mapHandler != null && _pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.MAP)
            {
                AddMapViewLayout(_mapView);
                _mapHandler.OnMapViewResume(true);
                UpdateCurrentPointsOnMap();
            }

               _tripPageHeaderView.Update();
                TripPageController.UpdateHistory();

            // With automatic calculation off, a search starts only when returning from the
            // date/time picker with all of these true: the setting differs from the global one,
            // the search label option is on, and origin and destination are set. The global
            // setting is then copied into the controller so the next comparison starts from it.
            // With automatic calculation on, every arrival starts a calculation.
            if (!AppConfig.Instance.TripCalculation_StartAutomatically)
            {
                if (mode == NavigationMode.Back && previousPageType.Equals(typeof(DateTimePickerPage))
                    && TripPageController.CurrentDateTimeSetting != GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting")
                    && AppConfig.Instance.DateTimePicker_ShowSearchLabel
                    && TripPageController.CurrentOrigin != null
                    && TripPageController.CurrentDestination != null)
                {
                    StartTripCalculation();
                }
                TripPageController.CurrentDateTimeSetting = (DateTimeSetting)GlobalDataManager.Instance.GetGlobalValue("DateTimeSetting");
            }
            else 
            {
                StartTripCalculation();
            }

            // A one-shot request to resolve the current position, removed as soon as it is
            // handled.
            if (GlobalDataManager.Instance.HasGlobalValue("TripPage_ResolveCurrentPosition"))
            {
                StopFinderPageController.ResolveCurrentEvletroPosition();
                GlobalDataManager.Instance.RemoveGlobalValue("TripPage_ResolveCurrentPosition");
            }

            GlobalDataManager.Instance.RemoveGlobalValue(EvletroEventArgsAction.CALCULATETRIPWITHOUTLINE);
            EvletroLogger.v("TripPage OnNavigatedTo" + mode.ToString());

            // Logs the search context. The time becomes "now" when no date/time setting exists,
            // and a station name is null when its point is unset.
            if (AppConfig.Instance.UseUserTrackingAnalyticsEvents)
            {

                Dictionary<string, string> parameter = new Dictionary<string, string>();
        
                parameter.Add(AnalyticsUserTrackingParameter.TIME_SELECTED, TripPageController.CurrentDateTimeSetting != null ? TripPageController.CurrentDateTimeSetting.Time.ToString() : "now");
                parameter.Add(AnalyticsUserTrackingParameter.START_STATION, TripPageController.CurrentOrigin != null ? TripPageController.CurrentOrigin.FullName : null);
                parameter.Add(AnalyticsUserTrackingParameter.END_STATION, TripPageController.CurrentDestination != null ? TripPageController.CurrentDestination.FullName : null);

                AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.TRIP_SEARCH, parameter);
            }

        }

        /// <summary>
        /// Pauses the map and takes it out of the grid on every departure. The tab index is saved
        /// only when the map is selected, so leaving from a history tab keeps whatever value was
        /// saved before.
        /// </summary>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);

            if (_mapView != null && _mapHandler != null)
            {
                _mapHandler.OnMapViewPause(true,false);
                RemoveMapViewLayout(_mapView);
            }

            if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.MAP)
            {
                ProfileManager.Instance.AddAppSetting(Keys.PullHandler.TripPagePullHandlerIndex, _pullHandlerView.SelectedIndex.ToString());

            }

            // A via row that is shown but has no point is hidden and reset, so the page doesn't
            // return with an empty via input.
            if (_tripPageHeaderView.IsViaShown && _tripPageHeaderView.ViaPointInput.Odv == null)
            {
                _tripPageHeaderView.IsViaShown = false;
                _tripPageHeaderView.ResetVia();
            }

            _tripPageHeaderView.Pause();
            TripPageController.Pause();

            EvletroLogger.v("TripPage OnNavigatedFrom" + mode.ToString());
        }

        /// <summary>
        /// Refreshes sharing providers when needed and sets the title from the active key. The key
        /// "Efa1" uses the localized page title, and any other key uses the label of its entry in
        /// EfaConfigs.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            ModeSharingManager.Instance.RefreshProviderIfNeeded();

            String activeEFAKey = ProfileManager.Instance.GetActiveEfaKey();

            if (activeEFAKey.Equals("Efa1"))
            {

                Title = I18n.I18n.Get("Title_TripPage");
            }
            else
            {
                Title = AppConfig.Instance.EfaConfigs[activeEFAKey].Label;
            }

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Runs the calculation on a thread-pool task after a 100 ms delay. TryToCalculateTrip
        /// therefore runs off the main thread, and its snackbars go through MainThreadHelper. The
        /// bool result is discarded, so history is not refreshed on this path.
        /// </summary>
        private void StartTripCalculation()
        {
            System.Threading.Tasks.Task.Run(async () =>
            {
                await System.Threading.Tasks.Task.Delay(100);
                TryToCalculateTrip();
            });
        }

        /// <summary>
        /// Returns true only when the result page is pushed, and the push isn't awaited. Unset
        /// points return false without a message; the search button shows that message itself. A
        /// non-viable selection gets one of two snackbars. If there are no vias, or the first via
        /// differs from the origin, origin and destination are reported identical. If the first via
        /// equals the origin, the via-identical message is shown.
        /// </summary>
        protected override bool TryToCalculateTrip()
        {
            TripPageController.HidePleaseWait();

            if (AreAllOdvsSet())
            {
                if (TripHelper.IsOdvSelectionViable(TripPageController.CurrentOrigin, TripPageController.CurrentDestination, TripPageController.CurrentVias))
                {
                    NavigationManager.Instance.PushAsync(TripResultPage.CreateInstance());
                    return true;
                }
                else 
                {
                    if (TripPageController.CurrentVias == null || TripPageController.CurrentVias.Count == 0)
                    {
                        MainThreadHelper.InvokeOnMainThread(() =>
                           SetSnackbar(I18n.I18n.Get("Error_OriginAndDestinationIdentical")));
                        return false;
                    }
                    else 
                    {
                        if (!TripPageController.CurrentVias.First().Point.EqualsForEFA(TripPageController.CurrentOrigin))
                        {
                            MainThreadHelper.InvokeOnMainThread(() =>
                                SetSnackbar(I18n.I18n.Get("Error_OriginAndDestinationIdentical")));
                            return false;
                        }
                        else
                        {
                            MainThreadHelper.InvokeOnMainThread(() =>
                                SetSnackbar(I18n.I18n.Get("Error_OriginAndDestinationAndViaIdentical")));
                            return false;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Dispatches on the command action. The method is async only so the favourite-trip branch
        /// can delay before calculating, and exceptions after that await are not returned to the
        /// caller.
        /// </summary>
        public async override void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            // If the list is still bound to connection history, only the empty/visible state is
            // refreshed. Otherwise, including when an empty history cleared ItemsSource, the list
            // is rebound for the selected tab.
            if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATEHISTORY))
            {
                if (_historyList.ItemsSource == TripPageController.ConnectionHistory)
                {
                    RefreshHistoryListVisibility();
                }
                else if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.ODVS)
                {
                    ShowOdvHistory();
                }
                else if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.CONNECTIONS)
                {
                    ShowConnectionHistory();
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.FAVOURITE))
            {
                if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.ODVS)
                {
                    ShowOdvHistory();
                }
                else if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.CONNECTIONS)
                {
                    ShowConnectionHistory();
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SCROLL_UP))
            {
                // Scrolls to the first history row on the main thread. An unbound or empty list is
                // left as is.
                MainThreadHelper.InvokeOnMainThread(() => {
                    var firstItem = _historyList.ItemsSource?.Cast<object>().FirstOrDefault();
                    if (firstItem != null)
                    {
                        _historyList.ScrollTo(firstItem, ScrollToPosition.MakeVisible, true);
                    }
                });
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                // A picked point goes where its TYPE says. "OriginOrDestination" fills the origin
                // first, then a visible empty via, then the destination; this branch doesn't check
                // the allowed via count. Any other TYPE becomes the via only when vias are
                // allowed, none are set, and the via input is visible.
                if (cmd.HasParameter(EvletroCommandParameter.ODV))
                {
                    Odv odv = (Odv)cmd.GetParameter(EvletroCommandParameter.ODV);
                    if (cmd.HasParameter(EvletroCommandParameter.TYPE))
                    {
                        String type = (String)cmd.GetParameter(EvletroCommandParameter.TYPE);
                        if (type.Equals("Origin"))
                        {
                            SetOrigin(odv);
                        }
                        else if (type.Equals("Destination"))
                        {
                            SetDestination(odv);
                        }
                        else if (type.Equals("OriginOrDestination"))
                        {

                            if (TripPageController.CurrentOrigin == null)
                            {
                                SetOrigin(odv);
                            }
                            else if (TripPageController.CurrentVias == null && _tripPageHeaderView.ViaPointInput.IsVisible)
                            {
                                var via = new List<ViaPoint>();
                                via.Add(new ViaPoint { Point = odv, InterchangeDuration = 0 });
                                SetVias(via);
                            }
                            else
                            {
                                SetDestination(odv);
                            }
                        }
                        else if (AppConfig.Instance.TripCalculation_NumberOfAllowedViaPoints > 0 
                                 && TripPageController.CurrentVias == null && _tripPageHeaderView.ViaPointInput.IsVisible)
                        {
                            var via = new List<ViaPoint>();
                            via.Add(new ViaPoint { Point = odv, InterchangeDuration = 0 });
                            SetVias(via);
                        }
                    }
                    else
                    {
                        if (TripPageController.CurrentOrigin == null)
                        {
                            SetOrigin(odv);
                        }
                        else if (TripPageController.CurrentDestination == null)
                        {
                            SetDestination(odv);
                        }
                        else if (AppConfig.Instance.TripCalculation_NumberOfAllowedViaPoints > 0 && TripPageController.CurrentVias == null && _tripPageHeaderView.ViaPointInput.IsVisible)
                        {
                            var via = new List<ViaPoint>();
                            via.Add(new ViaPoint { Point = odv, InterchangeDuration = 0 });
                            SetVias(via);
                        }
                    }
                    if (AppConfig.Instance.TripCalculation_StartAutomatically)
                    {
                        TryToCalculateTrip();
                    }
                }
                else if (cmd.HasParameter(EvletroCommandParameter.TRIP))
                {
                    // Loads a favourite connection in route order. InterchangeDuration is reset to
                    // zero on the favourite's own via objects before they are set. The 100 ms
                    // delay comes before the optional automatic calculation.
                    FavouriteConnection trip = (FavouriteConnection)cmd.GetParameter(EvletroCommandParameter.TRIP);
                    SetOrigin(trip.Origin);
                    if (trip.Vias != null && trip.Vias.Count > 0) {
                        foreach (ViaPoint via in trip.Vias)
                        {
                            via.InterchangeDuration = 0;
                        }
                    }
                    SetVias(trip.Vias);
                    SetDestination(trip.Destination);
                    if (AppConfig.Instance.TripCalculation_StartAutomatically)
                    {
                        await System.Threading.Tasks.Task.Delay(100);
                        TryToCalculateTrip();
                    }
                }
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_MESSAGE))
            {
                // Shows the passed message in an alert with localized title and button, on the
                // main thread.
                MainThreadHelper.InvokeOnMainThread(() => DisplayAlert(I18n.I18n.Get("Information"), cmd.GetParameter(EvletroCommandParameter.MESSAGE) as string, I18n.I18n.Get("Ok")));
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.RENAME))
            {
                // Both parameters are read. A trip rename takes precedence over a point rename,
                // and each RenamePage gets a callback that saves the new label and refreshes the
                // matching history.
                FavouriteConnection favTrip = (FavouriteConnection)cmd.GetParameter(EvletroCommandParameter.TRIP);
                FavouriteOdv favOdv = (FavouriteOdv)cmd.GetParameter(EvletroCommandParameter.ODV);

                if (favTrip != null)
                {
                    Action action = () =>
                    {
                        if (favTrip != null)
                        {
                            if (favTrip.Vias != null && favTrip.Vias.Count > 0)
                            {
                                // The overload with vias is used only when the favourite has at
                                // least one via; otherwise the two-point overload is used.
                                ProfileManager.Instance.UpdateFavouriteTrip(favTrip.Origin, favTrip.Destination, favTrip.Vias, favTrip.Label);
                            }
                            else
                            {
                                ProfileManager.Instance.UpdateFavouriteTrip(favTrip.Origin, favTrip.Destination, favTrip.Label);
                            }
                            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_RENAME_CONNECTION);
                            TripPageController.UpdateHistory();
                        }
                    };
                    Navigation.PushModalAsync(new RenamePage(favTrip, action));
                }
                else if (favOdv != null)
                {
                    Action action = () =>
                    {
                        ProfileManager.Instance.UpdateFavouriteOdv(favOdv, favOdv.Label);
                        StopFinderPageController.UpdateHistory();
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_RENAME_POINT);
                    };
                    Navigation.PushModalAsync(new RenamePage(favOdv, action));
                }
            } else if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_SNACKBAR)) {
                // Shows a snackbar only when a message is present, using the passed duration or
                // SHORT by default.
                MainThreadHelper.InvokeOnMainThread(() => {
                    if (cmd.HasParameter(EvletroCommandParameter.MESSAGE)) {
                        string message = (String)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                        SetSnackbar(message, cmd.HasParameter(EvletroCommandParameter.DURATION) ? (EvletroSnackbar.SnackbarDuration)cmd.GetParameter(EvletroCommandParameter.DURATION) : EvletroSnackbar.SnackbarDuration.SHORT);
                    }
                });
            } else if (cmd.CommandAction.Equals(EvletroCommandAction.DELETE)) {
                // Deletion refreshes only the Odv history here.
                StopFinderPageController.UpdateHistory();
            }
        }

        /// <summary>
        /// Rebuilds the toolbar from scratch on each call. The optional items are a settings button
        /// and one map/list switch, whose icon and action depend on the tab and the bottom view.
        /// The switch is added only when the accessibility service reports that it isn't activated.
        /// </summary>
        protected override void UpdateToolbar()
        {
            List<EvletroToolbarItem> items = new List<EvletroToolbarItem>();

            if (AppConfig.Instance.Trips_ShowSettingsInToolbar)
            {
                // maederLocked is captured separately for each toolbar build. It blocks further
                // taps while the settings push is awaited, so a double tap opens one page.
                bool maederLocked = false;
                EvletroToolbarItem toolbarItem = new EvletroToolbarItem(I18n.I18n.Get("Toolbar_Settings"), ImageHelper.GetIconPath("toolbar_settings"), async () =>
                    {
                        if (maederLocked == false)
                        {
                            maederLocked = true;
                            await NavigationManager.Instance.PushAsync(new SettingsPage());
                            maederLocked = false;
                        }
                    }, ToolbarItemOrder.Primary);
                toolbarItem.SetAutomationProperties("TripPage.ActionMenuItemView.Toolbar_Settings", I18n.I18n.Get("Accessibility_SettingsButton"));
                items.Add(toolbarItem);

            }

            if (AppConfig.Instance.DeparturesAndTrips_ShowToolbarMapIcon)
            {
                Action toolbarItemAction = null;
                string toolbarItemIcon = null;

                // From a history tab the switch opens the map. It saves the current tab under the
                // without-map key so the list icon can return to it, hides the pull handler, and
                // rebuilds the toolbar.
                if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.CONNECTIONS || _pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.ODVS)
                {
                    toolbarItemIcon = "toolbar_map";
                    toolbarItemAction = () => {
                        _pullHandlerView.IsVisible = false;
                        _pullHandlerView.RemoveAccessibilityItems();
                        ProfileManager.Instance.AddAppSetting(Keys.PullHandler.TripPagePullHandlerIndexWithoutMap, _pullHandlerView.SelectedIndex.ToString());
                        _pullHandlerView.SelectIndex(TripSelectionPullHandlerView.MAP);
                        UpdateToolbar();
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.TRIPPAGE_SHOW_MAP);
                        AnalyticsManager.Instance.TrackUserTrackingEvent(AnalyticsUserTrackingEvents.MAP_SCREEN);
                    };
                }
                else if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.MAP &&
                    BottomViewHasContent)
                {
                    if (GetBottomViewCurrentAnchorPointPosition().Equals(CustomSwipeGrid.AnchorPointPosition.TOP))
                    {
                        toolbarItemIcon = "toolbar_map";
                        toolbarItemAction = () =>
                            SetBottomViewToFixedPosition(CustomSwipeGrid.AnchorPointPosition.CENTER);
                    }
                    else
                    {
                        toolbarItemIcon = "toolbar_list";
                        toolbarItemAction = () =>
                            SetBottomViewToFixedPosition(CustomSwipeGrid.AnchorPointPosition.TOP);
                    }
                    
                }
                else if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.MAP &&
                    !BottomViewHasContent)
                {
                    toolbarItemIcon = "toolbar_list";
                    _pullHandlerView.IsVisible = false;
                    toolbarItemAction = () =>
                    {
                        if (ProfileManager.Instance.HasAppSetting(Keys.PullHandler.TripPagePullHandlerIndexWithoutMap))
                        {
                            _pullHandlerView.SelectIndex(int.Parse((string)ProfileManager.Instance.GetAppSetting(Keys.PullHandler.TripPagePullHandlerIndexWithoutMap)));
                        }
                        else
                        {
                            _pullHandlerView.SelectIndex(DeparturesSelectionPullHandlerView.ODVS);
                        }
                        _pullHandlerView.IsVisible = AppConfig.Instance.Trips_ShowHistoryPullHandlerView;
                        if (_pullHandlerView.IsVisible)
                        {
                            _pullHandlerView.RemoveAccessibilityItems();
                        }
                        else
                        {
                            _pullHandlerView.RemoveAccessibilityItems();
                        }
                        UpdateToolbar();
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_SHOW_LIST);
                    };
                }
                if (toolbarItemAction != null)
                {
                    EvletroToolbarItem toolbarItem = new EvletroToolbarItem(I18n.I18n.Get("Toolbar_Map"), ImageHelper.GetIconPath(toolbarItemIcon), toolbarItemAction, ToolbarItemOrder.Primary);
                    // The automation name follows the chosen icon, so tests and screen readers can
                    // tell the map item from the list item.
                    if (toolbarItemIcon.Equals("toolbar_map"))
                    {
                        toolbarItem.SetAutomationProperties("TripPage.ActionMenuItemView.Toolbar_Map", I18n.I18n.Get("Accessibility_Toolbar_Map"));
                    }
                    else
                    {
                        toolbarItem.SetAutomationProperties("TripPage.ActionMenuItemView.Toolbar_List", I18n.I18n.Get("Accessibility_Toolbar_List"));
                    }
                    if (!accessibilityUtils.Equals(null))
                    {
                        if (!accessibilityUtils.IsActivated())
                        { 
                            items.Add(toolbarItem);
                        }
                    }
                }
            }
            ToolbarHelper.UpdateToolbar(this, items);
        }

        /// <summary>
        /// True only when origin and destination are set and, if the via row is shown, vias are set
        /// too. For example, a shown via row with null vias returns false even when both ends are
        /// set.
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
        #endregion

        #region UIActions
        protected override void InitControls()
        {
        }
        #endregion

        #region UIEvents
        /// <summary>
        /// Lets the controller reverse the trip, then recalculates only when automatic trip
        /// calculation is configured.
        /// </summary>
        protected override void ReturnTrip()
        {
            TripPageController.ReturnTrip();
            
            if (AppConfig.Instance.TripCalculation_StartAutomatically)
            {
                TryToCalculateTrip();
            }
        }

        /// <summary>
        /// Public entry that starts a search when possible. History is refreshed only when
        /// TryToCalculateTrip pushed the result page.
        /// </summary>
        public void RequestTripsIfPossible()
        {
            if (TryToCalculateTrip())
            {
                TripPageController.UpdateHistory();
            }
        }

        #endregion
    }
}
