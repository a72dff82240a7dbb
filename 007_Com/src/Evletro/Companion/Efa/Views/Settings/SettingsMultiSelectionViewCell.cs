/*
 * A list cell showing a prefix text, a main text and a switch in one grid row, all bound by name
 * to the cell's binding context. The outer columns size to their content and the middle text
 * column takes the remaining width, so long texts wrap instead of pushing the switch off screen.
 * IsToggled binds two-way by default in Xamarin.Forms, so flipping the switch writes back to the
 * context's IsSelected.
 */
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Settings
{
	public class SettingsMultiSelectionViewCell : ViewCell
    {
        private Switch _selectSwitch;

        public SettingsMultiSelectionViewCell()
        {
            var cellLayout = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Auto)}
                }
            };

            var prefixLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0)
            };
            // The binding context must expose PrefixText, EntryText and IsSelected; a missing
            // property leaves that view at its default without an exception.
            prefixLabel.SetBinding(Label.TextProperty, "PrefixText");

            var textLabel = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = EvletroThickness.Thickness(0, 0, 0, 0)
            };
            textLabel.SetBinding(Label.TextProperty, "EntryText");

            _selectSwitch = new Switch
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0)
            };
            _selectSwitch.SetBinding(Switch.IsToggledProperty, "IsSelected");

            cellLayout.Children.Add(prefixLabel, 0, 0);
            cellLayout.Children.Add(textLabel, 1, 0);
            // Column indices 0, 1 and 2 match the Auto, Star and Auto column definitions above.
            cellLayout.Children.Add(_selectSwitch, 2, 0);

            View = cellLayout;
        }
    }
}
