using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	/// <summary>
	/// Routes to the platform effect registered as "Evletro.LabelEffect".
	/// </summary>
	public class LabelActualEffect : RoutingEffect
	{
		public LabelActualEffect() : base("Evletro.LabelEffect")
		{ }
	}
}
