/*
 * Runs a live public-transport navigation screen: a mode selector switches one content area
 * between spoken-style instructions, a map and a scrollable trip detail list, with a GPS status
 * strip and a trip overview around it. A NavigationPageController drives it by sending commands to
 * OnCommandTriggered, which route new trip events, vehicle updates, GPS and realtime status,
 * reroutes and location managers to the view models, map handler and dialogs. Each new trip event
 * updates every view, may be spoken through the text-to-speech queue, and at the destination
 * offers to continue or quit. Leaving the page saves or clears the navigation state in
 * GlobalDataManager, and leaving with Back stops all navigation loops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Maps.Skia;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Navigation.Policies;
using Com.Evletro.Common.Navigation.Util;
using Com.Evletro.Common.Navigation.ViewModels;
using Com.Evletro.Common.Navigation.Views;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using static Com.Evletro.Common.Util.Keys;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Views;
using static Com.Evletro.Common.Views.CustomSwipeGrid;
using Com.Evletro.Common.Views.Utils;
using Com.Evletro.Companion.Controller.Page;
using Com.Evletro.Companion.Efa.Views.Trips;
using Com.Evletro.Companion.Util;
using Evletro.Companion.Maps.Basic;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Template.Page
{
	public partial class NavigationDetailPage : EvletroAnchorPage, PageControllerListener, Common.ViewModels.ViewModelListener
	{
		/// <summary>
		/// The instruction view plus the hidden debug menu, kept so the mode selector can put it
		/// back into _contentWrapper when tab 0 is chosen.
		/// </summary>
		private View _instructionAndDebugView;
		private NavigationInstructionViewModel _instructionViewModel;
		private NavigationInstructionView _instructionView;
		/// <summary>
		/// Created with the page so the layout can place it in the bottom row before
		/// InitTripOverviewView sets its content.
		/// </summary>
		private ContentView _navigationTripOverviewContentView = new ContentView();
		private BottomViewParameters _bottomViewParameters;
		private TripDetailContentView _tripDetailContentView;
		private ScrollView _tripDetailsScrollView;
		private ContentView _contentWrapper;

	    private EvletroSkiaMapView _mapView;
		private NavigationMapHandler _mapHandler;
	    private TabSelectionView _navigationModeSelectorView;

        private NavigationTripOverview _navigationTripOverview;
		private NavigationTripOverviewViewModel _tripOverviewViewModel;

	    private NavigationMapInstructionViewModel _mapInstructionViewModel;

	    private NavigationPageController _navigationPageController;

	    private NavigationLocationManager _locationManager;

	    private NavigationGpsViewModel _gpsViewModel;

	    /// <summary>
	    /// Starts as a default position, so the first fix is measured against that default in
	    /// LocationManager_OnPositionAquired.
	    /// </summary>
	    private EvletroPosition _lastPosition = new EvletroPosition();

	    private CancellationTokenSource _cts;

	    /// <summary>
	    /// Ensures the start dialog check in OnNavigatedTo runs once per page instance, not on
	    /// every return to the page.
	    /// </summary>
	    private bool _didCheckForShowingStartDialog;

	    /// <summary>
	    /// The state handed to the constructor, also passed to HasNavigationStarted when deciding
	    /// whether to restore the UI or show the start dialog.
	    /// </summary>
	    private NavigationControllerState? _initialState = null;

	    /// <summary>
	    /// Further stops after the current destination; reaching a destination with entries left
	    /// offers to continue to the first one, which is then removed.
	    /// </summary>
	    private List<Odv> _successiveDestinations;

	    /// <summary>
	    /// Elements waiting to be scrolled to in the details view; the head is the element
	    /// currently being scrolled to, so scrolls run one at a time.
	    /// </summary>
	    private Queue<Element> _scrollQueue;

	    /// <summary>
	    /// A scroll target held back because the details tab was not visible; it is applied and
	    /// cleared when tab 2 is selected.
	    /// </summary>
	    private Element _lastScrolledElement;

	    /// <summary>
	    /// Read in OnNavigatedFrom; cleared when the final destination is reached or the user
	    /// quits, so the navigation is not saved for resuming.
	    /// </summary>
	    private bool _saveStateAndTripParameters = true;

	    private object _lockObject = new object();

	    public NavigationDetailPage(Trip trip, Odv destination, List<Odv> successiveDestinations = null,
	        NavigationControllerState? initialState = null)
	    {
		    
            // Builds the layout, which creates _mapView, _instructionViewModel and _contentWrapper
            // that Init relies on.
            InitializeComponent();

			_analyticsPageName = "NavigationDetailPage";
		    Title = I18n.Get("Title_NavigationDetailPage");

	        // Without a trip or destination the page keeps only its title and layout; the
	        // controller and handlers stay null.
	        if(trip == null || destination == null)
	            return;

		    _successiveDestinations = successiveDestinations;
            _initialState = initialState;

	        Init(trip, destination, successiveDestinations, initialState);

		    // When resuming a navigation that had already started, the last trip event in the
		    // saved state is replayed into the views and the controller.
		    if (_navigationPageController.HasNavigationStarted(_initialState))
		    {
		        UpdateUIWithNavigationControllerState(initialState.Value);
		        _navigationPageController?.UpdateNavigationControllerState(initialState.Value);
		    }
		}

	    private void Init(Trip trip, Odv destination, List<Odv> successiveDestinations,
	        NavigationControllerState? initialState)
	    {
            // The map handler is bound to the map view from CreatePageLayout and must exist before
            // the controller starts, since trip events update it.
            _mapHandler = new NavigationMapHandler(_mapView, this);
			_mapHandler.UpdateTrip(trip);

            _navigationPageController = new NavigationPageController(trip, destination, initialState)
            {
                ControllerListener = this
            };
            // Registration happens after ControllerListener is set, so commands raised during
            // registration reach this page.
            _navigationPageController.RegisterToNavigationController(trip, initialState);

		    _instructionViewModel.UpdateTrip(trip);
		    // For example, a null list or an empty list gives false; a list with one stop gives
		    // true.
		    _instructionViewModel.IsSuccessiveDestinationAvailable = (successiveDestinations?.Count ?? 0) > 0;

            InitTripDetailContentView(trip);
            InitTripOverviewView(trip);

            // Silences speech when the app goes to sleep; the subscription is removed again in
            // OnNavigatedFrom on Back.
            MessagingCenter.Subscribe<Xamarin.Forms.Application>(this, "OnAppSleep", sender =>
            {
	            OnAppSleep();
            });
	    }

	    private void InitTripOverviewView(Trip trip)
	    {
	        // The overview view model gets the successive destinations so it can list the stops
	        // after the current destination.
	        _navigationTripOverview = NavigationTripOverview.CreateInstance();
	        _navigationTripOverview.AvatarImageClicked += HeaderView_AvatarImageClicked;
	        _tripOverviewViewModel = NavigationTripOverviewViewModel.CreateInstance(trip, _successiveDestinations);
	        _navigationTripOverview.BindingContext = (_tripOverviewViewModel);
	        _navigationTripOverviewContentView.Content = _navigationTripOverview;
	    }

	    private void InitTripDetailContentView(Trip trip)
	    {
	        // Booking and context-menu features are turned off because the list is used here only
	        // to follow the trip.
	        _tripDetailContentView = TripDetailContentView.CreateInstance(trip,
	            new TripEventVisualizer.TripEventVisualizerParameters()
	            {
	                ShowBookingOnDemandButton = false,
	                EnableContextMenu = false
	            });
	        _tripDetailContentView.OnScrollToElementTriggered += OnScrollToElementTriggered;

	        // The large bottom padding leaves room to scroll the last entries above any overlay at
	        // the bottom of the page.
	        _tripDetailsScrollView = new ScrollView()
	        {
	            Content = _tripDetailContentView,
	            Padding = new Thickness(0, 20, 0, 100)
	        };
        }

        private void OnAppSleep()
        {
	        TextToSpeechManager.Instance.CancelSpeechEntirely();
        }

        /// <summary>
        /// Opened by tapping the avatar: offers the manual actions the controller allows for the
        /// current trip event, flagged IsManualOpenedByUser.
        /// </summary>
        void HeaderView_AvatarImageClicked(object sender, EventArgs e)
	    {
	        var text = NavigationUITextHelper.GetHowCanIHelpYouText();
	        var actions = new List<NavigationAvatarAction>();
	        var fromNavigationControllerState = _navigationPageController?.GetManualUserActions(_instructionViewModel.CurrentTripEvent);
	        // AddRange requires a non-null list, so the controller must exist when the avatar can
	        // be tapped.
	        actions.AddRange(fromNavigationControllerState);
        
	        var parameters = new NavigationAvatarViewParameters()
	        {
	            Text = text,
	            Actions = actions,
                Severity = NavigationEventSeverity.CriticalChange,
	            ActionOrientation = NavigationAvatarView.ActionViewOrientation.Vertical,
	            IsManualOpenedByUser = true
	        };

	        // The help dialog is shown only when no other dialog is queued, so it never stacks on
	        // top of a navigation message.
	        if (this.DialogList == null || this.DialogList.Count == 0)
	        {
		        ShowDialog(parameters, enableVibration: false, autoClose: true);
	        }
        }

        /// <summary>
        /// Forwards scroll requests from the trip detail view; other event actions are ignored.
        /// </summary>
        void OnScrollToElementTriggered(object sender, Common.EvletroEventArgs.EvletroEventArgs e)
	    {
	        if (e.EventArgsAction.Equals(Common.EvletroEventArgs.EvletroEventArgsAction.SCROLLTO))
	        {
	            var element = (View) e.GetParameter(Common.EvletroEventArgs.EvletroEventArgsAction.SCROLLTO);
	            AddToScrollQueue(element);
	        }
	    }

	    #region UI
	    /// <summary>
	    /// Rows from top: mode selector (0), GPS strip (1), the switched content filling the rest
	    /// (2) and the trip overview (3); the map is not added directly but swapped into
	    /// _contentWrapper.
	    /// </summary>
	    protected override View CreatePageLayout()
        {
	        var mainGrid = new Grid();
	        mainGrid.ColumnDefinitions.Add(new ColumnDefinition() {Width = GridLength.Star});
	        mainGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});
	        mainGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});
	        mainGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Star});
	        mainGrid.RowDefinitions.Add(new RowDefinition() {Height = GridLength.Auto});

	        _mapView = new EvletroSkiaMapView()
	        {
		        HorizontalOptions = LayoutOptions.FillAndExpand,
		        VerticalOptions = LayoutOptions.FillAndExpand
	        };
	        // When the map finishes initialising, OnMapIntialized shows the whole trip.
	        _mapView.OnDidIntializeEvent += OnMapIntialized;

	        _instructionAndDebugView = GetInstructionAndDebugView();
	        _contentWrapper = new ContentView();
	        _contentWrapper.Content = _instructionAndDebugView;
	        
	        mainGrid.Children.Add(GetGpsView(), 0, 1);
	        mainGrid.Children.Add(_contentWrapper, 0, 2);
            mainGrid.Children.Add(_navigationTripOverviewContentView, 0, 3);
	        mainGrid.Children.Add(GetNavigationViewModeSelectionView(), 0, 0);

	        return mainGrid;
	    }
        
        private View GetGpsView()
	    {
	        var gpsView = new NavigationGpsView {VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.FillAndExpand};
	        _gpsViewModel = new NavigationGpsViewModel();
	        gpsView.BindingContext = (_gpsViewModel);
	        return gpsView;
	    }

        private View GetInstructionAndDebugView()
        {
	        var grid = new Grid();
	        grid.ColumnDefinitions.Add(new ColumnDefinition(){Width = GridLength.Star});
	        grid.RowDefinitions.Add(new RowDefinition(){Height = GridLength.Auto});
	        grid.RowDefinitions.Add(new RowDefinition(){Height = GridLength.Auto});
	        grid.RowDefinitions.Add(new RowDefinition(){Height = GridLength.Auto});

	        _instructionView = new NavigationInstructionView
            {
                Margin = EvletroThickness.Thickness(20, 30, 20, 10)
            };
	        // Created without trip data; Init fills it with UpdateTrip once the controller exists.
	        _instructionViewModel = new NavigationInstructionViewModel(null, null);
	        _instructionView.BindingContext = (_instructionViewModel);
	        var debugMenu = new NavigationDebugMenu {IsVisible = false, Margin = 20};
	        // Debug commands step the controller forwards or back by trip event or child event;
	        // the menu only becomes visible after the lock grid is unlocked.
	        debugMenu.DebugEventTriggered += (s, e) =>
	        {
	            if (e is NavigationDebugMenu.NavigationDebugArgs debugArgs)
	            {
	                var type = debugArgs.Type;
	                if (type.Equals(NavigationDebugMenu.DebugType.ForceNextTripEvent))
	                {
	                    _navigationPageController.ForceNextTripEvent();
	                }
	                else
	                if (type.Equals(NavigationDebugMenu.DebugType.ForceNextChildEvent))
	                {
	                    _navigationPageController.ForceNextChildTripEvent();
	                }

	                if (type.Equals(NavigationDebugMenu.DebugType.ForcePreviousTripEvent))
	                {
	                    _navigationPageController.ForcePreviousTripEvent();
	                }
	                else
	                if (type.Equals(NavigationDebugMenu.DebugType.ForcePreviousChildEvent))
	                {
	                    _navigationPageController.ForcePreviousChildTripEvent();
	                }
	            }
	        };

            var debugLockGrid = new DebugMenuLockGrid();
            debugLockGrid.OnUnlocked += (s, e) =>
            {
				debugMenu.IsVisible = true;
            };
            
	        grid.Children.Add(_instructionView, 0, 0);
	        grid.Children.Add(debugMenu, 0, 1);
	        grid.Children.Add(debugLockGrid, 0, 2);

	        return new ScrollView
	        {
		        HorizontalOptions = LayoutOptions.FillAndExpand,
		        Content = grid
	        };
        }

        /// <summary>
        /// Tab indices follow the caption order: 0 instructions, 1 map, 2 details; the captions are
        /// resource keys.
        /// </summary>
        private View GetNavigationViewModeSelectionView()
        {
	        var captions  = new List<string>()
	        {
                "Navigation_Instruction",
	            "Navigation_Map",
	            "Navigation_Details"
	        };

            _navigationModeSelectorView = new TabSelectionView(captions, 0);
	        _navigationModeSelectorView.SelectedIndexChanged += (s, e) =>
	        {
		        // Only one view is in _contentWrapper at a time, so switching tabs replaces its
		        // content rather than hiding views.
		        if (e == 0)
		        {
			        _contentWrapper.Content = _instructionAndDebugView;
		        }
		        else
                if (e == 1)
		        {
			        _contentWrapper.Content = _mapView;
                }
		        else
                if (e == 2)
		        {
			        _contentWrapper.Content = _tripDetailsScrollView;

			        // A scroll requested while another tab was shown is replayed now that the
			        // details view is visible.
			        if (_lastScrolledElement != null)
			        {
				        ScrollToElement(_lastScrolledElement);
                        _lastScrolledElement = null;
			        }
		        }
	        };

            _navigationModeSelectorView.Padding = new Thickness(0, 10, 0, 10);

	        // The wrapper copies the selector's background so the padding area around it matches.
	        var backgroundLayout = new ContentView()
	        {
		        Content = _navigationModeSelectorView,
		        BackgroundColor = _navigationModeSelectorView.BackgroundColor
	        };

	        return backgroundLayout;
        }

        /// <summary>
        /// Called on a reroute: the map, overview, location manager and instruction view model are
        /// all pointed at the new trip, then a snackbar tells the user.
        /// </summary>
        private void RestartWithNewTrip(Trip trip, List<Odv> successiveDestinations)
        {
	        UpdateMapHandler(trip);
	        UpdateTripOverviewView(trip, successiveDestinations);
	        UpdateMap(trip);
            ResetLocationManager();
            UpdateInstructionViewModel(trip, successiveDestinations);

	        this.SetSnackbar(I18n.Get("Navigation_Updated_Trip"), EvletroSnackbar.SnackbarDuration.LONG);
        }

        private void UpdateMapHandler(Trip trip)
        {
	        _mapHandler?.UpdateTrip(trip);
        }

        private void UpdateTripOverviewView(Trip trip, List<Odv> successiveDestinations)
        {
	        MainThreadHelper.InvokeOnMainThread(() =>
	        {
		        _tripOverviewViewModel?.Update(trip, successiveDestinations);
		        // The handler is removed from the old view before it is replaced so that view can
		        // no longer push scroll requests.
		        _tripDetailContentView.OnScrollToElementTriggered -= OnScrollToElementTriggered;
		        _tripDetailContentView = TripDetailContentView.CreateInstance(trip,
			        new TripEventVisualizer.TripEventVisualizerParameters()
			        {
				        ShowBookingOnDemandButton = false,
				        EnableContextMenu = false
			        });
		        _tripDetailContentView.OnScrollToElementTriggered += OnScrollToElementTriggered;
		        _tripDetailsScrollView.Content = _tripDetailContentView;
	        });
        }

        private void UpdateInstructionViewModel(Trip trip, List<Odv> successiveDestinations)
        {
	        _instructionViewModel?.UpdateTrip(trip);
	        // Clears the current trip event with index -1 so no step of the old trip stays shown
	        // until the controller sends the first event of the new trip.
	        _instructionViewModel?.UpdateTripEvent(null, -1);
	        _instructionViewModel.IsSuccessiveDestinationAvailable = (successiveDestinations?.Count ?? 0) > 0;
        }

        private void UpdateMap(Trip trip)
        {
	        _mapHandler?.RemoveTurnInstructionView();
	        _mapHandler?.DisplayTripInOverview(trip);
        }

        private void ResetLocationManager()
        {
	        // Passing nulls drops the old trip event and route; HandleNewTripEvent supplies new
	        // ones.
	        _locationManager?.Update(null, null);
        }

        /// <summary>
        /// Each fix reaches the map instruction view model even before a trip exists; map handling
        /// needs a controller with a trip.
        /// </summary>
        private void LocationManager_OnPositionAquired(object sender, EvletroPosition e)
        {
	        if (_mapInstructionViewModel != null)
	        {
		        _mapInstructionViewModel.CurrentPosition = e;
	        }

            if (_navigationPageController == null || _navigationPageController.Trip == null)
                return;

	        // The view recenters only when the position moved by more than 1 unit of
	        // GetDistanceTo, so repeated fixes at the same place do not move the map.
	        if (_lastPosition.GetDistanceTo(e) > 1)
	        {
		        _mapHandler?.RecenterView(null, true, false);
	        }

	        _lastPosition = e;
        }

        /// <summary>
        /// Replays the last trip event stored in a saved state; a state with no event changes
        /// nothing.
        /// </summary>
        public void UpdateUIWithNavigationControllerState(NavigationControllerState state)
        {
	        if(state.lastTripEventAction != null)
                HandleNewTripEvent(state.lastTripEventAction);
        }
        #endregion
        
        #region Handle Events

        /// <summary>
        /// Entry point for commands from the NavigationPageController; each action reads its own
        /// parameter key and casts it to the type the controller stored.
        /// </summary>
        public void OnCommandTriggered(PageController source, EvletroCommand cmd)
        {
	        if (cmd.CommandAction.Equals(EvletroCommandAction.SHOW_DIALOG))
	        {
		        var dialogParams = (NavigationAvatarViewParameters)cmd.GetParameter(EvletroCommandParameter.DIALOGPARAMETERS);
		        var autoClose = dialogParams.AutoClose;
		        ShowDialog(dialogParams, autoClose: autoClose);
            }
            else if (cmd.CommandAction.Equals(EvletroCommandAction.NAVIGATION_CANCEL))
	        {
		        CancelNavigation();
	        }
	        else
	        if (cmd.CommandAction.Equals(EvletroCommandAction.NAVIGATION_RESTART_WITH_NEW_TRIP))
            {
                var trip = (Trip) cmd.GetParameter(EvletroCommandParameter.TRIP);
                // A new list is passed so the views updated by the restart do not hold the same
                // list instance as the field.
                var successiveDestinations = _successiveDestinations == null ?
                    null : new List<Odv>(_successiveDestinations);
                RestartWithNewTrip(trip, successiveDestinations);
	        }
	        else
	        if (cmd.CommandAction.Equals(EvletroCommandAction.NAVIGATION_NEW_TRIPEVENT))
	        {
		        HandleNewTripEvent((NewTripEventActionArgs) cmd.GetParameter(EvletroCommandParameter.NAVIGATION_NEW_TRIPEVENT));
	        }
	        else
            if (cmd.CommandAction.Equals(EvletroCommandAction.NAVIGATION_UPDATE_VEHICLES))
            {
                HandleVehicleUpdate((IReadOnlyList<NavigationVehicle>)cmd.GetParameter(EvletroCommandParameter.NAVIGATION_VEHICLES));
            }
	        else 
            if(cmd.CommandAction.Equals(EvletroCommandAction.NAVIGATION_UPDATE_GPS_STATUS))
            {
                var value = (bool)cmd.GetParameter(EvletroCommandParameter.NAVIGATION_GPS_STATUS);
                _gpsViewModel?.UpdateGps(value);
            }
	        else
	        if (cmd.CommandAction.Equals(EvletroCommandAction.NAVIGATION_UPDATE_REALTIME_STATUS))
	        {
                var value = (bool)cmd.GetParameter(EvletroCommandParameter.NAVIGATION_REALTIME_STATUS);
                _gpsViewModel?.UpdateRealtimeStatus(value);
	        }
	        else if (cmd.CommandAction.Equals(EvletroCommandAction.NAVIGATION_NEW_LOCATION_MANAGER))
            {
		        var locationManager = (NavigationLocationManager) cmd.GetParameter(EvletroCommandParameter.NAVIGATION_LOCATION_MANAGER);
		        // A null manager is ignored so the current one stays attached.
		        if(locationManager == null)
		            return;

		        // The handler is taken off the old manager first so positions are not handled
		        // twice or from a manager no longer in use.
		        if (_locationManager != null) 
				    _locationManager.OnPositionAquired -= LocationManager_OnPositionAquired;
	            _locationManager = locationManager;
	            _locationManager.OnPositionAquired += LocationManager_OnPositionAquired;
	            _mapHandler?.SetLocationManager(_locationManager);
	        }
        }

        private void HandleVehicleUpdate(IReadOnlyList<NavigationVehicle> navigationVehicle)
        {
	        _instructionViewModel?.UpdateVehicles(navigationVehicle);
        }

        /// <summary>
        /// Applies a new trip event everywhere in a fixed order: instruction view model,
        /// controller, location manager, map, map instruction view, then speech, list highlight and
        /// destination dialogs.
        /// </summary>
        private void HandleNewTripEvent(NewTripEventActionArgs tripEventArgs)
        {
	        TripEvent tripEvent = tripEventArgs.NewTripEvent;
	        int childIndex = tripEventArgs.ChildEventIndex;

			_instructionViewModel?.UpdateTripEvent(tripEvent, childIndex);
            _navigationPageController?.UpdateTripEvent(tripEvent, childIndex);
	        // The location manager gets the route of the partial trip the event belongs to, or
	        // null when PartialTripIndex is out of range.
	        _locationManager?.Update(tripEvent, GetCurrenRoute(_navigationPageController.Trip, tripEvent.PartialTripIndex));
	        _mapHandler?.UpdateTripEvent(tripEvent, childIndex);

	        UpdateMapInstructionView(tripEvent, childIndex);
	        // Recenters after the new map instruction view is set, so the map follows the new
	        // step.
	        _mapHandler?.RecenterView(null, false, true);

	        if (IsVoiceOutputForTripEventEnabled(tripEvent, childIndex))
	        {
		        // When the user first gets into a vehicle (childIndex 0), a prefix built with the
		        // special index ANNOUNCEMENT_INDEX is spoken before the step itself.
		        if (tripEvent.CurrentAction.Equals(TripEvent.Action.INSIDE_VEHICLE) && childIndex == 0)
		        {
			        var prefixText = NavigationUITextHelper.GetApproachingTripEventText(tripEvent, NavigationUITextHelper.ANNOUNCEMENT_INDEX);
			        InitiateTextToSpeech(prefixText, NavigationEventSeverity.CriticalChange);
		        }

		        var textToSpeechText = NavigationUITextHelper.GetApproachingTripEventText(tripEvent, childIndex);
		        InitiateTextToSpeech(textToSpeechText, NavigationEventSeverity.CriticalChange);
	        }

	        // The highlight changes views, so it runs on the main thread; the old highlight is
	        // removed first so only the current event is marked.
	        MainThreadHelper.InvokeOnMainThread(() =>
	        {
		        _tripDetailContentView.UnHiglightTripEvent();
		        _tripDetailContentView.HiglightTripEvent(tripEvent, childIndex);
	        });

            
	        if (TripEvent.Action.REACHED_DESTINATION.Equals(tripEventArgs.NewTripEvent.CurrentAction))
	        {
		        // With successive stops left, the dialog offers to quit or to request a trip from
		        // the current destination to the next stop.
		        if (_successiveDestinations?.Count > 0)
		        {
			        var reachedText = NavigationUITextHelper.GetReachedIntermediateDestinationText(_navigationPageController.Trip);
			        var cancelAction = new NavigationAvatarAction
			        {
				        Label = I18n.Get("Navigation_CancelNavigation"),
				        Action = () => CancelNavigation()
			        };
			        var successiveNavigationAction = new NavigationAvatarAction
			        {
				        Label = I18n.Get("Navigation_ContinueWithSuccessiveDestination").Replace("-destination-",
					        _successiveDestinations[0].FullName),
				        Action = () =>
				        {
					        // The trip request starts from copies; the controller destination then
					        // becomes the next stop.
					        _navigationPageController.StartTripRequest(
						        _navigationPageController.Destination.Copy(), 
						        _successiveDestinations[0].Copy());
					        _navigationPageController.Destination = _successiveDestinations[0].Copy();

					        //Remove first element from list
					        List<Odv> newODVList = new List<Odv>();
					        for (int i = 0; i < _successiveDestinations.Count; i++)
					        {
						        if (i != 0)
						        {
							        newODVList.Add(_successiveDestinations[i].Copy());
						        }
					        }
					        _successiveDestinations = newODVList;
				        }
			        };

			        var actionList = new List<NavigationAvatarAction> {cancelAction, successiveNavigationAction};
			        var navigationAvatarViewParms = new NavigationAvatarViewParameters
			        {
				        Text = reachedText,
				        Actions = actionList,
				        Severity = NavigationEventSeverity.CriticalChange,
				        ActionOrientation = NavigationAvatarView.ActionViewOrientation.Vertical,
			        };
			        ShowDialog(navigationAvatarViewParms);
                }
		        else
		        {
                    // Last destination reached - be sure navigation is not saved
                    _saveStateAndTripParameters = false;
                    // Drops the saved parameters now as well as blocking the save in
                    // OnNavigatedFrom, so a finished trip cannot be resumed.
                    GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationCurrentParameters);

                    var reachedText = NavigationUITextHelper.GetReachedDestinationText(_navigationPageController.Trip);
                    var actionCancel = new NavigationAvatarAction
                    {
	                    Label = I18n.Get("Navigation_CancelNavigation"),
	                    Action = () => CancelNavigation()
                    };
                    var actionList = new List<NavigationAvatarAction> { actionCancel };

                    var parameters = new NavigationAvatarViewParameters
                    {
                        Text = reachedText,
                        Actions = actionList,
                        Severity = NavigationEventSeverity.CriticalChange,
                    };

                    ShowDialog(parameters);
                }
	        }

	        // Runs for every trip event, not only at the destination, so a dialog the user opened
	        // from the avatar does not outlive the step it was opened for.
	        RemoveManualOpenedDialog();
        }

        /// <summary>
        /// Builds a new map instruction view for the event and hands it to the map handler.
        /// </summary>
        private void UpdateMapInstructionView(TripEvent tripEvent, int childIndex)
        {
	        var cmd = GetMapInstructionView(tripEvent, childIndex);
			_mapHandler?.UpdateMapInstructionView(cmd);
        }

        /// <summary>
        /// Speaks enter events and steps inside a vehicle; exit events are spoken only when they
        /// have no child events or for their first child (index 0); every other event is silent.
        /// </summary>
        private bool IsVoiceOutputForTripEventEnabled(TripEvent tripEvent, int childIndex)
        {
	        if (TripEvent.IsEnterEvent(tripEvent) || tripEvent.CurrentAction.Equals(TripEvent.Action.INSIDE_VEHICLE))
		        return true;

	        if (TripEvent.IsExitEvent(tripEvent))
	        {
		        if (!tripEvent.HasChildEvents())
			        return true;

		        if (tripEvent.HasChildEvents() && childIndex == 0)
			        return true;
	        }

	        return false;
        }
        #endregion
        
        #region Controller

        /// <summary>
        /// Pops this page; the save, stop and unsubscribe steps then run in OnNavigatedFrom.
        /// </summary>
        private void CancelNavigation()
        {
	        NavigationManager.Instance.PopAsync();
        }

        /// <summary>
        /// Stops every loop and timer the page started: speech, map, controller, both view-model
        /// update loops, interpolation and the map instruction listener.
        /// </summary>
        private void StopNavigationProcesses()
        {
            TextToSpeechManager.Instance.CancelSpeechEntirely();
	        _mapHandler?.TearDown();
	        _navigationPageController?.StopNavigationController();
	        _instructionViewModel?.CancelUpdateLoop();
	        _tripOverviewViewModel?.CancelUpdateLoop();
	        _locationManager?.CancelInterpolateTimer();
	        if (_mapInstructionViewModel != null)
		        MainLoop.Instance.RemoveListener(_mapInstructionViewModel);

	        // Only an interpolated last position is reset; a real determined position is kept.
	        if (EvletroLocationManager.LastDeterminedPosition != null && 
	            EvletroLocationManager.LastDeterminedPosition.IsInterpolated)
		        EvletroLocationManager.ResetLastDeterminedPosition();
        }

        /// <summary>
        /// Returns the route of a partial trip or null for an invalid index; with PartialTripCount
        /// 3, indices 0 to 2 return a route, while -1 or 3 return null.
        /// </summary>
        private Route GetCurrenRoute(Trip trip, int ptIndex)
        {
	        if (ptIndex < 0 || ptIndex > trip.PartialTripCount - 1)
            {
		        return null;
	        }
	        return trip.PartialTrips[ptIndex].Route;
        }

        /// <summary>
        /// Replaces the map instruction view model: the old one leaves MainLoop before the new one
        /// is added, so only one instance receives loop updates.
        /// </summary>
        private View GetMapInstructionView(TripEvent parentTripEvent, int childIndex)
        {
	        MainLoop.Instance.RemoveListener(_mapInstructionViewModel);
	        _mapInstructionViewModel = new NavigationMapInstructionViewModel(parentTripEvent, childIndex, this);
	        MainLoop.Instance.AddListener(_mapInstructionViewModel);

	        if (EvletroLocationManager.LastDeterminedPosition != null)
	        {
		        var lastDetermonedPositionTimestamp = EvletroLocationManager.LastDeterminedPosition.TimeStamp;
		        // The last known position is reused only if its timestamp is less than 60000
		        // behind DateTimeHelper.Now(); otherwise the view model waits for a new fix.
		        if (DateTimeHelper.Now() - lastDetermonedPositionTimestamp < 60000)
		        {
			        _mapInstructionViewModel.CurrentPosition = EvletroLocationManager.LastDeterminedPosition;
		        }
	        }

	        var mapInstructionView = new NavigationMapInstructionView();
            mapInstructionView.BindingContext = _mapInstructionViewModel;
	        return mapInstructionView;
        }
        
        /// <summary>
        /// Once the map is ready it shows the whole trip, except on UWP; the drawing runs on the
        /// main thread.
        /// </summary>
        protected void OnMapIntialized(object sender, EventArgs e)
        {
	        if (Device.RuntimePlatform != "UWP")
	        {
		        if (_navigationPageController?.Trip != null)
		        {
			        MainThreadHelper.InvokeOnMainThread(() =>
					{
                        _mapHandler.DisplayTripInOverview(_navigationPageController.Trip);
			        });
		        }
	        }
        }

        private void PauseMap()
        {
	        if (_mapView != null)
	            _mapHandler?.OnMapViewPause(true);
        }

        private void ResumeMap()
        {
	        if (_mapView != null)
	            _mapHandler?.OnMapViewResume(true);
        }

        protected override void OnAppearing()
        {
	        base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
	        base.OnDisappearing();
        }

        /// <summary>
        /// Resumes the map on every arrival, then reads results handed back by the stop finder or
        /// user input page after a Back navigation.
        /// </summary>
        public override void OnNavigatedTo(NavigationMode mode, Type previousPageType)
        {
	        base.OnNavigatedTo(mode, previousPageType);
	        _mapHandler?.OnMapViewResume(true);

	        if (mode.Equals(NavigationMode.Back) && typeof(StopFinderPage).Equals(previousPageType))
	        {
		        HandleNavigatedBackFromStopFinder();
	        }
	        else
	        if (mode.Equals(NavigationMode.Back) && typeof(NavigationUserInputPage).Equals(previousPageType))
	        {
		        HandleNavigatedBackFromUserInput();
	        }

	        // The start dialog is offered once, and only when the controller reports that the
	        // navigation has not started for the initial state.
	        if (!_didCheckForShowingStartDialog)
	        {
		        if (_navigationPageController != null && !_navigationPageController.HasNavigationStarted(_initialState))
		        {
			        ShowStartDialog();
		        }
		        _didCheckForShowingStartDialog = true;
	        }
        }

        /// <summary>
        /// Saves the controller state and trip parameters on every leave unless saving was switched
        /// off; the page is torn down only on Back.
        /// </summary>
        public override void OnNavigatedFrom(NavigationMode mode)
        {
	        base.OnNavigatedFrom(mode);

            if (_saveStateAndTripParameters)
	        {
		        _navigationPageController?.SaveNavigationControllerState();
		        SaveNavigationCurrentParameters();
            }
	        else
	        {
		        GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.NavigationCurrentParameters);
	        }

	        if (NavigationMode.Back.Equals(mode))
            {
	            EvletroLogger.d("Navigation: Navigation page left using BACK button");
	            StopNavigationProcesses();
	            MessagingCenter.Unsubscribe<Xamarin.Forms.Application>(this, "OnAppSleep");
            }

	        _mapHandler?.OnMapViewPause(true);
        }
        
        /// <summary>
        /// Reads and removes the stop chosen in the stop finder, so the value is used once; with
        /// none chosen the user is told and the navigation ends after confirming.
        /// </summary>
        private void HandleNavigatedBackFromStopFinder()
        {
	        if (GlobalDataManager.Instance.HasGlobalValue(StopFinderPageController.USAGETYPE_NAVIGATION))
	        {
		        var odv = (Odv) GlobalDataManager.Instance.GetGlobalValue(StopFinderPageController.USAGETYPE_NAVIGATION);
		        GlobalDataManager.Instance.RemoveGlobalValue(StopFinderPageController.USAGETYPE_NAVIGATION);
		        _navigationPageController?.OdvSelectedFromStopFinder(odv);
	        }
	        else
	        {
                MainThreadHelper.InvokeOnMainThread(async () =>
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
                        I18n.Get("Navigation_Reroute_NoOdvSelected"), I18n.Get("Confirm"));
                    CancelNavigation();
                });
            }
        }
        
        /// <summary>
        /// Checks for a new departure first, then for a new origin; each value is removed after
        /// reading, and a stored null value shows an alert and ends the navigation.
        /// </summary>
        private void HandleNavigatedBackFromUserInput()
        {
	        if (GlobalDataManager.Instance.HasGlobalValue(NavigationUserInputPage.NAVIGATION_DEPARTURE))
	        {
		        var newDeparture = (Departure) GlobalDataManager.Instance.GetGlobalValue(NavigationUserInputPage.NAVIGATION_DEPARTURE);
		        GlobalDataManager.Instance.RemoveGlobalValue(NavigationUserInputPage.NAVIGATION_DEPARTURE);

		        if (newDeparture != null)
		        {
			        _navigationPageController?.StartTripRequest(newDeparture);
                }
		        else
		        {
			        MainThreadHelper.InvokeOnMainThread(async () =>
					{
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
					        I18n.Get("Navigation_Reroute_NoDepartureSelected"), I18n.Get("Confirm"));
                        CancelNavigation();
					});
		        }
		        
            }
	        else
            if (GlobalDataManager.Instance.HasGlobalValue(NavigationUserInputPage.NAVIGATION_ODV))
	        {
		        var newOdv =
			        (Odv) GlobalDataManager.Instance.GetGlobalValue(NavigationUserInputPage.NAVIGATION_ODV);
				GlobalDataManager.Instance.RemoveGlobalValue(NavigationUserInputPage.NAVIGATION_ODV);

                if (newOdv != null)
				    _navigationPageController?.StartTripRequest(newOdv, _navigationPageController.Destination);
				else
				{
					MainThreadHelper.InvokeOnMainThread(async () =>
					{
						await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Information"),
							I18n.Get("Navigation_Reroute_NoOdvSelected"), I18n.Get("Confirm"));
						CancelNavigation();
					});
				}
            }
        }

	    /// <summary>
	    /// Stores trip, destination and remaining stops under one key, overwriting any earlier
	    /// value, so a later screen can resume this navigation.
	    /// </summary>
	    public void SaveNavigationCurrentParameters()
	    {
		    if (_navigationPageController == null) return;

		    var currentParams = new CurrentNavigationParameters
		    {
			    CurrentTrip = _navigationPageController.Trip,
			    Destination = _navigationPageController.Destination,
			    SuccessiveDestinations = _successiveDestinations
		    };

		    GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NavigationKeys.NavigationCurrentParameters, currentParams);
        }
	    #endregion
        
        #region UI Stuff
        private void ShowStartDialog()
        {
	        // No start dialog during playback.
	        if (_navigationPageController.IsPlaybackRunning)
		        return;
	        var startDialog = NavigationUITextHelper.GetNavigationStartDialog();
	        var actionGo = new NavigationAvatarAction
	        {
		        Label = I18n.Get("Navigation_StartNavigationNow"),
		        Action = () =>
		        {
		        }
	        };

	        var actionList = new List<NavigationAvatarAction> { actionGo };

	        var parameters = new NavigationAvatarViewParameters
	        {
		        Text = startDialog,
		        Actions = actionList,
		        Severity = NavigationEventSeverity.CriticalChange,
		        ActionOrientation = NavigationAvatarView.ActionViewOrientation.Vertical
	        };

	        // The start dialog is shown without vibration and marked undestructible.
	        ShowDialog(parameters, enableVibration: false, isUndestructible: true);
        }

	    /// <summary>
	    /// Queues a scroll target; only the first queued element starts scrolling immediately,
	    /// later ones wait until ScrollToElement dequeues the ones before them.
	    /// </summary>
	    public void AddToScrollQueue(Element element)
	    {
		    if (_tripDetailsScrollView != null && element != null)
		    {
			    if (_scrollQueue == null)
			    {
				    _scrollQueue = new Queue<Element>();
			    }

			    _scrollQueue.Enqueue(element);
			    EvletroLogger.v("Navigation: ScrollQueue Count " + _scrollQueue.Count);

			    if (_scrollQueue.Count == 1 )
			    {
				    ScrollToElement(element);
			    }
		    }
	    }

        private void ScrollToElement(Element element)
        {
	        MainThreadHelper.InvokeOnMainThread(async () =>
	        {
		        // While another tab is shown the scroll is deferred: the element is remembered and
		        // stays at the head of the queue until tab 2 replays it.
		        if (_contentWrapper.Content != _tripDetailsScrollView)
		        {
			        _lastScrolledElement = element;
			        return;
		        }
		        
		        try
		        {
			        await _tripDetailsScrollView.ScrollToAsync(element, ScrollToPosition.Start, animated: true);
			        // After aligning the element to the top, the view moves 10 units back up so a
			        // little of the entry above remains visible.
			        await _tripDetailsScrollView.ScrollToAsync(_tripDetailsScrollView.ScrollX, _tripDetailsScrollView.ScrollY - 10, animated: true);
		        }
		        catch (Exception ex)
		        {
                    EvletroLogger.e("Failed to scroll to element in EvletroBottomView: " + ex);
		        }

		        // The head is removed even after a failed scroll, so one bad element does not
		        // block the rest of the queue.
		        _scrollQueue.Dequeue();

		        if (_scrollQueue.Count > 0)
                {
			        ScrollToElement(_scrollQueue.Peek());
		        }
	        });
        }

        /// <summary>
        /// Navigation counts as started when a current trip event exists and is not
        /// REACHED_DESTINATION.
        /// </summary>
        private bool IsNavigationStarted()
        {
	        if (_instructionViewModel == null || _instructionViewModel.CurrentTripEvent == null)
		        return false;

	        if (TripEvent.Action.REACHED_DESTINATION.Equals(_instructionViewModel.CurrentTripEvent.CurrentAction))
		        return false;

	        return true;
        }
        #endregion

        #region Dialogs/Snackbars

        /// <summary>
        /// Keeps the map clear of the header by setting its bottom margin to the reported size.
        /// </summary>
        protected override void OnHeaderSizeChanged(object sender, double e)
        {
	        _mapHandler?.SetMapViewBottomMargin(e);
        }

        protected override void OnBottomView_VisibleHeightChanged(object sender, double height)
        {
	        _mapHandler?.SetAdditionalElementsBottomMargin(height);
	    }

	    /// <summary>
	    /// Drops dialogs during playback, with empty text, or below the user's severity setting;
	    /// otherwise wraps the parameters in an avatar view and queues it.
	    /// </summary>
	    private void ShowDialog(NavigationAvatarViewParameters parameters, bool enableVibration = true, bool autoClose = false, bool isUndestructible = false)
	    {
		    if (_navigationPageController.IsPlaybackRunning)
		    {
			    return;
		    }

		    if (string.IsNullOrEmpty(parameters.Text) || !IsSeveritySuitable(parameters.Severity))
		    {
			    return;
		    }

		    // The avatar icon is shown only while the bottom view sits at its BOTTOM anchor point.
		    parameters.ShowAvatarIcon = GetBottomViewCurrentAnchorPointPosition() == AnchorPointPosition.BOTTOM;

	        var avatarView = new NavigationAvatarView(parameters);
	        avatarView.SettingsClicked += (s, e) =>
	        {
		        NavigationManager.Instance.PushAsync(new NavigationSettingsPage());
	        };

	        var dialogParams = new DialogParameters
	        {
		        DialogView = avatarView,
		        AutoClose = autoClose,
		        TextToSpeech = parameters.Text,
		        EnableVibration = enableVibration,
                ForceUpdate = parameters.Severity.Equals(NavigationEventSeverity.CriticalChange),
		        IsUndestructible = isUndestructible,
                IsManualOpenedByUser = parameters.IsManualOpenedByUser
            };

            _navigationPageController.LogAvatarDialog(parameters);
            AddDialogToQueue(dialogParams);
	        EvletroLogger.d("Navigation: Now showing avatar dialog: " + parameters.Text);
        }

        /// <summary>
        /// Without a stored setting every severity is shown; otherwise the severity must be at
        /// least the stored level, so this relies on the enum order of NavigationEventSeverity.
        /// </summary>
        private bool IsSeveritySuitable(NavigationEventSeverity severity)
        {
	        if (!ProfileManager.Instance.HasAppSetting(Keys.AppSettingsKeys.NavigationInformationSeverity))
		        return true;
	        var userSetting = (string)ProfileManager.Instance.GetAppSetting(Keys.AppSettingsKeys.NavigationInformationSeverity);
	        if (severity >= SettingsHelper.TranslateSeverityToEnum(userSetting))
		        return true;
	        return false;
        }

        private void InitiateTextToSpeech(string textToSpeech, NavigationEventSeverity? severity = null)
        {
	        // A null severity skips the severity check; speech still requires the
	        // NavigationTextToSpeech setting to equal "1".
	        if (severity != null && !IsSeveritySuitable((NavigationEventSeverity) severity))
	        {
		        return;
	        }
	        if (!"1".Equals(ProfileManager.Instance.GetAppSetting("NavigationTextToSpeech")))
		        return;

	        TextToSpeechParameter ttsParam = new TextToSpeechParameter()
	        {
		        TextToSpeech = textToSpeech,
		        GUID = Guid.NewGuid()
	        };

	        TextToSpeechManager.Instance.AddParamertersToQueue(ttsParam);
        }
        #endregion

        #region ViewModel

        /// <summary>
        /// Handles commands from view models; a selected turn instruction recenters the map on its
        /// event, and events without a location are ignored.
        /// </summary>
        public void OnCommandTriggered(Common.ViewModels.ViewModel source, EvletroCommand cmd)
        {
	        if (cmd.CommandAction.Equals(EvletroCommandAction.TURN_INSTRUCTION_SELECTED))
	        {
                var event_ = (TripEvent) cmd.GetParameter(EvletroCommandParameter.TRIPEVENT);
                if(event_?.Location == null)
                    return;
		        MainThreadHelper.InvokeOnMainThread(() =>
                {
                    _mapHandler?.RecenterView(event_, false, false);
				});
	        }
	        
        }

        #endregion

        /// <summary>
        /// Adds a quit item that asks for confirmation before ending the navigation.
        /// </summary>
        protected override void UpdateToolbar()
        {
	        var navItems = new List<EvletroToolbarItem>();

	        var action = new Action(async () =>
	        {
		        var answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(I18n.Get("Navigation_QuitNavigation_Title"), 
                    I18n.Get("Navigation_QuitNavigation_Text"), I18n.Get("Yes"), I18n.Get("Cancel"));

                if (answer)
                {
	                // Quitting turns off saving and removes the stored controller state;
	                // OnNavigatedFrom then removes the current parameters, so nothing is left to
	                // resume.
	                _saveStateAndTripParameters = false;
	                GlobalDataManager.Instance.RemoveGlobalValue(NavigationKeys.SaveNavigationCurrentNavigationControllerState);
	                CancelNavigation();
                }
	        });

	        var quitNavigationItem = new EvletroToolbarItem(I18n.Get("Navigation_Quit"),
		        ImageHelper.GetIconPath("toolbar_quit"), action, ToolbarItemOrder.Primary);
	        quitNavigationItem.SetAutomationProperties("NavgationDetailPage.ActionMenuItemView.QuitNavigation", I18n.Get("Navigation_Quit"));
	        navItems.Add(quitNavigationItem);

	        ToolbarHelper.UpdateToolbar(this, navItems);
        }
    }
}
