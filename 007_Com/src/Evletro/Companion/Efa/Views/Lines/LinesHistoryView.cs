/*
 * Builds, entirely in code, one list row that shows a line's icon beside a bold line number, a
 * description and, when the app configuration enables it, a validity text. The constructor lays
 * out the children in Init and then adds an accessibility name and a tap command. Every displayed
 * value comes from a binding path, so the row shows data only once a binding context supplying
 * those properties is set.
 */
using System;
using Xamarin.Forms;

using Evletro.Companion.Efa.Views.Lines;

using Com.Evletro.Common.Extensions;

namespace Evletro.Companion.Efa.Views.Lines
{
    public class LinesHistoryView : Grid
    {
        public static Type TEMPLATE_TYPE = typeof(LinesHistoryView);

        /// <summary>
        /// TEMPLATE_TYPE is public and not readonly, so callers can swap in another type; Activator
        /// needs a public parameterless constructor, and the cast throws InvalidCastException
        /// unless the type is LinesHistoryView or a subclass.
        /// </summary>
        public static LinesHistoryView CreateInstance()
        {
            return (LinesHistoryView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public LinesHistoryView()
        {
            this.ColumnSpacing = 0;
            this.RowSpacing = 0;

            // Layout is built first; accessibility and the tap recognizer are then attached to the
            // finished grid.
            this.Init();

            // Accessibility
            this.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            this.SetAccessibilityNameBinding("AccessibilityName");

            // Command
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            // The command resolves against the binding context, so a tap does nothing while no
            // ViewClickCommand is found there.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");
            this.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void Init()
        {
            // Main grid
            this.Padding = new Thickness(0, 10, 0, 0);
            // Column 0 is a fixed 50 units wide for the centered icon; column 1 takes all
            // remaining width for the text stack.
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(50, GridUnitType.Absolute) });
            this.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            ContentView contentView = new ContentView() { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            Grid grid = new Grid() { VerticalOptions = LayoutOptions.Center };
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The third row exists only when the flag is on; the same flag is read again below
            // before a label is placed in row 2.
            if (Com.Evletro.Common.Util.AppConfig.Instance.Lines_ShowValidityText)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }

            this.Children.Add(contentView, 0, 0);
            this.Children.Add(grid, 1, 0);

            // Icon
            Image imageIcon = new Image { Margin = 5, HeightRequest = 32, Aspect = Aspect.AspectFit };
            contentView.Content = imageIcon;
            imageIcon.SetBinding(Image.SourceProperty, "IconSource");

            // Labels
            Label labelHeadline = new Label { FontAttributes = FontAttributes.Bold };
            // If the key is missing from the application resources the indexer throws; if the
            // entry is not a Style, the as-cast leaves the default style.
            labelHeadline.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
            grid.Children.Add(labelHeadline, 0, 0);
            Label labelDescription = new Label { };
            labelDescription.Style = Application.Current.Resources["LabelMediumStyle"] as Style;
            grid.Children.Add(labelDescription, 0, 1);
            labelHeadline.SetBinding(Label.TextProperty, "LineNumber");
            labelDescription.SetBinding(Label.TextProperty, "LineDescription");
            // The rows are Auto-sized, so when the description is hidden its row takes no height.
            labelDescription.SetBinding(Label.IsVisibleProperty, "LineDescriptionVisibility");

            if (Com.Evletro.Common.Util.AppConfig.Instance.Lines_ShowValidityText)
            {
                Label labelValidityText = new Label();
                labelValidityText.Style = Application.Current.Resources["LabelSmallStyle"] as Style;
                grid.Children.Add(labelValidityText, 0, 2);
                labelValidityText.SetBinding(Label.TextProperty, "ValidityText");
                labelValidityText.SetBinding(Label.IsVisibleProperty, "ValidityVisibility");
            }
        }
    }
}
