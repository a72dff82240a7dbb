/*
 * Lays out one tutorial page as a three-row Grid whose children bind by property name to the
 * inherited BindingContext; the names match TutorialViewModel. A background image spans all three
 * rows. The top row holds the feature image, the fixed 50-unit middle row holds the left and right
 * arrow areas, and the bottom row holds the title and body labels. Index and TotalItems are bound
 * to the view model's properties, and a change to either re-runs InitPagingIndicators. Tapping an
 * arrow runs the view model's previous or next command.
 */
using System;
using Xamarin.Forms;
using Com.Evletro.Common.Views;
using Evletro.Companion.Tutorials.ViewModels;

namespace Evletro.Companion.Tutorials.Views
{
    public class TutorialView : Grid
    {
        /// <summary>
        /// These fields are kept so InitPagingIndicators can toggle the arrows' visibility after
        /// Init has built them.
        /// </summary>
        private View _leftIndicatorView;
        private View _rightIndicatorView;

        private Grid _upperGrid;
        private Grid _lowerGrid;

        /// <summary>
        /// TotalItems is bindable so it can follow the view model, and its change callback
        /// refreshes arrow visibility.
        /// </summary>
        public static readonly BindableProperty TotalItemsProperty =
            BindableProperty.Create("TotalItems", typeof(int), typeof(TutorialView),
                null, BindingMode.OneWay, null,
                TotalItemsPropertyChanged, null, null, null);

        private static void TotalItemsPropertyChanged(BindableObject sender, object oldValue, object newValue)
        {
            TutorialView tutorialView = (TutorialView)sender;
            if (newValue != oldValue)
            {
                // Index and TotalItems may arrive in either order when the binding context is set.
                // Both callbacks therefore run the same refresh, which reads the current value of
                // both properties.
                tutorialView.InitPagingIndicators();
            }
        }

        public static readonly BindableProperty IndexProperty =
            BindableProperty.Create("Index", typeof(int), typeof(TutorialView),
                null, BindingMode.OneWay, null,
                IndexPropertyChanged, null, null, null);

        private static void IndexPropertyChanged(BindableObject sender, object oldValue, object newValue)
        {
            TutorialView tutorialView = (TutorialView)sender;
            if (newValue != oldValue)
            {
                tutorialView.InitPagingIndicators();
            }
        }

        public int Index
        {
            get
            {
                return (int)GetValue(IndexProperty);
            }
            set
            {
                SetValue(IndexProperty, value);
            }
        }
        public int TotalItems
        {
            get
            {
                return (int)GetValue(TotalItemsProperty);
            }
            set
            {
                SetValue(TotalItemsProperty, value);
            }
        }

        /// <summary>
        /// The rows are star, 50 and star, so the arrow row keeps a fixed height and the top and
        /// bottom rows split the remaining height equally.
        /// </summary>
        public TutorialView()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            VerticalOptions = LayoutOptions.FillAndExpand;

            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            RowDefinitions.Add(new RowDefinition { Height = 50 });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            Image backgroundImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.Fill
            };
            backgroundImage.SetBinding(Image.SourceProperty, "BackgroundImage");
            // Columns 0 to 1 and rows 0 to 3: the background spans all three rows behind the other
            // content, which is added after it.
            Children.Add(backgroundImage, 0, 1, 0, 3);

            _upperGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // The upper grid has a 50-unit spacer row above the star row that holds the feature
            // image.
            _upperGrid.RowDefinitions.Add(new RowDefinition { Height = 50 });
            _upperGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            _lowerGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            _lowerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            // The lower grid puts the text in its star row and leaves a 100-unit row at the bottom
            // empty.
            _lowerGrid.RowDefinitions.Add(new RowDefinition { Height = 100 });

            // The upper and lower grids go into rows 0 and 2; Init places the indicator grid in
            // row 1.
            Children.Add(_upperGrid, 0, 0);
            Children.Add(_lowerGrid, 0, 2);

