/*
 * Builds a list row that shows a line's icon, name and destination next to a small marker that
 * appears only for selected items. The constructor lays out a one-row, two-column grid: the left
 * column holds the icon beside a vertical pair of labels, and the right column holds the marker.
 * Every displayed value is bound to a property of the cell's binding context, so the row reflects
 * whichever item the list assigns to it.
 */
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms.Xaml;


namespace Evletro.Companion.Views
{
    public class DepartureLineFilterViewCell : ViewCell
    {
        public DepartureLineFilterViewCell()
        {

            var grid = new Grid
            {
                VerticalOptions = LayoutOptions.Center
            };
            // The Auto column shrinks to fit the icon and labels, and the Star column takes the
            // remaining width, so the End-aligned marker sits at the row's right edge.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });


            // The line name goes above the destination in this vertical stack, and the whole stack
            // sits to the right of the icon.
            var motLineStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.Transparent
            };

            var directionStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent
            };

            var lineLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
            };

            var destLabel = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                TextColor = Color.Gray
            };

            var motIconImage = new Image
            {
                HeightRequest = 30,
                WidthRequest = 30,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };

            // The marker's image is set once here, and only its visibility changes per item.
            var activeIcon = new Image
            {
                Source = ImageHelper.GetImageSource("map_active", true),
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = EvletroThickness.Thickness(10, 0, 10, 0)
            };


            motLineStack.Children.Add(lineLabel);
            motLineStack.Children.Add(destLabel);

            directionStack.Children.Add(motIconImage);
            directionStack.Children.Add(motLineStack);

            // Bindings are created before the cell receives an item and resolve once a binding
            // context is set.
            motIconImage.SetBinding(Image.SourceProperty, new Binding("MotIcon"));
            lineLabel.SetBinding(Label.TextProperty, new Binding("LineName"));
            destLabel.SetBinding(Label.TextProperty, new Binding("Destination"));

            // Hides the marker whenever the bound IsSelected value is false.
            activeIcon.SetBinding(Image.IsVisibleProperty, new Binding("IsSelected"));

            grid.Children.Add(directionStack, 0, 0);
            grid.Children.Add(activeIcon, 1, 0);

            grid.SetAccessibilityNameBinding("AccessibilityText");

            // Assigning View makes the grid the content the list displays for this cell.
            View = grid;
        }
    }
}
