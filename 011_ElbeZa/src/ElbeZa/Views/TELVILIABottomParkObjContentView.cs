/*
 * Builds the sections of a parking object's bottom panel from the string attributes of the Odv
 * passed to the constructor. The provider section shows a hint and a button only when the "Link"
 * attribute is non-blank. The P+R and bike-box sections show either one full-width "no real-time
 * info" message or one row per category. Each row fills a localized template: the "FREE_" value
 * replaces "-x-" and the other value replaces "-y-". The real-time view is overridden to return
 * null.
 */
using System;
using Evletro.Companion;
using Evletro.Companion.Efa.Views.Point;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using static Evletro.Companion.Efa.Views.Point.BottomBaseContentView;

namespace ElbeZa.Views
{
    public class TELVILIABottomParkObjContentView : BottomParkObjContentView
    {
        public TELVILIABottomParkObjContentView(Odv odv) : base(odv) { }

        /// <summary>
        /// Both children span columns 0 to 2, so the Auto and Star columns act as one full-width
        /// column. The grid stays empty and null is returned unless "Link" exists and is not blank.
        /// </summary>
        protected override View GetProviderDetails()
        {

            var providerGrid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };
            providerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            providerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var rowIndex = 0;

            if (_odv.Attributes.ContainsKey("Link") && !string.IsNullOrWhiteSpace(_odv.Attributes["Link"]))
            {
                providerGrid.Children.Add(GetValueLabel(I18n.Get("ParkObjDescLabel_InfoHint")), 0, 2, rowIndex, rowIndex + 1);
                rowIndex++;

                var button = new EvletroButton(I18n.Get("ParkObjDescLabel_InfoButton"));
                button.Margin = EvletroThickness.Thickness(5, 0);

                // The handler looks up the "Link" attribute again on each click instead of using a
                // value read earlier. When Launch returns false, a snackbar reports that the app
                // was not found.
                button.Clicked += (s, e) =>
                {
                    if (!DependencyService.Get<IOpenExternalApp>().Launch(_odv.Attributes["Link"]))
                    {
                        NavigationManager.Instance.CurrentPage.SetSnackbar(I18n.Get("App2App_AppNotFound"));
                    }
                };
                providerGrid.Children.Add(button, 0, 2, rowIndex, rowIndex + 1);
                rowIndex++;
            }

            // This is reached with zero children only when the "Link" block was skipped, so
            // callers get null rather than an empty grid.
            if (providerGrid.Children.Count != 0)
            {
                return providerGrid;
            }
            return null;
        }

        /// <summary>
        /// Builds one row each for general, handicapped, family and female parking. A category row
        /// appears when either its count key or its free key exists, and rowIndex only advances
        /// when a row is added, so skipped categories leave no gaps.
        /// </summary>
        protected override View GetPRStationDetails()
        {

            var stationGrid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };

            stationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            stationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var rowIndex = 0;

