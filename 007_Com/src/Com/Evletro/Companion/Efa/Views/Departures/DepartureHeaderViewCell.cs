/*
 * Builds a list-cell header showing a point name and a distance text in a two-column grid, with a
 * thin separator line below them. Row 0 takes the remaining height and row 1 is a fixed 13 units
 * that holds the separator. The text and accessibility name bind to "Header.*" paths on the cell's
 * BindingContext. Background and separator colors from application resources replace the defaults
 * when those keys exist.
 */
using Com.Evletro.Common.Extensions;
using System;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Util;

namespace Com.Evletro.Companion.Efa.Views.Departures
{
    public class DepartureHeaderViewCell : ViewCell
    {
        /// <summary>
        /// Same factory pattern as other views: assigning a derived type here makes CreateInstance
        /// return that subclass, and the cast requires a DepartureHeaderViewCell-derived type.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DepartureHeaderViewCell);

        public static DepartureHeaderViewCell CreateInstance()
        {
            return (DepartureHeaderViewCell)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public DepartureHeaderViewCell() : base()
        {
            // InitHeaderView is virtual, so an override runs here before any derived constructor
            // body.
            InitHeaderView();
        }

        protected virtual void InitHeaderView()
        {
            Grid grid = new Grid
            {
                Margin = EvletroThickness.Thickness(0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                RowSpacing = 0
            };

            // The top padding is 10 units on iOS and 8 on other platforms.
            if (Device.RuntimePlatform == Device.iOS)
            {
                grid.Padding = new Thickness(0, 10, 0, 0);
            }
            else
            {
                grid.Padding = new Thickness(0, 8, 0, 0);
            }

            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            // 13 units equals the separator's 12-unit top margin plus its 1-unit height, so the
            // line fits the row exactly.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(13, GridUnitType.Absolute) });

            // A 4:1 star split, so 375 units of available width (before column spacing) gives 300
            // for the name and 75 for the distance.
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            Label labelPointName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(12, 0, 0, 0),
                Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            labelPointName.SetAutomationProperties("DepartureHeaderViewCell.Label.PointName");
            labelPointName.SetBinding(Label.TextProperty, "Header.PointName");
            // No row or column is set, so the label goes to row 0, column 0.
            grid.Children.Add(labelPointName);

            Label labelDistanceText = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(0, 0, 15, 0)
            };
            labelDistanceText.SetAutomationProperties("DepartureHeaderViewCell.Label.DistanceText");
            labelDistanceText.SetValue(Grid.ColumnProperty, 1);
            labelDistanceText.SetBinding(Label.TextProperty, "Header.DistanceText");
            grid.Children.Add(labelDistanceText);

            // The hex color is the fallback, replaced below when the separator color resource
            // exists.
            Grid gridSeparator = new Grid
            {
                HeightRequest = 1,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = EvletroThickness.Thickness(0, 12, 0, 0),
                BackgroundColor = Color.FromHex("#eeeeee")
            };
            gridSeparator.SetValue(Grid.RowProperty, 1);
            gridSeparator.SetValue(Grid.ColumnSpanProperty, 2);
            grid.Children.Add(gridSeparator);

            // TryGetValue avoids a missing-key exception, but the cast throws if the resource is
            // not a Color.
            if (Application.Current.Resources.TryGetValue("DepartureHeaderViewBackgroundColor", out object backgroundColor))
            {
                grid.BackgroundColor = (Color)backgroundColor;
            }

            if (Application.Current.Resources.TryGetValue("DepartureHeaderViewSeparatorColor", out var separatorColor))
            {
                gridSeparator.BackgroundColor = (Color)separatorColor;
            }


            View = grid;
            // Presents the whole cell as one accessible element named by
            // "Header.AccessibilityName".
            View.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            View.SetAccessibilityNameBinding("Header.AccessibilityName");
        }
    }
}
