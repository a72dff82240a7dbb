/*
 * Draws one tappable selection row made of three columns: a bound icon, a word-wrapping bound text
 * label and a fixed right-arrow image. The icon source, the text and the tap command come from
 * bindings to "SelectionImageSource", "Text" and "ViewClickCommand", so they take effect only once
 * a binding context exposing those members is set. Init runs InitLayout, which defines the columns
 * and the single row, before InitContent places the children into them.
 */
using System;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using Xamarin.Forms;

namespace Evletro.Companion.Efa.Views.Tickets
{
    public class SeasonTicketSelectionView : Grid
    {
        /// <summary>
        /// CreateInstance calls Activator with no arguments, so a type assigned here must derive
        /// from this class and have a public parameterless constructor.
        /// </summary>
        public static Type TEMPLATE_TYPE = typeof(SeasonTicketSelectionView);

        public static SeasonTicketSelectionView CreateInstance()
        {
            return (SeasonTicketSelectionView)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        public SeasonTicketSelectionView()
        {
            Init();
        }

        protected virtual void Init()
        {
            InitLayout();
            InitContent();
        }

        protected virtual void InitLayout()
        {
            RowSpacing = 0;
            ColumnSpacing = 0;
            Margin = EvletroThickness.Thickness(16, 0);
            // The icon and arrow columns size to their content, and the middle text column takes
            // the remaining width, so long text wraps instead of pushing the arrow off screen.
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        protected virtual void InitContent()
        {
            Image image = new Image() { HeightRequest = 30, WidthRequest = 30, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin = EvletroThickness.Thickness(4, 12) };
            image.SetBinding(Image.SourceProperty, "SelectionImageSource");
            Children.Add(image, 0, 0);

            var label = new Label()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                VerticalOptions = LayoutOptions.Center,
                Margin = EvletroThickness.Thickness(5, 4),
            };

            label.SetBinding(Label.TextProperty, "Text");
            Children.Add(label, 1, 0);

            Image clickableImage = new Image()
            {
                HeightRequest = 17,
                Margin = EvletroThickness.Thickness(0, 0, 0, 0),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageHelper.GetImageSource("arrow_right", true)
            };

            Children.Add(clickableImage, 2, 0);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.SetBinding(TapGestureRecognizer.CommandProperty, "ViewClickCommand");
            // The recognizer is attached to the whole grid, so a tap on the icon, the text or the
            // arrow runs the same bound command.
            GestureRecognizers.Add(tapGestureRecognizer);
        }
    }
}
