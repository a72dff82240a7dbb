/*
 * Lets the user pick a departure point from a list of recent and favourite points or from a map,
 * and then either opens the departure results or shows the point in the header input. The header
 * sits above a single-cell grid that holds the tab switcher and the history list; on the map tab
 * the map view is inserted beneath them in the same cell. Both controllers report back through
 * OnCommandTriggered, which branches on the command action. The chosen point is stored in
 * GlobalDataManager under the departure-point usage-type key, and OnNavigatedTo reads it back each
 * time the page is shown. InitAdditionalControls uses the header placeholder and the tab switcher,
 * which only CreatePageLayout creates, so that layout must already exist when the constructor
 * reaches it.
 */
using Com.Evletro.Common.Accessibility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Com.Evletro.Common.Profile;

using Com.Evletro.Common.Page;
using Com.Evletro.Common.Maps.Skia;

using Com.Evletro.Companion.Maps.Basic;
using Com.Evletro.Common.Maps.Basic;

using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Analytics;
using Com.Evletro.Common.UserEngagement;

using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Evletro.Companion.Util;
using Evletro.Companion.Template.Page;

using Com.Evletro.Companion.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Views.Utils;
using Com.Evletro.Companion.ViewModels.Point;

namespace Com.Evletro.Companion.Template.Page
{
    public partial class DeparturePage : EvletroAnchorPage, PageControllerListener
    {
        /// <summary>
        /// Created in the constructor with the DeparturePage usage type, with this page set as its
        /// listener.
        /// </summary>
        private DeparturePageController _departurePageController;

        /// <summary>
        /// Supplies OdvHistory and resolves the current position. Its USAGETYPE_DEPARTUREPOINT
        /// constant is also the GlobalDataManager key under which the selected departure point is
        /// stored and read across this page.
        /// </summary>
        private readonly StopFinderPageController _stopfinderPageController = new StopFinderPageController(false)
        {
            UsageType = StopFinderPageController.USAGETYPE_DEPARTUREPOINT,
            IgnoreLineAndPlatformFilter = false
        };

        private DeparturePageHeaderView _departurePageHeaderView;

        private EvletroMapHandler _mapHandler;
        /// <summary>
        /// Map layers currently drawn for the selected point. They are kept so
        /// UpdateCurrentPointsOnMap can remove them before drawing the point again, which stops
        /// layers from piling up on repeated resumes.
        /// </summary>
        private List<IEvletroSkiaMapLayer> _odvMapLayers = new List<IEvletroSkiaMapLayer>();

        private StackLayout _rootLayout;
        private Grid _wrapperGrid;
        /// <summary>
        /// Holds the tab switcher as its first child and, on the list tab, the history grid and the
        /// empty-list label. AddHistoryContent treats a child count of one as meaning only the
        /// switcher is present.
        /// </summary>
        private StackLayout _pullHandlerAndHistoryWrapper;

        /// <summary>
        /// Stays null until the map tab is first chosen, so every use of the map view or the map
        /// handler is guarded by a null check.
        /// </summary>
        private EvletroSkiaMapView _mapView;

        private ContentView _departurePageHeaderContentPlaceholder;

        private DeparturesSelectionPullHandlerView _pullHandlerView;

        private Grid _historyListWrapperGrid;
        private ListView _historyList;
        private Label _historyListEmptyLabel;

        /// <summary>
        /// Fetched in CreatePageLayout. UpdateToolbar adds the map/list item only when this is
        /// non-null and reports accessibility as not activated.
        /// </summary>
        protected IAccessibilityUtils accessibilityUtils;

        public StopFinderPageController StopFinderPageController { get => _stopfinderPageController; }

