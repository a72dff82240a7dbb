/*
 * Connects a navigation engine to the navigation page and turns the engine's events into commands,
 * dialogs and replanning requests. RegisterToNavigationController picks, by
 * AppConfig.EnableNavigationAsAService, either a dependency-service INavigationController or an
 * in-process NavigationController; the other path's field stays null. Engine actions come through
 * HandleNavigationAction, under a lock, and become EvletroCommands for ControllerListener, often
 * SHOW_DIALOG with buttons whose lambdas call back into this class. Buttons that replan go through
 * TripHelper or DepartureHelper, whose listener callbacks either restart navigation with the first
 * trip found or show an error and cancel navigation. RegisterToNavigationController must run
 * before the Force*, LogAvatarDialog, Save and Update methods, which use the engine without a null
 * check.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Content;
using Com.Evletro.Common.Efa.Http;
using Com.Evletro.Common.EventArguments;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Navigation.Policies;
using Com.Evletro.Common.Navigation.Util;
using Com.Evletro.Common.Navigation.Views;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using static Com.Evletro.Common.Util.Keys;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Util.Location.Providers;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.Template.Page;
using Xamarin.Forms;
using Trip = Com.Evletro.Common.Efa.Basic.Trip;

namespace Com.Evletro.Companion.Controller.Page
{
    /// <summary>
    /// Also receives TripHelper and DepartureHelper results through the listener methods in the
    /// TripHelper and DepartureHelper regions near the end of the class.
    /// </summary>
    public class NavigationPageController : PageController, TripHelper.TripHelperListener, DepartureHelper.DepartureListener
    {
        /// <summary>
        /// Remembers which trip event the "did you enter the vehicle" question was about and how
        /// far its snooze delay has grown, so repeated Yes answers for the same event wait longer
        /// each time.
        /// </summary>
        public class DidYouEnterVehicleEscalationParameters
        {
            /// <summary>
            /// Snooze delays in milliseconds, tried in order. The list is static and mutable, so
            /// every instance shares it.
            /// </summary>
            public static List<long> EscalationSteps = new List<long>() { 60000, 120000, 300000 };

            /// <summary>
            /// Index into EscalationSteps. The Yes handler never raises it past Count - 1, so it
            /// stays in 0..2 for the three steps.
            /// </summary>
            public int CurrentEscalationIndex { get; set; }
            public TripEvent TripEvent { get; set; }

        }

        /// <summary>
        /// Stored when a trip request starts so that OnTripRequestFinished can choose the
        /// NavigationStartType for the trip that comes back.
        /// </summary>
        public enum TripRequestType
        {
            Default,
            FromVehicle
        }

        #region Properties

        /// <summary>
        /// Null until the first Yes in the did-you-enter dialog. It is replaced when a different
        /// trip event is asked about.
        /// </summary>
        private DidYouEnterVehicleEscalationParameters _escalationParameters;

        /// <summary>
        /// Set by UpdateTripEvent and cleared by RestartWithNewTrip. HandleApproachingTripEvent
        /// forces the engine forward while it is null, and HandleBetterTripFound reads it to choose
        /// the start type.
        /// </summary>
        private TripEvent _currentTripEvent;
        /// <summary>
        /// Only one of these two fields is assigned, depending on EnableNavigationAsAService. Every
        /// dispatching method below checks the same flag to pick which one to call.
        /// </summary>
        private NavigationController _navigationController;
        private INavigationController _navigationControllerInterface;

        public Trip Trip { get; set; }
        public Odv Destination { get; set; }
        public bool IsPlaybackRunning { get; set; }

        /// <summary>
        /// Set only through OnLocationManagerSet. The rerouting methods subscribe to its events and
        /// call it directly, so rerouting needs registration to have happened first.
        /// </summary>
        private NavigationLocationManager _locationManager;
        /// <summary>
        /// Cancelled when a position arrives before the 30 s timeout in
        /// CalculateTripFromCurrenPosition, which stops that task at its Task.Delay.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();
        private object _lockObject = new object();
        /// <summary>
        /// Checked in OnPositionAquiredForNewTrip so that cancellation is only requested while the
        /// timeout is still pending.
        /// </summary>
        private Task _getPositionTimeoutTask;

        private TripHelper _tripHelper;
        private DepartureHelper _departureHelper;

        /// <summary>
        /// Filled one item at a time by OnNewDeparture and cleared at the start of each departure
        /// request. OnDepartureRequestFinished reads it.
        /// </summary>
        private List<Departure> _departureList;

        private TripRequestType _currentTripRequestType;

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Only stores Trip and Destination. A null trip leaves both unset, and no engine starts
        /// until RegisterToNavigationController is called.
        /// </summary>
        public NavigationPageController(Trip trip, Odv destination, NavigationControllerState? initialState = null)
        {
            if (trip == null) return;

            Trip = trip;
            Destination = destination;
        }

        #endregion Constructors

        #region Navigation actions

        /// <summary>
        /// Starts the chosen engine. When initialState shows progress (see HasNavigationStarted),
        /// the engine resumes from that state; otherwise it starts the given trip toward the
        /// Destination property with startType.
        /// </summary>
        public void RegisterToNavigationController(Trip trip, NavigationControllerState? initialState = null, NavigationStartType startType = NavigationStartType.DEFAULT)
        {
            if (trip == null) return;

            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                // NewInstance makes DependencyService create a fresh implementation on each call
                // instead of returning a shared one.
                _navigationControllerInterface = DependencyService.Get<INavigationController>(DependencyFetchTarget.NewInstance);
                // Removing the handler before adding it keeps at most one subscription of
                // OnLocationManagerSet on this object.
                _navigationControllerInterface.LocationManagerSet -= OnLocationManagerSet;
                _navigationControllerInterface.LocationManagerSet += OnLocationManagerSet;
                _navigationControllerInterface.SetOnNavigationActionDelegate(HandleNavigationAction);
                if (HasNavigationStarted(initialState))
                {
                    _navigationControllerInterface?.Start(initialState.Value);
                }
                else
                {
                    _navigationControllerInterface?.Start(trip, Destination, startType);
                }
            }
            else
            {
                // The in-process path builds its location manager here and passes it through the
                // same handler the service path uses. That sets _locationManager and tells the
                // listener before Start receives it.
                OnLocationManagerSet(this, new NavigationLocationManager(new OfficialAndLEBeaconLocationProvider()));
                _navigationController = new NavigationController();
                _navigationController.OnNavigationAction = HandleNavigationAction;
                if (HasNavigationStarted(initialState))
                {
                    // The cast is safe because HasNavigationStarted returned true only for a
                    // non-null state.
                    _navigationController?.Start((NavigationControllerState)initialState, _locationManager);
                }
                else
                {
                    _navigationController?.Start(trip, Destination, _locationManager, startType);
                }
            }
        }

        /// <summary>
        /// Keeps the manager for later position lookups and forwards it to the listener as
        /// NAVIGATION_NEW_LOCATION_MANAGER so the page can use the same instance.
        /// </summary>
        private void OnLocationManagerSet(object sender, NavigationLocationManager e)
        {
            _locationManager = e;
            var command = new EvletroCommand(EvletroCommandAction.NAVIGATION_NEW_LOCATION_MANAGER);
            command.SetParameter(EvletroCommandParameter.NAVIGATION_LOCATION_MANAGER, e);

            ControllerListener?.OnCommandTriggered(this, command);
        }

        /// <summary>
        /// Handles all possible EVENTS that can occur during a navigation
        /// 
        /// Handle each event that the policy group delivers. Call the appropriate method
        /// to handle any necessary UI changes on the template.
        /// </summary>
        public void HandleNavigationAction(NavigationPolicyActionArgs args)
        {
            // The lock makes concurrent calls run one at a time, so the handlers below never
            // interleave their reads and writes of shared fields such as _currentTripEvent and
            // _escalationParameters.
            lock (_lockObject)
            {
                // Dispatch is by runtime type and the first matching branch wins, so if one args
                // type derived from another, the earlier branch would take it. Args of any other
                // type are ignored.
                if (args is NewTripEventActionArgs)
                {
                    HandleNewTripEvent((NewTripEventActionArgs)args);
                }
                else if (args is ManualConfirmationRequiredActionArgs)
                {
                    HandleManualConfirmation((ManualConfirmationRequiredActionArgs)args);
                }
                else if (args is ApproachingTripEventActionArgs)
                {
                    HandleApproachingTripEvent((ApproachingTripEventActionArgs)args);
                }
                else if (args is TripNeedsChangesActionArgs)
                {
                    HandleTripNeedsChanges((TripNeedsChangesActionArgs)args);
                }
                else if (args is TripNotFeasibleAnymoreActionArgs)
                {
                    HandleTripNotFeasible((TripNotFeasibleAnymoreActionArgs)args);
                }
                else if (args is OffRouteActionArgs)
                {
                    HandleNavigationOffRoute((OffRouteActionArgs)args);
                }
                else if (args is WalkDelayActionArgs)
                {
                    HandleWalkDelay((WalkDelayActionArgs)args);
                }
                else if (args is BetterTripFoundActionArgs)
                {
                    HandleBetterTripFound((BetterTripFoundActionArgs)args);
                }
                else if (args is LocationStatusActionArgs)
                {
                    HandleLocationUpdate((LocationStatusActionArgs)args);
                }
                else if (args is RealtimeStatusActionArgs)
                {
                    HandleRealtimeStatusUpdate((RealtimeStatusActionArgs)args);
                }
                else if (args is VehiclesUpdatedActionArgs vehiclesUpdatedEvent)
                {
                    HandleVehicleFound(vehiclesUpdatedEvent);
                }
            }
        }

        /// <summary>
        /// Forwards the engine's vehicle list unchanged to the listener.
        /// </summary>
        private void HandleVehicleFound(VehiclesUpdatedActionArgs e)
        {
            var command = new EvletroCommand(EvletroCommandAction.NAVIGATION_UPDATE_VEHICLES);
            command.SetParameter(EvletroCommandParameter.NAVIGATION_VEHICLES, e.Vehicles);

            ControllerListener?.OnCommandTriggered(this, command);
        }

        /// <summary>
        /// Passes the whole args object to the page, which updates its own display. This class does
        /// not store the new event here; UpdateTripEvent does.
        /// </summary>
        private void HandleNewTripEvent(NewTripEventActionArgs args)
        {
            var command = new EvletroCommand(EvletroCommandAction.NAVIGATION_NEW_TRIPEVENT);
            command.SetParameter(EvletroCommandParameter.NAVIGATION_NEW_TRIPEVENT, args);

            ControllerListener?.OnCommandTriggered(this, command);
        }

        /// <summary>
        /// A PT_MISSED_EXIT whose event time is still in the future (both values in milliseconds
        /// from DateTimeHelper.Now) is treated as "did the user board at all". Every other reason,
        /// or a time already passed, gets the standard completion question.
        /// </summary>
        private void HandleManualConfirmation(ManualConfirmationRequiredActionArgs args)
        {

            var tripEvent = args.CurrentTripEvent;

            if (args.Reason.Equals(ManualConfirmationReason.PT_MISSED_EXIT) && DateTimeHelper.Now() < tripEvent.Time)
            {
                HandleDidYouEnterAtAllManualConfirmation(args);
            }
            else
            {
                HandleStandardManualConfirmation(args);
            }

            EvletroLogger.i("Navigation: User confirmation required for: " + tripEvent.CurrentAction);
        }

        /// <summary>
        /// Yes snoozes the question with a growing delay. No treats the boarding before the missed
        /// exit as not done and offers replanning options for it.
        /// </summary>
        private void HandleDidYouEnterAtAllManualConfirmation(ManualConfirmationRequiredActionArgs args)
        {
            var tripEvent = args.CurrentTripEvent;

            string dialogText = NavigationUITextHelper.GetAskForDidYouEnterVehicleText(tripEvent);

            var buttonYes = new NavigationAvatarAction();
            buttonYes.Label = I18n.Get("Yes");
            buttonYes.Action = () =>
            {
                // A repeated Yes for the same event moves one step up the list. Example: the first
                // Yes gives index 0 (60000), the second 1 (120000), the third 2 (300000), and
                // later answers stay at 300000.
                if (_escalationParameters != null && _escalationParameters.TripEvent.Equals(tripEvent))
                {
                    if (_escalationParameters.CurrentEscalationIndex < DidYouEnterVehicleEscalationParameters.EscalationSteps.Count - 1)
                    {
                        _escalationParameters.CurrentEscalationIndex++;
                    }
                }
                else
                {
                    // A first answer, or an answer for a different event, starts over at the
                    // shortest step.
                    _escalationParameters = new DidYouEnterVehicleEscalationParameters()
                    {
                        TripEvent = tripEvent,
                        CurrentEscalationIndex = 0
                    };
                }

                // nextPos is the delay handed to the engine before it asks again. The time limit
                // below can still shorten or replace it.
                long nextPos = DidYouEnterVehicleEscalationParameters.EscalationSteps[_escalationParameters.CurrentEscalationIndex];

                // Milliseconds left until one minute before the time of the trip event asked about.
                // Example: 200000 ms away gives 140000 ms, which trims a 300000 ms step to 140000.
                long timeUntilForcedExit = tripEvent.Time - DateTimeHelper.Now() - 60000L;

                // The event is less than a minute away, or already past. Example: 30000 ms left
                // gives -30000, so the delay becomes a flat 60000.
                if (timeUntilForcedExit < 0)
                {
                    nextPos = 60000L;
                }
                else if (timeUntilForcedExit < nextPos)
                {
                    nextPos = timeUntilForcedExit;
                }

                // Both engine paths take the same delay and the original reason, so the engine can
                // tell which confirmation was snoozed.
                if (AppConfig.Instance.EnableNavigationAsAService)
                {
                    _navigationControllerInterface.SetUserKnowsBetterStatus(nextPos, args.Reason);
                }
                else
                {
                    _navigationController.UserInput.SetUserKnowsBetterStatus(nextPos, args.Reason);
                }
            };

            var buttonNo = new NavigationAvatarAction();
            buttonNo.Label = I18n.Get("No");
            // Predecessor is the event before the missed exit, so HandleManualConformationDenied
            // builds its options for that event instead of the exit.
            buttonNo.Action = () => { HandleManualConformationDenied(tripEvent.Predecessor); };

            var actionList = new List<NavigationAvatarAction>() { buttonYes, buttonNo };

            ShowDialog(dialogText, actionList, args.Severity);
        }

        /// <summary>
        /// Yes advances the engine, No starts replanning for this event, and the third button
        /// snoozes the question for one minute.
        /// </summary>
        private void HandleStandardManualConfirmation(ManualConfirmationRequiredActionArgs args)
        {
            var tripEvent = args.CurrentTripEvent;

            string dialogText = NavigationUITextHelper.GetAskForTripEventCompletionText(tripEvent);

            var buttonYes = new NavigationAvatarAction();
            buttonYes.Label = I18n.Get("Yes");
            buttonYes.Action = () => { ForceNextTripEvent(); };

            var buttonNo = new NavigationAvatarAction();
            buttonNo.Label = I18n.Get("No");
            buttonNo.Action = () => { HandleManualConformationDenied(tripEvent); };

            var actionList = new List<NavigationAvatarAction>() { buttonYes, buttonNo };

            var buttonMore = new NavigationAvatarAction();
            buttonMore.Label = I18n.Get("Navigation_Confirmation_NotYet_Option");
            buttonMore.Action = () =>
            {
                const long MINUTE_IN_MS = 60000;

                if (AppConfig.Instance.EnableNavigationAsAService)
                {
                    // Passes the enum's default value instead of args.Reason, unlike the snooze in
                    // the did-you-enter dialog.
                    _navigationControllerInterface.SetUserKnowsBetterStatus(MINUTE_IN_MS, default(ManualConfirmationReason));
                }
                else
                {
                    _navigationController.UserInput.SetUserKnowsBetterStatus(MINUTE_IN_MS, default(ManualConfirmationReason));
                }
            };
            actionList.Add(buttonMore);

            ShowDialog(dialogText, actionList, args.Severity, NavigationAvatarView.ActionViewOrientation.Vertical);
        }

        /// <summary>
        /// Makes sure the engine has a current event before announcing the next one; a null
        /// _currentTripEvent means none has arrived since the last restart. Walking events produce
        /// no dialog.
        /// </summary>
        private void HandleApproachingTripEvent(ApproachingTripEventActionArgs args)
        {
            if (_currentTripEvent == null)
            {
                ForceNextTripEvent();
            }

            TripEvent newTripEvent = args.NewTripEvent;

            if (newTripEvent.CurrentAction.Equals(TripEvent.Action.WALK))
            {
                return;
            }

            string dialogText = NavigationUITextHelper.GetApproachingTripEventText(newTripEvent);

            var buttonYes = new NavigationAvatarAction();
            buttonYes.Label = I18n.Get("Confirm");
            buttonYes.Action = () => { };

            var actionList = new List<NavigationAvatarAction>() { buttonYes };

            // The last argument sets autoClose, so this note can close without user input. The
            // single Confirm button does nothing.
            ShowDialog(dialogText, actionList, args.Severity, NavigationAvatarView.ActionViewOrientation.Horizontal, true);

            EvletroLogger.i("Navigation: Approaching trip event" + newTripEvent.CurrentAction);
        }

        /// <summary>
        /// The new trip is adopted before the user sees the dialog, so Trip already holds it when
        /// the dialog text is built and the page redraws.
        /// </summary>
        private void HandleTripNeedsChanges(TripNeedsChangesActionArgs args)
        {
            UpdateTripOnTheFly(args.NewTrip);

            string dialogText = NavigationUITextHelper.GetTripNeedsChangedText(args);

            var buttonYes = new NavigationAvatarAction();
            buttonYes.Label = I18n.Get("Confirm");
            buttonYes.Action = () => { };

            var actionList = new List<NavigationAvatarAction>() { buttonYes };

            ShowDialog(dialogText, actionList, args.Severity, NavigationAvatarView.ActionViewOrientation.Horizontal, true);

            EvletroLogger.i("Navigation: Trip needs changed" + args.CurrentTrip?.ToString());
        }

        /// <summary>
        /// The same args type reports both leaving and rejoining the route. IsOffRoute selects a
        /// two-choice dialog or a self-closing notice.
        /// </summary>
        private void HandleNavigationOffRoute(OffRouteActionArgs args)
        {
            string dialogText = NavigationUITextHelper.GetOffRouteText(args);

            var actionList = new List<NavigationAvatarAction>();

            if (args.IsOffRoute)
            {
                var buttonDoNothing = new NavigationAvatarAction();
                buttonDoNothing.Label = I18n.Get("Navigation_OffRoute_DoNothing");
                buttonDoNothing.Action = () => { };

                var buttonReroute = new NavigationAvatarAction();
                buttonReroute.Label = I18n.Get("Navigation_OffRoute_Reroute");
                // Rerouting starts a fresh trip request from the user's current position to
                // Destination.
                buttonReroute.Action = () => { CalculateTripFromCurrenPosition(); };

                actionList.Add(buttonDoNothing);
                actionList.Add(buttonReroute);

                ShowDialog(dialogText, actionList, args.Severity, NavigationAvatarView.ActionViewOrientation.Vertical, true);

                EvletroLogger.i("Navigation: Currrently off route");
            }
            else
            {
                var buttonYes = new NavigationAvatarAction();
                buttonYes.Label = I18n.Get("Confirm");
                buttonYes.Action = () => { };

                actionList.Add(buttonYes);

                ShowDialog(dialogText, actionList, args.Severity, NavigationAvatarView.ActionViewOrientation.Horizontal, true);

                EvletroLogger.i("Navigation: Back on route");
            }
        }

        /// <summary>
        /// No autoClose here, and Confirm cancels navigation, so navigation ends only after the
        /// user acknowledges.
        /// </summary>
        private void HandleTripNotFeasible(TripNotFeasibleAnymoreActionArgs args)
        {
            string dialogText = NavigationUITextHelper.GetTripNotFeasibleText(args);


            var buttonYes = new NavigationAvatarAction();
            buttonYes.Label = I18n.Get("Confirm");
            buttonYes.Action = () => { TriggerCancelNavigation(); };

            var actionList = new List<NavigationAvatarAction>() { buttonYes };

            ShowDialog(dialogText, actionList, args.Severity);

            EvletroLogger.i("Navigation: Trip not feasible anymore" + args.CurrentTrip?.ToString());
        }

        private void HandleWalkDelay(WalkDelayActionArgs args)
        {
            string dialogText = NavigationUITextHelper.GetWalkDelayedText();

            var buttonYes = new NavigationAvatarAction();
            buttonYes.Label = I18n.Get("Confirm");
            buttonYes.Action = () => { };

            var actionList = new List<NavigationAvatarAction>() { buttonYes };

            ShowDialog(dialogText, actionList, args.Severity, NavigationAvatarView.ActionViewOrientation.Horizontal, true);

            EvletroLogger.i("Navigation: Please hurry up to catch destination of footwalk");
        }


        /// <summary>
        /// The dialog text is built from the old Trip before RestartWithNewTrip overwrites it, so
        /// the two trips can be compared. Moving RestartWithNewTrip above it would compare the new
        /// trip with itself.
        /// </summary>
        private void HandleBetterTripFound(BetterTripFoundActionArgs args)
        {
            EvletroLogger.i("Navigation: Better trip found");
            Trip newTrip = args.NewTrip;

            var buttonYes = new NavigationAvatarAction();
            buttonYes.Label = I18n.Get("Confirm");
            buttonYes.Action = () => { };

            var actionList = new List<NavigationAvatarAction>() { buttonYes };

            string dialogText = NavigationUITextHelper.GetBetterTripFoundText(Trip, newTrip);

            ShowDialog(dialogText, actionList, args.Severity, NavigationAvatarView.ActionViewOrientation.Horizontal, true);

            NavigationStartType startType;
            // If the current event is an exit, the user is riding a vehicle, so the new trip
            // starts inside its first vehicle.
            if (TripEvent.IsExitEvent(_currentTripEvent))
            {
                startType = NavigationStartType.INSIDE_FIRST_VEHICLE;
            }
            else
            {
                startType = NavigationStartType.DEFAULT;
            }

            RestartWithNewTrip(newTrip, startType);

        }

        /// <summary>
        /// Forwards only the availability flag, so the page can show GPS status.
        /// </summary>
        private void HandleLocationUpdate(LocationStatusActionArgs args)
        {
            var command = new EvletroCommand(EvletroCommandAction.NAVIGATION_UPDATE_GPS_STATUS);
            command.SetParameter(EvletroCommandParameter.NAVIGATION_GPS_STATUS, args.LocationAvailable);

            ControllerListener?.OnCommandTriggered(this, command);
        }

        /// <summary>
        /// Same pattern as HandleLocationUpdate, for real-time data availability.
        /// </summary>
        private void HandleRealtimeStatusUpdate(RealtimeStatusActionArgs args)
        {
            var command = new EvletroCommand(EvletroCommandAction.NAVIGATION_UPDATE_REALTIME_STATUS);
            command.SetParameter(EvletroCommandParameter.NAVIGATION_REALTIME_STATUS, args.RealtimeAvailable);

            ControllerListener?.OnCommandTriggered(this, command);
        }

        /// <summary>
        /// Stops the engine with false (StopNavigationController passes true) and then offers ways
        /// to replan, chosen by the kind of event the user denied. Enter events offer another
        /// vehicle, the same stop or another place. Exit events offer an earlier exit (only when
        /// child events exist), staying aboard or another place. All other events offer only
        /// another place.
        /// </summary>
        private void HandleManualConformationDenied(TripEvent tripEvent)
        {
            EvletroLogger.d("Navigation: Manual confirmation denied.");
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface?.Stop(false);
            }
            else
            {
                _navigationController?.Stop(false);
            }

            string dialogText = I18n.Get("Navigation_Confirmation_Dialog_Text_Option");
            var actionList = new List<NavigationAvatarAction>();

            if (TripEvent.IsEnterEvent(tripEvent))
            {
                var buttonAnotherVehicle = new NavigationAvatarAction();
                buttonAnotherVehicle.Label = NavigationUITextHelper.GetUserEnteredAnotherVehicle(tripEvent);
                // Lists departures at the boarding stop so the user can pick the vehicle actually
                // taken.
                buttonAnotherVehicle.Action = () => { StartDepartureRequest(tripEvent.Location); };

                var buttonSamePlace = new NavigationAvatarAction();
                buttonSamePlace.Label = NavigationUITextHelper.GetUserSamePlaceText(tripEvent);
                // Plans a new trip from the stop of the denied boarding to Destination.
                buttonSamePlace.Action = () => { StartTripRequest(tripEvent.Location, Destination); };

                var buttonOtherPlace = new NavigationAvatarAction();
                buttonOtherPlace.Label = I18n.Get("Navigation_Confirmation_Other_Place_Option");
                buttonOtherPlace.Action = () => { PushToStopFinderPage(); };

                actionList = new List<NavigationAvatarAction>() { buttonAnotherVehicle, buttonSamePlace, buttonOtherPlace };
            }
            else if (TripEvent.IsExitEvent(tripEvent))
            {
                var buttonExitedEarlier = new NavigationAvatarAction();
                buttonExitedEarlier.Label = I18n.Get("Navigation_Confirmation_Exited_Earlier_Option");
                buttonExitedEarlier.Action = () =>
                {
                    // Child events carry the intermediate stops of this ride. Their locations
                    // become the choices on the user input page.
                    List<Odv> stopList = new List<Odv>();
                    foreach (TripEvent childTripEvent in tripEvent.ChildEvents)
                    {
                        stopList.Add(childTripEvent.Location);
                    }

                    PushToUserInputPage(stopList);
                };

                var buttonStayedInTheVehicle = new NavigationAvatarAction();
                buttonStayedInTheVehicle.Label = I18n.Get("Navigation_Confirmation_Same_Vehicle_Option");
                buttonStayedInTheVehicle.Action = () =>
                {
                    int partialTripIndex = tripEvent.PartialTripIndex;
                    // PartialTripIndex selects the leg in Trip, so Trip must still be the trip
                    // this event came from. Its trip code and the event's line identify the
                    // vehicle the user stayed on.
                    string tripCode = Trip.PartialTrips[partialTripIndex].TripCode;
                    StartTripRequestFromVehicle(tripEvent.Line.EfaLineID, tripCode, Destination);
                };

                var buttonOtherPlace = new NavigationAvatarAction();
                buttonOtherPlace.Label = I18n.Get("Navigation_Confirmation_Other_Place_Option");
                buttonOtherPlace.Action = () => { PushToStopFinderPage(); };

                // The null-conditional makes a null ChildEvents count as none, so "exited earlier"
                // appears only when there are intermediate stops to pick from.
                if (tripEvent.ChildEvents?.Count > 0)
                {
                    actionList = new List<NavigationAvatarAction>() { buttonExitedEarlier, buttonStayedInTheVehicle, buttonOtherPlace };
                }
                else
                {
                    actionList = new List<NavigationAvatarAction>() { buttonStayedInTheVehicle, buttonOtherPlace };
                }
            }
            else if (tripEvent.CurrentAction.Equals(TripEvent.Action.WALK_ARRIVE))
            {
                var buttonOtherPlace = new NavigationAvatarAction();
                buttonOtherPlace.Label = I18n.Get("Navigation_Confirmation_Other_Place_Option");
                buttonOtherPlace.Action = () => { PushToStopFinderPage(); };

                actionList = new List<NavigationAvatarAction>() { buttonOtherPlace };
            }
            else
            {
                var buttonOtherPlace = new NavigationAvatarAction();
                buttonOtherPlace.Label = I18n.Get("Navigation_Confirmation_Other_Place_Option");
                buttonOtherPlace.Action = () => { PushToStopFinderPage(); };

                actionList = new List<NavigationAvatarAction>() { buttonOtherPlace };
            }

            // Every branch above assigns a non-empty list, so the dialog is shown in each case
            // with CriticalChange severity.
            if (actionList.Count > 0)
            {
                ShowDialog(dialogText, actionList, NavigationEventSeverity.CriticalChange, NavigationAvatarView.ActionViewOrientation.Vertical);
            }
        }

        /// <summary>
        /// Builds the buttons for manually steering navigation without showing a dialog, so the
        /// caller decides where to place them. A null event, or one that is not a walk arrival,
        /// boarding or exit, gives an empty list.
        /// </summary>
        public List<NavigationAvatarAction> GetManualUserActions(TripEvent tripEvent)
        {
            List<NavigationAvatarAction> actionList = new List<NavigationAvatarAction>();

            if (tripEvent == null)
            {
                return actionList;
            }

            if (TripEvent.Action.WALK_ARRIVE.Equals(tripEvent.CurrentAction))
            {
                var buttonWalkEnded = new NavigationAvatarAction();
                buttonWalkEnded.Label = NavigationUITextHelper.GetUserFinishedFootwalkText(tripEvent);
                buttonWalkEnded.Action = () => { ForceNextTripEvent(); };
                actionList.Add(buttonWalkEnded);

                // Staying aboard is only offered when the walk follows an exit, because only then
                // is there a vehicle and line to continue on.
                if (tripEvent.Predecessor != null && TripEvent.IsExitEvent(tripEvent.Predecessor))
                {
                    var buttonStayInVehicle = new NavigationAvatarAction();
                    buttonStayInVehicle.Label = NavigationUITextHelper.GetUserStayedInVehicleText(tripEvent.Predecessor);
                    buttonStayInVehicle.Action = () =>
                    {
                        int partialTripIndex = tripEvent.Predecessor.PartialTripIndex;
                        // Uses the predecessor's leg, the exit the user would have taken, not the
                        // walk's own PartialTripIndex.
                        string tripCode = Trip.PartialTrips[partialTripIndex].TripCode;
                        StartTripRequestFromVehicle(tripEvent.Predecessor.Line.EfaLineID, tripCode, Destination);
                    };
                    actionList.Add(buttonStayInVehicle);
                }
            }
            else if (TripEvent.IsEnterEvent(tripEvent))
            {
                var buttonEnteredVehicle = new NavigationAvatarAction();
                buttonEnteredVehicle.Label = NavigationUITextHelper.GetUserEnteredVehicleText(tripEvent);
                buttonEnteredVehicle.Action = () => { ForceNextTripEvent(); };

                var buttonEnteredAnotherVehicle = new NavigationAvatarAction();
                buttonEnteredAnotherVehicle.Label = NavigationUITextHelper.GetUserEnteredAnotherVehicleText(tripEvent);
                buttonEnteredAnotherVehicle.Action = () => { StartDepartureRequest(tripEvent.Location); };

                var buttonAnotherPlace = new NavigationAvatarAction();
                buttonAnotherPlace.Label = NavigationUITextHelper.GetUserAnotherPlaceText(tripEvent);
                buttonAnotherPlace.Action = () => { PushToStopFinderPage(); };

                actionList.Add(buttonEnteredVehicle);
                actionList.Add(buttonEnteredAnotherVehicle);
                actionList.Add(buttonAnotherPlace);
            }
            else if (TripEvent.IsExitEvent(tripEvent))
            {
                var buttonExitVehicle = new NavigationAvatarAction();
                buttonExitVehicle.Label = NavigationUITextHelper.GetUserExitVehicleText(tripEvent);
                buttonExitVehicle.Action = () => { ForceNextTripEvent(); };

                var buttonStayInVehicle = new NavigationAvatarAction();
                buttonStayInVehicle.Label = NavigationUITextHelper.GetUserStayedInVehicleText(tripEvent);
                buttonStayInVehicle.Action = () =>
                {
                    int partialTripIndex = tripEvent.PartialTripIndex;
                    string tripCode = Trip.PartialTrips[partialTripIndex].TripCode;
                    StartTripRequestFromVehicle(tripEvent.Line.EfaLineID, tripCode, Destination);
                };

                var buttonAnotherPlace = new NavigationAvatarAction();
                buttonAnotherPlace.Label = NavigationUITextHelper.GetUserAnotherPlaceText(tripEvent);
                buttonAnotherPlace.Action = () => { PushToStopFinderPage(); };

                var buttonYouDidNotEnterAtAll = new NavigationAvatarAction();
                buttonYouDidNotEnterAtAll.Label = NavigationUITextHelper.GetUserDidNotEnterVehicle(tripEvent);
                // Means the boarding before this exit never happened, so it goes through the same
                // denial flow as No in the did-you-enter dialog.
                buttonYouDidNotEnterAtAll.Action = () => { HandleManualConformationDenied(tripEvent.Predecessor); };

                actionList.Add(buttonExitVehicle);
                actionList.Add(buttonStayInVehicle);
                actionList.Add(buttonAnotherPlace);
                actionList.Add(buttonYouDidNotEnterAtAll);
            }

            return actionList;
        }

        /// <summary>
        /// Packs text, buttons, severity, layout and autoClose into one parameter object and sends
        /// it as SHOW_DIALOG. The listener renders it and runs a button's Action when it is tapped.
        /// </summary>
        private void ShowDialog(string dialogText, List<NavigationAvatarAction> actions, NavigationEventSeverity severity, NavigationAvatarView.ActionViewOrientation orientation = NavigationAvatarView.ActionViewOrientation.Horizontal, bool autoClose = false)
        {
            var command = new EvletroCommand(EvletroCommandAction.SHOW_DIALOG);
            NavigationAvatarViewParameters parameters = new NavigationAvatarViewParameters()
            {
                Text = dialogText,
                Actions = actions,
                AutoClose = autoClose,
                Severity = severity,
                ActionOrientation = orientation
            };
            command.SetParameter(EvletroCommandParameter.DIALOGPARAMETERS, parameters);

            ControllerListener?.OnCommandTriggered(this, command);
        }

        /// <summary>
        /// Reroutes from the user's position. A position no older than 15 s is resolved to an
        /// address at once; otherwise one fine fix is requested with a 30 s limit plus a separate
        /// timeout task. Both paths end in OnPositionResolvedForNewTrip or an error dialog.
        /// </summary>
        private void CalculateTripFromCurrenPosition()
        {
            // Passes ShowPleaseWait a callback that alerts a GPS timeout and cancels navigation.
            ShowPleaseWait(async obj =>
            {
                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Navigation_Error_GPSTimeout"), I18n.Get("Confirm"));

                TriggerCancelNavigation();
            });

            var lastPositionTimestamp = NavigationLocationManager.LastUnsnappedDeterminedPosition?.TimeStamp;
            // Example: with Now at 1000000 ms the limit is 985000, so a fix stamped 990000 is
            // fresh and one stamped 980000 is not.
            var maxPosAge = DateTimeHelper.Now() - 15000L;
            // IF the last known valid position is no older than 15s, directly use the position for the trip!
            if (lastPositionTimestamp > maxPosAge && lastPositionTimestamp != null)
            {
                // Handlers are attached before the resolve call so that a quick result or error is
                // not missed.
                _locationManager.OnPositionResolved += OnPositionResolvedForNewTrip;
                _locationManager.OnPositionError += OnPositionErrorForNewTrip;
                _locationManager.ResolvePositionToAddress(NavigationLocationManager.LastUnsnappedDeterminedPosition);
            }
            // Otherwise we first need to resolve a position. If no positions could be resolved we show a dialog.
            else
            {
                _locationManager.OnPositionError += OnPositionErrorForNewTrip;
                _locationManager.OnPositionAquired += OnPositionAquiredForNewTrip;
                _locationManager.GetLocationOnce(EvletroDesiredAccuracy.FINE, TimeSpan.FromMilliseconds(30000d));
                // Independent 30 s timeout. If a position arrives first, the token cancels
                // Task.Delay, which throws inside the task, so the cleanup and alert below do not
                // run.
                _getPositionTimeoutTask = Task.Run(async () =>
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(30000), _cancellationTokenSource.Token);
                    // Detaches the handlers first so a late position cannot start a trip request
                    // after the timeout alert.
                    DeRegisterFromLocationManagerForNewTrip();
                    HidePleaseWait();
                    // DisplayAlert must run on the UI thread, and this code runs on a pool thread
                    // from Task.Run.
                    MainThreadHelper.InvokeOnMainThread(async () =>
                    {
                        await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Navigation_Error_GPSTimeout"), I18n.Get("Confirm"));

                        TriggerCancelNavigation();
                    });

                });
            }
        }

        /// <summary>
        /// Detaches all three reroute handlers at once. Detaching a handler that is not attached
        /// has no effect, so this is safe to call from any stage.
        /// </summary>
        private void DeRegisterFromLocationManagerForNewTrip()
        {
            _locationManager.OnPositionResolved -= OnPositionResolvedForNewTrip;
            _locationManager.OnPositionError -= OnPositionErrorForNewTrip;
            _locationManager.OnPositionAquired -= OnPositionAquiredForNewTrip;
        }

        /// <summary>
        /// Stops the timeout task, then swaps the acquired handler for the resolved one before
        /// resolving, so the next step arrives at OnPositionResolvedForNewTrip. The error handler
        /// stays attached for the resolve step.
        /// </summary>
        private void OnPositionAquiredForNewTrip(object sender, EvletroPosition e)
        {

            if (_getPositionTimeoutTask != null && !_getPositionTimeoutTask.IsCompleted)
            {
                _cancellationTokenSource.Cancel();
            }

            _locationManager.OnPositionAquired -= OnPositionAquiredForNewTrip;

            // Resolve the Position to use it as origin in the _tripHelper
            _locationManager.OnPositionResolved += OnPositionResolvedForNewTrip;
            _locationManager.ResolvePositionToAddress(e);
        }

        /// <summary>
        /// Maps the failure to a message: missing GPS, timeout, no network, address resolving, or a
        /// server error. Location error types are checked before the HTTP status, and every branch
        /// detaches the handlers and cancels navigation through ShowDialogAndCancelNavigation.
        /// </summary>
        private void OnPositionErrorForNewTrip(object sender, LocationManagerArgs e)
        {
            HidePleaseWait();

            if (e.LocationErrorType.Equals(LocationErrorType.ProviderError) || e.LocationErrorType.Equals(LocationErrorType.LocationDisabledInSystem))
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_NoGPS"));
            }
            else if (e.LocationErrorType.Equals(LocationErrorType.Timeout))
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_GPSTimeout"));
            }
            else if (e.EvletroHttpStatus.Equals(EvletroHttpStatus.NoNetworkAvailable))
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_NoNetwork"));
            }
            else if (e.LocationErrorType.Equals(LocationErrorType.OdvResolvingError))
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_OdvResolving"));
            }
            else if (!e.EvletroHttpStatus.Equals(EvletroHttpStatus.NotDefined))
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_Server"));
            }
            else
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_Server"));
            }
        }

        /// <summary>
        /// Ends every failed reroute. Handlers are detached first, then the alert is shown on the
        /// UI thread, and navigation is cancelled only after the user dismisses it.
        /// </summary>
        private void ShowDialogAndCancelNavigation(string message)
        {
            DeRegisterFromLocationManagerForNewTrip();

            MainThreadHelper.InvokeOnMainThread(async () =>
            {
                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), message, I18n.Get("Confirm"));

                TriggerCancelNavigation();
            });
        }

        /// <summary>
        /// The resolved address becomes the origin of a Default trip request to Destination.
        /// Handlers are detached first so no further location events arrive.
        /// </summary>
        private void OnPositionResolvedForNewTrip(object sender, Odv e)
        {
            EvletroLogger.d("Navigation: Position resolved");

            DeRegisterFromLocationManagerForNewTrip();

            StartTripRequest(e, Destination);
        }



        /// <summary>
        /// Passes true, while the denial flow passes false.
        /// </summary>
        public void StopNavigationController()
        {
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface?.Stop(true);
            }
            else
            {
                _navigationController?.Stop(true);
            }
        }

        /// <summary>
        /// The listener performs the cancellation; this class only sends NAVIGATION_CANCEL.
        /// </summary>
        private void TriggerCancelNavigation()
        {
            var command = new EvletroCommand(EvletroCommandAction.NAVIGATION_CANCEL);

            ControllerListener?.OnCommandTriggered(this, command);
        }


        /// <summary>
        /// Plans from inside the vehicle of the chosen departure, using its line and trip code.
        /// StartTripRequestFromVehicle shows its own wait callback, replacing this one.
        /// </summary>
        public void StartTripRequest(Departure departure)
        {
            ShowPleaseWait(async obj =>
            {
                _tripHelper?.Abort();

                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Navigation_Reroute_NoTrips"), I18n.Get("Confirm"));

                TriggerCancelNavigation();
            });

            StartTripRequestFromVehicle(departure.Line.EfaLineID, departure.TripCode, Destination);
        }

        /// <summary>
        /// Marks the request as Default so the result restarts with NavigationStartType.DEFAULT.
        /// The wait callback aborts the running request, alerts that no trips were found and
        /// cancels navigation.
        /// </summary>
        public void StartTripRequest(Odv origin, Odv destination)
        {
            _currentTripRequestType = TripRequestType.Default;

            ShowPleaseWait(async obj =>
            {
                _tripHelper?.Abort();

                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Navigation_Reroute_NoTrips"), I18n.Get("Confirm"));

                TriggerCancelNavigation();
            });
            // Extra request parameters passed as is to TripHelper.
            var initialValues = new Dictionary<string, string>()
            {
                {"calcOneDirection", "1"},
                {"realDesc", "2"}
            };

            // The helper is created once with this object as listener and reused by later
            // requests.
            if (_tripHelper == null)
            {
                _tripHelper = new TripHelper(this);
            }
            _tripHelper.RequestTrips(origin.Copy(), destination.Copy(), DateTimeHelper.Now(), false, null, 1, null, null, initialValues);

        }

        public void StartTripRequestFromVehicle(string efaLineId, string tripCode, Odv destination)
        {
            ShowPleaseWait(async obj =>
            {
                _tripHelper?.Abort();

                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Navigation_Reroute_NoTrips"), I18n.Get("Confirm"));

                TriggerCancelNavigation();
            });

            // The type is set before RequestTrips, so OnTripRequestFinished sees FromVehicle and
            // starts inside the first vehicle.
            _currentTripRequestType = TripRequestType.FromVehicle;

            Odv originFromVehicle = new Odv();
            // The origin is a vehicle ride identified by line and trip code, not a place.
            originFromVehicle.SetAsTrip(efaLineId, tripCode);

            if (_tripHelper == null)
            {
                _tripHelper = new TripHelper(this);
            }
            _tripHelper.RequestTrips(originFromVehicle.Copy(), destination.Copy(), DateTimeHelper.Now(), false, null, 1, null, null, null);

        }

        public void StartDepartureRequest(Odv departurePoint)
        {
            _departureList?.Clear();

            ShowPleaseWait(async obj =>
            {
                _departureHelper?.Abort();

                await Application.Current.MainPage.DisplayAlert(I18n.Get("Information"), I18n.Get("Navigation_Reroute_NoDepartures"), I18n.Get("Confirm"));

                TriggerCancelNavigation();
            });

            // Go 11 minutes into the past
            long time = DateTimeHelper.Now() - 11 * 60 * 1000;

            // Asks for a 10-minute window of departures, starting from the time computed above.
            Dictionary<string, List<string>> customParameters = new Dictionary<string, List<string>>
            {
                {"depSpanMinutes", new List<string>() { "10" }}
            };

            if (_departureHelper == null)
            {
                _departureHelper = new DepartureHelper(this);
            }
            _departureHelper.RequestDepartures(departurePoint, time, false, null, customParameters);
        }

        /// <summary>
        /// Entry point for the stop finder page: plans from the chosen stop to Destination as a
        /// Default request.
        /// </summary>
        public void OdvSelectedFromStopFinder(Odv odv)
        {
            StartTripRequest(odv, Destination);
        }

        /// <summary>
        /// Clears the saved navigation parameters and _currentTripEvent, so the next approaching
        /// event makes the engine advance first. It then stores the trip, tells the page, and hands
        /// the trip to the engine with the given start type.
        /// </summary>
        public void RestartWithNewTrip(Trip trip,NavigationStartType navigationStartType)
        {
            EvletroLogger.d("Navigation: Restarting with new trip...");

            GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NavigationKeys.NavigationCurrentParameters, new CurrentNavigationParameters());

            _currentTripEvent = null;

            Trip = trip;

            var command = new EvletroCommand(EvletroCommandAction.NAVIGATION_RESTART_WITH_NEW_TRIP);
            command.SetParameter(EvletroCommandParameter.TRIP, trip);

            ControllerListener?.OnCommandTriggered(this, command);

            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface?.UpdateTrip(trip, navigationStartType);
            }
            else
            {
                _navigationController?.UpdateTrip(trip, navigationStartType);
            }
        }

        /// <summary>
        /// Forwards the shown dialog's parameters to the engine's own logging.
        /// </summary>
        internal void LogAvatarDialog(NavigationAvatarViewParameters parameters)
        {
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface.LogAvatarDialog(parameters);
            }
            else
            {
                _navigationController.LogAvatarDialog(parameters);
            }
            
        }

        /// <summary>
        /// Unlike RestartWithNewTrip, it keeps the saved parameters and the current trip event and
        /// updates the engine without a start type. The page receives the same restart command.
        /// </summary>
        public void UpdateTripOnTheFly(Trip trip)
        {
            Trip = trip;

            var command = new EvletroCommand(EvletroCommandAction.NAVIGATION_RESTART_WITH_NEW_TRIP);
            command.SetParameter(EvletroCommandParameter.TRIP, trip);

            ControllerListener?.OnCommandTriggered(this, command);


            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface?.UpdateTrip(trip);
            }
            else
            {
                _navigationController?.UpdateTrip(trip);
            }
        }


        /// <summary>
        /// The engine's current event, kept for HandleApproachingTripEvent and
        /// HandleBetterTripFound. childIndex is not stored.
        /// </summary>
        public void UpdateTripEvent(TripEvent tripEvent, int childIndex)
        {
            _currentTripEvent = tripEvent;
        }

        /// <summary>
        /// Opened in navigation mode, the stop finder later returns through
        /// OdvSelectedFromStopFinder.
        /// </summary>
        public void PushToStopFinderPage()
        {
            StopFinderPage stopFinderPage = new StopFinderPage(StopFinderPageController.USAGETYPE_NAVIGATION);
            NavigationManager.Instance.PushAsync(stopFinderPage);
        }

        #endregion

        #region NavigationUserInputPage

        /// <summary>
        /// Lets the user pick the stop where they actually got off.
        /// </summary>
        private void PushToUserInputPage(List<Odv> stopList)
        {
            NavigationUserInputPage navigationUserInputPage = new NavigationUserInputPage(stopList);
            NavigationManager.Instance.PushAsync(navigationUserInputPage);
        }

        /// <summary>
        /// Lets the user pick the departure actually boarded. Its result can come back through
        /// StartTripRequest(Departure).
        /// </summary>
        private void PushToUserInputPage(List<Departure> departureList)
        {
            NavigationUserInputPage navigationUserInputPage = new NavigationUserInputPage(departureList);
            NavigationManager.Instance.PushAsync(navigationUserInputPage);
        }

        /// <summary>
        /// Like the other Force methods, it needs RegisterToNavigationController to have run; the
        /// in-process engine takes these calls through its UserInput object.
        /// </summary>
        public void ForceNextTripEvent()
        {
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface.ForceNextTripEvent();
            }
            else
            {
                _navigationController.UserInput.ForceNextTripEvent();
            }
        }

        public void ForcePreviousTripEvent()
        {
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface.ForcePreviousTripEvent();
            }
            else
            {
                _navigationController.UserInput.ForcePreviousTripEvent();
            }
        }

        public void ForceNextChildTripEvent()
        {
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface.ForceNextChildTripEvent();
            }
            else
            {
                _navigationController.UserInput.ForceNextChildTripEvent();
            }
        }

        public void ForcePreviousChildTripEvent()
        {
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface.ForcePreviousChildTripEvent();
            }
            else
            {
                _navigationController.UserInput.ForcePreviousChildTripEvent();
            }
        }

        /// <summary>
        /// True only for ENTER_VEHICLE and ENTER_DRIVING; false for null.
        /// </summary>
        private bool IsEnterTripEvent(TripEvent tripEvent)
        {
            if (tripEvent == null) return false;

            if (TripEvent.Action.ENTER_VEHICLE.Equals(tripEvent.CurrentAction) ||
                    TripEvent.Action.ENTER_DRIVING.Equals(tripEvent.CurrentAction))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only for EXIT_VEHICLE and EXIT_DRIVING; false for null.
        /// </summary>
        private bool IsExitTripEvent(TripEvent tripEvent)
        {
            if (tripEvent == null) return false;

            if (TripEvent.Action.EXIT_VEHICLE.Equals(tripEvent.CurrentAction) ||
                    TripEvent.Action.EXIT_DRIVING.Equals(tripEvent.CurrentAction))
            {
                return true;
            }

            return false;
        }
        #endregion

        #region TripHelper
        /// <summary>
        /// Only logs. The trips are read from _tripHelper.Trips once OnTripRequestFinished reports
        /// the end of the request.
        /// </summary>
        public void OnNewTrip(Trip trip)
        {
            EvletroLogger.d("Navigation: OnNewTrip");
        }

        /// <summary>
        /// Runs on the UI thread and treats any trip error as fatal for navigation: no network gets
        /// its own message, and every other error gets the server message.
        /// </summary>
        public void OnTripError(TripHelper.TripError tripError)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                HidePleaseWait();

                EvletroLogger.d("Navigation: OnTripError");

                if (tripError.EvletroHttpStatusCode.Equals(EvletroHttpStatus.NoNetworkAvailable))
                {
                    ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_NoNetwork"));
                }
                else
                {
                    ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_Server"));
                }
            });
        }

        /// <summary>
        /// Takes the first trip returned and restarts with a start type chosen by
        /// _currentTripRequestType. A null helper or an empty list compares false here and cancels
        /// with the no-trips message.
        /// </summary>
        public void OnTripRequestFinished(MessageContainer messageContainer)
        {
            MainThreadHelper.InvokeOnMainThread(() =>
            {
                HidePleaseWait();

                EvletroLogger.d("Navigation: OnTripRequestFinished");

                if (_tripHelper?.Trips.Count > 0)
                {
                    Trip trip = _tripHelper.Trips[0];
                    if (_currentTripRequestType.Equals(TripRequestType.Default))
                    {
                        RestartWithNewTrip(trip, NavigationStartType.DEFAULT);
                    }
                    else if (_currentTripRequestType.Equals(TripRequestType.FromVehicle))
                    {
                        RestartWithNewTrip(trip, NavigationStartType.INSIDE_FIRST_VEHICLE);
                    }
                }
                else
                {
                    ShowDialogAndCancelNavigation(I18n.Get("Navigation_Reroute_NoTrips"));
                }
            });
        }
        #endregion


        #region DepartureHelper
        /// <summary>
        /// Same handling as OnTripError, but the error dialog gets onto the UI thread only through
        /// ShowDialogAndCancelNavigation.
        /// </summary>
        public void OnDepartureError(EvletroHttpStatus evletroHttpStatusCode, int httpStatusCode, ErrorAssistantParameters parameters = default)
        {
            HidePleaseWait();

            EvletroLogger.d("Navigation: OnDepartureError");

            if (evletroHttpStatusCode.Equals(EvletroHttpStatus.NoNetworkAvailable))
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_NoNetwork"));
            }
            else
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Error_Server"));
            }
        }

        /// <summary>
        /// Decides from _departureList, built by OnNewDeparture, not from the departures argument.
        /// An empty or null list cancels navigation.
        /// </summary>
        public void OnDepartureRequestFinished(Odv departurePoint, List<Departure> departures)
        {
            HidePleaseWait();

            EvletroLogger.d("Navigation: OnDepartureRequestFinished");

            if (_departureList?.Count > 0)
            {
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    PushToUserInputPage(_departureList);
                });
            }
            else
            {
                ShowDialogAndCancelNavigation(I18n.Get("Navigation_Reroute_NoDepartures"));
            }
        }

        /// <summary>
        /// Creates the list when first needed, so a request with no departures can leave it null.
        /// </summary>
        public void OnNewDeparture(Departure dep, Odv departurePoint)
        {
            if (_departureList == null)
            {
                _departureList = new List<Departure>();
            }

            _departureList.Add(dep);
        }

        /// <summary>
        /// Nearby stops are not used by this controller.
        /// </summary>
        public void OnNearbyStopsDetermined(List<Odv> stops) { }
        #endregion

        #region life cycle
        public override void Pause()
        {
        }

        public override void Resume()
        {
        }

        public override void TearDown()
        {

        }
        #endregion

        #region app life cyle

        /// <summary>
        /// The service engine saves its own state. The in-process engine's CurrentState is written
        /// to GlobalDataManager under SaveNavigationCurrentNavigationControllerState.
        /// </summary>
        public void SaveNavigationControllerState()
        {
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface.SaveNavigationControllerState();
            }
            else
            {
                GlobalDataManager.Instance.SaveAndOverwriteGlobalValue(NavigationKeys.SaveNavigationCurrentNavigationControllerState, _navigationController.CurrentState);
            }
        }

        /// <summary>
        /// Replaces the engine's state, on whichever engine path is active.
        /// </summary>
        public void UpdateNavigationControllerState(NavigationControllerState state)
        {
            if (AppConfig.Instance.EnableNavigationAsAService)
            {
                _navigationControllerInterface.SetNavigationControllerState(state);
            }
            else
            {
                _navigationController.CurrentState = state;
            }
        }

        /// <summary>
        /// A state counts as started only if it exists and its currentTripEventIndex is above 0.
        /// Example: index 0 returns false, so Register starts the trip afresh; index 3 returns
        /// true, so it resumes from the state.
        /// </summary>
        public bool HasNavigationStarted(NavigationControllerState? initialState)
        {
            if (initialState != null && initialState.Value.currentTripEventIndex > 0)
            {
                return true;
            }
            return false;
        }
        #endregion
    }
}
