/*
 * Builds small composed views from EvletroGeometry shapes. GetCloseButton stacks a round Button
 * and an X made of two EvletroLine shapes in one AbsoluteLayout. The two
 * GetEvletroGeometryWithCentered… methods place a geometry view in a fixed-size, centered grid and
 * lay a centered label or image over it in the same cell.
 */
namespace Com.Evletro.Common.Efa.Views.Geometry
{
    using Com.Evletro.Common.Extensions;
    using Com.Evletro.Common.I18n;
    using System;
    using Xamarin.Forms;


    public class EvletroGeometryHelper
    {
        /// <summary>
        /// Every size comes from radius. For example, radius 15 gives a 30×30 button with corner
        /// radius 15, so it is a circle, inside a 30×30 box with a margin of 5.
        /// </summary>
        public static View GetCloseButton(int radius, Color colorPrimary, Color colorSecondary, EventHandler eventHandler)
        {
            var boxHeight = radius * 2;
            var boxWidth = radius * 2;

            var close_button = new Button()
            {
                HeightRequest = boxHeight,
                WidthRequest = boxWidth,
                CornerRadius = radius,
                BackgroundColor = colorPrimary
            };
            close_button.Clicked += eventHandler;

            close_button.SetAutomationProperties(null, I18n.Get("Close"), null);
            // Setting IsInAccessibleTree to true makes screen readers reach the button.
            close_button.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            close_button.SetAutomationProperties("App.Button.CloseMOTD", I18n.Get("Accessibility_CloseMOTD"), null);

            var box = new AbsoluteLayout()
            {
                HeightRequest = boxHeight,
                WidthRequest = boxWidth,
                Margin = new Thickness(5)
            };
            box.Children.Add(close_button);
            // The X is added after the button, so it sits above it in the layout's children.
            box.Children.Add(GetCloseButtonX(radius, colorSecondary));

            return box;
        }

        private static View GetCloseButtonX(int radius, Color color)
        {
            var boxHeight = radius * 2;
            var boxWidth = radius * 2;
            var m_geometry = new EvletroGeometry
            {
                HeightRequest = boxHeight,
                WidthRequest = boxWidth
            };

            // For radius 15: p = 15 / 1.5 = 10.0 and p1 = 30 − 10 = 20.0. The two lines
            // (10,10)→(20,20) and (10,20)→(20,10) cross at the centre (15,15), each 3 wide.
            // Dividing by 1.5 makes p a double, so no integer rounding happens.
            var p = radius / 1.5;
            var p1 = radius * 2 - p;
            m_geometry.AddGeometry(new EvletroLine(m_geometry, p, p, p1, p1, 3, color,null));
            m_geometry.AddGeometry(new EvletroLine(m_geometry, p, p1, p1, p, 3, color, null));

            return m_geometry;
        }

        public static View GetEvletroGeometryWithCenteredLabelView(EvletroGeometry evletroGeometry, double height, double width, String label, Style labelStyle)
        {
            // One auto-sized row and one auto-sized column. Neither child is given a row or
            // column, so both land in cell 0,0 and overlap.
            var labelLayout = new Grid();

            labelLayout.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto});
            labelLayout.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto});


            var geoLayout = new Grid
            {
                HeightRequest = height,
                WidthRequest = width,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            geoLayout.Children.Add(evletroGeometry);

            var geoLabel = new Label
            {
                Text = label,
                Style = labelStyle,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            labelLayout.Children.Add(geoLayout);
            // The label is added second, so it lies over the geometry and is centered on it.
            labelLayout.Children.Add(geoLabel);

            return labelLayout;
        }

        public static View GetEvletroGeometryWithCenteredImageView(EvletroGeometry evletroGeometry, double height, double width, Image overlayImage)
        {
            // A grid with no row or column definitions has a single cell, so the geometry and the
            // image share it.
            var imageLayout = new Grid();

            var geoLayout = new Grid
            {
                HeightRequest = height,
                WidthRequest = width,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            geoLayout.Children.Add(evletroGeometry);
            // This changes the caller's Image object directly.
            overlayImage.VerticalOptions = LayoutOptions.Center;
            overlayImage.HorizontalOptions = LayoutOptions.Center;

            imageLayout.Children.Add(geoLayout);
            imageLayout.Children.Add(overlayImage);

            return imageLayout;
        }
    }
}
