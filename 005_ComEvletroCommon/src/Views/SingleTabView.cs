/*
 * Renders one tab as a centered caption above a 2-unit underline bar that is visible only while
 * the tab is selected. Tapping the caption grid raises TabViewClicked with the index taken from
 * the construction parameters. Selection state lives in IsSelected, whose setter updates the bar's
 * visibility and the caption's styling together.
 */
using System;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    public class SingleTabView : ContentView
    {
        private Label _label;
        private View _boxView;

        private SingleTabViewParameters _parameters;

        /// <summary>
        /// Set from the parameters, but taps report _parameters.Index, so changing this later does
        /// not change the value that TabViewClicked sends.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Both colors read the same resource, so selection shows only through opacity and the
        /// underline bar.
        /// </summary>
        private Color _selectedForegroundColor = (Color)Application.Current.Resources["PrimaryTextColor"];
        private Color _unselectedForegroundColor = (Color)Application.Current.Resources["PrimaryTextColor"];

        public event EventHandler<int> TabViewClicked;

        private bool _isSelected;
        /// <summary>
        /// Setting the same value again still reapplies visibility and colors.
        /// </summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                _boxView.IsVisible = value;
                SetColors();
            }
        }

        public SingleTabView(SingleTabViewParameters parameters)
        {
            VerticalOptions = LayoutOptions.FillAndExpand;
            HorizontalOptions = LayoutOptions.FillAndExpand;

            this._parameters = parameters;
            this.Index = parameters.Index;

            this.InitContent();
            // Must run after InitContent, because the IsSelected setter dereferences the label and
            // bar that InitContent creates.
            this.IsSelected = _parameters.IsSelected;
        }

        private void InitContent()
        {
            var container = new Grid()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0,0,0,8),
            };
            container.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });
            container.RowDefinitions.Add(new RowDefinition()
            {
                Height = GridLength.Auto
            });


            this._label = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(4, 8, 4, 0),
                Text = _parameters.Label
            };
            _label.SetAutomationProperties($"NavigationModeView.Label.{_parameters.Label}");

            // The bar is the selection marker and uses the selected text color.
            this._boxView = new BoxView
            {
                HeightRequest = 2,
                BackgroundColor = _selectedForegroundColor
            };

            // gesture recognizer
            var tabGestureRecognizer = new TapGestureRecognizer();
            tabGestureRecognizer.Tapped += (s, e) =>
            {
                this.TabViewClicked?.Invoke(this, _parameters.Index);
            };
            // Attached to the centered inner grid, so only the caption's own bounds respond to
            // taps, not the whole expanded ContentView.
            container.GestureRecognizers.Add(tabGestureRecognizer);

            container.Children.Add(this._label, 0, 0);
            container.Children.Add(this._boxView, 0, 1);
            this.Content = container;
        }

        public void ToggleState()
        {
            this.IsSelected = !this.IsSelected;
        }

        private void SetColors()
        {
            _label.TextColor = _isSelected ? _selectedForegroundColor : _unselectedForegroundColor;
            // Unselected tabs are dimmed to 70% opacity.
            _label.Opacity = _isSelected ? 1.0 : 0.7;
        }
    }
}
