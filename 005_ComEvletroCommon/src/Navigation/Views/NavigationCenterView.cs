/*
 * Shows a small rounded button with a position icon and a label that switches auto-centering on or
 * off. The IsAutoCenterEnabled setter is the single place where state changes: it dims the
 * content, changes the label text and raises CenterModusActivated when centering is turned on.
 * Tapping the button can only turn centering back on. Turning it off is left to the code that owns
 * the view.
 */
using Com.Evletro.Common.Efa.Views.Geometry;
using Com.Evletro.Common.I18n;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Views;
using System;
using Xamarin.Forms;

namespace Com.Evletro.Common.Navigation.Views
{
    public class NavigationCenterView : Grid
    {
        public event EventHandler CenterModusActivated;

        private Grid _view;
        private Label _label;
        /// <summary>
        /// Outline and fill colours for the rounded rectangle drawn behind the label.
        /// </summary>
        private Color _strokeColor = Color.Black;
        private Color _fillColor = Color.FromHex("#ddffffff");

        private bool _isCentered;

        public bool IsAutoCenterEnabled
        {
            get => _isCentered;
            // Every assignment of true raises CenterModusActivated, even when centering was
            // already on. The tap handler avoids this by checking the current state first.
            set
            {
                _isCentered = value;
                if (value)
                {
                    // Content is dimmed to 0.4 while centering is on and shown at full opacity
                    // when it is off.
                    _view.Opacity = 0.4;
                    _label.Text = I18n.I18n.Get("Navigation_Centered", null);
                    CenterModusActivated?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    _view.Opacity = 1;
                    _label.Text = I18n.I18n.Get("Navigation_Center", null);
                }
            }
        }

        public NavigationCenterView()
        {
            InitLayout();
            InitContent();
        }

        private void InitLayout()
        {
            HorizontalOptions = LayoutOptions.Start;
            VerticalOptions = LayoutOptions.End;
            Margin = EvletroThickness.Thickness(6, 4, 6, 6);
        }

        private void InitContent()
        {
            // InitView must run before GetEvletroGeometry, because the geometry subscribes to
            // _label.SizeChanged and _label is created in InitView. The geometry is added first,
            // so it draws behind _view.
            InitView();
            Children.Add(GetEvletroGeometry());
            Children.Add(_view);
            AddTapGestureRecognizer();
            // Turns centering on during construction. No handler can be attached yet, so this
            // first CenterModusActivated reaches no one.
            IsAutoCenterEnabled = true;
        }

        private void AddTapGestureRecognizer()
        {
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += delegate
            {
                if (!IsAutoCenterEnabled)
                {
                    IsAutoCenterEnabled = true;
                }
            };
            GestureRecognizers.Add(tapGestureRecognizer);
        }

        /// <summary>
        /// Starts at zero width. Each label size change clears the drawing and adds one rounded
        /// rectangle, so old outlines never pile up.
        /// </summary>
        private View GetEvletroGeometry()
        {
            var evletroGeometry = new EvletroGeometry{ WidthRequest = 0 };
            _label.SizeChanged += delegate
            {
                evletroGeometry.Clear();
                evletroGeometry.WidthRequest = _label.Width;
                evletroGeometry.HeightRequest = _label.Height;
                var rectangle = new EvletroRectangle(evletroGeometry, 0, 0, this.Width, this.Height, 6, _fillColor)
                    {StrokeColor = _strokeColor, Stroke = 1};
                evletroGeometry.AddGeometry(rectangle);
            };
            return evletroGeometry;
        }

        private void InitView()
        {
            _view = new Grid { Margin = EvletroThickness.Thickness(6, 6) };
            _view.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            _view.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _view.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var navigationIcon = new Image
            {
                WidthRequest = 18,
                HeightRequest = 18,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Source = ImageHelper.GetImageSource("current_position", true)
            };

            _label = new Label
            {
                Style = Application.Current.Resources["LabelMediumStyle"] as Style,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = EvletroThickness.Thickness(6, 0, 4, 0)
            };

            _view.Children.Add(navigationIcon, 0, 0);
            _view.Children.Add(_label, 1, 0);
        }
    }
}
