/*
 * Holds a circle's centre, radius, fill and optional stroke. Each setter raises PropertyChanged
 * with its own property name, even when the value has not changed. Both constructors subscribe the
 * owning EvletroGeometry's handler after all the assignments, so building a circle raises no
 * events. Every later edit is raised again on that geometry view under the same name.
 */
namespace Com.Evletro.Common.Efa.Views.Geometry
{
    using System.ComponentModel;
    using Xamarin.Forms;

    public class EvletroCircle : INotifyPropertyChanged
    {
        double _x;
        double _y;
        double _radius;
        double _stroke;
        Color _fillColor;
        Color _strokeColor;

        public double X
        {
            get => _x;
            set
            {
                _x = value;
                OnPropertyChanged("X");
            }
        }

        public double Y
        {
            get => _y;
            set
            {
                _y = value;
                OnPropertyChanged("Y");
            }
        }

        public double Radius
        {
            get => _radius;
            set
            {
                _radius = value;
                OnPropertyChanged("Radius");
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

        public Color FillColor
        {
            get => _fillColor;
            set
            {
                _fillColor = value;
                OnPropertyChanged("FillColor");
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Sets both stroke and fill. The subscription comes after all six assignments, so none of
        /// them reach the geometry.
        /// </summary>
        public EvletroCircle(EvletroGeometry evletroGeometry, double x, double y, double radius, Color fillcolor, double stroke, Color strokecolor)
        {
            X = x;
            Y = y;
            Radius = radius;
            FillColor = fillcolor;
            Stroke = stroke;
            StrokeColor = strokecolor;
            PropertyChanged += evletroGeometry.OnPropertyChanged;
        }

        /// <summary>
        /// Gives a fill-only circle. Stroke is set to 0 and StrokeColor stays at default(Color),
        /// because this constructor never assigns it.
        /// </summary>
        public EvletroCircle(EvletroGeometry evletroGeometry, double x, double y, double radius, Color fillcolor)
        {
            X = x;
            Y = y;
            Radius = radius;
            FillColor = fillcolor;
            Stroke = 0;
            PropertyChanged += evletroGeometry.OnPropertyChanged;
        }

        private void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null during construction, so the check skips raising there.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
