using System;
using Com.Evletro.Common.Efa.Basic;
using Com.Evletro.Common.I18n;

namespace Com.Evletro.Companion.ViewModels.Departures
{
    /// <summary>
    /// Header above the departures of one stop: its name and how far it is from the point the
    /// departures were asked for. The segments are ordered by that distance.
    /// </summary>
    public class DepartureHeaderViewModel
    {
        public static Type TEMPLATE_TYPE = typeof(DepartureHeaderViewModel);

        public static DepartureHeaderViewModel CreateInstance(Odv departurePoint, Odv origin)
        {
            return (DepartureHeaderViewModel)Activator.CreateInstance(TEMPLATE_TYPE, new object[] { departurePoint, origin });
        }

        public DepartureHeaderViewModel(Odv departurePoint, Odv origin)
        {
            DeparturePoint = departurePoint;
            Origin = origin;
        }

        public Odv DeparturePoint { get; private set; }

        public Odv Origin { get; private set; }

        /// <summary>
        /// Metres between the requested point and the stop; 0 when either has no coordinates.
        /// </summary>
        public int GetDistanceValue()
        {
            if (DeparturePoint == null || Origin == null || !DeparturePoint.HasValidCoordinates() || !Origin.HasValidCoordinates())
            {
                return 0;
            }
            return Math.Max(0, Origin.DistanceTo(DeparturePoint));
        }

        public string PointName
        {
            get { return DeparturePoint?.FullName ?? ""; }
        }

        public string DistanceText
        {
            get
            {
                int distance = GetDistanceValue();
                return distance > 0 ? distance + " m" : "";
            }
        }

        public string AccessibilityName
        {
            get { return DistanceText.Length > 0 ? PointName + ", " + DistanceText : PointName; }
        }
    }
}
