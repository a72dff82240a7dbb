/*
 * Presents one Odv as a list row; the icon, the texts and the distance are computed from the
 * current Odv on each read, and assigning Odv raises a change for all of them. The distance is
 * measured from EvletroLocationManager.LastDeterminedPosition, and both Distance and
 * DirectionLayoutVisible go through DistanceInMeters. Taps call the virtual HandleViewClick, which
 * subclasses override to send their own commands.
 */
using System;
using System.Windows.Input;
using Com.Evletro.Common.Commands;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.Util.Helpers;
using Com.Evletro.Common.Util.Location;
using Com.Evletro.Common.ViewModels;
using Xamarin.Forms;

namespace Com.Evletro.Companion.ViewModels.Point
{
    /// <summary>
    /// A stop, address or place in a result list or a map panel: icon, name, place and, when the
    /// current position is known, the distance to it. A tap reports the point as selected.
    /// </summary>
    public class OdvViewModel : ViewModel
    {
        /// <summary>
        /// CreateInstance builds whatever type is stored here through its parameterless
        /// constructor, so a subclass can be substituted.
        /// </summary>
        public static new Type TEMPLATE_TYPE = typeof(OdvViewModel);

        public static OdvViewModel CreateInstance()
        {
            return (OdvViewModel)Activator.CreateInstance(TEMPLATE_TYPE);
        }

        private Odv _odv;

        public virtual Odv Odv
        {
            get { return _odv; }
            set
            {
                _odv = value;
                // An empty property name tells bindings that every property changed, since all of
                // them derive from Odv.
                OnPropertyChanged(string.Empty);
            }
        }

        public bool ShowHorizontalSeparator { get; set; } = true;

        /// <summary>
        /// Set when the point is shown in the panel below the map.
        /// </summary>
        public bool IsInBottomView { get; set; }

        private Command _viewClickCommand;
        public ICommand ViewClickCommand
        {
            get
            {
                if (_viewClickCommand == null)
                {
                    _viewClickCommand = new Command(() => HandleViewClick());
                }
                return _viewClickCommand;
            }
        }

        public virtual ImageSource IconSource
        {
            get { return ImageHelper.GetOdvIconSource(Odv); }
        }

        public virtual string NameText
        {
            get { return Odv.Name; }
        }

        public virtual string PlaceNameText
        {
            get { return Odv.PlaceName; }
        }

        public bool OdvPlaceNameVisible
        {
            // The place line is hidden when it is empty or repeats the name.
            get { return !string.IsNullOrEmpty(PlaceNameText) && !PlaceNameText.Equals(NameText); }
        }

        public virtual string AccessibilityName
        {
            get { return Odv.FullName; }
        }

        /// <summary>
        /// Metres from the last determined position, or -1 when no position is known.
        /// </summary>
        public int DistanceInMeters
        {
            get
            {
                EvletroPosition position = EvletroLocationManager.LastDeterminedPosition;
                if (position == null || Odv == null || !Odv.HasValidCoordinates())
                {
                    return -1;
                }
                // The position is wrapped as a WGS84 Odv, longitude passed first, so DistanceTo
                // can measure between the two points.
                var here = new Odv(position.Longitude, position.Latitude) { MapName = EvletroPosition.MapType_WGS84 };
                return here.DistanceTo(Odv);
            }
        }

        public bool DirectionLayoutVisible
        {
            // Hidden in the map panel and whenever no distance is known.
            get { return !IsInBottomView && DistanceInMeters >= 0; }
        }

        public ImageSource DirectionIconSource
        {
            get { return ImageHelper.GetImageSource("direction_straight"); }
        }

        public string Distance
        {
            get
            {
                int meters = DistanceInMeters;
                if (meters < 0)
                {
                    return "";
                }
                // Example: 850 gives '850 m'; 1234 gives 1.234 km, formatted as '1.2 km' with the
                // current culture's decimal sign.
                return meters < 1000 ? meters + " m" : (meters / 1000.0).ToString("0.0") + " km";
            }
        }

        /// <summary>
        /// Sends nothing without a listener; subclasses replace the command built here.
        /// </summary>
        protected virtual void HandleViewClick()
        {
            if (ViewModelListener != null)
            {
                var command = new EvletroCommand(EvletroCommandAction.ITEM_SELECTED);
                command.SetParameter(EvletroCommandParameter.ODV, Odv);
                ViewModelListener.OnCommandTriggered(this, command);
            }
        }
    }
}
