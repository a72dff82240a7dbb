/*
 * Builds the detail panel for a shared-mobility map point by turning the vehicle or station data
 * in _odv.CoordInfoDetail into two-column key/value rows. The constructor creates a padded outer
 * StackLayout. InitContent then picks one vehicle or station builder from the point's Type and its
 * vehicle or station type string, appends the provider section, and puts the finished layout into
 * Content on the main thread. Each builder returns its own Grid with an auto-width key column and
 * a star-width value column, uses a local counter for the next free row, and most close their
 * groups with full-width separators. All builders are virtual, so a subclass can replace one
 * section and keep the selection logic.
 */
using System;
using Com.Evletro.Common.Util;
using Xamarin.Forms;
using Com.Evletro.Common.Efa.Basic;
using I18n = Com.Evletro.Common.I18n;

namespace Evletro.Companion.Efa.Views.Point
{
    /// <summary>
    /// _odv, _contentLayout and the label helpers (GetKeyLabel, GetValueLabel, GetSeperatorView,
    /// GetUriLabel, GetHyperlinkLabel) are not declared here; they come from BottomBaseContentView,
    /// and every builder reads its data from _odv.
    /// </summary>
    public class BottomModeSharerContentView : BottomBaseContentView
    {
        /// <summary>
        /// This field is public and assignable, so setting it to a subclass type makes
        /// CreateInstance build that subclass instead. That type needs a public constructor taking
        /// an Odv.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(BottomModeSharerContentView);

        /// <summary>
        /// Creates the view by reflection from TEMPLATE_TYPE rather than with new, so the concrete
        /// class can be swapped at run time. If TEMPLATE_TYPE does not derive from this class, the
        /// cast throws InvalidCastException; if it lacks a matching constructor, Activator throws.
        /// </summary>
        public static BottomModeSharerContentView CreateInstance(Odv odv)
        {
            return (BottomModeSharerContentView)(Activator.CreateInstance(TEMPLATE_TYPE, odv));
        }

        /// <summary>
        /// InitLayout must run first because InitContent fills _contentLayout. InitContent is
        /// virtual and called from here, so an override runs before a subclass constructor body and
        /// cannot rely on fields that constructor sets.
        /// </summary>
        public BottomModeSharerContentView(Odv odv) : base(odv)
        {
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Creates the outer container with 10 units of padding on every side. InitContent later
        /// adds the detail stack and the bottom spacer to it.
        /// </summary>
        private void InitLayout()
        {
            _contentLayout = new StackLayout
            {
                Padding = new Thickness(10)
            };
        }

        /// <summary>
        /// Rebuilds the whole panel: it first clears the outer layout so a repeated call does not
        /// stack a second copy, then adds at most one type-specific section and the provider
        /// section. A FREEFLOATER point with a null Vehicle, a STATION point with a null Station,
        /// or any other Type gets no type-specific section and shows only the provider section.
        /// </summary>
        protected virtual void InitContent()
        {
            _contentLayout?.Children.Clear();

            var content = new StackLayout
            {
                Spacing = 10
            };

            // Type is compared with ==, so "FREEFLOATER" and "STATION" must match exactly,
            // including case.
            if (_odv.CoordInfoDetail.Type == "FREEFLOATER" && _odv.CoordInfoDetail.Vehicle != null)
            {
                // Matching differs per type. Only "BIKE" and "bike" select the bike view, so
                // "Bike" does not. "mini" matches in any case after ToLower, and "MOTORCYCLE" must
                // be upper case. Any other string falls through to GetCarDetails. A null
                // VehicleType throws on the first Equals call.
                if (_odv.CoordInfoDetail.Vehicle.VehicleType.Equals("BIKE") || _odv.CoordInfoDetail.Vehicle.VehicleType.Equals("bike"))
                {
                    content.Children.Add(GetBikeDetails());
                }
                else if (_odv.CoordInfoDetail.Vehicle.VehicleType.ToLower().Equals("mini"))
                {
                    content.Children.Add(GetMiniDetails());
                }
                else if (_odv.CoordInfoDetail.Vehicle.VehicleType.Equals("MOTORCYCLE"))
                {
                    content.Children.Add(GetMotorcyleDetails());
                }
                else
                {
                    // Fallback for every vehicle type not matched above, so an unrecognised
                    // vehicle still gets the car layout with plate, specification, state and fuel
                    // rows.
                    content.Children.Add(GetCarDetails());
                }
            }
            else if (_odv.CoordInfoDetail.Type == "STATION" && _odv.CoordInfoDetail.Station != null)
            {
                // Same exact-case rule as for vehicles: only "BIKE" or "bike" give the
                // bike-station view, and any other StationType is treated as a car station.
                if (_odv.CoordInfoDetail.Station.StationType.Equals("BIKE") || _odv.CoordInfoDetail.Station.StationType.Equals("bike"))
                {
                    content.Children.Add(GetBikeStationDetails());
                }
                else
                {
                    content.Children.Add(GetCarStationDetails());
                }
            }

            // Added unconditionally and after the type-specific section, so the provider links
            // always sit at the bottom of the stack.
            content.Children.Add(GetProviderDetails());

            // GetProviderDetails always returns a Grid, so the stack holds at least one child here
            // and this branch runs on every call.
            if (content.Children.Count > 0)
            {
                _contentLayout?.Children.Add(content);

                // A fixed 50-unit empty box below the details leaves blank space under the last
                // row.
                _contentLayout.Children.Add(new BoxView { HeightRequest = 50 });

                // Content is assigned through MainThreadHelper because Xamarin.Forms view
                // properties must be changed on the main thread. The layout itself is built on
                // whichever thread called InitContent.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    Content = _contentLayout;
                });
            }
        }

