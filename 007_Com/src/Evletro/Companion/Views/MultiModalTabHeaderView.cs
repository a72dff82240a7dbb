using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Com.Evletro.Companion.ViewModels.Trips;
using Xamarin.Forms;

namespace Evletro.Companion.Views
{
    /// <summary>
    /// Tab above the trip results for one trip category (e.g. public transport, bike, car): the
    /// category's name and the duration of its trip that arrives first. The active tab is
    /// underlined; a category without trips is shown dimmed.
    /// </summary>
    public class MultiModalTabHeaderView : ContentView
    {
        private readonly Label _titleLabel;
        private readonly Label _durationLabel;
        private readonly BoxView _underline;

        public MultiModalTabHeaderView(string key)
        {
            Key = key;

            _titleLabel = new Label
            {
                Text = I18n.Get("TripCategory_" + key),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            _durationLabel = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                HorizontalOptions = LayoutOptions.Center
            };
            _underline = new BoxView
            {
                HeightRequest = 3,
                Color = (Color)Application.Current.Resources["PrimaryColor"],
                IsVisible = false
            };

            Content = new StackLayout
            {
                Spacing = 2,
                Padding = EvletroThickness.Thickness(4, 6, 4, 0),
                Children = { _titleLabel, _durationLabel, _underline }
            };
            this.SetAutomationProperties("TripResultOptionView.Tab." + key);
            IsEnabled = false;
            Opacity = 0.5;
        }

        public string Key { get; private set; }

        public void SetActive(bool isActive)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _underline.IsVisible = isActive;
                _titleLabel.FontAttributes = isActive ? FontAttributes.Bold : FontAttributes.None;
            });
        }

        /// <summary>
        /// Shows the trip of the category that arrives first; null means the category has none.
        /// </summary>
        public void UpdateContent(TripViewModel firstTrip)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                _durationLabel.Text = firstTrip == null ? "-" : firstTrip.TripDuration;
                Opacity = firstTrip == null ? 0.5 : 1.0;
            });
        }
    }
}
