using Xamarin.Forms;

namespace Com.Evletro.Common.Views.Effects
{
	/// <summary>
	/// Routing effect resolved by the platform under the group-qualified name
	/// "Evletro.DatePickerEffect".
	/// </summary>
	public class DatePickerActualEffect:RoutingEffect    {
        public DatePickerActualEffect() : base("Evletro.DatePickerEffect")
        {

        }
    }
}
