/*
 * Holds a rectangle split into two filled parts: the edges, a corner radius, two fill colours and
 * a SeperatorType value. Each setter raises PropertyChanged with its own property name, even when
 * the value has not changed. The constructor assigns its values first and subscribes the owning
 * EvletroGeometry's handler last, so building one raises no events, and every later edit is raised
 * again on that geometry view.
 */
namespace Com.Evletro.Common.Efa.Views.Geometry
{
    using System.ComponentModel;
    using Xamarin.Forms;

    public class EvletroRectangleDivided : INotifyPropertyChanged
    {
        /// <summary>
        /// Has four values, stored in Type. Nothing in this class reads them.
        /// </summary>
        public enum SeperatorType
        {
            ASCENDING,
            DESCENDING,
            VERTICAL,
            HORIZONTAL,
        };

        SeperatorType _type;
        double _left;
        double _top;
        double _bottom;
        double _right;
        double _borderRadius;
        Color _fillColorFirst;
        Color _fillColorSecond;

        public SeperatorType Type
        {
            get => _type;
            set
            {
                _type = value;
                OnPropertyChanged("Type");
            }
        }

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

        public Color FillColorFirst
        {
            get => _fillColorFirst;
            set
            {
                _fillColorFirst = value;
                OnPropertyChanged("FillColorFirst");
            }
        }

        public Color FillColorSecond
        {
            get => _fillColorSecond;
            set
            {
                _fillColorSecond = value;
                OnPropertyChanged("FillColorSecond");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// BorderRadius is not a parameter, so it stays 0 until set. The subscription comes last,
        /// so none of the seven assignments reach the geometry.
        /// </summary>
        public EvletroRectangleDivided(EvletroGeometry evletroGeometry, double left, double top, double right, double bottom, Color fillColorFirst, Color fillColorSecond, SeperatorType type)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
            FillColorFirst = fillColorFirst;
            FillColorSecond = fillColorSecond;
            Type = type;
            PropertyChanged += evletroGeometry.OnPropertyChanged;
        }

        void OnPropertyChanged(string propertyName)
        {
            // Raises nothing while no handler is attached, which is the case throughout the
            // constructor.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
