using Com.Evletro.Common.Navigation.Observer;
using Com.Evletro.Common.Navigation.Policies;

namespace Com.Evletro.Common.Navigation.Events
{
	public class UserKnowsBetterEventArgs : NavigationEventArgs
	{

		/// <summary>
		/// The reason to abort the autmatted action
		/// </summary>
		public ManualConfirmationReason Reason { get; set; }
		
		/// <summary>
		/// For how long to abort the autmatted action (in milliseconds)
		/// </summary>
		public long Delay { get; set; } = 60000;


		public UserKnowsBetterEventArgs(NavigationObserver source) : base(source)
		{

		}

		public override string ToString()
		{
			return base.ToString()
				+ ": "
				+ Reason.ToString()
				+ " for " + Delay + "ms";
		}

	}

}
