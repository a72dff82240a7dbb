/*
 * Holds a line's two end points, width, colour and optional dash pattern. Each setter raises
 * PropertyChanged with its own property name, even when the value has not changed. The constructor
 * assigns every value first and subscribes the owning EvletroGeometry's handler last, so building
 * a line raises no events, and every later edit is raised again on that geometry view.
 */
namespace Com.Evletro.Common.Efa.Views.Geometry
{
    using System.ComponentModel;
    using Xamarin.Forms;

    /// <summary>
    /// A line drawable. A null EvletroDashedLineProperties is accepted and stored as given.
    /// </summary>
    public class EvletroLine : INotifyPropertyChanged
    {
        double _startX;
        double _startY;
        double _stopX;
        double _stopY;
        double _width;
        Color _color;
        EvletroDashedLineProperties _evletroDashedLineProperties;

        public double StartX
        {
            get => _startX;
            set
            {
                _startX = value;
                OnPropertyChanged("StartX");
            }
        }

        public double StartY
        {
            get => _startY;
            set
            {
                _startY = value;
                OnPropertyChanged("StartY");
            }
        }

        public double StopX
        {
            get => _stopX;
            set
            {
                _stopX = value;
                OnPropertyChanged("StopX");
            }
        }

        public double StopY
        {
            get => _stopY;
            set
            {
                _stopY = value;
                OnPropertyChanged("StopY");
            }
        }

        public double Width
        {
            get => _width;
            set
            {
                _width = value;
                OnPropertyChanged("Width");
            }
        }

        public Color Color
        {
            get => _color;
            set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }

        /// <summary>
        /// Setting this to null still raises "EvletroDashedLineProperties".
        /// </summary>
        public EvletroDashedLineProperties EvletroDashedLineProperties
        {
            get => _evletroDashedLineProperties;
            set
            {
                _evletroDashedLineProperties = value;
                OnPropertyChanged("EvletroDashedLineProperties");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The arguments are start x and y, stop x and y, then width and colour.
        /// EvletroGeometryHelper passes null for the dash pattern when it draws its close X.
        /// </summary>
        public EvletroLine(EvletroGeometry evletroGeometry, double startX, double startY, double stopX, double stopY, double width, Color color, EvletroDashedLineProperties evletroDashedLineProperties)
        {
            StartX = startX;
            StartY = startY;
            StopX = stopX;
            StopY = stopY;
            Width = width;
            Color = color;
            EvletroDashedLineProperties = evletroDashedLineProperties;
            // This is the last step, so none of the seven assignments above reach the geometry.
            PropertyChanged += evletroGeometry.OnPropertyChanged;
        }

        void OnPropertyChanged(string propertyName)
        {
            // PropertyChanged is null until the constructor subscribes, and this check skips
            // raising the event until then.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
