/*
 * Departure view model that hides the hint and MC layouts and returns empty text for both.
 * CreateInstance builds TEMPLATE_TYPE through reflection, so assigning a subclass changes what is
 * created. That type needs a (DepartureViewType, Departure) constructor and must derive from this
 * class, or creation or the cast fails.
 */
using System;
using Com.Evletro.Common.Efa.Basic;

using Com.Evletro.Common.ViewModels;

namespace Com.Evletro.Companion.ViewModels.Departures
{
    public class DepartureViewModelSimple : DepartureViewModel
    {
        public static DepartureViewModelSimple CreateInstance(DepartureViewType viewType, Departure dep)
        {
            return (DepartureViewModelSimple)Activator.CreateInstance(TEMPLATE_TYPE, viewType, dep);
        }

        public override bool IsHintLayoutVisible => false;

        public override bool IsMCLayoutVisible => false;

        public override string HintText => "";

        public override string MCText => "";
        
        public static Type TEMPLATE_TYPE = typeof(DepartureViewModelSimple);

        public DepartureViewModelSimple(DepartureViewType viewType, Departure dep) : base(viewType, dep)
        {
        }
    }
}
