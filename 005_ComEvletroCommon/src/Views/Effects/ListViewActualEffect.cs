using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	/// <summary>
	/// Routes to the platform effect registered as "Evletro.ListViewEffect".
	/// </summary>
	public class ListViewActualEffect : RoutingEffect
	{
		public ListViewActualEffect() : base("Evletro.ListViewEffect")
		{ }
	}
}
