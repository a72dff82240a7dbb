/*
 * Builds in code a tappable row for one network plan, with every visible value bound to paths on
 * the BindingContext: thumbnail, name, description, as-of text, download icon and activity
 * indicator. The constructor calls Init, which first calls InitGrid to define the columns and rows
 * and then places each child into those cells. A tap anywhere on the row runs the bound
 * ViewClickCommand. Subclasses can override InitGrid and GetDownloadImage to change the layout and
 * the right-hand control, and on Android a one-unit separator is added under the content.
 */
using Xamarin.Forms;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.Views;

namespace Evletro.Companion.Efa.Views.Networkplans
{
    public class NetworkPlansView : Grid
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here, so assigning a subclass type makes
        /// it return that subclass; the type must derive from NetworkPlansView and have a public
        /// parameterless constructor, or the creation or the cast throws.
        /// </summary>
        public static System.Type TEMPLATE_TYPE = typeof(Efa.Views.Networkplans.NetworkPlansView);

        public static NetworkPlansView CreateInstance()
        {
            return (NetworkPlansView)System.Activator.CreateInstance(NetworkPlansView.TEMPLATE_TYPE);
        }

        private Image _thumbNailImage;

        public NetworkPlansView()
        {
            // With zero spacing, the absolute column widths from InitGrid are the exact cell
            // widths.
            ColumnSpacing = 0;
            RowSpacing = 0;
            // Init calls the virtual InitGrid and GetDownloadImage from the constructor, so
            // overrides run before a subclass constructor body and must not depend on state it
            // sets.
            Init();
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The command path is resolved against the BindingContext; if that context has no
            // ViewClickCommand, tapping does nothing.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void Init()
        {
            BackgroundColor = Color.Transparent;
            
            this.SetAccessibilityNameBinding("AccessibilityText");

            // The grid must be defined before the children below are placed by row and column; row
            // 0 is a 6-unit spacer, so content starts in row 1.
            InitGrid();

            _thumbNailImage = new Image
            {
                VerticalOptions = LayoutOptions.Start,
                WidthRequest = 90,
                HeightRequest = 90,
                Margin = EvletroThickness.Thickness(20, 10, 0, 10)
            };

            _thumbNailImage.SetAutomationProperties("NetworkPlansView.Image.Thumbnail");
            
            _thumbNailImage.SetBinding(Image.SourceProperty, "ThumbnailImageSource");
            // No column is set, so the thumbnail goes in column 0, the 100-unit column.
            _thumbNailImage.SetValue(Grid.RowProperty, 1);
            Children.Add(_thumbNailImage);

            Grid gridMiddle = new Grid
            {
                VerticalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(5, 0, 0, 0)
            };
            // Three auto rows stack the name, description and as-of labels in the middle column.
            gridMiddle.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridMiddle.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            gridMiddle.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            gridMiddle.SetValue(Grid.RowProperty, 1);
            gridMiddle.SetValue(Grid.ColumnProperty, 1);
            Children.Add(gridMiddle);

            // The resource indexer throws if the key is missing, while the as cast yields null if
            // the entry is not a Style.
            Label lblName = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                FontAttributes = FontAttributes.Bold,
                Margin = EvletroThickness.Thickness(0, 0, 0, 5)
            };
            lblName.SetAutomationProperties("NetworkPlansView.Label.Name");
            lblName.SetBinding(Label.TextProperty, "LabelText");
            gridMiddle.Children.Add(lblName);

            Label lblDescription = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
            };
            lblDescription.SetAutomationProperties("NetworkPlansView.Label.Description");
            lblDescription.SetBinding(Label.TextProperty, "DescriptionText");
            // Description and as-of text each have their own visibility binding, so the view model
            // can hide either line.
            lblDescription.SetBinding(IsVisibleProperty, "IsDescriptionLabelVisible");
            lblDescription.SetValue(Grid.RowProperty, 1);
            gridMiddle.Children.Add(lblDescription);

