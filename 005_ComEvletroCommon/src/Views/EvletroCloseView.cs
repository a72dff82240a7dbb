/*
 * Builds a fixed panel: a two-column header grid with the bold title filling the left and a 24 by
 * 24 close image on the right, placed above the optional content.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.SelectViews;
using Com.Evletro.Common.Util.Helpers;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// A header with a title and a close button, above the given content; the close button runs
    /// the parameters' CloseCommand.
    /// </summary>
    public class EvletroCloseView : ContentView
    {
        public EvletroCloseView(CloseViewParameters parameters)
        {
            Grid header = new Grid { BackgroundColor = parameters.HeaderBackgroundColor, Padding = new Thickness(15, 10, 10, 10) };
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            header.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            Label title = new Label
            {
                Text = parameters.Title,
                TextColor = parameters.HeaderTextColor,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center
            }.SetAutomationProperties("EvletroCloseView.Label.Title");
            header.Children.Add(title, 0, 0);

            // The image also carries an accessibility name taken from the Accessibility_Close
            // text.
            Image close = new Image
            {
                Source = ImageHelper.GetImageSource(parameters.CloseIconName),
                HeightRequest = 24,
                WidthRequest = 24,
                VerticalOptions = LayoutOptions.Center
            }.SetAutomationProperties("EvletroCloseView.Image.Close", I18n.I18n.Get("Accessibility_Close"));
            // Tapping the image runs CloseCommand; the view does not remove itself, so closing is
            // left to the command.
            TapGestureRecognizer tap = new TapGestureRecognizer { Command = parameters.CloseCommand };
            close.GestureRecognizers.Add(tap);
            header.Children.Add(close, 1, 0);

            // Spacing 0 keeps the content directly under the header.
            StackLayout layout = new StackLayout { Spacing = 0 };
            layout.Children.Add(header);
            // Without ContentView only the header is shown.
            if (parameters.ContentView != null)
            {
                layout.Children.Add(parameters.ContentView);
            }
            Content = layout;
        }
    }
}
