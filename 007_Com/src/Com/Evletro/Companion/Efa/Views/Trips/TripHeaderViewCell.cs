/*
 * Builds a list cell whose whole view is a padded grid with one word-wrapping title label.
 * CreateInstance makes the cell from whatever type TEMPLATE_TYPE holds, so reassigning that field
 * changes which cell class gets created.
 */
using System;
using Com.Evletro.Common;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Trips
{
    public class TripHeaderViewCell : ViewCell
    {
        /// <summary>
        /// Any type assigned here must derive from TripHeaderViewCell and have a public
        /// parameterless constructor, or CreateInstance throws.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(TripHeaderViewCell);

        public static TripHeaderViewCell CreateInstance()
        {
            return (TripHeaderViewCell)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public TripHeaderViewCell()
        {
            Init();
        }

        private void Init()
        {
            var grid = new Grid
            {
                RowSpacing = 0,
                Margin = EvletroThickness.Thickness(0),
                Padding = new Thickness(0, 8, 0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Rows: the first star row takes the remaining height and the second is a fixed 13
            // units. Columns split the width 4:1, so 300 units become 240 and 60.
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(13, GridUnitType.Absolute) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            var pointNameLabel = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(12, 0, 0, 0),
                Style = Application.Current.Resources["LabelTitleStyle"] as Style,
                Text = "Header",
                LineBreakMode = LineBreakMode.WordWrap
            };
            pointNameLabel.SetAutomationProperties("TripHeaderViewCell.Label.PointName");

            // With no row or column set, the label lands in row 0, column 0.
            grid.Children.Add(pointNameLabel);

            View = grid;
        }
    }
}
