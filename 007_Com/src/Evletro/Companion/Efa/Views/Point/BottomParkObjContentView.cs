/*
 * Fetches details for one parking-related object and renders them as a scrollable-style stack of
 * key/value grids in a bottom content view. The constructor starts a ParkObjectRequest with the
 * view itself as listener. When OnResponseReceived fires, the returned Odv replaces the field,
 * InitLayout creates the outer padded stack, and InitContent picks a builder by the Odv type
 * string. Each builder fills _wrapper with optional section grids, and each grid returns null when
 * it has no rows. Finally the built layout is assigned to Content on the main thread and a
 * MessagingCenter message announces that the information arrived.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Basic;
using static Com.Evletro.Common.Efa.Basic.ChargingStation;
using Com.Evletro.Common.Efa.Http.ParkingObject;
using Com.Evletro.Common.Http;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Point
{
    /// <summary>
    /// Bottom panel content for park-and-ride, parking, bike-and-ride and charging-station objects;
    /// also acts as its own HTTP listener so the response callback can rebuild the panel.
    /// </summary>
    public class BottomParkObjContentView : BottomBaseContentView, IHttpListener
    {
        /// <summary>
        /// Type used by CreateInstance; it is a public static field, so assigning a subclass type
        /// here makes the factory build that subclass instead. The type must derive from this
        /// class, or the cast in CreateInstance throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(BottomParkObjContentView);

        /// <summary>
        /// Per-response stack of sections; set by InitPRContent, InitBRContent or
        /// InitCharchingStationContent and read by InitContent right after. If the Odv type matches
        /// no builder, it keeps whatever value it had before, which is null on the first response.
        /// </summary>
        protected StackLayout _wrapper;

        /// <summary>
        /// Activator.CreateInstance(Type, object[]) only matches public constructors, so a subclass
        /// assigned to TEMPLATE_TYPE needs a public constructor taking a single Odv.
        /// </summary>
        public static BottomParkObjContentView CreateInstance(Odv odv)
        {
            return (BottomParkObjContentView)Activator.CreateInstance(TEMPLATE_TYPE, odv);
        }

        /// <summary>
        /// The view renders nothing of its own here; all content is built later, when the request
        /// reports back through OnResponseReceived.
        /// </summary>
        public BottomParkObjContentView(Odv odv) : base(odv)
        {
            // Passing this registers the view as the request's listener, so the three
            // IHttpListener methods below receive its outcome.
            ParkObjectRequest request = new ParkObjectRequest(odv, this);
            request.Start();
        }

        /// <summary>
        /// Must run before InitContent, which adds children to _contentLayout without a null check
        /// after the optional Clear.
        /// </summary>
        private void InitLayout()
        {
            _contentLayout = new StackLayout
            {
                Padding = new Thickness(10, 10, 10, 10),
            };
        }

        /// <summary>
        /// Builds the whole panel from the current _odv; expects InitLayout to have run first, as
        /// OnResponseReceived does.
        /// </summary>
        protected virtual void InitContent()
        {
            // Null-conditional because the base field may not yet be assigned when a subclass
            // calls this out of the usual order.
            _contentLayout?.Children.Clear();

            // Type strings are compared exactly and case-sensitively; "park_and_ride" and
            // "parking" share one builder, and any other value leaves _wrapper untouched.
            if (_odv.Type.Equals("park_and_ride") || _odv.Type.Equals("parking"))
            {
                InitPRContent();
            }
            else if (_odv.Type.Equals("charging_station"))
            {
                InitCharchingStationContent();
            }
            else if (_odv.Type.Equals("bike_and_ride"))
            {
                InitBRContent();
            }

            // When no builder ran and _wrapper is still null, Content is never assigned, so the
            // panel keeps its earlier content.
            if (_wrapper != null)
            {
                // Every section builder skips empty sections, so an object with no usable data
                // ends up here with zero children and gets a single centred localized notice
                // instead.
                if (_wrapper.Children.Count == 0)
                {
                    _wrapper.Children.Add(new Label
                    {
                        Text = I18n.Get("ParkObject_no_information_available"),
                        HorizontalOptions = LayoutOptions.Center
                    });
                }

                // The wrapper goes first and an empty 50-unit BoxView follows it, leaving blank
                // space below the last section.
                _contentLayout.Children.Add(_wrapper);
                _contentLayout.Children.Add(new BoxView
                {
                    HeightRequest = 50
                });

                // Only the Content assignment is passed to MainThreadHelper.InvokeOnMainThread;
                // the view tree above is built on whichever thread called this method.
                MainThreadHelper.InvokeOnMainThread(() =>
                {
                    Content = _contentLayout;
                });
            }
        }

        /// <summary>
        /// Sections are added in a fixed order: station details, real-time occupancy, prices and
        /// provider link. A separator is added before a section only when the wrapper already holds
        /// something, so there is never a leading separator. Example: with no station details but
        /// with real-time and billing data, the result is real-time, separator, billing.
        /// </summary>
        protected virtual void InitPRContent()
        {
            _wrapper = new StackLayout
            {
                Spacing = 10
            };

            View stationDetails = GetPRStationDetails();
            if (stationDetails != null)
            {
                _wrapper.Children.Add(stationDetails);
            }

            View realtimeView = this.GetRealtimeView();
            if (realtimeView != null)
            {
                if (_wrapper.Children.Count > 0)
                {
                    _wrapper.Children.Add(this.GetSeperatorView());
                }
                _wrapper.Children.Add(realtimeView);
            }

            View billingView = this.GetBillingView();
            if (billingView != null)
            {
                if (_wrapper.Children.Count > 0)
                {
                    _wrapper.Children.Add(this.GetSeperatorView());
                }
                _wrapper.Children.Add(billingView);
            }

            View providerDetails = this.GetProviderDetails();
            if (providerDetails != null)
            {
                if (_wrapper.Children.Count > 0)
                {
                    _wrapper.Children.Add(this.GetSeperatorView());
                }
                _wrapper.Children.Add(providerDetails);
            }
        }

        /// <summary>
        /// Same section order and separator rule as InitPRContent, but the first section comes from
        /// GetBRStationDetails, which only knows the BICYCLE_BOX attribute.
        /// </summary>
        protected virtual void InitBRContent()
        {
            _wrapper = new StackLayout
            {
                Spacing = 10,
            };

            View stationDetails = GetBRStationDetails();
            if (stationDetails != null)
            {
                _wrapper.Children.Add(stationDetails);
            }

            View realtimeView = this.GetRealtimeView();
            if (realtimeView != null)
            {
                if (_wrapper.Children.Count > 0)
                {
                    _wrapper.Children.Add(this.GetSeperatorView());
                }
                _wrapper.Children.Add(realtimeView);
            }

            View billingView = this.GetBillingView();
            if (billingView != null)
            {
                if (_wrapper.Children.Count > 0)
                {
                    _wrapper.Children.Add(this.GetSeperatorView());
                }
                _wrapper.Children.Add(billingView);
            }

            View providerDetails = this.GetProviderDetails();
            if (providerDetails != null)
            {
                if (_wrapper.Children.Count > 0)
                {
                    _wrapper.Children.Add(this.GetSeperatorView());
                }
                _wrapper.Children.Add(providerDetails);
            }
        }

        /// <summary>
        /// Renders one block per charging point with no separators between blocks.
        /// </summary>
        protected virtual void InitCharchingStationContent()
        {
            _wrapper = new StackLayout
            {
                Spacing = 10,
            };

            // Unlike the other builders, this dereferences CoordInfoDetail and ChargingStation
            // with no null checks, so it relies on the response filling them for charging
            // stations.
            foreach (ChargingPoint chargingPoint in _odv.CoordInfoDetail.ChargingStation.ChargingPoints)
            {
                // GetChargingPointDetails always returns a layout, so each charging point adds one
                // child even when its header is null and its body grid is empty.
                _wrapper.Children.Add(GetChargingPointDetails(chargingPoint));
            }
        }

        /// <summary>
        /// Header, then a separator, then connector rows; the separator is only added together with
        /// a header, so a point with no provider data starts directly with its connectors.
        /// </summary>
        protected virtual View GetChargingPointDetails(ChargingPoint chargingPoint)
        {
            StackLayout layout = new StackLayout
            {
                Spacing = 10,
            };

            View header = this.GetChargingPointHeader(chargingPoint);
            if (header != null)
            {
                layout.Children.Add(header);
                layout.Children.Add(this.GetSeperatorView());
            }

            // The body grid is added even when none of its connectors qualify, in which case it is
            // an empty grid.
            layout.Children.Add(GetChargingPointBody(chargingPoint.ConnectorTypes));

            return layout;
        }

        /// <summary>
        /// Two-column grid: an auto-width key column and a star column that takes the remaining
        /// width for values; row counts up as each optional row is added.
        /// </summary>
        protected virtual View GetChargingPointHeader(ChargingPoint chargingPoint)
        {
            Grid grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto,
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star,
            });

            int row = 0;

            //Providername
            if (!string.IsNullOrEmpty(chargingPoint.ProviderName))
            {
                // The provider name is checked with IsNullOrEmpty, so a whitespace-only name still
                // produces a row, while the homepage URL below is checked with IsNullOrWhiteSpace.
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                grid.Children.Add(this.GetKeyLabel("ProviderName", BottomViewType.PARKOBJECT, true), 0, row);
                grid.Children.Add(this.GetValueLabel(chargingPoint.ProviderName, false), 1, row);
                row++;
            }

            //InfoURL
            if (!string.IsNullOrWhiteSpace(chargingPoint.ProviderHomepageUrl))
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                grid.Children.Add(this.GetKeyLabel("InfoURL", BottomViewType.PARKOBJECT, true), 0, row);
                // The link shows a fixed localized caption rather than the raw homepage address,
                // which is passed separately as the link target.
                string url = I18n.Get("ParkObjDescLabel_InfoURL_Value");
                grid.Children.Add(this.GetHyperlinkLabel(url, chargingPoint.ProviderHomepageUrl), 1, row);
                row++;
            }

            // Null lets GetChargingPointDetails skip both the header and its separator.
            if (grid.Children.Count == 0)
            {
                return null;
            }
            return grid;
        }

        /// <summary>
        /// For each qualifying connector this adds three rows: a bold heading spanning both
        /// columns, the plug type, and the maximum power.
        /// </summary>
        protected virtual View GetChargingPointBody(List<ConnectorType> connectorTypes)
        {
            Grid grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto,
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star,
            });

            int row = 0;

            foreach (ConnectorType connectorType in connectorTypes)
            {
                // A connector needs both PLUG and POWER_KW_MAX to be shown; connectors missing
                // either are skipped entirely and add no rows.
                if (connectorType.Properties["PLUG"] != null && connectorType.Properties["POWER_KW_MAX"] != null)
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });

                    // The number comes from the connector's position in the full list, not from a
                    // count of shown connectors. Example: three connectors where the second lacks
                    // a PLUG value give headings numbered 1 and 3.
                    string connectorText = I18n.Get("ParkObjDescLabel_ChargingPoint_Header") + " " + (connectorTypes.IndexOf(connectorType) + 1);
                    View header = this.GetValueLabel(connectorText, true);
                    // ColumnSpan is set on the view before it is added at column 0, so the heading
                    // stretches across the key and value columns.
                    Grid.SetColumnSpan(header, 2);
                    grid.Children.Add(header, 0, row);
                    row++;

                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("ChargingPoint_PlugType", BottomViewType.PARKOBJECT, true), 0, row);
                    // The raw PLUG property is turned into display text by
                    // ChargingStation.getPlugTypeString.
                    grid.Children.Add(this.GetValueLabel(ChargingStation.getPlugTypeString(connectorType.Properties["PLUG"]), false), 1, row);
                    row++;

                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("ChargingPoint_PlugMaxKW", BottomViewType.PARKOBJECT, true), 0, row);
                    // The power value is shown as stored with " kW" appended, so no number
                    // formatting or unit conversion happens here.
                    grid.Children.Add(this.GetValueLabel(connectorType.Properties["POWER_KW_MAX"] + " kW", false), 1, row);
                    row++;
                }
            }

            return grid;
        }

        /// <summary>
        /// Builds the parking-type and capacity rows for park-and-ride and parking objects; returns
        /// null when no row qualifies so InitPRContent can skip the section and its separator.
        /// </summary>
        protected virtual View GetPRStationDetails()
        {
            Grid grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto,
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star,
            });

            int row = 0;

            //Type
            if (_odv.Attributes.ContainsKey("paCharge") && !_odv.Attributes["paCharge"].Equals("UNDEFINED"))
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                grid.Children.Add(this.GetKeyLabel("paCharge", BottomViewType.PARKOBJECT, true), 0, row);
                // The attribute value becomes part of a localization key. Example: a paCharge
                // value of X is looked up as "ParkingObjectType_X"; the value UNDEFINED is
                // excluded by the check above.
                string parkingType = I18n.Get("ParkingObjectType_" + _odv.Attributes["paCharge"]);
                grid.Children.Add(this.GetValueLabel(parkingType, false), 1, row);
                row++;
            }

            //NumberOfParkingPlaces
            if ((_odv.Attributes.ContainsKey("NumberOfParkingPlaces") && int.TryParse(_odv.Attributes["NumberOfParkingPlaces"], out int parkingPlaces) && parkingPlaces >= 0) ||
                (_odv.Attributes.ContainsKey("CAR") && int.TryParse(_odv.Attributes["CAR"], out int carPlaces) && carPlaces >= 0))
            {
                // The row appears if either NumberOfParkingPlaces or CAR parses to an integer of
                // zero or more.
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                grid.Children.Add(this.GetKeyLabel("CAR", BottomViewType.PARKOBJECT, true), 0, row);
                string slots = string.Empty;
                // The displayed value is taken from NumberOfParkingPlaces whenever that key
                // exists, otherwise from CAR, and is shown as the raw string.
                if (_odv.Attributes.ContainsKey("NumberOfParkingPlaces"))
                {
                    slots = _odv.Attributes["NumberOfParkingPlaces"];
                }
                else
                {
                    slots = _odv.Attributes["CAR"];
                }

                grid.Children.Add(this.GetValueLabel(slots, false), 1, row);
                row++;
            }

            //CAR_HANDICAPPED
            if (_odv.Attributes.ContainsKey("Behinderten-P.") || _odv.Attributes.ContainsKey("CAR_HANDICAPPED"))
            {
                string handicapped = string.Empty;
                // When both the German-named key and CAR_HANDICAPPED exist, the German-named one
                // wins, and the English key is not consulted even if the winning value is blank.
                if (_odv.Attributes.ContainsKey("Behinderten-P."))
                {
                    handicapped = _odv.Attributes["Behinderten-P."];
                }
                else
                {
                    handicapped = _odv.Attributes["CAR_HANDICAPPED"];
                }

                // A blank or whitespace value drops the row, so a present key alone is not enough
                // to show it.
                if (!string.IsNullOrWhiteSpace(handicapped))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("CAR_HANDICAPPED", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(handicapped, false), 1, row);
                    row++;
                }
            }

            //CAR_FAMILY
            if (_odv.Attributes.ContainsKey("Familien-P.") || _odv.Attributes.ContainsKey("CAR_FAMILY"))
            {
                string family = string.Empty;
                // Same precedence as the handicapped row: the German-named key is preferred over
                // CAR_FAMILY, and a blank value drops the row.
                if (_odv.Attributes.ContainsKey("Familien-P."))
                {
                    family = _odv.Attributes["Familien-P."];
                }
                else
                {
                    family = _odv.Attributes["CAR_FAMILY"];
                }

                if (!string.IsNullOrWhiteSpace(family))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("CAR_FAMILY", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(family, false), 1, row);
                    row++;
                }
            }

            //CAR_FEMALE
            if (_odv.Attributes.ContainsKey("Frauen-P.") || _odv.Attributes.ContainsKey("CAR_FEMALE"))
            {
                string female = string.Empty;
                // Same precedence again: the German-named key is preferred over CAR_FEMALE, and a
                // blank value drops the row.
                if (_odv.Attributes.ContainsKey("Frauen-P."))
                {
                    female = _odv.Attributes["Frauen-P."];
                }
                else
                {
                    female = _odv.Attributes["CAR_FEMALE"];
                }

                if (!string.IsNullOrWhiteSpace(female))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("CAR_FEMALE", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(female, false), 1, row);
                    row++;
                }
            }

            // Each row adds two children, so a non-zero child count means at least one row was
            // built.
            if (grid.Children.Count > 0)
            {
                return grid;
            }
            return null;
        }

        /// <summary>
        /// Bike-and-ride details consist of a single optional row; the BICYCLE_BOX value is shown
        /// as stored, including when it is empty.
        /// </summary>
        protected virtual View GetBRStationDetails()
        {
            Grid grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto,
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star,
            });

            int row = 0;

            //BICYCLE_BOX
            if (_odv.Attributes.ContainsKey("BICYCLE_BOX"))
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                grid.Children.Add(this.GetKeyLabel("BICYCLE_BOX", BottomViewType.PARKOBJECT, true), 0, row);
                grid.Children.Add(this.GetValueLabel(_odv.Attributes["BICYCLE_BOX"], false), 1, row);
                row++;
            }

            if (grid.Children.Count > 0)
            {
                return grid;
            }
            return null;
        }

        /// <summary>
        /// Builds the real-time section in three parts, each optional: occupancy, a block of
        /// free-slot counts, and the last update time. Shared by the park-and-ride and
        /// bike-and-ride builders.
        /// </summary>
        protected virtual View GetRealtimeView()
        {
            Grid grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto,
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star,
            });

            int row = 0;
            // Records whether the occupancy row was added, so the free-slot block knows whether it
            // needs its own separator.
            bool haveData = false;

            // The null-conditional chain makes a missing CoordInfoDetail or RealTimeInfo count as
            // no data; the lifted comparison with 0 is false for null and also rejects negative
            // values.
            if (_odv.CoordInfoDetail?.RealTimeInfo?.OccupiedPlaces != null && _odv.CoordInfoDetail?.RealTimeInfo?.OccupiedPlaces >= 0)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                grid.Children.Add(this.GetKeyLabel("UsedParkingPlaces", BottomViewType.PARKOBJECT, true), 0, row);
                // The value is shown as the number followed by a percent sign.
                grid.Children.Add(this.GetValueLabel(_odv.CoordInfoDetail.RealTimeInfo.OccupiedPlaces.ToString() + "%", false), 1, row);
                row++;

                haveData = true;
            }

            if (_odv.Attributes.ContainsKey("FREE_BICYCLE_BOX") || _odv.Attributes.ContainsKey("FREE_CAR") ||
                _odv.Attributes.ContainsKey("FREE_CAR_HANDICAPPED") || _odv.Attributes.ContainsKey("FREE_CAR_FAMILY_FREE") ||
                _odv.Attributes.ContainsKey("FREE_CAR_FEMALE"))
            {
                // The in-grid separator only goes between occupancy and free slots; without an
                // occupancy row the free-slot block starts the grid.
                if (haveData)
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    // This Add overload takes left, right, top and bottom, so columns 0 to 2 and
                    // rows row to row+1 make the separator span both columns of one row.
                    grid.Children.Add(this.GetSeperatorView(), 0, 2, row, row + 1);
                    row++;
                }

                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                // The FreeSlots key label sits alone in its row, as a heading for the count rows
                // that follow.
                grid.Children.Add(this.GetKeyLabel("FreeSlots", BottomViewType.PARKOBJECT, true), 0, row);
                row++;

                if (_odv.Attributes.ContainsKey("FREE_BICYCLE_BOX"))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("BICYCLE_BOX", BottomViewType.PARKOBJECT, true), 0, row);
                    // Free-slot rows reuse the same key labels as the capacity rows in
                    // GetPRStationDetails, so each count is labelled by the kind of place it
                    // refers to.
                    grid.Children.Add(this.GetValueLabel(_odv.Attributes["FREE_BICYCLE_BOX"], false), 1, row);
                    row++;
                }

                if (_odv.Attributes.ContainsKey("FREE_CAR"))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("CAR", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(_odv.Attributes["FREE_CAR"], false), 1, row);
                    row++;
                }

                if (_odv.Attributes.ContainsKey("FREE_CAR_HANDICAPPED"))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("CAR_HANDICAPPED", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(_odv.Attributes["FREE_CAR_HANDICAPPED"], false), 1, row);
                    row++;
                }

                if (_odv.Attributes.ContainsKey("FREE_CAR_FAMILY_FREE"))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("CAR_FAMILY", BottomViewType.PARKOBJECT, true), 0, row);
                    // The family count is read from FREE_CAR_FAMILY_FREE, which is also the key
                    // tested in the block condition above.
                    grid.Children.Add(this.GetValueLabel(_odv.Attributes["FREE_CAR_FAMILY_FREE"], false), 1, row);
                    row++;
                }

                if (_odv.Attributes.ContainsKey("FREE_CAR_FEMALE"))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("CAR_FEMALE", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(_odv.Attributes["FREE_CAR_FEMALE"], false), 1, row);
                    row++;
                }
            }

            // A missing real-time object makes the lifted comparison false; a timestamp in 1900 or
            // earlier is also treated as no timestamp and skipped.
            if (_odv.CoordInfoDetail?.RealTimeInfo?.LastUpdate.Year > 1900)
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                grid.Children.Add(this.GetKeyLabel("LastUpdate", BottomViewType.PARKOBJECT, true), 0, row);
                // Shown as 24-hour hours and minutes followed by day.month.year, using a fixed
                // format rather than the device culture.
                grid.Children.Add(this.GetValueLabel(_odv.CoordInfoDetail.RealTimeInfo.LastUpdate.ToString("HH:mm dd.MM.yyyy"), false), 1, row);
                row++;
            }

            if (grid.Children.Count > 0)
            {
                return grid;
            }
            return null;
        }

        /// <summary>
        /// Shows up to four price rows in a fixed order (day price, monthly, yearly, ten-trip
        /// ticket); each needs its key present with a non-blank value, and values are shown
        /// unformatted.
        /// </summary>
        protected virtual View GetBillingView()
        {
            Grid grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto,
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star,
            });

            int row = 0;

            //TagesPreis
            //Monatskarte
            //Jahreskarte
            //Zehnerkarte
            if (_odv.Attributes.ContainsKey("TagesPreis"))
            {
                // The attribute key doubles as the key-label name, so label text and data share
                // the same identifier.
                string dayPrice = _odv.Attributes["TagesPreis"];
                if (!string.IsNullOrWhiteSpace(dayPrice))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("TagesPreis", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(dayPrice, false), 1, row);
                    row++;
                }
            }

            if (_odv.Attributes.ContainsKey("Monatskarte"))
            {
                string monthPrice = _odv.Attributes["Monatskarte"];
                if (!string.IsNullOrWhiteSpace(monthPrice))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("Monatskarte", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(monthPrice, false), 1, row);
                    row++;
                }
            }

            if (_odv.Attributes.ContainsKey("Jahreskarte"))
            {
                string yearPrice = _odv.Attributes["Jahreskarte"];
                if (!string.IsNullOrWhiteSpace(yearPrice))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("Jahreskarte", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(yearPrice, false), 1, row);
                    row++;
                }
            }

            if (_odv.Attributes.ContainsKey("Zehnerkarte"))
            {
                string tenPrice = _odv.Attributes["Zehnerkarte"];
                if (!string.IsNullOrWhiteSpace(tenPrice))
                {
                    grid.RowDefinitions.Add(new RowDefinition
                    {
                        Height = GridLength.Auto,
                    });
                    grid.Children.Add(this.GetKeyLabel("Zehnerkarte", BottomViewType.PARKOBJECT, true), 0, row);
                    grid.Children.Add(this.GetValueLabel(tenPrice, false), 1, row);
                    row++;
                }
            }

            if (grid.Children.Count > 0)
            {
                return grid;
            }
            return null;
        }

        /// <summary>
        /// Produces at most one row, a link to the provider's page; it uses the mode-sharer label
        /// and caption rather than the park-object ones.
        /// </summary>
        protected virtual View GetProviderDetails()
        {
            Grid grid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10,
            };
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Auto,
            });
            grid.ColumnDefinitions.Add(new ColumnDefinition
            {
                Width = GridLength.Star,
            });

            int row = 0;

            // Empty means no link; it is filled from Link and then, when present, from url.
            string url = string.Empty;

            // Link
            if (_odv.Attributes.ContainsKey("Link") && !string.IsNullOrWhiteSpace(_odv.Attributes["Link"]))
            {
                url = _odv.Attributes["Link"];
            }

            // url
            if (_odv.Attributes.ContainsKey("url") && !string.IsNullOrWhiteSpace(_odv.Attributes["url"]))
            {
                // Because this check runs after the Link check, a non-blank url attribute replaces
                // a Link value when both exist.
                url = _odv.Attributes["url"];
            }

            if (!string.IsNullOrWhiteSpace(url))
            {
                grid.RowDefinitions.Add(new RowDefinition
                {
                    Height = GridLength.Auto,
                });
                // Uses BottomViewType.MODESHARER and ModeSharerDescLabel_InfoURL_Value, so the key
                // label and link caption come from the mode-sharer texts.
                grid.Children.Add(this.GetKeyLabel("InfoURL", BottomViewType.MODESHARER, true), 0, row);
                string displayUrl = I18n.Get("ModeSharerDescLabel_InfoURL_Value");
                grid.Children.Add(this.GetUriLabel(displayUrl, url, null), 1, row);
                row++;
            }

            if (grid.Children.Count > 0)
            {
                return grid;
            }
            return null;
        }

        /// <summary>
        /// An aborted request leaves Content as it was; no fallback text is shown.
        /// </summary>
        public void OnAborted(HttpRequest request)
        {
            // ignore
        }

        /// <summary>
        /// Intermediate updates are not used; the panel is built only from the final response.
        /// </summary>
        public void OnContentUpdate(HttpRequest request, object newParsedObject)
        {
            // ignore
        }

        /// <summary>
        /// Runs once the ParkObjectRequest started in the constructor completes, and drives the
        /// whole render.
        /// </summary>
        public void OnResponseReceived(HttpRequest request)
        {
            // The cast relies on this instance being registered only with ParkObjectRequest; any
            // other request type passed here would throw InvalidCastException.
            ParkObjectRequest req = (ParkObjectRequest)request;
            // Without an Odv in the response nothing is rebuilt and no message is sent, so
            // subscribers are not told about a failed lookup.
            if (req.Odv == null)
            {
                return;
            }

            // The fetched object replaces the one given to the constructor, so every section
            // builder reads the response's attributes and real-time data.
            _odv = req.Odv;
            // Order matters: InitLayout creates the outer stack that InitContent fills, and the
            // notification goes out only after the content has been built and handed to the main
            // thread.
            InitLayout();
            InitContent();
            NotifyParkObjectInformationReceived();
        }

        /// <summary>
        /// Publishes the fetched Odv through Xamarin.Forms MessagingCenter; only subscribers
        /// registered for sender type Odv and the message name "ParkObjectInformationReceived"
        /// receive it, and the Odv is passed as the sender argument.
        /// </summary>
        private void NotifyParkObjectInformationReceived()
        {

            // notify subscribers that content is received
            MessagingCenter.Send<Odv>(_odv, "ParkObjectInformationReceived");
        }
    }
}
