using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	/// <summary>
	/// Routes to the platform effect registered as "Evletro.SwitchEffect".
	/// </summary>
	public class SwitchActualEffect : RoutingEffect
	{
		public SwitchActualEffect() : base("Evletro.SwitchEffect")
		{ }
	}
}
