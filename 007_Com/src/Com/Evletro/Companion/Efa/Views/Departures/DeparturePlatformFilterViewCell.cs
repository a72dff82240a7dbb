/*
 * Builds the row once in the constructor. Each row's content comes from its BindingContext, whose
 * PlatformName, StopName, IsSelected and AccessibilityText feed the two labels, the check icon's
 * visibility and the grid's accessibility name.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Departures
{
    /// <summary>
    /// Row of the departure platform filter: platform, the stop it belongs to and a check mark
    /// while it is selected. All values come from bindings on the BindingContext.
    /// </summary>
    public class DeparturePlatformFilterViewCell : ViewCell
    {
        public DeparturePlatformFilterViewCell()
        {
            var grid = new Grid { VerticalOptions = LayoutOptions.Center };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The star column gives the text the remaining width, and the auto column fits the
            // icon, which is fixed at 20 by 20.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var platformLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0),
            };
            platformLabel.SetBinding(Label.TextProperty, "PlatformName");

            var stopLabel = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0),
                TextColor = Color.Gray
            };
            stopLabel.SetBinding(Label.TextProperty, "StopName");

            var activeIcon = new Image
            {
                Source = ImageHelper.GetImageSource("map_active", true),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };
            // The icon source is fixed; only its visibility follows IsSelected.
            activeIcon.SetBinding(Image.IsVisibleProperty, "IsSelected");

            // Platform name above stop name, stacked in the first column.
            grid.Children.Add(new StackLayout { Children = { platformLabel, stopLabel } }, 0, 0);
            grid.Children.Add(activeIcon, 1, 0);
            // The accessibility name is bound to AccessibilityText on the same BindingContext.
            grid.SetAccessibilityNameBinding("AccessibilityText");

            View = grid;
        }
    }
}