            Label lblAsOf = new Label
            {
                Style = Application.Current.Resources["LabelSmallStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap
            };
            lblAsOf.SetAutomationProperties("NetworkPlansView.Label.AsOf");
            lblAsOf.SetBinding(Label.TextProperty, "AsOfText");
            lblAsOf.SetBinding(IsVisibleProperty, "AsOfTextVisible");
            lblAsOf.SetValue(Grid.RowProperty, 2);
            gridMiddle.Children.Add(lblAsOf);

            // The returned view is added unchanged, so an override must set its own row and
            // column; the base version uses row 1, column 2.
            Children.Add(GetDownloadImage());

            // The (Color) cast throws if the AccentColor resource is missing or is not a Color.
            ActivityIndicator activityIndicator = new ActivityIndicator
            {
                Color = (Color)Application.Current.Resources["AccentColor"],
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 24,
                HeightRequest = 24,
                Margin = EvletroThickness.Thickness(0, 0,12, 0)
            };
            activityIndicator.SetAutomationProperties("NetworkPlansView.ActivityIndicator");
            activityIndicator.SetValue(AutomationProperties.IsInAccessibleTreeProperty, false);
            // One boolean drives running, visibility and enabled state, so a hidden indicator also
            // stops animating.
            activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "ActivityIndicatorVisible");
            activityIndicator.SetBinding(IsVisibleProperty, "ActivityIndicatorVisible");
            activityIndicator.SetBinding(IsEnabledProperty, "ActivityIndicatorVisible");
            // Same cell as the download icon; the view model decides through separate bindings
            // which of the two shows.
            activityIndicator.SetValue(Grid.RowProperty, 1);
            activityIndicator.SetValue(Grid.ColumnProperty, 2);
            Children.Add(activityIndicator);

            // Add device specific workaround for underline
            // Companion Android: drawing of grid extra lines does not work, hence the workaround.
            if(Device.RuntimePlatform == Device.Android)
            {
                var seperatorLine = new Grid()
                {
                    HeightRequest = 1,
                    BackgroundColor = (Color) Application.Current.Resources["NetPlanSeperatorColor"],
                    Margin = EvletroThickness.Thickness(0, 8,0, 0)
                };
                // Row 3 is the fourth row InitGrid defines, and a span of 3 stretches the line
                // across all three columns.
                seperatorLine.SetValue(Grid.RowProperty, 3);
                seperatorLine.SetValue(Grid.ColumnSpanProperty, 3);
                Children.Add(seperatorLine);
            }
        }

        protected virtual void InitGrid()
        {
            // Widths: 100 for the thumbnail, the remaining space for the text, 42 for the icon
            // column, which fits a 24-unit icon plus its 12-unit right margin.
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
            ColumnDefinitions.Add(new ColumnDefinition{Width = new GridLength(1, GridUnitType.Star)});
            ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(42, GridUnitType.Absolute) });

            // Row 0 stays empty and acts as a 6-unit top gap.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(6, GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
        }

        /// <summary>
        /// Builds the right-hand download icon, which is visible only when IsDownloadButtonVisible
        /// is true; overrides can return a different view.
        /// </summary>
        protected virtual View GetDownloadImage()
        {
            var downloadIcon = new Image
            {
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 24,
                HeightRequest = 24,
                Margin = EvletroThickness.Thickness(0, 0,12, 0)
            };
            downloadIcon.SetAutomationProperties("NetworkPlansView.Image.Download");
            downloadIcon.SetBinding(Image.SourceProperty, "DownloadIconSource");
            downloadIcon.SetBinding(IsVisibleProperty, "IsDownloadButtonVisible");
            downloadIcon.SetValue(Grid.RowProperty, 1);
            downloadIcon.SetValue(Grid.ColumnProperty, 2);
            return downloadIcon;
        }
    }
}
