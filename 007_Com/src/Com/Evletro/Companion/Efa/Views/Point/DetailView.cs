/*
 * Base for detail panels that place a subclass-provided view beside a close button and keep an
 * optional map layer highlighted while the panel sits in a visual tree. Subclasses supply
 * InitLayout, InitContent and GetDetailView, and GetWrapperView arranges them in a two-column
 * grid. A tap on the close button runs the command passed in, and the button is hidden when there
 * is none. Highlighting follows Parent changes, and the finalizer clears it.
 */
using System;
using Com.Evletro.Common.Maps.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Extensions;
using Xamarin.Forms;

namespace Com.Evletro.Companion.Efa.Views.Point
{
    public abstract class DetailView : ContentView
    {

        /// <summary>
        /// Protected so subclasses can build and fill it.
        /// </summary>
        protected Grid _contentLayout;

        private Command _closeCommand;
        private IEvletroSkiaMapLayer _layer;

        protected abstract void InitLayout();

        protected abstract void InitContent();

        protected abstract View GetDetailView();

        public DetailView(Command closeCommand, IEvletroSkiaMapLayer layer = null)
        {
            _closeCommand = closeCommand;
            _layer = layer;
        }

        /// <summary>
        /// Column 0 is Star and takes the remaining width; column 1 is Auto and fits the close
        /// button; both share one Auto-height row.
        /// </summary>
        protected virtual View GetWrapperView()
        {
            Grid grid = new Grid { VerticalOptions = LayoutOptions.Fill };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            grid.Children.Add(GetDetailView(), 0, 0);
            grid.Children.Add(GetCloseView(), 1, 0);
            return grid;
        }


        private View GetCloseView()
        {
            // Without a command the close view is still added to the grid, but hidden.
            ContentView contentView = new ContentView
            {
                IsVisible = _closeCommand != null,
                Padding = new Thickness(10, 5, 10, 5)
            };
            contentView.GestureRecognizers.Add(GetCloseTapGestureRecognizer());

            Image closeImage = new Image { Source = ImageHelper.GetImageSource("bottom_view_close", false), HeightRequest = 20, WidthRequest = 20, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center };
            closeImage.SetAutomationProperties("OdvDetailView.Image.Close");
            contentView.Content = closeImage;
            return contentView;
        }

        private TapGestureRecognizer GetCloseTapGestureRecognizer()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Guards the tap, since the command is optional.
                if (_closeCommand != null)
                {
                    _closeCommand.Execute(null);
                }
            };
            return tapGestureRecognizer;
        }

        protected override void OnParentSet()
        {           
            base.OnParentSet();
            if (_layer != null)
            {

                // The layer is highlighted when the panel is attached and cleared when it is
                // removed.
                UpdateLayerHightlighting(Parent != null);
                if (Parent == null)
                {
                    return;
                }

                // When the parent itself is re-parented, a null grandparent means the panel has
                // left the tree, so the highlight is dropped.
                Parent.PropertyChanged += (object sender, System.ComponentModel.PropertyChangedEventArgs e) =>
                {
                    if (e.PropertyName.Equals("Parent"))
                    {
                        UpdateLayerHightlighting(Parent?.Parent != null);
                    }
                };
            }
        }
        protected void UpdateLayerHightlighting(bool value)
        {
            if (_layer != null)
            {
                _layer.Highlighted = value;

                // Asks the layer to refresh after the flag changes.
                _layer.SetNeedsUpdate();
            }
        }

        ~DetailView()
        {
            // The finalizer only clears the flag and does not ask the layer to refresh.
            if (_layer != null)
            {
                _layer.Highlighted = false;
            }
        }
    }
}
