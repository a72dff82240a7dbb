/*
 * Builds a button as a Grid whose children share one cell: a border box, a fill box over it, and
 * then a label or a caller's view on top. Both public constructors chain to a private one that
 * sets padding, colours, corner radius and a tap recognizer before the content is added, so the
 * content is drawn last. UpdateShape stretches both boxes over the padding with negative margins
 * and insets the fill by the stroke. It runs again whenever radius, stroke or margin changes.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Com.Evletro.Common.Efa.Views
{
    /// <summary>
    /// Button drawn from a filled shape with an optional border and a text or any view on top.
    /// A tap raises Clicked and runs ClickCommand while the button is enabled.
    /// </summary>
    public class EvletroButton : Grid
    {
        public enum ButtonShape
        {
            Rectangle,
            /// <summary>
            /// Alias with the same value as Rectangle, so either name gives square corners.
            /// </summary>
            RECTANGLE = Rectangle,
            RoundedRectangle,
            Slight,
            Round,
            BubbleRectMiddle,
            FlatDimmed
        }

        public static readonly BindableProperty ClickCommandProperty = BindableProperty.Create(nameof(ClickCommand), typeof(ICommand), typeof(EvletroButton), null);

        private readonly BoxView _border = new BoxView();
        private readonly BoxView _fill = new BoxView();
        private readonly Label _label;
        private string _text;
        /// <summary>
        /// Text is shown upper-cased unless this is turned off.
        /// </summary>
        private bool _isTextToUpper = true;
        private int _borderRadius;
        private int _stroke;

        public event EventHandler<EventArgs> Clicked;

        public ICommand ClickCommand
        {
            get { return (ICommand)GetValue(ClickCommandProperty); }
            set { SetValue(ClickCommandProperty, value); }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                _text = value;
                // The label is null for buttons built around a view, so the text is then only
                // stored.
                if (_label != null)
                {
                    _label.Text = _isTextToUpper ? value?.ToUpper() : value;
                }
            }
        }

        public bool IsTextToUpper
        {
            get { return _isTextToUpper; }
            set
            {
                _isTextToUpper = value;
                // Reapplies the stored text so the label follows the new case setting at once.
                Text = _text;
            }
        }

        public Color TextColor
        {
            get { return _label != null ? _label.TextColor : Color.Default; }
            set
            {
                if (_label != null) _label.TextColor = value;
            }
        }

        public Color FillColor
        {
            get { return _fill.Color; }
            set { _fill.Color = value; }
        }

        public Color BorderColor
        {
            get { return _border.Color; }
            set { _border.Color = value; }
        }

        public int BorderRadius
        {
            get { return _borderRadius; }
            set
            {
                _borderRadius = value;
                UpdateShape();
            }
        }

        /// <summary>
        /// Width of the border in device units.
        /// </summary>
        public int Stroke
        {
            get { return _stroke; }
            set
            {
                _stroke = value;
                UpdateShape();
            }
        }

        /// <summary>
        /// Space between the shape and the text or content.
        /// </summary>
        public int EvletroButtonMargin
        {
            // Reads only the left side; the setter below makes all four sides equal.
            get { return (int)Padding.Left; }
            set
            {
                // The int becomes a uniform Thickness, and the shape is recomputed to cover the
                // new padding.
                Padding = value;
                UpdateShape();
            }
        }

        public EvletroButton(string text, ButtonShape shape = ButtonShape.RoundedRectangle, Color? fillColor = null, Color? textColor = null, int borderRadius = -1)
            : this(shape, fillColor, borderRadius)
        {
            // Text colour falls back to the app's PrimaryTextColor resource, then to white.
            _label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                TextColor = textColor ?? (Application.Current?.Resources.TryGetValue("PrimaryTextColor", out object color) == true ? (Color)color : Color.White)
            };
            // Added after the border and fill, so it is drawn above them.
            Children.Add(_label);
            // Set once the label exists, so the setter can apply the case rule.
            Text = text;
        }

        public EvletroButton(View content, ButtonShape shape = ButtonShape.RoundedRectangle)
            : this(shape, null, -1)
        {
            Children.Add(content);
        }

        private EvletroButton(ButtonShape shape, Color? fillColor, int borderRadius)
        {
            // Set before BorderRadius below, because the UpdateShape it triggers reads Padding.
            Padding = 10;
            _border.Color = Color.Transparent;
            // Fill falls back to light gray for FlatDimmed; otherwise it uses the PrimaryColor
            // resource, then gray.
            _fill.Color = fillColor ?? (shape == ButtonShape.FlatDimmed ? Color.LightGray
                : Application.Current?.Resources.TryGetValue("PrimaryColor", out object color) == true ? (Color)color : Color.Gray);
            // The border goes in first so the fill, inset by the stroke, covers all of it but an
            // outer ring.
            Children.Add(_border);
            Children.Add(_fill);
            // A negative radius selects the shape's default; this setter also runs the first
            // UpdateShape.
            BorderRadius = borderRadius >= 0 ? borderRadius : DefaultRadius(shape);

            TapGestureRecognizer tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => OnClicked();
            GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// The shape covers the padding too; the fill sits inside the border by Stroke.
        /// </summary>
        private void UpdateShape()
        {
            // Negative margins as large as the padding let both boxes reach the grid's outer
            // edges.
            Thickness outer = new Thickness(-Padding.Left, -Padding.Top, -Padding.Right, -Padding.Bottom);
            _border.Margin = outer;
            _border.CornerRadius = _borderRadius;
            // E.g. padding 10 and stroke 2: the border sits at -10 on each side and the fill at
            // -8, leaving a 2-unit ring.
            _fill.Margin = new Thickness(outer.Left + _stroke, outer.Top + _stroke, outer.Right + _stroke, outer.Bottom + _stroke);
            // With radius 6 and stroke 2 the fill gets 4, so its corners follow the border's inner
            // edge; a stroke above the radius clamps to 0.
            _fill.CornerRadius = Math.Max(0, _borderRadius - _stroke);
        }

        private static int DefaultRadius(ButtonShape shape)
        {
            switch (shape)
            {
                case ButtonShape.RoundedRectangle:
                    return 6;
                case ButtonShape.Slight:
                    return 3;
                case ButtonShape.Round:
                case ButtonShape.BubbleRectMiddle:
                    return 25;
                default:
                    // Rectangle and FlatDimmed get square corners.
                    return 0;
            }
        }

        private void OnClicked()
        {
            // A disabled button ignores taps, raising no event and running no command.
            if (!IsEnabled)
            {
                return;
            }
            Clicked?.Invoke(this, EventArgs.Empty);
            // The event fires first; the command then runs only if it can execute with a null
            // parameter.
            if (ClickCommand != null && ClickCommand.CanExecute(null))
            {
                ClickCommand.Execute(null);
            }
        }
    }
}
