/*
 * Lays out the origin and destination inputs in one column, with a favourite star to their right
 * across both rows. The constructor, each change of either input and each tap run UpdateStar.
 * UpdateStar rebuilds the connection from the inputs' current values and asks ProfileManager
 * whether it is a favourite. A tap first adds the connection to the favourites or removes it.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Profile;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Companion.Views;
using Xamarin.Forms;

namespace ElbeZa.Views
{
    /// <summary>
    /// Origin and destination of the trip results, one above the other, with a star beside them
    /// that keeps the connection among the favourite trips or removes it.
    /// </summary>
    public class TELVILIATripResultFavouriteConnectionView : Grid
    {
        private readonly OdvInputView _origin;
        private readonly OdvInputView _destination;
        private readonly Image _star;

        public TELVILIATripResultFavouriteConnectionView(OdvInputView origin, OdvInputView destination)
        {
            _origin = origin;
            _destination = destination;

            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // The star is a fixed 25 by 25, sits 8 units from the inputs and 16 from the edge, and
            // is centred over both rows.
            _star = new Image { WidthRequest = 25, HeightRequest = 25, Margin = new Thickness(8, 0, 16, 0), VerticalOptions = LayoutOptions.Center };
            _star.SetAutomationProperties("TELVILIATripResultFavouriteConnectionView.Image.Favourite");
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => ToggleFavourite();
            _star.GestureRecognizers.Add(tap);

            Children.Add(origin, 0, 0);
            Children.Add(destination, 0, 1);
            // The star goes in column 1 and rows 0 up to 2, so it spans both input rows.
            Children.Add(_star, 1, 2, 0, 2);

            // A change to either input can make the pair another connection or an incomplete one,
            // so the star is read again each time.
            origin.OnOdvChanged += (sender, e) => UpdateStar();
            destination.OnOdvChanged += (sender, e) => UpdateStar();
            UpdateStar();
        }

        private FavouriteConnection Connection
        {
            // This is null while either input has no value. Otherwise each read makes a new
            // FavouriteConnection, so every check sees the inputs as they are at that moment.
            get { return _origin.Odv == null || _destination.Odv == null ? null : new FavouriteConnection(_origin.Odv, _destination.Odv); }
        }

        private void ToggleFavourite()
        {
            FavouriteConnection connection = Connection;
            if (connection == null)
            {
                return;
            }
            if (ProfileManager.Instance.IsFavouriteTrip(connection))
            {
                ProfileManager.Instance.RemoveFavouriteTrips(connection);
            }
            else
            {
                ProfileManager.Instance.UpdateFavouriteTrip(connection.Origin, connection.Destination, "");
            }
            // This view listens only to the inputs and not to the profile, so the star is
            // refreshed here to show the new state.
            UpdateStar();
        }

        private void UpdateStar()
        {
            FavouriteConnection connection = Connection;
            bool isFavourite = connection != null && ProfileManager.Instance.IsFavouriteTrip(connection);
            _star.IsVisible = connection != null;
            _star.Source = ImageHelper.GetImageSource(isFavourite ? "star_filled" : "star_empty");
            AutomationProperties.SetName(_star, I18n.Get(isFavourite ? "Accessibility_Unfavourite" : "Accessibility_Favourite"));
        }
    }
}
