/*
 * Hook points called when a stop or a departure is picked in different places; every handler here
 * does nothing. CreateInstance builds TEMPLATE_TYPE through a public parameterless constructor, so
 * assigning a subclass type to that field puts the subclass's overrides into effect.
 */
using Com.Evletro.Common.Efa.Basic;
using System;

namespace Com.Evletro.Common.UserEngagement
{
    public class UserEngagementPolicy
    {
        public static Type TEMPLATE_TYPE = typeof(UserEngagementPolicy);
        public static UserEngagementPolicy CreateInstance()
        {
            return (UserEngagementPolicy)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public virtual void HandleOdvSelectedFromDeparturePageHistory(Odv odv)
        {
        }

        public virtual void HandleOdvSelectedFromStopfinderPage(Odv odv)
        {
        }

        public virtual void HandleOdvSelectedFromMap(Odv odv)
        {
        }

        public virtual void HandleDepartureSelectedFromDepartureResultPage(Departure departure)
        {
        }
    }
}
