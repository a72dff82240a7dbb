using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	/// <summary>
	/// Routes to the platform effect registered as "Evletro.ScrollViewEffect".
	/// </summary>
	public class ScrollViewActualEffect : RoutingEffect
	{
		public ScrollViewActualEffect() : base("Evletro.ScrollViewEffect")
		{ }
	}
}
