/*
 * Shows one past rental as a tappable grid row: date and duration side by side, with an expandable
 * detail area below. All three parts get their content through bindings named DateText,
 * DurationText and DetailLayout, so the row shows nothing until a BindingContext that provides
 * those properties is set. Tapping anywhere on the row shows or hides the detail area, which
 * starts hidden.
 */
using System;
using Xamarin.Forms;
using Com.Evletro.Common.Extensions;

namespace Com.Evletro.Companion.Views.ModeSharing
{
    public class SharingHistoricRentalSummaryView : Grid
    {
        /// <summary>
        /// Public and writable, so CreateInstance can return a subclass; a replacement must derive
        /// from this class and have a parameterless constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SharingHistoricRentalSummaryView);

        private ContentView _detailView;

        public SharingHistoricRentalSummaryView()
        {
            InitLayout();
            InitContent();
            AddGestureRecognizer();
        }
        private void InitLayout()
        {
            ColumnSpacing = 0;
            RowSpacing = 0;
            // There is no bottom padding, so the spacing between rows comes from whatever the list
            // places between them.
            Padding = new Thickness(8, 16, 8, 0);
            VerticalOptions = LayoutOptions.CenterAndExpand;

            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // The star weights of 2 and 3 give the date 40% of the width and the duration 60%.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) });
        }

        private void InitContent()
        {
            var labelDay = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,

            };
            labelDay.SetAutomationProperties("VehicleSharingHistoryView.Label.Day");
            labelDay.SetBinding(Label.TextProperty, "DateText");


            var labelDuration = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
            };
            labelDuration.SetAutomationProperties("VehicleSharingHistoryView.Label.Duration");
            labelDuration.SetBinding(Label.TextProperty, "DurationText");

            _detailView = new ContentView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Start,
                IsVisible = false
            };
            // The whole detail view comes from the bound DetailLayout property, so the view model
            // supplies the layout and not just data.
            _detailView.SetBinding(ContentView.ContentProperty, "DetailLayout");

            Children.Add(labelDay, 0, 0);
            Children.Add(labelDuration, 1, 0);
            // This overload takes left, right, top and bottom, so the detail spans both columns (0
            // to 2) in row 1 only.
            Children.Add(_detailView, 0, 2, 1, 2);
        }

        private void AddGestureRecognizer()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) =>
            {
                // Each tap flips visibility, so a second tap collapses the detail again.
                _detailView.IsVisible = !_detailView.IsVisible;
            };
            GestureRecognizers.Add(tap);
        }

        public static SharingHistoricRentalSummaryView CreateInstance()
        {
            return (SharingHistoricRentalSummaryView)Activator.CreateInstance(TEMPLATE_TYPE);
        }
    }
}
