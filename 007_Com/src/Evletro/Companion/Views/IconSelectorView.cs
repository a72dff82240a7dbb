/*
 * Builds a three-row icon picker: a wrapping set of tappable icons, an "open gallery" row and a
 * "reset" row, stacked top to bottom. The view changes no state on a tap; it only reports taps
 * through its three events, and IconSelected carries the tapped icon's name. The gallery row also
 * fetches an image stream through a dependency-service helper and, when one arrives, navigates to
 * a cropping page. All rows and handlers are built once in the constructor from the supplied list,
 * so later changes to that list do not appear on screen.
 */
using System;
using Com.Evletro.Common.Page;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Com.Evletro.Common.Extensions;
using Com.Evletro.Common.I18n;
using System.Collections.Generic;
using Xamarin.Forms;
using Com.Evletro.Companion.Template.Page;

namespace Evletro.Companion.Views
{
    public class IconSelectorView : Grid
    {
        /// <summary>
        /// Each name becomes one tappable image, and the same string is handed back unchanged in
        /// IconSelected.
        /// </summary>
        private List<String> _iconNames;

        /// <summary>
        /// IconSelected carries the tapped icon's name, while IconReseted and GalleryOpened carry
        /// EventArgs.Empty; none fire unless the constructor received a non-null list.
        /// </summary>
        public event EventHandler<String> IconSelected;
        public event EventHandler IconReseted;
        public event EventHandler GalleryOpened;

        public IconSelectorView(List<String> iconNames)
        {
            // A null list returns before any rows or children are added, leaving an empty grid
            // whose events can never fire.
            if (iconNames == null)
            {
                return;
            }
            _iconNames = iconNames;
            InitLayout();
            InitContent();
        }

        private void InitLayout()
        {
            // Three auto-sized rows, one per section placed by InitContent, so each row takes only
            // the height its content needs.
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        private void InitContent()
        {
            // All children sit in column 0, with the icons on top, the gallery action in the
            // middle and reset at the bottom.
            Children.Add(GetIconWrapperView(), 0, 0);
            Children.Add(GetOpenGalleryView(), 0, 1);
            Children.Add(GetResetView(), 0, 2);
        }

        private View GetIconWrapperView()
        {
            WrapLayout iconWrapperStackLayout = new WrapLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(10,10,10,10)
            };

            // Icons appear in list order. Duplicate names give duplicate icons that report the
            // same name. An empty list leaves this area empty, but the gallery and reset rows
            // still appear.
            foreach (var entry in _iconNames)
            {
                // The padding enlarges each 30x30 image into a 46x50 tap target: 8+30+8 wide and
                // 10+30+10 tall.
                var iconView = new ContentView
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(8, 10, 8, 10),
                    Content = new Image
                    {
                        HeightRequest = 30,
                        WidthRequest = 30,
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = LayoutOptions.Center,
                        Source = ImageHelper.GetImageSource(entry, false)
                    }
                };
                iconView.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command((s) =>
                    {
                        // entry is the foreach variable, which C# scopes per iteration, so each
                        // closure reports its own icon name rather than the last one in the list.
                        IconSelected?.Invoke(this, entry);
                    })
                });
                iconWrapperStackLayout.Children.Add(iconView);
            }

            return iconWrapperStackLayout;
        }

        private View GetOpenGalleryView()
        {
            var containerGrid = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 10)
            };
            containerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            containerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            containerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var galleryImage = new Image
            {
                Source = ImageHelper.GetImageSource("toolbar_gallery", false),
                HeightRequest = 18,
                WidthRequest = 18,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            galleryImage.SetAutomationProperties("IconsSelectorView.Image.Gallery");

            var galleryLabel = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(4, 0, 0, 0),
                Text = I18n.Get("IconSelectorView_OpenGallery")
            };
            galleryLabel.SetAutomationProperties("IconsSelectorView.Label.OpenGallery");

            containerGrid.Children.Add(galleryImage, 0, 0);
            containerGrid.Children.Add(galleryLabel, 1, 0);

            containerGrid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async (s) =>
                {
                    // A new helper instance is requested on every tap, and the command awaits the
                    // gallery result before doing anything else.
                    var imageStream = await DependencyService.Get<IGalleryHelper>(DependencyFetchTarget.NewInstance).GetImageStreamFromGalleryAsync();

                    // When no stream comes back, neither the event nor the navigation happens.
                    if (imageStream != null)
                    {
                        // Listeners are notified before the cropping page is pushed, and the
                        // stream is handed to that page without this view keeping a reference to
                        // it.
                        GalleryOpened?.Invoke(this, EventArgs.Empty);
                        await NavigationManager.Instance.PushAsync(new ImageCroppingPage(imageStream));
                    }
                })
            });

            return containerGrid;
        }

        private View GetResetView()
        {
            var containerGrid = new Grid()
            {
                BackgroundColor = (Color)Application.Current.Resources["PrimaryColor"],
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10, 10, 10, 10)
            };
            containerGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            containerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            containerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var resetImage = new Image
            {
                Source = ImageHelper.GetImageSource("header_reload", false)
                    ?? ImageHelper.GetImageSource("toolbar_reload", false),
                HeightRequest = 18,
                WidthRequest = 18,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };
            resetImage.SetAutomationProperties("IconsSelectorView.Image.Reset");

            var resetLabel = new Label()
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = (Color)Application.Current.Resources["PrimaryTextColor"],
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Start,
                Margin = EvletroThickness.Thickness(4, 0, 0, 0),
                Text = I18n.Get("IconSelectorView_Reset")
            };
            resetLabel.SetAutomationProperties("IconsSelectorView.Label.Reset");

            containerGrid.Children.Add(resetImage, 0, 0);
            containerGrid.Children.Add(resetLabel, 1, 0);

            containerGrid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command((s) =>
                {
                    // Reset only raises the event; subscribers decide what resetting means.
                    IconReseted?.Invoke(this, EventArgs.Empty);

                })
            });

            return containerGrid;
        }
    }
}
