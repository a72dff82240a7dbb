/*
 * Builds a search-result row for a line: a centered icon in a fixed left column, a bold line
 * number and description in the middle, and an optional validity text controlled by app
 * configuration. Each child also gets an automation identifier built from the class and control
 * type names. Data comes from binding paths resolved against the row's binding context, and a tap
 * runs the bound ViewClickCommand.
 */
using System;
using Xamarin.Forms;

using Com.Evletro.Common.Extensions;

namespace Evletro.Companion.Efa.Views.Lines
{
    public class LinesSearchView : Grid
    {
        public static Type TEMPLATE_TYPE = typeof(LinesSearchView);

        /// <summary>
        /// Same factory pattern as the history row: the assigned type needs a parameterless
        /// constructor and must cast to LinesSearchView.
        /// </summary>
        public static LinesSearchView CreateInstance()
        {
            return (LinesSearchView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public LinesSearchView()
        {
            this.ColumnSpacing = 0;
            this.RowSpacing = 0;

            this.Init();

            // Accessibility
            this.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            this.SetAccessibilityNameBinding("AccessibilityName");

            // Command
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");
            this.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void Init()
        {
            // Main grid
            this.Padding = new Thickness(0, 10, 0, 0);
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The third column is Auto-sized; with no child placed in it, it takes no width.
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Icon
            var image = new Image { Margin = 5, HeightRequest = 32, Aspect = Aspect.AspectFit };
            // The first argument evaluates to "LinesSearchView.Image.Mot"; the labels below follow
            // the same class.control.suffix pattern.
            image.SetAutomationProperties(nameof(LinesSearchView) + "." + nameof(Image) + ".Mot", null, null);
            // The StackLayout centers the image inside the 50-unit first column.
            var stackLayoutIcon = new StackLayout { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            stackLayoutIcon.Children.Add(image);

            // Middle
            Grid grid = new Grid() { VerticalOptions = LayoutOptions.Center };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Label labelHeadline = new Label { FontAttributes = FontAttributes.Bold };
            labelHeadline.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
            labelHeadline.SetAutomationProperties(nameof(LinesSearchView) + "." + nameof(Label) + ".LineName", null, null);
            grid.Children.Add(labelHeadline, 0, 0);
            Label labelDescription = new Label();
            labelDescription.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
            labelDescription.SetAutomationProperties(nameof(LinesSearchView) + "." + nameof(Label) + ".Description", null, null);
            grid.Children.Add(labelDescription, 0, 1);
            labelHeadline.SetBinding(Label.TextProperty, "LineNumber");
            labelDescription.SetBinding(Label.TextProperty, "LineDescription");
            labelDescription.SetBinding(Label.IsVisibleProperty, "LineDescriptionVisibility");

            // Unlike the history row, the flag is read once here, so the third row definition and
            // its label are always added together.
            if (Com.Evletro.Common.Util.AppConfig.Instance.Lines_ShowValidityText)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Label labelValidityText = new Label();
                labelValidityText.Style = Application.Current.Resources["LabelSmallStyle"] as Style;
                grid.Children.Add(labelValidityText, 0, 2);
                labelValidityText.SetBinding(Label.TextProperty, "ValidityText");
                labelValidityText.SetBinding(Label.IsVisibleProperty, "ValidityVisibility");
            }

            // Both containers go into row 0, the only row of the outer grid.
            this.Children.Add(stackLayoutIcon, 0, 0);
            this.Children.Add(grid, 1, 0);

            // Icon
            image.SetBinding(Image.SourceProperty, "IconSource");
        }
    }
}
