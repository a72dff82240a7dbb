/*
 * Builds a vertical stack of round image buttons from a list of pairs, each pair holding an icon
 * name and an action. The stack is anchored to the end of both axes, with a right and bottom
 * margin. The constructor walks the list in order, so the first pair becomes the top button, and
 * it hands each pair to CreateButton, which a subclass can override to draw the buttons
 * differently.
 */
using System;
using System.Collections.Generic;
using Com.Evletro.Common.Efa.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Maps
{
    /// <summary>
    /// Column of round icon buttons in the lower right corner of the map; each button runs the
    /// action it was given with its icon name.
    /// </summary>
    public class MapButtonView : StackLayout
    {
        public static Type TEMPLATE_TYPE = typeof(MapButtonView);

        /// <summary>
        /// Builds whatever type TEMPLATE_TYPE holds, so that type needs a public constructor that
        /// takes the list; setting the field to a subclass makes every call build that subclass.
        /// </summary>
        public static View CreateInstance(List<KeyValuePair<string, Action>> buttons)
        {
            object[] ctrArgs = { buttons };
            return (View)Activator.CreateInstance(TEMPLATE_TYPE, ctrArgs);
        }

        public MapButtonView(List<KeyValuePair<string, Action>> buttons)
        {
            Orientation = StackOrientation.Vertical;
            HorizontalOptions = LayoutOptions.End;
            VerticalOptions = LayoutOptions.End;
            Spacing = 12;
            Margin = EvletroThickness.Thickness(0, 0, 12, 24);

            foreach (KeyValuePair<string, Action> button in buttons)
            {
                Children.Add(CreateButton(button.Key, button.Value));
            }
        }

        protected virtual View CreateButton(string iconName, Action action)
        {
            var icon = new Image
            {
                Source = ImageHelper.GetImageSource(iconName),
                WidthRequest = 25,
                HeightRequest = 25,
            };

            // The three resource keys must exist and hold a Color, a Color and an int; a missing
            // key or another value type throws while the button is built.
            var button = new EvletroButton(icon, EvletroButton.ButtonShape.Round)
            {
                FillColor = (Color)Application.Current.Resources["MapButtonFillColor"],
                BorderColor = (Color)Application.Current.Resources["MapButtonStrokeColor"],
                Stroke = (int)Application.Current.Resources["MapButtonStroke"],
            };
            button.Clicked += (sender, e) => action?.Invoke();
            button.SetAutomationProperties("MapButtonView.Button." + iconName);
            return button;
        }
    }
}