            // With neither car key present, the two-column layout is swapped for one star column
            // that holds only the no-real-time message.
            if (!_odv.Attributes.ContainsKey("CAR") && !_odv.Attributes.ContainsKey("FREE_CAR"))
            {
                stationGrid.ColumnDefinitions.Clear();
                stationGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                stationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                stationGrid.Children.Add(GetValueLabel(I18n.Get("ParkObjDescLabel_NoRealTimeInfoAvailable")), 0, 0);
            }
            else
            {
                // A count of "-1" shows as "Not_Available", but a free value is shown exactly as
                // stored. Example: CAR="120" and FREE_CAR="35" put "35" in place of "-x-" and
                // "120" in place of "-y-". CAR="-1" with no FREE_CAR puts the "Not_Available" text
                // in both places.
                var car = I18n.Get("Not_Available");
                if (_odv.Attributes.ContainsKey("CAR") && _odv.Attributes["CAR"] != "-1")
                {
                    car = _odv.Attributes["CAR"];
                }
                var freeCar = I18n.Get("Not_Available");
                if (_odv.Attributes.ContainsKey("FREE_CAR"))
                {
                    freeCar = _odv.Attributes["FREE_CAR"];
                }

                stationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                stationGrid.Children.Add(GetKeyLabel("CAR", BottomViewType.Station), 0, rowIndex);
                stationGrid.Children.Add(GetValueLabel(I18n.Get("ParkObjDescLabel_Alternative_Realtime_Template").Replace("-x-", freeCar).Replace("-y-", car)), 1, rowIndex);
                rowIndex++;

                if (_odv.Attributes.ContainsKey("CAR_HANDICAPPED") || _odv.Attributes.ContainsKey("FREE_CAR_HANDICAPPED"))
                {
                    var carHandicapped = I18n.Get("Not_Available");
                    if (_odv.Attributes.ContainsKey("CAR_HANDICAPPED") && _odv.Attributes["CAR_HANDICAPPED"] != "-1")
                    {
                        carHandicapped = _odv.Attributes["CAR_HANDICAPPED"];
                    }
                    var freeCarHandicapped = I18n.Get("Not_Available");
                    if (_odv.Attributes.ContainsKey("FREE_CAR_HANDICAPPED"))
                    {
                        freeCarHandicapped = _odv.Attributes["FREE_CAR_HANDICAPPED"];
                    }

                    stationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    stationGrid.Children.Add(GetKeyLabel("CAR_HANDICAPPED", BottomViewType.Station), 0, rowIndex);
                    stationGrid.Children.Add(GetValueLabel(I18n.Get("ParkObjDescLabel_Alternative_Realtime_Template").Replace("-x-", freeCarHandicapped).Replace("-y-", carHandicapped)), 1, rowIndex);
                    rowIndex++;
                }

                // The family free key is "FREE_CAR_FAMILY_FREE", not "FREE_CAR_FAMILY". Only this
                // exact key is read here and in the lookup below.
                if (_odv.Attributes.ContainsKey("CAR_FAMILY") || _odv.Attributes.ContainsKey("FREE_CAR_FAMILY_FREE"))
                {
                    var carFamily = I18n.Get("Not_Available");
                    if (_odv.Attributes.ContainsKey("CAR_FAMILY") && _odv.Attributes["CAR_FAMILY"] != "-1")
                    {
                        carFamily = _odv.Attributes["CAR_FAMILY"];
                    }
                    var freeCarFamily = I18n.Get("Not_Available");
                    if (_odv.Attributes.ContainsKey("FREE_CAR_FAMILY_FREE"))
                    {
                        freeCarFamily = _odv.Attributes["FREE_CAR_FAMILY_FREE"];
                    }

                    stationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    stationGrid.Children.Add(GetKeyLabel("CAR_FAMILY", BottomViewType.Station), 0, rowIndex);
                    stationGrid.Children.Add(GetValueLabel(I18n.Get("ParkObjDescLabel_Alternative_Realtime_Template").Replace("-x-", freeCarFamily).Replace("-y-", carFamily)), 1, rowIndex);
                    rowIndex++;
                }

                if (_odv.Attributes.ContainsKey("CAR_FEMALE") || _odv.Attributes.ContainsKey("FREE_CAR_FEMALE"))
                {
                    var carFemal = I18n.Get("Not_Available");
                    if (_odv.Attributes.ContainsKey("CAR_FEMALE") && _odv.Attributes["CAR_FEMALE"] != "-1")
                    {
                        carFemal = _odv.Attributes["CAR_FEMALE"];
                    }
                    var freeCarFemal = I18n.Get("Not_Available");
                    if (_odv.Attributes.ContainsKey("FREE_CAR_FEMALE"))
                    {
                        freeCarFemal = _odv.Attributes["FREE_CAR_FEMALE"];
                    }

                    stationGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                    stationGrid.Children.Add(GetKeyLabel("CAR_FEMALE", BottomViewType.Station), 0, rowIndex);
                    stationGrid.Children.Add(GetValueLabel(I18n.Get("ParkObjDescLabel_Alternative_Realtime_Template").Replace("-x-", freeCarFemal).Replace("-y-", carFemal)), 1, rowIndex);
                    rowIndex++;
                }
            }


            // Both branches above add at least one child, so this method returns the grid whenever
            // it reaches this point.
            if (stationGrid.Children.Count > 0)
            {
                return stationGrid;
            }
            return null;
        }

        /// <summary>
        /// Builds the same kind of layout for bicycle boxes, with one row or the message. Neither
        /// bicycle value is checked for "-1", so a stored "-1" appears as is.
        /// </summary>
        protected override View GetBRStationDetails()
        {

            var brGrid = new Grid
            {
                RowSpacing = 10,
                ColumnSpacing = 10
            };

            brGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            brGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var rowIndex = 0;

            if (!_odv.Attributes.ContainsKey("BICYCLE_BOX") && !_odv.Attributes.ContainsKey("FREE_BICYCLE_BOX"))
            {
                brGrid.ColumnDefinitions.Clear();
                brGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                brGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                brGrid.Children.Add(GetValueLabel(I18n.Get("ParkObjDescLabel_NoRealTimeInfoAvailable")), 0, 0);
            }
            else
            {
                var freeBicycleBox = I18n.Get("Not_Available");
                if (_odv.Attributes.ContainsKey("FREE_BICYCLE_BOX"))
                {
                    freeBicycleBox = _odv.Attributes["FREE_BICYCLE_BOX"];
                }
                var bicycleBox = I18n.Get("Not_Available");
                if (_odv.Attributes.ContainsKey("BICYCLE_BOX"))
                {
                    bicycleBox = _odv.Attributes["BICYCLE_BOX"];
                }

                brGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                brGrid.Children.Add(GetKeyLabel("BICYCLE_BOX", BottomViewType.Station), 0, rowIndex);
                brGrid.Children.Add(GetValueLabel(I18n.Get("ParkObjDescLabel_Alternative_Realtime_Template").Replace("-x-", freeBicycleBox).Replace("-y-", bicycleBox)), 1, rowIndex);
                rowIndex++;
            }

            if (brGrid.Children.Count > 0)
            {
                return brGrid;
            }
            return null;
        }

        /// <summary>
        /// Returning null leaves this parking view with no real-time view.
        /// </summary>
        protected override View GetRealtimeView()
        {
            return null;
        }
    }
}
