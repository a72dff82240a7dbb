/*
 * Wraps a SharingSingleVehicleRentalView, obtained through CreateInstance so a replaced
 * TEMPLATE_TYPE is honored, as the view of a list cell whose binding context feeds the row's
 * bindings.
 */
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingSingleVehicleRentalViewCell : ViewCell
    {
        public SharingSingleVehicleRentalViewCell() : base()
        {
            SharingSingleVehicleRentalView view = SharingSingleVehicleRentalView.CreateInstance();

            View = view;
        }
    }
}
