
/*
 * Declares a partial subclass of NavigationPolicy whose part here adds only a parameterless
 * constructor.
 */
namespace Com.Evletro.Common.Navigation.Policies {
	public partial class CyclePolicy : NavigationPolicy {

        public CyclePolicy() { }
    }
}