        /// <summary>
        /// Lists a bike station's free vehicles and empty slots, one row per dictionary entry, with
        /// a header row before each group. Example: two FreeVehicles entries and one EmptySlots
        /// entry give the header at row 0, entries at rows 1 and 2, a separator at 3, the
        /// EmptySlots header at 4, its entry at 5 and the closing separator at 6.
        /// </summary>
        protected virtual View GetBikeStationDetails()
        {
            Grid details = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            // Column 0 sizes to the widest key label and column 1 takes the remaining width. Every
            // builder in this class uses this same two-column shape.
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            // Index of the next free row. Each add uses it and then increments it, so rows never
            // overlap.
            int row = 0;
            // A null or empty FreeVehicles dictionary skips the whole group, including its header.
            if (_odv.CoordInfoDetail.Station.FreeVehicles != null && _odv.CoordInfoDetail.Station.FreeVehicles.Count != 0)
            {
                // The header uses the bare group key; the entry rows below append the upper-cased
                // vehicle kind to it.
                details.Children.Add(GetKeyLabel("FreeVehicles", BottomViewType.MODESHARER, true), 0, row);
                row++;

                foreach (var kvp in _odv.CoordInfoDetail.Station.FreeVehicles)
                {
                    details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    // Each key is upper-cased and appended to the group prefix, so an entry keyed
                    // "ebike" looks up the label key "FreeVehicles_EBIKE". The value column shows
                    // the entry's value through ToString.
                    details.Children.Add(GetKeyLabel("FreeVehicles_" + kvp.Key.ToUpper(), BottomViewType.MODESHARER), 0, row);
                    details.Children.Add(GetValueLabel(kvp.Value.ToString()), 1, row);

                    row++;
                }
            }

            if (_odv.CoordInfoDetail.Station.EmptySlots != null && _odv.CoordInfoDetail.Station.EmptySlots.Count != 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                // The separator spans from column 0 up to 2, that is both columns, on its own row.
                // It is added even when FreeVehicles was empty, so the empty-slot group then
                // begins with a separator at row 0.
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;

                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("EmptySlots", BottomViewType.MODESHARER, true), 0, row);
                row++;

                foreach (var kvp in _odv.CoordInfoDetail.Station.EmptySlots)
                {
                    details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    details.Children.Add(GetKeyLabel("EmptySlots_" + kvp.Key.ToUpper(), BottomViewType.MODESHARER), 0, row);
                    details.Children.Add(GetValueLabel(kvp.Value.ToString()), 1, row);

                    row++;
                }
            }

