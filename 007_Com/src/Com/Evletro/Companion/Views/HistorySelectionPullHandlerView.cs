/*
 * Builds a two-row grid: a strip of tab labels (map, optionally connections, then odvs) above a
 * pull handle that opens and closes the strip. The mode given by a subclass picks the automation
 * id prefix, the setting keys and which tabs exist. Init reads the stored expanded flag ("1" means
 * open), falling back to AppConfig, and builds the strip before the handle. The order matters
 * because the handle takes its colours and spoken text from the strip's visibility. Handle clicks
 * store the new open state. Label taps raise the matching event immediately, whereas SelectIndex
 * raises it after a short delay. Both paths store the selected index under a mode-specific key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views
{
    public class HistorySelectionPullHandlerView : SelectionPullHandlerView
    {
        /// <summary>
        /// Mode values passed up by subclass constructors. The departures subclass passes
        /// MODE_DEPARTURES.
        /// </summary>
        protected const int MODE_DEPARTURES = 0;
        protected const int MODE_TRIPS = 1;
        public int _viewMode;
        public string _automationIdPrefix;
        /// <summary>
        /// String flags rather than booleans: only "1" counts as expanded, and any other value,
        /// including null, leaves the strip collapsed.
        /// </summary>
        public string _isDeparturePanelExpanded;
        public string _isTripPanelExpanded;
        protected Label odvsLabel;
        protected Label connectionsLabel;

        public event EventHandler OnMapSelected;
        public event EventHandler OnConnectionsSelected;
        public event EventHandler OnOdvsSelected;

        public HistorySelectionPullHandlerView(int mode)
        {
            // Must be set before Init, because every part of Init branches on the mode.
            this._viewMode = mode;
            Init();
        }

        protected override void Init()
        {
            if (this._viewMode == MODE_DEPARTURES)
            {
                this._automationIdPrefix = "DeparturePage.";

                // A value stored in the profile overrides the AppConfig default. It is cast to
                // string, matching the "1" or "0" written by PullHandlerView_OnClick.
                if (ProfileManager.Instance.GetAppSetting("IsDeparturePanelExpanded") != null)
                {
                    this._isDeparturePanelExpanded =
                        (string) ProfileManager.Instance.GetAppSetting("IsDeparturePanelExpanded");
                }
                else
                {
                    this._isDeparturePanelExpanded = AppConfig.Instance.IsDeparturePanelExpanded;
                }
            }
            else if (this._viewMode == MODE_TRIPS)
            {
                this._automationIdPrefix = "TripPage.";

                if (ProfileManager.Instance.GetAppSetting("IsTripPanelExpanded") != null)
                {
                    this._isTripPanelExpanded =
                        (string) ProfileManager.Instance.GetAppSetting("IsTripPanelExpanded");
                }
                else
                {
                    this._isTripPanelExpanded = AppConfig.Instance.IsTripPanelExpanded;
                }
            }

            // Row 0 holds both the strip and its thin indicator in the same cell, and at most one
            // of them is made visible. Row 1 holds the handle.
            this.RowSpacing = 0;
            RowDefinitions.Add(new RowDefinition() {Height = Xamarin.Forms.GridLength.Auto});
            RowDefinitions.Add(new RowDefinition() {Height = Xamarin.Forms.GridLength.Auto});
            ColumnDefinitions.Add(new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)});

            // InitSelectionGrid has to run first: InitPullHandlerView reads
            // _selectionGrid.IsVisible to choose the handle's colours and accessibility text.
            this.InitSelectionGrid();
            this.Children.Add(_selectionGrid, 0, 0);
            this.Children.Add(_selectionGridVisibilityIndicator, 0, 0);

            this.InitPullHandlerView();
            this.Children.Add(_pullHandlerView, 0, 1);

        }

        private void InitSelectionGrid()
        {
            // Thin 10-unit strip in the closed colour. It stands in for the collapsed tab strip,
            // but only when AppConfig enables it.
            _selectionGridVisibilityIndicator = new BoxView
            {
                HeightRequest = 10,
                BackgroundColor = _closedBackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false
            };


            _selectionGrid = new Grid()
            {
                Padding = new Thickness(0),
                RowSpacing = 0,
                HeightRequest = 40,
                BackgroundColor = _openedBackgroundColor,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };


            // tabCount only feeds the spoken "current of max" text. Departures keeps 2. Trips uses
            // 3 when the map tab is in the strip and 2 when the map icon sits on the toolbar
            // instead.
            var tabCount = 2;
            if (this._viewMode == MODE_TRIPS)
            {
                tabCount = AppConfig.Instance.DeparturesAndTrips_ShowToolbarMapIcon ? 2 : 3;

                if ("1".Equals(this._isTripPanelExpanded))
                {
                    _selectionGrid.IsVisible = true;
                    _selectionGridVisibilityIndicator.IsVisible = false;
                }
                else
                {
                    _selectionGrid.IsVisible = false;
                    if (AppConfig.Instance.DeparturesAndTrips_ShowPullHandlerVisbilityIndicator)
                    {
                        _selectionGridVisibilityIndicator.IsVisible = true;
                    }
                }
            }

            if (this._viewMode == MODE_DEPARTURES)
            {
                if ("1".Equals(this._isDeparturePanelExpanded))
                {
                    _selectionGrid.IsVisible = true;
                    _selectionGridVisibilityIndicator.IsVisible = false;
                }
                else
                {
                    _selectionGrid.IsVisible = false;
                    if (AppConfig.Instance.DeparturesAndTrips_ShowPullHandlerVisbilityIndicator)
                    {
                        _selectionGridVisibilityIndicator.IsVisible = true;
                    }
                }
            }

            _selectionGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
            // One-based position announced for the next label. It advances only when a label is
            // actually placed in the strip.
            var tabIndex = 1;
            //Init labels
            
            this._labels = new List<Label>();
            // The map label is always created and added first to _labels, even when it is not
            // placed in the grid. So _labels index 0 is map in both modes, matching the index
            // mapping in SelectIndex.
            var mapLabel = new Label
            {
                Text = I18n.Get("SelectionPullHandler_Map"),
                Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
                TextColor = _openedForegroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            mapLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // Spoken text joins the tab name with the count phrase, whose -current- and -max-
            // placeholders get tabIndex and tabCount. Example: in trips mode with the map tab
            // shown, the map is 1 of 3.
            mapLabel.SetAutomationProperties($"{_automationIdPrefix}View.PullHandlerView.Label.Map",
                $"{I18n.Get("Accessibility_PullHandlerView_Map")}, {I18n.Get("Accessibility_TabCount", new Dictionary<string, string>{ {"-current-", tabIndex.ToString()}, {"-max-", tabCount.ToString()} })}");
            this._labels.Add(mapLabel);

            if (!AppConfig.Instance.DeparturesAndTrips_ShowToolbarMapIcon)
            {
                this._selectionGrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {Width = new GridLength(1, GridUnitType.Star)});
                // Each label takes the column that was just appended, hence Count - 1.
                mapLabel.SetValue(Grid.ColumnProperty, this._selectionGrid.ColumnDefinitions.Count - 1);
                this._selectionGrid.Children.Add(mapLabel);
                tabIndex++;
            }


            if (this._viewMode == MODE_TRIPS)
            {
                // The connections column gets 1.4 stars. With all three tabs, the widths are 1 :
                // 1.4 : 1, so connections takes about 41% of the width.
                this._selectionGrid.ColumnDefinitions.Add(new ColumnDefinition()
                    {Width = new GridLength(1.4, GridUnitType.Star)});

                this.connectionsLabel = new Label
                {
                    Text = I18n.Get("SelectionPullHandler_Connections"),
                    Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
                    TextColor = _openedForegroundColor,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };

                connectionsLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
                connectionsLabel.SetAutomationProperties($"{_automationIdPrefix}View.PullHandlerView.Label.Connections",
                    $"{I18n.Get("Accessibility_PullHandlerView_Connections")}, {I18n.Get("Accessibility_TabCount", new Dictionary<string, string>{ {"-current-", tabIndex.ToString()}, {"-max-", tabCount.ToString()} })}");

                connectionsLabel.SetValue(Grid.ColumnProperty, this._selectionGrid.ColumnDefinitions.Count - 1);
                this._selectionGrid.Children.Add(connectionsLabel);
                this._labels.Add(connectionsLabel);
                tabIndex++;
            }

            // Odvs always ends up in the last column, whichever tabs come before it.
            this._selectionGrid.ColumnDefinitions.Add(new ColumnDefinition() {Width = new GridLength(1, GridUnitType.Star)});

            this.odvsLabel = new Label
            {
                Text = I18n.Get("SelectionPullHandler_Odvs"),
                Style = Xamarin.Forms.Application.Current.Resources["LabelMediumStyle"] as Xamarin.Forms.Style,
                TextColor = _openedForegroundColor,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };

            odvsLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            odvsLabel.SetAutomationProperties($"{_automationIdPrefix}View.PullHandlerView.Label.Odvs",
                $"{I18n.Get("Accessibility_PullHandlerView_Odvs")}, {I18n.Get("Accessibility_TabCount", new Dictionary<string, string>{ {"-current-", tabIndex.ToString()}, {"-max-", tabCount.ToString()} })}");

            odvsLabel.SetValue(Grid.ColumnProperty, this._selectionGrid.ColumnDefinitions.Count - 1);
            this._selectionGrid.Children.Add(odvsLabel);
            this._labels.Add(odvsLabel);

            //Add Command handler
            var mapTapGestureRecognizer = new TapGestureRecognizer();
            // One variable is reused, but a new recognizer is created for each label, so each tap
            // routes to its own handler.
            mapTapGestureRecognizer.Tapped += Map_Tapped;
            mapLabel.GestureRecognizers.Add(mapTapGestureRecognizer);

            // connectionsLabel exists only in trips mode. It stays null in departures mode, so it
            // gets no recognizer there.
            if (this.connectionsLabel != null)
            {
                mapTapGestureRecognizer = new TapGestureRecognizer();
                mapTapGestureRecognizer.Tapped += Connections_Tapped;
                this.connectionsLabel.GestureRecognizers.Add(mapTapGestureRecognizer);
            }

            mapTapGestureRecognizer = new TapGestureRecognizer();
            mapTapGestureRecognizer.Tapped += Odvs_Tapped;
            this.odvsLabel.GestureRecognizers.Add(mapTapGestureRecognizer);

            // Initial selection is odvs for departures and connections for trips. It is not stored
            // here; only taps and SelectIndex call SaveCurrentSelection.
            if (this._viewMode == MODE_DEPARTURES)
            {
                SelectLabel(odvsLabel);
            }
            else
            {
                SelectLabel(connectionsLabel);
            }
        }

        private void InitPullHandlerView()
        {
            // The handle sits centred in row 1, and its -1 top margin pulls it up one unit onto
            // the strip above.
            this._pullHandlerView = new PullHandlerView
            {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.Center,
                HeightRequest = 25,
                WidthRequest = 75,
                Margin = EvletroThickness.Thickness(0, -1, 0, 0)
            };
            this._pullHandlerView.SetValue(Grid.RowProperty, 1);
            this._pullHandlerView.OnClick += PullHandlerView_OnClick;


            // Open strip: the handle uses the opened colours and is announced as "close". A null
            // _openedPullHandlerViewForegroundColor falls back to _openedForegroundColor.
            // Collapsed strip: closed colours, announced as "open".
            if (_selectionGrid.IsVisible)
            {
                this._pullHandlerView.SetAutomationProperties($"{this._automationIdPrefix}View.PullHandlerView",
                    $"{I18n.Get("Accessibility_Pullhandler_PointInput_Close")}");

                this._pullHandlerView.ForegroundColor = _openedPullHandlerViewForegroundColor ??
                                                        _openedForegroundColor;
                this._pullHandlerView.FillColor = _openedBackgroundColor;
            }
            else
            {
                this._pullHandlerView.SetAutomationProperties($"{this._automationIdPrefix}View.PullHandlerView",
                    $"{I18n.Get("Accessibility_Pullhandler_PointInput_Open")}");

                this._pullHandlerView.ForegroundColor = _closedForegroundColor;
                this._pullHandlerView.FillColor = _closedBackgroundColor;
            }
        }

        protected override void PullHandlerView_OnClick(object sender, EventArgs e)
        {
            // The base handler runs first. _selectionGrid.IsVisible is read only after it has run,
            // and that value is stored as "1" or "0" under the current mode's key, which Init
            // reads when the view is next built.
            base.PullHandlerView_OnClick(sender, e);

            if (_selectionGrid.IsVisible)
            {
                if (this._viewMode == MODE_DEPARTURES)
                {
                    ProfileManager.Instance.AddAppSetting("IsDeparturePanelExpanded", "1");
                }

                if (this._viewMode == MODE_TRIPS)
                {
                    ProfileManager.Instance.AddAppSetting("IsTripPanelExpanded", "1");
                }

                // Only the spoken text is updated here; no new automation id is passed.
                this._pullHandlerView.SetAutomationProperties(null,
                    $"{I18n.Get("Accessibility_Pullhandler_PointInput_Close")}");
            }
            else
            {
                if (this._viewMode == MODE_DEPARTURES)
                {
                    ProfileManager.Instance.AddAppSetting("IsDeparturePanelExpanded", "0");
                }

                if (this._viewMode == MODE_TRIPS)
                {
                    ProfileManager.Instance.AddAppSetting("IsTripPanelExpanded", "0");
                }

                this._pullHandlerView.SetAutomationProperties(null,
                    $"{I18n.Get("Accessibility_Pullhandler_PointInput_Open")}");
            }
        }

        public override void SelectIndex(int index)
        {
            // Base selection runs synchronously. The events are raised from a background task
            // after a 50 ms delay, marshalled back to the main thread, so handlers run after
            // SelectIndex has returned.
            base.SelectIndex(index);

            Task.Factory.StartNew(async () =>
            {
                await Task.Delay(50);
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    if (this._viewMode == MODE_DEPARTURES)
                    {
                        // Departures maps index 0 to map and 1 to odvs. Trips maps 0 to map, 1 to
                        // connections and 2 to odvs. These match the order of _labels.
                        if (index == 0)
                        {
                            //Map as start
                            if (OnMapSelected != null)
                            {
                                OnMapSelected(this, new EventArgs());
                            }
                        }
                        else if (index == 1)
                        {
                            //Odvs as second
                            if (OnOdvsSelected != null)
                            {
                                OnOdvsSelected(this, new EventArgs());
                            }
                        }
                    }
                    else if (this._viewMode == MODE_TRIPS)
                    {
                        if (index == 0)
                        {
                            //Map as start
                            if (OnMapSelected != null)
                            {
                                OnMapSelected(this, new EventArgs());
                            }
                        }
                        else if (index == 1)
                        {
                            //Trips as second
                            if (OnConnectionsSelected != null)
                            {
                                OnConnectionsSelected(this, new EventArgs());
                            }
                        }
                        else if (index == 2)
                        {
                            if (OnOdvsSelected != null)
                            {
                                OnOdvsSelected(this, new EventArgs());
                            }
                        }
                    }

                    // Runs even when the index matched no event, so an out-of-range index is still
                    // stored as the selected index.
                    SaveCurrentSelection();
                });
            });
        }

        /// <summary>
        /// Protected raisers let subclasses fire the events without touching the delegates
        /// directly. They do nothing when there are no subscribers.
        /// </summary>
        protected void InvokeOnMapSelected(EventArgs e)
        {
            OnMapSelected?.Invoke(this, e);
        }

        protected void InvokeOnOdvsSelected(EventArgs e)
        {
            OnOdvsSelected?.Invoke(this, e);
        }

        protected void InvokeOnConnectionsSelected(EventArgs e)
        {
            OnConnectionsSelected?.Invoke(this, e);
        }

        public void Map_Tapped(object sender, EventArgs e)
        {
            // Exact type comparison: a subclass of Label or Image matches neither branch. The
            // event is still raised and the selection saved either way.
            if (sender.GetType() == typeof(Label))
            {
                Label label = (Label) sender;
                SelectLabel(label);
            }
            else if (sender.GetType() == typeof(Image))
            {
                Image icon = (Image) sender;
                // Icons are selected with the index constants from TripSelectionPullHandlerView,
                // even in departures mode.
                SelectIcon(icon, TripSelectionPullHandlerView.MAP);
            }

            // Tap handlers raise their event synchronously, unlike the delayed path in
            // SelectIndex.
            this.OnMapSelected?.Invoke(this, new EventArgs());
            SaveCurrentSelection();
        }

        public void Odvs_Tapped(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Label))
            {
                Label label = (Label) sender;
                SelectLabel(label);
            }
            else if (sender.GetType() == typeof(Image))
            {
                Image icon = (Image) sender;
                SelectIcon(icon, TripSelectionPullHandlerView.ODVS);
            }

            this.OnOdvsSelected?.Invoke(this, new EventArgs());
            SaveCurrentSelection();
        }

        public void Connections_Tapped(object sender, EventArgs e)
        {
            if (sender.GetType() == typeof(Label))
            {
                Label label = (Label) sender;
                SelectLabel(label);
            }
            else if (sender.GetType() == typeof(Image))
            {
                Image icon = (Image) sender;
                SelectIcon(icon, TripSelectionPullHandlerView.CONNECTIONS);
            }

            this.OnConnectionsSelected?.Invoke(this, new EventArgs());
            SaveCurrentSelection();
        }

        protected void SaveCurrentSelection()
        {
            // Trips and departures store their index under separate keys, so each page keeps its
            // own last tab. Any other mode stores nothing.
            if (this._viewMode == MODE_TRIPS)
            {
                ProfileManager.Instance.AddAppSetting(Keys.PullHandler.TripPagePullHandlerIndex,
                    this.SelectedIndex.ToString());
            }
            else if (this._viewMode == MODE_DEPARTURES)
            {
                ProfileManager.Instance.AddAppSetting(Keys.PullHandler.DeparturePagePullHandlerIndex,
                    this.SelectedIndex.ToString());
            }
        }

        public void AddAccessibilityItems()
        {
            // Only the odvs and connections labels are toggled here; the map label's accessibility
            // flag is left as set in InitSelectionGrid. Null labels are skipped, which covers
            // connections in departures mode.
            if (this.odvsLabel != null)
            {
                this.odvsLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            }

            if (this.connectionsLabel != null)
            {
                this.connectionsLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            }
        }

        public void RemoveAccessibilityItems()
        {
            // Mirror of AddAccessibilityItems: it hides the same two labels from the accessibility
            // tree, skipping null labels.
            if (this.odvsLabel != null)
            {
                this.odvsLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            }

            if (this.connectionsLabel != null)
            {
                this.connectionsLabel.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            }
        }
    }
}
