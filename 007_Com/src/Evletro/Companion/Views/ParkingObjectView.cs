/*
 * Builds one row of the parking list as a four-column grid. Every child takes its content and its
 * visibility from bindings on the inherited binding context, so the view holds no data of its own.
 * CreateInstance is the factory the list cell uses, and TextStyleOverride swaps the styles of the
 * three labels together.
 */
using System;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Views
{
    /// <summary>
    /// A parking facility as in the parking list: icon, name, place, distance, occupancy and the
    /// favourite star. Everything is bound from a ParkingObjectViewModel.
    /// </summary>
    public class ParkingObjectView : Grid
    {
        /// <summary>
        /// This is settable so that CreateInstance can build a derived view instead. The type needs
        /// a public parameterless constructor and must derive from ParkingObjectView, or the cast
        /// below throws InvalidCastException.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(ParkingObjectView);

        public static ParkingObjectView CreateInstance()
        {
            return (ParkingObjectView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        private readonly Label _nameLabel;
        private readonly Label _placeLabel;
        private readonly Label _distanceLabel;

        public ParkingObjectView()
        {
            Padding = new Thickness(10, 8);
            // The columns hold, in order: the icon; the name and place, which take the remaining
            // width; the distance; and the occupancy icon above the star.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            var icon = new Image { WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.Center, Margin = EvletroThickness.Thickness(0, 0, 8, 0) };
            icon.SetBinding(Image.SourceProperty, "IconSource");
            icon.SetBinding(IsVisibleProperty, "IsIconVisible");

            _nameLabel = new Label { Style = Application.Current.Resources["LabelMediumStyle"] as Style, FontAttributes = FontAttributes.Bold };
            _nameLabel.SetBinding(Label.TextProperty, "Name");
            _nameLabel.SetBinding(IsVisibleProperty, "IsNameVisible");

            _placeLabel = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style };
            _placeLabel.SetBinding(Label.TextProperty, "Place");
            _placeLabel.SetBinding(IsVisibleProperty, "IsPlaceVisible");

            _distanceLabel = new Label { Style = Application.Current.Resources["LabelSmallStyle"] as Style, VerticalOptions = LayoutOptions.Center };
            _distanceLabel.SetBinding(Label.TextProperty, "DistanceRounded");
            _distanceLabel.SetBinding(IsVisibleProperty, "IsDistanceRoundedVisible");

            var occupancy = new Image { WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.Center, Margin = EvletroThickness.Thickness(8, 0, 0, 0) };
            occupancy.SetBinding(Image.SourceProperty, "OccupancyIcon");
            occupancy.SetBinding(IsVisibleProperty, "OccupancyIconVisibility");

            var star = new Image { WidthRequest = 25, HeightRequest = 25, VerticalOptions = LayoutOptions.Center, Margin = EvletroThickness.Thickness(8, 0, 0, 0) };
            star.SetBinding(Image.SourceProperty, "FavouriteIcon");
            star.SetBinding(IsVisibleProperty, "IsFavouriteIconVisible");
            var starTap = new TapGestureRecognizer();
            // The tap runs the view model's FavouriteClickedCommand; if that binding resolves to
            // nothing, the command stays null and a tap does nothing.
            starTap.SetBinding(TapGestureRecognizer.CommandProperty, "FavouriteClickedCommand");
            star.GestureRecognizers.Add(starTap);

            var separator = new BoxView { HeightRequest = 1, BackgroundColor = Color.LightGray, Margin = EvletroThickness.Thickness(0, 8, 0, 0) };
            separator.SetBinding(IsVisibleProperty, "IsSeperatorVisisble");

            // The five-argument Children.Add takes left, right, top and bottom, with right and
            // bottom exclusive, so the icon covers column 0 across both rows while the other cells
            // take one column and one row each.
            Children.Add(icon, 0, 1, 0, 2);
            Children.Add(_nameLabel, 1, 0);
            Children.Add(_placeLabel, 1, 1);
            Children.Add(_distanceLabel, 2, 0);
            Children.Add(occupancy, 3, 0);
            Children.Add(star, 3, 1);
            // A third row is added for the separator, which spans all four columns beneath the
            // content.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Children.Add(separator, 0, 4, 2, 3);
        }

        /// <summary>
        /// A style that replaces the text styles of the view, e.g. the smaller one of the trip
        /// details.
        /// </summary>
        public Style TextStyleOverride
        {
            // This reads back only the name label's style, which matches the other two labels only
            // after a set.
            get { return _nameLabel.Style; }
            set
            {
                // The name's bold weight is set as a local value, and local values outrank style
                // setters, so the name stays bold after an override.
                _nameLabel.Style = value;
                _placeLabel.Style = value;
                _distanceLabel.Style = value;
            }
        }
    }
}
