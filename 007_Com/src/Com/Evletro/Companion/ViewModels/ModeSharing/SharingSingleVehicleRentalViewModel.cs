using System;
using System.Linq;
using System.Windows.Input;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.ModeSharing
{
    /// <summary>
    /// One vehicle of a sharing station with the button that starts renting it.
    /// </summary>
    public class SharingSingleVehicleRentalViewModel
    {
        public static Type TEMPLATE_TYPE = typeof(SharingSingleVehicleRentalViewModel);

        public static SharingSingleVehicleRentalViewModel CreateInstance(Odv.Vehicle vehicle)
        {
            return (SharingSingleVehicleRentalViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { vehicle });
        }

        /// <summary>
        /// Raised with the vehicle when the user wants to rent it.
        /// </summary>
        public event EventHandler<Odv.Vehicle> RentButtonClicked;

        public SharingSingleVehicleRentalViewModel(Odv.Vehicle vehicle)
        {
            Vehicle = vehicle;
            RentalClickCommand = new Command(() => RentButtonClicked?.Invoke(this, Vehicle));
        }

        public Odv.Vehicle Vehicle { get; private set; }

        public ICommand RentalClickCommand { get; private set; }

        public ImageSource ImageSource
        {
            get { return ImageHelper.GetModeSharerImageSource(Vehicle.ForeignKey); }
        }

        public string VehicleDescription
        {
            get { return GetDescription(Vehicle); }
        }

        /// <summary>
        /// Category or type of the vehicle with its plate, e.g. "E-Bike (B-123)".
        /// </summary>
        public static string GetDescription(Odv.Vehicle vehicle)
        {
            if (vehicle == null)
            {
                return "";
            }
            string name = new[] { vehicle.CategoryName, vehicle.VehicleType, vehicle.Id }.FirstOrDefault(s => !string.IsNullOrEmpty(s)) ?? "";
            return string.IsNullOrEmpty(vehicle.Plate) ? name : name + " (" + vehicle.Plate + ")";
        }
    }
}
