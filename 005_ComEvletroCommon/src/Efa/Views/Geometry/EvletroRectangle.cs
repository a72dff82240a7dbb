/*
 * Holds a rectangle's edges, corner radius, fill, stroke and an optional EvletroBrush. Each setter
 * raises PropertyChanged with its own property name, even when the value has not changed. Both
 * constructors subscribe the owning EvletroGeometry's handler. The full constructor does so before
 * the brush is assigned, so building a rectangle that way raises exactly one event. Every later
 * edit is raised again on that geometry view under the same name.
 */
namespace Com.Evletro.Common.Efa.Views.Geometry
{
    using System.ComponentModel;
    using Xamarin.Forms;

    public class EvletroRectangle : INotifyPropertyChanged
    {
        double _left;
        double _top;
        double _bottom;
        double _right;
        double _borderRadius;
        Color _fillColor;
        double _stroke;
        Color _strokeColor;
        /// <summary>
        /// Null unless a brush is passed or set later.
        /// </summary>
        EvletroBrush _evletroBrush;

        public double Left
        {
            get => _left;
            set
            {
                _left = value;
                OnPropertyChanged("Left");
            }
        }

        public double Top
        {
            get => _top;
            set
            {
                _top = value;
                OnPropertyChanged("Top");
            }
        }

        public double Bottom
        {
            get => _bottom;
            set
            {
                _bottom = value;
                OnPropertyChanged("Bottom");
            }
        }

        public double Right
        {
            get => _right;
            set
            {
                _right = value;
                OnPropertyChanged("Right");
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

        public EvletroBrush EvletroBrush
        {
            get => _evletroBrush;
            set
            {
                _evletroBrush = value;
                OnPropertyChanged("EvletroBrush");

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only subscribes. Every edge and the radius stay 0, the colours stay at default(Color)
        /// and the brush stays null. Because the handler is attached first, each property set
        /// afterwards raises an event on the geometry.
        /// </summary>
        public EvletroRectangle(EvletroGeometry evletroGeometry)
        {
            PropertyChanged += evletroGeometry.OnPropertyChanged;
        }

        /// <summary>
        /// The edges are given in the order left, top, right, bottom. Stroke is forced to 0 and
        /// StrokeColor is never assigned. If no brush is given, the default null is still assigned,
        /// so the single "EvletroBrush" event fires either way.
        /// </summary>
        public EvletroRectangle(EvletroGeometry evletroGeometry, double left, double top, double right, double bottom, double borderRadius, Color fillColor, EvletroBrush evletroBrush = null)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            BorderRadius = borderRadius;
            FillColor = fillColor;
            Stroke = 0;
            // The brush is assigned after subscribing, so building this rectangle raises one
            // "EvletroBrush" change on the geometry.
            PropertyChanged += evletroGeometry.OnPropertyChanged;
            EvletroBrush = evletroBrush;
        }

        void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
