/*
 * Connects a map view to the app's data and bottom panels. It picks the map configuration, POI
 * filters, side buttons and mobile community report markers. It reacts to taps, long presses and
 * viewport changes by opening detail panels for stops, vehicles and reports. The map page must
 * call OnMapViewResume and OnMapViewPause, which start and stop the auto-refresh timer and the
 * vehicle layers (VelocManager). A global MapBottomViewIsOpen flag records whether a panel is
 * open, so back presses and pauses can close it. Results from HTTP requests come back through the
 * IHttpListener callbacks and become route or snapped-point layers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Views;
using static Com.Evletro.Common.Views.CustomSwipeGrid;
using Com.Evletro.Common.SelectViews;

using Evletro.Companion.Efa.Views;

using Xamarin.Essentials;
using Xamarin.Forms;

using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Http.Point;
using Com.Evletro.Common.Efa.Http.StopSeq;
using Com.Evletro.Common.Efa.MobileCommunity.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Maps;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Filter;
using Com.Evletro.Common.Maps.GIS;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Maps.Velocs;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.UserEngagement;

using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;

using Com.Evletro.Companion.Efa.Views.Point;
using Com.Evletro.Companion.Efa.Views.SelectViews;
using Evletro.Companion.Efa.Views.Point;
using Evletro.Companion.Efa.Views.Lines;
using Com.Evletro.Companion.Maps.Filter;
using Evletro.Companion.ViewModels.Lines;
using Com.Evletro.Companion.Views.ModeSharing;

using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using Point = Com.Evletro.Common.Util.Basic.Point;
using Rectangle = Com.Evletro.Common.Util.Basic.Rectangle;
using Animation = Com.Evletro.Common.Maps.Basic.Animation;
using SkiaSharp;

namespace Com.Evletro.Companion.Maps.Basic {
    public class EvletroMapHandler : CommonMapHandler, IHttpListener {
        /// <summary>
        /// Type that CreateInstance builds. Assigning a subclass type here lets every
        /// CreateInstance caller get that subclass. The subclass must have a public constructor
        /// taking (IEvletroMapView, EvletroAnchorPage, bool), or Activator.CreateInstance throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof( EvletroMapHandler );
        /// <summary>
        /// When true, route layers built from line stop sequences get the Line object and can draw
        /// its icon. When false they get null instead.
        /// </summary>
        public static bool LineStopSequenceDisplaysLineIcon = true;

        private Timer _refreshTimer;

        /// <summary>
        /// Markers for the mobile community reports on the map. AddMobileCommunityLayers rebuilds
        /// this list, so every layer in it is also on MapView.
        /// </summary>
        private List<EvletroSkiaMobileCommunityLayer> _reportLayers;
        /// <summary>
        /// Only the most recent long-press request is kept. OnResponseReceived compares by
        /// reference against it, so responses from earlier long presses are ignored.
        /// </summary>
        private StopFinderRequest _stopFinderRequest;

        protected VelocManager _velocManager;
        /// <summary>
        /// Vehicle layers on the map, keyed by the string key VelocManager supplies. It is null
        /// until the first layer change and reset to null by RemoveAllVelocImageLayers.
        /// </summary>
        private Dictionary<string, VelocSkiaImageLayer> _velocImageLayers;

        /// <summary>
        /// Operating-area polygons for the ODV shown in the bottom panel. _isOpAreaVisible tells
        /// whether any were added, and OnOdvDetailView_OpAreaDisplayChanged uses it to toggle them.
        /// </summary>
        private List<EvletroSkiaPolygonLayer> _vehicleOpAreaPolygonLayers;
        private bool _isOpAreaVisible;

        private readonly CurrentLocationFollower _currentLocationFollower;

        public static EvletroMapHandler CreateInstance( IEvletroMapView mapView, EvletroAnchorPage anchorPage, bool centerToCurrentPositionOnStart = true ) {
            // The cast succeeds only if TEMPLATE_TYPE is this class or derives from it.
            return (EvletroMapHandler) Activator.CreateInstance( TEMPLATE_TYPE, mapView, anchorPage, centerToCurrentPositionOnStart );
        }

        public EvletroMapHandler( IEvletroMapView mapView, EvletroAnchorPage anchorPage, bool centerToCurrentPositionOnStart = true ) : base( mapView, anchorPage, centerToCurrentPositionOnStart ) {
            _vehicleOpAreaPolygonLayers = new List<EvletroSkiaPolygonLayer>();

            // Restores the map type the user chose before. The stored value is compared with each
            // config Key through object.Equals. If nothing matches, for example because a stored
            // key no longer exists, the first config is used, so MapConfigs must not be empty.
            if ( ProfileManager.Instance.HasAppSetting( "MapType" ) ) {
                object key = ProfileManager.Instance.GetAppSetting( "MapType" );
                EvletroMapConfig mapConfig = MapConfigs.Find( obj => key.Equals( obj.Key ) );
                ChangeMapConfig( mapConfig ?? MapConfigs[0] );
            }
            else {
                ChangeMapConfig( MapConfigs[0] );
            }
            
            // Applies the saved POI filters before the first load of surrounding points.
            InitPoiFilters();

            var mapButtonView = GetMapButtonView();
            // GetMapButtonView returns null when there are no buttons; in that case the center
            // slot of the additional elements view is left alone.
            if ( mapButtonView != null ) {
                MapView.UpdateAdditionalElementsView( mapButtonView, MapAdditionalElementsView.AdditionalElementType.Center );
            }

            // Report markers and their refresh subscription are set up only when a mobile
            // community base URL is configured. Otherwise _reportLayers stays null.
            if ( !string.IsNullOrEmpty( AppConfig.Instance.MobileCommunity_BaseUrl ) ) {
                AddMobileCommunityLayers();

                AddInfoManager.Instance.OnMobileCommunityReportsRefreshed += OnReportsRefreshed;
            }
            
            // Built after _locationManager is available from the base constructor. It may still be
            // null, and the follower only skips subscribing in that case.
            _currentLocationFollower = new CurrentLocationFollower( mapView, _locationManager );

            MapView.OnClickEvent += MapView_OnClickEvent;
            MapView.OnLongPressEvent += MapView_OnLongPressEvent;

            MapView.OnViewportChangedEvent += MapView_OnViewportChangedEvent;
            
            // The back press is broadcast app-wide. Subscribing with this handler as subscriber
            // lets it close an open map panel.
            MessagingCenter.Subscribe<object>( this, "OnBackPressed", ( sender ) => {
                                                                OnBackPressed();
                                                         } );
        }

        protected void OnBackPressed() {
            // The flag is set by every SetBottomView overload and by the options and selection
            // panels. So back closes a panel only when one was opened through this handler.
            if ( GlobalDataManager.Instance.HasGlobalValue( Keys.MapBottomViewIsOpen ) ) {
                ClearBottomView();
            }
        }

        private void MapView_OnViewportChangedEvent( object sender, ViewportChangedEventArgs e ) {
            // Each pan or zoom re-checks the zoom level and filter, and asks VelocManager for
            // vehicles in the new viewport.
            UpdateVeloc();

            // Stop followed by Start restarts the interval. Auto-refresh therefore fires only
            // after the viewport has been unchanged for a full interval. For example, with 30
            // seconds, constant panning delays it indefinitely.
            if ( AppConfig.Instance.Map_AutoRefreshTimerInSeconds > 0 && _refreshTimer != null ) {
                _refreshTimer.Stop();
                _refreshTimer.Start();
            }
        }

        protected virtual void MapView_OnClickEvent( object sender, ClickEventArgs e ) {
            // A tap that hits no layer does nothing. An open panel stays open.
            if ( e.Layers == null || e.Layers.Count == 0 ) {
                return;
            }

            // Splits the tapped layers by kind. Layers of other types are ignored in the decisions
            // below.
            List<EvletroSkiaOdvLayer> odvs = e.Layers.FindAll( l => l is EvletroSkiaOdvLayer ).ConvertAll( l => (EvletroSkiaOdvLayer) l );
            List<VelocSkiaImageLayer> velocs = e.Layers.FindAll( l => l is VelocSkiaImageLayer ).ConvertAll( l => (VelocSkiaImageLayer) l );
            List<EvletroSkiaMobileCommunityLayer> reports = e.Layers.FindAll( l => l is EvletroSkiaMobileCommunityLayer ).ConvertAll( l => (EvletroSkiaMobileCommunityLayer) l );

            if ( ( odvs == null && velocs == null && reports == null ) || ( odvs.Count == 0 && velocs.Count == 0 && reports.Count == 0 ) ) {
                return;
            }

            // Removes duplicate stops before counting, so one ODV drawn twice still counts as a
            // single hit.
            odvs = FilterOdvs( odvs );

            // Exactly one item of one kind opens its detail panel directly and moves the map to
            // it. Only the ODV case goes through the user engagement policy.
            if ( odvs.Count == 1 && ( velocs == null || velocs.Count == 0 ) && ( reports == null || reports.Count == 0 ) ) {
                UserEngagementPolicy.CreateInstance().HandleOdvSelectedFromMap( odvs[0].Odv );
                SetBottomView( odvs[0].Odv, odvs[0] );
                MapView.MoveTo( odvs[0].Center.X, odvs[0].Center.Y );
            }
            else if ( velocs.Count == 1 && ( odvs == null || odvs.Count == 0 ) && ( reports == null || reports.Count == 0 ) ) {
                SetBottomView( velocs[0].Veloc, velocs[0] );
                MapView.MoveTo( velocs[0].Center.X, velocs[0].Center.Y );
            }
            else if ( reports.Count == 1 && ( odvs == null || odvs.Count == 0 ) && ( velocs == null || velocs.Count == 0 ) ) {
                SetBottomView( reports[0].Report, reports[0] );
                MapView.MoveTo( reports[0].Center.X, reports[0].Center.Y );
            }
            else {
                // Several hits, or a mix of kinds, open a chooser list. Picking an entry opens the
                // same detail panel as a direct tap and moves the map to it.
                var mapItemView = new MapItemSelectView( odvs, velocs, reports, GetClearBottomViewCommand() );
                
                mapItemView.OnOdvSelected += ( s, odvLayer ) => {
                    SetBottomView( odvLayer.Odv, odvLayer );
                    MapView.MoveTo( odvLayer.Center.X, odvLayer.Center.Y );
                };

                mapItemView.OnVelocSelected += ( s, velocLayer ) => {
                    SetBottomView( velocLayer.Veloc, velocLayer );
                    MapView.MoveTo( velocLayer.Center.X, velocLayer.Center.Y );
                };

                mapItemView.OnMcSelected += ( s, mcLayer ) => {
                    SetBottomView( mcLayer.Report, mcLayer );
                    MapView.MoveTo( mcLayer.Center.X, mcLayer.Center.Y );
                };
                
                var closeViewParameters = new CloseViewParameters() {
                    Title = I18n.Get( "BottomView_OdvSelect" ),
                    CloseCommand = GetClearBottomViewCommand(),
                    ContentView = mapItemView
                };

                EvletroCloseView closeView = new EvletroCloseView( closeViewParameters );
                
                // Only a header is given, so the chooser replaces any open panel.
                _anchorPage.SetBottomView( new BottomViewParameters { Header = closeView } );
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue( Keys.MapBottomViewIsOpen, true );
            }
        }

        protected virtual void MapView_OnLongPressEvent( object sender, LongPressEventArgs e ) {
            // Uses the press location, the map name and this handler as listener. The result
            // arrives in OnResponseReceived and shows the nearest match as a snapped point.
            _stopFinderRequest = new StopFinderRequest( e.Location.X, e.Location.Y, e.MapName, true, this );
            _stopFinderRequest.Start();
        }

        protected virtual void UpdateVeloc() {
            // Vehicles are handled only if the config forces them or the user has saved a "veloc"
            // setting. Otherwise existing vehicle layers are left untouched, because StopVeloc is
            // not called.
            if ( !AppConfig.Instance.Map_AlwaysShowVeloc && !ProfileManager.Instance.HasAppSetting( "veloc" ) ) {
                return;
            }

            // Shows vehicles when the filter is on and the zoom is close enough. Otherwise
            // StopVeloc aborts loading and removes every vehicle layer.
            if ( IsVelocMapFilterActive() && IsCurrentZoomlevelSuitableForVeloc() ) {
                InitVeloc();

                _velocManager.UpdateState( MapView.Viewport, MapView.Zoomlevel );
            }
            else {
                StopVeloc();
            }
        }

        private bool IsCurrentZoomlevelSuitableForVeloc() {
            // The check includes the minimum. For example, with a minimum of 14, zoom 14 shows
            // vehicles and zoom 13 does not.
            if ( MapView.Zoomlevel >= AppConfig.Instance.Map_ShowVeloc_MinZoomlevel ) {
                return true;
            }

            return false;
        }

        protected virtual void InitVeloc() {
            // Created lazily and once. Later calls keep the existing manager, so the layer-changed
            // handler is attached only once.
            if ( _velocManager == null ) {
                _velocManager = new DefaultVelocManager();
                _velocManager.VelocLayerChanged += VelocManager_OnVelocLayerChanged;
            }
        }

        protected void StopVeloc() {
            // The manager may not exist yet if vehicles were never shown.
            _velocManager?.Abort();
            RemoveAllVelocImageLayers();
        }

        private bool IsVelocMapFilterActive() {
            // Takes precedence over Map_AlwaysShowVeloc. The filter counts as active if the saved
            // value equals the checked marker or the config forces vehicles.
            if ( Keys.MapFilter_CheckedValue.Equals( ProfileManager.Instance.GetAppSetting( "veloc" ) ) ) {
                return true;
            }

            if ( AppConfig.Instance.Map_AlwaysShowVeloc ) {
                return true;
            }

            return false;
        }

        private void RemoveAllVelocImageLayers() {
            if ( _velocImageLayers != null ) {
                foreach ( KeyValuePair<string, VelocSkiaImageLayer> oldVelocLayerPair in _velocImageLayers ) {
                    MapView.RemoveLayer( oldVelocLayerPair.Value );
                }

                // Set to null, not cleared. VelocManager_OnVelocLayerChanged then creates a fresh
                // dictionary on the next update.
                _velocImageLayers = null;
            }
        }

        /// <summary>
        /// Updates the map with as few changes as possible. Keys no longer reported are removed,
        /// existing keys keep their layer and only move to the new center, and new keys get the new
        /// layer. For example, old {a, b} and new {b, c}: a is removed, b is moved, c is added.
        /// </summary>
        protected virtual void VelocManager_OnVelocLayerChanged( object sender, Dictionary<string, VelocSkiaImageLayer> newVelocImageLayers ) {
            // A null or empty update removes every vehicle layer. An empty dictionary is used so
            // the loops below run without null checks.
            if ( newVelocImageLayers == null || newVelocImageLayers.Count == 0 ) {
                RemoveAllVelocImageLayers();
                newVelocImageLayers = new Dictionary<string, VelocSkiaImageLayer>();
            }

            if ( _velocImageLayers == null ) {
                _velocImageLayers = new Dictionary<string, VelocSkiaImageLayer>();
            }

            // Remove old layers not in new Veloc List
            foreach ( KeyValuePair<string, VelocSkiaImageLayer> oldVelocLayerPair in _velocImageLayers.ToList() ) {
                if ( !newVelocImageLayers.Keys.Contains( oldVelocLayerPair.Key ) ) {
                    _velocImageLayers.Remove( oldVelocLayerPair.Key );
                    MapView.RemoveLayer( oldVelocLayerPair.Value );
                }
                else {
                    // The old layer object stays on the map, and only its position is taken from
                    // the new one.
                    oldVelocLayerPair.Value.Center = newVelocImageLayers[ oldVelocLayerPair.Key ].Center;
                }
            }

            // Add new Veloc layers
            foreach ( KeyValuePair<string, VelocSkiaImageLayer> newVelocLayerPair in newVelocImageLayers ) {
                if ( !_velocImageLayers.Keys.Contains( newVelocLayerPair.Key ) ) {
                    _velocImageLayers.AddOrReplace( newVelocLayerPair.Key, newVelocLayerPair.Value );
                    MapView.AddLayer( newVelocLayerPair.Value );
                }
            }
        }

        /// <summary>
        /// Its close action is the shared clear command, so closing also removes operating areas
        /// and restores highlights.
        /// </summary>
        private View GetVelocDetailView( Veloc veloc, IEvletroSkiaMapLayer layer ) {
            Command command = GetClearBottomViewCommand();
            return new VelocMapDetailView( veloc, command, layer );
        }

        #region MapButtonView
        private View GetMapButtonView() {
            List<KeyValuePair<string, Action>> buttons = GetButtonList();
            // No buttons means no view, so the constructor leaves the center slot unchanged.
            if ( buttons == null || buttons.Count == 0 ) {
                return null;
            }

            return MapButtonView.CreateInstance( buttons );
        }

        protected virtual List<KeyValuePair<string, Action>> GetButtonList() {
            List<KeyValuePair<string, Action>> buttons = new List<KeyValuePair<string, Action>>();
            // Prefers the icon "map_current_position" and falls back to "current_position" when it
            // is missing.
            buttons.Add( new KeyValuePair<string, Action>( ImageHelper.IconExists( "map_current_position" )
                                                               ? "map_current_position"
                                                               : "current_position", CurrentPositionButtonClicked ) );

            // The rotation toggle is added only when the rotation feature is enabled.
            if ( RotateFeatureEnabled ) {
                buttons.Add( new KeyValuePair<string, Action>( "map_more", ToggleRotation ) );
            }

            // The options button appears only if there is something to configure. See
            // IsMoreOptionButtonAvailable.
            if ( IsMoreOptionButtonAvailable() ) {
                buttons.Add( new KeyValuePair<string, Action>( "map_more", DisplayMapOptionsView ) );
            }

            return buttons;
        }

        private void CurrentPositionButtonClicked() {
            // If current position following is active and user taps btn again
            // then disable following and don't activate it again.
            if ( _currentLocationFollower.Enabled ) {
                _currentLocationFollower.Stop();
                return;
            }

            // Without a location manager the button does nothing. This check comes after the stop
            // path, so an active follower can still be turned off.
            if ( _locationManager == null ) {
                return;
            }

            // Only three results are handled. Ok centers and starts following, and the two
            // disabled states show an alert. Any other status is ignored.
            LocationErrorType checkLocationServiceStatus = _locationManager.CheckLocationServiceStatus();

            if ( checkLocationServiceStatus == LocationErrorType.Ok ) {
                CenterToCurrentPosition( true, 400 );
                _currentLocationFollower.Start();
            }
            else if ( checkLocationServiceStatus == LocationErrorType.LocationDisabledInSystem || checkLocationServiceStatus == LocationErrorType.LocationDisabledInApp ) {
                HandleGPSDisabled( checkLocationServiceStatus, forceShowError: true );
            }
        }

        /// <summary>
        /// Shows the location-disabled alert once per stored global flag. forceShowError bypasses
        /// that, so a button tap always shows it.
        /// </summary>
        private void HandleGPSDisabled( LocationErrorType locationErrorType, bool forceShowError = false ) {
            if ( GlobalDataManager.Instance.HasGlobalValue( Keys.LocationManager_DisabledError_Shown ) && !forceShowError ) {
                return;
            }

            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue( Keys.LocationManager_DisabledError_Shown, "1" );

            // On Android the alert offers to open settings. It opens the app permission screen
            // when the app itself lacks permission, and the system location settings otherwise.
            // Other platforms only show an OK alert with the disabled message.
            if ( Device.RuntimePlatform == Device.Android ) {
                MainThreadHelper.InvokeOnMainThread( async () => {
                    if ( await Application.Current.MainPage.DisplayAlert( I18n.Get( "Information" ),
                                                                          I18n.Get( locationErrorType == LocationErrorType.LocationDisabledInApp ?
                                                                                        "Error_CurrentPosition_AppPermission" : "Error_CurrentPosition_Disabled" ),
                                                                          I18n.Get( "SwitchToGPSSettings" ), I18n.Get( "SwitchToGPSSettingsConfirm" ) ) ) {
                        if ( locationErrorType == LocationErrorType.LocationDisabledInApp ) {
                            DependencyService.Get<IPermissionManager>().OpenPermissionSettings();
                        }
                        else {
                            DependencyService.Get<IOpenGPSSettings>().OpenGPSSettings();
                        }
                    }
                } );
            }
            else {
                MainThreadHelper.InvokeOnMainThread( () => {
                    Application.Current.MainPage.DisplayAlert( I18n.Get( "Information" ), I18n.Get( "Error_CurrentPosition_Disabled" ), I18n.Get( "Ok" ) );
                } );
            }
        }

        private bool IsMoreOptionButtonAvailable() {
            // Options exist if there are map filters, or more than one map type to choose from.
            if ( AppConfig.Instance.Map_FilterList != null && AppConfig.Instance.Map_FilterList.Count > 0 ) {
                return true;
            }

            if ( DefaultMapConfigs != null && DefaultMapConfigs.Count > 1 ) {
                return true;
            }

            return false;
        }

        private void DisplayMapOptionsView() {
            // The close command also receives whether the additional buttons view exists, so
            // closing the panel can make it visible again.
            MapOptionsView view = MapOptionsView.CreateInstance( GetClearBottomViewCommand() );

            // Unregister to avoid double registration.
            view.MapFilterStateChanged -= OnMapFilterStateChanged;
            view.MapFilterStateChanged += OnMapFilterStateChanged;

            // Map type changes go to OnMapLayerSelected.
            view.MapLayerSelected += OnMapLayerSelected;
            
            bool addButtonsAreVisible = ( MapView.GetAdditionalElementsView() != null );
            var closeViewParameters = new CloseViewParameters() {
                Title = I18n.Get( "MapOptions_Title" ),
                CloseCommand = GetClearBottomViewCommand(addButtonsAreVisible),
                ContentView = view
            };

            EvletroCloseView closeView = new EvletroCloseView( closeViewParameters );

            // Clears existing highlights while the options panel covers the map. The clear command
            // turns them back on.
            _highlightedLayers.ForEach( obj => obj.Highlighted = false );

            // The options content can change height when filters expand. Forcing a recalculation
            // keeps the bottom sheet fitted.
            view.SizeChanged += ( s, e ) => { _anchorPage.ForceBottomViewHeightRecalculation(); };

            // The map view height caps the panel height.
            var onScreenHeight = MapView.GetView().Height;
            
            if ( MapView.GetAdditionalElementsView() != null ) {
                // The additional elements view is passed to the bottom sheet only when it exists.
                _anchorPage.SetBottomView( new BottomViewParameters { Header = closeView, MaxHeight = onScreenHeight, AdditionalButtonsView = MapView.GetAdditionalElementsView() } );
            } else {
                _anchorPage.SetBottomView( new BottomViewParameters { Header = closeView, MaxHeight = onScreenHeight } );
            }

            // Marks a panel as open so back presses and pauses close it.
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue( Keys.MapBottomViewIsOpen, true );
        }

        protected void OnMapLayerSelected( object sender, string key ) {
            List<EvletroMapConfig> mapConfigs = DefaultMapConfigs;
            // With one map type or none there is nothing to switch.
            if ( mapConfigs == null || mapConfigs.Count <= 1 ) {
                return;
            }

            foreach ( EvletroMapConfig mapConfig in mapConfigs ) {
                // Changes config only when the key names a known config that is not already
                // active. Selecting the current type does nothing.
                if ( key.Equals( mapConfig.Key ) && !key.Equals( CurrentMapConfig.Key ) ) {
                    ChangeMapConfig( mapConfig );
                    return;
                }
            }
        }

        private void OnMapFilterStateChanged( object sender, string key ) {
            // The vehicle toggle is handled separately: UpdateVeloc rereads the saved setting, and
            // no POI reload follows.
            if ( key.Equals( "veloc" ) ) {
                UpdateVeloc();
                return;
            }

            foreach ( MapFilterGroup filterGroup in AppConfig.Instance.Map_FilterList ) {
                foreach ( IMapFilter mapFilter in filterGroup.MapFilters ) {
                    // Compares exact types, so subclasses of PoiMapFilter never match here. A
                    // matching filter with no saved value returns at once and skips the reload at
                    // the end.
                    if ( mapFilter.Key.Equals( key ) && mapFilter.GetType() == typeof(PoiMapFilter) ) {
                        if ( !ProfileManager.Instance.HasAppSetting( mapFilter.Key ) ) {
                            return;
                        }

                        bool isChecked = false;
                        // A checked filter is applied only at or above the POI minimum zoom. If
                        // the map is zoomed out further, the draw class is unset even though the
                        // box is checked.
                        if ( ProfileManager.Instance.GetAppSetting( mapFilter.Key ).Equals( Keys.MapFilter_CheckedValue ) &&
                             MapView.Zoomlevel >= AppConfig.Instance.Map_Surroundings_POI_MinZoomlevel ) {
                            isChecked = true;
                        }

                        UpdatePoiFilter( ( (PoiMapFilter) mapFilter ).DrawClass, isChecked );
                    }
                }
            }

            MapView.ForceLoadSurroundingPoints();
        }

        /// <summary>
        /// Sets or unsets the draw class on every configured map type. The filter state therefore
        /// survives a switch of map type. forceUpdate makes the map load points again with the new
        /// classes.
        /// </summary>
        private void UpdatePoiFilter( int drawingClass, bool active, bool forceUpdate = true ) {
            if ( active ) {
                DefaultMapConfigs.ForEach( obj => obj.SurroundingPointsLoader.DrawClasses.Points.SetDrawClass( drawingClass ) );
            }
            else {
                DefaultMapConfigs.ForEach( obj => obj.SurroundingPointsLoader.DrawClasses.Points.UnsetDrawClass( drawingClass ) );
            }

            if ( forceUpdate ) {
                MapView.ForceLoadSurroundingPoints();
            }
        }

        /// <summary>
        /// Runs in the constructor. Draw classes for saved checked POI filters are set without a
        /// reload, and unchecked filters are left as configured. Unlike OnMapFilterStateChanged, it
        /// applies no zoom check and accepts subclasses.
        /// </summary>
        private void InitPoiFilters() {
            foreach ( MapFilterGroup filterGroup in AppConfig.Instance.Map_FilterList ) {
                foreach ( IMapFilter mapFilter in filterGroup.MapFilters ) {
                    if ( mapFilter is PoiMapFilter ) {
                        string key = ( (PoiMapFilter) mapFilter ).Key;
                        if ( ProfileManager.Instance.HasAppSetting( key ) && ProfileManager.Instance.GetAppSetting( key ).Equals( Keys.MapFilter_CheckedValue ) ) {
                            UpdatePoiFilter( ( (PoiMapFilter) mapFilter ).DrawClass, true, false );
                        }
                    }
                }
            }
        }

        public void AddQRScanButton() {
            var qrCodeScanButton = SharingQRCodeScanButton.CreateInstance();
            // Puts the scan button in its own slot, separate from the center buttons.
            MapView.UpdateAdditionalElementsView( qrCodeScanButton, MapAdditionalElementsView.AdditionalElementType.QRScanButton );
        }

        #endregion

        #region MobileCommunity

        private void AddMobileCommunityLayers() {
            // Removes existing markers before rebuilding, so a refresh replaces the markers
            // instead of adding duplicates.
            if ( _reportLayers != null ) {
                foreach ( EvletroSkiaImageLayer report in _reportLayers ) {
                    MapView.RemoveLayer( report );
                }

                _reportLayers.Clear();
            }

            List<Report> reports = AddInfoManager.Instance.GetAllMobileCommunityReports();

            // Skip taxi stands reported by the backend.
            reports = reports.Where( x => x.Type != ReportType.TaxiStand ).ToList();

            // If no reports remain after filtering, the old markers stay removed and nothing is
            // added.
            if ( reports == null || reports.Count == 0 ) {
                return;
            }

            if ( _reportLayers == null ) {
                _reportLayers = new List<EvletroSkiaMobileCommunityLayer>();
            }

            // Every marker uses the same icon name. A marker is skipped when that image cannot be
            // loaded.
            IImageHelperUtils imageHelperUtils = DependencyService.Get<IImageHelperUtils>( DependencyFetchTarget.NewInstance );
            IEvletroMapIconHelper iconHelper = EvletroMapIconHelper.DefaultImpl;

            foreach ( Report report in reports ) {
                string iconName = "mobile_community";

                SKImage image = iconHelper.ImageForFileName( iconName, imageHelperUtils );
                if ( image != null ) {
                    // A report with no stops stays at the default point, not at its own location.
                    Point point = new Point();

                    // Set layer position to first stop.
                    if ( report.Stops != null && report.Stops.Count > 0 ) {
                        point = new Point( report.Stops[0].CoordX, report.Stops[0].CoordY );
                    }

                    Common.Util.Basic.Size size = iconHelper.SizeForIcon( iconName );

                    EvletroSkiaMobileCommunityLayer layer = new EvletroSkiaMobileCommunityLayer( image, point, size, report );

                    _reportLayers.Add( layer );
                    MapView.AddLayer( layer );
                }
            }
        }

        /// <summary>
        /// Called when new reports have been loaded from server via AddInfoManager.
        /// </summary>
        private void OnReportsRefreshed( object sender, EventArgs e ) {
            // Fired by AddInfoManager after it loads reports. Rebuilding here keeps the markers in
            // step with its list.
            AddMobileCommunityLayers();
        }

        private View GetMobileCommunityDetailView( Report report, IEvletroSkiaMapLayer layer ) {
            Command command = GetClearBottomViewCommand();
            return new MobileCommunityMapDetailView( report, command, layer );
        }

        #endregion

        /// <summary>
        /// Load trip coords and display them in overview.
        /// </summary>
        public void DisplayDepartureRouteInOverview( Departure departure ) {
            // Asynchronous. The coordinates arrive in OnResponseReceived, where the departure stop
            // is highlighted by matching its Id.
            StopSeqCoordRequest request = new StopSeqCoordRequest( this, departure.Line, departure.TripCode, departure.DeparturePoint.Id, departure.PlannedDepartureTime );
            request.Start();
        }

        /// <summary>
        /// Adds the route layer and fits the view to the trip bounds, passing the origin
        /// coordinates as a second point. The caller gets the layer and is responsible for removing
        /// it.
        /// </summary>
        public virtual EvletroSkiaRouteLayer DisplayTripInOverview( Trip trip ) {
            EvletroSkiaRouteLayer layer = new EvletroSkiaRouteLayer( trip );
            MapView.AddLayer( layer );

            CenterOnBoundingBox( 
                                trip.GetBoundingBox(), 
                                new Common.Util.Basic.Point()
                                { 
                                    X = trip.Origin.CoordX, 
                                    Y = trip.Origin.CoordY 
                                } );

            return layer;
        }

        /// <summary>
        /// The options are independent, and an ODV can be centered, zoomed, highlighted and opened
        /// together. The highlight goes into the one-time list, so closing a panel through the
        /// clear command turns it off again.
        /// </summary>
        public IEvletroSkiaMapLayer DisplayOdv( Odv odv, bool center = false, bool useZoomlevelInterchange = false, bool isHighlighted = false, bool showBottomView = false ) {
            EvletroSkiaOdvLayer odvLayer = EvletroSkiaOdvLayer.FromOdv( odv );
            MapView.AddLayer( odvLayer );

            if ( center ) {
                MapView.Center = odvLayer.Center;
            }

            if ( useZoomlevelInterchange ) {
                MapView.Zoomlevel = CurrentInterchangeZoomlevel();
            }

            if ( isHighlighted ) {
                odvLayer.Highlighted = isHighlighted;
                _oneTimeHighlightedLayers.Add( odvLayer );
            }

            if ( showBottomView ) {
                SetBottomView( odv );
            }

            return odvLayer;
        }

        public List<IEvletroSkiaMapLayer> DisplayOdvs( List<Odv> odvs, bool center = false, bool scaleToFit = false, bool useZoomlevelInterchange = false ) {
            // Layers are added with the default options, and centering and zoom are then worked
            // out for the whole set.
            List<IEvletroSkiaMapLayer> layers = odvs.Select( odv => DisplayOdv( odv ) ).ToList();

            // The bounding box always comes from the ODV coordinates. Centering puts its middle at
            // the view center.
            Rectangle boundingBox = Point.GetBoundingBox(odvs.Select(odv => new Point(odv.CoordX, odv.CoordY)));
            if ( center ) {
                MapView.Center = boundingBox.Mid;
            }

            if ( scaleToFit ) {
                // Picks a zoom level at which the box fits the rendered size. limitTriggered is
                // not used.
                int zoomlevel = MapView.MapSettings.FittingZoomlevelForSize( boundingBox.Size, MapView.RenderSize, MapView.PointPixelRatio, out bool limitTriggered );
                MapView.Zoomlevel = zoomlevel;
            }

            // Applied last, so it overrides the fitted zoom when both flags are set.
            if ( useZoomlevelInterchange ) {
                MapView.Zoomlevel = CurrentInterchangeZoomlevel();
            }

            return layers;
        }

        public IEvletroSkiaMapLayer DisplayLineInOverview( Line line, List<Odv> stops, Odv highlightedStop = null ) {
            // Lines whose mode has no configured color use a fixed fallback color.
            if ( !AppConfig.Instance.MotColors.TryGetValue( line.MotTypeOrCode, out EvletroColor color ) ) {
                color = new EvletroColor( 0xff000000 );
            }

            // A missing stop sequence gives an empty route list, so only the stops are drawn. The
            // callback runs per stop layer and highlights only the stop equal to highlightedStop.
            EvletroSkiaRouteLayer layer = new EvletroSkiaRouteLayer( line.LineStopSequence?.Routes != null ? line.LineStopSequence.Routes : new List<Route>(),
                                                                 LineStopSequenceDisplaysLineIcon ? line : null, 
                                                                stops, 
                                                                color, odvLayer => {
                                                                    if ( highlightedStop != null && odvLayer.Odv.Equals( highlightedStop ) ) {
                                                                        odvLayer.Highlighted = true;
                                                                        _highlightedLayers.Add( odvLayer );
                                                                    }
                                                                } );
            MapView.AddLayer( layer );

            // The view is fitted only when route geometry exists. Otherwise the map stays where it
            // is.
            if ( line?.LineStopSequence?.Routes != null ) {
                CenterOnBoundingBox( Route.GetBoundingBox( line.LineStopSequence.Routes ) ); 
            }

            return layer;
        }

        #region OpAreas
        private void DisplayOpAreas( Odv odv ) {
            // Remove previous OpArea layers.
            RemoveAllOpAreaLayers();

            // Add new OpArea layers.
            EvletroSkiaPolygonLayer layer = null;

            if ( odv.CoordInfoDetail == null ) {
                return;
            }

            // Only areas whose type equals the ODV's mode sharing type are drawn. The provider
            // comes from the provider ID in the ODV detail.
            ModeSharer modeSharer = ModeSharingManager.Instance.GetProvider( odv.CoordInfoDetail.ProviderID );

            bool opAreaFound = false;

            foreach ( OperatingArea operatingArea in modeSharer.OperatingAreas ) {
                if ( operatingArea.Type.Equals( odv.CoordInfoDetail.Type ) ) {
                    foreach ( EvletroGisGeometry evletroGisGeometry in operatingArea.OperatingArea_Geometry ) {
                        // Reset for each geometry. Types other than Polygon and MultiPolygon then
                        // add nothing, instead of adding the previous layer again.
                        layer = null;

                        if ( evletroGisGeometry.Type == EvletroGisGeometry.GeometryType.Polygon ) {
                            layer = new EvletroSkiaPolygonLayer( ( (Common.Maps.GIS.Polygon) evletroGisGeometry).Points );
                        }
                        else if ( evletroGisGeometry.Type == EvletroGisGeometry.GeometryType.MultiPolygon ) {
                            layer = new EvletroSkiaPolygonLayer( ( (MultiPolygon) evletroGisGeometry).Polygons );
                        }

                        if ( layer != null ) {
                            // Fixed fill and stroke colors for every operating-area polygon.
                            layer.FillColor = new EvletroColor( 0x663388ff );
                            layer.StrokeColor = new EvletroColor( 0xff3388ff );

                            MapView.AddLayer( layer );

                            _vehicleOpAreaPolygonLayers.Add( layer );
                            opAreaFound = true;

                        }
                    }
                }
            }
            
            // False when nothing matched. A later toggle then tries to display again instead of
            // removing.
            _isOpAreaVisible = opAreaFound;
        }


        #endregion

        public override void OnMapViewResume( bool register = true ) {
            // Base resume runs first, so the map is registered before points load and vehicles
            // update.
            base.OnMapViewResume( register );
            ModeSharingManager.Instance.RefreshProviderIfNeeded();

            if ( AppConfig.Instance.Map_AutoRefreshTimerInSeconds > 0 ) {
                // The config value is in seconds and the Timer takes milliseconds. For example, 30
                // gives 30000. A new timer is created on every resume.
                _refreshTimer = new Timer( AppConfig.Instance.Map_AutoRefreshTimerInSeconds * 1000 );
                _refreshTimer.Start();

                _refreshTimer.Elapsed += ( object sender, ElapsedEventArgs e ) => {
                                             // Elapsed is raised on a thread-pool thread, so the
                                             // map reload is posted to the main thread.
                                             Device.BeginInvokeOnMainThread( () => {
                                                                                 MapView.ForceLoadSurroundingPoints();
                                                                             } );
                                         };
            }
            
            MapView.ForceLoadSurroundingPoints();

            UpdateVeloc();

            // Another screen can set this flag to have the options panel open when the map comes
            // back. The flag is removed so it opens only once.
            if ( GlobalDataManager.Instance.HasGlobalValue( Keys.DisplayMapOptionsView ) ) {
                DisplayMapOptionsView();
                GlobalDataManager.Instance.RemoveGlobalValue( Keys.DisplayMapOptionsView );
            }
        }

        public override void OnMapViewPause( bool unregister = true, bool keepBottomView = false ) {
            // The base pause always receives false for keepBottomView. The parameter only affects
            // the clearing below.
            base.OnMapViewPause( unregister, false );

            if ( AppConfig.Instance.Map_AutoRefreshTimerInSeconds > 0 ) {
                // Stops the timer only while auto-refresh is configured, because _refreshTimer is
                // created only in that case.
                _refreshTimer.Stop();
            }

            // Aborts vehicle loading and removes vehicle layers while the map is not visible.
            // UpdateVeloc brings them back on resume.
            StopVeloc();

            if ( GlobalDataManager.Instance.HasGlobalValue( Keys.MapBottomViewIsOpen ) && !keepBottomView ) {
                ClearBottomView();
            }
        }
        
        public void OnAborted( HttpRequest request ) {
            // Tells any listening page to hide its progress indicator when a request is aborted.
            MessagingCenter.Send<object>( this, "HideProgressView" );
        }

        public void OnContentUpdate( HttpRequest request, object newParsedObject ) {
        }

        public virtual void OnResponseReceived( HttpRequest request ) {
            // Reference comparison: only the latest long-press request is handled, and older stop
            // finder responses fall through.
            if ( request == _stopFinderRequest ) {
                StopFinderRequest stopFinderRequest = request as StopFinderRequest;
                if ( stopFinderRequest.PossibleMatches != null && stopFinderRequest.PossibleMatches.Count > 0 ) {
                    // Uses only the first match and gives it the map's current level.
                    Odv odv = stopFinderRequest.PossibleMatches[0];
                    odv.Level = MapView.Level;

                    SetBottomView( odv );

                    // Only one snapped point is shown. The previous one is removed before the new
                    // one is added.
                    if ( _snappedPointLayer != null ) {
                        MapView.RemoveLayer( _snappedPointLayer );
                    }

                    IImageHelperUtils imageHelperUtils = DependencyService.Get<IImageHelperUtils>( DependencyFetchTarget.NewInstance );
                    string iconForOdvName = EvletroMapIconHelper.DefaultImpl.IconNameForOdv( odv, imageHelperUtils );
                    SKImage image = EvletroMapIconHelper.DefaultImpl.ImageForFileName( iconForOdvName, imageHelperUtils );

                    // Fallback to the icon of the odv type.
                    if ( image == null ) {
                        // If no image exists for the specific icon name, the ODV type name is
                        // tried as a file name. The size still comes from the specific icon name.
                        image = EvletroMapIconHelper.DefaultImpl.ImageForFileName( odv.Type, imageHelperUtils );
                    }

                    _snappedPointLayer = new EvletroSkiaOdvLayer( odv, image, EvletroMapIconHelper.DefaultImpl.SizeForIcon( iconForOdvName ), false );
                    MapView.AddLayer( _snappedPointLayer );
                }
            }
            else if ( request is StopSeqCoordRequest ) {
                // Draws the line route from the response, with its stops. Only the stop whose Id
                // equals the requested StopId is highlighted. Unlike DisplayTripInOverview, the
                // view is not recentered here.
                StopSeqCoordRequest stopseqRequest = request as StopSeqCoordRequest;
                LineStopSequence lineStopSequence = stopseqRequest.ResultLine.LineStopSequence;
                // Uses the same fixed fallback color as DisplayLineInOverview when the mode has no
                // color.
                if ( !AppConfig.Instance.MotColors.TryGetValue( stopseqRequest.Line.MotTypeOrCode, out EvletroColor color ) ) {
                    color = new EvletroColor( 0xff000000 );
                }

                EvletroSkiaRouteLayer layer = new EvletroSkiaRouteLayer( lineStopSequence.Routes, LineStopSequenceDisplaysLineIcon ? stopseqRequest.Line : null, lineStopSequence.Stops, color, odvLayer => {
                                                                                                                                                                                                                        if ( odvLayer.Odv.Id.Equals( stopseqRequest.StopId ) ) {
                                                                                                                                                                                                                            odvLayer.Highlighted = true;
                                                                                                                                                                                                                            _highlightedLayers.Add( odvLayer );

                                                                                                                                                                                                                        }
                                                                                                                                                                                                                    } );
                MapView.AddLayer( layer );
            }
        }

        /// <summary>
        /// The content stays null, so the vehicle detail header fills the sheet in full anchor
        /// mode.
        /// </summary>
        private void SetBottomView( Veloc veloc, IEvletroSkiaMapLayer layer = null ) {
            if ( veloc == null ) {
                return;
            }

            var header = GetVelocDetailView( veloc, layer );
            View content = null;

            if ( _anchorPage != null ) {
                // Clears highlights while the detail is open. The clear command sets them again.
                _highlightedLayers.ForEach( obj => obj.Highlighted = false );

                _anchorPage.SetBottomView( new BottomViewParameters {
                                                                        Header = header, Content = content, AnchorMode = AnchorMode.Full
                                                                    } );
            }

            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue( Keys.MapBottomViewIsOpen, true );

        }

        /// <summary>
        /// Like the vehicle overload, but existing highlights are left as they are.
        /// </summary>
        private void SetBottomView( Report report, IEvletroSkiaMapLayer layer = null ) {
            if ( report == null ) {
                return;
            }

            var header = GetMobileCommunityDetailView( report, layer );
            View content = null;

            if ( _anchorPage != null ) {
                // Without an anchor page nothing is shown, yet the open flag is still set below.
                _anchorPage.SetBottomView( new BottomViewParameters {
                                                                        Header = header, Content = content, AnchorMode = AnchorMode.Full
                                                                    } );
            }

            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue( Keys.MapBottomViewIsOpen, true );
        }

        /// <summary>
        /// Shows a line header bound to a new view model. It needs _anchorPage, because unlike the
        /// other overloads it does not check for null.
        /// </summary>
        public void SetBottomView( Line line ) {
            LineViewModel lineVM = new LineViewModel( line );
            View header = LineView.CreateInstance();
            header.BindingContext = lineVM;

            _anchorPage.SetBottomView( new BottomViewParameters { Header = header } );
            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue( Keys.MapBottomViewIsOpen, true );
        }

        /// <summary>
        /// ✨ Magic happens here ✨
        /// We set the bottom view and is getting populated with relevant content depending on type.
        /// </summary>
        public virtual void SetBottomView( Odv odv, IEvletroSkiaMapLayer layer = null ) {
            // A null ODV does nothing, so callers can pass search results unchecked.
            if ( odv == null ) {
                return;
            }

            // Get the header view (title, icon, details button)
            var header = GetOdvDetailView( odv, layer);
            View content = null;
            
            // PoI
            if ( odv.IsPoi() ) {
                var poiView = BottomPoiContentView.CreateInstance( odv );
                // A POI view without content is dropped, so an empty section is never shown.
                if ( poiView.HasContent ) {
                    content = poiView;
                }
            }
            // Stop
            else if ( odv.IsStop() ) {
                content = new BottomDepartureContentView( odv );
            }
            // ParkObj
            else if ( odv.IsParkObj() ) {
                content = BottomParkObjContentView.CreateInstance( odv );
            }
            // ModeSharer
            else if ( odv.IsModeSharer() ) {
                content = BottomModeSharerContentView.CreateInstance( odv );
            }

            if ( _anchorPage != null ) {
                _highlightedLayers.ForEach( obj => obj.Highlighted = false );

                // Unlike the full-height panels, the sheet opens at the position the overridable
                // GetAnchorPointPosition gives. That position is not remembered for the next time.
                _anchorPage.SetBottomView( new BottomViewParameters {
                        Header = header, Content = content, AnchorMode = AnchorMode.None, Position = GetAnchorPointPosition(), 
                        SaveLastPosition = false
                    } );
            }

            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue( Keys.MapBottomViewIsOpen, true );
        }

        protected virtual AnchorPointPosition GetAnchorPointPosition() {
            // Subclasses can override this to open stop panels at another anchor.
            return AnchorPointPosition.OnScreenCenter;
        }

        /// <summary>
        /// Closes the sheet without running the clear command. Operating areas and highlights stay
        /// as they are, and BottomViewClosed is not raised.
        /// </summary>
        public void HideBottomView() {
            if ( _anchorPage != null ) {
                _anchorPage.SetBottomView( null );
            }

            if ( GlobalDataManager.Instance.HasGlobalValue( Keys.MapBottomViewIsOpen ) ) {
                GlobalDataManager.Instance.RemoveGlobalValue( Keys.MapBottomViewIsOpen );
            }
        }

        private void RemoveAllOpAreaLayers() {
            // Every polygon added by DisplayOpAreas is removed from the map before the list is
            // cleared.
            foreach ( EvletroSkiaPolygonLayer skiaPolygonLayer in _vehicleOpAreaPolygonLayers ) {
                MapView.RemoveLayer( skiaPolygonLayer );
            }

            _vehicleOpAreaPolygonLayers.Clear();
            _isOpAreaVisible = false;
        }

        /// <summary>
        /// Toggles the areas: the first event shows them for this ODV and the next removes them.
        /// InvokeOpAreaChanged reports the change either way.
        /// </summary>
        protected void OnOdvDetailView_OpAreaDisplayChanged( object sender, Odv odv ) {
            if ( !_isOpAreaVisible ) {
                DisplayOpAreas( odv );
            }
            else {
                RemoveAllOpAreaLayers();
            }

            InvokeOpAreaChanged( this, EventArgs.Empty );
        }

        /// <summary>
        /// Removes duplicate layers by ODV Id. It goes backwards, so the last occurrence of an Id
        /// wins and the result is in reverse order. For example, [A1, B, A2] gives [A2, B].
        /// </summary>
        protected virtual List<EvletroSkiaOdvLayer> FilterOdvs( List<EvletroSkiaOdvLayer> odvLayers ) {
            List<EvletroSkiaOdvLayer> filteredOdvLayers = new List<EvletroSkiaOdvLayer>();

            // Null input returns null, not an empty list.
            if ( odvLayers == null ) {
                return null;
            }

            for ( int i = odvLayers.Count - 1; i >= 0; i-- ) {
                List<EvletroSkiaOdvLayer> matchList = filteredOdvLayers.Where( entry => entry.Odv.Id.Equals( odvLayers[i].Odv.Id ) ).ToList();
                if ( matchList == null || matchList.Count == 0 ) {
                    filteredOdvLayers.Add( odvLayers[i] );
                }
            }

            return filteredOdvLayers;
        }

        public View GetOdvDetailView( Odv odv, IEvletroSkiaMapLayer layer = null ) {
            Command command = GetClearBottomViewCommand();
            OdvMapDetailView odvMapDetailView = OdvMapDetailView.CreateInstance( odv, command, layer );
            // Each new detail view gets its own subscription, which toggles the operating areas
            // for its ODV.
            odvMapDetailView.OpAreaDisplayChanged += OnOdvDetailView_OpAreaDisplayChanged;
            return odvMapDetailView;
        }

        public void ClearBottomView() {
            // Runs the shared close logic right away, then shows the additional buttons again and
            // clears the open flag.
            GetClearBottomViewCommand().Execute( null );

            if ( MapView.GetAdditionalElementsView() != null ) {
                MapView.GetAdditionalElementsView().IsVisible = true;
            }
            
            if ( GlobalDataManager.Instance.HasGlobalValue( Keys.MapBottomViewIsOpen ) ) {
                GlobalDataManager.Instance.RemoveGlobalValue( Keys.MapBottomViewIsOpen );
            }
        }

        /// <summary>
        /// Each call builds a new Command around showAddButtonsOnClose. Closing removes the areas,
        /// hides the sheet and raises BottomViewClosed.
        /// </summary>
        protected Command GetClearBottomViewCommand( bool showAddButtonsOnClose = false ) {
            return new Command( () => {
                RemoveAllOpAreaLayers();
                if ( showAddButtonsOnClose ) {
                    // Used only by the options panel, which sets the flag only when this view
                    // exists.
                    MapView.GetAdditionalElementsView().IsVisible = true;
                }
                if ( _anchorPage != null ) {
                    _anchorPage.SetBottomView( null );

                    InvokeBottomViewClosed( this, EventArgs.Empty );

                    // Turns persistent highlights back on, after the detail and options panels
                    // turned them off. One-time highlights from DisplayOdv are turned off for
                    // good.
                    _highlightedLayers.ForEach( obj => obj.Highlighted = true );
                    _oneTimeHighlightedLayers.ForEach( obj => obj.Highlighted = false );
                }
            } );
        }

        /// <summary>
        /// Keeps the map centered on the user's position once started. Each new position starts a
        /// scroll animation, and following stops when the user moves the map.
        /// </summary>
        private class CurrentLocationFollower {
            public bool Enabled { get; private set; }
            private readonly IEvletroMapView _mapView;
            private Animation _scrollAnimation;

            public CurrentLocationFollower( IEvletroMapView mapView, EvletroLocationManager locMgr ) {
                _mapView = mapView;
                // A pan or zoom by the user ends following, so the map does not move back on the
                // next fix.
                _mapView.OnUserChangedMapViewport += ( sender, e ) => {
                    if ( Enabled ) {
                        Stop();
                    }
                };

                if ( locMgr != null ) {
                    // Without a location manager no positions arrive, so Start has no visible
                    // effect.
                    locMgr.OnPositionAquired += OnPositionAcuired;
                }
            }

            public void Start() {
                Enabled = true;
            }

            public void Stop() {
                Enabled = false;
                RemoveLastAnimation();
            }

            private void OnPositionAcuired( object sender, EvletroPosition e ) {
                if ( !Enabled ) {
                    return;
                }

                // Positions cannot be converted without a coordinate system code, so they are
                // dropped until one is set.
                if ( _mapView?.MapSettings?.Crs?.Code == null ) {
                    return;
                }

                // Only one scroll runs at a time. The earlier animation is removed before the new
                // one starts.
                RemoveLastAnimation();

                Point target = new Point { X = 0, Y = 0 };
                // The target starts at 0,0 and is filled by reference with the position in the
                // map's coordinate system.
                e.TransformCoord( _mapView.MapSettings.Crs.Code, ref target.X, ref target.Y );

                _scrollAnimation = new MapScrollAnimation( _mapView.Center, target, EaseFunctions.EaseOut, 400 );
                _mapView.AnimationCoordinator.AddAnimation( _scrollAnimation );
            }

            private void RemoveLastAnimation() {
                // Nothing to remove before the first position arrives or after a stop.
                if ( _scrollAnimation == null ) {
                    return;
                }

                _mapView.AnimationCoordinator.RemoveAnimation( _scrollAnimation );
                _scrollAnimation = null;
            }
        }
    }
}
