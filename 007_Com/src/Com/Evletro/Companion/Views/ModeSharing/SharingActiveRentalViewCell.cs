/*
 * Hosts a SharingActiveRentalView in a list cell, created through CreateInstance so any type
 * assigned to TEMPLATE_TYPE is used.
 */
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    /// <summary>
    /// Representation of <see cref="SharingActiveRentalView"/> as cell.
    /// </summary>
    public class SharingActiveRentalViewCell : ViewCell
    {
        public SharingActiveRentalViewCell()
        {
            SharingActiveRentalView activeRentalView = SharingActiveRentalView.CreateInstance();
            View = activeRentalView;
        }
    }
}
