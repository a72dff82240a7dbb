/*
 * Looks up the custom icon configured for a line name and builds a Xamarin.Forms grid from it. The
 * grid holds one or two coloured boxes shaped by a corner radius, with a bold, centred label of
 * the line name on top. Callers can use HasCustomLineIconInformation to check that an entry exists
 * before they construct the helper and call GetCustomLineIcon, which reads the entry found at
 * construction.
 */
using System.Linq;
using Com.Evletro.Companion.Util;
using Evletro.Companion.Efa.Views.Lines;
using Xamarin.Forms;
using static Evletro.Companion.Efa.Views.Lines.CustomLineIconInformation;

namespace Com.Evletro.Common.Util.Helpers
{
    /// <summary>
    /// Draws the icon that CompanionAppConfig.CustomLineIcons configures for a line name in place
    /// of the line's mode icon and number.
    /// </summary>
    public class CustomLineIconHelper
    {
        /// <summary>
        /// The entry found for the line name when the helper is constructed. It is null when the
        /// configuration has no matching entry, so GetCustomLineIcon needs a line name that has
        /// one.
        /// </summary>
        private readonly CustomLineIconInformation _information;

        public CustomLineIconHelper(string lineName)
        {
            _information = GetInformation(lineName);
        }

        public static bool HasCustomLineIconInformation(string lineName)
        {
            return GetInformation(lineName) != null;
        }

        private static CustomLineIconInformation GetInformation(string lineName)
        {
            // Names must match exactly, case included, and the first of several entries with the
            // same name wins. A null icon list gives null.
            return CompanionAppConfig.Instance.CustomLineIcons?.FirstOrDefault(info => info.LineName == lineName);
        }

        /// <summary>
        /// The line name on the shape's background; a divided rectangle shows the first colour
        /// above the second.
        /// </summary>
        public View GetCustomLineIcon()
        {
            Grid grid = new Grid
            {
                WidthRequest = _information.Width,
                HeightRequest = _information.Height,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                RowSpacing = 0
            };

            // Square and divided rectangle keep sharp corners.
            double cornerRadius = 0;
            if (_information.Shape == IconShape.RoundedRectangle)
            {
                // Example: a height of 30 gives a corner radius of 6.
                cornerRadius = _information.Height / 5;
            }
            else if (_information.Shape == IconShape.Circle)
            {
                // Example: a height of 30 gives a radius of 15, so the box becomes a circle once
                // its width is set to the height below.
                cornerRadius = _information.Height / 2;
            }
            // Circle and square take the height as their width so they come out square; the other
            // shapes keep the configured width.
            if (_information.Shape == IconShape.Circle || _information.Shape == IconShape.Square)
            {
                grid.WidthRequest = _information.Height;
            }

            if (_information.Shape == IconShape.DividedRectangle)
            {
                // Two equal star rows split the height in half, with the first colour in row 0 on
                // top.
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
                grid.Children.Add(new BoxView { Color = Color.FromHex(_information.FirstBackgroundColorString) }, 0, 0);
                grid.Children.Add(new BoxView { Color = Color.FromHex(_information.SecondBackgroundColorString) }, 0, 1);
            }
            else
            {
                grid.Children.Add(new BoxView { Color = Color.FromHex(_information.FirstBackgroundColorString), CornerRadius = cornerRadius });
            }

            Label label = new Label
            {
                Text = _information.LineName,
                TextColor = Color.FromHex(_information.TextColorString),
                FontSize = _information.TextSize,
                FontAttributes = FontAttributes.Bold,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            // On a divided rectangle the label spans both rows so it is centred over the whole
            // icon; otherwise it spans the single implicit row. It is added last so it draws over
            // the boxes.
            Grid.SetRowSpan(label, grid.RowDefinitions.Count > 0 ? grid.RowDefinitions.Count : 1);
            grid.Children.Add(label);

            return grid;
        }
    }
}
