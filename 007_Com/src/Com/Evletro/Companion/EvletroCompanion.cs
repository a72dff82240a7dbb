/*
 * Builds a page holding one centred button whose text counts taps.
 */
using Xamarin.Forms;

namespace Com.Evletro.Companion
{
    public class EvletroCompanion : ContentPage
    {
        public EvletroCompanion()
        {
            Button button = new Button
            {
                Text = "Click Me!",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };

            int clicked = 0;
            // The lambda captures the local counter and post-increments it, so the first tap shows
            // "Clicked: 0" and the second "Clicked: 1".
            button.Clicked += (s, e) => button.Text = "Clicked: " + clicked++;

            Content = button;
        }
    }
}