        public DeparturePage()
        {
            _analyticsPageName = "DeparturePage";

            InitializeComponent();
            // Wires header events and reads _departurePageHeaderContentPlaceholder and
            // _pullHandlerView, so it needs the fields that CreatePageLayout creates.
            InitAdditionalControls();

            Title = I18n.Get("Title_DeparturePage");

            _departurePageController = new DeparturePageController(DeparturePageController.DeparturePageControllerUsageType.DeparturePage);
            _departurePageController.ControllerListener = this;

            // XAML bindings resolve against the page's own properties, for example
            // StopFinderPageController.
            BindingContext = this;

            // From here on, history updates, selections, renames, deletes and messages from the
            // stop finder controller arrive in OnCommandTriggered.
            _stopfinderPageController.ControllerListener = this;
        }

        protected override View CreatePageLayout()
        {
            accessibilityUtils = DependencyService.Get<IAccessibilityUtils>();

            _rootLayout = new StackLayout()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Spacing = 0
            };

            _rootLayout.SetAutomationProperties("Departure.Page");

            _departurePageHeaderContentPlaceholder = new ContentView();

            _wrapperGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };


            // A single star row, so the map view inserted at index 0 and the wrapper added after
            // it fill the same cell, with the later child drawn on top.
            _wrapperGrid.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Star });

            _wrapperGrid.Children.Add(GetPullHandlerAndHistoryWrapper());

            // The header placeholder comes first, so it stays above the grid and takes only its
            // own height.
            _rootLayout.Children.Add(_departurePageHeaderContentPlaceholder);
            _rootLayout.Children.Add(_wrapperGrid);

            return _rootLayout;
        }

        /// <summary>
        /// The toolbar icon depends on the bottom view's anchor position, so it is rebuilt whenever
        /// that position changes.
        /// </summary>
        protected override void OnBottomViewPositionSet(object sender, EventArgs e)
        {
            UpdateToolbar();
        }

        /// <summary>
        /// The map handler exists only after the map tab has been opened once. Until then a height
        /// change has nothing to move.
        /// </summary>
        protected override void OnBottomView_VisibleHeightChanged(object sender, double height)
        {
            if (_mapHandler != null)
            {
                _mapHandler.SetAdditionalElementsBottomMargin(height);
            }
        }

        /// <summary>
        /// Both margins return to zero so the map and its overlay controls use the full height
        /// again once the bottom view is gone.
        /// </summary>
        private void mapHandler_OnBottomViewClosed(object sender, EventArgs e)
        {
            _mapHandler.SetMapViewBottomMargin(0);
            _mapHandler.SetAdditionalElementsBottomMargin(0);
        }

        protected View GetPullHandlerAndHistoryWrapper()
        {
            _pullHandlerAndHistoryWrapper = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            _pullHandlerView = new DeparturesSelectionPullHandlerView();
            _pullHandlerView.SetAutomationProperties("DeparturePage.PullHandlerView");
            // These two handlers switch between the map and the history list. UpdateToolbar drives
            // the same switch through SelectIndex when the switcher is hidden.
            _pullHandlerView.OnMapSelected += DeparturesSelectionPullHandlerView_OnMapSelected;
            _pullHandlerView.OnOdvsSelected += DeparturesSelectionPullHandlerView_OnOdvsSelected;

            _historyListWrapperGrid = new Grid()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // Bound directly to the controller's OdvHistory collection. On UPDATEHISTORY the
            // binding is reset so the list picks up the refreshed collection.
            _historyList = new ListView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                IsGroupingEnabled = false,
                IsPullToRefreshEnabled = false,
                ItemTemplate = DataTemplateManager.Instance.FavouriteOdvViewDataTemplate,
                ItemsSource = StopFinderPageController.OdvHistory
            };

            _historyList.SetAutomationProperties("DeparturePage.ListView.History", I18n.Get("Accessibility_History_Odv"), null);

            _historyList.ItemSelected += HistoryList_ItemSelected;

            _historyListWrapperGrid.Children.Add(_historyList);

            // Starts hidden. RefreshHistoryListVisibility shows it with a hint text only while the
            // history is empty on the list tab.
            _historyListEmptyLabel = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false,
                Margin = EvletroThickness.Thickness(16, 16, 16, 0),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style
            };
            // The label starts out in the accessibility tree although it is hidden.
            // RefreshHistoryListVisibility later sets both values together.
            _historyListEmptyLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            _historyListEmptyLabel.SetAutomationProperties("DeparturePage.Label.HistoryListEmpty");

            _pullHandlerAndHistoryWrapper.Children.Add(_pullHandlerView);

            // Restores the tab saved by OnNavigatedFrom. If the stored value is the map index,
            // only the switcher is added and the map tab is selected. Any other value, or no
            // stored value, adds the label and the history grid. int.Parse throws if the stored
            // string is not an integer.
            if (ProfileManager.Instance.HasAppSetting(Com.Evletro.Common.Util.Keys.PullHandler.DeparturePagePullHandlerIndex))
            {
                int v = int.Parse((string)ProfileManager.Instance.GetAppSetting(Com.Evletro.Common.Util.Keys.PullHandler.DeparturePagePullHandlerIndex));

                if (v == DeparturesSelectionPullHandlerView.MAP)
                {
                    _pullHandlerView.SelectIndex(DeparturesSelectionPullHandlerView.MAP);
                }
                else
                {
                    // The label goes above the grid, so the empty hint appears where the list
                    // would start.
                    _pullHandlerAndHistoryWrapper.Children.Add(_historyListEmptyLabel);
                    _pullHandlerAndHistoryWrapper.Children.Add(_historyListWrapperGrid);
                }
            }
            else
            {
                _pullHandlerAndHistoryWrapper.Children.Add(_historyListEmptyLabel);
                _pullHandlerAndHistoryWrapper.Children.Add(_historyListWrapperGrid);
            }

            return _pullHandlerAndHistoryWrapper;
        }

        protected void InitAdditionalControls()
        {
            // The header is created here rather than in CreatePageLayout. Its three click events
            // lead to settings, the stop finder, and current-position resolution.
            _departurePageHeaderView = DeparturePageHeaderView.CreateInstance(DeparturePageHeaderView.DeparturePageType.DeparturePage);
            _departurePageHeaderView.OnChangedSettingsViewClick += ChangedSettingsView_OnClick;
            _departurePageHeaderView.OnCurrentPositionClick += DeparturePointInputCurrentPosition_Clicked;
            _departurePageHeaderView.OnPointInputClick += DeparturePointInput_Clicked;

            _departurePageHeaderContentPlaceholder.Content = _departurePageHeaderView;

            // With the toolbar map icon enabled, the switcher is hidden and its accessibility
            // items removed. UpdateToolbar then switches tabs by calling SelectIndex on the hidden
            // switcher.
            if (AppConfig.Instance.DeparturesAndTrips_ShowToolbarMapIcon)
            {
                _pullHandlerView.IsVisible = false;
                _pullHandlerView.RemoveAccessibilityItems();
            }

        }


        #region View-Handling helper
        /// <summary>
        /// Both OnNavigatedTo and the map-tab handler call this, so the Contains check prevents a
        /// second insertion. Index 0 keeps the map beneath the wrapper.
        /// </summary>
        private void AddMapViewLayout(View view)
        {
            if (!_wrapperGrid.Children.Contains(view))
            {
                _wrapperGrid.Children.Insert(0, view);
            }
        }

        /// <summary>
        /// Removing a view that is not in the grid leaves the children unchanged, so this can run
        /// even when the map was never added.
        /// </summary>
        private void RemoveMapViewLayout(View view)
        {
            _wrapperGrid.Children.Remove(view);
        }

        private void AddHistoryContent()
        {
            // Reselecting the list tab while the history content is already present would
            // otherwise add the same views twice.
            if (_pullHandlerAndHistoryWrapper.Children.Count == 1) // nur wenn der PullHandler drin ist
            {
                _pullHandlerAndHistoryWrapper.Children.Add(_historyListWrapperGrid);
                _pullHandlerAndHistoryWrapper.Children.Add(_historyListEmptyLabel);
            }
        }

        /// <summary>
        /// Each Remove leaves the children unchanged when the view is absent, so this works even
        /// when history content was never added, as on a start in map mode.
        /// </summary>
        private void RemoveHistoryContent()
        {
            _pullHandlerAndHistoryWrapper.Children.Remove(_historyListWrapperGrid);
            _pullHandlerAndHistoryWrapper.Children.Remove(_historyListEmptyLabel);
        }
        #endregion


        #region PageCommandSourceListener
        /// <summary>
        /// Every branch ends the method after handling its action, and actions not listed are
        /// ignored. The branches that change views marshal to the main thread, while ITEM_SELECTED,
        /// RENAME and DELETE run on the caller's thread.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
            if (cmd.CommandAction.Equals(EvletroCommandAction.UPDATEHISTORY))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // Setting ItemsSource to null first makes the list rebind even when OdvHistory
                    // returns the same collection instance as before.
                    _historyList.ItemsSource = null;
                    _historyList.ItemsSource = StopFinderPageController.OdvHistory;

                    RefreshHistoryListVisibility();
                });
                return;
            }

            if (cmd.CommandAction.Equals(EvletroCommandAction.SCROLL_UP))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    // FirstOrDefault yields null when there is no source or the list is empty, and
                    // in that case no scroll happens.
                    var itemToScroll = _historyList.ItemsSource?.Cast<object>().FirstOrDefault();
                    if (itemToScroll != null)
                    {
                        _historyList.ScrollTo(itemToScroll, ScrollToPosition.MakeVisible, true);
                    }

                });
                return;
            }

            if (cmd.CommandAction.Equals(EvletroCommandAction.ITEM_SELECTED))
            {
                Odv selectedOdv = ((Odv)cmd.GetParameter(EvletroCommandParameter.ODV)).Copy();

                UserEngagementPolicy.CreateInstance().HandleOdvSelectedFromDeparturePageHistory(selectedOdv);

                // The point is stored globally only when the command's TYPE is the departure-point
                // usage type. Tracking happens only when FROMCURRENTLOCATION is absent; for
                // example, a selection with PINNED set counts as a favourite hit, and one without
                // it counts as a history hit.
                if (selectedOdv != null && cmd.HasParameter(EvletroCommandParameter.TYPE) && ((string)cmd.GetParameter(EvletroCommandParameter.TYPE)).Equals(StopFinderPageController.USAGETYPE_DEPARTUREPOINT))
                {
                    if (!cmd.HasParameter(EvletroCommandParameter.FROMCURRENTLOCATION))
                    {
                        if (cmd.HasParameter(EvletroCommandParameter.PINNED))
                        {
                            UserEngagementManager.Instance.HitTag(UserEngagementTags.DEPARTUREPAGE_HISTORY_FAVORITE_SELECTED);
                            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_TAB_POINT_FAVORITE);
                        }
                        else
                        {
                            UserEngagementManager.Instance.HitTag(UserEngagementTags.DEPARTUREPAGE_HISTORY_NONFAVORITE_SELECTED);
                            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_TAB_POINT_HISTORY);
                        }
                    }

                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, selectedOdv);
                }

                // In auto-start mode the result page opens at once. With a line or platform
                // whitelist present, the point is passed explicitly along with false; otherwise
                // the parameterless factory is used. PushAsync animates only on iOS.
                if (AppConfig.Instance.DepartureCalculation_StartAutomatically)
                {
                    if (GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListLines) || GlobalDataManager.Instance.HasGlobalValue(Keys.DepartureFilterWhiteListPlatforms))
                    {
                        Navigation.PushAsync(DepartureResultPage.CreateInstance(selectedOdv, false), Device.RuntimePlatform == Device.iOS);
                    }
                    else
                    {
                        Navigation.PushAsync(DepartureResultPage.CreateInstance(), Device.RuntimePlatform == Device.iOS);
                    }
                }
                else
                {
                    // Without auto-start, the please-wait indicator is dismissed, the point is
                    // saved as the last selected one, and it is shown in the header input.
                    StopFinderPageController.HidePleaseWait();
                    ProfileManager.Instance.UpdateLastSelectedDeparturePoint(selectedOdv);
                    _departurePageHeaderView.DeparturePointInput.Odv = selectedOdv;
                }

                return;
            }

            if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_MESSAGE))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    DisplayAlert(I18n.Get("Information"), cmd.GetParameter(EvletroCommandParameter.MESSAGE) as string, I18n.Get("Ok"));
                });
                return;
            }

            if (cmd.CommandAction.Equals(EvletroCommandAction.RENAME))
            {
                var odv = (FavouriteOdv)cmd.GetParameter(EvletroCommandParameter.ODV);

                // The callback reads odv.Label when it runs, so it saves whatever label the
                // favourite object holds at that moment and then reloads the history.
                Action action = new Action(() =>
                {
                    ProfileManager.Instance.UpdateFavouriteOdv(odv, odv.Label);
                    StopFinderPageController.UpdateHistory();
                });

                Navigation.PushModalAsync(new RenamePage(odv, action));

                return;
            }

            if (cmd.CommandAction.Equals(EvletroCommandAction.DELETE))
            {
                // The collection is reassigned only when the history is now empty. Either way, the
                // visibility refresh then decides between the list and the empty hint.
                if (!_stopfinderPageController.OdvHistory.Any())
                {
                    _historyList.ItemsSource = _stopfinderPageController.OdvHistory;
                }

                RefreshHistoryListVisibility();

                return;
            }

            if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_SNACKBAR))
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    if (cmd.HasParameter(EvletroCommandParameter.MESSAGE))
                    {
                        string message = (string)cmd.GetParameter(EvletroCommandParameter.MESSAGE);
                        // Without a DURATION parameter the snackbar uses the Short duration. A
                        // command without MESSAGE shows nothing.
                        SetSnackbar(message, cmd.HasParameter(EvletroCommandParameter.DURATION) ? (EvletroSnackbar.SnackbarDuration)cmd.GetParameter(EvletroCommandParameter.DURATION) : EvletroSnackbar.SnackbarDuration.Short);
                    }
                });
            }
        }
        #endregion

        /// <summary>
        /// The tab index is written here only when the map tab is selected, and the selected index
        /// is never written otherwise. The map handler is paused only if the map has ever been
        /// created.
        /// </summary>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
            base.OnNavigatedFrom(mode);

            if (_pullHandlerView.SelectedIndex == TripSelectionPullHandlerView.MAP)
            {
                ProfileManager.Instance.AddAppSetting(Com.Evletro.Common.Util.Keys.PullHandler.DeparturePagePullHandlerIndex, _pullHandlerView.SelectedIndex.ToString());
            }

            if (_mapView != null && _mapHandler != null)
            {
                _mapHandler.OnMapViewPause();
            }

            EvletroLogger.v("DeparturePage OnNavigatedFrom" + mode.ToString());
        }

        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
            base.OnNavigatedTo(mode, previousPageType);

            // The history list is then refilled through the UPDATEHISTORY command branch.
            StopFinderPageController.UpdateHistory(); // erstmal updaten

            _departurePageHeaderView.Resume();

            // The Bundle is handled once and then set to null, so returning to the page later does
            // not apply the same origin, position request or date setting again.
            if (Bundle != null)
            {
                if (Bundle.HasValue("Origin"))
                {
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT, (Odv)Bundle.GetObject("Origin"));
                    ProfileManager.Instance.UpdateLastSelectedDeparturePoint((Odv)Bundle.GetObject("Origin"));
                }

                // The CurrentPosition flag must be present and true. When it is, location
                // resolution starts and an analytics event is tracked.
                if (Bundle.HasValue("CurrentPosition") && (bool)Bundle.GetObject("CurrentPosition"))
                {
                    _stopfinderPageController.ResolveCurrentEvletroPosition();
                    AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_CURRENT_LOCATION);
                }

                if (Bundle.HasValue("DateTimeSetting"))
                {
                    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue("DateTimeSetting", Bundle.GetObject("DateTimeSetting"));
                }

                Bundle = null;
            }

            // A departure point is stored globally, either from the bundle above or from an
            // earlier selection. Auto-start mode opens the result page, and otherwise the point is
            // saved and shown in the header.
            if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT))
            {
                if (AppConfig.Instance.DepartureCalculation_StartAutomatically)
                {
                    // The push runs on a pool thread after the delay and is marshalled back to the
                    // main thread, because navigation changes the UI.
                    Task.Factory.StartNew(async () =>
                    {
                        await Task.Delay(10); // workaround for "modal" sync call of new activity, where PleaseWait will stay until new Activity is dismissed [on Android]
                        MainThreadHelper.InvokeOnMainThread(() => {
                            Navigation.PushAsync(DepartureResultPage.CreateInstance(), Device.RuntimePlatform == Device.iOS);
                        });
                    });
                }
                else
                {
                    var odv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT);
                    ProfileManager.Instance.UpdateLastSelectedDeparturePoint(odv);
                    _departurePageHeaderView.DeparturePointInput.Odv = odv;
                }
            }
            else
            {
                // With no stored point the header is cleared, and any line or platform whitelist
                // is removed together with its select-all flag. This way filters chosen for an
                // earlier point do not stay in effect.
                _departurePageHeaderView.DeparturePointInput.Odv = null;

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

            // A one-time request stored globally. It is removed after resolution starts so the
            // next visit does not resolve the position again.
            if (GlobalDataManager.Instance.HasGlobalValue("DeparturePage_ResolveCurrentPosition"))
            {
                _stopfinderPageController.ResolveCurrentEvletroPosition();
                GlobalDataManager.Instance.RemoveGlobalValue("DeparturePage_ResolveCurrentPosition");
            }

            if (!AppConfig.Instance.DepartureCalculation_StartAutomatically)
            {
                // Falls back to the last selected point only when auto-start is off, the setting
                // is enabled, and nothing has filled the header yet.
                if (AppConfig.Instance.DepartureCalculation_TryToUseHistoryAsDefault && _departurePageHeaderView.DeparturePointInput.Odv == null)
                {
                    var lastSelectedOdv = ProfileManager.Instance.GetLastSelectedDeparturePoint();
                    if (lastSelectedOdv != null)
                    {
                        _departurePageHeaderView.DeparturePointInput.Odv = lastSelectedOdv;
                    }
                }
            }

            // The map is restored only when it has been created and the map tab is still selected.
            // This re-adds the view if the list tab removed it, resumes rendering, and redraws the
            // current point.
            if (_mapView != null && _mapHandler != null && _pullHandlerView.SelectedIndex == DeparturesSelectionPullHandlerView.MAP)
            {
                AddMapViewLayout(_mapView);
                _mapHandler.OnMapViewResume();

                UpdateCurrentPointsOnMap();
            }

            EvletroLogger.v("DeparturePage OnNavigatedTo" + mode.ToString());
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnNavigatedTo also resumes the header, so the header gets resumed whichever of the
            // two callbacks runs.
            _departurePageHeaderView.Resume();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Builds at most one item. On the list tab the map icon switches to the map. On the map
        /// tab with bottom content, a hidden bottom view gets the map icon, which raises it to
        /// Medium, and a visible one gets the list icon, which hides it. On the map tab without
        /// bottom content, the list icon returns to the list.
        /// </summary>
        protected override void UpdateToolbar()
        {
            List<EvletroToolbarItem> toolbarItems = new List<EvletroToolbarItem>();

            if (AppConfig.Instance.DeparturesAndTrips_ShowToolbarMapIcon)
            {
                // If the selected index matches neither tab, action stays null and no item is
                // built.
                Action action = null;
                string image = null;

                if (_pullHandlerView.SelectedIndex == DeparturesSelectionPullHandlerView.ODVS)
                {
                    image = "toolbar_map";
                    action = new Action(() =>
                    {
                        _pullHandlerView.SelectIndex(DeparturesSelectionPullHandlerView.MAP);
                        UpdateToolbar();
                        AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_SHOW_MAP);
                    });
                }
                else if (_pullHandlerView.SelectedIndex == DeparturesSelectionPullHandlerView.MAP)
                {
                    if (BottomViewHasContent)
                    {
                        if (GetBottomViewCurrentAnchorPointPosition().Equals(CustomSwipeGrid.AnchorPointPosition.Hidden))
                        {
                            image = "toolbar_map";
                            action = new Action(() =>
                            {
                                SetBottomViewToFixedPosition(CustomSwipeGrid.AnchorPointPosition.Medium);
                            });
                        }
                        else
                        {
                            image = "toolbar_list";
                            action = new Action(() =>
                            {
                                SetBottomViewToFixedPosition(CustomSwipeGrid.AnchorPointPosition.Hidden);
                            });
                        }
                    }
                    else
                    {
                        image = "toolbar_list";
                        action = new Action(() =>
                        {
                            _pullHandlerView.SelectIndex(DeparturesSelectionPullHandlerView.ODVS);
                            UpdateToolbar();
                            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_SHOW_LIST);
                        });
                    }
                }

                if (action != null)
                {
                    // The item's text is always the Toolbar_Map string. Only the icon and the
                    // automation properties differ between the map and list variants.
                    EvletroToolbarItem toolbarItem = new EvletroToolbarItem(I18n.Get("Toolbar_Map"), Com.Evletro.Common.Util.Helpers.ImageHelper.GetIconPath(image), action, ToolbarItemOrder.Primary);

                    if (image.Equals("toolbar_map"))
                    {
                        toolbarItem.SetAutomationProperties("DeparturePage.ActionMenuItemView.Toolbar_Map", I18n.Get("Accessibility_Toolbar_Map"));
                    }
                    else
                    {
                        toolbarItem.SetAutomationProperties("DeparturePage.ActionMenuItemView.Toolbar_List", I18n.Get("Accessibility_Toolbar_List"));
                    }


                    // When accessibility is activated, or the accessibility utilities are missing,
                    // the item is left out and the list stays empty.
                    if (accessibilityUtils != null && !accessibilityUtils.IsActivated())
                    {
                      toolbarItems.Add(toolbarItem);
                    }

                }
            }

            // Called even with an empty list, so an item shown earlier is cleared when none
            // applies now.
            ToolbarHelper.UpdateToolbar(this, toolbarItems);
        }

        #region Control event handler
        private void ChangedSettingsView_OnClick(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SettingsPage(), Device.RuntimePlatform == Device.iOS);
        }

        private void DeparturePointInput_Clicked(object sender, EventArgs args)
        {
            UserEngagementManager.Instance.HitTag(UserEngagementTags.DEPARTUREPAGE_ODVINPUT_FOCUSED);
            // Opens the stop finder in departure-point mode, which is the same usage type this
            // page reads from the global store on return.
            Navigation.PushAsync(new StopFinderPage(StopFinderPageController.USAGETYPE_DEPARTUREPOINT), Device.RuntimePlatform == Device.iOS);
        }

        private void DeparturePointInputCurrentPosition_Clicked(object sender, EventArgs args)
        {
            // This is the same resolution that OnNavigatedTo starts for a CurrentPosition bundle
            // flag or the one-time global request.
            _stopfinderPageController.ResolveCurrentEvletroPosition();
            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_CURRENT_LOCATION);
        }

        /// <summary>
        /// Shrinking the wrapper to its content and removing the history lets the map underneath
        /// fill the cell. The map and its handler are created only on the first call, so the event
        /// subscriptions below are made once.
        /// </summary>
        private void DeparturesSelectionPullHandlerView_OnMapSelected(object sender, EventArgs e)
        {
            _pullHandlerAndHistoryWrapper.VerticalOptions = LayoutOptions.StartAndExpand;

            RemoveHistoryContent();

            if (_mapView == null)
            {
                _mapView = new EvletroSkiaMapView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                _mapView.SetAutomationProperties("DeparturePage.View.MapView");

                _mapHandler = EvletroMapHandler.CreateInstance(_mapView, this, true);
                _mapHandler.OnOpAreaChanged += base.mapHandler_OnOpAreaChanged;
                _mapHandler.OnBottomViewClosed += mapHandler_OnBottomViewClosed;
            }
            // Needed on every call, because the list tab removes the map view from the grid.
            AddMapViewLayout(_mapView);

            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_TAB_MAP);

            // Rendering resumes before the point is drawn, matching the order used in
            // OnNavigatedTo.
            _mapHandler.OnMapViewResume();
            UpdateCurrentPointsOnMap();
        }

        /// <summary>
        /// The reverse of the map branch: the wrapper fills the cell again, and the map's bottom
        /// view is hidden and rendering paused before the view leaves the grid. Then the history is
        /// re-added and its visibility refreshed.
        /// </summary>
        private void DeparturesSelectionPullHandlerView_OnOdvsSelected(object sender, EventArgs e)
        {
            _pullHandlerAndHistoryWrapper.VerticalOptions = LayoutOptions.FillAndExpand;

            if (_mapHandler != null)
            {
                _mapHandler.HideBottomView();
                _mapHandler.OnMapViewPause();
            }

            if (_mapView != null)
            {
                RemoveMapViewLayout(_mapView);
            }

            AnalyticsManager.Instance.TrackEvent(AnalyticsEvents.DEPARTUREPAGE_TAB_POINT);

            AddHistoryContent();
            RefreshHistoryListVisibility();
        }

        #region Map convenience methods
        /// <summary>
        /// Clears the layers from the previous call, then draws at most one point. The point comes
        /// from the header input, or from the global store when there is no header. When no point
        /// is set the map shows no point layers.
        /// </summary>
        private void UpdateCurrentPointsOnMap()
        {
            if (_odvMapLayers.Count > 0)
            {
                _mapView.RemoveLayers(_odvMapLayers);
                _odvMapLayers.Clear();
            }

            Odv currentOdv;

            if (_departurePageHeaderView != null)
            {
                currentOdv = _departurePageHeaderView.DeparturePointInput.Odv;
            }
            else
            {
                currentOdv = (Odv)GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_DEPARTUREPOINT);
            }

            if (currentOdv != null)
            {
                List<Odv> odvs = new List<Odv>() { currentOdv };
                // The returned layers are kept so the next call can remove exactly these.
                _odvMapLayers.AddRange(_mapHandler.DisplayOdvs(odvs, true, false, true));
            }

        }
        #endregion Map convenience methods
        #endregion


        #region Historylist handling
        /// <summary>
        /// Clearing the selection lets the same row be tapped again. Setting SelectedItem to null
        /// raises this event again with a null item, and the early return ends that second call.
        /// </summary>
        private void HistoryList_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem == null)
            {
                return;
            }

            ((ListView)sender).SelectedItem = null;
        }

        /// <summary>
        /// Acts only on the list tab. With entries, the list and the switcher's accessibility items
        /// are shown and the label is hidden from view and from the accessibility tree. With an
        /// empty history, the list is hidden and the label shows the hint text.
        /// </summary>
        private void RefreshHistoryListVisibility()
        {
            if (_pullHandlerView.SelectedIndex == DeparturesSelectionPullHandlerView.ODVS)
            {
                if (StopFinderPageController.OdvHistory.Count != 0)
                {
                    _historyListWrapperGrid.IsVisible = true; // nur um mehrfaches register/deregister zu vermeiden
                    _pullHandlerView.AddAccessibilityItems();
                    _historyListEmptyLabel.IsVisible = false;
                    _historyListEmptyLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
                }
                else
                {
                    _historyListWrapperGrid.IsVisible = false;
                    _pullHandlerView.RemoveAccessibilityItems();
                    _historyListEmptyLabel.Text = I18n.Get("EmptyOdvList_Hint");
                    _historyListEmptyLabel.IsVisible = true;
                    _historyListEmptyLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

                }
            }
        }
        #endregion
    }
}
