using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	/// <summary>
	/// Routes to the platform effect registered as "Evletro.EntryEffect".
	/// </summary>
	public class EntryActualEffect : RoutingEffect
	{
		public EntryActualEffect() : base("Evletro.EntryEffect")
		{ }
	}
}
