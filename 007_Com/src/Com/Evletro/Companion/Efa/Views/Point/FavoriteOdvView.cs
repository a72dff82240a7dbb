/*
 * Builds the row that shows one favourite stop or place. It is a Grid whose first column holds an
 * info grid (icon, name, place name and, when enabled in AppConfig, a line and platform filter
 * summary) and whose second column holds a tappable star. Every shown value comes from a binding
 * by member name, so nothing appears until a BindingContext with those members is set. Tapping the
 * row runs ViewClickCommand, and the star has its own recognizer for FavouriteClickCommand.
 * CreateInstance and the virtual InitLayout let another type stand in for this layout.
 */
using System;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;
using FavoriteOdvViewModel = Com.Evletro.Companion.ViewModels.Point.FavouriteOdvViewModel;
using FavouriteOdvListViewModel = Com.Evletro.Companion.ViewModels.Point.FavouriteOdvViewModel;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public class FavoriteOdvView : Grid
    {
        /// <summary>
        /// The type that CreateInstance builds. Because it is a public static field, assigning a
        /// subtype here swaps the view wherever CreateInstance is used. The assigned type needs a
        /// public parameterless constructor and must derive from FavoriteOdvView, or construction
        /// or the cast fails.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(FavoriteOdvView);
        /// <summary>
        /// Unlike the other child views, the icon is kept in a field, so it stays reachable after
        /// InitLayout has built it.
        /// </summary>
        public Image _icon;

        public static FavoriteOdvView CreateInstance()
        {
            // Activator constructs whatever type TEMPLATE_TYPE holds, not necessarily this class.
            // The null-forgiving operator only silences the compiler; a wrong type still fails at
            // the cast.
            return (FavoriteOdvView)Activator.CreateInstance(TEMPLATE_TYPE)!;
        }

        public FavoriteOdvView()
        {
            // InitLayout is virtual and runs inside this constructor, so an override in a subclass
            // executes before that subclass's own constructor body and cannot rely on fields set
            // there.
            InitLayout();
            this.SetAutomationProperties("FavouriteOdvView");
            var tapGestureRecognizer = new TapGestureRecognizer();
            // The binding is by member name only, so the command is looked up on whatever
            // BindingContext the row later gets.
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FavoriteOdvViewModel.ViewClickCommand));
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        protected virtual void InitLayout()
        {
            HorizontalOptions = LayoutOptions.FillAndExpand;
            BackgroundColor = Color.Transparent;
            Padding = new Thickness(12);
            // The resource indexer throws if the key is absent, and the 'as Style' cast yields
            // null if the entry is not a Style.
            Style = Application.Current.Resources["Xamarin.Forms.Grid"] as Style;
            // There is one Star row and two columns: column 0 takes the remaining width for the
            // info grid, and column 1 sizes to the star button.
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            // Three equal rows hold the name, the place name and the filter summary. An Auto
            // column holds the icon and a Star column holds the texts.
            Grid infoGrid = new Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto },
                    new ColumnDefinition {Width = GridLength.Star },
                }
            };
            // Marks the info grid as an accessibility element whose spoken name is bound to
            // AccessibilityName on the binding context.
            infoGrid.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            infoGrid.SetAccessibilityNameBinding(nameof(FavouriteOdvListViewModel.AccessibilityName));

            _icon = new Image
            {
                HeightRequest = 24,
                Aspect = Aspect.AspectFit,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(0, 0, 10, 0)
            };
            _icon.SetBinding(Image.SourceProperty, nameof(FavoriteOdvViewModel.IconSource));
            _icon.SetAutomationProperties("FavouriteOdvView.Image.PointImage");
            // The arguments are left 0, right 1, top 0, bottom 2, so the icon fills column 0
            // across the name and place-name rows and leaves the filter row's first cell empty.
            infoGrid.Children.Add(_icon, 0, 1, 0, 2);

            var oName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Style = Application.Current.Resources["LabelLargeStyle"] as Style,
                Margin = EvletroThickness.Thickness(0, 0, 4, 2),
                LineBreakMode = LineBreakMode.WordWrap,
            };
            oName.SetBinding(Label.TextProperty, nameof(FavoriteOdvViewModel.NameText));
            oName.SetAutomationProperties("FavouriteOdvView.Label.PointName");
            infoGrid.Children.Add(oName, 1, 0);

            var oPlaceName = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = EvletroThickness.Thickness(0, 2, 4, 0),
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.WordWrap,
            };
            oPlaceName.SetBinding(Label.TextProperty, nameof(FavoriteOdvViewModel.PlaceNameText));
            // The place-name label is hidden whenever OdvPlaceNameVisible is false.
            oPlaceName.SetBinding(IsVisibleProperty, nameof(FavoriteOdvViewModel.OdvPlaceNameVisible));
            oPlaceName.SetAutomationProperties("FavouriteOdvView.Label.PlaceName");
            infoGrid.Children.Add(oPlaceName, 1, 1);

            var starImage = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            var stackLayout = new StackLayout
            {
                Children = { starImage },
            };
            stackLayout.SetValue(AutomationProperties.IsInAccessibleTreeProperty, true);
            starImage.SetBinding(Image.SourceProperty, nameof(FavoriteOdvViewModel.FavouriteIconSource));
            // The accessible name is set on the StackLayout wrapping the star rather than on the
            // image itself, and it comes from FavouriteIconAccessibilityName.
            stackLayout.SetBinding(AutomationProperties.NameProperty, nameof(FavoriteOdvViewModel.FavouriteIconAccessibilityName));
            starImage.SetAutomationProperties("FavouriteOdvView.Image.Favourite");
            var starContentView = new ContentView
            {
                Padding = 12,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Content = stackLayout
            };
            starContentView.SetValue(RowSpanProperty, 2);
            starContentView.SetValue(ColumnProperty, 2);
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, nameof(FavoriteOdvViewModel.FavouriteClickCommand));
            // This recognizer sits on the star's padded container, so the star's tap target is
            // larger than the 24-unit image and is bound to FavouriteClickCommand instead of the
            // row-wide ViewClickCommand.
            starContentView.GestureRecognizers.Add(tapGestureRecognizer);

            // The filter summary is built only when at least one filter flag is on; otherwise row
            // 2 of the info grid stays empty. The flags are read here once per row, during
            // construction.
            if (AppConfig.Instance.Departures_EnableLineFilter || AppConfig.Instance.Departures_EnablePlatformFilter)
            {
                View lineAndPlatformFilterLayout = GetLineAndPlatformFilterView();
                // This binding and the IsPinned binding inside GetLineAndPlatformFilterView both
                // control visibility, so the summary shows only when both values are true.
                lineAndPlatformFilterLayout.SetBinding(IsVisibleProperty, nameof(FavoriteOdvViewModel.IsLineAndPlatformFilterLayoutVisible));
                infoGrid.Children.Add(lineAndPlatformFilterLayout, 1, 2);
            }

            // The Add overload sets the child's column and row: the info grid goes to column 0 and
            // the star container to column 1.
            Children.Add(infoGrid, 0, 0);
            Children.Add(starContentView, 1, 0);
        }

        /// <summary>
        /// Stacks one filter line per enabled flag, with lines before platforms, so with just one
        /// flag set the stack holds a single line.
        /// </summary>
        private View GetLineAndPlatformFilterView()
        {
            var stackLayout = new StackLayout
            {
                Margin = EvletroThickness.Thickness(0, 4, 0, 0)
            };
            stackLayout.SetBinding(IsVisibleProperty, nameof(FavoriteOdvViewModel.IsPinned));
            if (AppConfig.Instance.Departures_EnableLineFilter)
            {
                // Tail truncation keeps a long filter list on one line ending in an ellipsis
                // instead of making the row taller.
                var oLineFilterText = new Label
                {
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = EvletroThickness.Thickness(5, 0, 5, 0),
                };
                oLineFilterText.SetAutomationProperties("FavouriteOdvView.FilterView.Label.LineFilterText");
                oLineFilterText.SetBinding(Label.TextProperty, nameof(FavoriteOdvViewModel.LineFilterText));
                // The localized caption and the bound value label are laid out side by side by
                // GetFilterView.
                stackLayout.Children.Add(GetFilterView(I18n.Get("Lines"), oLineFilterText));
            }

            if (AppConfig.Instance.Departures_EnablePlatformFilter)
            {
                var oPlatformFilterText = new Label
                {
                    Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                    LineBreakMode = LineBreakMode.TailTruncation,
                    Margin = EvletroThickness.Thickness(5, 0, 5, 0),
                };
                oPlatformFilterText.SetAutomationProperties("FavouriteOdvView.FilterView.Label.PlatformFilterText");
                oPlatformFilterText.SetBinding(Label.TextProperty, nameof(FavoriteOdvViewModel.PlatformFilterText));
                stackLayout.Children.Add(GetFilterView(I18n.Get("Platforms"), oPlatformFilterText));
            }

            return stackLayout;
        }

        /// <summary>
        /// Lays out one filter line as icon, caption and value in a single Auto row. The caption
        /// column is Auto with NoWrap so the caption is never cut, while the value label takes the
        /// remaining Star width, which is where its truncation applies.
        /// </summary>
        private View GetFilterView(string filterDescription, Label filterContent)
        {
            var grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                }
            };

            var filterIcon = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                Source = ImageHelper.GetImageSource("odv_filter", true),
                VerticalOptions = LayoutOptions.Center
            };
            filterIcon.SetAutomationProperties("FavouriteOdvView.FilterView.Image");

            // The caption is the given description with a colon appended, so a description of
            // "Lines" becomes "Lines:".
            var oDescription = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                LineBreakMode = LineBreakMode.NoWrap,
                Margin = EvletroThickness.Thickness(5, 0, 5, 0),
                Text = $"{filterDescription}:",
            };
            oDescription.SetAutomationProperties("FavouriteOdvView.FilterView.Label.Description");
            grid.Children.Add(filterIcon, 0, 0);
            grid.Children.Add(oDescription, 1, 0);
            grid.Children.Add(filterContent, 2, 0);

            return grid;
        }
    }
}
