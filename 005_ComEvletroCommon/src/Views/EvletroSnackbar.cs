/*
 * Shows a dark bar with a message and, when actionText is given, a button that runs the action and
 * then closes the bar. The constructor starts the closing timer at once, so the display time
 * counts from creation, not from when the page adds the bar. Closing fades the bar out and removes
 * it from a Layout<View> parent.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// Short message at the bottom of a page with an optional action button. It closes itself
    /// after its duration; the page places it in its layout.
    /// </summary>
    public class EvletroSnackbar : ContentView
    {
        /// <summary>
        /// The upper-case and other aliases share the values of Short, Medium and Long, so
        /// GetDisplayTime treats them alike.
        /// </summary>
        public enum SnackbarDuration
        {
            Short,
            SHORT = Short,
            Medium,
            MEDIUM = Medium,
            Middle = Medium,
            Long,
            LONG = Long,
            LENGTH_LONG = Long,
            DURATION_LONG = Long
        }

        private bool _isClosed;

        public EvletroSnackbar(string message, SnackbarDuration duration, double bottomInset, string actionText, Action action)
        {
            BackgroundColor = Color.FromHex("#323232");
            // bottomInset widens only the bottom padding, e.g. an inset of 34 gives 46.
            Padding = new Thickness(16, 12, 16, 12 + bottomInset);

            Grid grid = new Grid { ColumnSpacing = 12 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(new Label { Text = message, TextColor = Color.White, VerticalOptions = LayoutOptions.Center }, 0, 0);

            if (actionText != null)
            {
                Button actionButton = new Button { Text = actionText, BackgroundColor = Color.Transparent, TextColor = Color.White };
                actionButton.Clicked += (sender, e) =>
                {
                    action?.Invoke();
                    CloseWithAnimation();
                };
                grid.Children.Add(actionButton, 1, 0);
            }
            Content = grid;

            CloseAfter(GetDisplayTime(duration));
        }

        private static int GetDisplayTime(SnackbarDuration duration)
        {
            switch (duration)
            {
                case SnackbarDuration.Short:
                    return 2000;
                case SnackbarDuration.Medium:
                    return 3500;
                // Long and all its aliases show for 5000 ms.
                default:
                    return 5000;
            }
        }

        private async void CloseAfter(int milliseconds)
        {
            await Task.Delay(milliseconds);
            // The delay may end off the UI thread, so the fade and the removal are moved onto the
            // main thread.
            Device.BeginInvokeOnMainThread(CloseWithAnimation);
        }

        /// <summary>
        /// Fades the bar out and takes it out of its layout; closing twice does nothing.
        /// </summary>
        public async void CloseWithAnimation()
        {
            // Both the timer and the action button can call this; the flag lets only the first
            // call run.
            if (_isClosed)
            {
                return;
            }
            _isClosed = true;
            await this.FadeTo(0, 250);
            // A parent that is not a Layout<View> keeps the bar, faded to zero opacity.
            if (Parent is Layout<View> layout)
            {
                layout.Children.Remove(this);
            }
        }
    }
}
