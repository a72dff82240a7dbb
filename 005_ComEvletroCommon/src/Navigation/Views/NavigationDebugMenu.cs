/*
 * Shows a row of four small text buttons for stepping through navigation events while debugging.
 * Each tap raises DebugEventTriggered with this menu as sender and a NavigationDebugArgs that
 * holds the DebugType of that button.
 */
using System;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Common.Navigation.Views
{
    public class NavigationDebugMenu : Grid
    {
        public enum DebugType
        {
            ForceNextTripEvent,
            ForceNextChildEvent,
            ForcePreviousTripEvent,
            ForcePreviousChildEvent,
            ShowDialog
        }

        /// <summary>
        /// Declared as a plain EventHandler, so handlers must cast the EventArgs to
        /// NavigationDebugArgs to read the Type.
        /// </summary>
        public event EventHandler DebugEventTriggered;

        /// <summary>
        /// Carries the single DebugType that tells the handler which button was tapped.
        /// </summary>
        public class NavigationDebugArgs : EventArgs
        {
            public DebugType Type { get; set; }
        }

        public NavigationDebugMenu()
        {
            InitLayout();
            InitContent();
        }

        /// <summary>
        /// Four star columns share the width equally, so each button gets a quarter of the menu
        /// whatever the length of its label.
        /// </summary>
        private void InitLayout()
        {
            ColumnDefinitions.Add(new ColumnDefinition{Width = GridLength.Star});
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Margin = EvletroThickness.Thickness(8, 0, 8, 0);
        }

        private void InitContent()
        {
            // ">" sends ForceNextTripEvent. It has padding 8, while each of the other three
            // buttons has padding 4, which gives it a larger touch area.
            var iteratorButton = new ContentView { Padding = new Thickness(8, 8), HorizontalOptions = LayoutOptions.Center };
            var label = new Label { Text = ">", TextColor = Color.LightGray };
            var iteratorButtonTap = new TapGestureRecognizer();
            iteratorButtonTap.Tapped += (sender, args) =>
                DebugEventTriggered?.Invoke(this,
                    new NavigationDebugArgs {Type = DebugType.ForceNextTripEvent});
            iteratorButton.GestureRecognizers.Add(iteratorButtonTap);
            iteratorButton.Content = label;

            // "<" sends ForcePreviousTripEvent.
            var previousIteratorButton = new ContentView { Padding = new Thickness(4, 4), HorizontalOptions = LayoutOptions.Center };
            var previousLabel = new Label { Text = "<", TextColor = Color.LightGray };
            var previousIteratorButtonTap = new TapGestureRecognizer();
            previousIteratorButtonTap.Tapped += (sender, args) =>
                DebugEventTriggered?.Invoke(this,
                    new NavigationDebugArgs { Type = DebugType.ForcePreviousTripEvent });
            previousIteratorButton.GestureRecognizers.Add(previousIteratorButtonTap);
            previousIteratorButton.Content = previousLabel;

            // ">>" sends ForceNextChildEvent.
            var iteratorChildButton = new ContentView { Padding = new Thickness(4, 4), HorizontalOptions = LayoutOptions.Center };
            var childLabel = new Label { Text = ">>", TextColor = Color.LightGray };
            var iteratorChildButtonTap = new TapGestureRecognizer();
            iteratorChildButtonTap.Tapped += (sender, args) =>
                DebugEventTriggered?.Invoke(this,
                    new NavigationDebugArgs { Type = DebugType.ForceNextChildEvent });
            iteratorChildButton.GestureRecognizers.Add(iteratorChildButtonTap);
            iteratorChildButton.Content = childLabel;


            // "<<" sends ForcePreviousChildEvent.
            var previousIteratorChildButton = new ContentView { Padding = new Thickness(4, 4), HorizontalOptions = LayoutOptions.Center };
            var previousChildLabel = new Label { Text = "<<", TextColor = Color.LightGray };
            var previousIteratorChildButtonTap = new TapGestureRecognizer();
            previousIteratorChildButtonTap.Tapped += (sender, args) =>
                DebugEventTriggered?.Invoke(this,
                    new NavigationDebugArgs { Type = DebugType.ForcePreviousChildEvent });
            previousIteratorChildButton.GestureRecognizers.Add(previousIteratorChildButtonTap);
            previousIteratorChildButton.Content = previousChildLabel;

            // Left to right the buttons are "<", "<<", ">>" and ">", in columns 0 to 3. This order
            // does not follow the order in which they are built above.
            Children.Add(previousIteratorButton, 0, 0);
            Children.Add(previousIteratorChildButton, 1, 0);
            Children.Add(iteratorChildButton, 2, 0);
            Children.Add(iteratorButton, 3, 0);
        }
    }
}
