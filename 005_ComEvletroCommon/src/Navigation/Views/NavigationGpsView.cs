/*
 * Shows up to two stacked warning strips: one says realtime server data is unavailable, the other
 * says the GPS position is unavailable. Each strip has a small icon and a localized text of up to
 * four lines. The whole view and each strip are shown or hidden through IsVisible bindings, which
 * resolve by property name against the inherited BindingContext. That context therefore needs
 * IsVisible, IsServerUnavailable and IsGpsUnavailable properties. Texts and icons are set once at
 * construction and are not rebuilt later.
 */
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;
using Com.Evletro.Common.Navigation.ViewModels;

namespace Com.Evletro.Common.Navigation.Views
{
    public class NavigationGpsView : Grid
    {
        public NavigationGpsView() {
            InitLayout();
            InitContent();
        }

        private void InitLayout() {
            RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            ColumnDefinitions.Add(new ColumnDefinition() {Width = GridLength.Star});

            // The binding path is only the property name string, so any BindingContext with a
            // matching IsVisible property drives it, whatever its type.
            this.SetBinding(IsVisibleProperty, nameof(INavigationGpsViewModel.IsVisible));
        }

        private void InitContent() {
            // Two auto-height rows: row 0 receives the server strip and row 1 the GPS strip, both
            // placed at the end of this method.
            var gpsGrid = new Grid();

            gpsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
            gpsGrid.RowDefinitions.Add(new RowDefinition {Height = GridLength.Auto});
           
            // The auto column 0 holds the 16×16 icon, and the star column 1 gives the label the
            // remaining width so its text wraps there.
            var serverInfoBox = new Grid() { BackgroundColor = Color.White, Padding = new Thickness(20, 2, 10, 2)};
            serverInfoBox.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            serverInfoBox.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            serverInfoBox.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            serverInfoBox.SetBinding(IsVisibleProperty, nameof(NavigationGpsViewModel.IsServerUnavailable));

            var gpsServerInfoImage = new Image {
                BackgroundColor = Color.White,
                HeightRequest = 16, WidthRequest = 16,
                Source = ImageHelper.GetImageSource("globe")
            };
            serverInfoBox.Children.Add(gpsServerInfoImage, 0,0);

            // The style comes from the application resources; if that entry is not a Style, the
            // as-cast yields null and the label keeps default styling.
            var serverInfoLabel = new Label { BackgroundColor = Color.White, Padding = new Thickness(10, 0, 10, 0), Style = Application.Current.Resources["LabelSmallStyle"] as Style };
            serverInfoLabel.MaxLines = 4;
            serverInfoLabel.Text = I18n.I18n.Get("Navigation_Realtime_Not_Available");
            serverInfoLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            serverInfoLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            serverInfoBox.Children.Add(serverInfoLabel, 1, 0);

            // The outer grid's colour shows only through its 2-unit padding, so it draws a frame
            // around the white inner grid that carries the icon and text.
            var gpsInfoBox = new Grid() { BackgroundColor = Color.FromHex("#CCff0000"), Margin = new Thickness(10,2,10,2), Padding = new Thickness(2,2,2,2) };
            gpsInfoBox.SetBinding(IsVisibleProperty, nameof(NavigationGpsViewModel.IsGpsUnavailable));
            var innerBackground = new Grid() { BackgroundColor = Color.White, Padding = new Thickness(10, 2, 10, 2) };
            innerBackground.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            innerBackground.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            innerBackground.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            gpsInfoBox.Children.Add(innerBackground);

            var gpsInfoImage = new Image
            {
                BackgroundColor = Color.White,
                HeightRequest = 16, WidthRequest = 16,
                Source = ImageHelper.GetImageSource("current_position")
            };
            innerBackground.Children.Add(gpsInfoImage, 0, 0);

            var gpsInfoLabel = new Label { BackgroundColor = Color.White, Padding = new Thickness(10, 0, 10, 0), Style = Application.Current.Resources["LabelSmallStyle"] as Style };
            gpsInfoLabel.MaxLines = 4;
            gpsInfoLabel.Text = I18n.I18n.Get("Navigation_Gps_Not_Available");
            gpsInfoLabel.HorizontalOptions = LayoutOptions.StartAndExpand;
            gpsInfoLabel.VerticalOptions = LayoutOptions.CenterAndExpand;
            innerBackground.Children.Add(gpsInfoLabel, 1, 0);

            gpsGrid.Children.Add(serverInfoBox, 0, 0);
            gpsGrid.Children.Add(gpsInfoBox, 0, 1);

            Children.Add(gpsGrid, 0, 0);
        }
    }
}
