using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation.Policies;
using Com.Evletro.Common.Navigation.Views;
using System;
using System.Collections.Generic;


namespace Com.Evletro.Common.Navigation
{
    /// <summary>
    /// Chooses where navigation begins within the trip: the default start, the first trip event, or
    /// already inside the first vehicle.
    /// </summary>
    public enum NavigationStartType
    {
        DEFAULT = 0,
        AT_FIRST_EVENT = 1,
        INSIDE_FIRST_VEHICLE = 2
    }


    public interface INavigationController
    {
        event EventHandler<NavigationLocationManager> LocationManagerSet;

        /// <summary>
        /// The bool result reports whether navigation actually started.
        /// </summary>
        bool Start(Trip trip, Odv destination, NavigationStartType startType = NavigationStartType.DEFAULT);
        /// <summary>
        /// This overload resumes navigation from a state captured by SaveNavigationControllerState.
        /// </summary>
        bool Start(NavigationControllerState state);
        void StartPlayback(string filename);
        /// <summary>
        /// If shouldStopNavigationProcesses is false, only the controller stops and background
        /// processes keep running.
        /// </summary>
        void Stop(bool shouldStopNavigationProcesses);
        void SetOnNavigationActionDelegate(NavigationController.OnNavigationActionDelegate OnNavigationAction);

        /// <summary>
        /// A null startType keeps the current start behaviour when the trip is replaced.
        /// </summary>
        void UpdateTrip(Trip trip, NavigationStartType? startType = default);

        /// <summary>
        /// Gibt dem System bekannt, dass der User über das Navigation System besser informiert ist als das System selbst.
        /// Das System löst daraufhin beim Eintritt von kritischen Veraßenderungen z.B. bei einer neuen ÖV-Fahrt ein Banner
        /// aus welches eine Auskunft über diese Veränderung gibt. Wenn der User darauf jedoch agiert, z.B. "In den Zug einsteigen für den Fahrtteil" so weiß das System jetzt dass es
        /// seiner Position nicht trauen kann. Zum Beispiel ist es möglich, dass das System auf das Fahrzeug noch warten ist und damit Funk-Stille (zB durch Bahnhaltewartezeiten) entsteht,
        /// obwohl der User bereits auf Anweisung die Haltestelle verlassen hat.
        /// </summary>
        void SetUserKnowsBetterStatus(long forHowLong = 60000, ManualConfirmationReason reason = ManualConfirmationReason.UNKNOWN);
        
        /// <summary>
        /// These methods step through trip events manually, for example for testing or user
        /// correction, without waiting for an observer.
        /// </summary>
        void ForceNextTripEvent();
        void ForcePreviousTripEvent();
        void ForceNextChildTripEvent();
        void ForcePreviousChildTripEvent();

        void SaveNavigationControllerState();
        void SetNavigationControllerState(NavigationControllerState state);

        void LogAvatarDialog(NavigationAvatarViewParameters parameters);

    }

    /// <summary>
    /// This is a value type, so copies share the Trip and list references but not the indices.
    /// </summary>
    public struct NavigationControllerState
    {
        /// <summary>
        /// currentTripEventIndex indexes currentTripEvents, and currentTripEventChildIndex is only
        /// meaningful under that parent event.
        /// </summary>
        public Trip currentTrip;  //trip, that is currently navigated

        public int currentTripEventIndex;     //the state index: index in the trip events list: usually incremented when the user proceeds in the navigation process.
        public int currentTripEventChildIndex; //the state index: index in the sub trip events list -> parent is always the trip event with index currentTripEventIndex

        public List<TripEvent> currentTripEvents; //all tripEvents of the current trip (cached)

        public Odv destination; // the destination odv defined by the user and requested in the trip search

        public NewTripEventActionArgs lastTripEventAction;
    }
}
