/*
 * Holds the values for a speech-bubble shape: the bounds of a rounded rectangle, a corner radius,
 * a fill, a stroke and an x position for its triangle. Each setter stores its value and raises
 * PropertyChanged with the property's name, even when the value has not changed. The constructor
 * assigns every value first and subscribes the owning EvletroGeometry's handler last, so building
 * a bubble raises no events. Every later edit reaches EvletroGeometry.OnPropertyChanged, which
 * raises it again on that view under the same name.
 */
namespace Com.Evletro.Common.Efa.Views.Geometry
{
    using System.ComponentModel;
    using Xamarin.Forms;

    /// <summary>
    /// A bubble-shaped drawable whose every property change is forwarded to the owning
    /// EvletroGeometry, so the canvas view can redraw on any edit.
    /// </summary>
    public class EvletroBubble : INotifyPropertyChanged
    {
        double _rectLeft;
        double _rectTop;
        double _rectBottom;
        double _rectRight;
        double _borderRadius;
        Color _fillColor;
        double _stroke;
        Color _strokeColor;
        /// <summary>
        /// This field backs BubbleTriangleXRight, even though its name differs from the property's.
        /// </summary>
        double _bubbleTriangleXStart;

        public event PropertyChangedEventHandler PropertyChanged;

        public double RectLeft
        {
            get => _rectLeft;
            set
            {
                _rectLeft = value;
                OnPropertyChanged("RectLeft");
            }
        }

        public double RectTop
        {
            get => _rectTop;
            set
            {
                _rectTop = value;
                OnPropertyChanged("RectTop");
            }
        }

        public double RectBottom
        {
            get => _rectBottom;
            set
            {
                _rectBottom = value;
                OnPropertyChanged("RectBottom");
            }
        }

        public double RectRight
        {
            get => _rectRight;
            set
            {
                _rectRight = value;
                OnPropertyChanged("RectRight");
            }
        }

        public double BorderRadius
        {
            get => _borderRadius;
            set
            {
                _borderRadius = value;
                OnPropertyChanged("BorderRadius");
            }
        }

        public Color FillColor
        {
            get => _fillColor;
            set
            {
                _fillColor = value;
                OnPropertyChanged("FillColor");
            }
        }

        public double Stroke
        {
            get => _stroke;
            set
            {
                _stroke = value;
                OnPropertyChanged("Stroke");
            }
        }

        public Color StrokeColor
        {
            get => _strokeColor;
            set
            {
                _strokeColor = value;
                OnPropertyChanged("StrokeColor");
            }
        }

        /// <summary>
        /// The name raised in the event is "BubbleTriangleXRight", the property's name, not the
        /// field's.
        /// </summary>
        public double BubbleTriangleXRight
        {
            get => _bubbleTriangleXStart;
            set
            {
                _bubbleTriangleXStart = value;
                OnPropertyChanged("BubbleTriangleXRight");
            }
        }

        /// <summary>
        /// Takes the bounds in the order left, top, right, bottom. The fields are declared in a
        /// different order, so check the arguments by name. Subscribing does not add the bubble to
        /// the geometry's GeometryList; the caller must call AddGeometry for that.
        /// </summary>
        public EvletroBubble(EvletroGeometry evletroGeometry, 
                            double rectLeft, double rectTop, double rectRight, double rectBottom, 
                            double borderRadius, double stroke, double bubbleTriangleXRight, 
                            Color fillColor, Color strokeColor)
        {
            RectLeft = rectLeft;
            RectTop = rectTop;
            RectRight = rectRight;
            RectBottom = rectBottom;
            BorderRadius = borderRadius;
            Stroke = stroke;
            BubbleTriangleXRight = bubbleTriangleXRight;
            FillColor = fillColor;
            StrokeColor = strokeColor;
            // The bubble now holds a reference to the geometry's handler. Until this line runs,
            // PropertyChanged is null and every setter raises nothing.
            PropertyChanged += evletroGeometry.OnPropertyChanged;
        }

        void OnPropertyChanged(string propertyName)
        {
            // The null check covers the setter calls made in the constructor, which run before
            // anything has subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
