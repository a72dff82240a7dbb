/*
 * Builds a one-row grid with one star-width column per caption, so three captions each get a third
 * of the width, plus a 3-unit row beneath for the selection markers. The constructor only shows
 * the given index; Select, the path taps take, is the one that raises the event. Colors come from
 * application resources with fixed fallbacks.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Com.Evletro.Common.Views
{
    /// <summary>
    /// A row of equally wide tabs; the selected one is underlined. Tapping another tab selects it
    /// and raises SelectedIndexChanged with its index.
    /// </summary>
    public class TabSelectionView : ContentView
    {
        private readonly List<Label> _labels = new List<Label>();
        private readonly List<BoxView> _markers = new List<BoxView>();

        public event EventHandler<int> SelectedIndexChanged;

        public int SelectedIndex { get; private set; }

        public TabSelectionView(List<string> captions, int selectedIndex)
        {
            BackgroundColor = ColorResource("PrimaryColor", Color.White);
            Grid grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = 3 });

            for (int i = 0; i < captions.Count; i++)
            {
                // A per-iteration copy for the lambda; capturing i itself would give every tap the
                // final value captions.Count, which Select rejects as out of range.
                int index = i;
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                Label label = new Label
                {
                    Text = captions[i],
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    Padding = new Thickness(5, 10)
                };
                TapGestureRecognizer tap = new TapGestureRecognizer();
                tap.Tapped += (sender, e) => Select(index);
                label.GestureRecognizers.Add(tap);
                BoxView marker = new BoxView { Color = ColorResource("PrimaryTextColor", Color.Black) };
                grid.Children.Add(label, i, 0);
                grid.Children.Add(marker, i, 1);
                _labels.Add(label);
                _markers.Add(marker);
            }
            Content = grid;
            // Shows the tab without raising SelectedIndexChanged and without a range check: an
            // index outside 0..Count-1 leaves every marker hidden and every label plain.
            Show(selectedIndex);
        }

        /// <summary>
        /// Selects the tab; tells listeners only when the selection changes.
        /// </summary>
        public void Select(int index)
        {
            // Tapping the tab that is already selected does nothing, including the tab set by the
            // constructor.
            if (index == SelectedIndex || index < 0 || index >= _labels.Count)
            {
                return;
            }
            Show(index);
            SelectedIndexChanged?.Invoke(this, index);
        }

        private void Show(int index)
        {
            SelectedIndex = index;
            for (int i = 0; i < _labels.Count; i++)
            {
                _markers[i].IsVisible = i == index;
                _labels[i].FontAttributes = i == index ? FontAttributes.Bold : FontAttributes.None;
                // Set on every pass, so selected and unselected tabs differ only by bold text and
                // the marker.
                _labels[i].TextColor = ColorResource("PrimaryTextColor", Color.Black);
            }
        }

        private static Color ColorResource(string key, Color fallback)
        {
            // Falls back when there is no current Application, the key is missing or the stored
            // value is not a Color.
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out object value) && value is Color color)
            {
                return color;
            }
            return fallback;
        }
    }
}