            // A station with neither dictionary filled yields an empty Grid with no separator.
            if (details.Children.Count != 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            return details;
        }

        /// <summary>
        /// Shows only the vehicle Id for a free-floating bike, followed by a separator.
        /// </summary>
        protected virtual View GetBikeDetails()
        {
            Grid details = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            int row = 0;

            details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            details.Children.Add(GetKeyLabel("VehicleId", BottomViewType.MODESHARER, true), 0, row);
            details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.Id), 1, row);
            row++;


            // The Id row was just added, so this condition holds on every call and the separator
            // always follows it.
            if (details.Children.Count != 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            return details;
        }

        /// <summary>
        /// Builds a single VehicleModel row with no separator. The row is added even when
        /// VehicleModel is null or empty.
        /// </summary>
        protected virtual View GetScooterDetails()
        {
            Grid details = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            int row = 0;


            details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            details.Children.Add(GetKeyLabel("VehicleModel", BottomViewType.MODESHARER, true), 0, row);
            details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.VehicleModel), 1, row);
            row++;


            return details;
        }

        /// <summary>
        /// Collects the links that apply to this point: the provider website, an app link for the
        /// current platform, and a general info link from AppConfig. Unlike the other builders it
        /// adds no separators. It returns an empty Grid when no provider is found and
        /// ModeSharing_InfoURL is null.
        /// </summary>
        protected virtual View GetProviderDetails()
        {
            Grid details = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            int row = 0;

            // Looks up the provider by the point's ProviderID. A null result skips both the
            // website row and the app-link row, but not the info link below.
            ModeSharer provider = ModeSharingManager.Instance.GetProvider(_odv.CoordInfoDetail.ProviderID);
            if (provider != null)
            {
                if (!string.IsNullOrEmpty(provider.URL))
                {
                    details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    details.Children.Add(GetKeyLabel("ProviderURL", BottomViewType.MODESHARER, true), 0, row);
                    // The link text is the provider name, one space, then the localized suffix.
                    string titleLabel = provider.Name + " " + I18n.I18n.Get("ModeSharerDescLabel_ProviderURL_Value");
                    details.Children.Add(GetHyperlinkLabel(titleLabel, provider.URL), 1, row);
                    row++;
                }

                // Only Android is tested explicitly. Every other platform takes the else branch
                // with its IosURI and StoreUrl_Ios fields.
                if (Device.RuntimePlatform == Device.Android)
                {
                    // The row appears when any of three sources is set. The chain below then uses
                    // one of them in priority order: the vehicle's URI, then the station's URI,
                    // then the provider's store URL alone.
                    if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle?.AndroidURI)
                    || !string.IsNullOrEmpty(_odv.CoordInfoDetail.Station?.AndroidURI)
                    || !string.IsNullOrEmpty(provider.StoreUrl_Android))
                    {
                        details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        details.Children.Add(GetKeyLabel("AppUri", BottomViewType.MODESHARER, true), 0, row);
                        string titleLabel = I18n.I18n.Get("BottomView_AndroidUri");
                        // The localized text may contain the %%PROVIDER_NAME%% placeholder; for
                        // example "Open %%PROVIDER_NAME%%" with a provider named "X" becomes "Open
                        // X".
                        if (titleLabel.Contains("%%PROVIDER_NAME%%"))
                        {
                            titleLabel = titleLabel.Replace("%%PROVIDER_NAME%%", provider.Name);
                        }

                        // When a vehicle or station URI is used, the store URL is passed as a
                        // third argument alongside it. Only the last branch passes the store URL
                        // as the link itself.
                        if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle?.AndroidURI))
                        {
                            details.Children.Add(GetUriLabel(titleLabel, _odv.CoordInfoDetail.Vehicle?.AndroidURI, provider.StoreUrl_Android), 1, row);
                        }
                        else if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Station?.AndroidURI))
                        {
                            details.Children.Add(GetUriLabel(titleLabel, _odv.CoordInfoDetail.Station?.AndroidURI, provider.StoreUrl_Android), 1, row);
                        }
                        else if (!string.IsNullOrEmpty(provider.StoreUrl_Android))
                        {
                            details.Children.Add(GetUriLabel(titleLabel, provider.StoreUrl_Android), 1, row);
                        }
                        // Advances the row once for the key and its single value label, whichever
                        // branch supplied the value.
                        row++;
                    }
                }
                else
                {
                    // Mirrors the Android branch with the iOS fields and the BottomView_IosUri
                    // text, using the same vehicle, station, store priority.
                    if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle?.IosURI)
                    || !string.IsNullOrEmpty(_odv.CoordInfoDetail.Station?.IosURI)
                    | !string.IsNullOrEmpty(provider.StoreUrl_Ios))
                    {
                        details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        details.Children.Add(GetKeyLabel("AppUri", BottomViewType.MODESHARER, true), 0, row);
                        string titleLabel = I18n.I18n.Get("BottomView_IosUri");
                        if (titleLabel.Contains("%%PROVIDER_NAME%%"))
                        {
                            titleLabel = titleLabel.Replace("%%PROVIDER_NAME%%", provider.Name);
                        }

                        if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle?.IosURI))
                        {
                            details.Children.Add(GetUriLabel(titleLabel, _odv.CoordInfoDetail.Vehicle?.IosURI, provider.StoreUrl_Ios), 1, row);
                        }
                        else if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Station?.IosURI))
                        {
                            details.Children.Add(GetUriLabel(titleLabel, _odv.CoordInfoDetail.Station?.IosURI, provider.StoreUrl_Ios), 1, row);
                        }
                        else if (!string.IsNullOrEmpty(provider.StoreUrl_Ios))
                        {
                            details.Children.Add(GetUriLabel(titleLabel, provider.StoreUrl_Ios), 1, row);
                        }
                        row++;
                    }
                }
            }

            // Only null is tested here, so an empty string still produces the row. The row is
            // shown whether or not a provider was found.
            if (AppConfig.Instance.ModeSharing_InfoURL != null)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("InfoURL", BottomViewType.MODESHARER, true), 0, row);
                string titleLabel = I18n.I18n.Get("ModeSharerDescLabel_InfoURL_Value");

                // Called with two arguments, so this link has no store URL passed alongside it.
                details.Children.Add(GetUriLabel(titleLabel, AppConfig.Instance.ModeSharing_InfoURL), 1, row);
                row++;
            }

            return details;
        }

        /// <summary>
        /// Lists the plates of the vehicles at a car station, one row per vehicle whose Plate is
        /// not null. If the station has vehicles but none has a plate, the grid stays empty with no
        /// separator. If it has no vehicles, it gets a single row with the localized
        /// ModeSharerDescLabel_NoCarsAvailable text instead. A null Vehicles list throws on Count.
        /// </summary>
        protected virtual View GetCarStationDetails()
        {
            Grid details = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            int row = 0;

            if (_odv.CoordInfoDetail.Station.Vehicles.Count > 0)
            {
                foreach (Odv.Vehicle vehicle in _odv.CoordInfoDetail.Station.Vehicles)
                {
                    // Vehicles without a plate are skipped without using up a row, so the listed
                    // plates stay on consecutive rows.
                    if (vehicle.Plate != null)
                    {
                        details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                        details.Children.Add(GetKeyLabel("Plate", BottomViewType.MODESHARER, true), 0, row);
                        details.Children.Add(GetValueLabel(vehicle.Plate), 1, row);
                        row++;
                    }
                }
            }
            else
            {
                // The no-cars label goes in column 0 only and takes the LabelMediumStyle resource
                // from the application's resources.
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Label noCarsLabel = new Label
                {
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    Text = I18n.I18n.Get("ModeSharerDescLabel_NoCarsAvailable")
                };
                details.Children.Add(noCarsLabel, 0, row);
                row++;
            }

            // Adds the closing separator when at least one plate or the no-cars message was
            // placed.
            if (details.Children.Count != 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            return details;
        }

        /// <summary>
        /// Layout for a "mini" vehicle, with the same rows as GetCarDetails in three groups: the
        /// plate; then model, engine, gearshift and capacity; then interior state, exterior state
        /// and fuel. The first two groups are each closed by a separator only when they produced a
        /// row.
        /// </summary>
        protected virtual View GetMiniDetails()
        {
            Grid details = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            int row = 0;

            // Plate is tested only for null, so an empty plate string still gets a row and its
            // separator.
            if (_odv.CoordInfoDetail.Vehicle.Plate != null)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("Plate", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle?.Plate), 1, row);
                row++;

                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            // Records whether any of the four specification rows was added, so the separator after
            // that group appears only when the group is not empty.
            bool existsCarInfo = false;
            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.VehicleModel))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("VehicleModel", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.VehicleModel), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.EngineType))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("EngineType", BottomViewType.MODESHARER, true), 0, row);
                // The raw engine type is appended to a fixed key before localizing; a value "X"
                // looks up "ModeSharerDescLabel_EngineType_X". Gearshift, interior state and
                // exterior state follow the same pattern with their own prefixes.
                string valuewithI18n = I18n.I18n.Get("ModeSharerDescLabel_EngineType_" + _odv.CoordInfoDetail.Vehicle.EngineType);
                details.Children.Add(GetValueLabel(valuewithI18n), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.GearshiftType))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("GearshiftType", BottomViewType.MODESHARER, true), 0, row);
                string valueGearshift = I18n.I18n.Get("ModeSharerDescLabel_GearshiftType_" + _odv.CoordInfoDetail.Vehicle.GearshiftType);
                details.Children.Add(GetValueLabel(valueGearshift), 1, row);
                row++;
                existsCarInfo = true;
            }

            // A capacity of 0 or less hides the row; a capacity of 4 shows "4".
            if (_odv.CoordInfoDetail.Vehicle.Capacity > 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("Capacity", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.Capacity.ToString()), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (existsCarInfo)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            // State rows do not set existsCarInfo; they belong to the last group, which only the
            // final separator closes.
            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.InteriorState))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("InteriorState", BottomViewType.MODESHARER, true), 0, row);
                string valueInteriorState = I18n.I18n.Get("ModeSharerDescLabel_InteriorState_" + _odv.CoordInfoDetail.Vehicle.InteriorState);
                details.Children.Add(GetValueLabel(valueInteriorState), 1, row);
                row++;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.ExteriorState))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("ExteriorState", BottomViewType.MODESHARER, true), 0, row);
                string valueExteriorState = I18n.I18n.Get("ModeSharerDescLabel_ExteriorState_" + _odv.CoordInfoDetail.Vehicle.ExteriorState);
                details.Children.Add(GetValueLabel(valueExteriorState), 1, row);
                row++;
            }

            // Zero counts as a reading: 0 shows "0 %" and 42 shows "42 %", while any negative
            // value such as -1 hides the row.
            if (_odv.CoordInfoDetail.Vehicle.FuelLevel >= 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("FuelLevel", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.FuelLevel.ToString() + " %"), 1, row);
                row++;
            }


            // This tests the whole grid rather than the last group, so the final separator is
            // added whenever any earlier row exists.
            if (details.Children.Count != 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            return details;
        }

        /// <summary>
        /// Motorcycle layout: the same plate and specification groups and fuel row as the car
        /// layout, but no interior or exterior state rows.
        /// </summary>
        protected virtual View GetMotorcyleDetails()
        {
            Grid details = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            int row = 0;

            if (_odv.CoordInfoDetail.Vehicle.Plate != null)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("Plate", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle?.Plate), 1, row);
                row++;

                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            // Set by any of the model, engine, gearshift or capacity rows, just as in the car and
            // mini layouts.
            bool existsCarInfo = false;
            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.VehicleModel))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("VehicleModel", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.VehicleModel), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.EngineType))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("EngineType", BottomViewType.MODESHARER, true), 0, row);
                string valueEngineType = I18n.I18n.Get("ModeSharerDescLabel_EngineType_" + _odv.CoordInfoDetail.Vehicle.EngineType);
                details.Children.Add(GetValueLabel(valueEngineType), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.GearshiftType))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("GearshiftType", BottomViewType.MODESHARER, true), 0, row);
                string valueGearshiftType = I18n.I18n.Get("ModeSharerDescLabel_GearshiftType_" + _odv.CoordInfoDetail.Vehicle.GearshiftType);
                details.Children.Add(GetValueLabel(valueGearshiftType), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (_odv.CoordInfoDetail.Vehicle.Capacity > 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("Capacity", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.Capacity.ToString()), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (existsCarInfo)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }


            // Same rule as the other vehicle layouts: negative fuel levels are hidden, and 0 and
            // above are shown with a percent sign.
            if (_odv.CoordInfoDetail.Vehicle.FuelLevel >= 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("FuelLevel", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.FuelLevel.ToString() + " %"), 1, row);
                row++;
            }

            if (details.Children.Count != 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            return details;
        }

        /// <summary>
        /// Default vehicle layout, used for any free-floating vehicle type not matched as bike,
        /// mini or motorcycle. InitContent has already checked that Vehicle is not null before
        /// calling it.
        /// </summary>
        protected virtual View GetCarDetails()
        {
            Grid details = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            details.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            int row = 0;

            // The plate gets a group of its own, with a separator directly beneath it.
            if (_odv.CoordInfoDetail.Vehicle.Plate != null)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("Plate", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle?.Plate), 1, row);
                row++;

                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            // Any specification row below sets this flag, so the group separator is drawn only
            // after a non-empty group.
            bool existsCarInfo = false;
            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.VehicleModel))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("VehicleModel", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.VehicleModel), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.EngineType))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("EngineType", BottomViewType.MODESHARER, true), 0, row);
                string valueEngineType = I18n.I18n.Get("ModeSharerDescLabel_EngineType_" + _odv.CoordInfoDetail.Vehicle.EngineType);
                details.Children.Add(GetValueLabel(valueEngineType), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.GearshiftType))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("GearshiftType", BottomViewType.MODESHARER, true), 0, row);
                string valueGearshiftType = I18n.I18n.Get("ModeSharerDescLabel_GearshiftType_" + _odv.CoordInfoDetail.Vehicle.GearshiftType);
                details.Children.Add(GetValueLabel(valueGearshiftType), 1, row);
                row++;
                existsCarInfo = true;
            }

            if (_odv.CoordInfoDetail.Vehicle.Capacity > 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("Capacity", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.Capacity.ToString()), 1, row);
                row++;
                existsCarInfo = true;
            }

            // Separates the specification group from the state and fuel rows that follow.
            if (existsCarInfo)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.InteriorState))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("InteriorState", BottomViewType.MODESHARER, true), 0, row);
                string valueInteriorState = I18n.I18n.Get("ModeSharerDescLabel_InteriorState_" + _odv.CoordInfoDetail.Vehicle.InteriorState);
                details.Children.Add(GetValueLabel(valueInteriorState), 1, row);
                row++;
            }

            if (!string.IsNullOrEmpty(_odv.CoordInfoDetail.Vehicle.ExteriorState))
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("ExteriorState", BottomViewType.MODESHARER, true), 0, row);
                string valueExteriorState = I18n.I18n.Get("ModeSharerDescLabel_ExteriorState_" + _odv.CoordInfoDetail.Vehicle.ExteriorState);
                details.Children.Add(GetValueLabel(valueExteriorState), 1, row);
                row++;
            }

            if (_odv.CoordInfoDetail.Vehicle.FuelLevel >= 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetKeyLabel("FuelLevel", BottomViewType.MODESHARER, true), 0, row);
                details.Children.Add(GetValueLabel(_odv.CoordInfoDetail.Vehicle.FuelLevel.ToString() + " %"), 1, row);
                row++;
            }


            // As in the other vehicle layouts, this fires when any row at all was added, not just
            // one from the state and fuel group.
            if (details.Children.Count != 0)
            {
                details.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                details.Children.Add(GetSeperatorView(), 0, 2, row, row + 1);
                row++;
            }

            return details;
        }
    }
}