            // These bindings resolve against the BindingContext once it is set. The resulting
            // property changes fire the callbacks that position the arrows.
            this.SetBinding(TotalItemsProperty, "TotalItems");
            this.SetBinding(IndexProperty, "Index");

            // Init must run after _upperGrid and _lowerGrid exist, because it adds children to
            // both.
            Init();
        }

        private void Init()
        {
            // Upper grid
            Image featureImage = new Image
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Aspect = Aspect.AspectFit
            };
            featureImage.SetBinding(Image.SourceProperty, "FeatureImage");
            _upperGrid.Children.Add(featureImage, 0, 1);

            Grid indicatorGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Two equal columns: the left arrow aligns to the start of the first column and the
            // right arrow to the end of the second.
            indicatorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            indicatorGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            Image leftImage = new Image
            {
                HeightRequest = 32,
                WidthRequest = 32
            };
            leftImage.SetBinding(Image.SourceProperty, "ArrowLeftImageSource");
            // Both arrows start hidden and stay hidden until a change of Index or TotalItems runs
            // InitPagingIndicators.
            _leftIndicatorView = new ContentView
            {
                Padding = new Thickness(12),
                HorizontalOptions = LayoutOptions.Start,
                Content = leftImage,
                IsVisible = false
            };
            // The tap recognizer sits on the padded ContentView rather than the image, so the
            // 12-unit padding enlarges the tap area around the 32x32 arrow.
            TapGestureRecognizer tgr = new TapGestureRecognizer();
            tgr.SetBinding(TapGestureRecognizer.CommandProperty, "PreviousTutorialClickCommand");
            _leftIndicatorView.GestureRecognizers.Add(tgr);

            Image rightImage = new Image
            {
                HeightRequest = 32,
                WidthRequest = 32
            };
            rightImage.SetBinding(Image.SourceProperty, "ArrowRightImageSource");
            _rightIndicatorView = new ContentView
            {
                Padding = new Thickness(12),
                HorizontalOptions = LayoutOptions.End,
                Content = rightImage,
                IsVisible = false
            };
            tgr = new TapGestureRecognizer();
            tgr.SetBinding(TapGestureRecognizer.CommandProperty, "NextTutorialClickCommand");
            _rightIndicatorView.GestureRecognizers.Add(tgr);

            indicatorGrid.Children.Add(_leftIndicatorView, 0, 0);
            indicatorGrid.Children.Add(_rightIndicatorView, 1, 0);
            Children.Add(indicatorGrid, 0, 1);

            Grid mainGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // The two auto-height rows stack the title above the body, each taking only the height
            // its wrapped text needs.
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            mainGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            Label titleLabel = new Label
            {
                Margin = EvletroThickness.Thickness(0, 0, 0, 0),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = Application.Current.Resources["LabelTitleStyle"] as Style,
            };
            titleLabel.SetBinding(Label.TextColorProperty, "TextColor");
            titleLabel.SetBinding(Label.TextProperty, "TitleText");

            // The body is indented 50 units on each side and placed 20 units below the title.
            Label bodyLabel = new Label
            {
                Margin = EvletroThickness.Thickness(50, 20, 50, 0),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
            };
            bodyLabel.SetBinding(Label.TextColorProperty, "TextColor");
            bodyLabel.SetBinding(Label.TextProperty, "BodyText");

            mainGrid.Children.Add(titleLabel, 0, 0);
            mainGrid.Children.Add(bodyLabel, 0, 1);

            _lowerGrid.Children.Add(mainGrid, 0, 0);
        }

        private void InitPagingIndicators()
        {
            // Example with TotalItems 3: Index 0 shows only the right arrow, Index 1 shows both,
            // and Index 2 shows only the left. With TotalItems 0 or 1 and Index 0, neither arrow
            // shows.
            _leftIndicatorView.IsVisible = (Index > 0);
            _rightIndicatorView.IsVisible = (Index < TotalItems - 1);
        }
    }
}
