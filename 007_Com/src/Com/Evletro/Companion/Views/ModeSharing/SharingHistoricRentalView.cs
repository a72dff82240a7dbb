/*
 * Builds one entry of a sharing rental history as a Xamarin.Forms grid with two rows. The top row
 * holds a medium-style counter line. The bottom row holds an indented three-by-three grid of small
 * labels for the start, vehicle and return details. Every label gets its text from a binding, so
 * the view shows nothing until a BindingContext with the named properties is set on it or
 * inherited from its container. The constructor sets up the layout first and then the content;
 * both steps only add to the grid, so running either one again would duplicate rows and labels.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingHistoricRentalView : Grid
    {
        /// <summary>
        /// CreateInstance builds from this type. A derived type can be assigned here, but it needs
        /// a public parameterless constructor or Activator throws. Any type that is not this class
        /// or derived from it fails the cast.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SharingHistoricRentalView);

        public static SharingHistoricRentalView CreateInstance()
        {
            return (SharingHistoricRentalView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public SharingHistoricRentalView()
        {
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Spacing is zero so the counter row and the detail grid sit directly against each other,
        /// and only the outer margin separates one entry from the next.
        /// </summary>
        void InitLayout()
        {
            ColumnSpacing = 0;
            RowSpacing = 0;
            Margin = EvletroThickness.Thickness(16, 8, 8, 8);
            VerticalOptions = LayoutOptions.Center;

            // There are two auto rows: row 0 for the counter and row 1 for the detail grid. No
            // column definitions are added, so the grid uses a single implicit column.
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
        }

        void InitContent()
        {
            // Children.Add(view, column, row) puts the counter in column 0, row 0 and the detail
            // grid in column 0, row 1.
            Children.Add(GetCounterView(), 0, 0);
            Children.Add(GetDetailView(), 0, 1);
        }

        View GetCounterView()
        {
            // The style is looked up by key in the application resources, so Application.Current
            // must be set and the key must exist. If the resource is not a Style, the "as" cast
            // yields null and the label stays unstyled.
            var view = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            // UI tests find the label by this exact automation id.
            view.SetAutomationProperties("SharingHistoryReportView.Label.Counter");
            // The text follows the CounterText property of the binding context and refreshes when
            // that property raises a change notification.
            view.SetBinding(Label.TextProperty, "CounterText");
            return view;
        }

        View GetDetailView()
        {
            // Left padding of 24 indents the details under the counter, and column spacing of 8
            // separates description, time and station.
            var view = new Grid()
            {
                Padding = new Thickness(24, 0, 0, 0),
                ColumnSpacing = 8,
            };

            view.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            view.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            view.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // The two auto columns size to the widest description and the widest time across rows
            // 0 and 2, so the start and return times line up. The star column takes the remaining
            // width for station names and the vehicle.
            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            view.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });

            var labelStartDescription = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            labelStartDescription.SetAutomationProperties("SharingHistoryReportView.Label.StartDescription");
            labelStartDescription.SetBinding(Label.TextProperty, "StartDescription");

            var labelStartTime = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            labelStartTime.SetAutomationProperties("SharingHistoryReportView.Label.StartTime");
            labelStartTime.SetBinding(Label.TextProperty, "StartTime");

            var labelStationStartDescription = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            labelStationStartDescription.SetAutomationProperties("SharingHistoryReportView.Label.StationStartDescription");
            labelStationStartDescription.SetBinding(Label.TextProperty, "StationOriginName");

            // Unlike the other labels, this one has an extra margin, which sets the vehicle line
            // apart from the station names in the same column.
            var labelVehicleDescription = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(8, 0, 0, 0),
            };
            labelVehicleDescription.SetAutomationProperties("SharingHistoryReportView.Label.VehicleDescription");
            labelVehicleDescription.SetBinding(Label.TextProperty, "VehicleDescription");

            var labelReturnDescription = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            labelReturnDescription.SetAutomationProperties("SharingHistoryReportView.Label.ReturnDescription");
            labelReturnDescription.SetBinding(Label.TextProperty, "EndDescription");

            var labelReturnTime = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            labelReturnTime.SetAutomationProperties("SharingHistoryReportView.Label.ReturnTime");
            labelReturnTime.SetBinding(Label.TextProperty, "EndTime");

            var labelStationReturnDescription = new Label()
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            labelStationReturnDescription.SetAutomationProperties("SharingHistoryReportView.Label.StationReturnDescription");
            labelStationReturnDescription.SetBinding(Label.TextProperty, "StationDestinationName");

            // Row 0 holds the start description, start time and origin station. Row 1 uses only
            // column 2, for the vehicle, so it appears between the two trip ends. Row 2 holds the
            // return description, return time and destination station.
            view.Children.Add(labelStartDescription, 0, 0);
            view.Children.Add(labelStartTime, 1, 0);
            view.Children.Add(labelStationStartDescription, 2, 0);
            view.Children.Add(labelVehicleDescription, 2, 1);
            view.Children.Add(labelReturnDescription, 0, 2);
            view.Children.Add(labelReturnTime, 1, 2);
            view.Children.Add(labelStationReturnDescription, 2, 2);

            return view;
        }
    }


}
