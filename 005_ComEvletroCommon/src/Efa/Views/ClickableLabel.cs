using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views
{
    /// <summary>
    /// Wraps a label so it looks tappable: an indicator on the right and a frame that can mark
    /// the value as missing.
    /// </summary>
    public class ClickableLabel : Frame
    {
        public enum State
        {
            None,
            Border
        }

        private readonly Label _indicatorLabel;

        public Label Label { get; private set; }

        public string Text
        {
            get { return Label.Text; }
            set { Label.Text = value; }
        }

        public bool ShowIndicatorLabel
        {
            get { return _indicatorLabel.IsVisible; }
            set { _indicatorLabel.IsVisible = value; }
        }

        public ClickableLabel(Label label, bool showIndicatorLabel = true)
        {
            Label = label;
            HasShadow = false;
            Padding = new Thickness(4);
            BackgroundColor = Color.Transparent;
            BorderColor = Color.Transparent;

            _indicatorLabel = new Label
            {
                Text = ">",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                TextColor = label.TextColor,
                IsVisible = showIndicatorLabel
            };

            Grid grid = new Grid { ColumnSpacing = 4 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(label, 0, 0);
            grid.Children.Add(_indicatorLabel, 1, 0);
            Content = grid;
        }

        /// <summary>
        /// Border draws the frame in the given colour; None hides it.
        /// </summary>
        public void SetState(State state, Color color)
        {
            BorderColor = state == State.Border ? color : Color.Transparent;
        }
    }
}
