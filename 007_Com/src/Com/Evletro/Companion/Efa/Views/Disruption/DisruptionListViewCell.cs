/*
 * Builds the row shown for one disruption line in a list: a three-column grid whose cells are
 * filled from the row's binding context through property-name bindings. Column 0 holds a mode icon
 * beside the line number, column 1 the note and report texts, and column 2 a tappable favourite
 * icon that runs the context's favourite command. Init runs from the constructor and assigns the
 * finished grid to View, so the cell is complete as soon as it is constructed.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Disruption
{
    public class DisruptionListViewCell : ViewCell
    {
        /// <summary>
        /// CreateInstance constructs this type. Because it is a public static field, assigning a
        /// subclass type makes every later CreateInstance call build that subclass. The assigned
        /// type needs a public parameterless constructor and must derive from this class, or the
        /// cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(DisruptionListViewCell);

        protected Label _lineName;

        public static DisruptionListViewCell CreateInstance()
        {
            return (DisruptionListViewCell)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public DisruptionListViewCell()
        {
            Init();
        }

        /// <summary>
        /// Virtual and called from the base constructor, so an override runs before the subclass
        /// constructor body; values that body assigns are not yet set while the override runs.
        /// </summary>
        protected virtual void Init()
        {
            // Shared by the third column's width and the favourite grid's padding and icon size,
            // so changing one value here keeps all three in step.
            int iconPaddingHorizontal = 16;
            int iconWidth = 24;
            var verticalStackLayout = new Grid();
            // Column 0 takes the remaining width, column 1 sizes itself to the note texts, and
            // column 2 has a fixed width.
            verticalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            verticalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // 24 + 16 * 2 = 56 units: the favourite icon's width plus its grid's left and right
            // padding.
            verticalStackLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(iconWidth + iconPaddingHorizontal * 2) });
            // A local, so subclasses cannot reach the icon and line-name grid.
            var contentView = new Grid()
            {
                Margin = EvletroThickness.Thickness(left: 20)
            };
            contentView.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            contentView.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            StackLayout contentStackLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
            };

            // Only the height is fixed; AspectFit lets the width follow the image's own ratio.
            Image icon = new Image()
            {
                Margin = EvletroThickness.Thickness(right: 20),
                HeightRequest = 20,
                Aspect = Aspect.AspectFit
            };
            icon.SetAutomationProperties("DisruptionPage.View.ListView.Results.Image.Icon");
            StackLayout stackLayoutDesruptionText = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(right: 20)
            };

            // The only label kept in a protected field, so a subclass overriding Init can reach
            // and rebind it.
            _lineName = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start
            };
            _lineName.SetAutomationProperties("DisruptionPage.View.ListView.Results.Label.LineName");
            stackLayoutDesruptionText.Children.Add(_lineName);

            // The note and report labels are locals and get their data only through the bindings
            // below.
            var DisruptionNoteText = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Start
            };
            DisruptionNoteText.SetAutomationProperties("DisruptionPage.View.ListView.Results.Label.Notes");

            var DisruptionReportText = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["ContentTextColor"],
                VerticalTextAlignment = TextAlignment.End,
                HorizontalTextAlignment = TextAlignment.Start
            };
            DisruptionReportText.SetAutomationProperties("DisruptionPage.View.ListView.Results.Label.Reports");

            // 16 units of padding on each side plus the 24-wide icon fill the 56-wide column
            // exactly, and the 12 units above and below enlarge the area that accepts taps.
            Grid favouriteIconGrid = new Grid
            {
                Padding = new Thickness(iconPaddingHorizontal, 12, iconPaddingHorizontal, 12),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            favouriteIconGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            favouriteIconGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            var favouriteIcon = new Image
            {
                WidthRequest = iconWidth,
                HeightRequest = iconWidth,
                VerticalOptions = LayoutOptions.Center,
            };
            favouriteIcon.SetAutomationProperties("DisruptionPage.View.ListView.Results.Image.Favourite");
            favouriteIconGrid.Children.Add(favouriteIcon);
            // The command is bound by name, so it resolves against the cell's binding context; a
            // context without OnFavouriteClickCommand leaves taps with no command to run.
            TapGestureRecognizer onFavouriteIconTapGestureRecognizer = new TapGestureRecognizer();
            onFavouriteIconTapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "OnFavouriteClickCommand");
            favouriteIconGrid.GestureRecognizers.Add(onFavouriteIconTapGestureRecognizer);

            //bindings
            icon.SetBinding(Image.SourceProperty, "IconSource");
            // Hiding the icon collapses its auto-width column, so the line name moves to the left
            // edge of the inner grid.
            icon.SetBinding(Image.IsVisibleProperty, "IsIconVisible");

            _lineName.SetBinding(Label.TextProperty, "LineNumber");

            favouriteIcon.SetBinding(Image.SourceProperty, "FavouriteSource");
            favouriteIcon.SetBinding(Image.IsVisibleProperty, "IsFavouriteIconVisible");

            DisruptionNoteText.SetBinding(Label.TextProperty, "NoteDisruptionText");
            DisruptionReportText.SetBinding(Label.TextProperty, "ReportDisruptionText");
            // The note text is always visible; only the report label can be hidden.
            DisruptionReportText.SetBinding(Label.IsVisibleProperty, "IsReportVisible");

            //build page
            contentView.Children.Add(icon, 0, 0);
            contentView.Children.Add(stackLayoutDesruptionText, 1, 0);

            contentStackLayout.Children.Add(DisruptionNoteText);
            contentStackLayout.Children.Add(DisruptionReportText);

            // Each child is placed by explicit column and row, so the order in which they are
            // added does not change the layout.
            verticalStackLayout.Children.Add(contentStackLayout, 1, 0);
            verticalStackLayout.Children.Add(contentView, 0, 0);
            verticalStackLayout.Children.Add(favouriteIconGrid, 2, 0);

            // The inner grid joins the accessibility tree as one element named from
            // AccessibilityName.
            contentView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            contentView.SetAccessibilityNameBinding("AccessibilityName");

            // The favourite cell is in the accessibility tree only while its icon is visible,
            // because both follow IsFavouriteIconVisible.
            favouriteIconGrid.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, "IsFavouriteIconVisible");
            favouriteIconGrid.SetAccessibilityNameBinding("FavouriteIconAccessibilityName");
            // Assigning View last hands the finished root grid to the cell.
            View = verticalStackLayout;
        }
    }
}
