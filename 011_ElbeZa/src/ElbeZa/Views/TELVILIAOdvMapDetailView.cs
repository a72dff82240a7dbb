/*
 * For parking objects, shows a ParkingObjectView bound to a new view model.
 */
using Evletro.Companion.ViewModels.Parking;
using Evletro.Companion.Views;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util;
using Evletro.Companion.Efa.Views.Point;

using Xamarin.Forms;
using Odv = Com.Evletro.Common.Efa.Basic.Odv;

namespace ElbeZa.Views
{
    public class TELVILIAOdvMapDetailView : OdvMapDetailView
    {

        public TELVILIAOdvMapDetailView(Odv odv, Command closeCommand, IEvletroSkiaMapLayer layer = null)
            : base(odv, closeCommand, layer)
        {

        }

        /// <summary>
        /// Hides the favourite icon, rounded distance and separator and shows the icon. Any other
        /// Odv falls back to the base detail view.
        /// </summary>
        protected override View GetDetailView()
        {

            if (_odv.IsParkObj())
            {

                var parkingObjectView = ParkingObjectView.CreateInstance();
                var parkingOdvViewModel = ParkingObjectViewModel.CreateInstance(_odv);

                parkingOdvViewModel.IsFavouriteIconVisible = false;
                parkingOdvViewModel.IsDistanceRoundedVisible = false;
                parkingOdvViewModel.IsIconVisible = true;
                parkingOdvViewModel.IsSeperatorVisisble = false;

                parkingObjectView.BindingContext = parkingOdvViewModel;

                return parkingObjectView;
            }
            return base.GetDetailView();
        }

    }
}
