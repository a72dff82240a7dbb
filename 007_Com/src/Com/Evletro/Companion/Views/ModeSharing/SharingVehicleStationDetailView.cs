/*
 * Builds a vertical detail view for a vehicle-sharing station taken from an ODV point. The view
 * can contain a station description, a free-bike count, a separator and a scrollable list of
 * rentable vehicles. The constructor stores the point, extracts the station and builds the content
 * once, so later changes to the point are not shown. Each vehicle row opens a booking page when
 * its rent button fires. Subclasses can replace the free-count label and the vehicle list by
 * overriding those methods.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Analytics;
using Com.Evletro.Common.Util.Storage;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using Com.Evletro.Common.Page;
using Odv = Com.Evletro.Common.Efa.Basic.Odv;
using Com.Evletro.Companion.Template.Page;
using Com.Evletro.Companion.ViewModels.ModeSharing;
namespace Com.Evletro.Companion.Views.ModeSharing
{
	public class SharingVehicleStationDetailView : ContentView
	{
		/// <summary>
		/// CreateInstance builds whatever type is stored here; a substitute must offer constructors
		/// with the same parameters, or Activator throws at runtime.
		/// </summary>
		public static Type TEMPLATE_TYPE = typeof(SharingVehicleStationDetailView);
		protected Odv.VehicleSharingStation _station;
		protected Odv _odv;

		public static SharingVehicleStationDetailView CreateInstance(Odv odv, bool showVehicleStationInformation)
		{
			return (SharingVehicleStationDetailView)Activator.CreateInstance(TEMPLATE_TYPE, odv, showVehicleStationInformation);
		}

		public static SharingVehicleStationDetailView CreateInstance(Odv odv)
		{
			return (SharingVehicleStationDetailView)Activator.CreateInstance(TEMPLATE_TYPE, odv);
		}

		public SharingVehicleStationDetailView(Odv odv) : this(odv, false)
		{
		}

		public SharingVehicleStationDetailView(Odv odv, bool showVehicleStationInformation)
		{
			_odv = odv;
			SetStation(odv);
			InitContent(showVehicleStationInformation);
		}

		/// <summary>
		/// The station stays null if the point, its detail or its station is missing; the helpers
		/// below then treat the station as having no vehicles.
		/// </summary>
		private void SetStation(Odv odv)
		{
			if(odv?.CoordInfoDetail?.Station != null)
			{
				_station = odv.CoordInfoDetail.Station;
			}
		}

		private void InitContent(bool showVehicleStationInformation)
		{
			StackLayout layout = new StackLayout();

			if(showVehicleStationInformation)
			{
				layout.Children.Add(GetVehicleStationDescription());
			}

			// The count label appears whenever a BIKE entry exists, even with a count of zero,
			// while the separator needs a count above zero.
			if(IsFreeVehicleInformationAvailable())
			{
				layout.Children.Add(GetFreeVehicleInformationView());
			}

			if(AreFreeVehcilesAvailable())
			{
				layout.Children.Add(GetSeperatorView());
			}
			
			layout.Children.Add(GetVehicleScrollView());

			Content = layout;
		}

		private Boolean IsFreeVehicleInformationAvailable()
		{
			if(_station?.FreeVehicles?.Count > 0 && _station.FreeVehicles.ContainsKey(Odv.VehicleSharingStation.BIKE))
			{
				return true;
			}
			return false;

		}
		private Boolean AreFreeVehcilesAvailable()
		{
			if(_station?.FreeVehicles?.Count > 0 && _station.FreeVehicles.ContainsKey(Odv.VehicleSharingStation.BIKE) && _station.FreeVehicles[Odv.VehicleSharingStation.BIKE] > 0)
			{
				return true;
			}
			return false;

		}

		private View GetVehicleStationDescription()
		{
			var view = Efa.Views.Point.OdvView.CreateInstance();
			var viewModel = Companion.ViewModels.Point.OdvViewModel.CreateInstance();
			viewModel.Odv = _odv;
			viewModel.ShowHorizontalSeparator = false;
			// A failing binding is only logged; the view is still returned and added to the
			// layout.
			try 
			{
				view.BindingContext = viewModel;
			} 
			catch (Exception ex) 
			{
				EvletroLogger.e(ex);	
			}
			return view;
		}

		protected virtual View GetFreeVehicleInformationView()
		{
			// Replaces the "-count-" placeholder with the number of free bikes; a count of 3 puts
			// "3" in its place. It is only called once the BIKE entry is known to exist.
			var text = I18n.Get("ModeSharing_AvailableVehicleCount").Replace("-count-", _station?.FreeVehicles[Odv.VehicleSharingStation.BIKE].ToString());
			Label label = new Label
			{
				Style = Application.Current.Resources["LabelMediumStyle"] as Style,
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions = LayoutOptions.Start,
				Margin = EvletroThickness.Thickness(left:16, top:16, right:16, bottom:16),
				Text = text
			};
			label.SetAutomationProperties("SharingVehicleStationDetailView.Label.FreeVehicles");	
			return label;
		}

		protected virtual View GetVehicleScrollView()
		{
			ScrollView scrollView = new ScrollView();
			StackLayout stackLayout = new StackLayout();
			List<Odv.Vehicle> vehicles = new List<Odv.Vehicle>();
			// Null vehicles fall back to an empty list, which leads to the no-vehicle message
			// below.
			if(_station?.Vehicles != null)
			{
				vehicles = _station?.Vehicles;
			}
				
			foreach(Odv.Vehicle vehicle in vehicles)
			{
				if(!String.IsNullOrEmpty(_station.ForeignKey))
				{
					// Copies the station's foreign key onto each vehicle object itself, so the key
					// stays on the vehicle after this view is built.
					vehicle.ForeignKey = _station.ForeignKey;
				}

				var viewSingleVehicle = SharingSingleVehicleRentalView.CreateInstance();
				var viewModelSingleVehicle = SharingSingleVehicleRentalViewModel.CreateInstance(vehicle);
				viewModelSingleVehicle.RentButtonClicked += (s,e) =>
				{
					// The booking page receives the event argument and the original point, and is
					// pushed onto the app's navigation stack.
					var page = new ModeSharingBookingPage(e, _odv);
					NavigationManager.Instance.PushAsync(page);
				};
				viewSingleVehicle.BindingContext = viewModelSingleVehicle;
				stackLayout.Children.Add(viewSingleVehicle);
				// A separator follows every vehicle, including the last one.
				stackLayout.Children.Add(GetSeperatorView());
			}
			if(vehicles.Count == 0)
			{
				var noVehicleMessage = new Label { Text = I18n.Get("Modesharer_No_Vehicle_Available") };
				noVehicleMessage.HorizontalOptions = LayoutOptions.Center;
				stackLayout.Children.Add(noVehicleMessage);
			}

			scrollView.Content = stackLayout;
			return scrollView;

		}

		protected BoxView GetSeperatorView()
		{
			BoxView lineView = new BoxView();
			lineView.HeightRequest = 1;
			lineView.Color = Color.Gray;
			lineView.Opacity = 0.2;
			return lineView;
		}

	}
}
