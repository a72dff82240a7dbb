/*
 * Builds one tappable row for a favourite connection as a Xamarin.Forms Grid. The left cell stacks
 * an optional label, an origin icon and text, an optional "via" line, and a destination icon and
 * text; the right cell holds a favourite icon. Every value comes from bindings against the
 * inherited BindingContext, so the view keeps no state and the view model must expose the bound
 * property names. The constructor sets row spacing, calls the virtual Init to build the layout
 * through the private factory methods, and then attaches a row-wide tap bound to ViewClickCommand.
 */
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Trips
{
    public class FavouriteConnectionView : Grid
    {
        /// <summary>
        /// CreateInstance reads this mutable static at call time, so assigning a subclass type here
        /// makes every later CreateInstance call build that subclass. The type needs a public
        /// parameterless constructor and must derive from FavouriteConnectionView, or the cast
        /// throws.
        /// </summary>
        public static System.Type TEMPLATE_TYPE = typeof(FavouriteConnectionView);

        public static FavouriteConnectionView CreateInstance()
        {
            return (FavouriteConnectionView) System.Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public FavouriteConnectionView()
        {
            // line added to remove the default spacing between the rows
            RowSpacing = 0;

            // Init is virtual and runs from this base constructor, so an override executes before
            // the derived class's constructor body. Row spacing is already zero at that point.
            Init();

            this.SetAutomationProperties("FavouriteConnectionView");

            var tapGestureRecognizer = new TapGestureRecognizer();

            // The path is resolved against the view's binding context, so a tap anywhere on the
            // row runs that context's ViewClickCommand.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");

            this.GestureRecognizers.Add(tapGestureRecognizer);
        }

        protected virtual void Init()
        {
            this.HorizontalOptions = LayoutOptions.FillAndExpand;

            this.BackgroundColor = Color.Transparent;

            this.Padding = new Thickness(12);

            // The star column takes all width the Auto column leaves; the Auto column shrinks to
            // the favourite icon plus its padding.
            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
            this.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            this.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });

            // Children.Add(view, left, top) places the content block at column 0, row 0, and the
            // favourite icon at column 1 in the same row.
            Children.Add(GetContentView(), 0, 0);

            Children.Add(GetFavouriteImageView(), 1, 0);
        }

        private View GetContentView()
        {
            var gridView = new Grid()
            {
                HorizontalOptions = LayoutOptions.Start,
            };

            // The fixed 36-unit column holds the origin and destination icons and the via caption,
            // so the texts in column 1 line up vertically.
            gridView.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(36) });
            gridView.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // The four rows hold, in order, the label, the origin, the via line and the
            // destination.
            gridView.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridView.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridView.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            gridView.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });

            // The whole content block becomes one accessibility element whose spoken name is bound
            // to AccessibilityName.
            gridView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            gridView.SetAccessibilityNameBinding("AccessibilityName");


            // This overload takes left, right, top, bottom with exclusive ends, so (0, 2, 0, 1)
            // spans both columns of row 0 and lets the label use the full width.
            gridView.Children.Add(GetLabelTextView(), 0, 2, 0, 1);
            gridView.Children.Add(GetOriginImageView(), 0, 1);
            gridView.Children.Add(GetOriginLabelView(), 1, 1);
            // The via caption sits in the icon column, where the other rows show an image.
            gridView.Children.Add(GetViaLabelView(), 0, 2);
            gridView.Children.Add(GetViaTextView(), 1, 2);
            gridView.Children.Add(GetDestinationImageView(), 0, 3);
            gridView.Children.Add(GetDestinationLabelView(), 1, 3);

            return gridView;
        }

        private View GetLabelTextView()
        {
            // The ResourceDictionary indexer throws if LabelMediumStyle is not defined, and the
            // as-cast yields a null style if the entry is not a Style.
            var itemView = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(0, top: 4, 0, 0)
            };

            itemView.SetAutomationProperties("FavouriteConnectionViewCell.Label.Label");

            // Text and visibility are bound separately, so the view model decides whether the
            // label row shows even when LabelText is set.
            itemView.SetBinding(Label.TextProperty, "LabelText");

            itemView.SetBinding(IsVisibleProperty, "IsLabelTextVisible");

            return itemView;
        }

        private View GetOriginImageView()
        {
            var image = new Image()
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 10, 4)
            };

            image.SetAutomationProperties("FavouriteConnectionViewCell.Image.Origin");

            // Image source comes from the view model, which lets it pick the origin icon per
            // connection.
            image.SetBinding(Image.SourceProperty, "OriginIconSource");

            return image;
        }

        private View GetOriginLabelView()
        {
            var originLabelView = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = EvletroThickness.Thickness(0, 0, 0, 4)
            };

            originLabelView.SetAutomationProperties("FavouriteConnectionViewCell.Label.Origin");

            // FormattedText is bound instead of Text, so OriginText must be a FormattedString;
            // spans can then style parts of the name.
            originLabelView.SetBinding(Label.FormattedTextProperty, "OriginText");

            return originLabelView;
        }

        private View GetViaLabelView()
        {
            var viaDescriptionView = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = EvletroThickness.Thickness(4, 0, 0, 6)
            };

            viaDescriptionView.SetAutomationProperties("FavouriteConnectionViewCell.Label.ViaDescription");

            viaDescriptionView.SetBinding(IsVisibleProperty, "IsViaVisible");

            // The caption is looked up once when the view is built and is not bound, so it does
            // not change if the language changes later.
            viaDescriptionView.Text = I18n.Get("FavouriteConnection_ViaLabel");

            return viaDescriptionView;
        }

        private View GetViaTextView()
        {
            var viaTextView = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.TailTruncation,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(0, 0, 0, 6)
            };

            viaTextView.SetAutomationProperties("FavouriteConnectionViewCell.Label.ViaText");

            // Caption and text share IsViaVisible, so the via row shows or hides as a pair.
            viaTextView.SetBinding(IsVisibleProperty, "IsViaVisible");

            viaTextView.SetBinding(Label.FormattedTextProperty, "ViaText");

            return viaTextView;
        }

        private View GetDestinationImageView()
        {
            var image = new Image()
            {
                HeightRequest = 20,
                WidthRequest = 20,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0)
            };

            image.SetAutomationProperties("FavouriteConnectionViewCell.Image.Destination");
            image.SetBinding(Image.SourceProperty, "DestinationIconSource");

            return image;
        }

        private View GetDestinationLabelView()
        {
            var destinationLabelView = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                LineBreakMode = LineBreakMode.TailTruncation
            };

            destinationLabelView.SetAutomationProperties("FavouriteConnectionViewCell.Label.Destination");

            destinationLabelView.SetBinding(Label.FormattedTextProperty, "DestinationText");

            return destinationLabelView;
        }

        private View GetFavouriteImageView()
        {
            // The 24 by 24 icon sits inside the ContentView below; its 12-unit padding on each
            // side makes the tappable area 48 by 48.
            var imageView = new Image()
            {
                WidthRequest = 24,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            imageView.SetBinding(Image.SourceProperty, "FavouriteIconSource");
            imageView.SetBinding(IsVisibleProperty, "IsFavouriteIconVisible");

            var contentView = new ContentView()
            {
                Padding = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = imageView
            };

            contentView.SetBinding(AutomationProperties.IsInAccessibleTreeProperty, "IsFavouriteIconVisible");

            var tapGestureRecognizer = new TapGestureRecognizer();

            // This separate recognizer on the icon's container runs FavouriteClickCommand from the
            // same binding context as the row's ViewClickCommand.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "FavouriteClickCommand");

            contentView.GestureRecognizers.Add(tapGestureRecognizer);

            contentView.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            // The screen-reader name is bound, so the view model can describe the current
            // favourite state.
            contentView.SetBinding(AutomationProperties.NameProperty, "FavouriteIconAccessibilityName");
            contentView.SetAutomationProperties("FavouriteConnectionViewCell.Image.Favourite");

            return contentView;
        }
    }
}
