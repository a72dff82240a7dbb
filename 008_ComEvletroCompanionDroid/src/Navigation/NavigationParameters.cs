/*
 * Plain property bags with no logic or checks: each class only carries the values that one kind of
 * navigation start or user confirmation needs, so a null or zero value passes unchanged to
 * whatever reads it.
 */
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Navigation;
using Com.Evletro.Common.Navigation.Policies;
using Com.Evletro.Common.Navigation.Views;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Location;

namespace Com.Evletro.Companion.Droid.Navigation
{
    /// <summary>
    /// What AndroidNavigationController sends AndroidNavigationService to start a navigation.
    /// </summary>
    public class NavigationStartDefaultParameters
    {
        public Trip Trip { get; set; }

        public Odv Destination { get; set; }

        public NavigationStartType StartType { get; set; }
    }

    /// <summary>
    /// Holds the controller state that a navigation is started in.
    /// </summary>
    public class NavigationStartStateParameters
    {
        public NavigationControllerState InitialState { get; set; }
    }

    public class NavigationStartPlaybackParameters
    {
        public string Filename { get; set; }
    }

    public class UserKnowsBetterParameters
    {
        /// <summary>
        /// Milliseconds the user's word counts over the position.
        /// </summary>
        public int Delay { get; set; }

        /// <summary>
        /// The reason for the manual confirmation, sent together with its Delay.
        /// </summary>
        public ManualConfirmationReason Reason { get; set; }
    }
}
