/*
 * Settings passed to the NavigationAvatarView constructor: the header text, the action list and
 * how it is laid out, and flags for the header buttons and the avatar icon.
 */
using System.Collections.Generic;
using Com.Evletro.Common.Navigation.Policies;
using Com.Evletro.Common.Navigation.Util;

namespace Com.Evletro.Common.Navigation.Views
{
    /// <summary>
    /// A struct, so copies are made by value, but a copy still points to the same Actions list
    /// object.
    /// </summary>
    public struct NavigationAvatarViewParameters
    {
        public string Text { get; set; }
        public List<NavigationAvatarAction> Actions { get; set; }
        public NavigationAvatarView.ActionViewOrientation ActionOrientation { get; set; }
        public bool AutoClose { get; set; }
        public NavigationEventSeverity Severity { get; set; }
        public bool IsManualOpenedByUser { get; set; }
        public bool ShowAvatarIcon { get; set; }
    }
}
