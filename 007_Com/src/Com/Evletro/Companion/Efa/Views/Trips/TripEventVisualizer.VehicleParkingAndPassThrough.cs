/*
 * Builds the pieces of a trip-event detail view from the event data held in `_tripEvent`. It
 * covers the sharing-vehicle or station info grid, the parking block, the turn-by-turn walk
 * instruction text, the row for a stop passed through without changing vehicle, and the
 * line-drawing view. Each builder reads the same instance state (`_tripEvent`, `_tripEventType`,
 * `_labelSmallStyleForTripDetails` and `AppConfig.Instance` settings) and returns a new view or
 * string. Grids are filled row by row through a running counter, and texts are taken from `I18n`
 * keys whose placeholders are replaced afterwards. Nothing here caches results, so every call
 * builds fresh controls and attaches fresh click handlers.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Evletro.Companion.Views;
using System.Collections.Generic;
using Xamarin.Forms.Internals;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    using Com.Evletro.Common.Efa.Views;
    using System;
    using Util;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using Basic = Com.Evletro.Common.Efa.Basic;
    using Profile = Com.Evletro.Common.Profile;
    using I18n = Com.Evletro.Common.I18n.I18n;
    using Geometry = Com.Evletro.Common.Efa.Views.Geometry;
    using UtilBasic = Com.Evletro.Common.Util.Basic;

    using Com.Evletro.Common.Efa.Content;
    using Com.Evletro.Common.Efa.Basic;


    public partial class TripEventVisualizer
    {
        /// <summary>
        /// Returns a one-column grid with one auto-height row per piece of information present.
        /// `CoordInfoDetail.Vehicle` takes precedence over `CoordInfoDetail.Station`, so station
        /// data is ignored when both are set. When neither is set, no URI is found for the sharer
        /// button either, and the grid comes back empty.
        /// </summary>
        protected virtual Xamarin.Forms.View GetVehicleInfoView(Basic.Odv vehicleInfo)
        {
            Grid vehicleInfoViewGrid = new Grid();

            // Next free row index, and also the number of rows added so far. Every block adds its
            // `RowDefinition` and then places its child at `vehicleInfoRows++`, which keeps the
            // two in step.
            int vehicleInfoRows = 0;

            // Vehicle branch: shows the bike id, the cost hint, then model, plate, capacity,
            // engine type, fuel level and gearshift type. Each row appears only when its value
            // counts as present.
            if (vehicleInfo.CoordInfoDetail.Vehicle != null)
            {
                // VehicleId
                if (!string.IsNullOrEmpty(vehicleInfo.CoordInfoDetail.Vehicle.Id) &&
                    !string.IsNullOrEmpty(vehicleInfo.CoordInfoDetail.Vehicle.VehicleType) &&
                    vehicleInfo.CoordInfoDetail.Vehicle.VehicleType.Equals("bike"))
                {
                    // Reached only when both `Id` and `VehicleType` are non-empty and the type
                    // equals "bike" exactly. `Equals` here is ordinal and case-sensitive, so
                    // "Bike" gets no id row.
                    Label lblVehicleId = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("ModeSharerDescLabel_VehicleId") + ": " + vehicleInfo.CoordInfoDetail.Vehicle.Id,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    // The post-increment places the label at the current index and then advances
                    // the counter. For example, the first row added goes to row 0 and leaves the
                    // counter at 1.
                    vehicleInfoViewGrid.Children.Add(lblVehicleId, 0, vehicleInfoRows++);
                }

                // HINT COST
                if (_tripEvent.BookingInfo == null)
                {
                    // The cost note is added only when the event has no `BookingInfo`. The same
                    // check appears in the station branch, so the note shows up in either branch.
                    Label lblCostNote = new Label
                    {
                        Text = I18n.Get("ModeSharing_CostNote"),
                        Style = _labelSmallStyleForTripDetails,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblCostNote, 0, vehicleInfoRows++);
                }

                // VehicleModel
                if (!string.IsNullOrEmpty(vehicleInfo.CoordInfoDetail.Vehicle.VehicleModel))
                {
                    Label lblVehicleModel = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("ModeSharerDescLabel_VehicleModel") + ": " + vehicleInfo.CoordInfoDetail.Vehicle.VehicleModel,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblVehicleModel, 0, vehicleInfoRows++);
                }

                // Plate
                if (!string.IsNullOrEmpty(vehicleInfo.CoordInfoDetail.Vehicle.Plate))
                {
                    Label lblPlate = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("ModeSharerDescLabel_Plate") + ": " + vehicleInfo.CoordInfoDetail.Vehicle.Plate,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblPlate, 0, vehicleInfoRows++);
                }

                // Capacity
                if (vehicleInfo.CoordInfoDetail.Vehicle.Capacity > 0)
                {
                    // Only a positive capacity gets a row, so 0 and negative values count as
                    // unknown and are hidden.
                    Label lblCapacity = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("ModeSharerDescLabel_Capacity") + ": " + vehicleInfo.CoordInfoDetail.Vehicle.Capacity.ToString(),
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblCapacity, 0, vehicleInfoRows++);
                }

                // EngineType
                if (!string.IsNullOrEmpty(vehicleInfo.CoordInfoDetail.Vehicle.EngineType))
                {
                    // The value is shown through a second lookup whose key is built from the raw
                    // value. For example, an engine type "E" is shown as the text for
                    // "ModeSharerDescLabel_EngineType_E".
                    Label lblEngineType = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("ModeSharerDescLabel_EngineType") + ": " + I18n.Get("ModeSharerDescLabel_EngineType_" + vehicleInfo.CoordInfoDetail.Vehicle.EngineType),
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblEngineType, 0, vehicleInfoRows++);
                }

                // FuelLevel
                if (vehicleInfo.CoordInfoDetail.Vehicle.FuelLevel >= 0)
                {
                    // The check is `>= 0`, so an empty tank still prints "…: 0%". Only negative
                    // levels are left out.
                    Label lblFuelLevel = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("ModeSharerDescLabel_FuelLevel") + ": " + vehicleInfo.CoordInfoDetail.Vehicle.FuelLevel.ToString() + "%",
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblFuelLevel, 0, vehicleInfoRows++);
                }

                // GearshiftType
                if (!string.IsNullOrEmpty(vehicleInfo.CoordInfoDetail.Vehicle.GearshiftType))
                {
                    // Like the engine type, the gearshift value is translated through a key made
                    // from the prefix plus the raw value.
                    Label lblGearshiftType = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("ModeSharerDescLabel_GearshiftType") + ": " + I18n.Get("ModeSharerDescLabel_GearshiftType_" + vehicleInfo.CoordInfoDetail.Vehicle.GearshiftType),
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblGearshiftType, 0, vehicleInfoRows++);
                }
            }
            else if (vehicleInfo.CoordInfoDetail.Station != null)
            {
                // HINT COST
                if (_tripEvent.BookingInfo == null)
                {
                    // Station branch: shows the cost hint, the address, the free-vehicle count,
                    // and the empty slots at the station of the following leg.
                    Label lblCostNote = new Label
                    {
                        Text = I18n.Get("ModeSharing_CostNote"),
                        Style = _labelSmallStyleForTripDetails,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblCostNote, 0, vehicleInfoRows++);
                }

                // Address
                if (!string.IsNullOrEmpty(vehicleInfo.CoordInfoDetail.Station.Address))
                {
                    Label lblStationAdress = new Label()
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("ModeSharerDescLabel_Address") + ": " + vehicleInfo.CoordInfoDetail.Station.Address,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblStationAdress, 0, vehicleInfoRows++);
                }

                // FreeVehicles
                if (vehicleInfo.CoordInfoDetail.Station.FreeVehicles != null)
                {
                    // Free vehicles are summed over all dictionary values, whatever their keys
                    // are. For example, {a:2, b:1} gives 3.
                    int freeVehiclesSum = 0;

                    int totalSlotsSum = 0;

                    foreach (var vsKV in vehicleInfo.CoordInfoDetail.Station.FreeVehicles)
                    {
                        freeVehiclesSum = freeVehiclesSum + vsKV.Value;
                    }

                    // `TotalSlots` is optional. Without it the sum stays 0, which forces the short
                    // text below.
                    if (vehicleInfo.CoordInfoDetail.Station.TotalSlots != null)
                    {
                        foreach (var vsKV in vehicleInfo.CoordInfoDetail.Station.TotalSlots)
                        {
                            totalSlotsSum = totalSlotsSum + vsKV.Value;
                        }
                    }

                    Label lblFreeVehicles = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    // The extended "x of y" text is used only when the total is positive and not
                    // smaller than the free count. For example, free 3 and total 10 fills "-x-"
                    // with 3 and "-y-" with 10, while free 12 and total 10, or total 0, gives the
                    // short text with just 3 or 12.
                    if (totalSlotsSum >= freeVehiclesSum && totalSlotsSum > 0)
                    {
                        var infoText = I18n.Get("TripDetail_FreeVehicles_Extended").Replace("-x-", freeVehiclesSum.ToString());
                        lblFreeVehicles.Text = infoText.Replace("-y-", totalSlotsSum.ToString());
                    }
                    else
                    {
                        lblFreeVehicles.Text = I18n.Get("TripDetail_FreeVehicles").Replace("-x-", freeVehiclesSum.ToString());
                    }
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblFreeVehicles, 0, vehicleInfoRows++);
                }


                // empty slots in successorTrip
                if (_tripEvent.SuccessorVehicleInfo?.CoordInfoDetail?.Station?.EmptySlots != null)
                {
                    // Empty slots come from the successor's station, not from `vehicleInfo`. This
                    // tells where the shared vehicle can be returned at the end of the next leg,
                    // and the result is shown in this event's grid.
                    int emptySlotsSum = 0;

                    int totalSlotsSum = 0;

                    // The null-conditional chain repeats the condition checked just above, so the
                    // collection is non-null when the loop runs.
                    foreach (var vsKV in _tripEvent.SuccessorVehicleInfo?.CoordInfoDetail?.Station?.EmptySlots)
                    {
                        emptySlotsSum = emptySlotsSum + vsKV.Value;
                    }

                    if (_tripEvent.SuccessorVehicleInfo?.CoordInfoDetail?.Station?.TotalSlots != null)
                    {
                        foreach (var vsKV in _tripEvent.SuccessorVehicleInfo?.CoordInfoDetail?.Station?.TotalSlots)
                        {
                            totalSlotsSum = totalSlotsSum + vsKV.Value;
                        }
                    }

                    Label lblEmptySlots = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    // Same rule as for free vehicles. For example, 4 empty of 20 total gives the
                    // extended text, and no totals gives only "-x-".
                    if (totalSlotsSum >= emptySlotsSum && totalSlotsSum > 0)
                    {
                        var infoText = I18n.Get("TripDetail_EmptySlots_Extended").Replace("-x-", emptySlotsSum.ToString());
                        lblEmptySlots.Text = infoText.Replace("-y-", totalSlotsSum.ToString());
                    }
                    else
                    {
                        lblEmptySlots.Text = I18n.Get("TripDetail_EmptySlots").Replace("-x-", emptySlotsSum.ToString());
                    }
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(lblEmptySlots, 0, vehicleInfoRows++);
                }

            }

            // HintText for ModeSharer Button
            if (_tripEvent.BookingInfo == null && AppConfig.Instance.TripDetails_ShowModeSharerInfoButton)
            {
                // The button's target comes from the same source the branch above used: the
                // vehicle URI if there is a vehicle, otherwise the station URI.
                string platformSpecificUrl = "";
                if (vehicleInfo.CoordInfoDetail.Vehicle != null)
                {
                    platformSpecificUrl = vehicleInfo.CoordInfoDetail.Vehicle.PlatformDependentURI;
                }
                else if (vehicleInfo.CoordInfoDetail.Station != null)
                {
                    platformSpecificUrl = vehicleInfo.CoordInfoDetail.Station.PlatformDependentURI;
                }

                // Without a URI neither the hint nor the button is added. Both also need the
                // absence of `BookingInfo` and the config flag checked above.
                if (!string.IsNullOrEmpty(platformSpecificUrl))
                {
                    Label hint = new Label
                    {
                        Style = _labelSmallStyleForTripDetails,
                        Text = I18n.Get("TripDetail_ModeSharerButtonHint"),
                        TextColor = (Color)Xamarin.Forms.Application.Current.Resources["TripDetailSecondaryTextColor"]
                    };
                    // Sets the accessibility/automation identifier used for this hint label.
                    hint.SetAutomationProperties("ContentView.View.BookingPhone.Label.Globe");
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(hint, 0, vehicleInfoRows++);

                    EvletroButton modeSharerButton = new EvletroButton(I18n.Get("TripDetail_ModeSharerButton"))
                    {
                        Margin = EvletroThickness.Thickness(5)
                    };

                    // The handler captures `platformSpecificUrl` and resolves `IOpenExternalApp`
                    // through `DependencyService` only when clicked. A `false` return from
                    // `Launch` shows a snackbar on whatever page is current at that moment.
                    modeSharerButton.Clicked += (s, e) =>
                    {
                        var isLaunched = Xamarin.Forms.DependencyService.Get<IOpenExternalApp>().Launch(platformSpecificUrl);

                        if (!isLaunched)
                        {
                            NavigationManager.Instance.CurrentPage.SetSnackbar(I18n.Get("App2App_AppNotFound"));
                        }
                    };

                    // The button gets its own row directly below the hint, so both advance the
                    // counter.
                    vehicleInfoViewGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                    vehicleInfoViewGrid.Children.Add(modeSharerButton, 0, vehicleInfoRows++);
                }
            }
            return vehicleInfoViewGrid;
        }

        /// <summary>
        /// Stacks three parts vertically: the parking object styled as in the parking list, the
        /// parking rates view, and an optional button that opens the parking web page. The first
        /// two are views bound to view models created from the same `parkingInfo`.
        /// </summary>
        protected virtual Xamarin.Forms.View GetParkingInfoView(Odv parkingInfo)
        {
            var infoStackLayout = new StackLayout
            {
                HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand
            };

            // task demands to show the parking object the same way like in the parking list in parking map
            var parkingObjectView = ParkingObjectView.CreateInstance();

            // Overrides the list view's text style so it matches the other small trip-detail
            // labels.
            parkingObjectView.TextStyleOverride = _labelSmallStyleForTripDetails;

            var parkingObjectViewModel = global::Evletro.Companion.ViewModels.Parking.ParkingObjectViewModel.CreateInstance(parkingInfo);
            // Hides the favourite icon in this context.
            parkingObjectViewModel.IsFavouriteIconVisible = false;

            // task demands:
            parkingObjectViewModel.IsDistanceRoundedVisible = false;
            // Shows the icon while the rounded distance stays hidden.
            parkingObjectViewModel.IsIconVisible = true;

            // The view model is set as `BindingContext` after its flags are set, so the view binds
            // to the final values.
            parkingObjectView.BindingContext = parkingObjectViewModel;

            infoStackLayout.Children.Add(parkingObjectView);

            // show parking rates
            var parkingInfoView = global::Evletro.Companion.Efa.Views.Trips.TripDetailParkingView.CreateInstance();

            // A second, separate view model built from the same `parkingInfo` feeds the rates
            // view.
            var viewModel = global::Evletro.Companion.ViewModels.Trips.TripDetailParkingViewModel.CreateInstance(parkingInfo);

            parkingInfoView.BindingContext = viewModel;

            infoStackLayout.Children.Add(parkingInfoView);

            // link to web page:
            if (parkingInfo.Attributes.ContainsKey("url"))
            {
                // The button exists only when `Attributes` has a "url" key. The string is turned
                // into a `Uri` only when the button is clicked, not when the view is built.
                var button = new EvletroButton(I18n.Get("TripDetail_ParkingInfoButton"))
                {
                    Margin = EvletroThickness.Thickness(10, 5),
                };

                button.Clicked += (s, e) =>
                {
                    // wir kennen die parkingInfo-Dictionary auf dem Smartphone, wir rufen die Webseite auf:
                    Device.OpenUri(new Uri(parkingInfo.Attributes["url"]));
                };

                // The button is added last, so it sits below the rates.
                infoStackLayout.Children.Add(button);
            }

            return infoStackLayout;
        }

        /// <summary>
        /// returns the aggregated walk instruction in string mde
        /// </summary>
        protected virtual string GetWalkInstructionString()
        {
            // The result is built in order: optional pre-text line, then the action phrase with
            // the location, then the description, then optional elevation debug info, then the
            // distance, and finally a pass that translates digits in the whole string.
            string instructionString = "";

            if (string.IsNullOrEmpty(_tripEvent.ActionPreText) == false)
            {
                // The pre-text becomes its own line, ending in a comma and newline.
                instructionString = _tripEvent.ActionPreText + ",\n";
            }

            if (_tripEvent.LocationText != null && _tripEvent.LocationText != "")
            {
                // Gehen sie X 
                instructionString += I18n.Get("TripDetail_" + _tripEvent.ActionName) + " ";

                // STRAIGHT yields "<action> <straight-at text> <location>". Every other action
                // outside the special cases below yields "<action> <turn-at text> <location>".
                if (_tripEvent.CurrentAction.Equals(Basic.TripEvent.Action.STRAIGHT))
                {

                    // Gehen sie X Geradeaus Richtung X
                    instructionString += I18n.Get("TripDetail_STRAIGHT_AT") + " " + _tripEvent.LocationText;
                }
                else if (_tripEvent.CurrentAction == Basic.TripEvent.Action.SEGMENT)
                {
                    // Gehen sie X 
                    instructionString = _tripEvent.LocationText;
                }
                else if ((_tripEvent.CurrentAction.Equals(Basic.TripEvent.Action.PARK_AND_RIDE_END) || _tripEvent.CurrentAction.Equals(Basic.TripEvent.Action.PARK_AND_RIDE_START)))
                {
                    // Gehen sie X 
                    instructionString = _tripEvent.LocationText;
                }
                else
                {
                    // Gehen sie X Rechts Abbiegen Richtung X
                    instructionString += I18n.Get("TripDetail_TURN_AT") + " " + _tripEvent.LocationText;
                }
            }
            else
            {
                // Without location text, only the translated action name is appended, after any
                // pre-text.
                instructionString += I18n.Get("TripDetail_" + _tripEvent.ActionName);
            }

            // A null description makes `?.Length > 0` false, so null and empty descriptions are
            // both skipped.
            if (_tripEvent.ActionDescription?.Length > 0)
            {
                instructionString += ",\n" + _tripEvent.ActionDescription;
            }

            if (AppConfig.Instance.TripEvents_AddTurnInstructionsDebugInfo)
            {
                // `Double.MinValue` marks an unknown elevation, so only a real value is appended
                // in this debug output.
                if (_tripEvent.Location.Elevation > Double.MinValue)
                {
                    instructionString += " [" + _tripEvent.Location.Elevation.ToString() + "m üNN]";
                }
            }

            // Zero and negative distances add no distance line.
            if (_tripEvent.Distance > 0)
            {
                Double distance = _tripEvent.Distance;
                String unitOfLength = String.Empty;
                // The unit comes from the app setting "UnitOfLength". If it is missing or not
                // exactly "MILES", the distance is left unconverted.
                if (Com.Evletro.Common.Profile.ProfileManager.Instance.HasAppSetting("UnitOfLength"))
                {
                    unitOfLength = (String)Com.Evletro.Common.Profile.ProfileManager.Instance.GetAppSetting("UnitOfLength");
                }
                if (!string.IsNullOrEmpty(unitOfLength) && unitOfLength.Equals("MILES"))
                {
                    // The distance is taken as metres: times 3.2808399 gives feet, divided by 5280
                    // gives miles, rounded to two decimals. For example, 1000 gives 0.62. A result
                    // under 0.01, such as 5 m giving 0.00, is raised to 0.01 so a short walk never
                    // shows zero.
                    Double miles = (Math.Round(distance * 3.2808399 / 5280, 2));
                    if (miles < 0.01)
                    {
                        miles = 0.01;
                    }
                    distance = miles;
                }

                instructionString += "\n\n";
                // The template's "-value-" takes the culture-formatted number after digit
                // translation, and "-unit-" takes the miles text or the default distance unit
                // text.
                String substring = I18n.Get("DistanceTemplate")
                    .Replace("-value-", I18n.TranslateNumbers(Convert.ToString(distance)))
                    .Replace("-unit-", "MILES".Equals(unitOfLength) ? I18n.Get("Miles") : I18n.Get("TripDetail_UnitDistance"));
                instructionString += substring;
            }

            // Digit translation is applied to the whole instruction, so numbers inside the
            // pre-text, location, description and elevation are translated too.
            instructionString = I18n.TranslateNumbers(instructionString);

            return instructionString;
        }

        /// <summary>
        /// Builds the row for a stop that the vehicle passes through. The stop name goes top-left,
        /// an optional real-time status hint goes below it, and an optional occupancy icon goes in
        /// the second column. The whole row is wrapped in a padded, tappable and accessible
        /// `ContentView`.
        /// </summary>
        protected virtual Xamarin.Forms.View GetPassThroughStopVehicleInstructionView()
        {

            var viewAll = new ContentView

            {
                Padding = new Thickness(_spacerInstructionViewLeft, _PassThroughThicknessTop, _spacerInstructionViewRight, _spacerInsructionViewLarge)
            };

            // The first column is star-sized so the name fills the width, and the following auto
            // columns take only what their content needs.
            var gridPassThroughStopVehicleInstructions = new Grid

            {
                RowSpacing = 0,

                ColumnSpacing = 0,
            };
            gridPassThroughStopVehicleInstructions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            gridPassThroughStopVehicleInstructions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridPassThroughStopVehicleInstructions.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridPassThroughStopVehicleInstructions.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridPassThroughStopVehicleInstructions.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var stationNameLabel = new Label
            {
                Text = _tripEvent.Location.FullName,
                Style = _labelSmallStyleForTripDetails,
                HorizontalOptions = LayoutOptions.Start,
            };
            stationNameLabel.SetAutomationProperties("ContentView.Label.PassThroughStopVehicleInstruction");

            gridPassThroughStopVehicleInstructions.Children.Add(stationNameLabel, 0, 0);

            // The helper decides from the event and its type whether a real-time status hint
            // applies. When it does, the hint goes in column 0 of the second row.
            var timeHelper = TripEventTimeHelper.CreateInstance(_tripEvent, _tripEventType);
            if (timeHelper.ShowRealTimeStatusHint())
            {
                gridPassThroughStopVehicleInstructions.Children.Add(timeHelper.GetRealTimeStatusHint(), 0, 1);
            }

            // An `EFAOccupancy` of -1 means there is no occupancy data. The icon also needs the
            // config flag, and it is fixed at 30×30.
            if (Com.Evletro.Common.Util.AppConfig.Instance.TripDetails_ShowEfaOccuopancyView && _tripEvent.Location.AdditionalStopInfo.EFAOccupancy != -1)
            {
                Image occupancyImage = new Image
                {
                    Source = OccupancyHelper.Instance.GetEFAOccupancyIconName(_tripEvent.Location.AdditionalStopInfo.EFAOccupancy),
                    HeightRequest = 30,
                    WidthRequest = 30,
                    VerticalOptions = LayoutOptions.Center
                };

                gridPassThroughStopVehicleInstructions.Children.Add(occupancyImage, 1, 0);
            }

            // Highlighting colors the background of each child added so far, not the padding
            // around the grid. For this reason the check runs after all children are added.
            if (IsHighlighted())
            {
                foreach (var child in gridPassThroughStopVehicleInstructions.Children)
                {
                    child.BackgroundColor = _highlightParameters.HighlightColor;
                }
            }

            viewAll.Content = gridPassThroughStopVehicleInstructions;

            // Attaches the tap handling to the outer wrapper, so taps on the padding count too.
            AddTapGestureRecognizerToView(viewAll, _tripEvent);

            viewAll.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);

            // Uses the same condition as the icon, so the accessibility text includes the
            // occupancy text only when the icon is shown.
            if (Com.Evletro.Common.Util.AppConfig.Instance.TripDetails_ShowEfaOccuopancyView && _tripEvent.Location.AdditionalStopInfo.EFAOccupancy != -1)
            {
                viewAll.SetAutomationProperties("TripEventVisualizer.Wrapper.PassThroughVehicle", _tripEvent.Location.FullName + ", " + OccupancyHelper.Instance.GetEFAOccupancyText(_tripEvent.Location.AdditionalStopInfo.EFAOccupancy));
            }
            else
            {
                viewAll.SetAutomationProperties("TripEventVisualizer.Wrapper.PassThroughVehicle", _tripEvent.Location.FullName);
            }

            return viewAll;
        }

        /// <summary>
        /// Builds the vertical line drawing for this event, sized to the drawing width resource and
        /// the parent grid's current height. The height is read once, so the drawing reflects the
        /// parent's size at the time of the call.
        /// </summary>
        protected virtual View GetEvletroGeometryView()
        {
            var height = _wrapperGridParent.Height;

            TripEventDrawingHelper drawingHelper = new TripEventDrawingHelper();

            if (AppConfig.Instance.Drawing_CustomizeColors)
            {

                // -1 means no line is known, and the drawing helper keeps its default primary
                // color.
                int motCodeType = -1;
                // For these event types the event's own line is drawn, because the passenger is on
                // or boarding that vehicle.
                if (_tripEventType.Equals(TripEventVisualizer.TripEventType.EnterVehicle)
                    || _tripEventType.Equals(TripEventVisualizer.TripEventType.EnterDriving)
                    || _tripEventType.Equals(TripEventVisualizer.TripEventType.PassThroughStopVehicle)
                    || _tripEventType.Equals(TripEventVisualizer.TripEventType.ExitVehicleAndInterchange)
                    || _tripEventType.Equals(TripEventVisualizer.TripEventType.ConnectionInfo97)
                    )
                {
                    motCodeType = _tripEvent.Line.MotTypeOrCode;
                }
                else if (_tripEventType.Equals(TripEventVisualizer.TripEventType.ExitVehicleAndWalk)
                    || _tripEventType.Equals(TripEventVisualizer.TripEventType.ExitVehicleAndReachedDestination)
                    || _tripEventType.Equals(TripEventVisualizer.TripEventType.ConnectionInfo98)
                    )
                {
                    // For exit types the colored segment belongs to the vehicle just left, so the
                    // predecessor's line is used. Without a predecessor the code stays at -1 and
                    // the default color is kept.
                    if (_tripEvent.Predecessor != null)
                    {
                        motCodeType = _tripEvent.Predecessor.Line.MotTypeOrCode;
                    }
                }

                UtilBasic.EvletroColor color;
                // The mot code is looked up in the configured color table. Only a hit replaces the
                // primary color, using the RGB values stored there.
                if (motCodeType != -1 && AppConfig.Instance.MotColors.TryGetValue(motCodeType, out color))
                {

                    var motColor = Xamarin.Forms.Color.FromRgb(color.Red, color.Green, color.Blue);
                    drawingHelper.ColorMotPrimary = motColor;
                }
            }

            // The width comes from the "DrawingWidth" application resource, which must hold a
            // double for the cast to work.
            var evletroGeometryView = drawingHelper.GetTripVisualizationView((double)Xamarin.Forms.Application.Current.Resources["DrawingWidth"],
                                                                            height,
                                                                            _tripVisualizationType);

            evletroGeometryView.SetAutomationProperties("ContentView.View.EvletroGeometry");

            return evletroGeometryView;
        }




    }
}
