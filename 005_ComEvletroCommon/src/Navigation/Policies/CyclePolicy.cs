using Com.Evletro.Common.Navigation.Events;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Efa.Basic;

namespace Com.Evletro.Common.Navigation.Policies {
	public partial class CyclePolicy : NavigationPolicy {

        /// <summary>
        /// Holds no state of its own; behaviour lives in the other parts of this partial class.
        /// </summary>
        public CyclePolicy() { }
    }
}
